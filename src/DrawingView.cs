using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace App.Printing
{
	/// <summary>
	/// The collage document: the page, its photos and its captions. The five layouts derive from it
	/// and arrange the photos through the virtual hooks at the end of this class; the page
	/// background, the captions and the locks are handled here.
	/// </summary>
	internal abstract class DrawingView
	{
		#region Identity and data

		/// <summary>One of the layout type keys 1193, 1217, 2151, 2160, 2169, set by each layout.</summary>
		public string LayoutType;

		/// <summary>The photo paths (strings), in the order they were added.</summary>
		public ArrayList ImagePaths;

		/// <summary>The preview bitmap of each photo, by path.</summary>
		public Dictionary<string, BitmapImage> Images;

		/// <summary>The layout's items (SerializableState, of the type CreateItem returns).</summary>
		public ArrayList Items;

		/// <summary>Index of the selected item in Items, or -1.</summary>
		public int SelectedImageIndex;

		#endregion

		#region Page

		/// <summary>Page size in pixels.</summary>
		public int Width;
		public int Height;

		/// <summary>Page resolution in dpi.</summary>
		public int Resolution;

		/// <summary>Gap between the photos (the frame width for the cloud), as a ratio.</summary>
		public double Spacing;

		/// <summary>Corner radius as a ratio of the smallest cell side.</summary>
		public double CornerRadius;

		/// <summary>Photo shadow: on/off, blur and offsets (each 30 px at a 2400-px page width).</summary>
		public bool DrawShadow;
		public double ShadowBlur;
		public double ShadowXOffset;
		public double ShadowYOffset;

		/// <summary>Page background: colour, image (a thumbnail for the preview), its path, whether it
		/// is used, whether it is tiled and in how many rows (-1 = not chosen yet), or no background.</summary>
		public Color FillColor;
		public BitmapImage BackgroundImage;
		public string BackgroundImagePath;
		public bool UseBackgroundImage;
		public bool BackgroundIsPattern;
		public int PatternRowCount;
		public bool TransparentBackground;

		/// <summary>Rows of the tiled background when PatternRowCount is not chosen yet.</summary>
		private const int DefaultPatternRowCount = 4;

		#endregion

		#region Captions, locks and state

		/// <summary>The captions, drawn above the photos in this order.</summary>
		public List<StyledText> Captions;

		/// <summary>Index of the selected caption, or -1.</summary>
		public int SelectedTextIndex;

		/// <summary>Pictures cannot be selected or moved.</summary>
		public bool LockPictures;

		/// <summary>Captions cannot be selected or moved.</summary>
		public bool LockText;

		public bool IsModified;

		/// <summary>Set by the window while the left button is held on the page.</summary>
		public bool IsMouseDown;

		#endregion

		#region Interaction state (used by the layouts)

		/// <summary>Pointer positions at the press, at the previous move and now.</summary>
		public Point PressPoint;
		public Point PreviousPoint;
		public Point CurrentPoint;

		/// <summary>The pointer moved since the press.</summary>
		public bool IsDragging;

		/// <summary>The crop's zoom when the press started, the base of the zoom handle.</summary>
		public double ZoomAtPress;

		/// <summary>The cloud item's rotation (radians) when the press started.</summary>
		public double DragStartRotation;

		/// <summary>The pan handle and the zoom handle of the selected cell, and where they are.</summary>
		public BitmapImage PanHandleImage;
		public Point PanHandlePosition;
		public BitmapImage ZoomHandleImage;
		public Point ZoomHandlePosition;

		/// <summary>The cloud's rotate and scale handle, and the overlay drawn on the selected cloud item.</summary>
		public BitmapImage HandleImage;
		public Point HandlePosition;
		public BitmapImage SelectionOverlayImage;

		/// <summary>A caption is being dragged: where the press was and where the caption was then.</summary>
		private bool isDraggingText;
		private Point textPressPoint;
		private Point textStartPosition;

		private static readonly object handleImageLock = new object();
		private static BitmapImage panHandle;
		private static BitmapImage zoomHandle;
		private static BitmapImage rotateHandle;
		private static BitmapImage selectionOverlay;

		#endregion

		protected DrawingView()
		{
			ImagePaths = new ArrayList();
			Images = new Dictionary<string, BitmapImage>();
			Items = new ArrayList();
			SelectedImageIndex = -1;

			Width = 1800;
			Height = 1200;
			Resolution = 96;
			Spacing = 0.06;
			CornerRadius = 0.0;
			DrawShadow = false;
			ShadowBlur = 1.0;
			ShadowXOffset = 1.0;
			ShadowYOffset = 1.0;
			FillColor = Color.FromArgb(255, 255, 255, 255);
			PatternRowCount = -1;

			Captions = new List<StyledText>();
			SelectedTextIndex = -1;

			LoadHandleImages();
			PanHandleImage = panHandle;
			ZoomHandleImage = zoomHandle;
			HandleImage = rotateHandle;
			SelectionOverlayImage = selectionOverlay;
		}

		/// <summary>
		/// The handle bitmaps are loaded once, from the program's resources, and frozen so any
		/// document on any thread can draw them.
		/// </summary>
		private static void LoadHandleImages()
		{
			lock (handleImageLock)
			{
				if (panHandle != null)
				{
					return;
				}
				zoomHandle = LoadResourceImage("ZoomHandle");
				rotateHandle = LoadResourceImage("RotateHandle");
				selectionOverlay = LoadResourceImage("SelectionOverlay");
				panHandle = LoadResourceImage("PanHandle");
			}
		}

		private static BitmapImage LoadResourceImage(string name)
		{
			BitmapImage image = new BitmapImage();
			image.BeginInit();
			image.UriSource = new Uri("pack://application:,,,/BrineRex;component/Resources/" + name + ".png", UriKind.Absolute);
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.EndInit();
			image.Freeze();
			return image;
		}

		#region Page-level entries (the window)

		/// <summary>
		/// Draws the page into the container at w x h: the background, then the layout's photos,
		/// then the captions. With highQuality (export and print) the bitmaps are decoded again at
		/// the drawn size and no selection or handle is drawn.
		/// </summary>
		public void Render(ContainerVisual container, double width, double height, bool highQuality)
		{
			RenderBackground(container, width, height, highQuality);
			RenderItems(container, width, height, highQuality);
			if (width <= 0.0 || height <= 0.0)
			{
				return;
			}
			for (int i = 0; i < Captions.Count; i++)
			{
				Captions[i].Render(container, width, height, highQuality, !highQuality && i == SelectedTextIndex);
			}
		}

		public void RenderTo(DrawingVisual visual, int width, int height, bool highQuality)
		{
			Render(visual, width, height, highQuality);
		}

		private void RenderBackground(ContainerVisual container, double width, double height, bool highQuality)
		{
			// A transparent page draws nothing, so the exported PNG keeps its alpha.
			if (TransparentBackground || width <= 0.0 || height <= 0.0)
			{
				return;
			}
			Rect page = new Rect(0.0, 0.0, width, height);
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				dc.DrawRectangle(new SolidColorBrush(FillColor), null, page);
				if (UseBackgroundImage)
				{
					BitmapSource image = BackgroundImage;
					// BackgroundImage is only a thumbnail: export loads the file again at full size.
					if (highQuality && BackgroundImagePath != null)
					{
						BitmapImage full = BusyIndicator.LoadImage(BackgroundImagePath, true, -1);
						if (full != null)
						{
							image = full;
						}
					}
					if (image != null && image.PixelWidth > 0 && image.PixelHeight > 0)
					{
						ImageBrush brush = new ImageBrush(image);
						if (BackgroundIsPattern)
						{
							// The pattern is tiled in PatternRowCount rows, each tile keeping the
							// image's aspect ratio.
							if (PatternRowCount <= 0)
							{
								PatternRowCount = DefaultPatternRowCount;
							}
							double tileHeight = height / PatternRowCount;
							double tileWidth = tileHeight * image.PixelWidth / image.PixelHeight;
							brush.Stretch = Stretch.Fill;
							brush.TileMode = TileMode.Tile;
							brush.ViewportUnits = BrushMappingMode.Absolute;
							brush.Viewport = new Rect(0.0, 0.0, tileWidth, tileHeight);
						}
						else
						{
							brush.Stretch = Stretch.UniformToFill;
						}
						dc.DrawRectangle(brush, null, page);
					}
				}
			}
			container.Children.Add(visual);
		}

		/// <summary>
		/// A press selects the topmost caption under the point (unless text is locked) and starts
		/// dragging it; otherwise the caption selection is cleared and, unless pictures are locked,
		/// the layout handles the press.
		/// </summary>
		public void OnMouseDown(ImagePreviewHost host, Point point, double width, double height)
		{
			isDraggingText = false;
			if (!LockText)
			{
				int index = HitTestText(point, width, height);
				if (index >= 0)
				{
					ClearSelection();
					SelectedTextIndex = index;
					isDraggingText = true;
					textPressPoint = point;
					textStartPosition = new Point(Captions[index].X, Captions[index].Y);
					host.Cursor = Cursors.Hand;
					return;
				}
			}
			SelectedTextIndex = -1;
			if (!LockPictures)
			{
				OnPointerDown(host, point, width, height);
			}
		}

		public void OnMouseMove(ImagePreviewHost host, Point point, double width, double height)
		{
			// Moves count only while the button is held since a press on the page; a pointer that
			// left the page (already released there) and came back does not drag.
			if (!IsMouseDown)
			{
				return;
			}
			if (isDraggingText)
			{
				StyledText text = GetSelectedText();
				if (text != null && width > 0.0 && height > 0.0)
				{
					text.X = textStartPosition.X + (point.X - textPressPoint.X) / width;
					text.Y = textStartPosition.Y + (point.Y - textPressPoint.Y) / height;
				}
				return;
			}
			if (!LockPictures)
			{
				OnPointerMove(host, point, width, height);
			}
		}

		public void OnMouseUp(ImagePreviewHost host, Point point, double width, double height)
		{
			if (isDraggingText)
			{
				isDraggingText = false;
				host.Cursor = Cursors.Arrow;
			}
			if (!LockPictures)
			{
				OnPointerUp(host, point, width, height);
			}
		}

		/// <summary>Topmost caption whose box holds the point, or -1.</summary>
		public int HitTestText(Point point, double width, double height)
		{
			if (width <= 0.0 || height <= 0.0)
			{
				return -1;
			}
			for (int i = Captions.Count - 1; i >= 0; i--)
			{
				if (Captions[i].Contains(point, width, height))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>Removes the selected caption, or else the selected picture.</summary>
		public void RemoveSelected()
		{
			if (SelectedTextIndex >= 0 && SelectedTextIndex < Captions.Count)
			{
				Captions.RemoveAt(SelectedTextIndex);
				SelectedTextIndex = -1;
				return;
			}
			SelectedTextIndex = -1;
			DeleteSelected();
		}

		/// <summary>Adds a caption in the middle of the page and selects it.</summary>
		public void AddText()
		{
			Captions.Add(new StyledText());
			ClearSelection();
			SelectedTextIndex = Captions.Count - 1;
		}

		public StyledText GetSelectedText()
		{
			if (SelectedTextIndex >= 0 && SelectedTextIndex < Captions.Count)
			{
				return Captions[SelectedTextIndex];
			}
			return null;
		}

		/// <summary>0, 1 and 2 align the selected caption left, centre and right.</summary>
		public void SetTextAlignment(int alignment)
		{
			StyledText text = GetSelectedText();
			if (text == null)
			{
				return;
			}
			switch (alignment)
			{
				case 0:
					text.Alignment = TextAlignment.Left;
					break;
				case 1:
					text.Alignment = TextAlignment.Center;
					break;
				case 2:
					text.Alignment = TextAlignment.Right;
					break;
			}
		}

		public void SetTextBackgroundOpacity(double opacity)
		{
			StyledText text = GetSelectedText();
			if (text != null)
			{
				text.BackgroundOpacity = opacity;
			}
		}

		/// <summary>
		/// Sets the page size and resolution. The page keeps its orientation, so a landscape entry
		/// is turned on a portrait page. The layouts store relative geometry and need no rebuild.
		/// </summary>
		public void SetSize(int width, int height, int resolution)
		{
			bool portrait = Height > Width;
			if ((portrait && width > height) || (!portrait && height > width))
			{
				Width = height;
				Height = width;
			}
			else
			{
				Width = width;
				Height = height;
			}
			Resolution = resolution;
		}

		/// <summary>
		/// Shows the picture at path as the page background: a thumbnail decoded 640 px tall for the
		/// preview (the export loads the file again), in rows chosen when it is first tiled.
		/// </summary>
		public void SetBackgroundImage(string path)
		{
			BackgroundImagePath = path;
			BackgroundImage = BusyIndicator.LoadImage(path, false, 640);
			UseBackgroundImage = true;
			PatternRowCount = -1;
		}

		/// <summary>
		/// Takes over the page settings and captions of the document this one replaces. The layout
		/// type, its own settings and spacing, the photos and the picture selection stay; the window
		/// adds the photos next.
		/// </summary>
		public void CopySettingsFrom(DrawingView other)
		{
			Width = other.Width;
			Height = other.Height;
			Resolution = other.Resolution;
			FillColor = other.FillColor;
			TransparentBackground = other.TransparentBackground;
			BackgroundImagePath = other.BackgroundImagePath;
			BackgroundImage = other.BackgroundImage;
			UseBackgroundImage = other.UseBackgroundImage;
			BackgroundIsPattern = other.BackgroundIsPattern;
			PatternRowCount = other.PatternRowCount;
			DrawShadow = other.DrawShadow;
			ShadowBlur = other.ShadowBlur;
			ShadowXOffset = other.ShadowXOffset;
			ShadowYOffset = other.ShadowYOffset;
			CornerRadius = other.CornerRadius;
			Captions = new List<StyledText>(other.Captions);
			SelectedTextIndex = -1;
			LockPictures = other.LockPictures;
			LockText = other.LockText;
			IsModified = other.IsModified;
		}

		/// <summary>A picture or a caption is selected (something can be removed).</summary>
		public bool CanRemoveSelected()
		{
			return HasSelectedPicture() || (SelectedTextIndex >= 0 && SelectedTextIndex < Captions.Count);
		}

		/// <summary>A picture is selected.</summary>
		public bool HasSelectedPicture()
		{
			return SelectedImageIndex >= 0 && SelectedImageIndex < Items.Count;
		}

		#endregion

		#region Persistence

		/// <summary>The document as UTF-8 JSON, as the project file stores it.</summary>
		public byte[] ToJsonBytes()
		{
			string json = JsonConvert.SerializeObject(SaveState(new Dictionary<object, object>()));
			return Encoding.UTF8.GetBytes(json);
		}

		/// <summary>
		/// Adds the layout type, the photo paths, the items, the page settings and the captions to
		/// state and returns it; the layouts add their own keys after these.
		/// </summary>
		public virtual Dictionary<object, object> SaveState(Dictionary<object, object> state)
		{
			state.Add(PackedStrings.ReadPackedString(610), LayoutType);
			state.Add("pageImagePaths", new ArrayList(ImagePaths));
			ArrayList itemStates = new ArrayList();
			foreach (SerializableState item in Items)
			{
				itemStates.Add(item.ToDictionary());
			}
			state.Add("pageItems", itemStates);
			state.Add("pageWidth", Width);
			state.Add("pageHeight", Height);
			state.Add("pageDpi", Resolution);
			state.Add("pageSpacing", Spacing);
			state.Add("pageCornerRadius", CornerRadius);
			state.Add("pageDrawShadow", DrawShadow);
			state.Add("pageShadowBlur", ShadowBlur);
			state.Add("pageShadowXOffset", ShadowXOffset);
			state.Add("pageShadowYOffset", ShadowYOffset);
			state.Add("pageFillColor", BusyIndicator.ColorToDictionary(FillColor));
			state.Add("pageTransparentBackground", TransparentBackground);
			state.Add("pageBackgroundImagePath", BackgroundImagePath);
			state.Add("pageUseBackgroundImage", UseBackgroundImage);
			state.Add("pageBackgroundIsPattern", BackgroundIsPattern);
			state.Add("pagePatternRowCount", PatternRowCount);
			state.Add("pageLockPictures", LockPictures);
			state.Add("pageLockText", LockText);
			ArrayList captionStates = new ArrayList();
			foreach (StyledText caption in Captions)
			{
				captionStates.Add(caption.ToDictionary());
			}
			state.Add("pageCaptions", captionStates);
			return state;
		}

		/// <summary>
		/// Restores what SaveState wrote, from the dictionary the project file's JSON was parsed
		/// into. The bitmaps are not loaded: the window's loader fills Images and the background.
		/// </summary>
		public virtual void LoadState(Dictionary<object, object> state)
		{
			ImagePaths.Clear();
			Images.Clear();
			Items.Clear();
			Captions.Clear();
			SelectedImageIndex = -1;
			SelectedTextIndex = -1;
			foreach (object path in ReadList(state, "pageImagePaths"))
			{
				ImagePaths.Add(Convert.ToString(path, CultureInfo.InvariantCulture));
			}
			foreach (object itemState in ReadList(state, "pageItems"))
			{
				SerializableState item = CreateItem();
				item.ReadState(ReadDictionary(itemState));
				Items.Add(item);
			}
			if (state.ContainsKey("pageWidth")) Width = Convert.ToInt32(state["pageWidth"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageHeight")) Height = Convert.ToInt32(state["pageHeight"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageDpi")) Resolution = Convert.ToInt32(state["pageDpi"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageSpacing")) Spacing = Convert.ToDouble(state["pageSpacing"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageCornerRadius")) CornerRadius = Convert.ToDouble(state["pageCornerRadius"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageDrawShadow")) DrawShadow = Convert.ToBoolean(state["pageDrawShadow"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageShadowBlur")) ShadowBlur = Convert.ToDouble(state["pageShadowBlur"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageShadowXOffset")) ShadowXOffset = Convert.ToDouble(state["pageShadowXOffset"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageShadowYOffset")) ShadowYOffset = Convert.ToDouble(state["pageShadowYOffset"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageFillColor")) FillColor = BusyIndicator.ColorFromDictionary(ReadDictionary(state["pageFillColor"]));
			if (state.ContainsKey("pageTransparentBackground")) TransparentBackground = Convert.ToBoolean(state["pageTransparentBackground"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageBackgroundImagePath")) BackgroundImagePath = (string)state["pageBackgroundImagePath"];
			if (state.ContainsKey("pageUseBackgroundImage")) UseBackgroundImage = Convert.ToBoolean(state["pageUseBackgroundImage"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageBackgroundIsPattern")) BackgroundIsPattern = Convert.ToBoolean(state["pageBackgroundIsPattern"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pagePatternRowCount")) PatternRowCount = Convert.ToInt32(state["pagePatternRowCount"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageLockPictures")) LockPictures = Convert.ToBoolean(state["pageLockPictures"], CultureInfo.InvariantCulture);
			if (state.ContainsKey("pageLockText")) LockText = Convert.ToBoolean(state["pageLockText"], CultureInfo.InvariantCulture);
			foreach (object captionState in ReadList(state, "pageCaptions"))
			{
				StyledText caption = new StyledText();
				caption.ReadState(ReadDictionary(captionState));
				Captions.Add(caption);
			}
			IsModified = false;
		}

		/// <summary>The elements of a saved list: a JSON array after loading, or any list.</summary>
		private static IEnumerable ReadList(Dictionary<object, object> state, string key)
		{
			ArrayList list = new ArrayList();
			if (!state.ContainsKey(key) || state[key] == null)
			{
				return list;
			}
			JArray array = state[key] as JArray;
			if (array != null)
			{
				foreach (JToken token in array)
				{
					JValue value = token as JValue;
					list.Add(value != null ? value.Value : token);
				}
				return list;
			}
			return (IEnumerable)state[key];
		}

		/// <summary>A saved nested dictionary: a JSON object after loading, or a dictionary.</summary>
		internal static Dictionary<object, object> ReadDictionary(object value)
		{
			JObject json = value as JObject;
			if (json != null)
			{
				return json.ToObject<Dictionary<object, object>>();
			}
			return (Dictionary<object, object>)value;
		}

		#endregion

		#region Helpers for the layouts

		/// <summary>
		/// The layouts call it in most of their add, remove, rebuild and
		/// orientation changes (also on the worker thread that adds photos); CollageLayout's
		/// AddItems and Reset clear only the selection. It creates any missing list and drops the
		/// picture selection: no layout re-checks the selected index after its items change.
		/// </summary>
		public void BeforeStructureChange()
		{
			if (ImagePaths == null) ImagePaths = new ArrayList();
			if (Images == null) Images = new Dictionary<string, BitmapImage>();
			if (Items == null) Items = new ArrayList();
			if (Captions == null) Captions = new List<StyledText>();
			SelectedImageIndex = -1;
		}

		/// <summary>No picture is selected.</summary>
		public void ClearSelection()
		{
			SelectedImageIndex = -1;
		}

		/// <summary>Runs when a press selects a picture: picture and caption selection exclude each other.</summary>
		public void OnPictureSelecting()
		{
			SelectedTextIndex = -1;
		}

		/// <summary>A new list of the photo paths in random order, for a rebuild or a remix.</summary>
		public ArrayList GetImagePathsForRebuild()
		{
			ArrayList paths = new ArrayList(ImagePaths);
			for (int i = paths.Count - 1; i > 0; i--)
			{
				int j = BusyIndicator.RandomInt(i + 1);
				object path = paths[i];
				paths[i] = paths[j];
				paths[j] = path;
			}
			return paths;
		}

		/// <summary>
		/// The photo at name: the preview bitmap, or with highQuality the file decoded again at size
		/// pixels tall (-1 = full size), falling back to the preview if it cannot be read.
		/// </summary>
		public BitmapImage GetImage(string name, bool highQuality, int size)
		{
			BitmapImage preview = null;
			if (name == null)
			{
				return null;
			}
			Images.TryGetValue(name, out preview);
			if (highQuality)
			{
				BitmapImage full = BusyIndicator.LoadImage(name, true, size);
				if (full != null)
				{
					return full;
				}
			}
			return preview;
		}

		/// <summary>
		/// Adds a child visual to target that draws the crop of the photo at name into rect, with
		/// rounded corners and the given opacity (flag is unused). A null crop is the default one.
		/// </summary>
		public void DrawImageItem(ContainerVisual target, string name, bool highQuality, bool flag, Rect rect, Highlight crop, double opacity, double cornerRadius = 0.0)
		{
			if (rect.Width <= 0.0 || rect.Height <= 0.0)
			{
				return;
			}
			BitmapImage image = GetImage(name, false, -1);
			if (image == null)
			{
				return;
			}
			Highlight highlight = crop ?? Highlight.Create(image, rect.Width, rect.Height);
			Rect source = highlight.GetSourceRect(image, rect.Width, rect.Height);
			if (highQuality)
			{
				// Decoded at the height the whole photo is drawn at, so the crop is sharp.
				int size = source.Height > 0.0 ? (int)Math.Ceiling(rect.Height / source.Height) : -1;
				image = GetImage(name, true, size);
			}
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				dc.PushClip(new RectangleGeometry(rect, cornerRadius, cornerRadius));
				dc.DrawImage(image, GetWholeImageRect(rect, source));
				dc.Pop();
			}
			visual.Opacity = opacity;
			target.Children.Add(visual);
		}

		/// <summary>
		/// Adds a child visual to target that draws the whole photo, unclipped, placed so its crop
		/// lands exactly on rect (shown while a handle of the selected cell is held).
		/// </summary>
		public void DrawFullImage(ContainerVisual target, BitmapImage image, Rect rect, Highlight crop, double opacity)
		{
			if (image == null || rect.Width <= 0.0 || rect.Height <= 0.0)
			{
				return;
			}
			Highlight highlight = crop ?? Highlight.Create(image, rect.Width, rect.Height);
			Rect source = highlight.GetSourceRect(image, rect.Width, rect.Height);
			DrawingVisual visual = new DrawingVisual();
			using (DrawingContext dc = visual.RenderOpen())
			{
				dc.DrawImage(image, GetWholeImageRect(rect, source));
			}
			visual.Opacity = opacity;
			target.Children.Add(visual);
		}

		/// <summary>Where the whole image goes when its source rect (fractions of the image) fills rect.</summary>
		private static Rect GetWholeImageRect(Rect rect, Rect source)
		{
			if (source.Width <= 0.0 || source.Height <= 0.0)
			{
				return rect;
			}
			double width = rect.Width / source.Width;
			double height = rect.Height / source.Height;
			return new Rect(rect.X - source.X * width, rect.Y - source.Y * height, width, height);
		}

		/// <summary>
		/// Angle of p seen from center in radians, counter-clockwise with y pointing up, so a
		/// rotation by the change in this angle turns a photo with the pointer.
		/// </summary>
		public double AngleBetween(Point center, Point p)
		{
			return Math.Atan2(center.Y - p.Y, p.X - center.X);
		}

		#endregion

		#region Layout hooks

		/// <summary>A new, empty item of the layout's type, for LoadState to read into.</summary>
		public abstract SerializableState CreateItem();

		/// <summary>Adds the photos at paths; images holds the preview bitmap of each.</summary>
		public abstract void AddItems(ArrayList paths, Dictionary<string, BitmapImage> images);

		/// <summary>Removes the photos at these ascending indices of ImagePaths.</summary>
		public abstract void RemoveItems(ArrayList indices);

		/// <summary>Draws the photos, the selection and the handles into the container.</summary>
		public abstract void RenderItems(ContainerVisual container, double width, double height, bool highQuality);

		/// <summary>Builds the layout again (the shuffle).</summary>
		public abstract void Reset();

		/// <summary>Removes the photo of the selected item.</summary>
		public abstract void DeleteSelected();

		/// <summary>Makes the photo of the selected item the page background.</summary>
		public abstract void OpenSelected();

		/// <summary>0 makes the page landscape and 1 portrait; nothing happens if it already is.</summary>
		public abstract void Transpose(int orientation);

		/// <summary>Pointer press, move and release on the page, in page pixels of a w x h page.</summary>
		public abstract void OnPointerDown(ImagePreviewHost host, Point point, double width, double height);
		public abstract void OnPointerMove(ImagePreviewHost host, Point point, double width, double height);
		public abstract void OnPointerUp(ImagePreviewHost host, Point point, double width, double height);

		#endregion
	}
}
