/*
 * Lays out photos as a scattered, overlapping cloud on a page and lets the user select, move,
 * rotate, scale and restack them. Each item's Position is used as a fraction of page width and
 * height, its Rotation in radians and its Scale as a fraction of page width; rendering and hit
 * testing rebuild the same frame rectangle from these via ComputeFramePadding and the two border
 * flags. AddItems, RemoveItems, ScatterItems and AssignPhotoPaths keep Items in step with
 * ImagePaths and Images. The pointer handlers share the press, previous and current points, the
 * selected index and IsOverHandle, so they expect down, then moves, then up.
 */
namespace App.Printing {
	using System;
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Media.Effects;
	using System.Windows.Input;
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows.Media.Imaging;
	using Newtonsoft.Json.Linq;

	class ImageCloudPanel : CollageLayout {

		#region Configure

		/// <summary>
		/// Fill of each item's frame rectangle, drawn behind the photo and inside the stamp clip
		/// when that is on.
		/// </summary>
		public Color BackgroundColor;

		/// <summary>
		/// When true, the frame grows downward by 22% of its diagonal, both in RenderItems and in
		/// HitTestItem.
		/// </summary>
		public bool UseInstantCameraBorder;

		/// <summary>
		/// When true, each frame is clipped to the perforated outline from BuildStampOutline.
		/// </summary>
		public bool UseStampBorder;

		/// <summary>
		/// 0 - None
		/// 1 - Float
		/// 2 - Round
		/// 3 - Both
		/// </summary>
		public int ShapeMode;

		/// <summary>
		/// Set only by OnPointerDown when the press lands on the handle, and cleared by
		/// OnPointerUp; RenderItems reads it to move the handle with the drag.
		/// </summary>
		public bool IsOverHandle;
		#endregion

		public ImageCloudPanel()
			: base() {
			LayoutType = PackedStrings.ReadPackedString(2160);
			// Frame padding is this fraction of the photo's diagonal, so 0.02 gives 2%.
			Spacing = 0.02;

			BackgroundColor = Color.FromArgb(255, 255, 255, 255);
			ShapeMode = 0;
			UseInstantCameraBorder = false;
			UseStampBorder = false;
			IsOverHandle = false;
		}

		/// <summary>
		/// Padding is Spacing times the diagonal, capped at 45% of the shorter side so the frame
		/// never swamps the photo. Example with Spacing 0.02: 300 by 400 gives diagonal 500 and
		/// padding 10, under the cap of 135; with Spacing 0.5 it would be 250 and is cut to 135.
		/// </summary>
		public double ComputeFramePadding(double width, double height) {
			double padding = Spacing * Math.Sqrt(width * width + height * height);

			double shortEdge = width < height ? width : height;
			if (padding > 0.45 * shortEdge) {
				padding = 0.45 * shortEdge;
			}

			return padding;
		}

