/*
 * Lays out photos as a collage of four-cornered tiles and lets the user edit it. The layout starts
 * with one tile over the unit square, and each further photo splits the current largest tile,
 * whose corners are scaled by the output width and height when drawn or hit-tested. AddItems,
 * RemoveItems, Reset and Transpose change the layout. RenderItems draws the clipped tiles, the
 * shadow, the selection border and the handles. The three pointer handlers share the press,
 * previous and current points and the handle flags: a press picks a tile or a handle, moves pan or
 * zoom the selected tile's crop, and a release onto another tile swaps the two photos.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Input;

#endregion



namespace App.Printing
{
	/// <summary>
	/// Items holds Node tiles whose corner points lie in unit coordinates; methods that take width
	/// and height scale those corners to pixels.
	/// </summary>
	internal class DiagramEditor: DrawingView
	{
		/// <summary>
		/// Set by OnPointerDown when the press lands on the pan handle and cleared by OnPointerUp;
		/// while set, pointer moves pan the selected crop instead of dragging the tile.
		/// </summary>
		public bool IsOverPanHandle;
		/// <summary>
		/// Set by OnPointerDown when the press lands on the zoom handle and cleared by OnPointerUp;
		/// while set, pointer moves change the selected crop's zoom.
		/// </summary>
		public bool IsOverZoomHandle;
		
		public DiagramEditor(): base()
		{
			LayoutType = PackedStrings.ReadPackedString(2169);
			Spacing = 0.06;
			IsOverPanHandle = false;
			IsOverZoomHandle = false;
		}
		
		/// <summary>
		/// Scans every tile for the value calcSizes stores under the packed key; because the test
		/// is strict, a tie keeps the earlier index, and an empty list gives -1.
		/// </summary>
		public virtual int FindLargestNodeIndex()
		{
			if(Items.Count <= 0) return -1;
			
			int index = 0;
			Node largest = (Node)(Items[0]);
			double largestSize = largest.calcSizes(Width, Height)[PackedStrings.ReadPackedString(1240)];
			for(int i=1; i<Items.Count; i++)
			{
				Node node = (Node)(Items[i]);
				double size = node.calcSizes(Width, Height)[PackedStrings.ReadPackedString(1240)];
				if(size>largestSize)
				{
					largestSize = size;
					index = i;
				}
			}
			return index;
		}
		
		/// <summary>
		/// Reshapes the tile at index in place into one part of a cut and returns the corners of
		/// the other part; the caller must wrap those corners in a new Node, or that area is left
		/// uncovered.
		/// </summary>
		public System.Collections.ArrayList SplitTile(int index)
		{			
			Node tile = (Node)(Items[index]);
			
			// For a non-negative NextRandom(), each ratio falls in 0.42..0.58, so neither half gets
			// thinner than 42% of the tile. A draw of 7 gives 0.49, which puts the cut point 49%
			// of the way from p1 toward p0.
			double ratioW = 0.42 + (BusyIndicator.NextRandom()%17)/100.0;
			double ratioH = 0.42 + (BusyIndicator.NextRandom()%17)/100.0;			

			// Only the parity of this value from calcSizes is used below.
			int orientation = (int)tile.calcSizes(Width, Height)[PackedStrings.ReadPackedString(1272)];
			Point p0 = (Point)tile.Corners[0];
			Point p1 = (Point)tile.Corners[1];
			Point p2 = (Point)tile.Corners[2];
			Point p3 = (Point)tile.Corners[3];
			
			// The parity of orientation picks which pair of opposite edges is cut. Even cuts p0-p1
			// and p3-p2; odd cuts p1-p2 and p0-p3.
			if(orientation%2==0)
			{
				Point p12 = new Point(p0.X*ratioW + p1.X*(1-ratioW), p0.Y*ratioW + p1.Y*(1-ratioW));
				// ratioH is drawn apart from ratioW, so the cut line p12-p32 need not be parallel
				// to the uncut edges.
				Point p32 = new Point(p2.X*ratioH + p3.X*(1-ratioH), p2.Y*ratioH + p3.Y*(1-ratioH));
				
				// The kept tile and the returned corners share the edge p12-p32, so the two parts
				// cover the old tile with no overlap.
				ArrayList keptCorners = new ArrayList();
				keptCorners.Add(p0);
				keptCorners.Add(p12);
				keptCorners.Add(p32);
				keptCorners.Add(p3);
				tile.Corners = keptCorners;
	
				ArrayList newCorners = new ArrayList();
				newCorners.Add(p12);
				newCorners.Add(p1);
				newCorners.Add(p2);
				newCorners.Add(p32);
				return newCorners;
			}
			else
			{
				// Here the cut points lie on p1-p2 and on p3-p0; the returned part starts its
				// corner list at p2.
				Point p12 = new Point(p1.X*ratioW + p2.X*(1-ratioW), p1.Y*ratioW + p2.Y*(1-ratioW));
				Point p32 = new Point(p3.X*ratioH + p0.X*(1-ratioH), p3.Y*ratioH + p0.Y*(1-ratioH));
				
				ArrayList keptCorners = new ArrayList();
				keptCorners.Add(p0);
				keptCorners.Add(p1);
				keptCorners.Add(p12);
				keptCorners.Add(p32);
				tile.Corners = keptCorners;
				
				ArrayList newCorners = new ArrayList();
				newCorners.Add(p2);
				newCorners.Add(p3);
				newCorners.Add(p32);
				newCorners.Add(p12);
				return newCorners;
			}
		}
		
		/// <summary>
		/// Takes the smallest value calcSizes stores under the packed key across all tiles; the
		/// first tile seeds the minimum and is compared with itself again in the loop.
		/// </summary>
		public double MinimumNodeValue(double width, double height)
		{
			// With no tiles this gives 0, which makes both spacing and corner radius 0.
			if(Items.Count <= 0) return 0.0;

			Node first = (Node)(Items[0]);
			double minimum = first.calcSizes(width, height)[PackedStrings.ReadPackedString(1255)];
			foreach(Node node in Items)
			{
				double shortestSide = node.calcSizes(width, height)[PackedStrings.ReadPackedString(1255)];
				if(shortestSide<minimum)
				{
					minimum = shortestSide;
				}
			}
			return minimum;
		}
		
		public double ComputeSpacing(double width, double height)
		{
			// With Spacing at 0.06, the spacing is 4.2% of the smallest tile value: 500
			// gives 21.
			return MinimumNodeValue(width, height)*0.7*Spacing;
		}
		
		/// <summary>
		/// Corner rounding also scales with the smallest tile; for example, a CornerRadius of 0.1
		/// with a smallest value of 500 gives 50.
		/// </summary>
		public double ComputeCornerRadius(double width, double height)
		{
			return MinimumNodeValue(width, height)*CornerRadius;
		}		
		
		/// <summary>
		/// Returns the first tile, in Items order, whose inset outline contains the point, which is
		/// given in the same pixel space as width and height.
		/// </summary>
		public int HitTestNode(Point point, double width, double height)
		{
			double spacing = ComputeSpacing(width, height);
			
			for(int i=0; i<Items.Count; i++)
			{
				Node tile = (Node)(Items[i]);
				// The tile is inset by the spacing with no rounded corners, so a point in the gap
				// between tiles hits nothing and returns -1.
				Geometry outline = tile.getPolyTile(width, height, spacing, 0);

				if(outline.FillContains(point))
				{
					return i;
				}
			}
			return -1;
		}
		
		/// <summary>
		/// Places both handles level with the selected tile's centre in pixels, to its right when
		/// at least 160 pixels remain and mirrored to the left otherwise. With width 1000 and a
		/// centre X of 900, the handles go to 820 and 780. OnPointerDown hit-tests these stored
		/// positions, so this must run after the selection or layout changes.
		/// </summary>
		public void UpdateHandlePositions(double width, double height)
		{
			if(SelectedImageIndex<0) return;
			
			Node tile = (Node)(Items[SelectedImageIndex]);
			Rect bounds = tile.getTileBoundRect();

			// The tile bounds are in unit coordinates, so the centre is scaled by width and height
			// here.
			Point center = new Point((bounds.X+bounds.Width/2.0)*width, (bounds.Y+bounds.Height/2.0)*height);
			
			if(center.X<width-160.0)
			{
				PanHandlePosition = new Point(center.X+80.0, (center.Y - PanHandleImage.Height/2.0));
				ZoomHandlePosition = new Point(center.X+120.0, (center.Y - ZoomHandleImage.Height/2.0));
			}
			else
			{
				PanHandlePosition = new Point(center.X-80.0, (center.Y - PanHandleImage.Height/2.0));
				ZoomHandlePosition = new Point(center.X-120.0, (center.Y - ZoomHandleImage.Height/2.0));
			}
		}
		
		/// <summary>
		/// Reorders the tiles with NodeComparer, sorts the photo names with ImageNameComparer,
		/// which is given the image dictionary, and then hands the names out in the new tile order.
		/// </summary>
		public void SortNodes()
		{
			if(Items.Count <= 0) return;
			
			NodeComparer tileComparer = new NodeComparer();
			Items.Sort(tileComparer);
			
			ArrayList paths = new ArrayList();
			foreach(Node node in Items)
			{
				paths.Add(node.PhotoPath);
			}
			ImageNameComparer pathComparer = new ImageNameComparer();
			pathComparer.imageCache = Images;
			paths.Sort(pathComparer);
			
			// Tiles and photo paths are sorted independently and the paths are then dealt out in
			// tile order. Crop is cleared because the stored pan and zoom were sized for the
			// photo's previous tile.
			for(int i=0; i<Items.Count; i++)
			{
				Node node = (Node)(Items[i]);
				node.PhotoPath = (string)(paths[i]);
				node.Crop = null;
			}
		}
		
		/// <summary>
		/// Adds nothing to the base state and returns the same dictionary it was given.
		/// </summary>
		public override System.Collections.Generic.Dictionary<object, object> SaveState(System.Collections.Generic.Dictionary<object, object> dict)
		{
			base.SaveState(dict);
			return dict;
		}
		
		public override void LoadState(System.Collections.Generic.Dictionary<object, object> dict)
		{
			base.LoadState(dict);
		}
		
		/// <summary>
		/// Supplies Node as the concrete item type for this editor.
		/// </summary>
		public override SerializableState CreateItem()
		{
			return new Node();
		}
		
		/// <summary>
		/// BeforeStructureChange runs before the empty-input check, so it is called even when
		/// nothing is added. Each path adds one tile, so n paths raise the tile count by n.
		/// </summary>
		public override void AddItems(System.Collections.ArrayList paths, System.Collections.Generic.Dictionary<string, BitmapImage> images)
		{
			BeforeStructureChange();
			if(paths == null || paths.Count == 0) return;
			
			bool wasEmpty = false;
			if(Items.Count <= 0)
			{
				wasEmpty = true;
			}
			
			foreach(string path in paths)
			{
				// The largest tile is looked up again for every path, because each split shrinks
				// one tile and adds another.
				int largest = FindLargestNodeIndex();
				Node tile = null;
				if(largest<0)
				{
					// Only the very first tile covers the whole unit square; every later one comes
					// from a split.
					ArrayList corners = new ArrayList();
					corners.Add(new Point(0.0, 0.0));
					corners.Add(new Point(1.0, 0.0));
					corners.Add(new Point(1.0, 1.0));
					corners.Add(new Point(0.0, 1.0));
					tile = new Node(path, corners);
				}
				else
				{
					ArrayList corners = SplitTile(largest);

					tile = new Node(path, corners);
				}
				Items.Add(tile);
			}
		 
			foreach(string path in paths)
			{
				ImagePaths.Add(path);
				// Every added name must have a bitmap in images, otherwise the indexer throws.
				Images[path] = images[path];
			}
			
			// Tiles are sorted only when the layout was built from nothing, so an existing layout
			// keeps its photo placement.
			if(wasEmpty)
			{
				SortNodes();
			}
		}
		
		/// <summary>
		/// Reassigns the photos of tiles that showed removed names and then forgets those names;
		/// the tiles themselves are kept unless no photos remain. ArrayList.Sort reorders the
		/// caller's index list in place.
		/// </summary>
		public override void RemoveItems(ArrayList indices)
		{
			BeforeStructureChange();
			if(indices == null || indices.Count == 0 || ImagePaths == null || ImagePaths.Count <= 0) return;
			
			// Sorting puts the smallest and largest index at the ends, so the two bounds checks
			// cover every index. The indices refer to positions in ImagePaths.
			indices.Sort();
			if((int)(indices[0])>=ImagePaths.Count) return;
			if((int)(indices[indices.Count-1])>=ImagePaths.Count) return;
			
			ArrayList removedPaths = new ArrayList();
		 
			// Indices are turned into names first, because the tiles refer to photos by name, not
			// by position.
			foreach(int index in indices)
			{
				removedPaths.Add(ImagePaths[index]);
			}
			
			ArrayList remainingPaths = new ArrayList();
			foreach(string path in ImagePaths)
			{
				if(!(removedPaths.Contains(path)))
				{
					remainingPaths.Add(path);
				}
			}
			
			// Affected tiles get the remaining names in turn from a random start. With three names
			// left and a start of 2, two affected tiles get names 2 and then 0.
			if(remainingPaths.Count > 0)
			{
				int next = BusyIndicator.NextRandom()%remainingPaths.Count;
				for(int i=0; i<Items.Count; i++)
				{
					Node tile = (Node)(Items[i]);
					if(removedPaths.Contains(tile.PhotoPath))
					{
						tile.PhotoPath = (string)(remainingPaths[(next)%remainingPaths.Count]);
						tile.Crop = null;
						next+=1;
					}
				}
			}
			else
			{
				// With no photos left every tile is dropped, so the next AddItems starts again
				// from the unit square.
				Items.Clear();
			}
			// Names are removed from the list and the dictionary only after the tiles were
			// reassigned, because the loop above needs removedPaths to find the affected tiles.
			foreach(string path in removedPaths)
			{
				ImagePaths.Remove(path);
				Images.Remove(path);
			}
		}
		
		/// <summary>
		/// Builds one container with a clipped visual per tile, an optional shadow over all of
		/// them, and, in the interactive pass (highQuality false), the selection border, a drag
		/// preview and the handles.
		/// </summary>
		public override void RenderItems(ContainerVisual container, double width, double height, bool highQuality)
		{
			if(Items.Count <= 0) return;
			
			ContainerVisual tilesVisual = new ContainerVisual();
			if(DrawShadow)
			{
				DropShadowEffect shadow = new DropShadowEffect();
				// Shadow sizes scale with width/2400, so the shadow keeps its proportion at any
				// output size: with width 1200 and ShadowBlur 1 the blur is 15.
				shadow.BlurRadius = ShadowBlur*30.0*(width/2400.0);
				shadow.Opacity = 0.7;
				double shadowX = ShadowXOffset*(width/2400.0)*30.0;
				double shadowY = ShadowYOffset*(width/2400.0)*30.0;
				// Y is negated because screen Y points down while Direction counts angles with Y
				// up; offsets of 10 and 10 give -45 degrees, the same as 315, and a depth of about
				// 14.14.
				shadow.Direction = Math.Atan2(-shadowY, shadowX)*(180.0/Math.PI);
				shadow.ShadowDepth = Math.Sqrt(shadowX*shadowX + shadowY*shadowY);
				if(highQuality)
				{
					shadow.RenderingBias = RenderingBias.Quality;
				}
				else
				{
					shadow.RenderingBias = RenderingBias.Performance;
				}
				tilesVisual.Effect = shadow;
			}
			
			double cornerRadius = ComputeCornerRadius(width, height);
			double spacing = ComputeSpacing(width, height);
			double tileOpacity = 1.0;
			// While a handle of the selected tile is held in the interactive pass, that photo is
			// drawn straight into tilesVisual, so it is not clipped by the tile outline, and all
			// the other tiles are dimmed to 0.2.
			if(SelectedImageIndex >= 0 && (IsOverPanHandle || IsOverZoomHandle) && !highQuality)
			{
				Node focused = (Node)(Items[SelectedImageIndex]);
				Rect focusedRect = focused.calcTileRect(spacing, width, height);
				DrawFullImage(tilesVisual, GetImage(focused.PhotoPath, highQuality, -1), focusedRect, focused.Crop, 1.0);
				tileOpacity = 0.2;
			}
			
			// Stays an empty Rect unless the selected tile is met in the interactive pass; the
			// drag preview below is placed from it.
			Rect focusedTileRect = new Rect();
			for(int i=0; i<Items.Count; i++)
			{
				Node tile = (Node)(Items[i]);
				Geometry outline = tile.getPolyTile(width, height, spacing, cornerRadius);
				DrawingVisual tileVisual = new DrawingVisual();
				tileVisual.Clip = outline;
				Rect tileRect = tile.calcTileRect(spacing, width, height);
				// The selected tile's clipped image is skipped while a handle is held, because its
				// photo was already drawn unclipped above.
				if(SelectedImageIndex != i || (!IsOverPanHandle && !IsOverZoomHandle) || highQuality)
				{
					DrawImageItem(tileVisual, tile.PhotoPath, highQuality, false, tileRect, tile.Crop, tileOpacity);
				}
				tilesVisual.Children.Add(tileVisual);
				
				if(!highQuality && SelectedImageIndex == i)
				{
					focusedTileRect = tileRect;
					DrawingVisual borderVisual = new DrawingVisual();
					using(DrawingContext dc = borderVisual.RenderOpen())
					{
						// A 2.5-wide white stroke with a 1.5-wide blue stroke on top gives a blue
						// outline with a white edge.
						dc.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5), outline);
						dc.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5), outline);
					}
					tilesVisual.Children.Add(borderVisual);
				}
			}
			container.Children.Add(tilesVisual);
			
			if(SelectedImageIndex >= 0 && !highQuality)
			{
				Node selected = (Node)(Items[SelectedImageIndex]);
				double dragX = CurrentPoint.X - PressPoint.X;
				double dragY = CurrentPoint.Y - PressPoint.Y;
				// A tile drag draws a copy of the photo at 0.7 opacity, shifted by the distance
				// from the press point, and returns early so no handles are drawn during the drag.
				if(IsDragging && !IsOverPanHandle && !IsOverZoomHandle)
				{
					Rect dragRect = new Rect(focusedTileRect.X + dragX, focusedTileRect.Y + dragY, focusedTileRect.Width, focusedTileRect.Height);
					DrawImageItem(container, selected.PhotoPath, highQuality, false, dragRect, selected.Crop, 0.7);
					return;
				}
				// When nothing is dragged both handles are drawn; while a handle is dragged, only
				// that handle is drawn and it follows the pointer.
				if(!IsDragging || IsOverPanHandle)
				{
					Point panHandlePoint = PanHandlePosition;
					if(IsDragging && IsOverPanHandle)
					{
						panHandlePoint.X = panHandlePoint.X + dragX;
						panHandlePoint.Y = panHandlePoint.Y + dragY;
					}
					DrawingVisual panHandleVisual = new DrawingVisual();
					using(DrawingContext dc = panHandleVisual.RenderOpen())
					{
						dc.DrawImage(PanHandleImage, new Rect(panHandlePoint.X, panHandlePoint.Y, PanHandleImage.Width, PanHandleImage.Height));
					}
					container.Children.Add(panHandleVisual);
				}
				if(!IsDragging || IsOverZoomHandle)
				{
					Point zoomHandlePoint = ZoomHandlePosition;
					if(IsDragging && IsOverZoomHandle)
					{
						zoomHandlePoint.X = zoomHandlePoint.X + dragX;
						zoomHandlePoint.Y = zoomHandlePoint.Y + dragY;
					}
					DrawingVisual zoomHandleVisual = new DrawingVisual();
					using(DrawingContext dc = zoomHandleVisual.RenderOpen())
					{
						dc.DrawImage(ZoomHandleImage, new Rect(zoomHandlePoint.X, zoomHandlePoint.Y, ZoomHandleImage.Width, ZoomHandleImage.Height));
					}
					container.Children.Add(zoomHandleVisual);
				}
			}
		}
		
		/// <summary>
		/// Rebuilds the whole layout from scratch by the same splitting as AddItems and then sorts
		/// it. Crops are lost because every tile is a new Node, and an empty editor returns early
		/// and is not rebuilt.
		/// </summary>
		public override void Reset()
		{
			BeforeStructureChange();
			if(Items.Count <= 0) return;
			
			Items.Clear();
			ArrayList paths = GetImagePathsForRebuild();
			foreach(string path in paths)
			{
				int largest = FindLargestNodeIndex();
				Node tile = null;
				if(largest<0)
				{
					ArrayList corners = new ArrayList();
					corners.Add(new Point(0.0, 0.0));
					corners.Add(new Point(1.0, 0.0));
					corners.Add(new Point(1.0, 1.0));
					corners.Add(new Point(0.0, 1.0));
					tile = new Node(path, corners);
				}
				else
				{
					ArrayList corners = SplitTile(largest);

					tile = new Node(path, corners);
				}
				Items.Add(tile);
			}
			SortNodes();
		}
		
		public override void DeleteSelected()
		{
			if(SelectedImageIndex >= 0)
			{
				// RemoveItems expects indices into ImagePaths, so the selected tile's photo name
				// is mapped back to its position there.
				int pathIndex = ImagePaths.IndexOf(((Node)(Items[SelectedImageIndex])).PhotoPath);
				ArrayList indices = new ArrayList();
				indices.Add(pathIndex);
				RemoveItems(indices);
				ClearSelection();
				// Reset then rebuilds the layout so the number of tiles matches the photos left
				// after RemoveItems reassigned them.
				Reset();
			}
		}
		
		public override void OpenSelected()
		{
			if(SelectedImageIndex >= 0)
			{
				string name = ((Node)(Items[SelectedImageIndex])).PhotoPath;
				SetBackgroundImage(name);
			}
		}
		
		public override void Transpose(int orientation)
		{
			BeforeStructureChange();
			if(orientation==0)
			{
				// Swapping Width and Height turns the page. Option 0 makes Height the smaller one
				// and option 1 the larger, and the rebuild only happens when a swap took place.
				if(Height>Width)
				{
					int oldHeight = Height;
					Height = Width;
					Width = oldHeight;
					Reset();
					return;
				}
			}
			else if(orientation==1)
			{
				if(Height<Width)
				{
					int oldHeight = Height;
					Height = Width;
					Width = oldHeight;
					Reset();
					return;
				}
			}
		}
		
		/// <summary>
		/// The current selection's handles are checked before any new hit test, so a press on a
		/// handle keeps the tile selected. Any other press clears the selection, and a press in the
		/// gap between tiles leaves nothing selected.
		/// </summary>
		public override void OnPointerDown(ImagePreviewHost host, Point point, double width, double height)
		{
			PressPoint = point;
			PreviousPoint = point;
			CurrentPoint = point;
			IsOverPanHandle = false;
			IsOverZoomHandle = false;

			if(SelectedImageIndex >= 0)
			{
				Rect panHandleRect = new Rect(PanHandlePosition.X, PanHandlePosition.Y, PanHandleImage.Width, PanHandleImage.Height);
				Rect zoomHandleRect = new Rect(ZoomHandlePosition.X, ZoomHandlePosition.Y, ZoomHandleImage.Width, ZoomHandleImage.Height);
				if(panHandleRect.Contains(PressPoint))
				{
					IsOverPanHandle = true;
					IsOverZoomHandle = false;
					host.Cursor = Cursors.Hand;
				}
				else if(zoomHandleRect.Contains(PressPoint))
				{
					IsOverPanHandle = false;
					IsOverZoomHandle = true;
					host.Cursor = Cursors.Hand;
				}
			}
			
			if(!IsOverPanHandle && !IsOverZoomHandle)
			{
				ClearSelection();
				int hitIndex = HitTestNode(point, width, height);
				if(hitIndex >= 0)
				{
					OnPictureSelecting();
					SelectedImageIndex = hitIndex;
					UpdateHandlePositions(width, height);
					host.Cursor = Cursors.Hand;
				}
			}
			
			if(SelectedImageIndex >= 0)
			{
				SerializableState selected = (SerializableState)(Items[SelectedImageIndex]);
				if(selected.Crop != null)
				{
					// This value is the baseline the zoom handle scales from for the whole drag.
					ZoomAtPress = selected.Crop.Zoom;
				}
			}
		}
		
		/// <summary>
		/// Every move sets IsDragging. A crop is changed only while a handle is held; a plain tile
		/// drag just updates the points, which RenderItems and OnPointerUp use.
		/// </summary>
		public override void OnPointerMove(ImagePreviewHost host, Point point, double width, double height)
		{
			IsDragging = true;
			// The previous move position becomes the reference, so dx and dy below are per-event
			// deltas. The zoom handle instead measures from PressPoint, the press point.
			PreviousPoint = CurrentPoint;
			CurrentPoint = point;
			if(SelectedImageIndex >= 0)
			{
				double spacing = ComputeSpacing(width, height);
				Node tile = (Node)(Items[SelectedImageIndex]);
				Rect bounds = tile.getTileBoundRect();
				// The cell is the tile's bounding box in pixels with the spacing taken off both
				// sides, the same space the crop is fitted to.
				double cellWidth = bounds.Width*width - 2.0*spacing;
				double cellHeight = tile.getTileBoundRect().Height*height - 2.0*spacing;
				if(IsOverPanHandle || IsOverZoomHandle)
				{
					double dx = CurrentPoint.X-PreviousPoint.X;
					double dy = CurrentPoint.Y-PreviousPoint.Y;
					Highlight crop = tile.Crop;
					BitmapImage image = Images[tile.PhotoPath];
					// The first pan or zoom on a tile creates its crop, and its zoom becomes the
					// baseline.
					if(crop == null)
					{
						crop = Highlight.Create(image, cellWidth, cellHeight);
						ZoomAtPress = crop.Zoom;
					}

					// FitTo runs before and after the change; whenever it reports true, the
					// baseline is reset to the fitted zoom so later moves scale from it.
					if(crop.FitTo(image, cellWidth, cellHeight))
					{
						ZoomAtPress = crop.Zoom;
					}
					if(IsOverPanHandle)
					{
						crop.Pan(image, cellWidth, cellHeight, dx, dy);
					}
					else if(IsOverZoomHandle)
					{
						Rect tileRect = tile.calcTileRect(spacing, width, height);
						Point center = new Point(tileRect.X+tileRect.Width/2.0, tileRect.Y+tileRect.Height/2.0);
						double pressDistance = BusyIndicator.Distance(center, PressPoint);
						double currentDistance = BusyIndicator.Distance(center, CurrentPoint);
						// Zoom scales the baseline by how far the pointer now is from the tile
						// centre compared with the press: a baseline of 0.8 with distances of 100
						// at the press and 200 now gives 0.4, and values above 1.0 are capped.
						double zoom = ZoomAtPress*(pressDistance/currentDistance);
						if(zoom>1.0) zoom = 1.0;
						crop.Zoom = zoom;
					}
					if(crop.FitTo(image, cellWidth, cellHeight))
					{
						ZoomAtPress = crop.Zoom;
					}
					((SerializableState)(Items[SelectedImageIndex])).Crop = crop;
				}
			}
		}
		
		/// <summary>
		/// A release over another tile swaps the photo and crop of the two tiles, which keep their
		/// shapes, and moves the selection with the dragged photo. The handles are then placed
		/// again, and the handle flags are cleared last so that release checks the flags set by the
		/// press.
		/// </summary>
		public override void OnPointerUp(ImagePreviewHost host, Point point, double width, double height)
		{
			IsDragging = false;
			PreviousPoint = CurrentPoint;
			CurrentPoint = point;
			if(SelectedImageIndex >= 0)
			{
				host.Cursor = Cursors.Arrow;
				if(!IsOverPanHandle && !IsOverZoomHandle)
				{
					int dropIndex = HitTestNode(point, width, height);
					if(dropIndex >= 0 && SelectedImageIndex != dropIndex)
					{
						Node dragged = (Node)(Items[SelectedImageIndex]);
						Node target = (Node)(Items[dropIndex]);

						string photoPath = dragged.PhotoPath;
						Highlight crop = dragged.Crop;
						
						dragged.PhotoPath = target.PhotoPath;
						dragged.Crop = target.Crop;
						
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
