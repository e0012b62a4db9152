using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace App.Printing {

	/// <summary>
	/// Interaction logic for the collage window
	/// </summary>
	public partial class CollageWindow : Window
	{
		/** This function updates the layout of the UI so that it agrees with the current collage type.
		 */
		public void updateLayout()
		{
			// Each branch sets all fourteen controls, so switching layouts never leaves a stale
			// panel showing. A type matching no branch leaves the visibility unchanged.
			if (document.LayoutType.Equals (PackedStrings.ReadPackedString (2151))) {
				RowsPanel.Visibility = Visibility.Visible;
				ColumnsPanel.Visibility = Visibility.Visible;
				SpacingPanel.Visibility = Visibility.Visible;
				CornerRadiusPanel.Visibility = Visibility.Visible;
				SymmetricSplitsPanel.Visibility = Visibility.Collapsed;
				PhotoFramesPanel.Visibility = Visibility.Collapsed;
				ShuffleButton.Visibility = Visibility.Visible;
				RemoveSelectedButton.Visibility = Visibility.Visible;
				UseAsBackgroundButton.Visibility = Visibility.Visible;
				PutInCenterButton.Visibility = Visibility.Collapsed;
				BringToFrontButton.Visibility = Visibility.Collapsed;
				SendToBackButton.Visibility = Visibility.Collapsed;
				RemixButton.Visibility = Visibility.Collapsed;
				StraightenAllButton.Visibility = Visibility.Collapsed;
			} else if (document.LayoutType.Equals (PackedStrings.ReadPackedString (2160))) {
				RowsPanel.Visibility = Visibility.Collapsed;
				ColumnsPanel.Visibility = Visibility.Collapsed;
				SpacingPanel.Visibility = Visibility.Collapsed;
				CornerRadiusPanel.Visibility = Visibility.Collapsed;
				SymmetricSplitsPanel.Visibility = Visibility.Collapsed;
				PhotoFramesPanel.Visibility = Visibility.Visible;
				ShuffleButton.Visibility = Visibility.Visible;
				RemoveSelectedButton.Visibility = Visibility.Visible;
				UseAsBackgroundButton.Visibility = Visibility.Collapsed;
				PutInCenterButton.Visibility = Visibility.Collapsed;
				BringToFrontButton.Visibility = Visibility.Visible;
				SendToBackButton.Visibility = Visibility.Visible;
				RemixButton.Visibility = Visibility.Visible;
				StraightenAllButton.Visibility = Visibility.Visible;
			} else if (document.LayoutType.Equals (PackedStrings.ReadPackedString (1193)) || document.LayoutType.Equals (PackedStrings.ReadPackedString (2169))) {
				RowsPanel.Visibility = Visibility.Collapsed;
				ColumnsPanel.Visibility = Visibility.Collapsed;
				SpacingPanel.Visibility = Visibility.Visible;
				CornerRadiusPanel.Visibility = Visibility.Visible;
				SymmetricSplitsPanel.Visibility = Visibility.Collapsed;
				PhotoFramesPanel.Visibility = Visibility.Collapsed;
				ShuffleButton.Visibility = Visibility.Visible;
				RemoveSelectedButton.Visibility = Visibility.Visible;
				UseAsBackgroundButton.Visibility = Visibility.Visible;
				PutInCenterButton.Visibility = Visibility.Collapsed;
				BringToFrontButton.Visibility = Visibility.Collapsed;
				SendToBackButton.Visibility = Visibility.Collapsed;
				RemixButton.Visibility = Visibility.Collapsed;
				StraightenAllButton.Visibility = Visibility.Collapsed;
			} else if (document.LayoutType.Equals (PackedStrings.ReadPackedString (1217))) {
				RowsPanel.Visibility = Visibility.Collapsed;
				ColumnsPanel.Visibility = Visibility.Collapsed;
				SpacingPanel.Visibility = Visibility.Visible;
				CornerRadiusPanel.Visibility = Visibility.Visible;
				SymmetricSplitsPanel.Visibility = Visibility.Visible;
				PhotoFramesPanel.Visibility = Visibility.Collapsed;
				ShuffleButton.Visibility = Visibility.Visible;
				RemoveSelectedButton.Visibility = Visibility.Visible;
				UseAsBackgroundButton.Visibility = Visibility.Visible;
				PutInCenterButton.Visibility = Visibility.Visible;
				BringToFrontButton.Visibility = Visibility.Collapsed;
				SendToBackButton.Visibility = Visibility.Collapsed;
				RemixButton.Visibility = Visibility.Collapsed;
				StraightenAllButton.Visibility = Visibility.Collapsed;
			}
		}

		/** This function loads the cached image in from the desired file path.
		 * 	If the path is already part of the collage, nothing is loaded.
		 * 
		 * @param name | The given file path to the desired cached image.
		 * 
		 * @return The cached image as a bitmap image.
		 */
		private BitmapImage loadCachedImage(string name)
		{
			foreach (string path in document.ImagePaths) {
				if (path.Equals (name)) {
					return null;
				}
			}
			// A path that is already in the collage returns null instead of an image, so callers
			// must handle null.
			return BusyIndicator.LoadImage (name, false, 256);
		}

		/** This function adds the given image paths to the image list of the current collage
		 * 	in the background and refreshes the window afterwards.
		 * 
		 * @param imageFilePaths | A string array that transfers the file paths of the desired images that need to be added to the ImagePaths.
		 */
		public void addImages(string[] imageFilePaths)
		{
			FileDropState state = new FileDropState ();
			state.Paths = imageFilePaths;
			state.OwnerWindow = this;
			// The document is marked modified before the background scan, so the title updates
			// even if the scan adds nothing.
			MarkModified ();
			ShowBusy (PackedStrings.ReadPackedString (2188));

			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += state.ScanPaths;
			// RunWorkerCompleted is raised on the thread that started the worker, so the UI
			// refresh here runs on the UI thread.
			bw.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs args) => {
				RefreshPhotoList ();
				CollageCanvas.InvalidateVisual();
				RefreshEditorControls ();
				RefreshPageSettings ();
				UpdateButtonStates ();
				// Memory is released after the add. EndBusy then clears the busy state last.
				BusyIndicator.ReleaseMemory();
				EndBusy (PackedStrings.ReadPackedString (4790));
			};
			bw.RunWorkerAsync();
		}

		/** This function removes all the images of the given indices from the ImagePaths of the desired collage. 
		 * 
		 * @param indices | An ArrayList of the indices that need to be removed from the ImagePaths field of the given collage.
		 */
		public void removeImagesAtIndices(System.Collections.ArrayList indices)
		{
			// Memory is released before and after the removal.
			BusyIndicator.ReleaseMemory();
			MarkModified ();

			document.RemoveItems (indices);

			RefreshPhotoList ();
			CollageCanvas.InvalidateVisual();
			RefreshEditorControls ();
			RefreshPageSettings ();
			UpdateButtonStates ();
			BusyIndicator.ReleaseMemory();
		}

		/** This function tells the user that the given data is not a readable collage file.
		 */
		public void NotCollageFile()
		{
			System.Windows.MessageBox.Show (PackedStrings.ReadPackedString (2225), PackedStrings.ReadPackedString (2308), MessageBoxButton.OK, MessageBoxImage.Hand);
		}

		/** This function checks the byte array for the header by comparing it to the
		 * 	predetermined header and rejects files written by a newer version. The 
		 * header checksum and the checksum of the stored collage data are compared to 
		 * ensure that the data has not been corrupted. Dependent on the stored collage 
		 * type an instance of the desired layout is created and its state is restored.
		 * The images of the stored collage are then loaded in the background.
		 * 
		 * @param bytes | The passed byte array with the encoded data of the previously saved collage.
		 * @param path | The path of the file the data was read from.
		 */
		public void loadCollage(Byte[] bytes, string path)
		{
			ImageLoadWorker worker = new ImageLoadWorker ();
			worker.CurrentPath = path;
			worker.OwnerWindow = this;
			// A valid file has at least 202 bytes: 8 header bytes, a version byte, one more byte,
			// a 32-byte length string, 128 reserved bytes and two 16-byte checksums, followed by
			// the JSON payload.
			if (bytes == null || bytes.Length < 202) {
				NotCollageFile ();
				return;
			}
			var headerBytes = BusyIndicator.GetUtf8Bytes (PackedStrings.ReadPackedString (2355));
			if (!BusyIndicator.BytesEqual (headerBytes, 0, headerBytes.Length, bytes, 0, 8)) {
				NotCollageFile ();
				return;
			}
			var versionByte = bytes [8];
			// Files with a version byte above 5 were written by a newer format, so they get their
			// own message rather than the generic "not a collage" one.
			if (versionByte > 5) {
				System.Windows.MessageBox.Show (PackedStrings.ReadPackedString (2465), PackedStrings.ReadPackedString (2773), MessageBoxButton.OK);
				return;
			}
			// The first checksum covers bytes 0 to 169, so it protects the header, version and
			// length string but not the payload.
			if (!BusyIndicator.BytesEqual (bytes, 170, 16, BusyIndicator.ComputeChecksum (bytes, 0, 170), 0, 16)) {
				NotCollageFile ();
				return;
			}
			// The JSON payload's offset and length, comma-separated, sit in the 32-byte field that
			// starts at offset 10, right after the header, the version byte and the byte after it.
			var lengthField = System.Text.Encoding.UTF8.GetString(bytes, 10, 32);
			var parts = lengthField.Split (',');
			if (parts.Length < 2) {
				NotCollageFile ();
				return;
			}
			int jsonOffset;
			int jsonLength;
			if (!int.TryParse (parts [0], out jsonOffset) || !int.TryParse (parts [1], out jsonLength)) {
				NotCollageFile ();
				return;
			}
			// These bounds keep the range starting at jsonOffset with length jsonLength inside
			// the array, so the checksum and decoding below cannot read past the end.
			if (jsonOffset < 0 || jsonLength < 0 || jsonOffset > bytes.Length || jsonLength > bytes.Length - jsonOffset) {
				NotCollageFile ();
				return;
			}
			var jsonChecksum = BusyIndicator.ComputeChecksum (bytes, jsonOffset, jsonLength);
			// The second stored checksum, at offsets 186 to 201, must match the checksum of that
			// range before it is parsed.
			if (!BusyIndicator.BytesEqual (bytes, 186, 16, jsonChecksum, 0, 16)) {
				NotCollageFile ();
				return;
			}
			var jsonString = System.Text.Encoding.UTF8.GetString(bytes, jsonOffset, jsonLength);
			var dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<object,object>> (jsonString);
			var typeString = (string)dict [PackedStrings.ReadPackedString (610)];
			if (typeString.Equals (PackedStrings.ReadPackedString (2160))) {
				worker.Document = new ImageCloudPanel ();
			} else if (typeString.Equals (PackedStrings.ReadPackedString (2151))) {
				worker.Document = new TileGrid ();
			} else if (typeString.Equals (PackedStrings.ReadPackedString (1193))) {
				worker.Document = new LayoutStrategy ();
			} else if (typeString.Equals (PackedStrings.ReadPackedString (1217))) {
				worker.Document = new CollageLayout ();
			} else if (typeString.Equals (PackedStrings.ReadPackedString (2169))) {
				worker.Document = new DiagramEditor ();
			} else {
				NotCollageFile ();
				return;
			}
			// The loaded layout lives only on the worker until the images finish loading. The
			// window's document is replaced with an empty cloud layout in the meantime.
			worker.Document.LoadState (dict);
			document = new ImageCloudPanel ();
			worker.FilePaths = worker.Document.ImagePaths;
			worker.FailedIndices = new ArrayList ();
			ShowBusy (PackedStrings.ReadPackedString (2854));

			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += worker.LoadImages;
			bw.RunWorkerCompleted += worker.OnImagesLoaded;
			bw.RunWorkerAsync();
		}

		/** This function encodes the current collage into the byte array format
		 * 	that is used for saving collage files.
		 * 
		 * @returns The yielded byte array of the encoded values.
		 */
		public byte[] serializeCollage()
		{
			var headerBytes = BusyIndicator.GetUtf8Bytes (PackedStrings.ReadPackedString (2355));
			var jsonBytes = document.ToJsonBytes ();

			var jsonChecksum = BusyIndicator.ComputeChecksum (jsonBytes);

			// The length string is padded from the placeholder to exactly 32 characters, which
			// fills offsets 10 to 41. Substring throws if the concatenation is already longer than
			// 32 characters.
			var lengthString = string.Concat (PackedStrings.ReadPackedString (2388), jsonBytes.Length, PackedStrings.ReadPackedString (2397));
			var placeholder = PackedStrings.ReadPackedString (2400);
			lengthString += placeholder.Substring (0, 32 - lengthString.Length);
			var lengthBytes = System.Text.Encoding.UTF8.GetBytes (lengthString);

			// The 202 fixed bytes match the minimum length checked in loadCollage. For example, a
			// 1000-byte payload gives a 1202-byte file.
			var fileBytes = new Byte[202 + jsonBytes.Length];
			var offset = 0;
			Array.Copy (headerBytes, 0, fileBytes, offset, headerBytes.Length);
			offset += headerBytes.Length;
			// Version 5 is the highest version loadCollage accepts. The value 1 follows it at
			// offset 9.
			fileBytes[offset] = 5;
			offset += 1;
			fileBytes[offset] = 1;
			offset += 1;
			Array.Copy (lengthBytes, 0, fileBytes, offset, lengthBytes.Length);
			offset += lengthBytes.Length;
			// The 128 reserved bytes stay zero, which puts offset at 170, where the header checksum
			// goes.
			offset += 128;

			// The header checksum must be computed only after every byte in 0 to 169 has been
			// written, or it will not match on load.
			Byte[] header = new Byte[170];
			Array.Copy (fileBytes, 0, header, 0, 170);
			var headerChecksum = BusyIndicator.ComputeChecksum (header);
			Array.Copy (headerChecksum, 0, fileBytes, offset, headerChecksum.Length);
			offset += headerChecksum.Length;

			// The payload checksum goes at offset 186 and the payload at 202, the same offsets
			// loadCollage reads from.
			Array.Copy (jsonChecksum, 0, fileBytes, offset, jsonChecksum.Length);
			offset += jsonChecksum.Length;
			Array.Copy (jsonBytes, 0, fileBytes, offset, jsonBytes.Length);
			offset += jsonBytes.Length;

			return fileBytes;
		}

		/** This function renders the current collage with the given size into a 
		 * 	temporary file, using the image format of the current document path.
		 * 
		 * @param width | The width of the produced image.
		 * @param height | The height of the produced image.
		 * 
		 * @return The file path of where the produced image is located, or null 
		 * if the image could not be written.
		 */
		public String renderSmartCollageToDisk(int width, int height)
		{
			// Memory is released here and again after the try block, on both the success and the
			// failure path.
			BusyIndicator.ReleaseMemory();

			var format = GetImageFormat (documentPath);
			// This format is written as the one chosen below instead of being encoded as itself.
			if (format.Equals (PackedStrings.ReadPackedString (2875))) {
				format = PackedStrings.ReadPackedString (1785);
			}

			// A new GUID in the name keeps each export from overwriting an earlier one.
			var fileName = Path.GetTempPath() + PackedStrings.ReadPackedString (2936) + Guid.NewGuid ().ToString ();
			string extension = null;
			if (format.Equals (PackedStrings.ReadPackedString (1785))) {
				extension = PackedStrings.ReadPackedString (2969);
			} else if (format.Equals (PackedStrings.ReadPackedString (2089))) {
				extension = PackedStrings.ReadPackedString (2978);
			} else if (format.Equals (PackedStrings.ReadPackedString (2117))) {
				extension = PackedStrings.ReadPackedString (2987);
			}
			// If no format matches, extension stays null and the temporary file has no extension,
			// because concatenating null adds nothing.
			fileName += extension;

			FileStream stream = null;
			var result = false;
			try {
				BitmapEncoder encoder = EncodePage (format, 1, width, height, false);

				stream = new FileStream (fileName, FileMode.Create);

				encoder.Save (stream);
				result = true;
			} catch (System.Exception){
				result = false;
			} finally {
				// The stream is closed even when Save throws, so the file handle is released
				// before returning.
				if (stream != null) {
					stream.Close ();
				}
			}

			BusyIndicator.ReleaseMemory();

			if (result == true) {
				return fileName;
			} else {
				return null;
			}
		}

		/** This function marks the current collage as modified and updates the title
		 * 	the first time this happens.
		 */
		public void MarkModified()
		{
			var wasUnmodified = false;
			// The title is refreshed only on the first change, so repeated edits do not redraw it.
			if (!document.IsModified) {
				wasUnmodified = true;
			}
			document.IsModified = true;
			if (wasUnmodified) {
				UpdateTitle ();
			}
		}

		private void RefreshPhotoList()
		{
			// The list is rebuilt from scratch, so its order always matches document.ImagePaths,
			// which the removal code depends on.
			PhotoList.Items.Clear();
			if (document != null) {
				if (document.ImagePaths != null) {
					foreach (String item in document.ImagePaths) {
						PhotoList.Items.Add (item);
					}
				}
			}
		}

		private void imageBrowser_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent (DataFormats.FileDrop)) {
				// Passing true requests file names with automatic conversion, and the as cast
				// yields null for any other payload.
				string[] files = e.Data.GetData (DataFormats.FileDrop, true) as string[];
				if (files != null && files.Length > 0) {
					addImages (files);
				}
			}
		}

		private void addImagesButtonClicked(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog ();
			dialog.Filter = PackedStrings.ReadPackedString (2998);
			dialog.InitialDirectory = Environment.GetFolderPath (Environment.SpecialFolder.MyPictures);
			dialog.Title = PackedStrings.ReadPackedString (3188);
			dialog.CheckFileExists = true;
			dialog.CheckPathExists = true;
			dialog.DereferenceLinks = true;
			dialog.Multiselect = true;
			dialog.ValidateNames = true;
			if (dialog.ShowDialog () == true) {
				if (dialog.FileNames.Length > 0) {
					addImages (dialog.FileNames);
				}
			}
		}

		private void removeImageButtonClicked(object sender, RoutedEventArgs e)
		{
			ArrayList indices = new ArrayList ();
			// Rows are matched by path, so every copy of a duplicated selected path is removed.
			// Indices are collected in ascending order.
			for (int i = 0; i < document.ImagePaths.Count; i++) {
				if (PhotoList.SelectedItems.Contains (document.ImagePaths [i])) {
					indices.Add (i);
				}
			}
			removeImagesAtIndices (indices);
			// Every layout except the cloud is reset after a removal, so the remaining images get
			// laid out again.
			if (!PackedStrings.ReadPackedString (2160).Equals (document.LayoutType)) {
				document.Reset ();
			}
		}

		private void imageBrowser_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete) {
				// Passing null for the sender and arguments works only because the click handler
				// never reads them.
				removeImageButtonClicked (null, null);
				e.Handled = true;
			}
		}

		private void changeCollageType(object sender, SelectionChangedEventArgs e)
		{
			// This ignores selection changes raised while the controls are being refreshed, so
			// changing a control from code does not create a new layout.
			if (isRefreshing) {
				return;
			}
			DrawingView newDocument = null;
			// Combo indices 0 to 4 map to the cloud, grid and three collage layout types. Choosing
			// the type already in use leaves newDocument null and changes nothing.
			if (CollageTypeCombo.SelectedIndex == 0 && !document.LayoutType.Equals (PackedStrings.ReadPackedString (2160))) {
				MarkModified ();
				newDocument = new ImageCloudPanel ();
			} else if (CollageTypeCombo.SelectedIndex == 1 && !document.LayoutType.Equals (PackedStrings.ReadPackedString (2151))) {
				MarkModified ();
				newDocument = new TileGrid ();
			} else if (CollageTypeCombo.SelectedIndex == 2 && !document.LayoutType.Equals (PackedStrings.ReadPackedString (1193))) {
				MarkModified ();
				newDocument = new LayoutStrategy ();
			} else if (CollageTypeCombo.SelectedIndex == 3 && !document.LayoutType.Equals (PackedStrings.ReadPackedString (1217))) {
				MarkModified ();
				newDocument = new CollageLayout ();
			} else if (CollageTypeCombo.SelectedIndex == 4 && !document.LayoutType.Equals (PackedStrings.ReadPackedString (2169))) {
				MarkModified ();
				newDocument = new DiagramEditor ();
			}
			if (newDocument == null) {
				return;
			}
			// Settings and images are copied before the swap, so the new layout starts with the
			// same pictures.
			newDocument.CopySettingsFrom (document);
			newDocument.AddItems (document.ImagePaths, document.Images);
			document = newDocument;
			// updateLayout runs only after the swap, so panel visibility follows the new layout
			// type.
			updateLayout ();
			RefreshEditorControls ();
			RefreshPageSettings ();
			UpdateButtonStates ();
			CollageCanvas.InvalidateVisual();
		}

		private void shuffle(object sender, RoutedEventArgs e)
		{
			MarkModified ();
			// Shuffling is a reset of the current layout. It counts as a modification.
			document.Reset ();
			CollageCanvas.InvalidateVisual();
			RefreshEditorControls ();
			RefreshPageSettings ();
			UpdateButtonStates ();
		}

		private void changeLockText(object sender, RoutedEventArgs e)
		{
			document.LockText = LockTextCheck.IsChecked == true;
			if (LockTextCheck.IsChecked == true) {
				// Locking the text clears the caption selection, and -1 means no caption is
				// selected.
				document.SelectedTextIndex = -1;
			}
			CollageCanvas.InvalidateVisual();
			RefreshEditorControls ();
			RefreshPageSettings ();
			UpdateButtonStates ();
		}
	}
}
