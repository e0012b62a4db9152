using System.Windows;
using System.Windows.Media.Imaging;

namespace App.Printing
{
    /// <summary>
    /// The crop of a photo inside its cell: a window over the image with the cell's aspect ratio.
    /// Zoom is the window's size relative to the largest such window that fits in the image (1 =
    /// uniform-to-fill, 0.5 = twice magnified). CenterX and CenterY are the window's centre in
    /// fractions of the image width and height, so the same crop serves any render size.
    /// </summary>
    internal class Highlight
    {
        /// <summary>Smallest zoom FitTo allows, i.e. at most ten times magnification.</summary>
        private const double MinZoom = 0.1;

        public double Zoom { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }

        public Highlight()
        {
            Zoom = 1.0;
            CenterX = 0.5;
            CenterY = 0.5;
        }

        /// <summary>
        /// The default crop for a w x h cell: zoom 1, centred. It is what the draw code uses for a
        /// cell without a crop, so starting a drag does not move the photo.
        /// </summary>
        public static Highlight Create(BitmapSource image, double w, double h)
        {
            return new Highlight();
        }

        /// <summary>
        /// Clamps Zoom into [MinZoom, 1] (NaN becomes 1) and the centre so the crop lies inside the
        /// image. Returns true only when the zoom had to change; a centre-only clamp returns false,
        /// because the callers rebase their zoom baseline on true. A cell with no area changes
        /// nothing.
        /// </summary>
        public bool FitTo(BitmapSource image, double w, double h)
        {
            if (!(w > 0.0) || !(h > 0.0)) return false;

            double zoom = ValidZoom(Zoom);
            bool zoomChanged = !zoom.Equals(Zoom);
            Zoom = zoom;

            double cw, ch;
            GetCropSize(image, w, h, zoom, out cw, out ch);
            CenterX = ClampCenter(CenterX, cw);
            CenterY = ClampCenter(CenterY, ch);
            return zoomChanged;
        }

        /// <summary>
        /// Moves the crop by a pointer step of dx, dy cell pixels. The photo follows the pointer, so
        /// the crop moves the other way, scaled from cell pixels to image fractions. The crop is then
        /// kept inside the image.
        /// </summary>
        public void Pan(BitmapSource image, double w, double h, double dx, double dy)
        {
            if (!(w > 0.0) || !(h > 0.0)) return;

            double cw, ch;
            GetCropSize(image, w, h, ValidZoom(Zoom), out cw, out ch);
            CenterX = ClampCenter(CenterX - dx * cw / w, cw);
            CenterY = ClampCenter(CenterY - dy * ch / h, ch);
        }

        /// <summary>
        /// The crop for a w x h cell as (x, y, width, height) in fractions of the image. The stored
        /// values are not changed; an out-of-range zoom or centre is clamped in the result only.
        /// </summary>
        public Rect GetSourceRect(BitmapSource image, double w, double h)
        {
            double cw, ch;
            GetCropSize(image, w, h, ValidZoom(Zoom), out cw, out ch);
            double cx = ClampCenter(CenterX, cw);
            double cy = ClampCenter(CenterY, ch);
            return new Rect(cx - cw / 2.0, cy - ch / 2.0, cw, ch);
        }

        // Size of the crop in image fractions: the largest window with the cell's aspect ratio
        // (in image pixels) scaled by zoom. A cell with no area is treated as having the image's
        // aspect ratio.
        private static void GetCropSize(BitmapSource image, double w, double h, double zoom, out double cw, out double ch)
        {
            double imageAspect = (double)image.PixelWidth / image.PixelHeight;
            double cellAspect = (w > 0.0 && h > 0.0) ? w / h : imageAspect;
            double fw = 1.0, fh = 1.0;
            if (cellAspect < imageAspect) fw = cellAspect / imageAspect;
            else if (cellAspect > imageAspect) fh = imageAspect / cellAspect;
            if (!(fw > 0.0) || fw > 1.0) fw = 1.0;
            if (!(fh > 0.0) || fh > 1.0) fh = 1.0;
            cw = fw * zoom;
            ch = fh * zoom;
        }

        private static double ValidZoom(double zoom)
        {
            if (double.IsNaN(zoom)) return 1.0;
            if (zoom > 1.0) return 1.0;
            if (zoom < MinZoom) return MinZoom;
            return zoom;
        }

        private static double ClampCenter(double center, double size)
        {
            double half = size / 2.0;
            if (double.IsNaN(center)) center = 0.5;
            if (center < half) center = half;
            if (center > 1.0 - half) center = 1.0 - half;
            return center;
        }
    }
}
