/*
 * Arranges photos into a collage whose cells are rectangles in unit coordinates, starting from a
 * seven-cell seed around a square center cell and growing by splitting existing cells. BuildLayout
 * fills Items and calls IndexOfLargest before each split to pick which cell gives up space.
 * AddItems and Reset wrap it with selection clearing, image registration and ReassignNames. The
 * SymmetricSplits flag, kept through SaveState and LoadState, fixes the seed's row splits at 0.5
 * and makes IndexOfLargest prefer cells whose mirror image is not already one cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;

namespace App.Printing
{
    class CollageLayout : LayoutStrategy
    {
        public bool SymmetricSplits;

        /// <summary>
        /// Symmetric splits start on for a new instance.
        /// </summary>
        public CollageLayout() : base()
        {
            LayoutType = PackedStrings.ReadPackedString(1217);
            Spacing = 0.06;
            SymmetricSplits = true;
        }

        /// <summary>
        /// Returns the index of the non-center cell with the largest ScaleToFit value for the
        /// current Width and Height, or -1 when there are no items or every item is a center cell.
        /// </summary>
        public override int IndexOfLargest()
        {
            if (Items.Count <= 0)
            {
                return -1;
            }

            int index = -1;
            double size = -1.0;
            int i = 0;
            while (i < Items.Count)
            {
                FlaggedState tile = (FlaggedState)Items[i];
                if (!tile.IsCenter)
                {
                    double area = tile.ScaleToFit(Width, Height);
                    // The strict comparison keeps the earliest cell when two values tie.
                    if (area > size)
                    {
                        size = area;
                        index = i;
                    }
                }
                i++;
            }
            if (index == -1)
            {
                return index;
            }

            if (!UsesSymmetricSplits())
            {
                return index;
            }
            
            // With symmetric splits, every non-center cell within 0.1% of the best value is a
            // candidate, so values differing only by rounding count as equal; with a best of 0.25,
            // values between 0.24975 and 0.25025 qualify.
            ArrayList equalSized = new ArrayList();
            int j = 0;
            while (j < Items.Count)
            {
                FlaggedState tile = (FlaggedState)Items[j];
                if (!tile.IsCenter)
                {
                    double area = tile.ScaleToFit(Width, Height);
                    if (area > 0.999 * size && area < 1.001 * size)
                    {
                        equalSized.Add(j);
                    }
                }
                j++;
            }
            for (int k = 0; k < equalSized.Count; k++)
            {
                int candidate = (int)equalSized[k];
                FlaggedState tile = (FlaggedState)Items[candidate];
                Rect bounds = tile.Bounds;
                // Mirrors the cell across the line x = 0.5: a cell at x 0 with width 0.3 maps to x
                // 0.7, covering 0.7 to 1.0.
                Rect mirror = new Rect(1.0 - bounds.Width - bounds.X, bounds.Y, bounds.Width, bounds.Height);
                // Both corners move 0.0001 inward because Rect.Contains counts points on the edge,
                // so a neighbour that only touches the mirror would otherwise match.
                Point start = new Point(mirror.X + 0.0001, mirror.Y + 0.0001);
                Point end = new Point(mirror.X + mirror.Width - 0.0001, mirror.Y + mirror.Height - 0.0001);
                bool unique = true;
                // A candidate is not unique when one cell contains both inset corners and so the
                // whole mirrored area; a cell centered on x = 0.5 contains its own mirror and is
                // passed over this way.
                for (int other = 0; other < Items.Count; other++)
                {
                    FlaggedState otherCell = (FlaggedState)Items[other];
                    if (otherCell.Bounds.Contains(start))
                    {
                        if (otherCell.Bounds.Contains(end))
                        {
                            unique = false;
                        }
                    }
                }
                if (unique)
                {
                    // The first candidate in item order whose mirror is not inside a single cell
                    // is chosen.
                    return candidate;
                }
            }

            // When every candidate's mirror is already covered by one cell, the first equal-sized
            // candidate is used.
            return (int)equalSized[0];
        }
        
        /// <summary>
        /// This fills Items from the photos list. An empty layout gets the 7-cell seed. A layout
        /// that holds repeated photos has those duplicates replaced by new photos. Each remaining
        /// photo then gets a cell carved out of the cell that IndexOfLargest picks.
        /// </summary>
        public void BuildLayout(ArrayList photos, System.Collections.Generic.Dictionary<string, BitmapImage> images)
        {
            int index = 0;
            ViewportState nextTile = null;
            string url = null;
            // Counts how many cells show each photo path; these counts choose the duplicate branch
            // and are lowered as duplicates are replaced.
            Dictionary<string, int> photoCounts = new Dictionary<string, int>();
            foreach (SerializableState tile in Items)
            {
                if (photoCounts.ContainsKey(tile.PhotoPath))
                {
                    photoCounts[tile.PhotoPath] = 1 + photoCounts[tile.PhotoPath];
                }
                else
                {
                    photoCounts.Add(tile.PhotoPath, 1);
                }
            }
            if (Items.Count <= 0)
            {
                // centerSide is the side of the square center, from 0.4 to 0.49. Taking
                // centerSide = 0.4, the middle band spans y 0.3 to 0.7, and the side cells are
                // 0.3 wide.
                double centerSide = 0.4 + BusyIndicator.RandomInt(10) / 100.0;
                // The bottom row divides at x 0.5 with symmetric splits, otherwise at 0.4 plus
                // RandomInt(20) hundredths.
                double bottomSplit = UsesSymmetricSplits() ? 0.5 : 0.4 + BusyIndicator.RandomInt(20) / 100.0;
                // Photos are taken by index modulo the photo count, so with 3 photos the seven
                // cells get photos 0, 1, 2, 0, 1, 2, 0.
                url = (string)photos[index % photos.Count];
                // Bottom-row cells start at y (1 + centerSide) / 2, are (1 - centerSide) / 2 tall
                // and meet at bottomSplit.
                nextTile = new FlaggedState(url, new Rect(0.0, (1 + centerSide) / 2.0, bottomSplit, (1 - centerSide) / 2.0), false);
                Items.Add(nextTile);
                ++index;
                url = (string)photos[index % photos.Count];
                nextTile = new FlaggedState(url, new Rect(bottomSplit, (1 + centerSide) / 2.0, 1 - bottomSplit, (1 - centerSide) / 2.0), false);
                Items.Add(nextTile);
                ++index;
                url = (string)photos[index % photos.Count];
                // The middle band holds the left cell, the center square flagged true, and the
                // right cell, each centerSide tall.
                nextTile = new FlaggedState(url, new Rect(0.0, (1 - centerSide) / 2.0, (1 - centerSide) / 2.0, centerSide), false);
                Items.Add(nextTile);
                ++index;
                url = (string)photos[index % photos.Count];
                nextTile = new FlaggedState(url, new Rect((1 - centerSide) / 2.0, (1 - centerSide) / 2.0, centerSide, centerSide), true);
                Items.Add(nextTile);
                ++index;
                url = (string)photos[index % photos.Count];
                nextTile = new FlaggedState(url, new Rect((1 + centerSide) / 2.0, (1 - centerSide) / 2.0, (1 - centerSide) / 2.0, centerSide), false);
                Items.Add(nextTile);
                ++index;
                // The top row draws its own split, so with asymmetric splits the two rows can
                // divide at different x.
                double topSplit = UsesSymmetricSplits() ? 0.5 : 0.4 + BusyIndicator.RandomInt(20) / 100.0;
                url = (string)photos[index % photos.Count];
                nextTile = new FlaggedState(url, new Rect(0.0, 0.0, topSplit, (1 - centerSide) / 2.0), false);
                Items.Add(nextTile);
                ++index;
                url = (string)photos[index % photos.Count];
                nextTile = new FlaggedState(url, new Rect(topSplit, 0.0, 1 - topSplit, (1 - centerSide) / 2.0), false);
                Items.Add(nextTile);
                // After the seed, index is 7, so the final loop places only photos from the eighth
                // onward.
                ++index;
            }
            else if (photoCounts.Keys.Count < 7)
            {
                // Cells beyond the number of distinct photos are duplicates; 7 cells showing 3
                // photos give 4. At most one duplicate is replaced per new photo.
                int duplicateCount = Items.Count - photoCounts.Keys.Count;
                int reuseCount = duplicateCount < photos.Count ? duplicateCount : photos.Count;
                for (int j = 0; j < reuseCount; j++)
                {
                    // Each replacement uses up photo j, and raising index keeps the final loop
                    // from placing it again; with 4 duplicates and 6 new photos, photos 0 to 3
                    // replace duplicates and photos 4 and 5 get split cells.
                    ++index;
                    // Replaces the first cell in item order whose photo is still counted more than
                    // once, lowering that count so the last copy of each photo keeps its cell.
                    for (int k = 0; k < Items.Count; k++)
                    {
                        if (photoCounts.ContainsKey(((SerializableState)Items[k]).PhotoPath))
                        {
                            if (photoCounts[((SerializableState)Items[k]).PhotoPath] > 1)
                            {
                                photoCounts[((SerializableState)Items[k]).PhotoPath] = photoCounts[((SerializableState)Items[k]).PhotoPath] - 1;
                                SerializableState tile = (SerializableState)Items[k];
                                tile.PhotoPath = (string)photos[j];
                                // The crop is cleared so the replaced photo's crop is not applied
                                // to the new photo.
                                tile.Crop = null;
                                break;
                            }
                        }
                    }
                }
            }

            // Each remaining photo either takes the whole canvas, when no cell can be split, or
            // takes the rectangle returned by SplitAreaAt.
            for (int i = index; i < photos.Count; i++)
            {
                // When the layout already held seven or more distinct photos, index is still 0 and
                // every photo gets a new cell. IndexOfLargest runs again each pass because each
                // added cell changes which cell is largest.
                url = (string)photos[i % photos.Count];
                int largest = IndexOfLargest();
                if (largest < 0)
                {
                    Rect whole = new Rect(0.0, 0.0, 1.0, 1.0);
                    nextTile = new FlaggedState(url, whole, false);
                }
                else
                {
                    Rect rect = SplitAreaAt(largest);
                    nextTile = new FlaggedState(url, rect, false);
                }
                Items.Add(nextTile);
            }
        }
        
        public override bool UsesSymmetricSplits()
        {
            return SymmetricSplits;
        }
        
        /// <summary>
        /// The dictionary passed in must not already hold the flag's key, because Dictionary.Add
        /// throws on a duplicate key.
        /// </summary>
        public override Dictionary<object, object> SaveState(Dictionary<object, object> state)
        {
            base.SaveState(state);
            // Only the SymmetricSplits flag is added on top of whatever the base class saves. The
            // entry is written into the caller's dictionary, and that same dictionary is returned.
            state.Add(PackedStrings.ReadPackedString(1206), SymmetricSplits);
            return state;
        }

        public override void LoadState(Dictionary<object, object> state)
        {
            base.LoadState(state);
            // A state without the key leaves the flag as it is.
            if (state.ContainsKey(PackedStrings.ReadPackedString(1206)))
            {
                SymmetricSplits = (bool)state[PackedStrings.ReadPackedString(1206)];
            }
        }
        
        /// <summary>
        /// Returning FlaggedState keeps items made here valid for the FlaggedState casts in this
        /// class.
        /// </summary>
        public override SerializableState CreateItem()
        {
            return new FlaggedState();
        }
        
        public override void AddItems(ArrayList paths, Dictionary<string, BitmapImage> images)
        {
            ClearSelection();
            // A null or empty list only clears the selection.
            if (paths == null || paths.Count <= 0)
            {
                return;
            }
            bool wasEmpty = false;
            // This is recorded before building, so ReassignNames runs only when the layout
            // starts out empty.
            if (Items.Count <= 0)
            {
                wasEmpty = true;
            }
            ArrayList photos = new ArrayList();
            foreach (string s in paths)
            {
                photos.Add(s);
            }
            BuildLayout(photos, images);
            foreach (string s in paths)
            {
                int index = ImagePaths.Add(s);
                // images must hold every path, since its indexer throws KeyNotFoundException on a
                // missing key, and Images.Add throws for a path already present.
                Images.Add(s, images[s]);
            }
            if (wasEmpty)
            {
                ReassignNames();
            }
        }

        public override void Reset()
        {
            ClearSelection();
            // An empty layout stays empty; otherwise clearing Items first makes BuildLayout take
            // the seven-cell seed branch.
            if (Items.Count <= 0)
            {
                return;
            }
            Items.Clear();
            BuildLayout(GetImagePathsForRebuild(), Images);
            ReassignNames();
        }

        /// <summary>
        /// Only PhotoPath and Crop move while each cell keeps its Bounds, so the selected photo
        /// takes the center rectangle and the center photo takes the selected cell.
        /// </summary>
        public void SwapSelected()
        {
            if (SelectedImageIndex >= 0)
            {
                FlaggedState tile = (FlaggedState)Items[SelectedImageIndex];
                // Selecting the center cell itself swaps nothing, but the selection is still
                // cleared.
                if (!tile.IsCenter)
                {
                    FlaggedState center = null;
                    for (int i = 0; i < Items.Count; i++)
                    {
                        center = (FlaggedState)Items[i];
                        if (center.IsCenter)
                        {
                            break;
                        }
                    }
                    string photoPath = center.PhotoPath;
                    var crop = center.Crop;
                    center.PhotoPath = tile.PhotoPath;
                    center.Crop = tile.Crop;
                    tile.PhotoPath = photoPath;
                    tile.Crop = crop;
                }
                ClearSelection();
            }
        }
    }
}
