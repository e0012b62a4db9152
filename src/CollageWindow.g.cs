namespace App.Printing {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class CollageWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {

        private string documentPath;

        private DrawingView document;

        private System.Collections.ArrayList pageSizes;

        private System.Collections.ArrayList drawnItems;

        private bool isRefreshPending;

        private bool isBusy;

        internal System.Windows.Controls.Grid MainGrid;

        internal System.Windows.Controls.Menu MainMenu;

        internal System.Windows.Controls.TabControl MainTabs;

        internal System.Windows.Controls.TabItem PageSetupTab;

        internal System.Windows.Controls.Button BrowseButton;

        internal System.Windows.Controls.Button CancelButton;

        internal System.Windows.Controls.ListBox PageList;

        internal System.Windows.Controls.Label SizeLabel;

        internal System.Windows.Controls.TabItem ExportTab;

        internal System.Windows.Controls.Label FormatLabel;

        internal System.Windows.Controls.ComboBox OrientationCombo;

        internal System.Windows.Controls.ComboBox PageSizeCombo;

        internal System.Windows.Controls.RadioButton PortraitRadio;

        internal System.Windows.Controls.RadioButton LandscapeRadio;

        internal System.Windows.Controls.StackPanel OrientationPanel;

        internal System.Windows.Controls.Label MarginLabel;

        internal System.Windows.Controls.Button MarginsButton;

        internal System.Windows.Controls.Button ExportButton;

        internal System.Windows.Controls.StackPanel ScalePanel;

        internal System.Windows.Controls.Label ScaleLabel;

        internal System.Windows.Controls.Button ScaleDownButton;

        internal System.Windows.Controls.Button ScaleUpButton;

        internal System.Windows.Controls.StackPanel SliderPanel;

        internal System.Windows.Controls.Slider ZoomSlider;

        internal System.Windows.Controls.StackPanel ContrastPanel;

        internal System.Windows.Controls.Slider ContrastSlider;

        internal System.Windows.Controls.StackPanel OptionsPanel;

        internal System.Windows.Controls.CheckBox IncludeTitleCheck;

        internal System.Windows.Controls.CheckBox IncludeDateCheck;

        internal System.Windows.Controls.Button PreviewButton;

        internal System.Windows.Controls.Image PreviewImage;

        internal System.Windows.Controls.CheckBox ShowGridCheck;

        internal System.Windows.Controls.Button PrintButton;

        internal System.Windows.Controls.Button CopyButton;

        internal System.Windows.Controls.Button SaveAsButton;

        internal System.Windows.Shapes.Rectangle PageShadow;

        internal System.Windows.Controls.StackPanel StatusPanel;

        internal System.Windows.Controls.CheckBox GrayscaleCheck;

        internal System.Windows.Controls.CheckBox BorderCheck;

        internal System.Windows.Controls.Slider BorderSlider;

        internal System.Windows.Controls.Button ResetBorderButton;

        internal System.Windows.Shapes.Rectangle PageBorderRect;

        internal System.Windows.Controls.CheckBox FitToPageCheck;

        internal System.Windows.Controls.Slider DpiSlider;

        internal System.Windows.Controls.Slider QualitySlider;

        internal System.Windows.Controls.Slider OpacitySlider;

        internal System.Windows.Controls.TabItem LayoutTab;

        internal System.Windows.Controls.Grid LayoutGrid;

        internal System.Windows.Controls.Grid PreviewGrid;

        internal System.Windows.Controls.Button RefreshButton;

        internal System.Windows.Controls.StackPanel FilenamePanel;

        internal System.Windows.Controls.TextBox FileNameBox;

        internal System.Windows.Controls.Label FileNameLabel;

        internal System.Windows.Controls.StackPanel FormatPanel;

        internal System.Windows.Controls.Label FormatTitleLabel;

        internal System.Windows.Controls.Button BrowseOutputButton;

        internal System.Windows.Controls.RadioButton PngRadio;

        internal System.Windows.Controls.RadioButton JpegRadio;

        internal System.Windows.Controls.RadioButton TiffRadio;

        internal System.Windows.Controls.Button ConvertButton;

        internal System.Windows.Shapes.Rectangle AccentRect;

        internal System.Windows.Controls.StackPanel BottomPanel;

        internal System.Windows.Controls.StackPanel TopPanel;

        internal System.Windows.Controls.Slider WidthSlider;

        internal System.Windows.Controls.Button CloseButton;

        internal System.Windows.Shapes.Rectangle MarginRect;

        internal System.Windows.Controls.StackPanel BackgroundPanel;

        internal System.Windows.Controls.CheckBox ShadowCheck;

        internal System.Windows.Controls.Slider HeightSlider;

        internal System.Windows.Controls.Slider RotationSlider;

        internal System.Windows.Controls.Slider SharpnessSlider;

        internal System.Windows.Controls.Border PreviewBorder;

        internal System.Windows.Controls.Button UndoButton;

        internal System.Windows.Controls.Button RedoButton;

        internal System.Windows.Controls.Button NextPageButton;

        internal System.Windows.Controls.Button PreviousPageButton;

        internal System.Windows.Controls.Button ZoomInButton;

        internal System.Windows.Controls.Button ZoomOutButton;

        internal System.Windows.Controls.Button FitButton;

        internal System.Windows.Controls.Button ResetButton;

        internal System.Windows.Controls.Border StatusBorder;

        internal ImagePreviewHost AppHost;

        internal System.Windows.Controls.Border FooterBorder;

        internal System.Windows.Controls.CheckBox AutoRotateCheck;

        internal System.Windows.Controls.CheckBox CenterCheck;

        internal System.Windows.Controls.Button HelpButton;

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

            this.drawnItems = new System.Collections.ArrayList();
            this.RebuildPageSizeList();
            this.document = new ImageCloudPanel();
            BusyIndicator.Initialize();
            this.InitializeComponent();
            this.InitializeEventHandlers();
            this.AppHost.OwnerWindow = this;
            this.PageSizeCombo.Items.Clear();
            foreach (PageSize pageSize in this.drawnItems) {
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

        private void myDrawingView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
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

        public void EndBusyAndLoad(string message) {
            this.isBusy = false;
            this.MainGrid.IsEnabled = true;
            this.StatusBar.Items.Clear();
            if ((message != null)) {
                System.Windows.Controls.TextBlock textBlock = new System.Windows.Controls.TextBlock();
                textBlock.Text = message;
                this.StatusBar.Items.Add(textBlock);
            }
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(WaitBeforeWork);
            worker.RunWorkerCompleted += delegate (object s, System.ComponentModel.RunWorkerCompletedEventArgs args) {
                this.StatusBar.Items.Clear();
            };
            worker.RunWorkerAsync();
        }

        public void RebuildPageSizeList() {
            this.drawnItems.Clear();
            this.drawnItems.AddRange(this.pageSizes);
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
                System.Collections.Generic.List<string> keywordList = new System.Collections.Generic.List<string>();
                keywordList.Add(PackedStrings.ReadPackedString(2064));
                System.Collections.Generic.List<string> keywords = keywordList;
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
                        System.Collections.Generic.List<string> keywordList = new System.Collections.Generic.List<string>();
                        keywordList.Add(PackedStrings.ReadPackedString(2064));
                        System.Collections.Generic.List<string> keywords = keywordList;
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
