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
	internal class DiagramEditor: DrawingView
	{
		public bool IsOverPanHandle;
		public bool IsOverZoomHandle;
		
		public DiagramEditor(): base()
		{
			LayoutType = PackedStrings.ReadPackedString(2169);
			Spacing = 0.06;
			IsOverPanHandle = false;
			IsOverZoomHandle = false;
		}
		
		/// <summary>
		/// Returns -1 for no tiles. On ties the earliest tile wins because the comparison is
		/// strict.
		/// </summary>
		public virtual int FindLargestNodeIndex()
		{
			if(Items.Count <= 0) return -1;
			
			int index = 0;
			Node mT = (Node)(Items[0]);
			double mR = mT.calcSizes(Width, Height)[PackedStrings.ReadPackedString(1240)];
			for(int i=1; i<Items.Count; i++)
			{
				Node T = (Node)(Items[i]);
				double sR = T.calcSizes(Width, Height)[PackedStrings.ReadPackedString(1240)];
				if(sR>mR)
				{
					mR = sR;
					index = i;
				}
			}
			return index;
		}
		
		public System.Collections.ArrayList SplitTile(int whichTile)
		{			
			Node T = (Node)(Items[whichTile]);
			
			// For a non-negative Next(), each ratio falls in 0.42..0.58, so neither half gets
			// thinner than 42% of the tile. A draw of 7 gives 0.49, which puts the cut point 49%
			// of the way from p1 toward p0.
			double ratioW = 0.42 + (BusyIndicator.NextRandom()%17)/100.0;
			double ratioH = 0.42 + (BusyIndicator.NextRandom()%17)/100.0;			

			int vNum = (int)T.calcSizes(Width, Height)[PackedStrings.ReadPackedString(1272)];
			Point p0 = (Point)T.Corners[0];
			Point p1 = (Point)T.Corners[1];
			Point p2 = (Point)T.Corners[2];
			Point p3 = (Point)T.Corners[3];
			
			// The parity of vNum picks which pair of opposite edges is cut. Even cuts p0-p1 and
			// p3-p2; odd cuts p1-p2 and p0-p3.
			if(vNum%2==0)
			{
				Point p12 = new Point(p0.X*ratioW + p1.X*(1-ratioW), p0.Y*ratioW + p1.Y*(1-ratioW));
				Point p32 = new Point(p2.X*ratioH + p3.X*(1-ratioH), p2.Y*ratioH + p3.Y*(1-ratioH));
				
				ArrayList tileLines1 = new ArrayList();
				tileLines1.Add(p0);
				tileLines1.Add(p12);
				tileLines1.Add(p32);
				tileLines1.Add(p3);
				// The existing tile is shrunk in place to one half. Only the other half's corners
				// are returned, listed in the same winding as the original corner list.
				T.Corners = tileLines1;
	
				ArrayList tileLines2 = new ArrayList();
				tileLines2.Add(p12);
				tileLines2.Add(p1);
				tileLines2.Add(p2);
				tileLines2.Add(p32);
				return tileLines2;
			}
			else
			{
				Point p12 = new Point(p1.X*ratioW + p2.X*(1-ratioW), p1.Y*ratioW + p2.Y*(1-ratioW));
				Point p32 = new Point(p3.X*ratioH + p0.X*(1-ratioH), p3.Y*ratioH + p0.Y*(1-ratioH));
				
				ArrayList tileLines1 = new ArrayList();
				tileLines1.Add(p0);
				tileLines1.Add(p1);
				tileLines1.Add(p12);
				tileLines1.Add(p32);
				T.Corners = tileLines1;
				
				ArrayList tileLines2 = new ArrayList();
				tileLines2.Add(p2);
				tileLines2.Add(p3);
				tileLines2.Add(p32);
				tileLines2.Add(p12);
				return tileLines2;
			}
		}
		
		public double MinimumNodeValue(double arbWidth, double arbHeight)
		{
			// With no tiles this gives 0, which makes both spacing and margin 0.
			if(Items.Count <= 0) return 0.0;

			Node first = (Node)(Items[0]);
			double minMaxSideLen = first.calcSizes(arbWidth, arbHeight)[PackedStrings.ReadPackedString(1255)];
			foreach(Node T in Items)
			{
				double maxSideLen = T.calcSizes(arbWidth, arbHeight)[PackedStrings.ReadPackedString(1255)];
				if(maxSideLen<minMaxSideLen)
				{
					minMaxSideLen = maxSideLen;
				}
			}
			return minMaxSideLen;
		}
		
		public double ComputeSpacing(double arbWidth, double arbHeight)
		{
			// With Spacing at 0.06, the spacing is 4.2% of the smallest tile value: 500
			// gives 21.
			return MinimumNodeValue(arbWidth, arbHeight)*0.7*Spacing;
		}
		
		public double ComputeMargin(double arbWidth, double arbHeight)
		{
			return MinimumNodeValue(arbWidth, arbHeight)*CornerRadius;
		}		
		
		public int HitTestNode(Point pt, double arbWidth, double arbHeight)
		{
			double mgn = ComputeSpacing(arbWidth, arbHeight);
			
			for(int i=0; i<Items.Count; i++)
			{
				Node T = (Node)(Items[i]);
				// The tile is inset by the spacing with no outer margin, so a point in the gap
				// between tiles hits nothing and returns -1.
				Geometry tileGeo = T.getPolyTile(arbWidth, arbHeight, mgn, 0);

				if(tileGeo.FillContains(pt))
				{
					return i;
				}
			}
			return -1;
		}
		
		public void UpdateHandlePositions(double arbWidth, double arbHeight)
		{
			if(SelectedImageIndex<0) return;
			
			Node T = (Node)(Items[SelectedImageIndex]);
			Rect retButtonRect = T.getTileBoundRect();

			Point posToUse = new Point((retButtonRect.X+retButtonRect.Width/2.0)*arbWidth, (retButtonRect.Y+retButtonRect.Height/2.0)*arbHeight);
			
			// Handles sit 80 and 120 px right of the tile centre and flip to the left when the
			// centre is within 160 px of the right edge.
			if(posToUse.X<arbWidth-160.0)
			{
				PanHandlePosition = new Point(posToUse.X+80.0, (posToUse.Y - PanHandleImage.Height/2.0));
				ZoomHandlePosition = new Point(posToUse.X+120.0, (posToUse.Y - ZoomHandleImage.Height/2.0));
			}
			else
			{
				PanHandlePosition = new Point(posToUse.X-80.0, (posToUse.Y - PanHandleImage.Height/2.0));
				ZoomHandlePosition = new Point(posToUse.X-120.0, (posToUse.Y - ZoomHandleImage.Height/2.0));
			}
		}
		
		public void SortNodes()
		{
			if(Items.Count <= 0) return;
			
			NodeComparer tileSort = new NodeComparer();
			Items.Sort(tileSort);
			
			ArrayList tileImgNames = new ArrayList();
			foreach(Node T in Items)
			{
				tileImgNames.Add(T.PhotoPath);
			}
			ImageNameComparer tileImgNamesComparer = new ImageNameComparer();
			tileImgNamesComparer.imageCache = Images;
			tileImgNames.Sort(tileImgNamesComparer);
			
			// Tiles and photo paths are sorted independently and the paths are then dealt out in
			// tile order. Crop is cleared because the stored pan and zoom were sized for the
			// photo's previous tile.
			for(int i=0; i<Items.Count; i++)
			{
				Node T = (Node)(Items[i]);
				T.PhotoPath = (string)(tileImgNames[i]);
				T.Crop = null;
			}
		}
		
		public override System.Collections.Generic.Dictionary<object, object> SaveState(System.Collections.Generic.Dictionary<object, object> dict)
		{
			Dictionary<object, object> dict1 = base.SaveState(dict);
			return dict;
		}
		
		public override void LoadState(System.Collections.Generic.Dictionary<object, object> dict)
		{
			base.LoadState(dict);
		}
		
		public override SerializableState CreateItem()
		{
			return new Node();
		}
		
		public override void AddItems(System.Collections.ArrayList imgNames, System.Collections.Generic.Dictionary<string, BitmapImage> imgBmpDict)
		{
			BeforeStructureChange();
			if(imgNames == null || imgNames.Count == 0) return;
			
			bool TA = false;
			if(Items.Count <= 0)
			{
				TA = true;
			}
			
			foreach(string imgN in imgNames)
			{
				int iDtB = FindLargestNodeIndex();
				Node T = null;
				if(iDtB<0)
				{
					ArrayList tileLs = new ArrayList();
					tileLs.Add(new Point(0.0, 0.0));
					tileLs.Add(new Point(1.0, 0.0));
					tileLs.Add(new Point(1.0, 1.0));
					tileLs.Add(new Point(0.0, 1.0));
					T = new Node(imgN, tileLs);
				}
				else
				{
					ArrayList tileLs = SplitTile(iDtB);

					T = new Node(imgN, tileLs);
				}
				Items.Add(T);
			}
		 
			foreach(string imgN in imgNames)
			{
				ImagePaths.Add(imgN);
				// Every added name must have a bitmap in imgBmpDict, otherwise the indexer throws.
				Images[imgN] = imgBmpDict[imgN];
			}
			
			// Sorting only happens when the collage started empty, so adding photos to an existing
			// layout does not reshuffle photos already placed.
			if(TA)
			{
				SortNodes();
			}
		}
		
		public override void RemoveItems(ArrayList idxs)
		{
			BeforeStructureChange();
			if(idxs == null || idxs.Count == 0 || ImagePaths == null || ImagePaths.Count <= 0) return;
			
			// Sorting puts the smallest and largest index at the ends, so the two bounds checks
			// cover every index. The indices refer to positions in ImagePaths.
			idxs.Sort();
			if((int)(idxs[0])>=ImagePaths.Count) return;
			if((int)(idxs[idxs.Count-1])>=ImagePaths.Count) return;
			
			ArrayList tileNmsToDel = new ArrayList();
		 
			foreach(int idx in idxs)
			{
				tileNmsToDel.Add(ImagePaths[idx]);
			}
			
			ArrayList tileNmsRemained = new ArrayList();
			foreach(string tn in ImagePaths)
			{
				if(!(tileNmsToDel.Contains(tn)))
				{
					tileNmsRemained.Add(tn);
				}
			}
			
			if(tileNmsRemained.Count > 0)
			{
				int rndIdx = BusyIndicator.NextRandom()%tileNmsRemained.Count;
				for(int i=0; i<Items.Count; i++)
				{
					Node T = (Node)(Items[i]);
					if(tileNmsToDel.Contains(T.PhotoPath))
					{
						// Tiles that lost their photo take the remaining photos round-robin from a
						// random start, so the tile count is unchanged and one photo may fill
						// several tiles.
						T.PhotoPath = (string)(tileNmsRemained[(rndIdx)%tileNmsRemained.Count]);
						T.Crop = null;
						rndIdx+=1;
					}
				}
			}
			else
			{
				// With no photos left, every tile is dropped.
				Items.Clear();
			}
			foreach(string tn in tileNmsToDel)
			{
				ImagePaths.Remove(tn);
				Images.Remove(tn);
			}
		}
		
		public override void RenderItems(ContainerVisual canvas, double arbWidth, double arbHeight, bool isSnapShot)
		{
			if(Items.Count <= 0) return;
			
			ContainerVisual tilesVisual = new ContainerVisual();
			if(DrawShadow)
			{
				DropShadowEffect shadow = new DropShadowEffect();
				// Shadow sizes are tuned for a 2400-pixel-wide canvas and scale with width. An
				// offset of 1 gives 30 px at 2400 wide and 15 px at 1200.
				shadow.BlurRadius = ShadowBlur*30.0*(arbWidth/2400.0);
				shadow.Opacity = 0.7;
				double shadowX = ShadowXOffset*(arbWidth/2400.0)*30.0;
				double shadowY = ShadowYOffset*(arbWidth/2400.0)*30.0;
				shadow.Direction = Math.Atan2(-shadowY, shadowX)*(180.0/Math.PI);
				shadow.ShadowDepth = Math.Sqrt(shadowX*shadowX + shadowY*shadowY);
				// Snapshots use the slower, higher-quality shadow and carry no outline or handles.
				if(isSnapShot)
				{
					shadow.RenderingBias = RenderingBias.Quality;
				}
				else
				{
					shadow.RenderingBias = RenderingBias.Performance;
				}
				tilesVisual.Effect = shadow;
			}
			
			double outerMgn = ComputeMargin(arbWidth, arbHeight);
			double innerMgn = ComputeSpacing(arbWidth, arbHeight);
			double tileOpacity = 1.0;
			// While a handle is being dragged, the focused photo is drawn whole behind the tiles
			// and every other tile fades to 0.2. The loop below skips the focused tile's clipped
			// draw.
			if(SelectedImageIndex >= 0 && (IsOverPanHandle || IsOverZoomHandle) && !isSnapShot)
			{
				Node focused = (Node)(Items[SelectedImageIndex]);
				Rect focusedRect = focused.calcTileRect(innerMgn, arbWidth, arbHeight);
				DrawFullImage(tilesVisual, GetImage(focused.PhotoPath, isSnapShot, -1), focusedRect, focused.Crop, 1.0);
				tileOpacity = 0.2;
			}
			
			Rect focusedTileRect = new Rect();
			for(int i=0; i<Items.Count; i++)
			{
				Node T = (Node)(Items[i]);
				Geometry tileGeo = T.getPolyTile(arbWidth, arbHeight, innerMgn, outerMgn);
				DrawingVisual tileVisual = new DrawingVisual();
				tileVisual.Clip = tileGeo;
				Rect tileRect = T.calcTileRect(innerMgn, arbWidth, arbHeight);
				if(SelectedImageIndex != i || (!IsOverPanHandle && !IsOverZoomHandle) || isSnapShot)
				{
					DrawImageItem(tileVisual, T.PhotoPath, isSnapShot, false, tileRect, T.Crop, tileOpacity);
				}
				tilesVisual.Children.Add(tileVisual);
				
				if(!isSnapShot && SelectedImageIndex == i)
				{
					focusedTileRect = tileRect;
					DrawingVisual borderVisual = new DrawingVisual();
					using(DrawingContext dc = borderVisual.RenderOpen())
					{
						// The wide white stroke under the narrow blue one keeps the outline
						// visible on both dark and light photos.
						dc.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5), tileGeo);
						dc.DrawGeometry(null, new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5), tileGeo);
					}
					tilesVisual.Children.Add(borderVisual);
				}
			}
			canvas.Children.Add(tilesVisual);
			
			if(SelectedImageIndex >= 0 && !isSnapShot)
			{
				Node F = (Node)(Items[SelectedImageIndex]);
				double dragX = CurrentPoint.X - PressPoint.X;
				double dragY = CurrentPoint.Y - PressPoint.Y;
				if(IsDragging && !IsOverPanHandle && !IsOverZoomHandle)
				{
					Rect dragRect = new Rect(focusedTileRect.X + dragX, focusedTileRect.Y + dragY, focusedTileRect.Width, focusedTileRect.Height);
					DrawImageItem(canvas, F.PhotoPath, isSnapShot, false, dragRect, F.Crop, 0.7);
					// During a tile drag only the photo preview is drawn, at 0.7 opacity, and the
					// handles are left out.
					return;
				}
				if(!IsDragging || IsOverPanHandle)
				{
					Point deletePos = PanHandlePosition;
					if(IsDragging && IsOverPanHandle)
					{
						deletePos.X = deletePos.X + dragX;
						deletePos.Y = deletePos.Y + dragY;
					}
					DrawingVisual deleteVisual = new DrawingVisual();
					using(DrawingContext dc = deleteVisual.RenderOpen())
					{
						dc.DrawImage(PanHandleImage, new Rect(deletePos.X, deletePos.Y, PanHandleImage.Width, PanHandleImage.Height));
					}
					canvas.Children.Add(deleteVisual);
				}
				if(!IsDragging || IsOverZoomHandle)
				{
					Point twistPos = ZoomHandlePosition;
					if(IsDragging && IsOverZoomHandle)
					{
						twistPos.X = twistPos.X + dragX;
						twistPos.Y = twistPos.Y + dragY;
					}
					DrawingVisual twistVisual = new DrawingVisual();
					using(DrawingContext dc = twistVisual.RenderOpen())
					{
						dc.DrawImage(ZoomHandleImage, new Rect(twistPos.X, twistPos.Y, ZoomHandleImage.Width, ZoomHandleImage.Height));
					}
					canvas.Children.Add(twistVisual);
				}
			}
		}
		
		public override void Reset()
		{
			BeforeStructureChange();
			if(Items.Count <= 0) return;
			
			// Every tile is re-split from scratch with fresh random ratios, so each rebuild gives
			// a new layout. The early return keeps an empty collage empty.
			Items.Clear();
			ArrayList imgNames = GetImagePathsForRebuild();
			foreach(string imgN in imgNames)
			{
				int iDtB = FindLargestNodeIndex();
				Node T = null;
				if(iDtB<0)
				{
					ArrayList tileLs = new ArrayList();
					tileLs.Add(new Point(0.0, 0.0));
					tileLs.Add(new Point(1.0, 0.0));
					tileLs.Add(new Point(1.0, 1.0));
					tileLs.Add(new Point(0.0, 1.0));
					T = new Node(imgN, tileLs);
				}
				else
				{
					ArrayList tileLs = SplitTile(iDtB);

					T = new Node(imgN, tileLs);
				}
				Items.Add(T);
			}
			SortNodes();
		}
		
		public override void DeleteSelected()
		{
			if(SelectedImageIndex >= 0)
			{
				int innerIndex = ImagePaths.IndexOf(((Node)(Items[SelectedImageIndex])).PhotoPath);
				ArrayList idxs = new ArrayList();
				idxs.Add(innerIndex);
				RemoveItems(idxs);
				ClearSelection();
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
		
		public override void Transpose(int margOption)
		{
			BeforeStructureChange();
			if(margOption==0)
			{
				// Swapping Width and Height turns the page. Option 0 makes Height the smaller one
				// and option 1 the larger, and the rebuild only happens when a swap took place.
				if(Height>Width)
				{
					int tmpSwp = Height;
					Height = Width;
					Width = tmpSwp;
					Reset();
					return;
				}
			}
			else if(margOption==1)
			{
				if(Height<Width)
				{
					int tmpSwp = Height;
					Height = Width;
					Width = tmpSwp;
					Reset();
					return;
				}
			}
		}
		
		public override void OnPointerDown(ImagePreviewHost opt, Point mousePosWithinLine, double arbWidth, double arbHeight)
		{
			PressPoint = mousePosWithinLine;
			PreviousPoint = mousePosWithinLine;
			CurrentPoint = mousePosWithinLine;
			IsOverPanHandle = false;
			IsOverZoomHandle = false;

			if(SelectedImageIndex >= 0)
			{
				Rect deleteButtonRect = new Rect(PanHandlePosition.X, PanHandlePosition.Y, PanHandleImage.Width, PanHandleImage.Height);
				Rect twistButtonRect = new Rect(ZoomHandlePosition.X, ZoomHandlePosition.Y, ZoomHandleImage.Width, ZoomHandleImage.Height);
				// Handles are tested before tiles, so a handle lying over a tile takes the press.
				if(deleteButtonRect.Contains(PressPoint))
				{
					IsOverPanHandle = true;
					IsOverZoomHandle = false;
					opt.Cursor = Cursors.Hand;
				}
				else if(twistButtonRect.Contains(PressPoint))
				{
					IsOverPanHandle = false;
					IsOverZoomHandle = true;
					opt.Cursor = Cursors.Hand;
				}
			}
			
			if(!IsOverPanHandle && !IsOverZoomHandle)
			{
				ClearSelection();
				int pt = HitTestNode(mousePosWithinLine, arbWidth, arbHeight);
				if(pt >= 0)
				{
					OnPictureSelecting();
					SelectedImageIndex = pt;
					UpdateHandlePositions(arbWidth, arbHeight);
					opt.Cursor = Cursors.Hand;
				}
			}
			
			if(SelectedImageIndex >= 0)
			{
				SerializableState T = (SerializableState)(Items[SelectedImageIndex]);
				if(T.Crop != null)
				{
					// This value is the baseline the zoom handle scales from for the whole drag.
					ZoomAtPress = T.Crop.Zoom;
				}
			}
		}
		
		public override void OnPointerMove(ImagePreviewHost opt, Point mousePosWithinLine, double arbWidth, double arbHeight)
		{
			IsDragging = true;
			// The previous move position becomes the reference, so tdiffX and tdiffY below are
			// per-event deltas. The zoom handle instead measures from PressPoint, the
			// press point.
			PreviousPoint = CurrentPoint;
			CurrentPoint = mousePosWithinLine;
			if(SelectedImageIndex >= 0)
			{
				double old_tMgn = ComputeSpacing(arbWidth, arbHeight);
				Node T = (Node)(Items[SelectedImageIndex]);
				Rect oriTileBndRect = T.getTileBoundRect();
				// This is the tile size in pixels less the spacing on both sides, the area the
				// photo has to fill.
				double profileWidth = oriTileBndRect.Width*arbWidth - 2.0*old_tMgn;
				double profileHeight = T.getTileBoundRect().Height*arbHeight - 2.0*old_tMgn;
				if(IsOverPanHandle || IsOverZoomHandle)
				{
					double tdiffX = CurrentPoint.X-PreviousPoint.X;
					double tdiffY = CurrentPoint.Y-PreviousPoint.Y;
					Highlight T_tileImageData = T.Crop;
					BitmapImage tileBmp = Images[T.PhotoPath];
					if(T_tileImageData == null)
					{
						T_tileImageData = Highlight.Create(tileBmp, profileWidth, profileHeight);
						ZoomAtPress = T_tileImageData.Zoom;
					}

					if(T_tileImageData.FitTo(tileBmp, profileWidth, profileHeight))
					{
						ZoomAtPress = T_tileImageData.Zoom;
					}
					if(IsOverPanHandle)
					{
						T_tileImageData.Pan(tileBmp, profileWidth, profileHeight, tdiffX, tdiffY);
					}
					else if(IsOverZoomHandle)
					{
						Rect oriTileRect = T.calcTileRect(old_tMgn, arbWidth, arbHeight);
						Point tileCntr = new Point(oriTileRect.X+oriTileRect.Width/2.0, oriTileRect.Y+oriTileRect.Height/2.0);
						double oriDis = BusyIndicator.Distance(tileCntr, PressPoint);
						double newDis = BusyIndicator.Distance(tileCntr, CurrentPoint);
						// Scales the value captured at press by how far the pointer now is from
						// the tile centre compared with the press point, capped at 1.0. Dragging
						// outward lowers it: a baseline of 0.8 with the distance going from 100 to
						// 200 gives 0.4.
						double tmpRotDeg = ZoomAtPress*(oriDis/newDis);
						if(tmpRotDeg>1.0) tmpRotDeg = 1.0;
						T_tileImageData.Zoom = tmpRotDeg;
					}
					if(T_tileImageData.FitTo(tileBmp, profileWidth, profileHeight))
					{
						ZoomAtPress = T_tileImageData.Zoom;
					}
					((SerializableState)(Items[SelectedImageIndex])).Crop = T_tileImageData;
				}
			}
		}
		
		public override void OnPointerUp(ImagePreviewHost opt, Point mousePosWithinLine, double arbWidth, double arbHeight)
		{
			IsDragging = false;
			PreviousPoint = CurrentPoint;
			CurrentPoint = mousePosWithinLine;
			if(SelectedImageIndex >= 0)
			{
				opt.Cursor = Cursors.Arrow;
				if(!IsOverPanHandle && !IsOverZoomHandle)
				{
					int pt = HitTestNode(mousePosWithinLine, arbWidth, arbHeight);
					// Dropping on another tile swaps photo and pan/zoom data between the two
					// tiles. Focus then moves to the drop target, so the selection follows the
					// dragged photo.
					if(pt >= 0 && SelectedImageIndex != pt)
					{
						Node End = (Node)(Items[SelectedImageIndex]);
						Node Start = (Node)(Items[pt]);

						string endTileImageFileName = End.PhotoPath;
						Highlight endTileImageData = End.Crop;
						
						End.PhotoPath = Start.PhotoPath;
						End.Crop = Start.Crop;
						
						Start.PhotoPath = endTileImageFileName;
						Start.Crop = endTileImageData;
						
						SelectedImageIndex = pt;
					}
				}
				UpdateHandlePositions(arbWidth, arbHeight);
			}
			// The handle flags are cleared on release, so the next render shows both handles
			// again.
			IsOverPanHandle = false;
			IsOverZoomHandle = false;
		}
	}
}
