/*
 * Lays out photos as a collage. Each cell is a ViewportState whose Bounds are fractions of the
 * canvas. AddItems and Reset build the grid by repeatedly splitting the cell that IndexOfLargest
 * picks, and ReassignNames then pairs cells with photos. Padding and corner radius both come from
 * the smallest cell side, so RenderItems, HitTestItem and the pointer handlers all compute the
 * same pixel rectangles through GetItemRect. The pointer handlers share PressPoint, PreviousPoint,
 * CurrentPoint, IsDragging and the two handle flags: down sets them, move edits the selected crop,
 * and up swaps photos between cells and clears the flags.
 */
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
		/// <summary>
		/// Set by OnPointerDown when the press lands on the pan handle and cleared by OnPointerUp;
		/// RenderItems and OnPointerMove branch on it.
		/// </summary>
		public bool IsOverPanHandle;

		public bool IsOverZoomHandle;

		public LayoutStrategy()
		{
			// Spacing below is the fraction that ComputeCellPadding applies to the smallest cell
			// side.
			LayoutType = PackedStrings.ReadPackedString(1193);
			Spacing = 0.06;
			IsOverPanHandle = false;
			IsOverZoomHandle = false;
		}

		/// <summary>
		/// Returns the index of the cell with the largest ScaleToFit value for the current Width
		/// and Height. Because the comparison is a strict &gt;, a tie keeps the earlier index. It
		/// returns -1 when there are no items, which AddItems and Reset take as the signal to
		/// create one full-canvas cell.
		/// </summary>
		public virtual int IndexOfLargest()
		{
			if (Items.Count > 0)
			{
				int largestIndex = 0;
				ViewportState slot = (ViewportState)Items[0];
				double largestSize = slot.ScaleToFit(Width, Height);
				for (int i = 1; i < Items.Count; i++)
				{
					slot = (ViewportState)Items[i];
					double size = slot.ScaleToFit(Width, Height);
					if (size > largestSize)
					{
						largestSize = size;
						largestIndex = i;
					}
				}
				return largestIndex;
			}
			return -1;
		}

		/// <summary>
		/// Shrinks the chosen cell in place to its first part and returns the leftover rectangle
		/// for the new cell. The cut runs across the longer side in pixels. Example on a 1000×1500
		/// canvas with a full 1×1 cell: 1000 &lt; 1500, so with ratio 0.5 the cell becomes (0, 0,
		/// 1, 0.5) and (0, 0.5, 1, 0.5) is returned.
		/// </summary>
		public Rect SplitAreaAt(int index)
		{
			ViewportState slot = (ViewportState)Items[index];
			// Non-symmetric layouts use 0.4 plus a random number of hundredths, so repeated builds
			// give different layouts.
			double ratio = (UsesSymmetricSplits() ? 0.5 : (0.4 + BusyIndicator.RandomInt(20) / 100.0));
			Rect bounds = slot.Bounds;
			if (slot.Bounds.Width * Width < slot.Bounds.Height * Height)
			{
				slot.Bounds = new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height * ratio);
				return new Rect(bounds.X, bounds.Y + bounds.Height * ratio, bounds.Width, (1.0 - ratio) * bounds.Height);
			}
			slot.Bounds = new Rect(bounds.X, bounds.Y, bounds.Width * ratio, bounds.Height);
			return new Rect(bounds.X + bounds.Width * ratio, bounds.Y, (1.0 - ratio) * bounds.Width, bounds.Height);
		}

		/// <summary>
		/// Returns the smallest pixel side, width or height, across all cells, or 0 when there are
		/// none. Example: 1000×1500 canvas with cells of 0.5×1 and 0.5×0.4 gives min(500, 1500,
		/// 500, 600) = 500.
		/// </summary>
		public double MinimumCellSize(double width, double height)
		{
			if (Items.Count > 0)
			{
				double minimum = width * ((ViewportState)Items[0]).Bounds.Width;
				foreach (ViewportState item in Items)
				{
					double cellWidth = width * item.Bounds.Width;
					if (cellWidth < minimum)
					{
						minimum = cellWidth;
					}
					double cellHeight = height * item.Bounds.Height;
					if (cellHeight < minimum)
					{
						minimum = cellHeight;
					}
				}
				return minimum;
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

		public double ComputeCornerRadius(double width, double height)
		{
			// CornerRadius is a fraction of the smallest cell side, so every cell gets the same
			// rounding.
			return MinimumCellSize(width, height) * CornerRadius;
		}

		/// <summary>
		/// Insets each cell by padding on sides shared with a neighbour, and by double padding on
		/// sides that touch the canvas edge (within 0.001). Neighbours each give one padding, so
		/// the gap between cells and the outer margin are both 2 × padding. Example: padding 21 on
		/// a 1000-wide canvas, cell X 0, width 0.5: left 42, right 21, so the rect spans x 42 to
		/// 479.
		/// </summary>
		public Rect GetItemRect(ViewportState slot, double padding, double width, double height)
		{
			double left = ((slot.Bounds.X >= 0.001) ? padding : (2.0 * padding));
			double right = ((slot.Bounds.X + slot.Bounds.Width <= 0.999) ? padding : (2.0 * padding));
			double top = ((slot.Bounds.Y >= 0.001) ? padding : (2.0 * padding));
			double bottom = ((slot.Bounds.Y + slot.Bounds.Height <= 0.999) ? padding : (2.0 * padding));
			return new Rect(slot.Bounds.X * width + left, slot.Bounds.Y * height + top, slot.Bounds.Width * width - (left + right), slot.Bounds.Height * height - (top + bottom));
		}

		/// <summary>
		/// Returns the first cell whose padded rect contains the point. Points in the gaps or
		/// margins return -1.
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
			// Does nothing without a selection, so the handle positions keep their last values.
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
				ArrayList paths = new ArrayList();
				foreach (ViewportState item in Items)
				{
					paths.Add(item.PhotoPath);
				}
				// The name comparer gets the image cache, and its ordering comes from
				// ImageNameComparer.
				ImageNameComparer pathComparer = new ImageNameComparer
				{
					imageCache = Images
				};
				paths.Sort(pathComparer);
				// Both lists have Items.Count entries, so index i pairs the i-th cell in position
				// order with the i-th path in name order.
				for (int i = 0; i < Items.Count; i++)
				{
					ViewportState slot = (ViewportState)Items[i];
					slot.PhotoPath = (string)paths[i];
					slot.Crop = null;
				}
			}
		}

		/// <summary>
		/// Returning false makes SplitAreaAt use a random ratio; returning true gives even halves.
		/// </summary>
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

		/// <summary>
		/// BeforeStructureChange runs before the empty check, so it runs even when nothing is
		/// added. Each file splits the current largest cell. Existing cells keep their photos
		/// unless the layout started empty, in which case names are reassigned in sorted order.
		/// Every path must be a key in images, or the indexer throws.
		/// </summary>
		public override void AddItems(ArrayList fileNames, Dictionary<string, BitmapImage> images)
		{
			BeforeStructureChange();
			if (fileNames == null || fileNames.Count == 0)
			{
				return;
			}
			bool wasEmpty = false;
			if (Items.Count <= 0)
			{
				wasEmpty = true;
			}
			foreach (string path in fileNames)
			{
				int largest = IndexOfLargest();
				ViewportState slot = null;
				if (largest < 0)
				{
					Rect bounds = new Rect(0.0, 0.0, 1.0, 1.0);
					slot = new ViewportState(path, bounds);
				}
				else
				{
					Rect remainder = SplitAreaAt(largest);
					slot = new ViewportState(path, remainder);
				}
				Items.Add(slot);
			}
			foreach (string path in fileNames)
			{
				ImagePaths.Add(path);
				Images.Add(path, images[path]);
			}
			if (wasEmpty)
			{
				ReassignNames();
			}
		}

		/// <summary>
		/// The indices are positions in ImagePaths, not in Items. After sorting, checking the first
		/// and last entries against ImagePaths.Count bounds every entry. Cells showing a removed
		/// photo keep their geometry but are refilled from the remaining paths. These are taken in
		/// turn from a random start and wrap around. Example: 3 remaining paths and next = 2 give
		/// the first refilled cell remaining[2] and the second remaining[0]. Their crops are
		/// cleared.
		/// </summary>
		public override void RemoveItems(ArrayList indices)
		{
			BeforeStructureChange();
			if (indices == null || indices.Count == 0 || ImagePaths == null || ImagePaths.Count <= 0)
			{
				return;
			}
			indices.Sort();
			if ((int)indices[0] >= ImagePaths.Count || (int)indices[indices.Count - 1] >= ImagePaths.Count)
			{
				return;
			}
			ArrayList removedPaths = new ArrayList();
			foreach (int index in indices)
			{
				removedPaths.Add(ImagePaths[index]);
			}
			ArrayList remainingPaths = new ArrayList();
			foreach (string path in ImagePaths)
			{
				if (!removedPaths.Contains(path))
				{
					remainingPaths.Add(path);
				}
			}
			if (remainingPaths.Count <= 0)
			{
				Items.Clear();
			}
			else
			{
				int next = BusyIndicator.RandomInt(remainingPaths.Count);
				for (int i = 0; i < Items.Count; i++)
				{
					ViewportState slot = (ViewportState)Items[i];
					if (removedPaths.Contains(slot.PhotoPath))
					{
						slot.PhotoPath = (string)remainingPaths[next % remainingPaths.Count];
						slot.Crop = null;
						next++;
					}
				}
			}
			foreach (string path in removedPaths)
			{
				ImagePaths.Remove(path);
				Images.Remove(path);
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
				// Shadow sizes scale with width / 2400, so the shadow looks the same at preview
				// and print resolution.
				dropShadowEffect.BlurRadius = ShadowBlur * 30.0 * (width / 2400.0);
				dropShadowEffect.Opacity = 0.7;
				double shadowX = ShadowXOffset * (width / 2400.0) * 30.0;
				double shadowY = ShadowYOffset * (width / 2400.0) * 30.0;
				// Y is negated because screen Y points down while the shadow angle is measured
				// counter-clockwise. Example: both offsets 1 at width 2400 give shadowX = shadowY
				// = 30, Direction -45° and ShadowDepth ≈ 42.4.
				dropShadowEffect.Direction = Math.Atan2(-shadowY, shadowX) * (180.0 / Math.PI);
				dropShadowEffect.ShadowDepth = Math.Sqrt(shadowX * shadowX + shadowY * shadowY);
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
			double rectRadius = ComputeCornerRadius(width, height);
			double padding = ComputeCellPadding(width, height);
			double opacity = 1.0;
			// While a handle is pressed in the preview, the selected photo is drawn in full at
			// full opacity and every cell is dimmed to 0.2. This shows the whole image behind the
			// crop being edited.
			if (SelectedImageIndex >= 0 && (IsOverPanHandle || IsOverZoomHandle) && !highQuality)
			{
				ViewportState slot = (ViewportState)Items[SelectedImageIndex];
				Rect selectedRect = GetItemRect(slot, padding, width, height);
				DrawFullImage(containerVisual, GetImage(slot.PhotoPath, highQuality, -1), selectedRect, slot.Crop, 1.0);
				opacity = 0.2;
			}
			Rect selectedItemRect = default(Rect);
			for (int i = 0; i < Items.Count; i++)
			{
				ViewportState slot = (ViewportState)Items[i];
				Rect itemRect = GetItemRect(slot, padding, width, height);
				// In that handle mode the selected cell is skipped here because it was already
				// drawn in full above.
				if (SelectedImageIndex != i || ((!IsOverPanHandle && !IsOverZoomHandle) || highQuality))
				{
					DrawImageItem(containerVisual, slot.PhotoPath, highQuality, false, itemRect, slot.Crop, opacity, rectRadius);
				}
				if (highQuality || SelectedImageIndex != i)
				{
					continue;
				}
				selectedItemRect = itemRect;
				DrawingVisual frameVisual = new DrawingVisual();
				using (DrawingContext frameContext = frameVisual.RenderOpen())
				{
					// A white 2.5 pen under a blue 1.5 pen gives a selection frame that shows on
					// both light and dark photos. It is drawn only in the preview.
					frameContext.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5), itemRect, rectRadius, rectRadius);
					frameContext.DrawRoundedRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5), itemRect, rectRadius, rectRadius);
				}
				containerVisual.Children.Add(frameVisual);
			}
			container.Children.Add(containerVisual);
			// Drag ghosts and handles are preview-only overlays. They go into the outer container,
			// so the shadow effect does not apply to them.
			if (SelectedImageIndex < 0 || highQuality)
			{
				return;
			}
			ViewportState selected = (ViewportState)Items[SelectedImageIndex];
			if (IsDragging && !IsOverPanHandle && !IsOverZoomHandle)
			{
				// Dragging the cell body draws a 0.7-opacity copy shifted by the total drag since
				// the press, and no handles are drawn in this case.
				Rect dragRect = new Rect(selectedItemRect.X + (CurrentPoint.X - PressPoint.X), selectedItemRect.Y + (CurrentPoint.Y - PressPoint.Y), selectedItemRect.Width, selectedItemRect.Height);
				DrawImageItem(container, selected.PhotoPath, highQuality, false, dragRect, selected.Crop, 0.7);
				return;
			}
			// The pan handle is hidden while the zoom handle is dragged, and it follows the
			// pointer while being dragged itself.
			if (!IsDragging || IsOverPanHandle)
			{
				Point panHandlePoint = PanHandlePosition;
				if (IsDragging && IsOverPanHandle)
				{
					panHandlePoint.X += CurrentPoint.X - PressPoint.X;
					panHandlePoint.Y += CurrentPoint.Y - PressPoint.Y;
				}
				DrawingVisual panHandleVisual = new DrawingVisual();
				using (DrawingContext panHandleContext = panHandleVisual.RenderOpen())
				{
					panHandleContext.DrawImage(PanHandleImage, new Rect(panHandlePoint.X, panHandlePoint.Y, PanHandleImage.Width, PanHandleImage.Height));
				}
				container.Children.Add(panHandleVisual);
			}
			if (IsDragging && !IsOverZoomHandle)
			{
				return;
			}
			Point zoomHandlePoint = ZoomHandlePosition;
			if (IsDragging && IsOverZoomHandle)
			{
				zoomHandlePoint.X += CurrentPoint.X - PressPoint.X;
				zoomHandlePoint.Y += CurrentPoint.Y - PressPoint.Y;
			}
			DrawingVisual zoomHandleVisual = new DrawingVisual();
			using (DrawingContext zoomHandleContext = zoomHandleVisual.RenderOpen())
			{
				zoomHandleContext.DrawImage(ZoomHandleImage, new Rect(zoomHandlePoint.X, zoomHandlePoint.Y, ZoomHandleImage.Width, ZoomHandleImage.Height));
			}
			container.Children.Add(zoomHandleVisual);
		}

		/// <summary>
		/// Rebuilds all cell geometry from GetImagePathsForRebuild. New random split ratios can
		/// give a different layout, and ReassignNames clears every crop. An empty layout is left as
		/// is.
		/// </summary>
		public override void Reset()
		{
			BeforeStructureChange();
			if (Items.Count <= 0)
			{
				return;
			}
			Items.Clear();
			ArrayList paths = GetImagePathsForRebuild();
			foreach (string path in paths)
			{
				int largest = IndexOfLargest();
				ViewportState slot = null;
				if (largest < 0)
				{
					Rect bounds = new Rect(0.0, 0.0, 1.0, 1.0);
					slot = new ViewportState(path, bounds);
				}
				else
				{
					Rect remainder = SplitAreaAt(largest);
					slot = new ViewportState(path, remainder);
				}
				Items.Add(slot);
			}
			ReassignNames();
		}

		public override void DeleteSelected()
		{
			if (SelectedImageIndex >= 0)
			{
				// RemoveItems takes ImagePaths positions, so the selected cell's photo is mapped
				// back to its index there. Reset afterwards rebuilds the cells for the remaining
				// photos.
				int pathIndex = ImagePaths.IndexOf(((ViewportState)Items[SelectedImageIndex]).PhotoPath);
				ArrayList indices = new ArrayList();
				indices.Add(pathIndex);
				RemoveItems(indices);
				ClearSelection();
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

		/// <summary>
		/// Orientation 0 makes the canvas landscape and 1 makes it portrait. The dimensions are
		/// swapped and the layout rebuilt only when the current shape does not already match.
		/// </summary>
		public override void Transpose(int orientation)
		{
			BeforeStructureChange();
			if (orientation == 0)
			{
				if (Height > Width)
				{
					int oldHeight = Height;
					Height = Width;
					Width = oldHeight;
					Reset();
				}
			}
			else if (orientation == 1 && Height < Width)
			{
				int oldHeight = Height;
				Height = Width;
				Width = oldHeight;
				Reset();
			}
		}

		/// <summary>
		/// Handle hits are tested against the positions from the previous selection, and the pan
		/// handle is checked first, so it wins where the two overlap. A press outside both handles
		/// clears the selection and selects whichever cell is under the point. OnPictureSelecting
		/// is called before the new index is set.
		/// </summary>
		public override void OnPointerDown(ImagePreviewHost host, Point point, double width, double height)
		{
			PressPoint = point;
			PreviousPoint = point;
			CurrentPoint = point;
			IsOverPanHandle = false;
			IsOverZoomHandle = false;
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
				int hitIndex = HitTestItem(point, width, height);
				if (hitIndex >= 0)
				{
					OnPictureSelecting();
					SelectedImageIndex = hitIndex;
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

		/// <summary>
		/// IsDragging is set on every move, even without a selection, and RenderItems and
		/// OnPointerUp rely on it. The cell size uses 2 × padding on each axis. dx and dy are
		/// measured from the previous move, so panning is incremental.
		/// </summary>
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
			double cellWidth = slot.Bounds.Width * width - 2.0 * padding;
			double cellHeight = slot.Bounds.Height * height - 2.0 * padding;
			if (IsOverPanHandle || IsOverZoomHandle)
			{
				double dx = CurrentPoint.X - PreviousPoint.X;
				double dy = CurrentPoint.Y - PreviousPoint.Y;
				Highlight highlight = slot.Crop;
				BitmapImage image = Images[slot.PhotoPath];
				if (highlight == null)
				{
					// A cell without a crop gets one created on first edit, and its zoom becomes
					// the press reference.
					highlight = Highlight.Create(image, cellWidth, cellHeight);
					ZoomAtPress = highlight.Zoom;
				}
				// FitTo runs before and after the change to keep the crop within the image.
				// ZoomAtPress follows whenever FitTo adjusts the zoom.
				if (highlight.FitTo(image, cellWidth, cellHeight))
				{
					ZoomAtPress = highlight.Zoom;
				}
				if (IsOverPanHandle)
				{
					highlight.Pan(image, cellWidth, cellHeight, dx, dy);
				}
				else if (IsOverZoomHandle)
				{
					Rect itemRect = GetItemRect(slot, padding, width, height);
					// Distances are taken from the cell centre, so dragging the handle away from
					// the centre lowers the zoom value.
					Point center = new Point(itemRect.X + itemRect.Width / 2.0, itemRect.Y + itemRect.Height / 2.0);
					double pressDistance = BusyIndicator.Distance(center, PressPoint);
					double currentDistance = BusyIndicator.Distance(center, CurrentPoint);
					// Zoom is relative to the press. Pressing 100 px from the centre and moving to
					// 200 px gives ZoomAtPress × 0.5. The result is capped at 1.0, which also covers
					// a zero current distance.
					double zoom = ZoomAtPress * (pressDistance / currentDistance);
					if (zoom > 1.0)
					{
						zoom = 1.0;
					}
					highlight.Zoom = zoom;
				}
				if (highlight.FitTo(image, cellWidth, cellHeight))
				{
					ZoomAtPress = highlight.Zoom;
				}
				((SerializableState)Items[SelectedImageIndex]).Crop = highlight;
			}
		}

		/// <summary>
		/// Releasing the cell body over a different cell swaps photo and crop between the two
		/// cells. The selection follows the moved photo, and the handles are placed on the cell now
		/// selected. The handle flags are cleared last, after they have chosen between swap and
		/// crop edit.
		/// </summary>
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
					int dropIndex = HitTestItem(point, width, height);
					if (dropIndex >= 0 && SelectedImageIndex != dropIndex)
					{
						ViewportState slot = (ViewportState)Items[SelectedImageIndex];
						ViewportState target = (ViewportState)Items[dropIndex];
						string photoPath = slot.PhotoPath;
						Highlight crop = slot.Crop;
						slot.PhotoPath = target.PhotoPath;
						slot.Crop = target.Crop;
						target.PhotoPath = photoPath;
						target.Crop = crop;
						SelectedImageIndex = dropIndex;
					}
				}
				UpdateHandlePositions(width, height);
			}
			IsOverPanHandle = false;
			IsOverZoomHandle = false;
		}
	}
}
