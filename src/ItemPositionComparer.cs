using System;
using System.Collections;

namespace App.Printing
{
    /// <summary>
    /// Orders layout cells by aspect ratio (width over height of their bounds), narrowest first,
    /// then by photo path, so that cells and photos sorted the same way pair wide photos with wide cells.
    /// </summary>
    internal class ItemPositionComparer : IComparer
    {
        public ItemPositionComparer() { }

        public int Compare(object x, object y)
        {
            ViewportState a = (ViewportState)x;
            ViewportState b = (ViewportState)y;
            // double.CompareTo orders NaN first, so a zero-sized cell still gives a consistent order.
            int result = a.GetAspectRatio().CompareTo(b.GetAspectRatio());
            if (result != 0) return result;
            return String.CompareOrdinal(a.PhotoPath, b.PhotoPath);
        }
    }
}
