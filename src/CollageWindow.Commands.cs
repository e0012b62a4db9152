using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace App.Printing {

    // Kept apart from CollageWindow.Connect.cs, whose WinForms using makes Button, MessageBox and
    // the file dialogs ambiguous there.
    public partial class CollageWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        /// <summary>
        /// The format the save worker writes: GetImageFormat's id, with "svg" for a project file.
        /// </summary>
        public string GetEncodeType(string path) { string format = GetImageFormat(path); return format.Equals(PackedStrings.ReadPackedString(2875)) ? "svg" : format; }

        /// <summary>
        /// Tells the user that a post to Facebook failed (fb_PostCompleted reaches it on the UI
        /// thread).
        /// </summary>
        private sealed class ShareStatus {
            public void ShareFailed() {
                MessageBox.Show("The collage could not be posted to Facebook.", "Post to Facebook", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private readonly ShareStatus shareStatus = new ShareStatus();

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (isInitialized) {
                return;
            }
            isInitialized = true;
            System.Uri resourceLocater = new System.Uri("/BrineRex;component/collagewindow.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Hooks the canvas events that the markup does not: the canvas takes no event attributes.
        /// </summary>
        private void InitializeEventHandlers() {
            CollageCanvas.MouseLeftButtonDown += new MouseButtonEventHandler(collageCanvas_MouseLeftButtonDown);
            CollageCanvas.MouseMove += new MouseEventHandler(collageCanvas_MouseMove);
            CollageCanvas.MouseLeftButtonUp += new MouseButtonEventHandler(collageCanvas_MouseLeftButtonUp);
            CollageCanvas.MouseLeave += new MouseEventHandler(collageCanvas_MouseLeave);
            CollageCanvas.SizeChanged += new SizeChangedEventHandler(collageCanvas_SizeChanged);
        }

        /// <summary>
        /// The Facebook token is kept in the settings; the post code reads it from the
        /// application's properties.
        /// </summary>
        private void LoadSettings() {
            Application.Current.Properties["access_token"] = BrineRex.Properties.Settings.Default.FacebookAccessToken;
        }

        /// <summary>
        /// Writes the document's page settings into the controls of the Collage tab and the locks.
        /// The flag keeps the guarded change handlers from writing the values back; it is restored,
        /// not cleared, because callers may already hold it.
        /// </summary>
        private void RefreshPageSettings() {
            bool wasRefreshing = isRefreshing;
            isRefreshing = true;

            CollageTypeCombo.SelectedIndex = GetLayoutTypeIndex();
            PageSizeCombo.SelectedIndex = FindPageSizeIndex();
            // Orientation code 0 (the first radio) is landscape, so it is checked for a wide or
            // square page.
            if (document.Width >= document.Height) {
                LandscapeRadio.IsChecked = true;
            } else {
                PortraitRadio.IsChecked = true;
            }

            // Both sliders edit Spacing: the first for the tiled layouts, the second as the photo
            // pile's frame width.
            SpacingSlider.Value = document.Spacing;
            FrameWidthSlider.Value = document.Spacing;
            CornerRadiusSlider.Value = document.CornerRadius;
            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(1217))) {
                SymmetricSplitsCheck.IsChecked = ((CollageLayout)document).SymmetricSplits;
            }

            TransparentBackgroundCheck.IsChecked = document.TransparentBackground;
            BackgroundImageButton.IsEnabled = !document.TransparentBackground;
            BackgroundColorButton.IsEnabled = !document.TransparentBackground;
            if (document.UseBackgroundImage) {
                BackgroundImagePreview.Source = document.BackgroundImage;
            } else {
                BackgroundImagePreview.Source = null;
            }
            BackgroundPatternCheck.IsChecked = document.BackgroundIsPattern;
            BackgroundColorSwatch.Fill = new SolidColorBrush(document.FillColor);

            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2160))) {
                ImageCloudPanel cloud = (ImageCloudPanel)document;
                InstantCameraBorderCheck.IsChecked = cloud.UseInstantCameraBorder;
                StampBorderCheck.IsChecked = cloud.UseStampBorder;
                FrameColorSwatch.Fill = new SolidColorBrush(cloud.BackgroundColor);
            }

            DrawShadowCheck.IsChecked = document.DrawShadow;
            ShadowXOffsetSlider.Value = document.ShadowXOffset;
            ShadowYOffsetSlider.Value = document.ShadowYOffset;
            ShadowBlurSlider.Value = document.ShadowBlur;
            ShadowXOffsetSlider.IsEnabled = document.DrawShadow;
            ShadowYOffsetSlider.IsEnabled = document.DrawShadow;
            ShadowBlurSlider.IsEnabled = document.DrawShadow;

            if (document.LayoutType.Equals(PackedStrings.ReadPackedString(2151))) {
                RowsLabel.Content = "" + ((TileGrid)document).Rows;
                ColumnsLabel.Content = "" + ((TileGrid)document).Columns;
            }

            // The two lock handlers have no refresh guard and clear the flag through
            // RefreshEditorControls, so the locks are written last and only when they differ.
            if (LockPicturesCheck.IsChecked.GetValueOrDefault() != document.LockPictures) {
                LockPicturesCheck.IsChecked = document.LockPictures;
            }
            if (LockTextCheck.IsChecked.GetValueOrDefault() != document.LockText) {
                LockTextCheck.IsChecked = document.LockText;
            }

            isRefreshing = wasRefreshing;
        }

        /// <summary>
        /// Blanks the caption fields that showed an item just removed.
        /// </summary>
        private void ClearSelectionControls() {
            bool wasRefreshing = isRefreshing;
            isRefreshing = true;
            TextContentBox.Text = "";
            FontNameLabel.Content = null;
            TextColorSwatch.Fill = null;
            TextBackgroundColorSwatch.Fill = null;
            isRefreshing = wasRefreshing;
        }

        /// <summary>
        /// Notes in the status bar that some files of a loaded collage were missing. The load shows
        /// its own message afterwards and installs the document itself, so this shows no dialog
        /// and leaves the document alone; it runs once per kind of missing input.
        /// </summary>
        private void HandleMissingInputs() {
            string note = "Some files used by this collage were not found and were left out.";
            foreach (object item in StatusBar.Items) {
                TextBlock shown = item as TextBlock;
                if (shown != null && note.Equals(shown.Text)) {
                    return;
                }
            }
            TextBlock textBlock = new TextBlock();
            textBlock.Text = note;
            StatusBar.Items.Add(textBlock);
        }

        /// <summary>
        /// Maps a file's extension to the format id the encoders take. A null path (an unsaved
        /// collage) or an unknown extension gives JPEG.
        /// </summary>
        public string GetImageFormat(string path) {
            string extension = "";
            if (path != null) {
                extension = Path.GetExtension(path).ToLowerInvariant();
            }
            if (extension.Equals(".png")) {
                return PackedStrings.ReadPackedString(2089);
            }
            if (extension.Equals(".tif") || extension.Equals(".tiff")) {
                return PackedStrings.ReadPackedString(2117);
            }
            if (extension.Equals(".tca")) {
                return PackedStrings.ReadPackedString(2875);
            }
            return PackedStrings.ReadPackedString(1785);
        }

        /// <summary>
        /// Replaces the document with a new, empty photo pile and brings every control in line.
        /// </summary>
        private void CreateNewDocument() {
            document = new ImageCloudPanel();
            documentPath = null;
            BackgroundImagePreview.Source = null;
            updateLayout();
            RefreshPhotoList();
            RefreshEditorControls();
            RefreshPageSettings();
            UpdateButtonStates();
            CollageCanvas.InvalidateVisual();
            UpdateTitle();
        }

        /// <summary>
        /// True when there are no unsaved changes, or the user agrees to lose them.
        /// </summary>
        private bool ConfirmDiscardChanges() {
            if (!document.IsModified) {
                return true;
            }
            MessageBoxResult answer = MessageBox.Show(this, "The collage has changes that are not saved. Discard them?", "Unsaved changes", MessageBoxButton.YesNo, MessageBoxImage.Question);
            return answer == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Saves on a worker: a project file is written there, a picture is rendered there and
        /// encoded when the worker completes.
        /// </summary>
        private void StartSave(string path) {
            ShowBusy("Saving " + Path.GetFileName(path) + " . . .");
            ImageSaveWorker worker = new ImageSaveWorker();
            worker.OwnerWindow = this;
            worker.FilePath = path;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += worker.SaveFile;
            bw.RunWorkerCompleted += worker.OnSaveCompleted;
            bw.RunWorkerAsync();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            RefreshPageSettings();
        }

        private void Window_Closing(object sender, CancelEventArgs e) {
            // A save or load may be writing the document on a worker.
            if (isBusy) {
                e.Cancel = true;
                MessageBox.Show(this, "Please wait until the current task has finished.", "Busy", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (!ConfirmDiscardChanges()) {
                e.Cancel = true;
            }
        }

        private void NewCmdExecuted(object sender, ExecutedRoutedEventArgs e) {
            if (isBusy) {
                return;
            }
            if (ConfirmDiscardChanges()) {
                CreateNewDocument();
            }
        }

        private void OpenCmdExecuted(object sender, ExecutedRoutedEventArgs e) {
            if (isBusy) {
                return;
            }
            if (!ConfirmDiscardChanges()) {
                return;
            }
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "Collage projects (*.tca)|*.tca";
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            dialog.Title = "Open a collage";
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.Multiselect = false;
            if (dialog.ShowDialog(this) == true) {
                // The loader rejects most bad files with its own message, but throws on a payload
                // that is not a collage's.
                try {
                    byte[] data = File.ReadAllBytes(dialog.FileName);
                    loadCollage(data, dialog.FileName);
                } catch (Exception) {
                    NotCollageFile();
                }
            }
        }

        private void SaveCmdExecuted(object sender, ExecutedRoutedEventArgs e) {
            if (isBusy) {
                return;
            }
            if (documentPath == null) {
                SaveAsCmdExecuted(sender, e);
                return;
            }
            StartSave(documentPath);
        }

        private void SaveAsCmdExecuted(object sender, ExecutedRoutedEventArgs e) {
            if (isBusy) {
                return;
            }
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "JPEG picture (*.jpg)|*.jpg;*.jpeg|PNG picture (*.png)|*.png|TIFF picture (*.tif)|*.tif;*.tiff|Collage project (*.tca)|*.tca";
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            dialog.Title = "Save the collage";
            dialog.AddExtension = true;
            dialog.OverwritePrompt = true;
            if (documentPath != null) {
                dialog.FileName = Path.GetFileNameWithoutExtension(documentPath);
            }
            if (dialog.ShowDialog(this) == true) {
                StartSave(dialog.FileName);
            }
        }

        /// <summary>
        /// Prints the collage as large as the page's imageable area allows, keeping the page's
        /// aspect and centred in that area (the whole sheet when the printer gives no area).
        /// </summary>
        private void PrintCmdExecuted(object sender, ExecutedRoutedEventArgs e) {
            if (isBusy) {
                return;
            }
            PrintDialog dialog = new PrintDialog();
            if (dialog.ShowDialog() != true) {
                return;
            }
            System.Printing.PageImageableArea imageable = dialog.PrintQueue.GetPrintCapabilities(dialog.PrintTicket).PageImageableArea;
            Rect sheet = imageable == null ? new Rect(0, 0, dialog.PrintableAreaWidth, dialog.PrintableAreaHeight)
                : new Rect(imageable.OriginWidth, imageable.OriginHeight, imageable.ExtentWidth, imageable.ExtentHeight);
            Rect area = ComputeContentRect(sheet);
            area.Offset(sheet.X, sheet.Y);
            DrawingVisual collage = new DrawingVisual();
            document.RenderTo(collage, (int)area.Width, (int)area.Height, true);
            collage.Offset = new Vector(area.X, area.Y);
            ContainerVisual page = new ContainerVisual();
            page.Children.Add(collage);
            try {
                dialog.PrintVisual(page, GetDocumentFileName());
            } catch (Exception ex) {
                MessageBox.Show(this, "The collage could not be printed.\n\n" + ex.Message, "Print", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void CloseCmdExecuted(object sender, ExecutedRoutedEventArgs e) {
            // Window_Closing refuses while busy and asks about unsaved changes.
            Close();
        }

        private void HelpCmdExecuted(object sender, ExecutedRoutedEventArgs e) {
            OpenWebPage(BrineRex.Properties.Settings.Default.HelpAddress);
        }

        private void VideoOverview_Click(object sender, RoutedEventArgs e) {
            OpenWebPage(BrineRex.Properties.Settings.Default.VideoAddress);
        }

        private void PurchaseZalvoLio_Click(object sender, RoutedEventArgs e) {
            OpenWebPage(BrineRex.Properties.Settings.Default.PurchaseAddress);
        }

        private void AboutZalvoLio_Click(object sender, RoutedEventArgs e) {
            new MainWindow { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Opens an address from the settings in the user's browser.
        /// </summary>
        private void OpenWebPage(string address) {
            try {
                Process.Start(address);
            } catch (Exception) {
                MessageBox.Show(this, "The page could not be opened. Its address is:\n" + address, "Open page", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void facebookButton_Click(object sender, RoutedEventArgs e) {
            PostToFacebook();
        }

        /// <summary>
        /// Renders a web-sized copy on a worker; OnImagePrepared uploads it with the collage's file
        /// name as the message (also when offered after a save).
        /// </summary>
        public void PostToFacebook() {
            Application.Current.Properties["image_metadata"] = GetDocumentFileName();
            ShowBusy("Preparing the collage for Facebook . . .");
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += RenderScaledCollage;
            bw.RunWorkerCompleted += OnImagePrepared;
            bw.RunWorkerAsync();
        }
    }
}