		public Geometry BuildStampOutline(Rect rect) {
			//	首先画出矩形关键点
			double diagonalLength = Math.Sqrt(rect.Width * rect.Width + rect.Height * rect.Height);

			double edgeLength = diagonalLength / 24.0;

			double r = edgeLength * 0.8 * 0.5;
			double shortLineLength = edgeLength * 0.2;
			double start1Length = edgeLength * 0.3;
			double start2Length = start1Length - shortLineLength;

			PathFigure pf = new PathFigure();
			PathSegmentCollection psc = new PathSegmentCollection();

			pf.StartPoint = new Point(rect.X, rect.Y);

			double offset = 0;
			LineSegment ls = new LineSegment();
			ls.Point = new Point(offset + rect.X + start2Length, rect.Y);
			psc.Add(ls);

			offset = start2Length;
			// Each pass draws a straight run then a counterclockwise half circle that curves into
			// the rectangle; a notch is added only while it fits whole, so 300 wide gives 14
			// notches and the remainder is closed by the straight line to the corner.
			while (offset + edgeLength <= rect.Width) {
				LineSegment ls1 = new LineSegment();
				ls1.Point = new Point(offset + rect.X + shortLineLength, rect.Y);
				psc.Add(ls1);

				ArcSegment asg = new ArcSegment(new Point(offset + rect.X + shortLineLength + 2 * r, rect.Y), new System.Windows.Size(r, r), 0, false, SweepDirection.Counterclockwise, true);
				asg.IsSmoothJoin = true;
				psc.Add(asg);

				offset += edgeLength;
			}

			ls = new LineSegment();
			ls.Point = new Point(rect.X + rect.Width, rect.Y);
			psc.Add(ls);

			offset = 0;
			ls = new LineSegment();
			ls.Point = new Point(rect.X + rect.Width, rect.Y + offset + start2Length);
			psc.Add(ls);

			offset = start2Length;
			// Same pattern down the right edge, with the arc bulging left into the rectangle.
			while (offset + edgeLength <= rect.Height) {
				LineSegment ls1 = new LineSegment();
				ls1.Point = new Point(rect.X + rect.Width, rect.Y + offset + shortLineLength);
				psc.Add(ls1);

				ArcSegment asg = new ArcSegment(new Point(rect.X + rect.Width, offset + rect.Y + shortLineLength + 2 * r), new System.Windows.Size(r, r), 0, false, SweepDirection.Counterclockwise, true);
				asg.IsSmoothJoin = true;
				psc.Add(asg);

				offset += edgeLength;
			}

			ls = new LineSegment();
			ls.Point = new Point(rect.X + rect.Width, rect.Y + rect.Height);
			psc.Add(ls);

			offset = 0;
			ls = new LineSegment();
			ls.Point = new Point(rect.X + rect.Width - offset - start2Length, rect.Y + rect.Height);
			psc.Add(ls);

			offset = start2Length;
			// Same pattern leftward along the bottom edge, measured back from the right corner.
			while (offset + edgeLength <= rect.Width) {
				LineSegment ls1 = new LineSegment();
				ls1.Point = new Point(rect.X + rect.Width - offset - shortLineLength, rect.Y + rect.Height);
				psc.Add(ls1);

				ArcSegment asg = new ArcSegment(new Point(rect.X + rect.Width - offset - shortLineLength - 2 * r, rect.Y + rect.Height), new System.Windows.Size(r, r), 0, false, SweepDirection.Counterclockwise, true);
				asg.IsSmoothJoin = true;
				psc.Add(asg);

				offset += edgeLength;
			}
			ls = new LineSegment();
			ls.Point = new Point(rect.X, rect.Y + rect.Height);
			psc.Add(ls);

			offset = 0;
			ls = new LineSegment();
			ls.Point = new Point(rect.X, rect.Y + rect.Height - offset - start2Length);
			psc.Add(ls);

			offset = start2Length;
			// Same pattern up the left edge, after which the figure returns to the top-left start.
			while (offset + edgeLength <= rect.Height) {
				LineSegment ls1 = new LineSegment();
				ls1.Point = new Point(rect.X, rect.Y + rect.Height - offset - shortLineLength);
				psc.Add(ls1);
				ArcSegment asg = new ArcSegment(new Point(rect.X, rect.Y + rect.Height - offset - shortLineLength - 2 * r), new System.Windows.Size(r, r), 0, false, SweepDirection.Counterclockwise, true);
				asg.IsSmoothJoin = true;
				psc.Add(asg);

				offset += edgeLength;
			}

			ls = new LineSegment();
			ls.Point = new Point(rect.X, rect.Y);
			psc.Add(ls);
			pf.Segments = psc;

			PathFigureCollection pfc = new PathFigureCollection();
			pfc.Add(pf);
			PathGeometry pg = new PathGeometry();
			pg.Figures = pfc;
			return pg;
		}

		/// <summary>
		/// Returns the smallest i whose square exceeds count, so 0 gives 1, 4 gives 3, 5 gives 3
		/// and 9 gives 4.
		/// </summary>
		public int ComputeGridSide(int count) {
			int i = 1;

			for (; i * i <= count; i++) {
			}

			return i;
		}

