using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Printing
{
    /// <summary>
    /// Shared static helpers: byte comparison and checksums for the project file, shared random
    /// numbers, image loading, the dictionary forms of Rect, Highlight and Color, and the memory
    /// release that runs around heavy bitmap work. Every member may be called from any thread.
    /// </summary>
    internal static class BusyIndicator
    {
        private static readonly object randomLock = new object();
        private static Random random;

        /// <summary>
        /// Creates the shared Random. Calling it again keeps the existing one; the random members
        /// also create it on first use, so they do not depend on this call.
        /// </summary>
        public static void Initialize()
        {
            lock (randomLock)
            {
                if (random == null) random = new Random();
            }
        }

        // ---- Bytes and checksums ----

        /// <summary>
        /// True when both ranges have the same length and hold the same bytes. A null array, a
        /// negative value or a range that does not fit in its array gives false.
        /// </summary>
        public static bool BytesEqual(byte[] a, int aOff, int aCount, byte[] b, int bOff, int bCount)
        {
            if (a == null || b == null) return false;
            if (aCount != bCount) return false;
            if (aOff < 0 || aCount < 0 || aOff > a.Length - aCount) return false;
            if (bOff < 0 || bCount < 0 || bOff > b.Length - bCount) return false;
            for (int i = 0; i < aCount; i++)
            {
                if (a[aOff + i] != b[bOff + i]) return false;
            }
            return true;
        }

        /// <summary>The 16-byte MD5 digest of the whole array.</summary>
        public static byte[] ComputeChecksum(byte[] data)
        {
            return ComputeChecksum(data, 0, data.Length);
        }

        /// <summary>The 16-byte MD5 digest of count bytes starting at offset.</summary>
        public static byte[] ComputeChecksum(byte[] data, int offset, int count)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(data, offset, count);
            }
        }

        /// <summary>The UTF-8 bytes of the text, without a byte order mark.</summary>
        public static byte[] GetUtf8Bytes(string text)
        {
            return new UTF8Encoding(false).GetBytes(text);
        }

        // ---- Geometry ----

        /// <summary>The Euclidean distance between two points.</summary>
        public static double Distance(Point a, Point b)
        {
            double dx = a.X - b.X, dy = a.Y - b.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        // ---- Random numbers (one Random shared under a lock; layouts call these from workers) ----

        /// <summary>A random int from 0 to n - 1.</summary>
        public static int RandomInt(int n)
        {
            lock (randomLock)
            {
                if (random == null) random = new Random();
                return random.Next(n);
            }
        }

        /// <summary>A non-negative random int.</summary>
        public static int NextRandom()
        {
            lock (randomLock)
            {
                if (random == null) random = new Random();
                return random.Next();
            }
        }

        // ---- Images ----

        /// <summary>
        /// Reads the image file into a frozen BitmapImage decoded at decodeSize pixels tall
        /// (0 or less = full size). The file is read completely and closed, so it is not kept
        /// locked. Without highQuality the embedded colour profile is skipped, which decodes
        /// faster. Returns null when the file cannot be read or decoded.
        /// </summary>
        public static BitmapImage LoadImage(string path, bool highQuality, int decodeSize)
        {
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.CreateOptions = highQuality ? BitmapCreateOptions.None : BitmapCreateOptions.IgnoreColorProfile;
                    if (decodeSize > 0) image.DecodePixelHeight = decodeSize;
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        // ---- Dictionary forms (flat, string keys; read back after a JSON round trip) ----

        public static Dictionary<object, object> RectToDict(Rect rect)
        {
            Dictionary<object, object> dict = new Dictionary<object, object>();
            dict.Add("X", rect.X);
            dict.Add("Y", rect.Y);
            dict.Add("Width", rect.Width);
            dict.Add("Height", rect.Height);
            return dict;
        }

        public static Rect RectFromDict(Dictionary<object, object> dict)
        {
            return new Rect(ReadDouble(dict, "X", 0), ReadDouble(dict, "Y", 0),
                ReadDouble(dict, "Width", 0), ReadDouble(dict, "Height", 0));
        }

        public static Dictionary<object, object> HighlightToDict(Highlight highlight)
        {
            Dictionary<object, object> dict = new Dictionary<object, object>();
            dict.Add("Zoom", highlight.Zoom);
            dict.Add("CenterX", highlight.CenterX);
            dict.Add("CenterY", highlight.CenterY);
            return dict;
        }

        public static Highlight HighlightFromDict(Dictionary<object, object> dict)
        {
            Highlight highlight = new Highlight();
            highlight.Zoom = ReadDouble(dict, "Zoom", 1.0);
            highlight.CenterX = ReadDouble(dict, "CenterX", 0.5);
            highlight.CenterY = ReadDouble(dict, "CenterY", 0.5);
            return highlight;
        }

        public static Dictionary<object, object> ColorToDictionary(Color color)
        {
            Dictionary<object, object> dict = new Dictionary<object, object>();
            dict.Add("A", color.A);
            dict.Add("R", color.R);
            dict.Add("G", color.G);
            dict.Add("B", color.B);
            return dict;
        }

        /// <summary>Reads a colour; a missing channel is 0, a missing alpha is opaque.</summary>
        public static Color ColorFromDictionary(Dictionary<object, object> dict)
        {
            return Color.FromArgb(ReadByte(dict, "A", 255), ReadByte(dict, "R", 0),
                ReadByte(dict, "G", 0), ReadByte(dict, "B", 0));
        }

        // After JSON parsing whole numbers come back as long and others as double, so values are
        // converted, never unboxed.
        private static double ReadDouble(Dictionary<object, object> dict, string key, double fallback)
        {
            object value;
            if (dict == null || !dict.TryGetValue(key, out value) || value == null) return fallback;
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        private static byte ReadByte(Dictionary<object, object> dict, string key, byte fallback)
        {
            object value;
            if (dict == null || !dict.TryGetValue(key, out value) || value == null) return fallback;
            return Convert.ToByte(value, CultureInfo.InvariantCulture);
        }

        // ---- Memory release around heavy bitmap work ----

        /// <summary>
        /// Releases memory after heavy bitmap work: collects, waits for the finalizers of the
        /// freed bitmaps and collects what they released. It keeps no state and touches no UI,
        /// so it may be called from any thread and in any number.
        /// </summary>
        public static void ReleaseMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
    }
}
