using System;
using System.Collections;
using System.Windows;

namespace App.Printing
{
    /// <summary>
    /// Orders diagram tiles by the aspect ratio of their bounding box in unit page coordinates,
    /// narrowest first, then by photo path; the page's own aspect scales every tile alike, so the order
    /// matches the one on any page.
    /// </summary>
    internal class NodeComparer : IComparer
    {
        public NodeComparer() { }

        public int Compare(object x, object y)
        {
            Node a = (Node)x;
            Node b = (Node)y;
            Rect boundsA = a.getTileBoundRect();
            Rect boundsB = b.getTileBoundRect();
            // double.CompareTo orders NaN first, so a tile without area still gives a consistent order.
            int result = (boundsA.Width / boundsA.Height).CompareTo(boundsB.Width / boundsB.Height);
            if (result != 0) return result;
            return String.CompareOrdinal(a.PhotoPath, b.PhotoPath);
        }
    }
}
