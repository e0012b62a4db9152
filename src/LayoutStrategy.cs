using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace App.Printing
{
	internal class LayoutStrategy : DrawingView
	{
		public bool IsOverPanHandle;

		public bool IsOverZoomHandle;

		public LayoutStrategy()
		{
			LayoutType = PackedStrings.ReadPackedString(1193);
			Spacing = 0.06;
			IsOverPanHandle = false;
			IsOverZoomHandle = false;
		}

		/// <summary>
		/// Index of the cell with the largest ScaleToFit for the current page, or -1 when empty. On
		/// a tie the earlier cell wins.
		/// </summary>
		public virtual int IndexOfLargest()
		{
			if (Items.Count > 0)
			{
				int num = 0;
				ViewportState slot = (ViewportState)Items[0];
				double num2 = slot.ScaleToFit(Width, Height);
				for (int i = 1; i < Items.Count; i++)
				{
					slot = (ViewportState)Items[i];
					double num3 = slot.ScaleToFit(Width, Height);
					if (num3 > num2)
					{
						num2 = num3;
						num = i;
					}
				}
				return num;
			}
			return -1;
		}

		public Rect SplitAreaAt(int index)
		{
			ViewportState slot = (ViewportState)Items[index];
			// Split ratio is exactly 0.5 for a compact layout. Otherwise it is 0.4 plus
			// RandomInt(20)/100, so each rebuild yields a different arrangement.
			double num = (UsesSymmetricSplits() ? 0.5 : (0.4 + (double)BusyIndicator.RandomInt(20) / 100.0));
			Rect bounds = slot.Bounds;
			// The comparison is in page units, so the cell is cut across its longer side. For
			// example, a 0.5×1.0 cell on a 1000×1500 page is 500 wide and 1500 tall, so its height
			// is split. The existing slot keeps the top or left part and the returned rect is the
			// remainder.
			if (slot.Bounds.Width * Width < slot.Bounds.Height * Height)
			{
				slot.Bounds = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height * num);
				return new Rect(bounds.X, bounds.Y + bounds.Height * num, bounds.Width, (1.0 - num) * bounds.Height);
			}
			slot.Bounds = new Rect(bounds.X, bounds.Y, bounds.Width * num, bounds.Height);
			return new Rect(bounds.X + bounds.Width * num, bounds.Y, (1.0 - num) * bounds.Width, bounds.Height);
		}

		/// <summary>
		/// Smallest width or height of any cell, in the given pixel size. Returns 0 when there are
		/// no items.
		/// </summary>
		public double MinimumCellSize(double width, double height)
		{
			if (Items.Count > 0)
			{
				double num = width * ((ViewportState)Items[0]).Bounds.Width;
				foreach (ViewportState item in Items)
				{
					double num2 = width * item.Bounds.Width;
					if (num2 < num)
					{
						num = num2;
					}
					double num3 = height * item.Bounds.Height;
					if (num3 < num)
					{
						num = num3;
					}
				}
				return num;
			}
			return 0.0;
		}

		public double ComputeCellPadding(double width, double height)
		{
			// Padding is taken from the smallest cell side, so every gap is equal. With the
			// default Spacing of 0.06 and a smallest side of 500 px, padding is 500 × 0.7 ×
			// 0.06 = 21 px.
			return MinimumCellSize(width, height) * 0.7 * Spacing;
		}

		public double ComputeInsetOffset(double width, double height)
		{
			return MinimumCellSize(width, height) * CornerRadius;
		}

		public Rect GetItemRect(ViewportState slot, double padding, double width, double height)
		{
			// A side within 0.001 of the page border gets double padding. Between two cells each
			// contributes one padding, so the outer margin equals the 2×padding gap between cells.
			double num = ((slot.Bounds.X >= 0.001) ? padding : (2.0 * padding));
			double num2 = ((slot.Bounds.X + slot.Bounds.Width <= 0.999) ? padding : (2.0 * padding));
			double num3 = ((slot.Bounds.Y >= 0.001) ? padding : (2.0 * padding));
			double num4 = ((slot.Bounds.Y + slot.Bounds.Height <= 0.999) ? padding : (2.0 * padding));
			return new Rect(slot.Bounds.X * width + num, slot.Bounds.Y * height + num3, slot.Bounds.Width * width - (num + num2), slot.Bounds.Height * height - (num3 + num4));
		}

		/// <summary>
		/// Hit-tests padded rects, so a point in a gap between cells returns -1.
		/// </summary>
		public int HitTestItem(Point point, double width, double height)
		{
			double padding = ComputeCellPadding(width, height);
			for (int i = 0; i < Items.Count; i++)
			{
				ViewportState slot = (ViewportState)Items[i];
				if (GetItemRect(slot, padding, width, height).Contains(point))
				{
					return i;
				}
			}
			return -1;
		}

		public void UpdateHandlePositions(double width, double height)
		{
			if (SelectedImageIndex >= 0)
			{
				ViewportState slot = (ViewportState)Items[SelectedImageIndex];
				Point point = new Point((slot.Bounds.X + slot.Bounds.Width / 2.0) * width, (slot.Bounds.Y + slot.Bounds.Height / 2.0) * height);
				// Handles go to the right of the cell centre, or are mirrored to the left within
				// 160 px of the right edge. When mirrored, the zoom handle sits left of the pan
				// handle.
				if (point.X < width - 160.0)
				{
					PanHandlePosition = new Point(point.X + 80.0, point.Y - PanHandleImage.Height / 2.0);
					ZoomHandlePosition = new Point(point.X + 120.0, point.Y - ZoomHandleImage.Height / 2.0);
				}
				else
				{
					PanHandlePosition = new Point(point.X - 80.0, point.Y - PanHandleImage.Height / 2.0);
					ZoomHandlePosition = new Point(point.X - 120.0, point.Y - ZoomHandleImage.Height / 2.0);
				}
			}
		}

		/// <summary>
		/// Items are ordered by position and names by ImageNameComparer, then paired up. Crop is
		/// cleared because a crop belongs to the photo that used to be in the cell.
		/// </summary>
		public void ReassignNames()
		{
			if (Items.Count > 0)
			{
				ItemPositionComparer comparer = new ItemPositionComparer();
				Items.Sort(comparer);
				ArrayList arrayList = new ArrayList();
				foreach (ViewportState item in Items)
				{
					arrayList.Add(item.PhotoPath);
				}
				ImageNameComparer comparer2 = new ImageNameComparer
				{
					imageCache = Images
				};
				arrayList.Sort(comparer2);
				for (int i = 0; i < Items.Count; i++)
				{
					ViewportState slot = (ViewportState)Items[i];
					slot.PhotoPath = (string)arrayList[i];
					slot.Crop = null;
				}
			}
		}

		public virtual bool UsesSymmetricSplits()
		{
			return false;
		}

		public override Dictionary<object, object> SaveState(Dictionary<object, object> state)
		{
			base.SaveState(state);
			return state;
		}

		public override void LoadState(Dictionary<object, object> state)
		{
			base.LoadState(state);
		}

		public override SerializableState CreateItem()
		{
			return new ViewportState();
		}

		public override void AddItems(ArrayList fileNames, Dictionary<string, BitmapImage> images)
		{
			BeforeStructureChange();
			if (fileNames == null || fileNames.Count == 0)
			{
				return;
			}
			bool flag = false;
			if (Items.Count <= 0)
			{
				flag = true;
			}
			// Each new photo splits whichever cell is currently largest.
			foreach (string item in fileNames)
			{
				int num = IndexOfLargest();
				ViewportState slot = null;
				if (num < 0)
				{
					Rect bounds = new Rect(0.0, 0.0, 1.0, 1.0);
					slot = new ViewportState(item, bounds);
				}
				else
				{
					Rect bounds2 = SplitAreaAt(num);
					slot = new ViewportState(item, bounds2);
				}
				Items.Add(slot);
			}
			foreach (string item2 in fileNames)
			{
				ImagePaths.Add(item2);
				Images.Add(item2, images[item2]);
			}
			// Names are reordered only for a fresh layout, so adding to an existing one keeps the
			// user's swaps.
			if (flag)
			{
				ReassignNames();
			}
		}

		public override void RemoveItems(ArrayList indices)
		{
			BeforeStructureChange();
			if (indices == null || indices.Count == 0 || ImagePaths == null || ImagePaths.Count <= 0)
			{
				return;
			}
			// After sorting, the first and last entries are the smallest and largest index, which
			// is all the range check needs.
			indices.Sort();
			if ((int)indices[0] >= ImagePaths.Count || (int)indices[indices.Count - 1] >= ImagePaths.Count)
			{
				return;
			}
			ArrayList arrayList = new ArrayList();
			foreach (int item2 in indices)
			{
				arrayList.Add(ImagePaths[item2]);
			}
			ArrayList arrayList2 = new ArrayList();
			foreach (string item3 in ImagePaths)
			{
				if (!arrayList.Contains(item3))
				{
					arrayList2.Add(item3);
				}
			}
			if (arrayList2.Count <= 0)
			{
				Items.Clear();
			}
			else
			{
				// Cells of removed photos are refilled round-robin from the remaining photos,
				// starting at a random one. The cell count therefore stays the same until a
				// rebuild.
				int num = BusyIndicator.RandomInt(arrayList2.Count);
				for (int i = 0; i < Items.Count; i++)
				{
					ViewportState slot = (ViewportState)Items[i];
					if (arrayList.Contains(slot.PhotoPath))
					{
						slot.PhotoPath = (string)arrayList2[num % arrayList2.Count];
						slot.Crop = null;
						num++;
					}
				}
			}
			foreach (string item4 in arrayList)
			{
				ImagePaths.Remove(item4);
				Images.Remove(item4);
			}
		}

		public override void RenderItems(ContainerVisual container, double width, double height, bool highQuality)
		{
			if (Items.Count <= 0)
			{
				return;
			}
			ContainerVisual containerVisual = new ContainerVisual();
			if (DrawShadow)
			{
				DropShadowEffect dropShadowEffect = new DropShadowEffect();
				// Shadow sizes scale with width/2400, so the shadow looks the same at preview and
				// print resolution.
				dropShadowEffect.BlurRadius = ShadowBlur * 30.0 * (width / 2400.0);
				dropShadowEffect.Opacity = 0.7;
				double num = ShadowXOffset * (width / 2400.0) * 30.0;
				double num2 = ShadowYOffset * (width / 2400.0) * 30.0;
				// Converts the atan2 result from radians to degrees.
				dropShadowEffect.Direction = Math.Atan2(-num2, num) * 57.29577951308232;
				dropShadowEffect.ShadowDepth = Math.Sqrt(num * num + num2 * num2);
				if (highQuality)
				{
					dropShadowEffect.RenderingBias = RenderingBias.Quality;
				}
				else
				{
					dropShadowEffect.RenderingBias = RenderingBias.Performance;
				}
				containerVisual.Effect = dropShadowEffect;
			}
			double rectRadius = ComputeInsetOffset(width, height);
			double padding = ComputeCellPadding(width, height);
			double num3 = 1.0;
			// While a handle is used in the preview, the selected photo is drawn uncropped and
			// every other cell is dimmed to 0.2.
			if (SelectedImageIndex >= 0 && (IsOverPanHandle || IsOverZoomHandle) && !highQuality)
			{
				ViewportState slot = (ViewportState)Items[SelectedImageIndex];
				Rect selectedRect = GetItemRect(slot, padding, width, height);
				DrawFullImage(containerVisual, GetImage(slot.PhotoPath, highQuality, -1), selectedRect, slot.Crop, 1.0);
				num3 = 0.2;
			}
			Rect rect3 = default(Rect);
			for (int i = 0; i < Items.Count; i++)
			{
				ViewportState slot2 = (ViewportState)Items[i];
				Rect itemRect = GetItemRect(slot2, padding, width, height);
				if (SelectedImageIndex != i || ((!IsOverPanHandle && !IsOverZoomHandle) || highQuality))
				{
					DrawImageItem(containerVisual, slot2.PhotoPath, highQuality, false, itemRect, slot2.Crop, num3, rectRadius);
				}
				if (highQuality || SelectedImageIndex != i)
				{
					continue;
				}
				rect3 = itemRect;
				DrawingVisual drawingVisual = new DrawingVisual();
				using (DrawingContext drawingContext = drawingVisual.RenderOpen())
				{
					// White frame under a thinner blue one, so the selection shows on both light
					// and dark photos.
					drawingContext.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5), itemRect, rectRadius, rectRadius);
					drawingContext.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5), itemRect, rectRadius, rectRadius);
				}
				containerVisual.Children.Add(drawingVisual);
			}
			container.Children.Add(containerVisual);
			if (SelectedImageIndex < 0 || highQuality)
			{
				return;
			}
			ViewportState selected = (ViewportState)Items[SelectedImageIndex];
			// Dragging a cell shows a 0.7-opacity copy that follows the pointer, and no handles
			// are drawn.
			if (IsDragging && !IsOverPanHandle && !IsOverZoomHandle)
			{
				Rect rect4 = new Rect(rect3.X + (CurrentPoint.X - PressPoint.X), rect3.Y + (CurrentPoint.Y - PressPoint.Y), rect3.Width, rect3.Height);
				DrawImageItem(container, selected.PhotoPath, highQuality, false, rect4, selected.Crop, 0.7);
				return;
			}
			// During a handle drag only the dragged handle is drawn.
			if (!IsDragging || IsOverPanHandle)
			{
				Point point = PanHandlePosition;
				if (IsDragging && IsOverPanHandle)
				{
					point.X += CurrentPoint.X - PressPoint.X;
					point.Y += CurrentPoint.Y - PressPoint.Y;
				}
				DrawingVisual drawingVisual2 = new DrawingVisual();
				using (DrawingContext drawingContext2 = drawingVisual2.RenderOpen())
				{
					drawingContext2.DrawImage(PanHandleImage, new Rect(point.X, point.Y, PanHandleImage.Width, PanHandleImage.Height));
				}
				container.Children.Add(drawingVisual2);
			}
			if (IsDragging && !IsOverZoomHandle)
			{
				return;
			}
			Point point2 = ZoomHandlePosition;
			if (IsDragging && IsOverZoomHandle)
			{
				point2.X += CurrentPoint.X - PressPoint.X;
				point2.Y += CurrentPoint.Y - PressPoint.Y;
			}
			DrawingVisual drawingVisual3 = new DrawingVisual();
			using (DrawingContext drawingContext3 = drawingVisual3.RenderOpen())
			{
				drawingContext3.DrawImage(ZoomHandleImage, new Rect(point2.X, point2.Y, ZoomHandleImage.Width, ZoomHandleImage.Height));
			}
			container.Children.Add(drawingVisual3);
		}

		public override void Reset()
		{
			BeforeStructureChange();
			// An empty layout stays empty. Otherwise every cell is re-split from the full page.
			if (Items.Count <= 0)
			{
				return;
			}
			Items.Clear();
			ArrayList arrayList = GetImagePathsForRebuild();
			foreach (string item in arrayList)
			{
				int num = IndexOfLargest();
				ViewportState slot = null;
				if (num < 0)
				{
					Rect bounds = new Rect(0.0, 0.0, 1.0, 1.0);
					slot = new ViewportState(item, bounds);
				}
				else
				{
					Rect bounds2 = SplitAreaAt(num);
					slot = new ViewportState(item, bounds2);
				}
				Items.Add(slot);
			}
			ReassignNames();
		}

		public override void DeleteSelected()
		{
			if (SelectedImageIndex >= 0)
			{
				int num = ImagePaths.IndexOf(((ViewportState)Items[SelectedImageIndex]).PhotoPath);
				ArrayList arrayList = new ArrayList();
				arrayList.Add(num);
				RemoveItems(arrayList);
				ClearSelection();
				// The rebuild drops the duplicate photos that RemoveItems left in the refilled
				// cells.
				Reset();
			}
		}

		public override void OpenSelected()
		{
			if (SelectedImageIndex >= 0)
			{
				string filename = ((ViewportState)Items[SelectedImageIndex]).PhotoPath;
				SetBackgroundImage(filename);
			}
		}

		public override void Transpose(int orientation)
		{
			BeforeStructureChange();
			// 0 forces landscape and 1 forces portrait. Nothing happens if the page already has
			// that orientation.
			if (orientation == 0)
			{
				if (Height > Width)
				{
					int num = Height;
					Height = Width;
					Width = num;
					Reset();
				}
			}
			else if (orientation == 1 && Height < Width)
			{
				int num2 = Height;
				Height = Width;
				Width = num2;
				Reset();
			}
		}

		public override void OnPointerDown(ImagePreviewHost host, Point point, double width, double height)
		{
			PressPoint = point;
			PreviousPoint = point;
			CurrentPoint = point;
			IsOverPanHandle = false;
			IsOverZoomHandle = false;
			// Handles are tested before cells, so a handle lying over another cell still takes the
			// press.
			if (SelectedImageIndex >= 0)
			{
				if (new Rect(PanHandlePosition.X, PanHandlePosition.Y, PanHandleImage.Width, PanHandleImage.Height).Contains(PressPoint))
				{
					IsOverPanHandle = true;
					IsOverZoomHandle = false;
					host.Cursor = Cursors.Hand;
				}
				else if (new Rect(ZoomHandlePosition.X, ZoomHandlePosition.Y, ZoomHandleImage.Width, ZoomHandleImage.Height).Contains(PressPoint))
				{
					IsOverPanHandle = false;
					IsOverZoomHandle = true;
					host.Cursor = Cursors.Hand;
				}
			}
			if (!IsOverPanHandle && !IsOverZoomHandle)
			{
				ClearSelection();
				int num = HitTestItem(point, width, height);
				if (num >= 0)
				{
					OnPictureSelecting();
					SelectedImageIndex = num;
					UpdateHandlePositions(width, height);
					host.Cursor = Cursors.Hand;
				}
			}
			if (SelectedImageIndex >= 0)
			{
				SerializableState selected = (SerializableState)Items[SelectedImageIndex];
				if (selected.Crop != null)
				{
					// ZoomAtPress holds the zoom at press time, which the zoom handle's zoom in
					// OnMouseMove is measured against.
					ZoomAtPress = selected.Crop.Zoom;
				}
			}
		}

		public override void OnPointerMove(ImagePreviewHost host, Point point, double width, double height)
		{
			IsDragging = true;
			PreviousPoint = CurrentPoint;
			CurrentPoint = point;
			if (SelectedImageIndex < 0)
			{
				return;
			}
			double padding = ComputeCellPadding(width, height);
			ViewportState slot = (ViewportState)Items[SelectedImageIndex];
			double num = slot.Bounds.Width * width - 2.0 * padding;
			double num2 = slot.Bounds.Height * height - 2.0 * padding;
			if (IsOverPanHandle || IsOverZoomHandle)
			{
				// Pan uses the step since the previous move, not the total since the press.
				double num3 = CurrentPoint.X - PreviousPoint.X;
				double num4 = CurrentPoint.Y - PreviousPoint.Y;
				Highlight highlight = slot.Crop;
				BitmapImage image = Images[slot.PhotoPath];
				if (highlight == null)
				{
					highlight = Highlight.Create(image, num, num2);
					ZoomAtPress = highlight.Zoom;
				}
				// FitTo runs before and after the change to keep the crop within the image.
				// ZoomAtPress follows whenever FitTo adjusts the zoom.
				if (highlight.FitTo(image, num, num2))
				{
					ZoomAtPress = highlight.Zoom;
				}
				if (IsOverPanHandle)
				{
					highlight.Pan(image, num, num2, num3, num4);
				}
				else if (IsOverZoomHandle)
				{
					Rect itemRect = GetItemRect(slot, padding, width, height);
					Point center = new Point(itemRect.X + itemRect.Width / 2.0, itemRect.Y + itemRect.Height / 2.0);
					double num5 = BusyIndicator.Distance(center, PressPoint);
					double num6 = BusyIndicator.Distance(center, CurrentPoint);
					// Zoom is relative to the press. Pressing 100 px from the centre and moving to
					// 200 px gives ZoomAtPress × 0.5. The result is capped at 1.0, which also covers
					// a zero current distance.
					double num7 = ZoomAtPress * (num5 / num6);
					if (num7 > 1.0)
					{
						num7 = 1.0;
					}
					highlight.Zoom = num7;
				}
				if (highlight.FitTo(image, num, num2))
				{
					ZoomAtPress = highlight.Zoom;
				}
				((SerializableState)Items[SelectedImageIndex]).Crop = highlight;
			}
		}

		public override void OnPointerUp(ImagePreviewHost host, Point point, double width, double height)
		{
			IsDragging = false;
			PreviousPoint = CurrentPoint;
			CurrentPoint = point;
			if (SelectedImageIndex >= 0)
			{
				host.Cursor = Cursors.Arrow;
				if (!IsOverPanHandle && !IsOverZoomHandle)
				{
					int num = HitTestItem(point, width, height);
					// Dropping on another cell swaps photos together with their crops, and the
					// selection follows the dragged photo.
					if (num >= 0 && SelectedImageIndex != num)
					{
						ViewportState slot = (ViewportState)Items[SelectedImageIndex];
						ViewportState slot2 = (ViewportState)Items[num];
						string title = slot.PhotoPath;
						Highlight extra = slot.Crop;
						slot.PhotoPath = slot2.PhotoPath;
						slot.Crop = slot2.Crop;
						slot2.PhotoPath = title;
						slot2.Crop = extra;
						SelectedImageIndex = num;
					}
				}
				UpdateHandlePositions(width, height);
			}
			IsOverPanHandle = false;
			IsOverZoomHandle = false;
		}
	}
}
