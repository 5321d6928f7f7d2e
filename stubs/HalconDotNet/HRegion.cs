// Stand-in for the HALCON library (HalconDotNet): regions (run-length pixel sets), one object holding any number of them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public partial class HRegion : HObject
    {
        public HRegion() { }
        internal HRegion(IEnumerable<Rgn> items) { Items.AddRange(items); }

        HRegion Each(Func<Rgn, Rgn> f) { return new HRegion(Items.Select(f)); }
        HTuple Values(Func<Rgn, object> f) { return new HTuple(Items.Select(f)); }
        Rgn First { get { return Items.Count > 0 ? Items[0] : new Rgn(); } }

        public HTuple Area { get { return Values(g => (int)g.Area); } }
        public HTuple Row { get { return Values(g => Rl.Centre(g).Item1); } }
        public HTuple Column { get { return Values(g => Rl.Centre(g).Item2); } }

        public int AreaCenter(out double row, out double column)
        {
            var rc = Rl.Centre(First);
            row = rc.Item1; column = rc.Item2;
            return (int)First.Area;
        }

        public HTuple Circularity() { return Values(g => Rl.Feature(g, "circularity")); }
        public HTuple Rectangularity() { return Values(g => Rl.Feature(g, "rectangularity")); }
        public HRegion Clone() { return Each(g => g.Copy()); }
        public HRegion ConcatObj(HRegion objects2) { return new HRegion(Items.Concat(objects2.Items).Select(g => g.Copy())); }

        /// <summary>8-connected components of every region, in the order of their first pixels.</summary>
        public HRegion Connection() { return new HRegion(Items.SelectMany(g => Rl.Components(g, true))); }

        public HRegion Union1() { return new HRegion(new[] { Rl.Merge(Items) }); }
        public HRegion Union2(HRegion region2) { var b = Rl.Merge(region2.Items); return Each(g => Rl.Merge(new[] { g, b })); }
        public HRegion Intersection(HRegion region2) { var b = Rl.Merge(region2.Items); return Each(g => Rl.Intersect(g, b)); }
        public HRegion Difference(HRegion sub) { var b = Rl.Merge(sub.Items); return Each(g => Rl.Diff(g, b)); }

        public HRegion DilationCircle(double radius) { var se = Rl.Circle(radius); return Each(g => Rl.Dilate(g, se)); }
        public HRegion ErosionCircle(double radius) { var se = Rl.Circle(radius); return Each(g => Rl.Erode(g, se)); }
        public HRegion OpeningCircle(double radius) { var se = Rl.Circle(radius); return Each(g => Rl.Dilate(Rl.Erode(g, se), se)); }
        public HRegion ClosingCircle(double radius) { var se = Rl.Circle(radius); return Each(g => Rl.Erode(Rl.Dilate(g, se), se)); }
        public HRegion DilationRectangle1(int width, int height) { var se = Rl.Rect(width, height); return Each(g => Rl.Dilate(g, se)); }
        public HRegion ErosionRectangle1(int width, int height) { var se = Rl.Rect(width, height); return Each(g => Rl.Erode(g, se)); }
        public HRegion ClosingRectangle1(int width, int height) { var se = Rl.Rect(width, height); return Each(g => Rl.Erode(Rl.Dilate(g, se), se)); }

        public HRegion FillUp() { return Each(g => Rl.Merge(new[] { g, Rl.Holes(g, out int _) })); }

        /// <summary>Minimum and maximum distance from the point to the pixels of the (first) region; 0 inside it.</summary>
        public void DistancePr(double row, double column, out double distanceMin, out double distanceMax)
        {
            distanceMin = double.MaxValue; distanceMax = 0;
            foreach (var r in First.Runs)
            {
                double dy = r.R - row, dx = Math.Max(r.C1, Math.Min(r.C2, column)) - column;
                distanceMin = Math.Min(distanceMin, Math.Sqrt(dx * dx + dy * dy));
                double far = Math.Max(Math.Abs(r.C1 - column), Math.Abs(r.C2 - column));
                distanceMax = Math.Max(distanceMax, Math.Sqrt(far * far + dy * dy));
            }
            if (First.Runs.Count == 0) distanceMin = 0;
        }

        /// <summary>Minimum distance between the pixels of Regions1[i] and Regions2[i], with the two closest pixels.</summary>
        public HTuple DistanceRrMin(HRegion regions2, out HTuple row1, out HTuple column1, out HTuple row2, out HTuple column2)
        {
            if (Items.Count != regions2.Items.Count) throw new HalconException("distance_rr_min: both inputs need the same number of regions");
            var dist = new HTuple(); row1 = new HTuple(); column1 = new HTuple(); row2 = new HTuple(); column2 = new HTuple();
            for (int i = 0; i < Items.Count; i++)
            {
                Rgn a = Items[i], b = regions2.Items[i];
                if (a.Runs.Count == 0 || b.Runs.Count == 0) throw new HalconException("distance_rr_min: empty region");
                double best = double.MaxValue; int br1 = 0, bc1 = 0, br2 = 0, bc2 = 0;
                var common = Rl.Intersect(a, b);
                if (common.Runs.Count > 0) { best = 0; br1 = br2 = common.Runs[0].R; bc1 = bc2 = common.Runs[0].C1; }
                else
                    foreach (var p in Rl.Border(a).Runs)
                        for (int c = p.C1; c <= p.C2; c++)
                            foreach (var q in b.Runs)
                            {
                                int dy = q.R - p.R;
                                if ((double)dy * dy >= best) continue;
                                int qc = Math.Max(q.C1, Math.Min(q.C2, c));
                                double d = (double)dy * dy + (double)(qc - c) * (qc - c);
                                if (d < best) { best = d; br1 = p.R; bc1 = c; br2 = q.R; bc2 = qc; }
                            }
                dist.V.Add(Math.Sqrt(best)); row1.V.Add(br1); column1.V.Add(bc1); row2.V.Add(br2); column2.V.Add(bc2);
            }
            return dist;
        }

        public void GenCircle(double row, double column, double radius) { Set(Rl.Disc(row, column, radius)); }
        public void GenEmptyRegion() { Set(new Rgn()); }
        public void GenRectangle1(double row1, double column1, double row2, double column2)
        {
            Set(Rgn.Rect((int)Math.Round(row1), (int)Math.Round(column1), (int)Math.Round(row2), (int)Math.Round(column2)));
        }

        /// <summary>One rotated rectangle per tuple element (a tuple of length 1 is used for all).</summary>
        public void GenRectangle2(HTuple row, HTuple column, HTuple phi, HTuple length1, HTuple length2)
        {
            var tuples = new[] { row, column, phi, length1, length2 };
            int n = tuples.Max(x => x.V.Count);
            if (tuples.Any(x => x.V.Count != n && x.V.Count != 1)) throw new HalconException("gen_rectangle2: tuples of different lengths");
            Func<HTuple, int, double> at = (x, i) => HTuple.Num(x.V[x.V.Count == 1 ? 0 : i]);
            Items.Clear();
            for (int i = 0; i < n; i++) Items.Add(Rl.Rect2(at(row, i), at(column, i), at(phi, i), at(length1, i), at(length2, i)));
        }

        void Set(Rgn g) { Items.Clear(); Items.Add(g); }

        /// <summary>The pixels of the region(s), row by row, as integer tuples.</summary>
        public void GetRegionPoints(out HTuple rows, out HTuple columns)
        {
            rows = new HTuple(); columns = new HTuple();
            foreach (var r in Rl.Merge(Items).Runs)
                for (int c = r.C1; c <= r.C2; c++) { rows.V.Add(r.R); columns.V.Add(c); }
        }

        /// <summary>Mean and standard deviation of the first channel over the (first) region, clipped to the image.</summary>
        public double Intensity(HImage image, out double deviation)
        {
            image.Check();
            double sum = 0, sumSq = 0; long n = 0;
            byte[] p = image.Planes[0];
            foreach (var r in First.Runs)
            {
                if (r.R < 0 || r.R >= image.Height) continue;
                for (int c = Math.Max(r.C1, 0); c <= Math.Min(r.C2, image.Width - 1); c++) { int v = p[r.R * image.Width + c]; sum += v; sumSq += v * v; n++; }
            }
            if (n == 0) { deviation = 0; return 0; }
            double mean = sum / n;
            deviation = Math.Sqrt(Math.Max(0, sumSq / n - mean * mean));
            return mean;
        }

        /// <summary>The nonzero pixels of an image file (any channel) form the region.</summary>
        public void ReadRegion(string fileName)
        {
            var img = new HImage();
            img.ReadImage(fileName);
            var mask = new bool[img.Width * img.Height];
            for (int i = 0; i < mask.Length; i++) mask[i] = img.Planes.Any(p => p[i] != 0);
            Set(Rgn.FromMask(mask, 0, 0, img.Width, img.Height));
        }

        /// <summary>One value per region and feature, grouped by region (all features of the first region, then of the next).</summary>
        public HTuple RegionFeatures(HTuple features)
        {
            var r = new HTuple();
            foreach (var g in Items)
                foreach (var f in features.V) r.V.Add(Rl.Feature(g, (string)f));
            return r;
        }

        /// <summary>1-based indices.</summary>
        public HRegion SelectObj(HTuple index)
        {
            return new HRegion(index.V.Select(o =>
            {
                long i = HTuple.Lng(o);
                if (i < 1 || i > Items.Count) throw new HalconException("select_obj: index " + i + " out of range (" + Items.Count + " objects)");
                return Items[(int)i - 1].Copy();
            }));
        }

        /// <summary>Keeps the regions whose feature lies in [min, max] (one feature, so "and" and "or" agree).</summary>
        public HRegion SelectShape(string features, string operation, double min, double max)
        {
            if (operation != "and" && operation != "or") throw new HalconException("select_shape: wrong operation " + operation);
            return new HRegion(Items.Where(g => { double v = Rl.Feature(g, features); return v >= min && v <= max; }).Select(g => g.Copy()));
        }

        /// <summary>"max_area" / "min_area": the largest / smallest region (the first of equals); percent is not used by them.</summary>
        public HRegion SelectShapeStd(string shape, double percent)
        {
            if (shape != "max_area" && shape != "min_area") throw new HalconException("select_shape_std: shape not supported: " + shape);
            if (Items.Count == 0) return new HRegion();
            int sign = shape == "max_area" ? 1 : -1;
            var best = Items[0];
            foreach (var g in Items) if (sign * g.Area.CompareTo(best.Area) > 0) best = g;
            return new HRegion(new[] { best.Copy() });
        }

        public HRegion ShapeTrans(string type)
        {
            return Each(g =>
            {
                if (g.Runs.Count == 0) return new Rgn();
                switch (type)
                {
                    case "convex": return Rl.FillConvex(Rl.Hull(Rl.Centres(g)));
                    case "rectangle1": g.Bounds(out int r1, out int c1, out int r2, out int c2); return Rgn.Rect(r1, c1, r2, c2);
                    case "rectangle2": Rl.SmallestRect2(g, out double row, out double col, out double phi, out double l1, out double l2); return Rl.Rect2(row, col, phi, l1, l2);
                    case "outer_circle": Rl.MinCircle(Rl.Hull(Rl.Centres(g)), out double cx, out double cy, out double rad); return Rl.Disc(cy, cx, rad);
                }
                // Any other type throws in this stub, unlike HALCON, whose shape_trans also
                // accepts types such as "ellipse" and "inner_circle".
                throw new HalconException("shape_trans: type not supported: " + type);
            });
        }

        /// <summary>Bounding box of the (first) region; zeros when it is empty.</summary>
        public void SmallestRectangle1(out int row1, out int column1, out int row2, out int column2)
        {
            if (!First.Bounds(out row1, out column1, out row2, out column2)) row1 = column1 = row2 = column2 = 0;
        }

        public void SmallestRectangle2(out HTuple row, out HTuple column, out HTuple phi, out HTuple length1, out HTuple length2)
        {
            row = new HTuple(); column = new HTuple(); phi = new HTuple(); length1 = new HTuple(); length2 = new HTuple();
            foreach (var g in Items)
            {
                Rl.SmallestRect2(g, out double r, out double c, out double p, out double l1, out double l2);
                row.V.Add(r); column.V.Add(c); phi.V.Add(p); length1.V.Add(l1); length2.V.Add(l2);
            }
        }

        public void SmallestRectangle2(out double row, out double column, out double phi, out double length1, out double length2)
        {
            Rl.SmallestRect2(First, out row, out column, out phi, out length1, out length2);
        }

        /// <summary>Sorts by a reference point ("first_point", "last_point", "upper_left", "lower_right"); "row" or "column" is the
        /// first key, the other the second; order "true" is ascending.</summary>
        public HRegion SortRegion(string sortMode, string order, string rowOrCol)
        {
            Func<Rgn, Tuple<int, int>> key = g =>
            {
                if (g.Runs.Count == 0) return Tuple.Create(0, 0);
                g.Bounds(out int r1, out int c1, out int r2, out int c2);
                Run f = g.Runs[0], l = g.Runs[g.Runs.Count - 1];
                switch (sortMode)
                {
                    case "first_point": return Tuple.Create(f.R, f.C1);
                    case "last_point": return Tuple.Create(l.R, l.C2);
                    case "upper_left": return Tuple.Create(r1, c1);
                    case "lower_right": return Tuple.Create(r2, c2);
                }
                // Any other mode throws in this stub, unlike HALCON, whose sort_region also offers
                // modes such as "upper_right", "lower_left" and "character".
                throw new HalconException("sort_region: mode not supported: " + sortMode);
            };
            bool byCol = rowOrCol == "column";
            var keyed = Items.Select(g => { var k = key(g); return new { g, first = byCol ? k.Item2 : k.Item1, second = byCol ? k.Item1 : k.Item2 }; });
            var sorted = order == "true" ? keyed.OrderBy(x => x.first).ThenBy(x => x.second) : keyed.OrderByDescending(x => x.first).ThenByDescending(x => x.second);
            return new HRegion(sorted.Select(x => x.g.Copy()));
        }
    }

    /// <summary>Run-length region operations.</summary>
    internal static class Rl
    {
        /// <summary>Union of all the regions.</summary>
        public static Rgn Merge(IEnumerable<Rgn> items)
        {
            var g = new Rgn();
            foreach (var i in items) g.Runs.AddRange(i.Runs);
            return g.Normalize();
        }

        public static Rgn Intersect(Rgn a, Rgn b)
        {
            var o = new Rgn();
            List<Run> A = a.Runs, B = b.Runs;
            int i = 0, j = 0;
            while (i < A.Count && j < B.Count)
            {
                Run x = A[i], y = B[j];
                if (x.R < y.R || (x.R == y.R && x.C2 < y.C1)) { i++; continue; }
                if (y.R < x.R || (x.R == y.R && y.C2 < x.C1)) { j++; continue; }
                o.Runs.Add(new Run(x.R, Math.Max(x.C1, y.C1), Math.Min(x.C2, y.C2)));
                if (x.C2 < y.C2) i++; else j++;
            }
            return o;
        }

        public static Rgn Diff(Rgn a, Rgn b)
        {
            var o = new Rgn();
            List<Run> B = b.Runs;
            int j = 0;
            foreach (var x in a.Runs)
            {
                while (j < B.Count && (B[j].R < x.R || (B[j].R == x.R && B[j].C2 < x.C1))) j++;
                int c = x.C1;
                for (int k = j; k < B.Count && B[k].R == x.R && B[k].C1 <= x.C2; k++)
                {
                    if (B[k].C1 > c) o.Runs.Add(new Run(x.R, c, B[k].C1 - 1));
                    c = Math.Max(c, B[k].C2 + 1);
                }
                if (c <= x.C2) o.Runs.Add(new Run(x.R, c, x.C2));
            }
            return o;
        }

        /// <summary>A structuring element: for each row offset Dr, the reach to the left and to the right.</summary>
        public sealed class Se { public int[] Dr, L, R; }

        /// <summary>All offsets with dr^2 + dc^2 &lt;= radius^2.</summary>
        public static Se Circle(double radius)
        {
            int n = (int)Math.Floor(Math.Max(radius, 0) + 1e-9);
            var w = Enumerable.Range(-n, 2 * n + 1).Select(d => (int)Math.Floor(Math.Sqrt(Math.Max(0, radius * radius - d * d)) + 1e-9)).ToArray();
            return new Se { Dr = Enumerable.Range(-n, 2 * n + 1).ToArray(), L = w, R = w };
        }

        /// <summary>A width x height rectangle around its centre (an even size reaches one further right / down).</summary>
        public static Se Rect(int width, int height)
        {
            int t = (height - 1) / 2, b = height / 2;
            var dr = Enumerable.Range(-t, Math.Max(t + b + 1, 0)).ToArray();
            return new Se { Dr = dr, L = dr.Select(_ => (width - 1) / 2).ToArray(), R = dr.Select(_ => width / 2).ToArray() };
        }

        /// <summary>Row by row: the union of the source rows' runs, each widened by the element's reach at that offset.</summary>
        public static Rgn Dilate(Rgn g, Se se)
        {
            var o = new Rgn();
            if (!g.Bounds(out int r1, out int c1, out int r2, out int c2) || se.Dr.Length == 0) return o;
            var idx = RowIndex(g, r1, r2);
            List<Run> acc = new List<Run>(), merged = new List<Run>();
            for (int y = r1 + se.Dr.Min(); y <= r2 + se.Dr.Max(); y++)
            {
                acc.Clear();
                for (int k = 0; k < se.Dr.Length; k++)
                {
                    int src = y - se.Dr[k];
                    if (src < r1 || src > r2 || idx[src - r1] == idx[src - r1 + 1]) continue;
                    merged.Clear();
                    int i = 0, j = idx[src - r1], e = idx[src - r1 + 1];
                    // merge acc with the widened runs of row src, both ordered by column, joining runs that overlap or touch
                    while (i < acc.Count || j < e)
                    {
                        Run next = j >= e || (i < acc.Count && acc[i].C1 <= g.Runs[j].C1 - se.L[k]) ? acc[i++] : new Run(y, g.Runs[j].C1 - se.L[k], g.Runs[j++].C2 + se.R[k]);
                        if (merged.Count > 0 && next.C1 <= merged[merged.Count - 1].C2 + 1)
                        {
                            var last = merged[merged.Count - 1];
                            if (next.C2 > last.C2) merged[merged.Count - 1] = new Run(y, last.C1, next.C2);
                        }
                        else merged.Add(next);
                    }
                    var old = acc; acc = merged; merged = old;
                }
                o.Runs.AddRange(acc);
            }
            return o;
        }

        /// <summary>Keeps the pixels p for which p + every offset of the element lies in the region.</summary>
        public static Rgn Erode(Rgn g, Se se)
        {
            var o = new Rgn();
            if (!g.Bounds(out int r1, out int c1, out int r2, out int c2) || se.Dr.Length == 0) return o;
            var idx = RowIndex(g, r1, r2);
            var cur = new List<Run>();
            for (int r = r1; r <= r2; r++)
            {
                cur.Clear();
                for (int k = 0; k < se.Dr.Length; k++)
                {
                    int src = r + se.Dr[k];
                    var next = new List<Run>();
                    if (src >= r1 && src <= r2)
                        for (int i = idx[src - r1]; i < idx[src - r1 + 1]; i++)
                        {
                            int from = g.Runs[i].C1 + se.L[k], to = g.Runs[i].C2 - se.R[k];
                            if (from <= to) next.Add(new Run(r, from, to));
                        }
                    cur = k == 0 ? next : Intersect(new Rgn { Runs = cur }, new Rgn { Runs = next }).Runs;
                    if (cur.Count == 0) break;
                }
                o.Runs.AddRange(cur);
            }
            return o;
        }

        /// <summary>idx[k]..idx[k+1] are the runs of row r1 + k.</summary>
        static int[] RowIndex(Rgn g, int r1, int r2)
        {
            var idx = new int[r2 - r1 + 2];
            int i = 0;
            for (int k = 0; k <= r2 - r1 + 1; k++)
            {
                while (i < g.Runs.Count && g.Runs[i].R < r1 + k) i++;
                idx[k] = i;
            }
            return idx;
        }

        /// <summary>The pixels with a 4-neighbour outside the region.</summary>
        public static Rgn Border(Rgn g)
        {
            return Diff(g, Erode(g, new Se { Dr = new[] { -1, 0, 1 }, L = new[] { 0, 1, 0 }, R = new[] { 0, 1, 0 } }));
        }

        /// <summary>Connected components (8- or 4-neighbourhood), ordered by their first pixel.</summary>
        public static List<Rgn> Components(Rgn g, bool eight)
        {
            var runs = g.Runs;
            int n = runs.Count, k = eight ? 1 : 0;
            var parent = Enumerable.Range(0, n).ToArray();
            Func<int, int> find = x => { while (parent[x] != x) x = parent[x] = parent[parent[x]]; return x; };
            for (int a = 0; a < n;)
            {
                int b = a;
                while (b < n && runs[b].R == runs[a].R) b++;
                if (b < n && runs[b].R == runs[a].R + 1)
                {
                    int e = b;
                    while (e < n && runs[e].R == runs[b].R) e++;
                    for (int p = a, q = b; p < b && q < e;)
                    {
                        if (runs[p].C2 + k < runs[q].C1) p++;
                        else if (runs[q].C2 + k < runs[p].C1) q++;
                        else
                        {
                            int x = find(p), y = find(q);
                            if (x != y) parent[Math.Max(x, y)] = Math.Min(x, y);
                            if (runs[p].C2 < runs[q].C2) p++; else q++;
                        }
                    }
                }
                a = b;
            }
            var map = new Dictionary<int, Rgn>();
            var list = new List<Rgn>();
            for (int i = 0; i < n; i++)
            {
                int root = find(i);
                if (!map.TryGetValue(root, out Rgn c)) { map[root] = c = new Rgn(); list.Add(c); }
                c.Runs.Add(runs[i]);
            }
            return list;
        }

        /// <summary>The holes: 4-connected background parts of the bounding box that do not reach its edge.</summary>
        public static Rgn Holes(Rgn g, out int count)
        {
            count = 0;
            if (!g.Bounds(out int r1, out int c1, out int r2, out int c2)) return new Rgn();
            var gaps = Diff(Rgn.Rect(r1, c1, r2, c2), g);
            var holes = Components(gaps, false).Where(h => h.Runs.All(x => x.R != r1 && x.R != r2 && x.C1 != c1 && x.C2 != c2)).ToList();
            count = holes.Count;
            return Merge(holes);
        }

        public static Tuple<double, double> Centre(Rgn g)
        {
            double n = 0, sr = 0, sc = 0;
            foreach (var r in g.Runs)
            {
                int k = r.C2 - r.C1 + 1;
                n += k; sr += (double)r.R * k; sc += k * (r.C1 + r.C2) / 2.0;
            }
            return n == 0 ? Tuple.Create(0.0, 0.0) : Tuple.Create(sr / n, sc / n);
        }

        /// <summary>Run end points as (x = column, y = row).</summary>
        public static List<Pt> Centres(Rgn g)
        {
            var p = new List<Pt>();
            foreach (var r in g.Runs) { p.Add(new Pt(r.C1, r.R)); if (r.C2 != r.C1) p.Add(new Pt(r.C2, r.R)); }
            return p;
        }

        public struct Pt { public double X, Y; public Pt(double x, double y) { X = x; Y = y; } }

        /// <summary>Convex hull (monotone chain), counter-clockwise in x/y.</summary>
        public static List<Pt> Hull(List<Pt> pts)
        {
            var p = pts.OrderBy(a => a.X).ThenBy(a => a.Y).ToList();
            if (p.Count < 3) return p;
            Func<Pt, Pt, Pt, double> cross = (o, a, b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
            var h = new Pt[2 * p.Count];
            int k = 0;
            for (int i = 0; i < p.Count; i++) { while (k >= 2 && cross(h[k - 2], h[k - 1], p[i]) <= 0) k--; h[k++] = p[i]; }
            for (int i = p.Count - 2, t = k + 1; i >= 0; i--) { while (k >= t && cross(h[k - 2], h[k - 1], p[i]) <= 0) k--; h[k++] = p[i]; }
            return h.Take(k - 1).ToList();
        }

        /// <summary>The pixels whose centres lie in the convex polygon.</summary>
        public static Rgn FillConvex(List<Pt> hull)
        {
            var g = new Rgn();
            if (hull.Count == 0) return g;
            int y1 = (int)Math.Ceiling(hull.Min(p => p.Y) - 1e-9), y2 = (int)Math.Floor(hull.Max(p => p.Y) + 1e-9);
            for (int y = y1; y <= y2; y++)
            {
                double lo = double.MaxValue, hi = double.MinValue;
                for (int i = 0; i < hull.Count; i++)
                {
                    Pt a = hull[i], b = hull[(i + 1) % hull.Count];
                    if (y < Math.Min(a.Y, b.Y) - 1e-9 || y > Math.Max(a.Y, b.Y) + 1e-9) continue;
                    if (Math.Abs(a.Y - b.Y) < 1e-12) { lo = Math.Min(lo, Math.Min(a.X, b.X)); hi = Math.Max(hi, Math.Max(a.X, b.X)); continue; }
                    double x = a.X + (y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                    lo = Math.Min(lo, x); hi = Math.Max(hi, x);
                }
                int c1 = (int)Math.Ceiling(lo - 1e-9), c2 = (int)Math.Floor(hi + 1e-9);
                if (c1 <= c2) g.Runs.Add(new Run(y, c1, c2));
            }
            return g;
        }

        /// <summary>The pixels whose centres lie in the rectangle (phi counter-clockwise from the column axis, rows pointing down).</summary>
        public static Rgn Rect2(double row, double col, double phi, double l1, double l2)
        {
            var g = new Rgn();
            double cs = Math.Cos(phi), sn = Math.Sin(phi), ext = Math.Abs(l1 * sn) + Math.Abs(l2 * cs);
            for (int r = (int)Math.Floor(row - ext); r <= (int)Math.Ceiling(row + ext); r++)
            {
                double dr = r - row, lo = double.MinValue, hi = double.MaxValue;
                // along = dc*cos - dr*sin in [-l1, l1]; across = dc*sin + dr*cos in [-l2, l2]
                if (!Clip(cs, dr * sn, l1, ref lo, ref hi) || !Clip(sn, -dr * cs, l2, ref lo, ref hi)) continue;
                int c1 = (int)Math.Ceiling(col + lo - 1e-9), c2 = (int)Math.Floor(col + hi + 1e-9);
                if (c1 <= c2) g.Runs.Add(new Run(r, c1, c2));
            }
            return g;
        }

        /// <summary>Narrows [lo, hi] to the dc with |a*dc - b| &lt;= l.</summary>
        static bool Clip(double a, double b, double l, ref double lo, ref double hi)
        {
            if (Math.Abs(a) < 1e-12) return Math.Abs(b) <= l + 1e-9;
            double x = (b - l) / a, y = (b + l) / a;
            lo = Math.Max(lo, Math.Min(x, y)); hi = Math.Min(hi, Math.Max(x, y));
            return lo <= hi + 1e-9;
        }

        public static Rgn Disc(double row, double col, double radius)
        {
            var g = new Rgn();
            for (int r = (int)Math.Ceiling(row - radius - 1e-9); r <= (int)Math.Floor(row + radius + 1e-9); r++)
            {
                double h = Math.Sqrt(Math.Max(0, radius * radius - (r - row) * (r - row)));
                int c1 = (int)Math.Ceiling(col - h - 1e-9), c2 = (int)Math.Floor(col + h + 1e-9);
                if (c1 <= c2) g.Runs.Add(new Run(r, c1, c2));
            }
            return g;
        }

        /// <summary>Smallest enclosing rectangle of the pixel squares: lengths are half the sides, length1 the longer,
        /// phi its direction in (-pi/2, pi/2].</summary>
        public static void SmallestRect2(Rgn g, out double row, out double col, out double phi, out double l1, out double l2)
        {
            row = col = phi = l1 = l2 = 0;
            if (g.Runs.Count == 0) return;
            var corners = new List<Pt>();
            foreach (var r in g.Runs)
            {
                corners.Add(new Pt(r.C1 - 0.5, r.R - 0.5)); corners.Add(new Pt(r.C1 - 0.5, r.R + 0.5));
                corners.Add(new Pt(r.C2 + 0.5, r.R - 0.5)); corners.Add(new Pt(r.C2 + 0.5, r.R + 0.5));
            }
            var h = Hull(corners);
            double best = double.MaxValue;
            for (int i = 0; i < h.Count; i++)
            {
                Pt a = h[i], b = h[(i + 1) % h.Count];
                double len = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
                if (len < 1e-12) continue;
                double ux = (b.X - a.X) / len, uy = (b.Y - a.Y) / len;
                double uMin = double.MaxValue, uMax = double.MinValue, vMin = double.MaxValue, vMax = double.MinValue;
                foreach (var p in h)
                {
                    double u = p.X * ux + p.Y * uy, v = -p.X * uy + p.Y * ux;
                    uMin = Math.Min(uMin, u); uMax = Math.Max(uMax, u); vMin = Math.Min(vMin, v); vMax = Math.Max(vMax, v);
                }
                double area = (uMax - uMin) * (vMax - vMin);
                if (area >= best - 1e-9) continue;
                best = area;
                double mu = (uMin + uMax) / 2, mv = (vMin + vMax) / 2;
                col = mu * ux - mv * uy; row = mu * uy + mv * ux;
                double lu = (uMax - uMin) / 2, lv = (vMax - vMin) / 2;
                double ax = ux, ay = uy;
                if (lv > lu + 1e-9) { ax = -uy; ay = ux; l1 = lv; l2 = lu; } else { l1 = lu; l2 = lv; }
                phi = Math.Atan2(-ay, ax);
                while (phi <= -Math.PI / 2 + 1e-12) phi += Math.PI;
                while (phi > Math.PI / 2 + 1e-12) phi -= Math.PI;
            }
        }

        /// <summary>Smallest circle around the points.</summary>
        public static void MinCircle(List<Pt> p, out double cx, out double cy, out double r)
        {
            cx = cy = r = 0;
            if (p.Count == 0) return;
            var rnd = new Random(0);
            p = p.OrderBy(_ => rnd.Next()).ToList();
            double x = p[0].X, y = p[0].Y, rSq = 0;
            Func<Pt, bool> outside = q => (q.X - x) * (q.X - x) + (q.Y - y) * (q.Y - y) > rSq + 1e-7;
            for (int i = 1; i < p.Count; i++)
            {
                if (!outside(p[i])) continue;
                x = p[i].X; y = p[i].Y; rSq = 0;
                for (int j = 0; j < i; j++)
                {
                    if (!outside(p[j])) continue;
                    x = (p[i].X + p[j].X) / 2; y = (p[i].Y + p[j].Y) / 2;
                    rSq = (p[i].X - x) * (p[i].X - x) + (p[i].Y - y) * (p[i].Y - y);
                    for (int k = 0; k < j; k++)
                    {
                        if (!outside(p[k])) continue;
                        Pt a = p[i], b = p[j], c = p[k];
                        double d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
                        if (Math.Abs(d) < 1e-12) continue;
                        double aSq = a.X * a.X + a.Y * a.Y, bSq = b.X * b.X + b.Y * b.Y, cSq = c.X * c.X + c.Y * c.Y;
                        x = (aSq * (b.Y - c.Y) + bSq * (c.Y - a.Y) + cSq * (a.Y - b.Y)) / d;
                        y = (aSq * (c.X - b.X) + bSq * (a.X - c.X) + cSq * (b.X - a.X)) / d;
                        rSq = (a.X - x) * (a.X - x) + (a.Y - y) * (a.Y - y);
                    }
                }
            }
            cx = x; cy = y; r = Math.Sqrt(rSq);
        }

        static readonly int[] DR = { 0, 1, 1, 1, 0, -1, -1, -1 }, DC = { 1, 1, 0, -1, -1, -1, 0, 1 };

        /// <summary>Traces the outer boundary of each 8-connected component through the pixel centres; adds its pixels to pts
        /// and returns the summed chain length (1 per straight step, sqrt 2 per diagonal one).</summary>
        public static double Contour(Rgn g, List<Pt> pts)
        {
            double len = 0;
            foreach (var comp in Components(g, true))
            {
                comp.Bounds(out int r1, out int c1, out int r2, out int c2);
                int w = c2 - c1 + 3, h = r2 - r1 + 3;
                var m = new bool[w * h];
                comp.Paint(m, r1 - 1, c1 - 1, w, h);
                int sr = comp.Runs[0].R - r1 + 1, sc = comp.Runs[0].C1 - c1 + 1, cr = sr, cc = sc, back = 4, first = -1;
                for (int steps = 0; steps < 4 * w * h; steps++)
                {
                    int k = -1;
                    for (int i = 1; i <= 8 && k < 0; i++) { int d = (back + i) % 8; if (m[(cr + DR[d]) * w + cc + DC[d]]) k = d; }
                    if (k >= 0 && cr == sr && cc == sc) { if (first < 0) first = k; else if (k == first) break; }
                    pts.Add(new Pt(cc + c1 - 1, cr + r1 - 1));
                    if (k < 0) break;
                    int pd = (k + 7) % 8, nr = cr + DR[k], nc = cc + DC[k];
                    int br = cr + DR[pd] - nr, bc = cc + DC[pd] - nc;
                    back = Enumerable.Range(0, 8).First(d => DR[d] == br && DC[d] == bc);
                    len += k % 2 == 0 ? 1 : Math.Sqrt(2);
                    cr = nr; cc = nc;
                }
            }
            return len;
        }

        public static double Feature(Rgn g, string name)
        {
            double area = g.Area;
            var ctr = Centre(g);
            switch (name)
            {
                case "area": return area;
                case "row": return ctr.Item1;
                case "column": return ctr.Item2;
                case "width":
                case "height":
                    if (!g.Bounds(out int r1, out int c1, out int r2, out int c2)) return 0;
                    return name == "width" ? c2 - c1 + 1 : r2 - r1 + 1;
                case "circularity":
                    {
                        // area / (max^2 * pi), max = largest distance of a pixel from the centre
                        if (area == 0) return 0;
                        double max = 0;
                        foreach (var p in Centres(g)) max = Math.Max(max, (p.Y - ctr.Item1) * (p.Y - ctr.Item1) + (p.X - ctr.Item2) * (p.X - ctr.Item2));
                        return max == 0 ? 1 : Math.Min(1, area / (max * Math.PI));
                    }
                case "compactness":
                    {
                        // contour length^2 / (4 pi area)
                        if (area == 0) return 0;
                        double l = Contour(g, new List<Pt>());
                        return l * l / (4 * Math.PI * area);
                    }
                case "convexity":
                    return area == 0 ? 0 : area / FillConvex(Hull(Centres(g))).Area;
                case "rectangularity":
                    {
                        // 1 - (pixels outside + pixels missing) / area, against the rectangle of equal first and second moments
                        if (area == 0) return 0;
                        double cxx = 0, cyy = 0, cxy = 0;
                        foreach (var r in g.Runs)
                        {
                            int n = r.C2 - r.C1 + 1;
                            double dy = r.R - ctr.Item1, sx = n * ((r.C1 + r.C2) / 2.0 - ctr.Item2);
                            cxx += SumSq(r.C2 - ctr.Item2, n); cyy += n * dy * dy; cxy += dy * sx;
                        }
                        cxx /= area; cyy /= area; cxy /= area;
                        double m = (cxx + cyy) / 2, d = Math.Sqrt((cxx - cyy) * (cxx - cyy) / 4 + cxy * cxy);
                        double theta = 0.5 * Math.Atan2(2 * cxy, cxx - cyy);
                        var rect = Rect2(ctr.Item1, ctr.Item2, -theta, Math.Sqrt(3 * (m + d) + 0.25), Math.Sqrt(Math.Max(0, 3 * (m - d)) + 0.25));
                        return Math.Max(0, 1 - (Diff(rect, g).Area + Diff(g, rect).Area) / area);
                    }
                case "roundness":
                case "dist_deviation":
                    {
                        // mean and deviation of the distances from the centre to the outer contour pixels
                        var pts = new List<Pt>();
                        Contour(g, pts);
                        if (pts.Count == 0) return 0;
                        var ds = pts.Select(p => Math.Sqrt((p.Y - ctr.Item1) * (p.Y - ctr.Item1) + (p.X - ctr.Item2) * (p.X - ctr.Item2))).ToList();
                        double mean = ds.Average(), sd = Math.Sqrt(ds.Sum(x => (x - mean) * (x - mean)) / ds.Count);
                        return name == "dist_deviation" ? sd : mean == 0 ? 1 : 1 - sd / mean;
                    }
                case "rect2_len1":
                case "rect2_len2":
                case "rect2_phi":
                    {
                        SmallestRect2(g, out double row, out double col, out double phi, out double l1, out double l2);
                        return name == "rect2_len1" ? l1 : name == "rect2_len2" ? l2 : phi;
                    }
                case "holes_num":
                case "area_holes":
                    {
                        double a = Holes(g, out int n).Area;
                        return name == "holes_num" ? n : a;
                    }
                case "outer_radius":
                    {
                        MinCircle(Hull(Centres(g)), out double cx, out double cy, out double r);
                        return r;
                    }
            }
            // Any feature name not listed above throws in this stub, unlike HALCON, whose
            // region_features also computes features such as "phi", "ra" and "anisometry".
            throw new HalconException("region feature not supported: " + name);
        }

        /// <summary>Sum of (x - i)^2 for i = 0..n-1, x being the last value's offset from the centre.</summary>
        static double SumSq(double last, int n)
        {
            return n * last * last - 2 * last * (n * (n - 1) / 2.0) + (n - 1.0) * n * (2.0 * n - 1) / 6.0;
        }
    }
}
