/**
 * @file CollageWindow.Workers.cs
 * The window's background work: adding, loading and saving collages, and preparing a post.
 */

using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.ComponentModel;
using Microsoft.Win32;
using Facebook;

namespace App.Printing {
    public partial class CollageWindow : Window {

        /// <summary>
        /// Runs on the UI thread once the post image has been rendered; args.Result holds the path
        /// of the written file, which is read back into memory and uploaded to the "me/photos" edge
        /// with the text stored under "image_metadata" as its message.
        /// </summary>
        private void OnImagePrepared(object s, RunWorkerCompletedEventArgs args) {
            BusyIndicator.ReleaseMemory();
            EndBusy(null);
            // A failed render has no Result to read (reading it rethrows the error).
            if (args.Error != null) {
                shareStatus.ShareFailed();
                return;
            }
            string imagePath = (string)args.Result;
            var client = new Facebook.FacebookClient((string)Application.Current.Properties["access_token"]);
            byte[] imageBytes = System.IO.File.ReadAllBytes(imagePath);
            // The handler is attached before PostAsync so the completion event, raised after the
            // upload finishes, reaches fb_PostCompleted.
            client.PostCompleted += new EventHandler<Facebook.FacebookApiEventArgs>(fb_PostCompleted);
            var parameters = new Dictionary<string, object>();
            parameters["message"] = (string)Application.Current.Properties["image_metadata"];
            Facebook.FacebookMediaObject media = new Facebook.FacebookMediaObject();
            media.SetValue(imageBytes);
            // The ending test is case-sensitive and checks only these three endings; for example
            // "out.PNG" or "out.bmp" leaves ContentType and FileName unset.
            if (imagePath.EndsWith(".png")) {
                media.ContentType = "image/png";
                media.FileName = "collage.png";
            } else if (imagePath.EndsWith(".jpg")) {
                media.ContentType = "image/jpeg";
                media.FileName = "collage.jpg";
            } else if (imagePath.EndsWith(".tiff")) {
                media.ContentType = "image/tiff";
                media.FileName = "collage.tiff";
            }
            parameters["source"] = media;
            // PostAsync returns without waiting for the upload; its outcome is delivered later to
            // fb_PostCompleted.
            client.PostAsync("me/photos", parameters);
            ShowBusy("Images successfully posted to your Facebook photo album. Opening album in browser.");
            BusyIndicator.ReleaseMemory();
        }

        private static class CallSiteCache {
            public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object>> ConvertToObjectSite;
            public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, string, object>> SetPropertySite;
            public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, Facebook.FacebookClient, object, object, object>> PostAsyncSite;
            public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object>> UnwrapSite;
            public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>> IsTrueSite;
            public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object, object>> BinaryOpSite;
            public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool>> IsFalseSite;
            public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, bool, object>> AssignSite;
            public static System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, string>> ConvertToStringSite;
            public static System.Runtime.CompilerServices.CallSite<System.Action<System.Runtime.CompilerServices.CallSite, System.Windows.Threading.Dispatcher, System.Windows.Threading.DispatcherPriority, Action<string>, object>> DispatcherInvokeSite;
        }

        /// <summary>
        /// Bundles the window and the dropped paths for ScanPaths.
        /// </summary>
        private sealed class FileDropState {
            public CollageWindow OwnerWindow;
            public string[] Paths;

            public void ScanPaths(object sender, DoWorkEventArgs args) {
                // This runs on a BackgroundWorker thread. Files that loadCachedImage cannot read
                // are skipped, never reported.
                var foundPaths = new System.Collections.ArrayList();
                var foundImages = new Dictionary<string,BitmapImage>();
                if (Paths != null) {
                    if (Paths.Length>0) {
                        foreach (var path in Paths) {
                            // A folder contributes only the files directly inside it; subfolders
                            // are not searched, since GetFiles is called without a search option.
                            if (System.IO.Directory.Exists(path)) {
                                var files = System.IO.Directory.GetFiles(path);
                                foreach (var file in files) {
                                    var image = OwnerWindow.loadCachedImage(file);
                                    if (image!=null) {
                                        foundPaths.Add(file);
                                        foundImages.Add(file, image);
                                    }
                                }
                            } else if (System.IO.File.Exists(path)) {
                                var image = OwnerWindow.loadCachedImage(path);
                                if (image!=null) {
                                    foundPaths.Add(path);
                                    foundImages.Add(path, image);
                                }
                            }
                        }
                    }
                }
                // Accepted paths and their images are passed together, in the order found, so each
                // path in the list has its image under the same key; for example, dropping a
                // folder holding a.jpg and notes.txt passes just a.jpg when loadCachedImage
                // returns null for the text file.
                OwnerWindow.document.AddItems(foundPaths, foundImages);
            }
        }

