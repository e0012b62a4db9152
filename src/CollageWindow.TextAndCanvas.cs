/*
 * Partial window class holding the collage editor's caption handlers, preview rendering and canvas
 * mouse routing, all acting on the shared document and the controls it drives. Caption handlers
 * write one control value into the selected caption, mark the document modified and repaint the
 * canvas. The isRefreshing flag ties these handlers to RefreshEditorControls: while that method
 * copies the selection into the controls, the handlers return at once. Canvas mouse events are
 * mapped into page coordinates through ComputeContentRect, the same fitted rectangle RenderPreview
 * draws the page into, and then passed to the document. After a change, RefreshEditorControls,
 * RefreshPageSettings and UpdateButtonStates bring the panels and buttons back in line with the
 * document.
 */
#pragma warning disable 1591

namespace App.Printing {

    public partial class CollageWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        private void contentTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            if (isRefreshing) {
                return;
            }
            // GetSelectedText gives null when no caption is selected; the typed text is then
            // dropped, though the canvas is still repainted below.
            StyledText caption = document.GetSelectedText();
            if (caption != null) {
                MarkModified();
                // The document is marked modified before the wording changes.
                caption.Text = TextContentBox.Text;
            }
            // The repaint runs whether or not a caption took the new text.
            CollageCanvas.InvalidateVisual();
        }

        private void changeTextAlignment(object sender, System.Windows.RoutedEventArgs e) {
            if (isRefreshing) {
                return;
            }
            MarkModified();
            // IsChecked is a nullable bool; only true counts, so a null (indeterminate) radio
            // counts as unchecked. If no radio is checked, the document is still marked modified
            // but the alignment stays as it was.
            if (AlignLeftRadio.IsChecked == true) {
                // The integers 0, 1 and 2 follow the radio order left, centre, right; the document
                // does the mapping.
                document.SetTextAlignment(0);
            }
            else {
                if (AlignCenterRadio.IsChecked == true) {
                    document.SetTextAlignment(1);
                }
                else {
                    if (AlignRightRadio.IsChecked == true) {
                        document.SetTextAlignment(2);
                    }
                }
            }
            CollageCanvas.InvalidateVisual();
            // Refreshing right after the change makes the radios reflect what the document
            // actually stored; the handlers stay silent during that refresh.
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }

        private void changeTextColor(object sender, System.Windows.RoutedEventArgs e) {
            StyledText caption = document.GetSelectedText();
            if (caption != null) {
                ColorPickerDialog dialog = new ColorPickerDialog();
                // The dialog opens on the caption's current colour, so accepting it unchanged
                // writes back the same value.
                dialog.StartingColor = caption.Color;
                dialog.Owner = this;
                // Only an explicit true result applies the colour; cancelling or closing the
                // dialog (false or null) leaves the caption and the modified flag untouched.
                bool? result = dialog.ShowDialog();
                if (result.HasValue) {
                    if (result.Value) {
                        MarkModified();
                        caption.Color = dialog.SelectedColor;
                        CollageCanvas.InvalidateVisual();
                        // The swatch is set here directly as well as by the refresh below, so it
                        // shows the new colour at once.
                        TextColorSwatch.Fill = new System.Windows.Media.SolidColorBrush(caption.Color);
                        this.RefreshEditorControls();
                        this.RefreshPageSettings();
                        this.UpdateButtonStates();
                    }
                }
            }
        }

        private void changeTextDrawShadow(object sender, System.Windows.RoutedEventArgs e) {
            if (isRefreshing) {
                return;
            }
            StyledText caption = document.GetSelectedText();
            if (caption != null) {
                MarkModified();
                // GetValueOrDefault turns an indeterminate (null) check box into false, so the
                // shadow is then off.
                caption.DrawShadow = TextShadowCheck.IsChecked.GetValueOrDefault();
                CollageCanvas.InvalidateVisual();
                // The three shadow sliders are usable only while a shadow is drawn, the same rule
                // RefreshEditorControls applies when it loads a selection.
                TextShadowXOffsetSlider.IsEnabled = caption.DrawShadow;
                TextShadowYOffsetSlider.IsEnabled = caption.DrawShadow;
                TextShadowBlurSlider.IsEnabled = caption.DrawShadow;
            }
        }

        private void changeTextShadowXOffset(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            if (isRefreshing) {
                return;
            }
            StyledText caption = document.GetSelectedText();
            if (caption != null) {
                MarkModified();
                // The value is read from the slider itself, not from the event arguments; both
                // hold the slider's new value.
                caption.ShadowXOffset = TextShadowXOffsetSlider.Value;
                CollageCanvas.InvalidateVisual();
            }
        }

        private void changeTextShadowYOffset(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            if (isRefreshing) {
                return;
            }
            StyledText caption = document.GetSelectedText();
            if (caption != null) {
                MarkModified();
                // Same pattern as the horizontal offset: guard, selection check, mark modified,
                // write, repaint.
                caption.ShadowYOffset = TextShadowYOffsetSlider.Value;
                CollageCanvas.InvalidateVisual();
            }
        }

        private void changeTextShadowBlur(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            if (isRefreshing) {
                return;
            }
            StyledText caption = document.GetSelectedText();
            if (caption != null) {
                MarkModified();
                // Blur follows the same steps; the slider's range is the only limit on the value
                // stored.
                caption.ShadowBlur = TextShadowBlurSlider.Value;
                CollageCanvas.InvalidateVisual();
            }
        }

        private void selectFontButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            StyledText caption = document.GetSelectedText();
            if (caption != null) {
                FontPickerDialog dialog = new FontPickerDialog();
                dialog.Owner = this;
                // The dialog is seeded with the caption's family, weight and style; the size is
                // fixed at 14 for the picker, and no size is read from or written to the caption
                // here.
                dialog.FontFamily = new System.Windows.Media.FontFamily(caption.FontFamilyName);
                dialog.FontSize = 14D;
                dialog.FontWeight = caption.FontWeight;
                dialog.FontStyle = caption.FontStyle;
                dialog.ShowDialog();
                // ShowDialog's return value is ignored and DialogResult is read instead; only an
                // explicit true copies family, weight and style back.
                if (dialog.DialogResult == true) {
                    MarkModified();
                    // Source is the family name string, the same form the caption keeps in
                    // FontFamilyName.
                    caption.FontFamilyName = dialog.FontFamily.Source;
                    caption.FontWeight = dialog.FontWeight;
                    caption.FontStyle = dialog.FontStyle;
                }
                // The repaint and the three refreshes run whether or not the font dialog was
                // accepted.
                CollageCanvas.InvalidateVisual();
                this.RefreshEditorControls();
                this.RefreshPageSettings();
                this.UpdateButtonStates();
            }
        }

        private void changeTextBackgroundColor(object sender, System.Windows.RoutedEventArgs e) {
            StyledText caption = document.GetSelectedText();
            if (caption != null) {
                ColorPickerDialog dialog = new ColorPickerDialog();
                // Works like the text colour handler, but on the caption's background colour and
                // its own swatch.
                dialog.StartingColor = caption.BackgroundColor;
                dialog.Owner = this;
                bool? result = dialog.ShowDialog();
                if (result.HasValue) {
                    if (result.Value) {
                        MarkModified();
                        caption.BackgroundColor = dialog.SelectedColor;
                        CollageCanvas.InvalidateVisual();
                        TextBackgroundColorSwatch.Fill = new System.Windows.Media.SolidColorBrush(caption.BackgroundColor);
                        this.RefreshEditorControls();
                        this.RefreshPageSettings();
                        this.UpdateButtonStates();
                    }
                }
            }
        }

        private void textBackgroundOpacityChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            if (isRefreshing) {
                return;
            }
            MarkModified();
            // Applied through the document rather than to the selected caption, and unlike the
            // other handlers this one does not require a selection. CollageCanvas is null-checked
            // because the slider can fire before the canvas host exists.
            document.SetTextBackgroundOpacity(TextBackgroundOpacitySlider.Value);
            if ((CollageCanvas != null)) {
                CollageCanvas.InvalidateVisual();
            }
        }

        /// <summary>
        /// Fits the document's page into bounds while keeping its aspect ratio, centred along the
        /// spare axis. Expects positive widths and heights. Example: page 800x600 in bounds 400x400
        /// gives ratio 0.75 &lt; 1, so width 400, height 400/800*600 = 300, top (400-300)/2 = 50,
        /// result (0, 50, 400, 300). Page 600x800 in the same bounds takes the other branch: height
        /// 400, width 300, left 50.
        /// </summary>
        public System.Windows.Rect ComputeContentRect(System.Windows.Rect bounds) {
            double documentWidth = document.Width;
            double documentHeight = document.Height;
            System.Windows.Point origin;
            System.Windows.Size size;
            // When the page is relatively wider than the bounds, width is the limiting side and
            // the margins go above and below; otherwise height limits and the margins go left and
            // right. Equal ratios take the second branch, where both margins come out zero.
            if (((documentHeight / documentWidth) 
                        < (bounds.Height / bounds.Width))) {
                size = new System.Windows.Size(bounds.Width, ((bounds.Width / documentWidth) 
                                * documentHeight));
                origin = new System.Windows.Point(0, ((bounds.Height - size.Height) 
                                / 2));
            }
            else {
                size = new System.Windows.Size(((bounds.Height / documentHeight) 
                                * documentWidth), bounds.Height);
                origin = new System.Windows.Point(((bounds.Width - size.Width) 
                                / 2), 0);
            }
            return new System.Windows.Rect(origin.X, origin.Y, size.Width, size.Height);
        }

        public void RenderPreview(System.Windows.Media.VisualCollection visuals, double width, double height) {
            // Clearing first means each call replaces the previous preview instead of stacking on
            // it.
            visuals.Clear();
            System.Windows.Media.DrawingVisual background = new System.Windows.Media.DrawingVisual();
            using (System.Windows.Media.DrawingContext context = background.RenderOpen()) {
                // An opaque white rectangle covers the full width and height, so the letterbox
                // margins around the page are white too.
                context.DrawRectangle(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 255)), null, new System.Windows.Rect(0, 0, width, height));
            }
            {
                System.Windows.Rect contentRect = this.ComputeContentRect(new System.Windows.Rect(0, 0, width, height));
                {
                    System.Windows.Media.ContainerVisual shadowContainer = new System.Windows.Media.ContainerVisual();
                    // Offsetting the container to the content rectangle lets the document draw in
                    // its own coordinates starting at 0,0.
                    shadowContainer.Offset = new System.Windows.Vector(contentRect.X, contentRect.Y);
                    {
                        // A soft drop shadow, 60% opaque, 2.5 units deep, cast at 320 degrees
                        // (toward the lower right), set apart from the white margins behind the
                        // page.
                        System.Windows.Media.Effects.DropShadowEffect shadow = new System.Windows.Media.Effects.DropShadowEffect();
                        shadow.Opacity = 0.6;
                        shadow.ShadowDepth = 2.5;
                        shadow.Direction = 320;
                        shadowContainer.Effect = shadow;
                        {
                            System.Windows.Media.ContainerVisual clipContainer = new System.Windows.Media.ContainerVisual();
                            // The clip is the page's own size, so anything the document draws past
                            // the page edges is cut off; because the effect sits on the parent,
                            // the shadow follows the clipped outline.
                            clipContainer.Clip = new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(0, 0, contentRect.Width, contentRect.Height));
                            // The document draws into the clipped container at the fitted size;
                            // the last argument is passed as false here.
                            document.Render(clipContainer, contentRect.Width, contentRect.Height, false);
                            shadowContainer.Children.Add(clipContainer);
                            background.Children.Add(shadowContainer);
                            // The nesting is background, then shadow container, then clip
                            // container; only the outermost visual is added to the collection.
                            visuals.Add(background);
                        }
                    }
                }
            }
        }

        private void collageCanvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // IsMouseDown is set before OnMouseDown runs, and cleared again on button-up or leave.
            document.IsMouseDown = true;
            // The content rectangle is recomputed from the canvas's current size on every event,
            // so hit testing matches the letterboxing the page is drawn with. Example: canvas
            // 400x400, page 800x600 gives origin (0, 50), and a click at (100, 150) reaches the
            // document as (100, 100).
            System.Windows.Rect contentRect = ComputeContentRect(new System.Windows.Rect(0, 0, CollageCanvas.ActualWidth, CollageCanvas.ActualHeight));
            System.Windows.Point position = e.GetPosition(CollageCanvas);
            System.Windows.Point point = new System.Windows.Point((position.X - contentRect.X), (position.Y 
                            - contentRect.Y));
            document.OnMouseDown(CollageCanvas, point, contentRect.Width, contentRect.Height);
            // An index of -1 means nothing of that kind is selected; a selected image is checked
            // first, so it wins over a selected caption when choosing the tab.
            if ((document.SelectedImageIndex != -1)) {
                MainTabs.SelectedIndex = 1;
            }
            else {
                if ((document.SelectedTextIndex != -1)) {
                    MainTabs.SelectedIndex = 2;
                    // Focusing the text box lets the user type straight into the caption just
                    // clicked.
                    TextContentBox.Focus();
                }
            }
            CollageCanvas.InvalidateVisual();
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }

        private void collageCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            // Only drags are forwarded; plain hovering reaches the document not at all. The document
            // is marked modified on every move event while the button is held, not once per drag.
            if ((e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)) {
                MarkModified();
                // Moves use the same canvas-to-page mapping as the button handlers, so drag
                // positions stay consistent with the press.
                System.Windows.Rect contentRect = ComputeContentRect(new System.Windows.Rect(0, 0, CollageCanvas.ActualWidth, CollageCanvas.ActualHeight));
                System.Windows.Point position = e.GetPosition(CollageCanvas);
                System.Windows.Point point = new System.Windows.Point((position.X - contentRect.X), (position.Y 
                                - contentRect.Y));
                document.OnMouseMove(CollageCanvas, point, contentRect.Width, contentRect.Height);
                CollageCanvas.InvalidateVisual();
            }
        }

        private void collageCanvas_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            document.IsMouseDown = false;
            System.Windows.Rect contentRect = ComputeContentRect(new System.Windows.Rect(0, 0, CollageCanvas.ActualWidth, CollageCanvas.ActualHeight));
            System.Windows.Point position = e.GetPosition(CollageCanvas);
            System.Windows.Point point = new System.Windows.Point((position.X - contentRect.X), (position.Y 
                            - contentRect.Y));
            // The release point goes through the same mapping before the document finishes the
            // gesture.
            document.OnMouseUp(CollageCanvas, point, contentRect.Width, contentRect.Height);
            CollageCanvas.InvalidateVisual();
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }

        private void collageCanvas_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            document.IsMouseDown = false;
            System.Windows.Rect contentRect = ComputeContentRect(new System.Windows.Rect(0, 0, CollageCanvas.ActualWidth, CollageCanvas.ActualHeight));
            // Leaving the canvas ends any gesture as a release at (-1, -1), just above and left of
            // the page's origin, so a drag is not left hanging when the pointer exits with the
            // button held.
            document.OnMouseUp(CollageCanvas, new System.Windows.Point(-1, -1), contentRect.Width, contentRect.Height);
            CollageCanvas.InvalidateVisual();
            this.RefreshEditorControls();
            this.RefreshPageSettings();
            this.UpdateButtonStates();
        }

        /// <summary>
        /// Maps the document's layout type to a fixed index 0 to 4 by testing the known values in
        /// order; a layout type matching none also returns 0, the same as the first.
        /// </summary>
        public int GetLayoutTypeIndex() {
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2160))) {
                return 0;
            }
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2151))) {
                return 1;
            }
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(1193))) {
                return 2;
            }
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(1217))) {
                return 3;
            }
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2169))) {
                return 4;
            }
            return 0;
        }

        /// <summary>
        /// Returns the first shown page size whose dimensions match the document in either
        /// orientation and whose resolution is equal. Example: a document 1800 wide and 1200 high
        /// matches an entry 1200 wide and 1800 high through the swapped test. With no match the
        /// result is 0, which cannot be told apart from a match at index 0.
        /// </summary>
        public int FindPageSizeIndex() {
            int index = 0;
            while ((index < shownPageSizes.Count)) {
                PageSize item = ((PageSize)(shownPageSizes[index]));
                // Equality is exact, so sizes that differ by any amount do not match.
                if ((((item.Height == document.Height) 
                            && (item.Width == document.Width)) 
                            || ((item.Height == document.Width) 
                            && (item.Width == document.Height)))) {
                    if ((item.Resolution == document.Resolution)) {
                        return index;
                    }
                }
                index = (index + 1);
            }
            return 0;
        }

        public void UpdateButtonStates() {
            // Shuffle, remix and straighten-all are enabled regardless of what is selected.
            ShuffleButton.IsEnabled = true;
            RemoveSelectedButton.IsEnabled = document.CanRemoveSelected();
            UseAsBackgroundButton.IsEnabled = (document.HasSelectedPicture() 
                        && !document.TransparentBackground);
            // Use as background is additionally blocked while the background is transparent; the
            // other picture buttons are enabled whenever a picture is selected.
            PutInCenterButton.IsEnabled = document.HasSelectedPicture();
            BringToFrontButton.IsEnabled = document.HasSelectedPicture();
            SendToBackButton.IsEnabled = document.HasSelectedPicture();
            RemixButton.IsEnabled = true;
            StraightenAllButton.IsEnabled = true;
        }

        public void RefreshEditorControls() {
            // Set before any control is written: assigning the text box, radios, check box and
            // sliders below raises their change handlers, and each handler returns early while
            // this flag is set, so refreshing the panels marks nothing modified and does not write
            // the values back into the selection.
            isRefreshing = true;
            StyledText selectedText = document.GetSelectedText();
            if ((selectedText != null)) {
                TextContentPanel.Visibility = global::System.Windows.Visibility.Visible;
                FontPanel.Visibility = global::System.Windows.Visibility.Visible;
                TextBackgroundPanel.Visibility = global::System.Windows.Visibility.Visible;
                TextShadowPanel.Visibility = global::System.Windows.Visibility.Visible;
                TextHintGrid.Visibility = global::System.Windows.Visibility.Hidden;
                TextLockedGrid.Visibility = global::System.Windows.Visibility.Hidden;
                // Writing the text box here would normally raise contentTextBox_TextChanged; the
                // flag above keeps that from copying the text back.
                TextContentBox.Text = selectedText.Text;
                FontNameLabel.Content = selectedText.FontFamilyName;
                FontNameLabel.FontFamily = new System.Windows.Media.FontFamily(selectedText.FontFamilyName);
                FontNameLabel.FontStyle = selectedText.FontStyle;
                FontNameLabel.FontWeight = selectedText.FontWeight;
                FontNameLabel.FontStretch = selectedText.FontStretch;
                // A caption aligned other than left, centre or right matches none of these tests,
                // and the radios keep their previous state.
                if ((selectedText.Alignment == System.Windows.TextAlignment.Left)) {
                    AlignLeftRadio.IsChecked = true;
                    AlignCenterRadio.IsChecked = false;
                    AlignRightRadio.IsChecked = false;
                }
                else {
                    if ((selectedText.Alignment == System.Windows.TextAlignment.Center)) {
                        AlignLeftRadio.IsChecked = false;
                        AlignCenterRadio.IsChecked = true;
                        AlignRightRadio.IsChecked = false;
                    }
                    else {
                        if ((selectedText.Alignment == System.Windows.TextAlignment.Right)) {
                            AlignLeftRadio.IsChecked = false;
                            AlignCenterRadio.IsChecked = false;
                            AlignRightRadio.IsChecked = true;
                        }
                    }
                }
                TextColorSwatch.Fill = new System.Windows.Media.SolidColorBrush(selectedText.Color);
                TextShadowCheck.IsChecked = selectedText.DrawShadow;
                TextShadowXOffsetSlider.Value = selectedText.ShadowXOffset;
                TextShadowYOffsetSlider.Value = selectedText.ShadowYOffset;
                TextShadowBlurSlider.Value = selectedText.ShadowBlur;
                // Shadow sliders are loaded with their values even while disabled, so turning the
                // shadow on shows the stored offsets and blur.
                TextShadowXOffsetSlider.IsEnabled = selectedText.DrawShadow;
                TextShadowYOffsetSlider.IsEnabled = selectedText.DrawShadow;
                TextShadowBlurSlider.IsEnabled = selectedText.DrawShadow;
                TextBackgroundOpacitySlider.Value = selectedText.BackgroundOpacity;
                TextBackgroundColorSwatch.Fill = new System.Windows.Media.SolidColorBrush(selectedText.BackgroundColor);
            }
            else {
                TextContentPanel.Visibility = global::System.Windows.Visibility.Hidden;
                FontPanel.Visibility = global::System.Windows.Visibility.Hidden;
                TextBackgroundPanel.Visibility = global::System.Windows.Visibility.Hidden;
                TextShadowPanel.Visibility = global::System.Windows.Visibility.Hidden;
                // With no caption selected, locked text disables adding and shows the locked
                // notice instead of the hint.
                if (document.LockText) {
                    AddTextButton.IsEnabled = false;
                    TextHintGrid.Visibility = global::System.Windows.Visibility.Hidden;
                    TextLockedGrid.Visibility = global::System.Windows.Visibility.Visible;
                }
                else {
                    AddTextButton.IsEnabled = true;
                    // The hint appears only when there are pictures in the collage; on an empty
                    // collage both notices are hidden.
                    if ((document.Images.Count > 0)) {
                        TextHintGrid.Visibility = global::System.Windows.Visibility.Visible;
                    }
                    else {
                        TextHintGrid.Visibility = global::System.Windows.Visibility.Hidden;
                    }
                    TextLockedGrid.Visibility = global::System.Windows.Visibility.Hidden;
                }
            }
            // Cleared at the end so the caption handlers respond to the user again.
            isRefreshing = false;
        }
    }
}