		public int HitTestItem(Point point, double width, double height) {
			//	point - user click position
			for (int i = Items.Count - 1; i >= 0; i--) {
				CloudItem item = (CloudItem) Items[i];

				TransformGroup transform = new TransformGroup();
				transform.Children.Add(new RotateTransform(item.Rotation * 180d / Math.PI));
				transform.Children.Add(new TranslateTransform(width * item.Position.X, height * item.Position.Y));
				// The inverse of rotate-then-translate maps the click into the item's own frame,
				// where the photo is centered on the origin, so an axis-aligned Contains test
				// works on a rotated item.
				Point localPoint = transform.Inverse.Transform(point);

				BitmapImage image = Images[item.PhotoPath];
				double imageWidth = width * item.Scale;
				double imageHeight = imageWidth * (image.Height / image.Width);
				Rect imageRect = new Rect(-imageWidth / 2, -imageHeight / 2, imageWidth, imageHeight);
				double padding = ComputeFramePadding(imageWidth, imageHeight);
				Rect frameRect = new Rect(imageRect.X - padding, imageRect.Y - padding, imageRect.Width + 2 * padding, imageRect.Height + 2 * padding);
				if (UseInstantCameraBorder) {
					double extraHeight = Math.Sqrt(frameRect.Height * frameRect.Height + frameRect.Width * frameRect.Width) * 0.22;
					// Only Height grows and the top stays put, so the extra strip lies below the
					// photo; for a 320 by 420 frame that adds about 116.
					frameRect.Height = frameRect.Height + extraHeight;
				}

				if (frameRect.Contains(localPoint)) {
					return i;
				}
			}

			return -1;
		}


		/// <summary>
		/// width - page w in pixel
		/// height - page h in pixel
		/// </summary>
		public void PositionHandle(double width, double height) {
			if (SelectedImageIndex < 0) {
				return;
			}

			CloudItem item = (CloudItem) Items[SelectedImageIndex];
			Point center = new Point(item.Position.X * width, item.Position.Y * height);
			// The handle sits 80 pixels right of the item center, or 80 left when the center is
			// within 120 of the right page edge, and is centered vertically on it; with width 1000
			// a center at 900 puts the handle at 820.
			if (center.X < width - 120) {
				HandlePosition = new Point(center.X + 80, center.Y - HandleImage.Height / 2);
			} else {
				HandlePosition = new Point(center.X - 80, center.Y - HandleImage.Height / 2);
			}
		}


		public double RandomPosition() {
			// Used for the initial random center of a new item; the 0.1 offset keeps it away from
			// the top and left page edges.
			return BusyIndicator.RandomInt(80) / 100.0 + 0.1;
		}

		public override Dictionary<object, object> SaveState(Dictionary<object, object> state) {
			base.SaveState(state);
			// Dictionary.Add throws on an existing key, so these keys must not already be in state
			// after base.SaveState.
			state.Add(PackedStrings.ReadPackedString(5396), BusyIndicator.ColorToDictionary(BackgroundColor));
			state.Add(PackedStrings.ReadPackedString(5405), ShapeMode);
			return state;
		}

		public override void LoadState(Dictionary<object, object> state) {
			base.LoadState(state);
			if (state.ContainsKey(PackedStrings.ReadPackedString(5396))) {
				// After a JSON round trip the color arrives as a JObject, so it is converted back
				// to a dictionary before decoding.
				BackgroundColor = BusyIndicator.ColorFromDictionary(((JObject) state[PackedStrings.ReadPackedString(5396)]).ToObject<Dictionary<object, object>>());
			}

			if (state.ContainsKey(PackedStrings.ReadPackedString(5405))) {
				// Json.NET reads integers back as boxed long, and unboxing needs that exact type,
				// hence the cast through long before narrowing to int.
				ShapeMode = (int) (long) state[PackedStrings.ReadPackedString(5405)];
			}

			// A ShapeMode outside 0 to 3 leaves both border flags unchanged.
			if (ShapeMode == 0) {
				UseInstantCameraBorder = false;
				UseStampBorder = false;
			} else if (ShapeMode == 1) {
				UseInstantCameraBorder = true;
				UseStampBorder = false;
			} else if (ShapeMode == 2) {
				UseInstantCameraBorder = false;
				UseStampBorder = true;
			} else if (ShapeMode == 3) {
				UseInstantCameraBorder = true;
				UseStampBorder = true;
			}
		}

