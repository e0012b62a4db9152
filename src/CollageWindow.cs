/*
 * Event handlers for the collage editor window. Each one reads a control, writes the value into
 * the shared `document` model and calls CollageCanvas.InvalidateVisual so the canvas repaints.
 * Many then call RefreshEditorControls, RefreshPageSettings and UpdateButtonStates, in that order,
 * so the rest of the UI matches the new document state. Handlers fired by control value changes
 * return early while `isRefreshing` is set. Layout-specific handlers compare document.LayoutType
 * with a packed string before casting `document` to ImageCloudPanel, TileGrid or CollageLayout.
 */
namespace App.Printing {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    using Microsoft.Win32;
    
    
    public partial class CollageWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        /// <summary>
        /// Copies the lock checkbox into document.LockPictures. Unlike most handlers here, it does
        /// not check isRefreshing and does not call MarkModified, so toggling the lock does not
        /// count as an edit.
        /// </summary>
        private void changeLockPictures(object sender, RoutedEventArgs e) {
            document.LockPictures = LockPicturesCheck.IsChecked.GetValueOrDefault();
            
            // Locking also drops the current selection. An index of -1 means no picture is
            // selected, so no picture stays selected while pictures are locked.
            if (LockPicturesCheck.IsChecked.GetValueOrDefault()) {
                document.SelectedImageIndex = -1;
            }
            
            // The canvas is invalidated before the refresh calls, so the selection highlight
            // disappears in the same pass in which the controls are updated.
            CollageCanvas.InvalidateVisual();
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// MarkModified runs before the dialog opens, so the document counts as modified even if
        /// the user cancels.
        /// </summary>
        private void changeBackgroundColor(object sender, RoutedEventArgs e) {
            this.MarkModified();
            // The preview image is cleared before the dialog opens; the refresh at the end shows
            // the document's background image again, also when the user cancels.
            BackgroundImagePreview.Source = null;
            
            ColorPickerDialog colorDialog = new ColorPickerDialog();
            colorDialog.StartingColor = document.FillColor;
            colorDialog.Owner = this;
            
            bool? result = colorDialog.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true applies the colour; null
            // or false leaves FillColor unchanged.
            if (result.HasValue) {
                if (result.Value) {
                    document.FillColor = colorDialog.SelectedColor;
                    // Choosing a colour turns off the background image, so the fill colour
                    // replaces any image set earlier through changeBackgroundImage or
                    // setSelectedPictureAsBackground.
                    document.UseBackgroundImage = false;
                    CollageCanvas.InvalidateVisual();
                    BackgroundColorSwatch.Fill = new SolidColorBrush(document.FillColor);
                }
            }
            
            // The refresh calls run after both OK and cancel. This is what brings back the preview
            // that was cleared above.
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        private void changeBorderColor(object sender, RoutedEventArgs e) {
            // Only the layout matched by this packed string has a frame colour. For any other
            // layout the handler only runs the refresh calls and does not mark the document
            // modified.
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2160))) {
                this.MarkModified();
                
                // The cast is only reached after the layout type check above, so document is
                // assumed to be an ImageCloudPanel here.
                ImageCloudPanel collage = (ImageCloudPanel)document;
                
                ColorPickerDialog colorDialog = new ColorPickerDialog();
                colorDialog.StartingColor = collage.BackgroundColor;
                colorDialog.Owner = this;
                
                bool? result = colorDialog.ShowDialog();
                if (result.HasValue) {
                    if (result.Value) {
                        collage.BackgroundColor = colorDialog.SelectedColor;
                        CollageCanvas.InvalidateVisual();
                        // The swatch is rebuilt from the value now stored on the panel, so it
                        // shows exactly what the document holds.
                        FrameColorSwatch.Fill = new SolidColorBrush(collage.BackgroundColor);
                    }
                }
            }
            
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// Lets the user pick one existing image file, starting in the user's Pictures folder, and
        /// makes it the document background. MarkModified runs before the dialog, so a cancelled
        /// pick still marks the document as changed.
        /// </summary>
        private void changeBackgroundImage(object sender, RoutedEventArgs e) {
            this.MarkModified();
            
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = PackedStrings.ReadPackedString(2998);
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            openFileDialog.Title = PackedStrings.ReadPackedString(3215);
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.DereferenceLinks = true;
            openFileDialog.Multiselect = false;
            openFileDialog.ValidateNames = true;
            
            bool? result = openFileDialog.ShowDialog();
            // GetValueOrDefault treats a null dialog result as false. The FileNames length check
            // also requires that a file was actually chosen before anything in the document
            // changes.
            if (result.GetValueOrDefault() && openFileDialog.FileNames.Length > 0) {
                String fileName = openFileDialog.FileName;
                document.SetBackgroundImage(fileName);
                // Setting PatternRowCount to -1 makes both pattern row buttons do nothing, because
                // they require a positive count. The same reset follows the orientation and page
                // size changes.
                document.PatternRowCount = -1;
                // The preview shows document.BackgroundImage as it stands after
                // SetBackgroundImage, not the file path itself.
                BackgroundImagePreview.Source = document.BackgroundImage;
                CollageCanvas.InvalidateVisual();
                
                this.RefreshEditorControls();
                this.RefreshPageSettings();
                this.UpdateButtonStates();
            }
        }
        
