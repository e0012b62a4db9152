using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace App.Printing
{
    /// <summary>
    /// A tile of the diagram layout: a convex quad whose corners are boxed Points in unit page
    /// coordinates. A split can hand back a corner list that starts two places further round, so
    /// nothing here assumes that point 0 is the top-left corner.
    /// </summary>
    internal class Node : SerializableState
    {
        public ArrayList Corners;

        public Node() { Corners = new ArrayList(); }
        public Node(string photoPath, ArrayList points) : base(photoPath) { Corners = points; }

        /// <summary>
        /// Sizes of the tile on a w x h page: key 1240 is the longest side of its bounding box in
        /// pixels, key 1255 the shortest, and key 1272 the orientation code. The code is 0 when the
        /// edges p0-p1 and p2-p3 together are at least as long as p1-p2 and p3-p0 (for the corner
        /// lists the layout makes, the tile is at least as wide as tall) and 1 otherwise, so its
        /// parity names the pair of edges to cut and survives a corner list rotated by two.
        /// </summary>
        public Dictionary<string, double> calcSizes(double w, double h)
        {
            Rect bounds = getTileBoundRect();
            double pixelWidth = bounds.Width * w;
            double pixelHeight = bounds.Height * h;

            Point[] pts = GetPixelPoints(w, h);
            double evenEdges = 0.0, oddEdges = 0.0;
            for (int i = 0; i < pts.Length; i++)
            {
                double len = (pts[(i + 1) % pts.Length] - pts[i]).Length;
                if (i % 2 == 0) evenEdges += len;
                else oddEdges += len;
            }

            Dictionary<string, double> ratios = new Dictionary<string, double>();
            ratios[PackedStrings.ReadPackedString(1240)] = Math.Max(pixelWidth, pixelHeight);
            ratios[PackedStrings.ReadPackedString(1255)] = Math.Min(pixelWidth, pixelHeight);
            ratios[PackedStrings.ReadPackedString(1272)] = evenEdges >= oddEdges ? 0.0 : 1.0;
            return ratios;
        }

        /// <summary>
        /// The tile's outline on a w x h page in pixels, each edge moved inward by margin, with every
        /// corner rounded by cornerRadius (0 keeps sharp corners). A margin that leaves no tile gives
        /// an empty geometry.
        /// </summary>
        public Geometry getPolyTile(double w, double h, double margin, double cornerRadius)
        {
            Point[] inset = InsetPolygon(GetPixelPoints(w, h), margin);
            if (inset == null) return Geometry.Empty;

            int n = inset.Length;
            Point[] cornerIn = new Point[n];
            Point[] cornerOut = new Point[n];
            double[] radius = new double[n];
            for (int i = 0; i < n; i++)
            {
                Vector toPrev = inset[(i + n - 1) % n] - inset[i];
                Vector toNext = inset[(i + 1) % n] - inset[i];
                double lenPrev = toPrev.Length, lenNext = toNext.Length;
                cornerIn[i] = inset[i];
                cornerOut[i] = inset[i];
                if (!(cornerRadius > 0.0) || lenPrev <= 0.0 || lenNext <= 0.0) continue;

                // The arc touches both edges at distance t from the corner, t = r / tan(angle / 2).
                // Each corner may use at most half of an edge, and the radius shrinks to match.
                double cos = (toPrev * toNext) / (lenPrev * lenNext);
                if (cos > 1.0) cos = 1.0;
                if (cos < -1.0) cos = -1.0;
                double tanHalf = Math.Sqrt((1.0 - cos) / (1.0 + cos));
                double t = cornerRadius / tanHalf;
                double tMax = Math.Min(lenPrev, lenNext) / 2.0;
                if (t > tMax) t = tMax;
                radius[i] = t * tanHalf;
                if (!(radius[i] > 0.0)) continue;
                cornerIn[i] = inset[i] + toPrev * (t / lenPrev);
                cornerOut[i] = inset[i] + toNext * (t / lenNext);
            }

            SweepDirection sweep = SignedArea(inset) > 0.0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(cornerOut[0], true, true);
                for (int k = 1; k <= n; k++)
                {
                    int i = k % n;
                    ctx.LineTo(cornerIn[i], true, false);
                    if (radius[i] > 0.0) ctx.ArcTo(cornerOut[i], new Size(radius[i], radius[i]), 0.0, false, sweep, true, false);
                }
            }
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Bounding box of the corners in unit page coordinates; an empty tile gives a zero rect.
        /// </summary>
        public Rect getTileBoundRect()
        {
            if (Corners == null || Corners.Count == 0) return new Rect();

            Point first = (Point)Corners[0];
            double minX = first.X, maxX = first.X, minY = first.Y, maxY = first.Y;
            foreach (Point p in Corners)
            {
                if (p.X < minX) minX = p.X;
                if (p.X > maxX) maxX = p.X;
                if (p.Y < minY) minY = p.Y;
                if (p.Y > maxY) maxY = p.Y;
            }
            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Bounding box of the tile on a w x h page in pixels, shrunk by margin on every side (to
        /// nothing, around its centre, when the margin is larger). The inset outline of
        /// getPolyTile always lies inside it.
        /// </summary>
        public Rect calcTileRect(double margin, double w, double h)
        {
            Rect bounds = getTileBoundRect();
            double x = bounds.X * w, y = bounds.Y * h;
            double width = bounds.Width * w, height = bounds.Height * h;
            double innerWidth = Math.Max(0.0, width - 2.0 * margin);
            double innerHeight = Math.Max(0.0, height - 2.0 * margin);
            return new Rect(x + (width - innerWidth) / 2.0, y + (height - innerHeight) / 2.0, innerWidth, innerHeight);
        }

        public override Dictionary<object, object> WriteState(Dictionary<object, object> dict)
        {
            base.WriteState(dict);
            // The corners are written flat as x0, y0, x1, y1, ... in unit page coordinates.
            ArrayList corners = new ArrayList();
            if (Corners != null)
            {
                foreach (Point p in Corners)
                {
                    corners.Add(p.X);
                    corners.Add(p.Y);
                }
            }
            dict.Add("Corners", corners);
            return dict;
        }

        public override void ReadState(Dictionary<object, object> dict)
        {
            base.ReadState(dict);
            // After JSON parsing the list is a JArray of JValue tokens, which Convert accepts, so
            // every value is converted rather than unboxed. A missing or malformed list leaves the
            // corners as they were.
            if (!dict.ContainsKey("Corners")) return;
            IEnumerable values = dict["Corners"] as IEnumerable;
            if (values == null || values is string) return;

            List<double> numbers = new List<double>();
            foreach (object v in values)
            {
                numbers.Add(Convert.ToDouble(v, CultureInfo.InvariantCulture));
            }
            if (numbers.Count != 8) return;

            ArrayList points = new ArrayList();
            for (int i = 0; i < numbers.Count; i += 2)
            {
                points.Add(new Point(numbers[i], numbers[i + 1]));
            }
            Corners = points;
        }

        private Point[] GetPixelPoints(double w, double h)
        {
            if (Corners == null) return new Point[0];

            Point[] pts = new Point[Corners.Count];
            for (int i = 0; i < pts.Length; i++)
            {
                Point p = (Point)Corners[i];
                pts[i] = new Point(p.X * w, p.Y * h);
            }
            return pts;
        }

        // Twice the signed area; positive when the corners run clockwise on screen (y downward).
        private static double SignedArea(Point[] pts)
        {
            double area = 0.0;
            for (int i = 0; i < pts.Length; i++)
            {
                Point a = pts[i], b = pts[(i + 1) % pts.Length];
                area += a.X * b.Y - b.X * a.Y;
            }
            return area;
        }

        // Moves every edge of a convex polygon inward by margin and joins neighbouring edges at
        // their intersection. Returns null for a polygon without area, a zero-length edge, or a
        // margin so large that an edge turns round.
        private static Point[] InsetPolygon(Point[] pts, double margin)
        {
            int n = pts.Length;
            if (n < 3) return null;
            double area = SignedArea(pts);
            if (area == 0.0 || double.IsNaN(area)) return null;
            double side = area > 0.0 ? 1.0 : -1.0;

            Vector[] dirs = new Vector[n];
            Point[] starts = new Point[n];
            for (int i = 0; i < n; i++)
            {
                Vector d = pts[(i + 1) % n] - pts[i];
                double len = d.Length;
                if (!(len > 0.0)) return null;
                Vector inward = new Vector(-d.Y, d.X) * (side / len);
                dirs[i] = d;
                starts[i] = pts[i] + inward * margin;
            }

            Point[] inset = new Point[n];
            for (int i = 0; i < n; i++)
            {
                int prev = (i + n - 1) % n;
                double cross = Vector.CrossProduct(dirs[prev], dirs[i]);
                if (Math.Abs(cross) <= 1e-12 * dirs[prev].Length * dirs[i].Length)
                {
                    // Two edges on one line: the corner simply moves with the edge.
                    inset[i] = starts[i];
                }
                else
                {
                    double t = Vector.CrossProduct(starts[i] - starts[prev], dirs[i]) / cross;
                    inset[i] = starts[prev] + dirs[prev] * t;
                }
            }

            for (int i = 0; i < n; i++)
            {
                if ((inset[(i + 1) % n] - inset[i]) * dirs[i] <= 0.0) return null;
            }
            return inset;
        }
    }
}