		public override SerializableState CreateItem() {
			return new CloudItem();
		}

		public CloudItem MakeItem(string key, BitmapImage image, int gridSide) {
			// Rotation is a random small angle in radians with a random sign; scale then gets its
			// own random plus or minus 10%.
			int sign = BusyIndicator.RandomInt(10) < 5 ? 1 : -1;
			double rotation = 0;
			rotation = BusyIndicator.RandomInt(20) / 100d * sign;
			sign = BusyIndicator.RandomInt(10) < 5 ? 1 : -1;
			double scale = 1;
			// Items are sized so about one per grid cell fits across; below a side of 5 an extra
			// cell is allowed. Example: side 3, sign +1 gives 1.1 / 4 = 0.275, a portrait 300 by
			// 400 photo on a landscape page makes that 0.206, and the final 1.2 gives about 0.25
			// of page width.
			if (gridSide < 5) {
				scale = (1 + 0.1 * sign) / (gridSide + 1);
			} else {
				scale = (1 + 0.1 * sign) / gridSide;
			}

			if (Height < Width) {
				if (image.Height > image.Width) {
					scale *= image.Width / image.Height;
				}
			} else {
				if (image.Height < image.Width) {
					scale *= image.Width / image.Height;
				}
			}

			scale *= 1.2;

			double x = RandomPosition();
			double y = RandomPosition();

			return new CloudItem(key, x, y, rotation, scale);
		}

		public override void AddItems(ArrayList urls, Dictionary<string, BitmapImage> images) {
			// BeforeStructureChange runs before the empty check, so it is called even when nothing
			// is added.
			BeforeStructureChange();

			if (urls == null || urls.Count == 0) {
				return;
			}

			bool wasEmpty = Items.Count <= 0;

			int totalCount = ImagePaths.Count + urls.Count;
			// The grid side counts photos already present plus the new ones, so new items are
			// sized for the final total.
			int gridSide = ComputeGridSide(totalCount);

			foreach (string url in urls) {
				// Every url must have an entry in images, since the bitmap is needed to size the
				// item.
				CloudItem item = MakeItem(url, images[url], gridSide);
				Items.Add(item);
			}

			foreach (string url in urls) {
				ImagePaths.Add(url);
				Images.Add(url, images[url]);
			}

			if (wasEmpty) {
				// On a first fill the random positions from MakeItem are replaced by the jittered
				// grid of ScatterItems.
				ScatterItems();
			}
		}

		public override void RemoveItems(ArrayList indexes) {
			BeforeStructureChange();

			if (indexes == null || indexes.Count == 0 || ImagePaths == null || ImagePaths.Count <= 0) {
				return;
			}

			// After sorting, the first and last entries are the smallest and largest, so the two
			// checks below bound every index.
			indexes.Sort();

			if ((int) indexes[0] >= ImagePaths.Count) {
				//	Error safe
				return;
			}

			if ((int) indexes[indexes.Count - 1] >= ImagePaths.Count) {
				return;
			}

			ArrayList removedUrls = new ArrayList();
			foreach (int index in indexes) {
				removedUrls.Add(ImagePaths[index]);
			}

			// Removes every item whose photo path is in removedUrls, including duplicates of the same
			// image, before the URL and its bitmap are dropped.
			foreach (string url in removedUrls) {
				CloudItem found = null;
				do {
					found = null;
					// The scan restarts after each removal, because changing a collection while a
					// foreach walks it invalidates its enumerator; the first url's loop therefore
					// already drops the items of every removed url.
					foreach (CloudItem item in Items) {
						if (removedUrls.Contains(item.PhotoPath)) {
							found = item;
							break;
						}
					}

					if (found != null) {
						Items.Remove(found);
					}
				} while (found != null);

				ImagePaths.Remove(url);
				Images.Remove(url);
			}
		}

