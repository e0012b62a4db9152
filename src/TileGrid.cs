/*
 * Lays photos out in a Rows x Columns grid of equal cells, separated by a margin that scales with
 * the smaller raw cell side. Items holds one StringState per cell in row-major order, and
 * ImagePaths holds the distinct pictures, so a picture repeats when there are more cells than
 * pictures. AddItems, RemoveItems, Transpose and SetRows/SetColumns reshape the grid and refill
 * Items, and Reset shuffles it; all six call BeforeStructureChange. A press selects a cell through
 * GetCellIndexAt, and PositionHandles then places pan and zoom handles beside it. Dragging a
 * handle edits that cell's Crop in OnPointerMove, and dropping a dragged cell on another swaps the
 * two in OnPointerUp. The same margin and cell-size formula is repeated in GetCellIndexAt,
 * PositionHandles, RenderItems and OnPointerMove, so hit-testing, handles and drawing agree only
 * while all four stay identical.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace App.Printing {
    /// <summary>
    /// Every access to Items casts the entry to StringState or SerializableState, so each cell must
    /// hold a StringState, which CreateItem also supplies. Selection, pointer points, handle images
    /// and positions come from DrawingView.
    /// </summary>
    internal class TileGrid : DrawingView {
        /// <summary>
        /// Rows * Columns is the cell count and matches Items.Count after any rebuild. Both are 0
        /// when the collage has no pictures, and RenderItems then returns without drawing.
        /// </summary>
        public int Rows;
        public int Columns;

        /// <summary>
        /// OnPointerDown sets these when a press lands on a handle, and OnPointerUp clears them.
        /// While either is set, pointer moves change the selected cell's crop instead of dragging
        /// the cell.
        /// </summary>
        public bool IsOverPanHandle = false;
        public bool IsOverZoomHandle = false;

        /// <summary>
        /// Starts as an empty 0x0 grid. Spacing 0.06 makes each margin 6% of the smaller raw cell
        /// side.
        /// </summary>
        public TileGrid() {
            LayoutType = PackedStrings.ReadPackedString(2151);
            Spacing = 0.06;

            Rows = 0;
            Columns = 0;
        }

        /// <summary>
        /// Discards every cell and refills Rows * Columns cells from ImagePaths in list order. Any
        /// Crop or custom order the old cells held is lost.
        /// </summary>
        public void RebuildTiles() {
            Items.Clear();
            if (ImagePaths.Count <= 0) { Rows = 0; Columns = 0; return; }

            for (int i = 0; i < Rows * Columns; i++) {
                // New StringState objects are built from photo paths only, and cell i gets
                // picture i mod count. For example, 3 pictures in 2x3 give 0,1,2,0,1,2.
                StringState imageSource = new StringState((string)ImagePaths[i % ImagePaths.Count]);
                Items.Add(imageSource);
            }
        }

        /// <summary>
        /// Maps a canvas point to a row-major cell index, or returns -1 when it lies in a margin or
        /// outside the grid. The bounds are strict, so a point exactly on a cell edge also misses.
        /// For example, in the 4x2 layout of 1000x600 the point (20, 20) has 15 &lt; 20 &lt; 292.5
        /// for row 0 and 15 &lt; 20 &lt; 246.25 for column 0, giving index 0.
        /// </summary>
        public int GetCellIndexAt(Point point, double width, double height) {
            double sizeOfBlockW = width / Columns;
            double sizeOfBlockH = height / Rows;

            // The margin is Spacing of the smaller raw cell side, and there are Columns +
            // 1 and Rows + 1 gaps. For example, width=1000, height=600 in 4x2 gives a margin of
            // 0.06*250=15, cells of (1000-5*15)/4=231.25 by (600-3*15)/2=277.5.
            double margin = sizeOfBlockW < sizeOfBlockH ? sizeOfBlockW * Spacing : sizeOfBlockH * Spacing;

            sizeOfBlockW = (width - (Columns + 1) * margin) / Columns;
            sizeOfBlockH = (height - (Rows + 1) * margin) / Rows;

            // Cell i spans from i * size + (i + 1) * margin to that plus size, and the first span
            // containing the coordinate is taken.
            int row = -1;
            for (int i = 0; i < Rows; i++) {
                if (point.Y > (i * sizeOfBlockH + (i + 1) * margin) && point.Y < ((i + 1) * sizeOfBlockH + (i + 1) * margin)) {
                    row = i;
                    break;
                }
            }

            int col = -1;
            for (int i = 0; i < Columns; i++) {
                if (point.X > (i * sizeOfBlockW + (i + 1) * margin) && point.X < ((i + 1) * sizeOfBlockW + (i + 1) * margin)) {
                    col = i;
                    break;
                }
            }

            // Row-major index: in 4 columns, row 1 column 2 gives 1 * 4 + 2 = 6.
            if (row != -1 && col != -1)
                return row * Columns + col;
            else
                return -1;
        }
        
        /// <summary>
        /// Stores the top-left corners of both handle images for the selected cell, which
        /// OnPointerDown hit-tests and RenderItems draws. It does nothing without a selection, so
        /// callers set SelectedImageIndex before calling it.
        /// </summary>
        public void PositionHandles(double width, double height) {
            if (SelectedImageIndex < 0)
                return;

            double sizeOfBlockW = width / Columns;
            double sizeOfBlockH = height / Rows;

            double margin = sizeOfBlockW < sizeOfBlockH ? sizeOfBlockW * Spacing : sizeOfBlockH * Spacing;

            sizeOfBlockW = (width - (Columns + 1) * margin) / Columns;
            sizeOfBlockH = (height - (Rows + 1) * margin) / Rows;
            
            // Index back to row and column: index 6 in 4 columns gives row 1, column 2.
            int row = SelectedImageIndex / Columns;
            int col = SelectedImageIndex % Columns;

            Rect r = new Rect((col * sizeOfBlockW + (col + 1) * margin), (row * sizeOfBlockH + (row + 1) * margin), sizeOfBlockW, sizeOfBlockH);

            Point buttonPosition = new Point((r.X + r.Width / 2), (r.Y + r.Height / 2));
            // The handles go on the side of the cell facing the canvas centre, 40 and 80 px beyond
            // its edge, and are centred vertically on the cell. For example, a cell centred at
            // x=125 and 231.25 wide puts the pan handle at 125+115.6+40=280.6.
            if (buttonPosition.X < width / 2) {
                PanHandlePosition = new Point(buttonPosition.X + sizeOfBlockW / 2 + 40, buttonPosition.Y - PanHandleImage.Height / 2);
                ZoomHandlePosition = new Point(buttonPosition.X + sizeOfBlockW / 2 + 80, buttonPosition.Y - ZoomHandleImage.Height / 2);
            }
            else {
                PanHandlePosition = new Point(buttonPosition.X - sizeOfBlockW / 2 - 40, buttonPosition.Y - PanHandleImage.Height / 2);
                ZoomHandlePosition = new Point(buttonPosition.X - sizeOfBlockW / 2 - 80, buttonPosition.Y - ZoomHandleImage.Height / 2);
            }
        }
        
        /// <summary>
        /// Adds the grid shape to the base state under two packed keys that LoadState reads back.
        /// Dictionary.Add throws if dict already holds either key.
        /// </summary>
        public override Dictionary<object, object> SaveState(Dictionary<object, object> dict) {
            base.SaveState(dict);
            dict.Add(PackedStrings.ReadPackedString(5515), Rows);
            dict.Add(PackedStrings.ReadPackedString(5522), Columns);
            return dict;
        }
        /// <summary>
        /// A missing key leaves the current Rows or Columns in place. Each value is unboxed as
        /// Int64 and then narrowed, so the stored object must be a boxed long for the cast to
        /// succeed.
        /// </summary>
        public override void LoadState(Dictionary<object, object> dict) {
            base.LoadState(dict);
            if (dict.ContainsKey(PackedStrings.ReadPackedString(5515))) {
                Rows = (int)(Int64)dict[PackedStrings.ReadPackedString(5515)];
            }
            if (dict.ContainsKey(PackedStrings.ReadPackedString(5522))) {
                Columns = (int)(Int64)dict[PackedStrings.ReadPackedString(5522)];
            }
        }

        public override SerializableState CreateItem() {
            return new StringState();
        }

        /// <summary>
        /// Appends the new paths, grows the grid until each distinct picture has a cell, and makes
        /// each new picture appear. On an empty collage the cells simply cycle the new paths.
        /// Otherwise each new picture takes over copiesPerPicture cells that currently hold
        /// repeats.
        /// </summary>
        public override void AddItems(ArrayList paths, Dictionary<string, BitmapImage> images) {
            // BeforeStructureChange runs before the null check, so it also runs when nothing is
            // added.
            BeforeStructureChange();
            if (paths == null || paths.Count <= 0)
                return;

            // Old and new pictures together; both the growth loop and copiesPerPicture use this
            // total.
            int totalNumberOfPictures = ImagePaths.Count + paths.Count;

            if (Rows * Columns < totalNumberOfPictures) {
                // Alternates between adding a row and adding a column until every picture has a
                // cell. For example, from 0x0 with 5 pictures and Height <= Width,
                // the columns grow first: 0x1, 1x1, 1x2, 2x2, 2x3, which ends at 2 rows and 3
                // columns.
                bool addRow = (Columns > Rows || (Columns == Rows && Height > Width));

                while (Rows * Columns < totalNumberOfPictures) {
                    if (addRow) {
                        Rows++;
                        addRow = false;
                    }
                    else {
                        Columns++;
                        addRow = true;
                    }
                }
            }

            ArrayList urlList = new ArrayList();
            foreach (string s in paths)
                urlList.Add(s);

            // On a collage with no pictures yet, cells cycle the new paths: 5 paths in 2x3 give
            // paths 0, 1, 2, 3, 4, 0.
            if (Rows * Columns > Items.Count && ImagePaths.Count == 0) {
                for (int i = 0; i < Rows * Columns; i++) {
                    StringState imageSource = new StringState((string)urlList[i % urlList.Count]);
                    Items.Add(imageSource);
                }
            }
            else {
                // Grid growth leaves cells without entries. They are filled by cycling the old
                // pictures, so the duplicate scan below sees them as repeats that can be replaced.
                if (Rows * Columns > Items.Count && ImagePaths.Count > 0) {
                    int existingCount = Items.Count;
                    for (int i = 0; i < Rows * Columns - existingCount; i++) {
                        StringState imageSource = new StringState((string)ImagePaths[i % ImagePaths.Count]);
                        Items.Add(imageSource);
                    }
                }

                // Integer division, so it rounds down: 4 cells and 4 pictures give 1, and 9 cells
                // and 4 pictures give 2.
                int copiesPerPicture = Rows * Columns / totalNumberOfPictures;

                // The first cell holding each path is kept, and every later cell with an already
                // seen path becomes a replacement candidate.
                ArrayList duplicatePositions = new ArrayList();
                ArrayList seenUrls = new ArrayList();
                for (int i = 0; i < Items.Count; i++) {
                    string url = ((StringState)Items[i]).PhotoPath;
                    if (seenUrls.Contains(url))
                        duplicatePositions.Add(i);
                    else
                        seenUrls.Add(url);
                }

                // Replacements go to every step-th candidate, cycling the new paths. For example,
                // 3 old pictures shown as 0, 1, 2, 0 in 2x2 plus 1 new one give a total of 4,
                // copiesPerPicture 1, a duplicate at position 3, 1 replacement and step 1, so cell
                // 3 gets the new picture.
                int numberOfReplacements = paths.Count * copiesPerPicture;
                int step = duplicatePositions.Count / numberOfReplacements;
                for (int i = 0; i < numberOfReplacements; i++) {
                    StringState imageSource = new StringState((string)urlList[i % urlList.Count]);
                    Items[(int)duplicatePositions[i * step]] = imageSource;
                }
            }

            // Runs last because the grid growth and the branch above depend on the old
            // ImagePaths count. Every new URL must be a key in images, because the Dictionary
            // indexer throws for a missing key.
            foreach (string s in paths) {
                ImagePaths.Add(s);
                // Images.Add also throws when a path already has an entry, so a new path must not
                // repeat one already in the collage.
                Images.Add(s, images[s]);
            }
        }

        /// <summary>
        /// Takes indices into ImagePaths, not cell indices, and sorts the caller's list in place.
        /// Cells showing a removed picture are refilled from the remaining ones, and the grid shape
        /// stays the same unless nothing remains.
        /// </summary>
        public override void RemoveItems(ArrayList pictureNumbersToRemove) {
            BeforeStructureChange();
            if (pictureNumbersToRemove == null || pictureNumbersToRemove.Count == 0 || ImagePaths == null || ImagePaths.Count <= 0)
                return;

            // After sorting, only the smallest and largest index need a range check. If either is
            // out of range, nothing is removed.
            pictureNumbersToRemove.Sort();

            if ((int)pictureNumbersToRemove[0] >= ImagePaths.Count)
                return;

            if ((int)pictureNumbersToRemove[pictureNumbersToRemove.Count - 1] >= ImagePaths.Count)
                return;

            ArrayList pictureUrlsToRemove = new ArrayList();
            foreach (int i in pictureNumbersToRemove)
                pictureUrlsToRemove.Add(ImagePaths[(int)i]);

            ArrayList elemsNotInCollage = new ArrayList();
            foreach (string s in ImagePaths) {
                if (!pictureUrlsToRemove.Contains(s))
                    elemsNotInCollage.Add(s);
            }

            // Removing every picture resets the grid to 0x0, which RenderItems draws as nothing.
            if (elemsNotInCollage.Count <= 0) {
                Rows = 0;
                Columns = 0;
                Items.Clear();
            }
            else {
                // The refill starts at a random remaining picture and advances by one per replaced
                // cell. For example, 3 remaining pictures and NextRandom returning 7 give start 1,
                // so replaced cells get pictures 1, 2, 0, 1 and so on.
                int newPos = BusyIndicator.NextRandom() % elemsNotInCollage.Count;
                for (int i = 0; i < Items.Count; i++) {
                    if (pictureUrlsToRemove.Contains((Items[i] as StringState).PhotoPath)) {
                        StringState imageSource = new StringState((string)elemsNotInCollage[newPos % elemsNotInCollage.Count]);
                        Items[i] = imageSource;
                        newPos++;
                    }
                }
            }

            // ImagePaths is changed last because the URLs were looked up by the old indices.
            foreach (string s in pictureUrlsToRemove) {
                ImagePaths.Remove(s);
                Images.Remove(s);
            }
        }

        /// <summary>
        /// Builds a new ContainerVisual of cells and appends it to container. The interactive pass
        /// (highQuality false) also draws the selection outline, the dragged copy and the handles.
        /// The highQuality pass draws only the cells, at full opacity, so its output has no editing
        /// marks.
        /// </summary>
        public override void RenderItems(ContainerVisual container, double width, double height, bool highQuality) {
            if (Rows == 0 || Columns == 0)
                return;

            ContainerVisual containerVisual = new ContainerVisual();
            if (DrawShadow) {
                DropShadowEffect dropShadowEffect = new DropShadowEffect();
                // The shadow is scaled to a 2400-wide canvas, with both offsets scaled by width.
                // For example, width=1200 and offsets 1,1 give shadowX=shadowY=15, Direction -45
                // and ShadowDepth about 21.2.
                dropShadowEffect.BlurRadius = ShadowBlur * 30 * (width / 2400);
                dropShadowEffect.Opacity = 0.7;
                double shadowX = ShadowXOffset * (width / 2400) * 30;
                double shadowY = ShadowYOffset * (width / 2400) * 30;
                dropShadowEffect.Direction = Math.Atan2(-shadowY, shadowX) * 180 / Math.PI;
                dropShadowEffect.ShadowDepth = Math.Sqrt((shadowX * shadowX) + (shadowY * shadowY));

                if (highQuality)
                    dropShadowEffect.RenderingBias = RenderingBias.Quality;
                else
                    dropShadowEffect.RenderingBias = RenderingBias.Performance;

                // The effect sits on the cell container only. The handles and the dragged copy are
                // added to container directly and get no shadow.
                containerVisual.Effect = dropShadowEffect;
            }

            double sizeOfBlockW = width / Columns;
            double sizeOfBlockH = height / Rows;

            // Corner radius and margin both scale with the smaller raw cell side, so they keep
            // their proportion when the grid shape or the canvas size changes.
            double cornerRadius = sizeOfBlockW < sizeOfBlockH ? sizeOfBlockW * CornerRadius : sizeOfBlockH * CornerRadius;
            double margin = sizeOfBlockW < sizeOfBlockH ? sizeOfBlockW * Spacing : sizeOfBlockH * Spacing;

            sizeOfBlockW = (width - (Columns + 1) * margin) / Columns;
            sizeOfBlockH = (height - (Rows + 1) * margin) / Rows;
            
            double opacity = 1;

            // While a handle is held on screen, the selected photo is drawn first through
            // DrawFullImage. The loop below skips its cell, and every other cell gets
            // opacity 0.2 instead of 1.
            if (SelectedImageIndex >= 0) {
                if (IsOverPanHandle || IsOverZoomHandle) {
                    if (!highQuality) {
                        int row = SelectedImageIndex / Columns;
                        int col = SelectedImageIndex % Columns;
                        Rect r = new Rect((col * sizeOfBlockW + (col + 1) * margin), (row * sizeOfBlockH + (row + 1) * margin), sizeOfBlockW, sizeOfBlockH);

                        DrawFullImage(containerVisual, GetImage(((StringState)Items[SelectedImageIndex]).PhotoPath, highQuality, -1), r, ((StringState)Items[SelectedImageIndex]).Crop, 1);
                        opacity = 0.2;
                    }
                }
            }
            
            // Holds the selected cell's rectangle from the loop for the drag preview below. It
            // stays empty if no cell was selected.
            Rect groupRectangle = new Rect();
            
            for (int j = 0; j < Rows; j++) {
                for (int i = 0; i < Columns; i++) {
                    Rect r = new Rect((i * sizeOfBlockW + (i + 1) * margin), (j * sizeOfBlockH + (j + 1) * margin), sizeOfBlockW, sizeOfBlockH);
                    // A cell is skipped only when it is selected, a handle is held and the pass is
                    // interactive, because DrawFullImage has already drawn it.
                    if (SelectedImageIndex != (j * Columns + i) || !(IsOverPanHandle || IsOverZoomHandle) || highQuality) {
                        DrawImageItem(containerVisual, ((StringState)Items[j * Columns + i]).PhotoPath, highQuality, false, r, ((StringState)Items[j * Columns + i]).Crop, opacity, cornerRadius);
                    }
                    if (!highQuality && SelectedImageIndex == (j * Columns + i)) {
                        groupRectangle = r;
                        DrawingVisual dv = new DrawingVisual();
                        using (DrawingContext dc = dv.RenderOpen()) {
                            // Both strokes are centred on r, so the 1.5 px blue line leaves 0.5 px
                            // of the 2.5 px white line showing on each side.
                            dc.DrawRoundedRectangle(null,
                                    new Pen(new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)), 2.5),
                                    r,
                                    cornerRadius,
                                    cornerRadius);

                            dc.DrawRoundedRectangle(null,
                                    new Pen(new SolidColorBrush(Color.FromArgb(255, 0, 0, 255)), 1.5),
                                    r,
                                    cornerRadius,
                                    cornerRadius);
                        }

                        containerVisual.Children.Add(dv);
                    }
                }
            }

            // The cells are added before the drag copy and the handles, so those draw on top,
            // outside the shadow effect.
            container.Children.Add(containerVisual);

            if (SelectedImageIndex >= 0 && !highQuality) {
                // During a cell drag, a 0.7-opacity copy follows the offset since the press and no
                // handles are drawn. For example, a press at (100,100) and the pointer at (130,90)
                // move the copy 30 right and 10 up.
                if (IsDragging && !IsOverPanHandle && !IsOverZoomHandle) {
                    Rect r = new Rect(groupRectangle.X + (CurrentPoint - PressPoint).X,
                                        groupRectangle.Y + (CurrentPoint - PressPoint).Y,
                                        groupRectangle.Width,
                                        groupRectangle.Height);

                    DrawImageItem(container, ((StringState)Items[SelectedImageIndex]).PhotoPath, highQuality, false, r, ((StringState)Items[SelectedImageIndex]).Crop, 0.7);

                    return;
                }

                // When idle, both handles are drawn. While a handle is dragged, only that handle
                // is drawn, shifted by the offset since the press.
                if (!IsDragging || IsOverPanHandle) {
                    Point handlePoint = PanHandlePosition;
                    if (IsDragging && IsOverPanHandle) {
                        handlePoint.X += (CurrentPoint - PressPoint).X;
                        handlePoint.Y += (CurrentPoint - PressPoint).Y;
                    }
                    DrawingVisual panHandleVisual = new DrawingVisual();
                    using (DrawingContext dc = panHandleVisual.RenderOpen()) {
                        dc.DrawImage(PanHandleImage,
                            new Rect(handlePoint.X,
                                     handlePoint.Y,
                                     PanHandleImage.Width,
                                     PanHandleImage.Height));
                    }
                    container.Children.Add(panHandleVisual);
                }

                if (!IsDragging || IsOverZoomHandle) {
                    Point handlePoint = ZoomHandlePosition;
                    if (IsDragging && IsOverZoomHandle) {
                        handlePoint.X += (CurrentPoint - PressPoint).X;
                        handlePoint.Y += (CurrentPoint - PressPoint).Y;
                    }
                    DrawingVisual zoomHandleVisual = new DrawingVisual();
                    using (DrawingContext dc = zoomHandleVisual.RenderOpen()) {
                        dc.DrawImage(ZoomHandleImage,
                            new Rect(handlePoint.X,
                                     handlePoint.Y,
                                     ZoomHandleImage.Width,
                                     ZoomHandleImage.Height));
                    }
                    container.Children.Add(zoomHandleVisual);
                }
            }
        }
        
        /// <summary>
        /// Swapping Height with Width and Rows with Columns together gives each cell the old cell's
        /// height as its width, and the old width as its height.
        /// </summary>
        public override void Transpose(int orientation) {
            BeforeStructureChange();
            if (orientation == 0) {
                // Direction 0 makes it landscape and 1 portrait. Other values, or a collage already
                // in that orientation, change nothing. Items keeps its order, so cells refill row
                // by row in the new shape.
                if (Height > Width) {
                    int temp = Height;
                    Height = Width;
                    Width = temp;

                    temp = Rows;
                    Rows = Columns;
                    Columns = temp;
                }
            }
            else if (orientation == 1) {
                if (Height < Width) {
                    int temp = Height;
                    Height = Width;
                    Width = temp;

                    temp = Rows;
                    Rows = Columns;
                    Columns = temp;
                }
            }
        }
        
        /// <summary>
        /// Sets the row count and rebuilds every cell from ImagePaths, which drops crops and any
        /// shuffled order. A value equal to Rows changes nothing beyond BeforeStructureChange.
        /// </summary>
        public void SetRows(int rows) {
            BeforeStructureChange();

            if (Rows != rows) {
                // If the new shape cannot show every picture once, columns grow to the smallest
                // count that can. For example, 7 pictures, 3 columns and rows=2 give 4 columns.
                if (rows * Columns < Items.Count) {
                    if (rows * Columns < ImagePaths.Count) {
                        int i = Columns;
                        // The empty body only advances i until rows * i reaches the picture count.
                        for (; rows * i < ImagePaths.Count; i++) {
                        }
                        Columns = i;
                    }
                }

                Rows = rows;
                RebuildTiles();
            }
        }
        public void SetColumns(int columns) {
            BeforeStructureChange();

            if (Columns != columns) {
                // Same rule as SetRows with the roles swapped: rows grow until Rows * columns holds
                // every picture.
                if (Rows * columns < Items.Count) {
                    if (columns * Rows < ImagePaths.Count) {
                        int i = Rows;
                        for (; i * columns < ImagePaths.Count; i++) {
                        }
                        Rows = i;
                    }
                }

                Columns = columns;
                RebuildTiles();
            }
        }

        public void AddRow() {
            SetRows(Rows + 1);
        }
        /// <summary>
        /// Never goes below one row. Removing a row can widen the grid through SetRows: 2x3 with 6
        /// pictures becomes 1x6.
        /// </summary>
        public void RemoveRow() {
            int temp = Rows - 1;
            if (temp > 0) {
                SetRows(temp);
            }
        }
        public void AddColumn() {
            SetColumns(Columns + 1);
        }
        /// <summary>
        /// Never goes below one column. It can add rows through SetColumns, mirroring RemoveRow.
        /// </summary>
        public void RemoveColumn() {
            int temp = Columns - 1;
            if (temp > 0) {
                SetColumns(temp);
            }
        }

        /// <summary>
        /// Shuffles the existing cell objects into random order, so each cell keeps its picture and
        /// Crop. The grid shape is unchanged and every cell appears exactly once.
        /// </summary>
        public override void Reset() {
            if (ImagePaths.Count <= 0)
                return;

            BeforeStructureChange();

            ArrayList newOrder = new ArrayList();

            foreach (object o in Items)
                newOrder.Add(o);

            Items.Clear();

            while (newOrder.Count > 0) {
                int i = BusyIndicator.NextRandom() % newOrder.Count;
                StringState imageSource = (StringState)newOrder[i];
                Items.Add(imageSource);

                newOrder.RemoveAt(i);
            }
        }

        /// <summary>
        /// Removes the selected cell's picture from the whole collage, not just from that cell. It
        /// then clears the selection and shuffles the cells.
        /// </summary>
        public override void DeleteSelected() {
            if (SelectedImageIndex >= 0) {
                int pathIndex = ImagePaths.IndexOf(((StringState)Items[SelectedImageIndex]).PhotoPath);

                ArrayList indexes = new ArrayList();
                indexes.Add(pathIndex);

                RemoveItems(indexes);

                ClearSelection();
                Reset();
            }
        }
        public override void OpenSelected() {
            if (SelectedImageIndex >= 0) {
                String url = ((StringState)Items[SelectedImageIndex]).PhotoPath;

                SetBackgroundImage(url);
            }
        }

        /// <summary>
        /// Handles are tested first, so a press on a handle keeps the current selection. Any other
        /// press clears the selection and selects the cell under the point, or nothing if the point
        /// is in a margin.
        /// </summary>
        public override void OnPointerDown(ImagePreviewHost host, Point point, double width, double height) {
            PressPoint = point;
            PreviousPoint = point;
            CurrentPoint = point;

            IsOverPanHandle = false;
            IsOverZoomHandle = false;
            
            if (SelectedImageIndex >= 0) {
                Rect zoomInRect = new Rect(PanHandlePosition.X,
                                            PanHandlePosition.Y,
                                            PanHandleImage.Width,
                                            PanHandleImage.Height);

                Rect zoomOutRect = new Rect(ZoomHandlePosition.X,
                                            ZoomHandlePosition.Y,
                                            ZoomHandleImage.Width,
                                            ZoomHandleImage.Height);

                if (zoomInRect.Contains(PressPoint)) {
                    IsOverPanHandle = true;
                    IsOverZoomHandle = false;
                    host.Cursor = Cursors.Hand;
                }
                else if (zoomOutRect.Contains(PressPoint)) {
                    IsOverPanHandle = false;
                    IsOverZoomHandle = true;
                    host.Cursor = Cursors.Hand;
                }
            }

            if (!IsOverPanHandle && !IsOverZoomHandle) {
                ClearSelection();

                int hitIndex = GetCellIndexAt(point, width, height);
                if (hitIndex >= 0) {
                    // The caption selection is cleared before the picture is selected, so the two
                    // never hold at once.
                    OnPictureSelecting();
                    SelectedImageIndex = hitIndex;

                    PositionHandles(width, height);

                    host.Cursor = Cursors.Hand;
                }
            }

            // ZoomAtPress is the base OnPointerMove scales the zoom from. A cell without a Crop
            // keeps the earlier value until OnPointerMove creates one.
            if (SelectedImageIndex >= 0) {
                SerializableState selected = (SerializableState)Items[SelectedImageIndex];
                if (selected.Crop != null) {
                    ZoomAtPress = selected.Crop.Zoom;
                }
            }
        }

        /// <summary>
        /// Every move marks a drag and advances the points. Only handle drags change state here;
        /// cell drags are drawn by RenderItems and finished in OnPointerUp.
        /// </summary>
        public override void OnPointerMove(ImagePreviewHost host, Point point, double width, double height) {
            IsDragging = true;
            PreviousPoint = CurrentPoint;
            CurrentPoint = point;

            if (SelectedImageIndex >= 0) {
                // Same cell geometry as GetCellIndexAt, so Highlight.Create, FitTo and Pan work in
                // the on-screen cell size.
                double sizeOfBlockW = width / Columns;
                double sizeOfBlockH = height / Rows;

                double margin = sizeOfBlockW < sizeOfBlockH ? sizeOfBlockW * Spacing : sizeOfBlockH * Spacing;

                sizeOfBlockW = (width - (Columns + 1) * margin) / Columns;
                sizeOfBlockH = (height - (Rows + 1) * margin) / Rows;

                if (IsOverPanHandle || IsOverZoomHandle) {
                    double deltaX = CurrentPoint.X - PreviousPoint.X;
                    double deltaY = CurrentPoint.Y - PreviousPoint.Y;

                    // The crop may be null the first time a cell is edited. The result is written
                    // back to the cell at the end so a newly created crop is kept.
                    Highlight crop = ((StringState)Items[SelectedImageIndex]).Crop;
                    BitmapImage image = Images[((StringState)Items[SelectedImageIndex]).PhotoPath];

                    if (crop == null) {
                        crop = Highlight.Create(image, sizeOfBlockW, sizeOfBlockH);
                        ZoomAtPress = crop.Zoom;
                    }

                    // FitTo runs both before and after the change. When it alters the crop, the
                    // zoom base is rebased so later ratios start from the fitted zoom.
                    if (crop.FitTo(image, sizeOfBlockW, sizeOfBlockH)) {
                        ZoomAtPress = crop.Zoom;
                    }

                    // Panning is incremental and uses the change since the previous move. For
                    // example, moving from (100,100) to (104,97) pans by 4 and -3.
                    if (IsOverPanHandle) {
                        crop.Pan(image, sizeOfBlockW, sizeOfBlockH, deltaX, deltaY);
                    }
                    else if (IsOverZoomHandle) {
                        int row = SelectedImageIndex / Columns;
                        int col = SelectedImageIndex % Columns;
                        Rect r = new Rect((col * sizeOfBlockW + (col + 1) * margin), (row * sizeOfBlockH + (row + 1) * margin), sizeOfBlockW, sizeOfBlockH);
                        Point center = new Point((r.X + r.Width / 2), (r.Y + r.Height / 2));

                        double initialDistance = BusyIndicator.Distance(center, PressPoint);
                        double currentDistance = BusyIndicator.Distance(center, CurrentPoint);

                        // The zoom is measured against the press point, not the previous move.
                        // Pulling away from the cell centre lowers the zoom. For example, 0.8
                        // with the press 100 px from the centre and the pointer now at 200 px
                        // gives 0.4. The cap keeps the value at most 1.
                        double zoom = ZoomAtPress * (initialDistance / currentDistance);

                        if (zoom > 1)
                            zoom = 1;

                        crop.Zoom = zoom;
                    }

                    if (crop.FitTo(image, sizeOfBlockW, sizeOfBlockH)) {
                        ZoomAtPress = crop.Zoom;
                    }

                    ((SerializableState)Items[SelectedImageIndex]).Crop = crop;
                }
            }
        }

        /// <summary>
        /// Ends a drag. A cell dropped on a different cell swaps the two cell objects, crops
        /// included, and the selection moves to the drop cell. The handles are then repositioned
        /// for that cell.
        /// </summary>
        public override void OnPointerUp(ImagePreviewHost host, Point point, double width, double height) {
            IsDragging = false;
            PreviousPoint = CurrentPoint;
            CurrentPoint = point;

            if (SelectedImageIndex >= 0) {
                host.Cursor = Cursors.Arrow;

                if (!IsOverPanHandle && !IsOverZoomHandle) {
                    int dropIndex = GetCellIndexAt(point, width, height);
                    if (dropIndex >= 0 && SelectedImageIndex != dropIndex) {
                        StringState draggedSource = (StringState)Items[SelectedImageIndex];
                        StringState targetSource = (StringState)Items[dropIndex];
                        Items[SelectedImageIndex] = targetSource;
                        Items[dropIndex] = draggedSource;
                        SelectedImageIndex = dropIndex;
                    }
                }

                PositionHandles(width, height);
            }

            // The handle flags are cleared on every release, so handle mode lasts for one press
            // only.
            IsOverPanHandle = false;
            IsOverZoomHandle = false;
        }
    }
}
