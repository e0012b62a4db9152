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
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Each id matches one element in the window's markup, in markup order, so renumbering
            // the markup means updating these cases to match.
            switch (connectionId)
            {
            // Id 1 is the window itself, so its lifecycle events are hooked here rather than on a
            // child element.
            case 1:
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);

            this.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);

            return;
            // Ids 2 to 8 are command bindings; only Executed is hooked, so nothing here changes
            // whether a command can run.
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
            case 9:
            this.MainGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 10:
            this.MainMenu = ((System.Windows.Controls.Menu)(target));
            return;
            case 11:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.VideoOverview_Click);

            return;
            case 12:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.PurchaseZalvoLio_Click);

            return;
            case 13:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.AboutZalvoLio_Click);

            return;
            case 14:
            this.MainTabs = ((System.Windows.Controls.TabControl)(target));
            return;
            case 15:
            this.PageSetupTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 16:
            this.BrowseButton = ((System.Windows.Controls.Button)(target));

            this.BrowseButton.Click += new System.Windows.RoutedEventHandler(this.addImagesButtonClicked);

            return;
            case 17:
            this.CancelButton = ((System.Windows.Controls.Button)(target));

            this.CancelButton.Click += new System.Windows.RoutedEventHandler(this.removeImageButtonClicked);

            return;
            case 18:
            this.PageList = ((System.Windows.Controls.ListBox)(target));

            // Pictures dropped or keys pressed on the list are routed to the image-browser
            // handlers.
            this.PageList.Drop += new System.Windows.DragEventHandler(this.imageBrowser_Drop);

            this.PageList.KeyDown += new System.Windows.Input.KeyEventHandler(this.imageBrowser_KeyDown);

            return;
            case 19:
            this.SizeLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 20:
            this.ExportTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 21:
            this.FormatLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 22:
            this.OrientationCombo = ((System.Windows.Controls.ComboBox)(target));

            this.OrientationCombo.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeCollageType);

            return;
            case 23:
            this.PageSizeCombo = ((System.Windows.Controls.ComboBox)(target));

            this.PageSizeCombo.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.changeCollageSize);

            return;
            case 24:
            this.PortraitRadio = ((System.Windows.Controls.RadioButton)(target));

            // Both radios share one handler and hook only Checked; the handler runs for whichever
            // radio becomes checked.
            this.PortraitRadio.Checked += new System.Windows.RoutedEventHandler(this.changeOrientation);

            return;
            case 25:
            this.LandscapeRadio = ((System.Windows.Controls.RadioButton)(target));

            this.LandscapeRadio.Checked += new System.Windows.RoutedEventHandler(this.changeOrientation);

            return;
            case 26:
            this.OrientationPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 27:
            this.MarginLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 28:
            this.MarginsButton = ((System.Windows.Controls.Button)(target));

            this.MarginsButton.Click += new System.Windows.RoutedEventHandler(this.increaseRowCount);

            return;
            case 29:
            this.ExportButton = ((System.Windows.Controls.Button)(target));

            this.ExportButton.Click += new System.Windows.RoutedEventHandler(this.decreaseRowCount);

            return;
            case 30:
            this.ScalePanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 31:
            this.ScaleLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 32:
            this.ScaleDownButton = ((System.Windows.Controls.Button)(target));

            this.ScaleDownButton.Click += new System.Windows.RoutedEventHandler(this.increaseColumnCount);

            return;
            case 33:
            this.ScaleUpButton = ((System.Windows.Controls.Button)(target));

            this.ScaleUpButton.Click += new System.Windows.RoutedEventHandler(this.decreaseColumnCount);

            return;
            case 34:
            this.SliderPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 35:
            this.ZoomSlider = ((System.Windows.Controls.Slider)(target));

            this.ZoomSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeSpacing);

            return;
            case 36:
            this.ContrastPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 37:
            this.ContrastSlider = ((System.Windows.Controls.Slider)(target));

            this.ContrastSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeCornerRadius);

            return;
            case 38:
            this.OptionsPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 39:
            this.IncludeTitleCheck = ((System.Windows.Controls.CheckBox)(target));

            // Checked and Unchecked both go to the same handler, so the setting is reapplied on
            // every toggle, not only when it is turned on.
            this.IncludeTitleCheck.Checked += new System.Windows.RoutedEventHandler(this.changeSymmetric);

            this.IncludeTitleCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeSymmetric);

            return;
            case 40:
            this.IncludeDateCheck = ((System.Windows.Controls.CheckBox)(target));

            this.IncludeDateCheck.Checked += new System.Windows.RoutedEventHandler(this.changeBackgroundTransparency);

            this.IncludeDateCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeBackgroundTransparency);

            return;
            case 41:
            this.PreviewButton = ((System.Windows.Controls.Button)(target));

            this.PreviewButton.Click += new System.Windows.RoutedEventHandler(this.changeBackgroundImage);

            return;
            case 42:
            this.PreviewImage = ((System.Windows.Controls.Image)(target));
            return;
            case 43:
            this.ShowGridCheck = ((System.Windows.Controls.CheckBox)(target));

            this.ShowGridCheck.Checked += new System.Windows.RoutedEventHandler(this.changeBackgroundPictureIsPattern);

            this.ShowGridCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeBackgroundPictureIsPattern);

            return;
            case 44:
            this.PrintButton = ((System.Windows.Controls.Button)(target));

            this.PrintButton.Click += new System.Windows.RoutedEventHandler(this.increaseImagePatternRowCount);

            return;
            case 45:
            this.CopyButton = ((System.Windows.Controls.Button)(target));

            this.CopyButton.Click += new System.Windows.RoutedEventHandler(this.decreaseImagePatternRowCount);

            return;
            case 46:
            this.SaveAsButton = ((System.Windows.Controls.Button)(target));

            this.SaveAsButton.Click += new System.Windows.RoutedEventHandler(this.changeBackgroundColor);

            return;
            case 47:
            this.PageShadow = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 48:
            this.StatusPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 49:
            this.GrayscaleCheck = ((System.Windows.Controls.CheckBox)(target));

            this.GrayscaleCheck.Checked += new System.Windows.RoutedEventHandler(this.changeInstantCameraBorder);

            this.GrayscaleCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeInstantCameraBorder);

            return;
            case 50:
            this.BorderCheck = ((System.Windows.Controls.CheckBox)(target));

            this.BorderCheck.Checked += new System.Windows.RoutedEventHandler(this.changeStampBorder);

            this.BorderCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeStampBorder);

            return;
            case 51:
            this.BorderSlider = ((System.Windows.Controls.Slider)(target));

            this.BorderSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeBorderWidth);

            return;
            case 52:
            this.ResetBorderButton = ((System.Windows.Controls.Button)(target));

            this.ResetBorderButton.Click += new System.Windows.RoutedEventHandler(this.changeBorderColor);

            return;
            case 53:
            this.PageBorderRect = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 54:
            this.FitToPageCheck = ((System.Windows.Controls.CheckBox)(target));

            this.FitToPageCheck.Checked += new System.Windows.RoutedEventHandler(this.changeDrawShadow);

            this.FitToPageCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeDrawShadow);

            return;
            case 55:
            this.DpiSlider = ((System.Windows.Controls.Slider)(target));

            this.DpiSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeShadowXOffset);

            return;
            case 56:
            this.QualitySlider = ((System.Windows.Controls.Slider)(target));

            this.QualitySlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeShadowYOffset);

            return;
            case 57:
            this.OpacitySlider = ((System.Windows.Controls.Slider)(target));

            this.OpacitySlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeShadowBlur);

            return;
            case 58:
            this.LayoutTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 59:
            this.LayoutGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 60:
            this.PreviewGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 61:
            this.RefreshButton = ((System.Windows.Controls.Button)(target));

            this.RefreshButton.Click += new System.Windows.RoutedEventHandler(this.addTextButton_Click);

            return;
            case 62:
            this.FilenamePanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 63:
            this.FileNameBox = ((System.Windows.Controls.TextBox)(target));

            this.FileNameBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.contentTextBox_TextChanged);

            return;
            case 64:
            this.FileNameLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 65:
            this.FormatPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 66:
            this.FormatTitleLabel = ((System.Windows.Controls.Label)(target));
            return;
            case 67:
            this.BrowseOutputButton = ((System.Windows.Controls.Button)(target));

            this.BrowseOutputButton.Click += new System.Windows.RoutedEventHandler(this.selectFontButton_Click);

            return;
            case 68:
            this.PngRadio = ((System.Windows.Controls.RadioButton)(target));

            // The three radios share one handler, which runs once for whichever of them becomes
            // checked.
            this.PngRadio.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);

            return;
            case 69:
            this.JpegRadio = ((System.Windows.Controls.RadioButton)(target));

            this.JpegRadio.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);

            return;
            case 70:
            this.TiffRadio = ((System.Windows.Controls.RadioButton)(target));

            this.TiffRadio.Checked += new System.Windows.RoutedEventHandler(this.changeTextAlignment);

            return;
            case 71:
            this.ConvertButton = ((System.Windows.Controls.Button)(target));

            this.ConvertButton.Click += new System.Windows.RoutedEventHandler(this.changeTextColor);

            return;
            case 72:
            this.AccentRect = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 73:
            this.BottomPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 74:
            this.TopPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 75:
            this.WidthSlider = ((System.Windows.Controls.Slider)(target));

            this.WidthSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.textBackgroundOpacityChanged);

            return;
            case 76:
            this.CloseButton = ((System.Windows.Controls.Button)(target));

            this.CloseButton.Click += new System.Windows.RoutedEventHandler(this.changeTextBackgroundColor);

            return;
            case 77:
            this.MarginRect = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 78:
            this.BackgroundPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 79:
            this.ShadowCheck = ((System.Windows.Controls.CheckBox)(target));

            this.ShadowCheck.Checked += new System.Windows.RoutedEventHandler(this.changeTextDrawShadow);

            this.ShadowCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeTextDrawShadow);

            return;
            case 80:
            this.HeightSlider = ((System.Windows.Controls.Slider)(target));

            this.HeightSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeTextShadowXOffset);

            return;
            case 81:
            this.RotationSlider = ((System.Windows.Controls.Slider)(target));

            this.RotationSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeTextShadowYOffset);

            return;
            case 82:
            this.SharpnessSlider = ((System.Windows.Controls.Slider)(target));

            this.SharpnessSlider.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<double>(this.changeTextShadowBlur);

            return;
            case 83:
            this.PreviewBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 84:
            this.UndoButton = ((System.Windows.Controls.Button)(target));

            this.UndoButton.Click += new System.Windows.RoutedEventHandler(this.shuffle);

            return;
            case 85:
            this.RedoButton = ((System.Windows.Controls.Button)(target));

            this.RedoButton.Click += new System.Windows.RoutedEventHandler(this.removeSelectedPictureOrText);

            return;
            case 86:
            this.NextPageButton = ((System.Windows.Controls.Button)(target));

            this.NextPageButton.Click += new System.Windows.RoutedEventHandler(this.setSelectedPictureAsBackground);

            return;
            case 87:
            this.PreviousPageButton = ((System.Windows.Controls.Button)(target));

            this.PreviousPageButton.Click += new System.Windows.RoutedEventHandler(this.setSelectedPictureAsCenter);

            return;
            case 88:
            this.ZoomInButton = ((System.Windows.Controls.Button)(target));

            this.ZoomInButton.Click += new System.Windows.RoutedEventHandler(this.moveSelectedPictureUp);

            return;
            case 89:
            this.ZoomOutButton = ((System.Windows.Controls.Button)(target));

            this.ZoomOutButton.Click += new System.Windows.RoutedEventHandler(this.moveSelectedPictureDown);

            return;
            case 90:
            this.FitButton = ((System.Windows.Controls.Button)(target));

            this.FitButton.Click += new System.Windows.RoutedEventHandler(this.remix);

            return;
            case 91:
            this.ResetButton = ((System.Windows.Controls.Button)(target));

            this.ResetButton.Click += new System.Windows.RoutedEventHandler(this.setAllRotationsZero);

            return;
            case 92:
            this.StatusBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 93:
            // This element is the custom ImagePreviewHost type, not a standard control, so the
            // cast depends on that type being used in the markup.
            this.AppHost = ((ImagePreviewHost)(target));
            return;
            case 94:
            this.FooterBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 95:
            this.AutoRotateCheck = ((System.Windows.Controls.CheckBox)(target));

            this.AutoRotateCheck.Checked += new System.Windows.RoutedEventHandler(this.changeLockPictures);

            this.AutoRotateCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeLockPictures);

            return;
            case 96:
            this.CenterCheck = ((System.Windows.Controls.CheckBox)(target));

            this.CenterCheck.Checked += new System.Windows.RoutedEventHandler(this.changeLockText);

            this.CenterCheck.Unchecked += new System.Windows.RoutedEventHandler(this.changeLockText);

            return;
            case 97:
            this.HelpButton = ((System.Windows.Controls.Button)(target));

            this.HelpButton.Click += new System.Windows.RoutedEventHandler(this.facebookButton_Click);

            return;
            case 98:
            this.StatusBar = ((System.Windows.Controls.Primitives.StatusBar)(target));
            return;
            }
            // Every known id above returns early, so this line is reached only for an id outside 1
            // to 98.
            this.isInitialized = true;
        }

        #region "Export collage"
       
        /// <summary>
        /// This blocks the background worker thread, not the UI thread, for 10000 ms before it
        /// finishes.
        /// </summary>
        private static void WaitBeforeWork(object s, DoWorkEventArgs args)
        {
            Thread.Sleep(10000);
        }

        /// <summary>
        /// This runs when the background work finishes, and Result carries whatever the work
        /// handler stored in e.Result.
        /// </summary>
        private void OnWorkCompleted(object s, RunWorkerCompletedEventArgs args) {
            BusyIndicator.ReleaseMemory();

            // A failed render has no Result to read (reading it rethrows the error), so it counts as
            // no file.
            string outputFile = args.Error == null ? (string)args.Result : null;

            // A null result means no file was produced, so nothing is opened.
            if (outputFile != null) {
                // Starting a process with a file path opens the file in the program the shell
                // associates with its type.
                Process myProcess = Process.Start(outputFile);
            }
            
            // EndBusyAndLoad is called here with null after the output file has been opened.
            this.EndBusyAndLoad(null);
            BusyIndicator.ReleaseMemory();
        }

        /// <summary>
        /// This runs as DoWork on a background thread and renders a copy whose longest edge is at
        /// most 960 pixels.
        /// </summary>
        private void RenderScaledCollage(Object sender, DoWorkEventArgs e)
        {
            String fileName;

            // These start as the full document size and stay that way when neither side exceeds
            // 960.
            int collageWidth = document.Width;
            int collageHeight = document.Height;

            // When the sides are equal, either value serves as the maximum.
            int collageMaxSize = (document.Width > document.Height) ? document.Width : document.Height;

            // Scaling happens only when the longest side is over 960, so the side used as a
            // divisor is always over 960 and never zero.
            if (collageMaxSize > 960)
            {
                // A landscape document pins its width to 960 and scales its height to keep the
                // aspect ratio, so 1920 by 1080 becomes 960 by 540.
                if (document.Width > document.Height)
                {
                    collageWidth = 960;
                    // The cast truncates toward zero, so 1000 by 333 gives 960 times 0.333, about
                    // 319.68, which becomes 319.
                    collageHeight = (int)(960d * ((double)document.Height / (double)document.Width));
                }
                else
                {
                    collageHeight = 960;
                    collageWidth = (int)(960d * ((double)document.Width / (double)document.Height));
                }
            }

            // The rendered file's name is returned and later opened when the work completes.
            fileName = renderSmartCollageToDisk(@collageWidth, @collageHeight);

            BusyIndicator.ReleaseMemory();

            // return the result through the event so we don't need to call Invoke()
            e.Result = fileName;
        }
        #endregion

        
    }
}