		public override void RenderItems(ContainerVisual container, double width, double height, bool highQuality) {
			if (Items.Count <= 0) {
				return;
			}

			DropShadowEffect shadow = null;

			if (DrawShadow) {
				shadow = new DropShadowEffect();
				// Shadow sizes are given relative to a 2400-pixel-wide page; at width 1200 a blur
				// of 1 becomes 15.
				shadow.BlurRadius = ShadowBlur * 30 * (width / 2400);

				shadow.Opacity = 0.7;
				double shadowX = ShadowXOffset * (width / 2400) * 30;
				double shadowY = ShadowYOffset * (width / 2400) * 30;
				// The X and Y offsets (Y down the page) are turned into the angle in degrees
				// (counter-clockwise, Y up) and the length that DropShadowEffect expects.
				shadow.Direction = Math.Atan2(-shadowY, shadowX) * 180 / Math.PI;
				shadow.ShadowDepth = Math.Sqrt(shadowX * shadowX + shadowY * shadowY);
				if (highQuality) {
					shadow.RenderingBias = RenderingBias.Quality;
				} else {
					shadow.RenderingBias = RenderingBias.Performance;
				}
			}

			double opacity = 1;

			for (int i = 0; i < Items.Count; i++) {
				CloudItem item = (CloudItem) Items[i];
				if (SelectedImageIndex >= 0) {
					// In the preview, the item directly above the selected one is faded while the
					// handle is held or a drag is under way, so the selected photo shows through.
					if (i != SelectedImageIndex && i == SelectedImageIndex + 1) {
						if (IsOverHandle || IsDragging) {
							if (!highQuality) {
								opacity = 0.65;
							}
						}
					}
				}

				DrawingVisual visual = new DrawingVisual();
				// Each item gets its own visual, added in list order, so later items paint over
				// earlier ones and match the reverse scan in HitTestItem.
				using (DrawingContext dc = visual.RenderOpen()) {
					dc.PushTransform(new TranslateTransform(width * item.Position.X, height * item.Position.Y));
					dc.PushTransform(new RotateTransform(item.Rotation * 180 / Math.PI));

					BitmapImage image = GetImage(item.PhotoPath, false, -1);
					double imageWidth = width * item.Scale;
					double imageHeight = imageWidth * (image.Height / image.Width);
					//	Width based pixels
					Rect imageRect = new Rect(-imageWidth / 2.0, -imageHeight / 2.0, imageWidth, imageHeight);
					double padding = ComputeFramePadding(imageWidth, imageHeight);
					Rect frameRect = new Rect(imageRect.X - padding, imageRect.Y - padding, imageRect.Width + 2 * padding, imageRect.Height + 2 * padding);
					if (UseInstantCameraBorder) {
						double extraHeight = Math.Sqrt(frameRect.Height * frameRect.Height + frameRect.Width * frameRect.Width) * 0.22;
						frameRect.Height = frameRect.Height + extraHeight;
					}

					Geometry outline = null;
					if (UseStampBorder == true) {
						outline = BuildStampOutline(frameRect);
						// The clip is pushed before the background and photo are drawn, so both
						// are cut to the stamp outline.
						dc.PushClip(outline);
					}

					dc.DrawRectangle(new SolidColorBrush(BackgroundColor), null, frameRect);

					if (highQuality) {
						// Print quality fetches the bitmap again, passing the on-page height of
						// the photo.
						image = GetImage(item.PhotoPath, true, (int) imageRect.Height);
					}

					dc.DrawImage(image, imageRect);

					if (!highQuality) {
						if (SelectedImageIndex == i) {
							if (UseStampBorder == true) {
								// A wide white stroke under a narrow blue one gives a blue
								// selection line with a white halo that shows on any background.
								dc.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0xff, 0xff)), 2.5), outline);
								dc.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(0xff, 0x00, 0x00, 0xff)), 1.5), outline);
							} else {
								dc.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(0xff, 0xff, 0xff, 0xff)), 2.5), frameRect);
								dc.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(0xff, 0x00, 0x00, 0xff)), 1.5), frameRect);
							}
						}
					}
				}

				if (DrawShadow) {
					visual.Effect = shadow;
				}

				visual.Opacity = opacity;
				container.Children.Add(visual);
			}

			if (SelectedImageIndex >= 0 && !highQuality) {
				if (!IsDragging || IsOverHandle) {
					Point handlePoint = HandlePosition;
					// While the handle is dragged it follows the pointer by the offset from the
					// press point.
					if (IsDragging && IsOverHandle) {
						handlePoint.X += CurrentPoint.X - PressPoint.X;
						handlePoint.Y += CurrentPoint.Y - PressPoint.Y;
					}
					DrawingVisual handleVisual = new DrawingVisual();
					using (DrawingContext handleContext = handleVisual.RenderOpen()) {
						handleContext.DrawImage(HandleImage, new Rect(handlePoint.X, handlePoint.Y, HandleImage.Width, HandleImage.Height));
					}
					container.Children.Add(handleVisual);
					{
						CloudItem selected = (CloudItem) Items[SelectedImageIndex];
						{
							DrawingVisual overlayVisual = new DrawingVisual();
							using (DrawingContext overlayContext = overlayVisual.RenderOpen()) {
								// The overlay is drawn at its own pixel size, centered on the
								// selected item and turned with it.
								overlayContext.PushTransform(new TranslateTransform(width * selected.Position.X, height * selected.Position.Y));
								overlayContext.PushTransform(new RotateTransform(selected.Rotation * 180 / Math.PI));
								Rect overlayRect = new Rect(-SelectionOverlayImage.Width / 2.0, -SelectionOverlayImage.Height / 2.0, SelectionOverlayImage.Width, SelectionOverlayImage.Height);
								overlayContext.DrawImage(SelectionOverlayImage, overlayRect);
							}

							container.Children.Add(overlayVisual);
						}
					}
				}
			}
		}

		public override void Reset() {
			ScatterItems();
		}

		public void ScatterItems() {
			// Items are rebuilt with the same count, photos assigned in the order from
			// GetImagePathsForRebuild, cycling when there are more items than paths.
			BeforeStructureChange();

			if (ImagePaths.Count <= 0) {
				return;
			}

			ArrayList orderedUrls = GetImagePathsForRebuild();

			int itemCount = Items.Count;

			int gridSide = ComputeGridSide(itemCount);

			Items.Clear();

			// Columns and rows split twice the grid side in the page's aspect ratio. Example: 5
			// items, side 3, 1200 by 800 gives 3 by 3; with 4 items the shrink loop below reduces
			// 3 by 3 to 2 by 2, since 2 by 2 still holds 4.
			int columns = (int) (2 * gridSide * (((double) Width) / (Width + Height)));
			int rows = 2 * gridSide - columns;

			for (; columns * rows < itemCount; rows++, columns++) {
				//	Do nothing
			}

			for (; rows * columns > itemCount && (rows - 1) * (columns - 1) >= itemCount; columns--, rows--) {
				//	Do nothing
			}

			ArrayList freeCells = new ArrayList();
			for (int i = 0; i < rows * columns; i++) {
				// The cell list holds at least itemCount cells after the loops above, so a free
				// cell is always there to pick.
				freeCells.Add(rows * columns - i - 1);
			}

			Random random = new Random();
			for (int i = 0; i < itemCount; i++) {
				CloudItem item = MakeItem((string) orderedUrls[i % orderedUrls.Count], Images[(string) orderedUrls[i % orderedUrls.Count]], gridSide);
				int pick = random.Next(freeCells.Count);
				int cell = (int) freeCells[pick];
				freeCells.RemoveAt(pick);

				// Cells are numbered row by row: x is the row and y the column.
				int x = cell / columns;
				int y = cell % columns;

				int horizontalSign = random.Next(10) < 5 ? 1 : -1;
				int verticalSign = random.Next(10) < 5 ? 1 : -1;
				double horizontalJitter = 0.1;
				double verticalJitter = 0.1;
				// Edge cells get double jitter pointed inward so photos lean away from the page
				// border; with a single row or column the later check wins.
				if (x == 0) {
					verticalSign = 1;
					verticalJitter = 0.2;
				}
				if (x == rows - 1) {
					verticalSign = -1;
					verticalJitter = 0.2;
				}
				if (y == 0) {
					horizontalSign = 1;
					horizontalJitter = 0.2;
				}
				if (y == columns - 1) {
					horizontalSign = -1;
					horizontalJitter = 0.2;
				}


				// The center is the cell middle moved by up to 0.9 of the jitter, in cell units.
				// Example: column 0 of 3 with jitter 0.2 gives px from 0.167 to 0.227.
				double px = 1.0 / columns * y + (0.5 + random.Next(10) / 10.0 * horizontalJitter * horizontalSign) / columns;
				double py = 1.0 / rows * x + (0.5 + random.Next(10) / 10.0 * verticalJitter * verticalSign) / rows;

				item.Position = new Point(px, py);
				Items.Add(item);
			}
		}

		public void AssignPhotoPaths() {
			BeforeStructureChange();

			if (ImagePaths.Count <= 0) {
				return;
			}

			ArrayList orderedUrls = GetImagePathsForRebuild();

			for (int i = 0; i < Items.Count; i++) {
				CloudItem item = (CloudItem) Items[i];

				// Cycles through the paths, so 5 items and 2 paths give a, b, a, b, a.
				item.PhotoPath = (string) orderedUrls[i % orderedUrls.Count];
			}
		}

		public void ResetRotations() {
			for (int i = 0; i < Items.Count; i++) {
				CloudItem item = (CloudItem) Items[i];
				item.Rotation = 0;
			}
		}

		public override void DeleteSelected() {
			if (SelectedImageIndex >= 0) {
				// The selected photo is mapped to its path index, so RemoveItems drops every item
				// showing that photo, not only the selected one; the selection is cleared after
				// because its index no longer holds.
				int pathIndex = ImagePaths.IndexOf(((CloudItem) Items[SelectedImageIndex]).PhotoPath);
				ArrayList indexes = new ArrayList();
				indexes.Add(pathIndex);
				RemoveItems(indexes);
				ClearSelection();
			}
		}

		public override void OpenSelected() {
			if (SelectedImageIndex >= 0) {
				string url = ((CloudItem) Items[SelectedImageIndex]).PhotoPath;
				// Passes the selected item's photo path to SetBackgroundImage.
				SetBackgroundImage(url);
			}
		}

		public void BringToFront() {
			if (SelectedImageIndex >= 0) {
				CloudItem selected = (CloudItem) Items[SelectedImageIndex];
				// The item moves to the end of the list, so it is drawn last and hit first, and
				// the selected index follows it.
				Items.RemoveAt(SelectedImageIndex);
				Items.Add(selected);
				SelectedImageIndex = Items.Count - 1;
			}
		}

		public void SendToBack() {
			if (SelectedImageIndex >= 0) {
				CloudItem selected = (CloudItem) Items[SelectedImageIndex];
				Items.RemoveAt(SelectedImageIndex);
				// The item moves to the start, so it is drawn first and hit-tested last.
				Items.Insert(0, selected);
				SelectedImageIndex = 0;
			}
		}

		public void EncodeShapeMode() {
			if (UseStampBorder == true && UseInstantCameraBorder == true) {
				ShapeMode = 3;
			} else if (UseStampBorder == true) {
				ShapeMode = 2;
			} else if (UseInstantCameraBorder == true) {
				ShapeMode = 1;
			} else {
				ShapeMode = 0;
			}
		}

		/// <summary>
		/// Yields the same ShapeMode as EncodeShapeMode for each of the four flag combinations.
		/// </summary>
		public void EncodeShapeModeNested() {
			if (UseInstantCameraBorder == true) {
				if (UseStampBorder == true) {
					ShapeMode = 3;
					return;
				}
			}

			if (UseStampBorder == true) {
				ShapeMode = 2;
			} else if (UseInstantCameraBorder == true) {
				ShapeMode = 1;
			} else {
				ShapeMode = 0;
			}
		}

		public override void OnPointerDown(ImagePreviewHost host, Point point, double width, double height) {
			PressPoint = point;
			PreviousPoint = point;
			CurrentPoint = point;
			IsDragging = false;
			IsOverHandle = false;

			// The handle is tested first, so pressing it keeps the current selection and records
			// the rotation the drag starts from.
			if (SelectedImageIndex >= 0) {
				Rect handleRect = new Rect(HandlePosition.X, HandlePosition.Y, HandleImage.Width, HandleImage.Height);
				if (handleRect.Contains(PressPoint)) {
					IsOverHandle = true;
					DragStartRotation = ((CloudItem) Items[SelectedImageIndex]).Rotation;
					host.Cursor = Cursors.Hand;
				}
			}

			if (!IsOverHandle) {
				// Pressing anywhere else clears the selection, and selects the topmost item under
				// the point if any.
				ClearSelection();

				int hitIndex = HitTestItem(point, width, height);

				if (hitIndex >= 0) {
					OnPictureSelecting();
					SelectedImageIndex = hitIndex;

					PositionHandle(width, height);
					host.Cursor = Cursors.Hand;
				}
			}
		}

		public override void OnPointerMove(ImagePreviewHost host, Point point, double width, double height) {
			IsDragging = true;
			PreviousPoint = CurrentPoint;
			CurrentPoint = point;

			if (SelectedImageIndex >= 0) {
				CloudItem selected = (CloudItem) Items[SelectedImageIndex];
				if (IsOverHandle) {
					Point center = new Point(selected.Position.X * width, selected.Position.Y * height);
					double previousDistance = BusyIndicator.Distance(center, PreviousPoint);
					double currentDistance = BusyIndicator.Distance(center, CurrentPoint);

					// Scale changes by the ratio of the pointer's current to previous distance
					// from the item center, so steps accumulate over the drag.
					selected.Scale = selected.Scale * (currentDistance / previousDistance);

					double startAngle = AngleBetween(center, PressPoint);
					double currentAngle = AngleBetween(center, CurrentPoint);

					// Rotation is measured from the press angle rather than step by step, then
					// truncated to whole degrees; 0.1234 radians is 7.07 degrees and becomes 7, or
					// about 0.1222 radians.
					double newRotation = DragStartRotation + (startAngle - currentAngle);
					int degrees = (int) (newRotation / Math.PI * 180);

					selected.Rotation = degrees * Math.PI / 180;
				} else {
					// The pixel step is divided by the page size to keep Position in page
					// fractions.
					double dx = (CurrentPoint.X - PreviousPoint.X) / width;
					double dy = (CurrentPoint.Y - PreviousPoint.Y) / height;

					selected.Position = new Point(selected.Position.X + dx, selected.Position.Y + dy);
				}
			}
		}

		public override void OnPointerUp(ImagePreviewHost host, Point point, double width, double height) {
			IsDragging = false;
			PreviousPoint = CurrentPoint;
			CurrentPoint = point;

			if (SelectedImageIndex >= 0) {
				host.Cursor = Cursors.Arrow;
				// The handle is placed next to the item's new center once the drag ends.
				PositionHandle(width, height);
			}
			IsOverHandle = false;
		}
	}

}