        /// <summary>
        /// Copies the spacing slider into document.Spacing and repaints. No refresh calls are made,
        /// so dragging the slider only redraws the canvas.
        /// </summary>
        private void changeSpacing(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // This guard is needed because these handlers also fire when the refresh code sets
            // control values itself. Returning here stops that echo from calling MarkModified
            // and from writing the control value back into the document.
            if (isRefreshing) {
                return;
            }
            
            this.MarkModified();
            
            document.Spacing = SpacingSlider.Value;
            CollageCanvas.InvalidateVisual();
        }
        
        /// <summary>
        /// Copies FrameWidthSlider.Value into document.Spacing and repaints. It follows the same
        /// guard, mark and redraw pattern as the other slider handlers.
        /// </summary>
        private void changeBorderWidth(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (isRefreshing) {
                return;
            }
            
            this.MarkModified();
            
            document.Spacing = FrameWidthSlider.Value;
            CollageCanvas.InvalidateVisual();
        }
        
        /// <summary>
        /// Copies the corner radius slider into document.CornerRadius and repaints.
        /// </summary>
        private void changeCornerRadius(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (isRefreshing) {
                return;
            }
            
            this.MarkModified();
            
            document.CornerRadius = CornerRadiusSlider.Value;
            CollageCanvas.InvalidateVisual();
        }
        
