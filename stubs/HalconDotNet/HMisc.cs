// Stand-in for the HALCON library (HalconDotNet): 2-D rigid transforms, point and line geometry.
using System;
using System.Collections.Generic;

namespace HalconDotNet
{
    /// <summary>A 2-D affine map of (row, column): row' = M[0]*row + M[1]*col + M[2], col' = M[3]*row + M[4]*col + M[5].</summary>
    public partial class HHomMat2D
    {
        internal double[] M = { 1, 0, 0, 0, 1, 0 };

        public HHomMat2D() { }

        /// <summary>Rotates by angle2 - angle1 (counterclockwise on screen) around (row1, column1), then moves that point to (row2, column2).</summary>
        public void VectorAngleToRigid(double row1, double column1, double angle1, double row2, double column2, double angle2)
        {
            double co = Math.Cos(angle2 - angle1), si = Math.Sin(angle2 - angle1);
            M = new[] { co, -si, row2 - co * row1 + si * column1, si, co, column2 - si * row1 - co * column1 };
        }

        internal void Map(double r, double c, out double r2, out double c2)
        {
            r2 = M[0] * r + M[1] * c + M[2];
            c2 = M[3] * r + M[4] * c + M[5];
        }
    }

    public static class HMisc
    {
        /// <summary>Angle from line A to line B, counterclockwise on screen positive, in [-pi, pi]; one value per pair of lines.</summary>
        public static HTuple AngleLl(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2, HTuple rowB1, HTuple columnB1, HTuple rowB2, HTuple columnB2)
        {
            double[] ra1 = Arr(rowA1), ca1 = Arr(columnA1), ra2 = Arr(rowA2), ca2 = Arr(columnA2), rb1 = Arr(rowB1), cb1 = Arr(columnB1), rb2 = Arr(rowB2), cb2 = Arr(columnB2);
            var res = new List<double>();
            for (int i = 0; i < ra1.Length; i++)
            {
                double a = Math.Atan2(-(rb2[i] - rb1[i]), cb2[i] - cb1[i]) - Math.Atan2(-(ra2[i] - ra1[i]), ca2[i] - ca1[i]);
                if (a > Math.PI) a -= 2 * Math.PI;
                if (a < -Math.PI) a += 2 * Math.PI;
                res.Add(a);
            }
            return Tup(res);
        }

        /// <summary>Distance of a point from the infinite line through (row1, column1) and (row2, column2).</summary>
        public static double DistancePl(double row, double column, double row1, double column1, double row2, double column2)
        {
            double dr = row2 - row1, dc = column2 - column1, len = Math.Sqrt(dr * dr + dc * dc);
            if (len == 0) return DistancePp(row, column, row1, column1);
            return Math.Abs((row - row1) * dc - (column - column1) * dr) / len;
        }

        public static double DistancePp(double row1, double column1, double row2, double column2)
        {
            return Math.Sqrt((row2 - row1) * (row2 - row1) + (column2 - column1) * (column2 - column1));
        }

        internal static double[] Arr(HTuple t)
        {
            var a = new double[t.TupleLength()];
            for (int i = 0; i < a.Length; i++) a[i] = t[i];
            return a;
        }

        internal static HTuple Tup(IEnumerable<double> values)
        {
            var t = new HTuple();
            foreach (var v in values) t = t.TupleConcat(new HTuple(v));
            return t;
        }
    }

    public static partial class HOperatorSet
    {
        /// <summary>Intersection of the infinite lines A and B, one per pair; parallel lines give no point, and isOverlapping 1 when they coincide.</summary>
        public static void IntersectionLines(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2, HTuple rowB1, HTuple columnB1, HTuple rowB2, HTuple columnB2, out HTuple row, out HTuple column, out HTuple isOverlapping)
        {
            double[] ra1 = HMisc.Arr(rowA1), ca1 = HMisc.Arr(columnA1), ra2 = HMisc.Arr(rowA2), ca2 = HMisc.Arr(columnA2);
            double[] rb1 = HMisc.Arr(rowB1), cb1 = HMisc.Arr(columnB1), rb2 = HMisc.Arr(rowB2), cb2 = HMisc.Arr(columnB2);
            var rs = new List<double>();
            var cs = new List<double>();
            var ov = new List<double>();
            for (int i = 0; i < ra1.Length; i++)
            {
                double dra = ra2[i] - ra1[i], dca = ca2[i] - ca1[i], drb = rb2[i] - rb1[i], dcb = cb2[i] - cb1[i];
                double den = dra * dcb - dca * drb;
                if (Math.Abs(den) < 1e-12)
                {
                    ov.Add(HMisc.DistancePl(rb1[i], cb1[i], ra1[i], ca1[i], ra2[i], ca2[i]) < 1e-9 ? 1 : 0);
                    continue;
                }
                double t = ((rb1[i] - ra1[i]) * dcb - (cb1[i] - ca1[i]) * drb) / den;
                rs.Add(ra1[i] + t * dra);
                cs.Add(ca1[i] + t * dca);
                ov.Add(0);
            }
            row = HMisc.Tup(rs);
            column = HMisc.Tup(cs);
            isOverlapping = HMisc.Tup(ov);
        }
    }
}
