namespace App.Printing {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class CollageWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        private string documentPath;

        private DrawingView document;

        private System.Collections.ArrayList pageSizes;

        private System.Collections.ArrayList shownPageSizes;

        private bool isRefreshing;

        private bool isBusy;

        internal System.Windows.Controls.Grid MainGrid;

        internal System.Windows.Controls.Menu MainMenu;

        internal System.Windows.Controls.TabControl MainTabs;

        internal System.Windows.Controls.TabItem PhotosTab;

        internal System.Windows.Controls.Button AddPhotosButton;

        internal System.Windows.Controls.Button RemovePhotosButton;

        internal System.Windows.Controls.ListBox PhotoList;

        internal System.Windows.Controls.Label PhotosHintLabel;

        internal System.Windows.Controls.TabItem CollageTab;

        internal System.Windows.Controls.Label CollageTypeLabel;

        internal System.Windows.Controls.ComboBox CollageTypeCombo;

        internal System.Windows.Controls.ComboBox PageSizeCombo;

        internal System.Windows.Controls.RadioButton LandscapeRadio;

        internal System.Windows.Controls.RadioButton PortraitRadio;

        internal System.Windows.Controls.StackPanel RowsPanel;

        internal System.Windows.Controls.Label RowsLabel;

        internal System.Windows.Controls.Button AddRowButton;

        internal System.Windows.Controls.Button RemoveRowButton;

        internal System.Windows.Controls.StackPanel ColumnsPanel;

        internal System.Windows.Controls.Label ColumnsLabel;

        internal System.Windows.Controls.Button AddColumnButton;

        internal System.Windows.Controls.Button RemoveColumnButton;

        internal System.Windows.Controls.StackPanel SpacingPanel;

        internal System.Windows.Controls.Slider SpacingSlider;

        internal System.Windows.Controls.StackPanel CornerRadiusPanel;

        internal System.Windows.Controls.Slider CornerRadiusSlider;

        internal System.Windows.Controls.StackPanel SymmetricSplitsPanel;

        internal System.Windows.Controls.CheckBox SymmetricSplitsCheck;

        internal System.Windows.Controls.CheckBox TransparentBackgroundCheck;

        internal System.Windows.Controls.Button BackgroundImageButton;

        internal System.Windows.Controls.Image BackgroundImagePreview;

        internal System.Windows.Controls.CheckBox BackgroundPatternCheck;

        internal System.Windows.Controls.Button AddPatternRowButton;

        internal System.Windows.Controls.Button RemovePatternRowButton;

        internal System.Windows.Controls.Button BackgroundColorButton;

        internal System.Windows.Shapes.Rectangle BackgroundColorSwatch;

        internal System.Windows.Controls.StackPanel PhotoFramesPanel;

        internal System.Windows.Controls.CheckBox InstantCameraBorderCheck;

        internal System.Windows.Controls.CheckBox StampBorderCheck;

        internal System.Windows.Controls.Slider FrameWidthSlider;

        internal System.Windows.Controls.Button FrameColorButton;

        internal System.Windows.Shapes.Rectangle FrameColorSwatch;

        internal System.Windows.Controls.CheckBox DrawShadowCheck;

        internal System.Windows.Controls.Slider ShadowXOffsetSlider;

        internal System.Windows.Controls.Slider ShadowYOffsetSlider;

        internal System.Windows.Controls.Slider ShadowBlurSlider;

        internal System.Windows.Controls.TabItem TextTab;

        internal System.Windows.Controls.Grid TextHintGrid;

        internal System.Windows.Controls.Grid TextLockedGrid;

        internal System.Windows.Controls.Button AddTextButton;

        internal System.Windows.Controls.StackPanel TextContentPanel;

        internal System.Windows.Controls.TextBox TextContentBox;

        internal System.Windows.Controls.Label TextContentLabel;

        internal System.Windows.Controls.StackPanel FontPanel;

