/*
 * Connects the collage window's markup elements to code and renders the collage export in the
 * background. The WPF markup loader calls Connect once per connection id, and each case stores the
 * target element in a field, subscribes one of the window's handlers, or does both. The export
 * code is written as BackgroundWorker handlers. RenderScaledCollage runs as the work step: it caps
 * the longer side of the document at 960 pixels, renders to disk and passes the file name on
 * through e.Result. OnWorkCompleted reads that name, opens the file and ends the busy state.
 * WaitBeforeClearingStatus only blocks its worker thread for ten seconds.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.Win32;
using Facebook;
using System.Dynamic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;

namespace App.Printing {
    public partial class CollageWindow : global::System.Windows.Window, global::System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// Dispatches on connectionId, and every case casts target to the element type expected for
        /// that id. A target of another type throws InvalidCastException, so the ids and casts here
        /// must stay in step with the markup. Where a case both stores and subscribes, the field is
        /// assigned first and the handler is then attached through that field. Each case returns,
        /// so a later case never runs for the same call.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            // Id 1 ignores target and subscribes the window's own Closing and Loaded events, so
            // Window_Closing can cancel a close through its CancelEventArgs.
            case 1:
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);

            this.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);

            return;
            // Ids 2 to 8 receive CommandBinding objects and attach only an Executed handler. The
            // bindings themselves are not kept in fields.
            case 2:
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.NewCmdExecuted);
            return;
            case 3:
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.OpenCmdExecuted);
            return;
            case 4:
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.SaveCmdExecuted);
            return;
            case 5:
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.SaveAsCmdExecuted);
            return;
            case 6:
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.PrintCmdExecuted);
            return;
            case 7:
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.CloseCmdExecuted);
            return;
            case 8:
            ((System.Windows.Input.CommandBinding)(target)).Executed += new System.Windows.Input.ExecutedRoutedEventHandler(this.HelpCmdExecuted);
            return;
            // Ids 9 and 10 only keep references to layout elements, for code elsewhere in the
            // class to use; no events are attached.
            case 9:
            this.MainGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 10:
            this.MainMenu = ((System.Windows.Controls.Menu)(target));
            return;
            // The three menu items are not stored in fields, so their Click handler is the only
            // link to them from code.
            case 11:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.VideoOverview_Click);

            return;
            case 12:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.PurchaseZalvoLio_Click);

            return;
            case 13:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.AboutZalvoLio_Click);

            return;
            // The tab control and its photos tab are kept only as references, with no handlers, so
            // any switching of tabs is done by code elsewhere through these fields.
            case 14:
            this.MainTabs = ((System.Windows.Controls.TabControl)(target));
            return;
            case 15:
            this.PhotosTab = ((System.Windows.Controls.TabItem)(target));
            return;
            // The add and remove buttons for photos are stored and given Click handlers in the
            // same case, so the field is never null once its handler can fire.
            case 16:
            this.AddPhotosButton = ((System.Windows.Controls.Button)(target));

            this.AddPhotosButton.Click += new System.Windows.RoutedEventHandler(this.addImagesButtonClicked);

            return;
            case 17:
            this.RemovePhotosButton = ((System.Windows.Controls.Button)(target));

            this.RemovePhotosButton.Click += new System.Windows.RoutedEventHandler(this.removeImageButtonClicked);

            return;
            // The photo list gets two handlers: Drop for dragged-in items and KeyDown for keyboard
            // input while the list has focus.
            case 18:
            this.PhotoList = ((System.Windows.Controls.ListBox)(target));

            this.PhotoList.Drop += new System.Windows.DragEventHandler(this.imageBrowser_Drop);

            this.PhotoList.KeyDown += new System.Windows.Input.KeyEventHandler(this.imageBrowser_KeyDown);

            return;
            case 19:
            this.PhotosHintLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 20:
            this.CollageTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 21:
            this.CollageTypeLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 22:
            this.CollageTypeCombo = ((System.Windows.Controls.ComboBox)(target));

            this.CollageTypeCombo.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeCollageType);

            return;
            case 23:
            this.PageSizeCombo = ((System.Windows.Controls.ComboBox)(target));

            this.PageSizeCombo.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeCollageSize);

            return;
            // Both orientation radios share changeOrientation and subscribe only to Checked. The
            // handler therefore runs once per switch, for the radio that became checked, and must
            // work out the orientation from that sender or from the radios' current state.
            case 24:
            this.LandscapeRadio = ((System.Windows.Controls.RadioButton)(target));

            this.LandscapeRadio.Checked += new System.Windows.RoutedEventHandler(this.changeOrientation);

            return;
            case 25:
            this.PortraitRadio = ((System.Windows.Controls.RadioButton)(target));

            this.PortraitRadio.Checked += new System.Windows.RoutedEventHandler(this.changeOrientation);

            return;
            // Ids 26 to 33 cover the row and column controls. The panels and labels are only
            // stored, and each add or remove button gets its own increase or decrease handler.
            case 26:
            this.RowsPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 27:
            this.RowsLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 28:
            this.AddRowButton = ((System.Windows.Controls.Button)(target));

            this.AddRowButton.Click += new System.Windows.RoutedEventHandler(this.increaseRowCount);

            return;
            case 29:
            this.RemoveRowButton = ((System.Windows.Controls.Button)(target));

            this.RemoveRowButton.Click += new System.Windows.RoutedEventHandler(this.decreaseRowCount);

            return;
            case 30:
            this.ColumnsPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 31:
            this.ColumnsLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 32:
            this.AddColumnButton = ((System.Windows.Controls.Button)(target));

            this.AddColumnButton.Click += new System.Windows.RoutedEventHandler(this.increaseColumnCount);

            return;
            case 33:
            this.RemoveColumnButton = ((System.Windows.Controls.Button)(target));

            this.RemoveColumnButton.Click += new System.Windows.RoutedEventHandler(this.decreaseColumnCount);

            return;
            case 34:
            this.SpacingPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            // Slider ValueChanged passes RoutedPropertyChangedEventArgs of double, so the handler
            // sees both the old and the new value. It fires on every change, including each step
            // of a drag.
            case 35:
            this.SpacingSlider = ((System.Windows.Controls.Slider)(target));

            this.SpacingSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeSpacing);

            return;
            case 36:
            this.CornerRadiusPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 37:
            this.CornerRadiusSlider = ((System.Windows.Controls.Slider)(target));

            this.CornerRadiusSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeCornerRadius);

            return;
            case 38:
            this.SymmetricSplitsPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            // Each check box here, like the ones further down, sends both Checked and Unchecked to
            // one handler. That handler has to read IsChecked to tell which way the box moved.
            case 39:
            this.SymmetricSplitsCheck = ((System.Windows.Controls.CheckBox)(target));

            this.SymmetricSplitsCheck.Checked += new System.Windows.RoutedEventHandler(this.changeSymmetric);

            this.SymmetricSplitsCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeSymmetric);

            return;
            case 40:
            this.TransparentBackgroundCheck = ((System.Windows.Controls.CheckBox)(target));

            this.TransparentBackgroundCheck.Checked += new System.Windows.RoutedEventHandler(this.changeBackgroundTransparency);

            this.TransparentBackgroundCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeBackgroundTransparency);

            return;
            // The background button opens the background image choice, and the Image at id 42 is
            // stored separately as its preview.
            case 41:
            this.BackgroundImageButton = ((System.Windows.Controls.Button)(target));

            this.BackgroundImageButton.Click += new System.Windows.RoutedEventHandler(this.changeBackgroundImage);

            return;
            case 42:
            this.BackgroundImagePreview = ((System.Windows.Controls.Image)(target));
            return;
            // The pattern check box and the pattern row buttons at ids 44 and 45 go with the
            // background image settings: the check box toggles pattern mode and the buttons change
            // the pattern's row count.
            case 43:
            this.BackgroundPatternCheck = ((System.Windows.Controls.CheckBox)(target));

            this.BackgroundPatternCheck.Checked += new System.Windows.RoutedEventHandler(this.changeBackgroundPictureIsPattern);

            this.BackgroundPatternCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeBackgroundPictureIsPattern);

            return;
            case 44:
            this.AddPatternRowButton = ((System.Windows.Controls.Button)(target));

            this.AddPatternRowButton.Click += new System.Windows.RoutedEventHandler(this.increaseImagePatternRowCount);

            return;
            case 45:
            this.RemovePatternRowButton = ((System.Windows.Controls.Button)(target));

            this.RemovePatternRowButton.Click += new System.Windows.RoutedEventHandler(this.decreaseImagePatternRowCount);

            return;
            // Colour buttons are paired with a Rectangle swatch in the next case. The swatch is
            // only stored, so the colour handler must update its fill itself.
            case 46:
            this.BackgroundColorButton = ((System.Windows.Controls.Button)(target));

            this.BackgroundColorButton.Click += new System.Windows.RoutedEventHandler(this.changeBackgroundColor);

            return;
            case 47:
            this.BackgroundColorSwatch = ((System.Windows.Shapes.Rectangle)(target));
            return;
            // Ids 48 to 57 wire the photo frame and shadow controls: two border style check boxes,
            // width and colour, then the shadow toggle and three shadow sliders.
            case 48:
            this.PhotoFramesPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 49:
            this.InstantCameraBorderCheck = ((System.Windows.Controls.CheckBox)(target));

            this.InstantCameraBorderCheck.Checked += new System.Windows.RoutedEventHandler(this.changeInstantCameraBorder);

            this.InstantCameraBorderCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeInstantCameraBorder);

            return;
            case 50:
            this.StampBorderCheck = ((System.Windows.Controls.CheckBox)(target));

            this.StampBorderCheck.Checked += new System.Windows.RoutedEventHandler(this.changeStampBorder);

            this.StampBorderCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeStampBorder);

            return;
            case 51:
            this.FrameWidthSlider = ((System.Windows.Controls.Slider)(target));

            this.FrameWidthSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeBorderWidth);

            return;
            case 52:
            this.FrameColorButton = ((System.Windows.Controls.Button)(target));

            this.FrameColorButton.Click += new System.Windows.RoutedEventHandler(this.changeBorderColor);

            return;
            case 53:
            this.FrameColorSwatch = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 54:
            this.DrawShadowCheck = ((System.Windows.Controls.CheckBox)(target));

            this.DrawShadowCheck.Checked += new System.Windows.RoutedEventHandler(this.changeDrawShadow);

            this.DrawShadowCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeDrawShadow);

            return;
            case 55:
            this.ShadowXOffsetSlider = ((System.Windows.Controls.Slider)(target));

            this.ShadowXOffsetSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeShadowXOffset);

            return;
            case 56:
            this.ShadowYOffsetSlider = ((System.Windows.Controls.Slider)(target));

            this.ShadowYOffsetSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeShadowYOffset);

            return;
            case 57:
            this.ShadowBlurSlider = ((System.Windows.Controls.Slider)(target));

            this.ShadowBlurSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeShadowBlur);

            return;
            // Ids 58 to 60 store the text tab and two grids on it, with no handlers; their
            // visibility is up to code elsewhere.
            case 58:
            this.TextTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 59:
            this.TextHintGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 60:
            this.TextLockedGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 61:
            this.AddTextButton = ((System.Windows.Controls.Button)(target));

            this.AddTextButton.Click += new System.Windows.RoutedEventHandler(this.addTextButton_Click);

            return;
            case 62:
            this.TextContentPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            // TextChanged fires on every edit to the box, so contentTextBox_TextChanged runs once
            // per keystroke or paste, not once when editing ends.
            case 63:
            this.TextContentBox = ((System.Windows.Controls.TextBox)(target));

            this.TextContentBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.contentTextBox_TextChanged);

            return;
            case 64:
            this.TextContentLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 65:
            this.FontPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 66:
            this.FontNameLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 67:
            this.SelectFontButton = ((System.Windows.Controls.Button)(target));

            this.SelectFontButton.Click += new System.Windows.RoutedEventHandler(this.selectFontButton_Click);

            return;
            // The three alignment radios share changeTextAlignment and subscribe only to Checked,
            // so each change of alignment calls the handler once, for the newly checked radio.
            case 68:
            this.AlignLeftRadio = ((System.Windows.Controls.RadioButton)(target));

            this.AlignLeftRadio.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);

            return;
            case 69:
            this.AlignCenterRadio = ((System.Windows.Controls.RadioButton)(target));

            this.AlignCenterRadio.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);

            return;
            case 70:
            this.AlignRightRadio = ((System.Windows.Controls.RadioButton)(target));

            this.AlignRightRadio.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);

            return;
            case 71:
            this.TextColorButton = ((System.Windows.Controls.Button)(target));

            this.TextColorButton.Click += new System.Windows.RoutedEventHandler(this.changeTextColor);

            return;
            case 72:
            this.TextColorSwatch = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 73:
            this.TextBackgroundPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            // Ids 73 to 82 wire the text background and text shadow settings in the same pattern
            // as the photo settings: panels stored, sliders on ValueChanged, check boxes on both
            // Checked and Unchecked, and a colour button with its swatch.
            case 74:
            this.TextBackgroundSettingsPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 75:
            this.TextBackgroundOpacitySlider = ((System.Windows.Controls.Slider)(target));

            this.TextBackgroundOpacitySlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.textBackgroundOpacityChanged);

            return;
            case 76:
            this.TextBackgroundColorButton = ((System.Windows.Controls.Button)(target));

            this.TextBackgroundColorButton.Click += new System.Windows.RoutedEventHandler(this.changeTextBackgroundColor);

            return;
            case 77:
            this.TextBackgroundColorSwatch = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 78:
            this.TextShadowPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 79:
            this.TextShadowCheck = ((System.Windows.Controls.CheckBox)(target));

            this.TextShadowCheck.Checked += new System.Windows.RoutedEventHandler(this.changeTextDrawShadow);

            this.TextShadowCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeTextDrawShadow);

            return;
            case 80:
            this.TextShadowXOffsetSlider = ((System.Windows.Controls.Slider)(target));

            this.TextShadowXOffsetSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeTextShadowXOffset);

            return;
            case 81:
            this.TextShadowYOffsetSlider = ((System.Windows.Controls.Slider)(target));

            this.TextShadowYOffsetSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeTextShadowYOffset);

            return;
            case 82:
            this.TextShadowBlurSlider = ((System.Windows.Controls.Slider)(target));

            this.TextShadowBlurSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeTextShadowBlur);

            return;
            // Ids 83 to 91 are the toolbar over the canvas. Each button's handler acts on the
            // selected picture or text, or on all pictures, as its name says.
            case 83:
            this.PictureButtonsBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 84:
            this.ShuffleButton = ((System.Windows.Controls.Button)(target));

            this.ShuffleButton.Click += new System.Windows.RoutedEventHandler(this.shuffle);

            return;
            case 85:
            this.RemoveSelectedButton = ((System.Windows.Controls.Button)(target));

            this.RemoveSelectedButton.Click += new System.Windows.RoutedEventHandler(this.removeSelectedPictureOrText);

            return;
            case 86:
            this.UseAsBackgroundButton = ((System.Windows.Controls.Button)(target));

            this.UseAsBackgroundButton.Click += new System.Windows.RoutedEventHandler(this.setSelectedPictureAsBackground);

            return;
            case 87:
            this.PutInCenterButton = ((System.Windows.Controls.Button)(target));

            this.PutInCenterButton.Click += new System.Windows.RoutedEventHandler(this.setSelectedPictureAsCenter);

            return;
            case 88:
            this.BringToFrontButton = ((System.Windows.Controls.Button)(target));

            this.BringToFrontButton.Click += new System.Windows.RoutedEventHandler(this.moveSelectedPictureUp);

            return;
            case 89:
            this.SendToBackButton = ((System.Windows.Controls.Button)(target));

            this.SendToBackButton.Click += new System.Windows.RoutedEventHandler(this.moveSelectedPictureDown);

            return;
            case 90:
            this.RemixButton = ((System.Windows.Controls.Button)(target));

            this.RemixButton.Click += new System.Windows.RoutedEventHandler(this.remix);

            return;
            case 91:
            this.StraightenAllButton = ((System.Windows.Controls.Button)(target));

            this.StraightenAllButton.Click += new System.Windows.RoutedEventHandler(this.setAllRotationsZero);

            return;
            case 92:
            this.CanvasBorder = ((System.Windows.Controls.Border)(target));
            return;
            // The canvas is cast to ImagePreviewHost instead of a System.Windows type, so the
            // markup must declare that type at this id.
            case 93:
            this.CollageCanvas = ((ImagePreviewHost)(target));
            return;
            case 94:
            this.FooterBorder = ((System.Windows.Controls.Border)(target));
            return;
            // The lock check boxes use the same Checked and Unchecked pairing as the other
            // toggles, so each handler has to read the current IsChecked.
            case 95:
            this.LockPicturesCheck = ((System.Windows.Controls.CheckBox)(target));

            this.LockPicturesCheck.Checked += new System.Windows.RoutedEventHandler(this.changeLockPictures);

            this.LockPicturesCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeLockPictures);

            return;
            case 96:
            this.LockTextCheck = ((System.Windows.Controls.CheckBox)(target));

            this.LockTextCheck.Checked += new System.Windows.RoutedEventHandler(this.changeLockText);

            this.LockTextCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeLockText);

            return;
            case 97:
            this.FacebookButton = ((System.Windows.Controls.Button)(target));

            this.FacebookButton.Click += new System.Windows.RoutedEventHandler(this.facebookButton_Click);

            return;
            // StatusBar comes from System.Windows.Controls.Primitives, not
            // System.Windows.Controls, so the full name is written out here.
            case 98:
            this.StatusBar = ((System.Windows.Controls.Primitives.StatusBar)(target));
            return;
            }
            // This line is reached only when connectionId matches none of the cases above, because
            // each case returns before it.
            this.isInitialized = true;
        }

        #region "Export collage"
       
        /// <summary>
        /// As a DoWork handler it does nothing but hold its worker thread, so a completion handler
        /// on the same worker runs about ten seconds after the worker starts. It is static and
        /// touches no window state.
        /// </summary>
        private static void WaitBeforeClearingStatus(object s, DoWorkEventArgs args)
        {
            // 10000 milliseconds is ten seconds. The sleep blocks only the worker thread, not the
            // UI thread that started the worker.
            Thread.Sleep(10000);
        }

        /// <summary>
        /// Completion handler for the render worker. It receives the file name that
        /// RenderScaledCollage stored in e.Result, opens that file when there is one, and then ends
        /// the busy state.
        /// </summary>
        private void OnWorkCompleted(object s, RunWorkerCompletedEventArgs args) {
            // Memory is released once before the file is opened and again after the busy state
            // ends, so both the render and the opening are followed by a cleanup.
            BusyIndicator.ReleaseMemory();

            // A failed render has no Result to read (reading it rethrows the error), so it counts as
            // no file.
            string outputFile = args.Error == null ? (string)args.Result : null;

            // A null name, from a failed render, skips opening anything but still reaches EndBusy
            // below, so the window always leaves the busy state.
            if (outputFile != null) {
                Process.Start(outputFile);
            }
            
            // EndBusy is called here with null after the output file has been opened.
            this.EndBusy(null);
            // The second release comes after EndBusy, so anything the busy state still held when
            // it ended is included.
            BusyIndicator.ReleaseMemory();
        }

        /// <summary>
        /// DoWork handler that fits the collage inside 960 pixels on its longer side, keeping the
        /// aspect ratio, then renders it to disk. The file name is returned through e.Result for
        /// OnWorkCompleted to read. It runs on the worker thread, so renderSmartCollageToDisk is
        /// called off the UI thread.
        /// </summary>
        private void RenderScaledCollage(Object sender, DoWorkEventArgs e)
        {
            String fileName;

            // The full document size is the default, and it is kept unchanged when the check below
            // does not apply.
            int collageWidth = document.Width;
            int collageHeight = document.Height;

            // When width and height are equal, the height is taken. Both values are the same in
            // that case, so the result does not change.
            int collageMaxSize = (document.Width > document.Height) ? document.Width : document.Height;

            // Only documents larger than 960 are scaled. A collage of 800 by 600 keeps its size,
            // because this code only shrinks and never enlarges.
            if (collageMaxSize > 960)
            {
                // Landscape case: for 3000 by 2000 the width becomes 960 and the height 960 times
                // 2000/3000, which is 640.
                if (document.Width > document.Height)
                {
                    collageWidth = 960;
                    // The cast to double makes the division fractional, since integer division of
                    // a smaller side by a larger one would give 0. The int cast truncates: 1000 by
                    // 333 gives 960 times 0.333, which is 319.68, so 319.
                    collageHeight = (int)(960d * ((double)document.Height / document.Width));
                }
                else
                {
                    // Portrait and square documents land here. For 1500 by 2400 the height becomes
                    // 960 and the width 960 times 0.625, which is 600; for 1200 by 1200 both sides
                    // become 960.
                    collageHeight = 960;
                    collageWidth = (int)(960d * ((double)document.Width / document.Height));
                }
            }

            // The scaled size, not the document size, is passed on, so the exported file is at
            // most 960 pixels on its longer side.
            fileName = renderSmartCollageToDisk(collageWidth, collageHeight);

            // Memory is released on the worker thread right after rendering, before the result
            // goes back to the completion handler.
            BusyIndicator.ReleaseMemory();

            // return the result through the event so we don't need to call Invoke()
            e.Result = fileName;
        }
        #endregion

        
    }
}
