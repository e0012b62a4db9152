using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace App.Printing
{
    /// <summary>
    /// Orders photo paths by the aspect ratio (pixel width over height) of their bitmaps in
    /// imageCache, narrowest first, then by path. A path without a bitmap sorts before all others.
    /// </summary>
    internal class ImageNameComparer : IComparer
    {
        public Dictionary<string, BitmapImage> imageCache;

        public ImageNameComparer() { }

        public int Compare(object x, object y)
        {
            string a = (string)x;
            string b = (string)y;
            int result = GetAspectRatio(a).CompareTo(GetAspectRatio(b));
            if (result != 0) return result;
            return String.CompareOrdinal(a, b);
        }

        private double GetAspectRatio(string path)
        {
            BitmapImage image;
            if (path == null || imageCache == null || !imageCache.TryGetValue(path, out image) || image == null) return double.NaN;
            return (double)image.PixelWidth / image.PixelHeight;
        }
    }
}