        internal System.Windows.Controls.Label FontNameLabel;

        internal System.Windows.Controls.Button SelectFontButton;

        internal System.Windows.Controls.RadioButton AlignLeftRadio;

        internal System.Windows.Controls.RadioButton AlignCenterRadio;

        internal System.Windows.Controls.RadioButton AlignRightRadio;

        internal System.Windows.Controls.Button TextColorButton;

        internal System.Windows.Shapes.Rectangle TextColorSwatch;

        internal System.Windows.Controls.StackPanel TextBackgroundPanel;

        internal System.Windows.Controls.StackPanel TextBackgroundSettingsPanel;

        internal System.Windows.Controls.Slider TextBackgroundOpacitySlider;

        internal System.Windows.Controls.Button TextBackgroundColorButton;

        internal System.Windows.Shapes.Rectangle TextBackgroundColorSwatch;

        internal System.Windows.Controls.StackPanel TextShadowPanel;

        internal System.Windows.Controls.CheckBox TextShadowCheck;

        internal System.Windows.Controls.Slider TextShadowXOffsetSlider;

        internal System.Windows.Controls.Slider TextShadowYOffsetSlider;

        internal System.Windows.Controls.Slider TextShadowBlurSlider;

        internal System.Windows.Controls.Border PictureButtonsBorder;

        internal System.Windows.Controls.Button ShuffleButton;

        internal System.Windows.Controls.Button RemoveSelectedButton;

        internal System.Windows.Controls.Button UseAsBackgroundButton;

        internal System.Windows.Controls.Button PutInCenterButton;

        internal System.Windows.Controls.Button BringToFrontButton;

        internal System.Windows.Controls.Button SendToBackButton;

        internal System.Windows.Controls.Button RemixButton;

        internal System.Windows.Controls.Button StraightenAllButton;

        internal System.Windows.Controls.Border CanvasBorder;

        internal ImagePreviewHost CollageCanvas;

        internal System.Windows.Controls.Border FooterBorder;

        internal System.Windows.Controls.CheckBox LockPicturesCheck;

        internal System.Windows.Controls.CheckBox LockTextCheck;

        internal System.Windows.Controls.Button FacebookButton;

        internal System.Windows.Controls.Primitives.StatusBar StatusBar;

        private bool isInitialized;