        /// <summary>
        /// Landscape is tested first and calls Transpose(0); portrait calls Transpose(1). If
        /// neither radio is checked, nothing is transposed, but the document is still marked
        /// modified and the pattern row count is still reset.
        /// </summary>
        private void changeOrientation(object sender, RoutedEventArgs e) {
            if (isRefreshing) {
                return;
            }
            
            this.MarkModified();
            
            if (LandscapeRadio.IsChecked.GetValueOrDefault()) {
                document.Transpose(0);
            } else if (PortraitRadio.IsChecked.GetValueOrDefault()) {
                document.Transpose(1);
            }
            
            document.PatternRowCount = -1;
            CollageCanvas.InvalidateVisual();
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// Besides storing the flag, this enables the three shadow sliders only while shadows are
        /// on. Because no refresh call follows, their enabled state is set directly here.
        /// </summary>
        private void changeDrawShadow(object sender, RoutedEventArgs e) {
            if (isRefreshing) {
                return;
            }
            
            this.MarkModified();
            
            document.DrawShadow = DrawShadowCheck.IsChecked.GetValueOrDefault();
            CollageCanvas.InvalidateVisual();
            
            ShadowXOffsetSlider.IsEnabled = document.DrawShadow;
            ShadowYOffsetSlider.IsEnabled = document.DrawShadow;
            ShadowBlurSlider.IsEnabled = document.DrawShadow;
        }
        
        /// <summary>
        /// This handler and the Y offset and blur handlers below all follow the same steps. Each
        /// skips echoes during a refresh, marks the document modified, copies one slider value into
        /// the matching document property and repaints.
        /// </summary>
        private void changeShadowXOffset(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (isRefreshing) {
                return;
            }
            
            this.MarkModified();
            
            document.ShadowXOffset = ShadowXOffsetSlider.Value;
            CollageCanvas.InvalidateVisual();
        }
        
        private void changeShadowYOffset(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (isRefreshing) {
                return;
            }
            
            this.MarkModified();
            
            document.ShadowYOffset = ShadowYOffsetSlider.Value;
            CollageCanvas.InvalidateVisual();
        }
        
        private void changeShadowBlur(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (isRefreshing) {
                return;
            }
            
            this.MarkModified();
            
            document.ShadowBlur = ShadowBlurSlider.Value;
            CollageCanvas.InvalidateVisual();
        }
        
        /// <summary>
        /// While the background is transparent, both the background image button and the background
        /// colour button are disabled. Unchecking transparency enables them again.
        /// </summary>
        private void changeBackgroundTransparency(object sender, RoutedEventArgs e) {
            if (isRefreshing) {
                return;
            }
            
            this.MarkModified();
            
            document.TransparentBackground = TransparentBackgroundCheck.IsChecked.GetValueOrDefault();
            BackgroundImageButton.IsEnabled = !document.TransparentBackground;
            BackgroundColorButton.IsEnabled = !document.TransparentBackground;
            
            CollageCanvas.InvalidateVisual();
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        private void changeCollageSize(object sender, SelectionChangedEventArgs e) {
            if (isRefreshing) {
                return;
            }
            
            // The size is read from shownPageSizes using the combo's index, so the two lists must stay
            // in the same order. An index of -1 (nothing selected) falls outside the list.
            PageSize size = (PageSize)shownPageSizes[PageSizeCombo.SelectedIndex];
            
            this.MarkModified();
            
            // SetSize receives the width, height and resolution of the chosen PageSize entry
            // together, so all three change at once.
            document.SetSize(size.Width, size.Height, size.Resolution);
            
            document.PatternRowCount = -1;
            CollageCanvas.InvalidateVisual();
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// The photo list and the selection controls are refreshed straight after RemoveSelected.
        /// This keeps them from still showing the removed item when the general refresh calls run.
        /// </summary>
        private void removeSelectedPictureOrText(object sender, RoutedEventArgs e) {
            this.MarkModified();
            
            document.RemoveSelected();
            this.RefreshPhotoList();
            this.ClearSelectionControls();
            CollageCanvas.InvalidateVisual();
            
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        private void setSelectedPictureAsBackground(object sender, RoutedEventArgs e) {
            this.MarkModified();
            
            // OpenSelected acts on the current selection. The preview below then shows whatever
            // document.BackgroundImage holds after that call.
            document.OpenSelected();
            
            BackgroundImagePreview.Source = document.BackgroundImage;
            CollageCanvas.InvalidateVisual();
            
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// Adds one row to the background pattern, but only when the count is already positive and
        /// the background is a pattern. For example, 3 becomes 4, while -1 after a reset is left
        /// alone.
        /// </summary>
        private void increaseImagePatternRowCount(object sender, RoutedEventArgs e) {
            if (document.PatternRowCount > 0) {
                if (document.BackgroundIsPattern) {
                    this.MarkModified();
                    document.PatternRowCount = document.PatternRowCount + 1;
                    CollageCanvas.InvalidateVisual();
                    this.RefreshEditorControls();
                    this.RefreshPageSettings();
                    this.UpdateButtonStates();
                }
            }
        }
        
        private void decreaseImagePatternRowCount(object sender, RoutedEventArgs e) {
            // The guard of more than 1 keeps the count at 1 or above. For example, 2 becomes 1,
            // and after that further clicks change nothing.
            if (document.PatternRowCount > 1) {
                if (document.BackgroundIsPattern) {
                    this.MarkModified();
                    document.PatternRowCount = document.PatternRowCount - 1;
                    CollageCanvas.InvalidateVisual();
                    this.RefreshEditorControls();
                    this.RefreshPageSettings();
                    this.UpdateButtonStates();
                }
            }
        }
        
        private void changeBackgroundPictureIsPattern(object sender, RoutedEventArgs e) {
            if (isRefreshing) {
                return;
            }
            
            this.MarkModified();
            
            // An indeterminate checkbox, where IsChecked is null, is treated as false.
            document.BackgroundIsPattern = BackgroundPatternCheck.IsChecked.GetValueOrDefault() ? true : false;
            CollageCanvas.InvalidateVisual();
            
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// Rebuilds the cloud layout with AssignPhotoPaths. MarkModified and the refresh calls run
        /// before and after the layout check, so other layouts are also marked modified without any
        /// other change.
        /// </summary>
        private void remix(object sender, RoutedEventArgs e) {
            this.MarkModified();
            
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2160))) {
                ((ImageCloudPanel)document).AssignPhotoPaths();
            }
            
            CollageCanvas.InvalidateVisual();
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// Resets every picture rotation on the cloud layout. Only the canvas is redrawn; the
        /// editor controls and buttons are not refreshed.
        /// </summary>
        private void setAllRotationsZero(object sender, RoutedEventArgs e) {
            this.MarkModified();
            
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2160))) {
                ((ImageCloudPanel)document).ResetRotations();
            }
            
            CollageCanvas.InvalidateVisual();
        }
        
        /// <summary>
        /// Calls BringToFront on the cloud panel and then refreshes the canvas and controls. The
        /// order changes only for the layout matched by the packed string.
        /// </summary>
        private void moveSelectedPictureUp(object sender, RoutedEventArgs e) {
            this.MarkModified();
            
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2160))) {
                ((ImageCloudPanel)document).BringToFront();
            }
            
            CollageCanvas.InvalidateVisual();
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// Calls SendToBack on the cloud panel, the reverse of moveSelectedPictureUp, with the same
        /// layout check and refresh steps.
        /// </summary>
        private void moveSelectedPictureDown(object sender, RoutedEventArgs e) {
            this.MarkModified();
            
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2160))) {
                ((ImageCloudPanel)document).SendToBack();
            }
            
            CollageCanvas.InvalidateVisual();
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// Stores the instant camera border flag before calling EncodeShapeModeNested, so the
        /// encoding sees the new value. Only the canvas is repainted afterwards.
        /// </summary>
        private void changeInstantCameraBorder(object sender, RoutedEventArgs e) {
            if (isRefreshing) {
                return;
            }
            
            this.MarkModified();
            
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2160))) {
                ((ImageCloudPanel)document).UseInstantCameraBorder = InstantCameraBorderCheck.IsChecked.GetValueOrDefault();
                ((ImageCloudPanel)document).EncodeShapeModeNested();
            }
            
            CollageCanvas.InvalidateVisual();
        }
        
        /// <summary>
        /// The stamp border checkbox follows the same pattern as the instant camera border but
        /// calls EncodeShapeMode.
        /// </summary>
        private void changeStampBorder(object sender, RoutedEventArgs e) {
            if (isRefreshing) {
                return;
            }
            
            this.MarkModified();
            
            // UseStampBorder must be set before EncodeShapeMode runs, so the encoding uses the new
            // value.
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2160))) {
                ((ImageCloudPanel)document).UseStampBorder = StampBorderCheck.IsChecked.GetValueOrDefault();
                ((ImageCloudPanel)document).EncodeShapeMode();
            }
            
            CollageCanvas.InvalidateVisual();
        }
        
        private void increaseRowCount(object sender, RoutedEventArgs e) {
            // The row and column buttons only apply to the TileGrid layout.
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2151))) {
                this.MarkModified();
                
                ((TileGrid)document).AddRow();
                CollageCanvas.InvalidateVisual();
                
                // The labels read Rows and Columns back from the grid after the change instead of
                // counting clicks. This way they show whatever AddRow actually produced; the
                // empty-string concatenation turns the numbers into text.
                RowsLabel.Content = "" + ((TileGrid)document).Rows;
                ColumnsLabel.Content = "" + ((TileGrid)document).Columns;
            }
            
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// Removes a row and updates both labels from the grid. Any lower limit on rows is up to
        /// RemoveRow, as this handler applies none.
        /// </summary>
        private void decreaseRowCount(object sender, RoutedEventArgs e) {
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2151))) {
                this.MarkModified();
                
                ((TileGrid)document).RemoveRow();
                CollageCanvas.InvalidateVisual();
                
                RowsLabel.Content = "" + ((TileGrid)document).Rows;
                ColumnsLabel.Content = "" + ((TileGrid)document).Columns;
            }
            
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// Adds a column; apart from calling AddColumn it works like increaseRowCount.
        /// </summary>
        private void increaseColumnCount(object sender, RoutedEventArgs e) {
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2151))) {
                this.MarkModified();
                
                ((TileGrid)document).AddColumn();
                CollageCanvas.InvalidateVisual();
                
                RowsLabel.Content = "" + ((TileGrid)document).Rows;
                ColumnsLabel.Content = "" + ((TileGrid)document).Columns;
            }
            
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// Removes a column; apart from calling RemoveColumn it works like decreaseRowCount.
        /// </summary>
        private void decreaseColumnCount(object sender, RoutedEventArgs e) {
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2151))) {
                this.MarkModified();
                
                ((TileGrid)document).RemoveColumn();
                CollageCanvas.InvalidateVisual();
                
                RowsLabel.Content = "" + ((TileGrid)document).Rows;
                ColumnsLabel.Content = "" + ((TileGrid)document).Columns;
            }
            
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        private void setSelectedPictureAsCenter(object sender, RoutedEventArgs e) {
            // Swapping the selected picture into the centre only applies to the layout matched by
            // this packed string, and the document is cast to CollageLayout for it. The refresh
            // calls run for every layout.
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(1217))) {
                this.MarkModified();
                
                ((CollageLayout)document).SwapSelected();
                CollageCanvas.InvalidateVisual();
            }
            
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
        
        /// <summary>
        /// Sets SymmetricSplits and then calls document.Reset, so the layout is rebuilt with the
        /// new split rule. Nothing is marked or refreshed for other layouts.
        /// </summary>
        private void changeSymmetric(object sender, RoutedEventArgs e) {
            if (isRefreshing) {
                return;
            }
            
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(1217))) {
                this.MarkModified();
                
                ((CollageLayout)document).SymmetricSplits = SymmetricSplitsCheck.IsChecked.GetValueOrDefault();
                document.Reset();
                CollageCanvas.InvalidateVisual();
                
                this.RefreshEditorControls();
                this.RefreshPageSettings();
                this.UpdateButtonStates();
            }
        }
        
        /// <summary>
        /// Adds a text item to the document and moves keyboard focus to TextContentBox so the user
        /// can type its content straight away. The canvas and controls are refreshed afterwards.
        /// </summary>
        private void addTextButton_Click(object sender, RoutedEventArgs e) {
            this.MarkModified();
            
            document.AddText();
            
            TextContentBox.Focus();
            CollageCanvas.InvalidateVisual();
            
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }
    }
}