        /// <summary>
        /// Holds the state of loading a collage: LoadImages runs as the background step and fills
        /// Document.Images, then OnImagesLoaded, on completion, prunes what failed, checks the page
        /// settings and installs Document in the window.
        /// </summary>
        private sealed class ImageLoadWorker {
            public DrawingView Document;
            public System.Collections.ArrayList FilePaths;
            public System.Collections.ArrayList FailedIndices;
            public CollageWindow OwnerWindow;
            public string CurrentPath;

            public void LoadImages(object sender, DoWorkEventArgs args) {
                // Each position in FilePaths is kept or recorded as failed. FailedIndices
                // therefore stays in ascending order for RemoveItems.
                for (int index=0; index<FilePaths.Count; index++) {
                    string path = (string)FilePaths[index];
                    BitmapImage image = OwnerWindow.loadCachedImage(path);
                    if (image != null) {
                        // The indexer overwrites any image already stored under the same path
                        // rather than throwing.
                        Document.Images[path] = image;
                    } else {
                        // Example: with paths [a, b, c] where b cannot be read, FailedIndices
                        // becomes [1], and only that index is later passed to RemoveItems.
                        FailedIndices.Add(index);
                    }
                }
            }

            public void OnImagesLoaded(object sender, RunWorkerCompletedEventArgs args) {
                BusyIndicator.ReleaseMemory();
                OwnerWindow.EndBusy("Updating canvas . . .");
                var inputMissing = false;
                // Missing photos and a missing background image both set inputMissing, so the user
                // sees one message and the collage is marked modified however many inputs are
                // gone.
                if (FailedIndices.Count>0) {
                    inputMissing = true;
                    OwnerWindow.HandleMissingInputs();
                    Document.RemoveItems(FailedIndices);
                }
                if (Document.BackgroundImagePath!=null) {
                    // The background preview is loaded again from its path; when that fails, the
                    // path, the image and the UseBackgroundImage flag are all cleared so the
                    // document no longer refers to the lost file.
                    BitmapImage backgroundImage = BusyIndicator.LoadImage(Document.BackgroundImagePath,false,640);
                    if (backgroundImage!=null) {
                        Document.BackgroundImage = backgroundImage;
                        OwnerWindow.BackgroundImagePreview.Source = backgroundImage;
                    } else {
                        inputMissing = true;
                        OwnerWindow.HandleMissingInputs();
                        Document.BackgroundImagePath=null;
                        Document.BackgroundImage=null;
                        Document.UseBackgroundImage = false;
                    }
                }
                if (inputMissing) {
                    MessageBox.Show("The orientation image no longer exists.\nConsider loading collage as a new project, not from file.","Some input was changed/mising on the file system",MessageBoxButton.OK);
                    // Records that the loaded collage no longer matches what was read from disk.
                    Document.IsModified = true;
                }
                // Width and height must lie in 100..9000 and Resolution in 72..600, inclusive;
                // otherwise the loaded document is dropped and a new one created, for example a
                // width of 50 or a resolution of 1200 ends here without this method setting
                // documentPath.
                if ( (Document.Width<100) || (Document.Width>9000)  ||
                    (Document.Height<100) || (Document.Height>9000)  ||
                    (Document.Resolution<72) || (Document.Resolution>600) ) {
                    OwnerWindow.CreateNewDocument();
                    return;
                }
                // Only after the checks pass does Document replace the window's collage; the
                // refresh calls then run, and documentPath is set to CurrentPath before the title
                // is updated.
                OwnerWindow.document = Document;
                OwnerWindow.updateLayout();
                OwnerWindow.RefreshPhotoList();
                OwnerWindow.RefreshEditorControls();
                OwnerWindow.RefreshPageSettings();
                OwnerWindow.UpdateButtonStates();
                OwnerWindow.CollageCanvas.InvalidateVisual();
                OwnerWindow.documentPath = CurrentPath;
                OwnerWindow.UpdateTitle();
                BusyIndicator.ReleaseMemory();
            }
        }

        /// <summary>
        /// Saves the collage in two steps that share FilePath: SaveFile runs in the background and
        /// may rename the path, and OnSaveCompleted uses the renamed path when it encodes, records
        /// and offers to post the result.
        /// </summary>
        private sealed class ImageSaveWorker {
            public CollageWindow OwnerWindow;
            public string FilePath;