        public CollageWindow() {
            if (!StartupGuard.IsValid()) {
                StartupGuard.Shutdown();
            }
            this.pageSizes = new System.Collections.ArrayList();
            this.pageSizes.Add(new PageSize(851, 315, 96, PackedStrings.ReadPackedString(5009), false, false));
            this.pageSizes.Add(new PageSize(900, 600, 96, PackedStrings.ReadPackedString(5050), false, false));
            this.pageSizes.Add(new PageSize(1050, 750, 96, PackedStrings.ReadPackedString(5091), false, false));
            this.pageSizes.Add(new PageSize(1500, 900, 96, PackedStrings.ReadPackedString(5124), false, false));
            this.pageSizes.Add(new PageSize(1800, 1200, 96, PackedStrings.ReadPackedString(5135), false, false));
            this.pageSizes.Add(new PageSize(2100, 1500, 96, PackedStrings.ReadPackedString(5164), false, false));
            this.pageSizes.Add(new PageSize(1800, 1800, 96, PackedStrings.ReadPackedString(5175), false, false));
            this.pageSizes.Add(new PageSize(2400, 1800, 96, PackedStrings.ReadPackedString(5200), false, false));
            this.pageSizes.Add(new PageSize(3000, 2400, 96, PackedStrings.ReadPackedString(5211), false, false));
            this.pageSizes.Add(new PageSize(3600, 2400, 96, PackedStrings.ReadPackedString(5224), false, false));
            this.pageSizes.Add(new PageSize(3508, 2480, 96, PackedStrings.ReadPackedString(5237), false, false));
            this.pageSizes.Add(new PageSize(3600, 3600, 96, PackedStrings.ReadPackedString(5242), false, false));
            this.pageSizes.Add(new PageSize(4200, 3300, 96, PackedStrings.ReadPackedString(5271), false, false));
            this.pageSizes.Add(new PageSize(4800, 3600, 96, PackedStrings.ReadPackedString(5286), false, false));
            this.pageSizes.Add(new PageSize(5400, 3600, 96, PackedStrings.ReadPackedString(5301), false, false));
            this.pageSizes.Add(new PageSize(6000, 4800, 96, PackedStrings.ReadPackedString(5316), false, false));
            this.pageSizes.Add(new PageSize(7200, 5400, 96, PackedStrings.ReadPackedString(5331), false, false));
            this.pageSizes.Add(new PageSize(9000, 6000, 96, PackedStrings.ReadPackedString(5346), false, false));

            this.shownPageSizes = new System.Collections.ArrayList();
            this.RebuildPageSizeList();
            this.document = new ImageCloudPanel();
            BusyIndicator.Initialize();
            this.InitializeComponent();
            this.InitializeEventHandlers();
            this.CollageCanvas.OwnerWindow = this;
            this.PageSizeCombo.Items.Clear();
            foreach (PageSize pageSize in this.shownPageSizes) {
                System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem();
                item.Content = pageSize.GetDisplayName();
                this.PageSizeCombo.Items.Add(item);
            }
            this.LoadSettings();
            this.RefreshEditorControls();
            this.updateLayout();
            this.UpdateButtonStates();
            this.UpdateTitle();

            if ((System.Windows.Application.Current.Properties[PackedStrings.ReadPackedString(5375)] != null)) {
                string startupPath = System.Windows.Application.Current.Properties[PackedStrings.ReadPackedString(5375)].ToString();
                if ((startupPath != null)) {
                    try {
                        byte[] data = System.IO.File.ReadAllBytes(startupPath);
                        this.loadCollage(data, startupPath);
                    }
                    catch (System.Exception ) {
                        this.NotCollageFile();
                    }
                }
            }
        }

        private string GetDocumentFileName() {
            if ((this.documentPath == null)) {
                return PackedStrings.ReadPackedString(1734);
            }
            return System.IO.Path.GetFileName(this.documentPath);
        }

        private void UpdateTitle() {
            this.Title = ((PackedStrings.ReadPackedString(1751) + this.GetDocumentFileName()) + ((this.document.IsModified == true) ? PackedStrings.ReadPackedString(1782) : ""));
        }

