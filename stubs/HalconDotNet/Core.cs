// Stand-in for the HALCON library (HalconDotNet): the data that its images, regions and contours hold.
using System;
using System.Collections.Generic;

namespace HalconDotNet
{
    /// <summary>One horizontal run of a region: row R, columns C1..C2 inclusive.</summary>
    internal struct Run
    {
        public int R, C1, C2;
        public Run(int r, int c1, int c2) { R = r; C1 = c1; C2 = c2; }
    }

    /// <summary>One region: runs sorted by row, then column, never overlapping or touching in a row.</summary>
    internal sealed class Rgn
    {
        public List<Run> Runs = new List<Run>();

        public long Area
        {
            get { long area = 0; foreach (var r in Runs) area += r.C2 - r.C1 + 1; return area; }
        }

        /// <summary>Bounding box; false when the region is empty.</summary>
        public bool Bounds(out int r1, out int c1, out int r2, out int c2)
        {
            r1 = c1 = int.MaxValue; r2 = c2 = int.MinValue;
            foreach (var r in Runs)
            {
                if (r.R < r1) r1 = r.R;
                if (r.R > r2) r2 = r.R;
                if (r.C1 < c1) c1 = r.C1;
                if (r.C2 > c2) c2 = r.C2;
            }
            return Runs.Count > 0;
        }

        /// <summary>Builds a region from a mask of w*h cells whose top-left cell is (r0, c0).</summary>
        public static Rgn FromMask(bool[] mask, int r0, int c0, int w, int h)
        {
            var g = new Rgn();
            for (int y = 0; y < h; y++)
            {
                int x = 0, o = y * w;
                while (x < w)
                {
                    if (!mask[o + x]) { x++; continue; }
                    int start = x;
                    while (x < w && mask[o + x]) x++;
                    g.Runs.Add(new Run(r0 + y, c0 + start, c0 + x - 1));
                }
            }
            return g;
        }

        /// <summary>Draws the region into a mask of w*h cells whose top-left cell is (r0, c0), clipping what lies outside.</summary>
        public void Paint(bool[] mask, int r0, int c0, int w, int h, bool value = true)
        {
            foreach (var r in Runs)
            {
                int y = r.R - r0;
                if (y < 0 || y >= h) continue;
                int from = Math.Max(r.C1 - c0, 0), to = Math.Min(r.C2 - c0, w - 1);
                for (int x = from; x <= to; x++) mask[y * w + x] = value;
            }
        }

        /// <summary>Sorts and merges runs that overlap or touch.</summary>
        public Rgn Normalize()
        {
            Runs.Sort((a, b) => a.R != b.R ? a.R.CompareTo(b.R) : a.C1.CompareTo(b.C1));
            var merged = new List<Run>(Runs.Count);
            foreach (var r in Runs)
            {
                if (merged.Count > 0)
                {
                    var last = merged[merged.Count - 1];
                    if (last.R == r.R && r.C1 <= last.C2 + 1)
                    {
                        if (r.C2 > last.C2) merged[merged.Count - 1] = new Run(last.R, last.C1, r.C2);
                        continue;
                    }
                }
                merged.Add(r);
            }
            Runs = merged;
            return this;
        }

        public Rgn Copy()
        {
            return new Rgn { Runs = new List<Run>(Runs) };
        }

        public static Rgn Rect(int r1, int c1, int r2, int c2)
        {
            var g = new Rgn();
            for (int r = r1; r <= r2 && c1 <= c2; r++) g.Runs.Add(new Run(r, c1, c2));
            return g;
        }
    }

    /// <summary>One contour: a polyline of sub-pixel points.</summary>
    internal sealed class Cont
    {
        public double[] Rows, Cols;
    }

    public partial class HRegion
    {
        /// <summary>The regions this object holds, one per iconic object.</summary>
        internal List<Rgn> Items = new List<Rgn>();
    }

    public partial class HImage
    {
        /// <summary>Width, height and one byte plane per channel (row-major); null when not initialized.</summary>
        internal int Width, Height;
        internal byte[][] Planes;
        /// <summary>The domain; the full image unless reduced.</summary>
        internal Rgn Domain;
    }

    public partial class HXLDCont
    {
        internal List<Cont> Items = new List<Cont>();
    }
}