            public void SaveFile(object sender, DoWorkEventArgs args) {
                BusyIndicator.ReleaseMemory();
                string extension = System.IO.Path.GetExtension(FilePath).ToLower();
                // The encode type chooses the route: "svg" means the collage data itself is
                // written, any other value means a rendered bitmap is encoded.
                string encodeType = OwnerWindow.GetEncodeType(FilePath);
                // A JPEG target always gets the ".jpg" extension; for example "card.jpeg" becomes
                // "card.jpg", while a path with no extension keeps its name unchanged.
                if (encodeType.Equals("jpg")) {
                    if (!extension.Equals(".jpg")) {
                        if ((extension!=null) && (extension.Length>0)) {
                            FilePath = System.IO.Path.ChangeExtension(FilePath,".jpg");
                        }
                        extension = ".jpg";
                    }
                }
                var result = new Dictionary<string,object>();
                // The result dictionary carries the format, the possibly renamed path and either
                // the save outcome or the bitmap to the completion handler.
                result["_encode_type"] = encodeType;
                var success = false;
                if (encodeType.Equals("svg")) {
                    try {
                        var data = OwnerWindow.serializeCollage();
                        // For this format the file is written here, off the UI thread, and only
                        // the success flag goes back.
                        System.IO.File.WriteAllBytes(FilePath,data);
                        success = true;
                    } catch (Exception) {
                        success = false;
                    }
                    result["_save_success"] = success;
                } else {
                    try {
                        var bitmap = OwnerWindow.RenderBitmap(OwnerWindow.document.Width,OwnerWindow.document.Height);
                        // Freezing makes the bitmap readable from the UI thread, where
                        // OnSaveCompleted encodes it.
                        bitmap.Freeze();
                        result["_bitmap"] = bitmap;
                    } catch (Exception) {
                        success = false;
                    }
                }
                
                result["_save_file"] = FilePath;
                args.Result = result;
            }

            public void OnSaveCompleted(object sender, RunWorkerCompletedEventArgs args) {
                BusyIndicator.ReleaseMemory();
                var result =(Dictionary<string,object>)args.Result;
                String encodeType = (String)result["_encode_type"];
                var success = false;
                if (encodeType.Equals("svg")) {
                    success = (bool)result["_save_success"];
                } else {
                    FileStream stream = null;
                    try {
                        RenderTargetBitmap bitmap = (RenderTargetBitmap)result["_bitmap"];
                        BitmapEncoder encoder = OwnerWindow.EncodeBitmap(bitmap,1.0,encodeType,true);
                        // FileMode.Create replaces any existing file at the path; the finally
                        // block closes the stream whether or not encoding succeeds.
                        stream = new System.IO.FileStream(FilePath,System.IO.FileMode.Create);
                        encoder.Save(stream);
                        success = true;
                    } catch (Exception) {
                        success = false;
                    } finally {
                        if (stream != null) {
                            stream.Close();
                        }
                    }
                }
                if (success) {
                    OwnerWindow.documentPath = FilePath;
                    OwnerWindow.document.IsModified = false;
                    if (!encodeType.Equals("svg")) {
                        // An image save also writes the collage data beside it with the ".tca"
                        // extension, for example "card.png" gives "card.tca"; failure of this
                        // extra write is ignored and does not change success.
                        var projectPath = System.IO.Path.ChangeExtension(OwnerWindow.documentPath, ".tca");
                        try {
                            var data = OwnerWindow.serializeCollage();
                            System.IO.File.WriteAllBytes(projectPath,data);
                        } catch (Exception) {
                        }
                    }
                } else {
                    // A failed save leaves the document marked modified and documentPath
                    // unchanged.
                    OwnerWindow.document.IsModified = true;
                }
                if (success) {
                    OwnerWindow.EndBusy("File successfully saved");
                    if (!encodeType.Equals("svg")) {
                        // Only image formats lead to the offer to post; PostToFacebook is called
                        // on Yes, and any other answer does nothing.
                        MessageBoxResult answer = MessageBox.Show("Sucessfully encoded collage as an image.\n\nWould you like to post it to Facebook?", "Post image to Facebook album?",MessageBoxButton.YesNo);
                        switch (answer) {
                            case MessageBoxResult.No:
                                break;
                            case MessageBoxResult.Yes:
                                OwnerWindow.PostToFacebook();
                                break;
                            default:
                                break;
                        }
                    }
                } else {
                    OwnerWindow.EndBusy(null);
                    MessageBox.Show("I\'m sorry, but an error occured encoding the image you\nwanted to save at this resolution. Try reducing the\nsize of your output collage.", "An error occured converting your collage into the desired format.",MessageBoxButton.OK,MessageBoxImage.Warning);
                }
                OwnerWindow.UpdateTitle();
                BusyIndicator.ReleaseMemory();
            }

        }
    }
}