        private void collageCanvas_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
        }

        public void ShowBusy(string message) {
            this.isBusy = true;
            this.StatusBar.Items.Clear();
            System.Windows.Controls.ProgressBar progressBar = new System.Windows.Controls.ProgressBar();
            progressBar.IsIndeterminate = true;
            progressBar.Width = 150D;
            progressBar.Height = 18D;
            progressBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            progressBar.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            this.StatusBar.Items.Add(progressBar);
            if ((message != null)) {
                System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock();
                textBlock.Text = message;
                this.StatusBar.Items.Add(textBlock);
            }
            this.MainGrid.IsEnabled = false;
        }

        public void EndBusy(string message) {
            this.isBusy = false;
            this.MainGrid.IsEnabled = true;
            this.StatusBar.Items.Clear();
            if ((message != null)) {
                System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock();
                textBlock.Text = message;
                this.StatusBar.Items.Add(textBlock);
            }
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(WaitBeforeClearingStatus);
            worker.RunWorkerCompleted += delegate (object s, System.ComponentModel.RunWorkerCompletedEventArgs args) {
                this.StatusBar.Items.Clear();
            };
            worker.RunWorkerAsync();
        }

        public void RebuildPageSizeList() {
            this.shownPageSizes.Clear();
            this.shownPageSizes.AddRange(this.pageSizes);
        }

        private System.Windows.Media.Imaging.RenderTargetBitmap RenderBitmap(int width, int height) {
            System.Windows.Media.Imaging.RenderTargetBitmap bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96D, 96D, System.Windows.Media.PixelFormats.Pbgra32);
            System.Windows.Media.DrawingVisual visual = new System.Windows.Media.DrawingVisual();
            this.document.RenderTo(visual, width, height, true);
            bitmap.Render(visual);
            return bitmap;
        }

        public System.Windows.Media.Imaging.BitmapEncoder EncodePage(string format, double quality, int width, int height, bool includeMetadata) {
            BusyIndicator.ReleaseMemory();
            System.Windows.Media.Imaging.RenderTargetBitmap bitmap = this.RenderBitmap(width, height);
            return this.EncodeBitmap(bitmap, quality, format, includeMetadata);
        }

        public System.Windows.Media.Imaging.BitmapEncoder EncodeBitmap(System.Windows.Media.Imaging.RenderTargetBitmap bitmap, double quality, string format, bool includeMetadata) {
            System.Windows.Media.Imaging.BitmapEncoder encoder = null;
            System.Windows.Media.Imaging.BitmapMetadata metadata = null;

            if (format.Equals(PackedStrings.ReadPackedString(1785))) {
                encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                ((System.Windows.Media.Imaging.JpegBitmapEncoder)(encoder)).QualityLevel = ((int)((100D * quality)));
                metadata = new System.Windows.Media.Imaging.BitmapMetadata(PackedStrings.ReadPackedString(1808));
                metadata.ApplicationName = PackedStrings.ReadPackedString(1815);
                metadata.Title = PackedStrings.ReadPackedString(1916);
                metadata.Subject = PackedStrings.ReadPackedString(1916);
                metadata.Comment = PackedStrings.ReadPackedString(1916);
                System.Collections.Generic.List<string> keywords = new System.Collections.Generic.List<string>();
                keywords.Add(PackedStrings.ReadPackedString(2064));
                metadata.Keywords = new System.Collections.ObjectModel.ReadOnlyCollection<string>(keywords);
            }
            else {
                if (format.Equals(PackedStrings.ReadPackedString(2089))) {
                    encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    metadata = new System.Windows.Media.Imaging.BitmapMetadata(PackedStrings.ReadPackedString(2110));
                }
                else {
                    if (format.Equals(PackedStrings.ReadPackedString(2117))) {
                        encoder = new System.Windows.Media.Imaging.TiffBitmapEncoder();
                        metadata = new System.Windows.Media.Imaging.BitmapMetadata(PackedStrings.ReadPackedString(2142));
                        metadata.ApplicationName = PackedStrings.ReadPackedString(1815);
                        metadata.Title = PackedStrings.ReadPackedString(1916);
                        metadata.Subject = PackedStrings.ReadPackedString(1916);
                        metadata.Comment = PackedStrings.ReadPackedString(1916);
                        System.Collections.Generic.List<string> keywords = new System.Collections.Generic.List<string>();
                        keywords.Add(PackedStrings.ReadPackedString(2064));
                        metadata.Keywords = new System.Collections.ObjectModel.ReadOnlyCollection<string>(keywords);
                    }
                }
            }

            System.Windows.Media.ColorContext colorContext = new System.Windows.Media.ColorContext(System.Windows.Media.PixelFormats.Pbgra32);
            System.Collections.Generic.List<System.Windows.Media.ColorContext> colorContexts = new System.Collections.Generic.List<System.Windows.Media.ColorContext>();
            colorContexts.Add(colorContext);

            if ((includeMetadata == false)) {
                metadata = null;
            }

            System.Windows.Media.Imaging.BitmapFrame frame = System.Windows.Media.Imaging.BitmapFrame.Create(bitmap, null, metadata, new System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Media.ColorContext>(colorContexts));

            encoder.Frames.Add(frame);

            BusyIndicator.ReleaseMemory();

            return encoder;
        }
    }
}
