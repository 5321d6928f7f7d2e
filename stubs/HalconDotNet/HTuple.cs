// Stand-in for the HALCON library (HalconDotNet): tuples of int, long, double and string values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace HalconDotNet
{
    public partial class HTuple
    {
        /// <summary>The values: int, long, double or string.</summary>
        internal List<object> V = new List<object>();

        public HTuple() { }
        public HTuple(double d) { V.Add(d); }
        public HTuple(int i) { V.Add(i); }
        public HTuple(string s) { V.Add(s); }
        internal HTuple(IEnumerable<object> values) { V.AddRange(values); }

        /// <summary>Reads one element; writing past the end grows the tuple, filling gaps with 0.</summary>
        public HTupleElements this[int index]
        {
            get
            {
                if (index < 0 || index >= V.Count) throw new HalconException("tuple index " + index + " out of range (length " + V.Count + ")");
                return new HTupleElements(V[index]);
            }
            set
            {
                if (index < 0) throw new HalconException("negative tuple index " + index);
                while (V.Count <= index) V.Add(0);
                V[index] = value.Value;
            }
        }

        public void Dispose() { V.Clear(); }

        public HTuple TupleConcat(HTuple t2) { return new HTuple(V.Concat(t2.V)); }
        public HTuple TupleDeg() { return Map(x => Num(x) * 180.0 / Math.PI); }
        public HTuple TupleRad() { return Map(x => Num(x) * Math.PI / 180.0); }
        public static HTuple TupleGenConst(HTuple length, HTuple constVal) { return new HTuple(Enumerable.Repeat(First(constVal), (int)length)); }
        public int TupleLength() { return V.Count; }
        public HTuple TupleMax() { return Extreme(1); }
        public HTuple TupleMin() { return Extreme(-1); }
        public HTuple TupleMean() { return V.Count == 0 ? new HTuple() : new HTuple(V.Average(x => Num(x))); }

        /// <summary>Removes the elements at the given indices; indices outside the tuple are ignored.</summary>
        public HTuple TupleRemove(HTuple index)
        {
            var drop = new HashSet<long>(index.V.Select(Lng));
            return new HTuple(V.Where((x, i) => !drop.Contains(i)));
        }

        public HTuple TupleSelect(HTuple index)
        {
            var r = new HTuple();
            foreach (var o in index.V)
            {
                long i = Lng(o);
                if (i < 0 || i >= V.Count) throw new HalconException("tuple index " + i + " out of range (length " + V.Count + ")");
                r.V.Add(V[(int)i]);
            }
            return r;
        }

        /// <summary>Indices that sort the tuple ascending (stable).</summary>
        public HTuple TupleSortIndex()
        {
            return new HTuple(Enumerable.Range(0, V.Count).OrderBy(i => V[i], Comparer<object>.Create(CmpEl)).Select(i => (object)i));
        }

        internal HTuple TupleAbs()
        {
            return Map(x => x is int i ? Math.Abs(i) : x is long l ? Math.Abs(l) : (object)Math.Abs(Num(x)));
        }

        public override string ToString()
        {
            return V.Count == 1 ? Str(V[0]) : "[" + string.Join(",", V.Select(x => x is string s ? "\"" + s + "\"" : Str(x))) + "]";
        }

        public static HTuple operator +(HTuple t1, HTuple t2) { return Op(t1, t2, '+'); }
        public static HTuple operator *(HTuple t1, float t2) { return Op(t1, t2, '*'); }
        public static HTuple operator *(HTuple t1, HTuple t2) { return Op(t1, t2, '*'); }
        public static bool operator <(HTuple t1, int t2) { return Cmp(t1, t2) < 0; }
        public static bool operator >=(HTuple t1, int t2) { return Cmp(t1, t2) >= 0; }
        public static bool operator <=(HTuple t1, int t2) { return Cmp(t1, t2) <= 0; }
        public static HTuple operator *(HTuple t1, double t2) { return Op(t1, t2, '*'); }
        public static HTuple operator /(HTuple t1, HTuple t2) { return Op(t1, t2, '/'); }
        public static bool operator <(HTuple t1, double t2) { return Cmp(t1, t2) < 0; }
        public static HTuple operator -(HTuple t1, HTuple t2) { return Op(t1, t2, '-'); }
        public static bool operator >(HTuple t1, int t2) { return Cmp(t1, t2) > 0; }
        public static bool operator >(HTuple t1, double t2) { return Cmp(t1, t2) > 0; }
        public static HTuple operator -(HTuple t1, int t2) { return Op(t1, t2, '-'); }
        public static HTuple operator -(HTuple t) { return t.Map(x => x is int i ? -i : x is long l ? -l : (object)-Num(x)); }
        public static HTuple operator +(HTuple t1, int t2) { return Op(t1, t2, '+'); }
        public static implicit operator HTuple(int i) { return new HTuple(i); }
        public static implicit operator double(HTuple t) { return Num(First(t)); }
        public static implicit operator HTuple(double d) { return new HTuple(d); }
        public static implicit operator HTuple(string s) { return new HTuple(s); }
        public static implicit operator int(HTuple t) { return (int)Lng(First(t)); }
        public static implicit operator string(HTuple t) { return Str(First(t)); }
        public static implicit operator HTupleElements(HTuple t)
        {
            if (t.V.Count != 1) throw new HalconException("a tuple of length " + t.V.Count + " cannot be one element");
            return new HTupleElements(t.V[0]);
        }
        public static implicit operator IntPtr(HTuple t) { return new IntPtr(Lng(First(t))); }
        public static implicit operator long(HTuple t) { return Lng(First(t)); }

        internal HTuple Map(Func<object, object> f) { return new HTuple(V.Select(f)); }

        static object First(HTuple t)
        {
            if (t.V.Count == 0) throw new HalconException("empty tuple has no value");
            return t.V[0];
        }

        HTuple Extreme(int sign)
        {
            if (V.Count == 0) return new HTuple();
            object best = V[0];
            foreach (var x in V) if (Math.Sign(CmpEl(x, best)) == sign) best = x;
            return V.All(IsInt) ? new HTuple(new[] { best }) : new HTuple(Num(best));
        }

        internal static bool IsInt(object o) { return o is int || o is long; }

        internal static double Num(object o)
        {
            if (o is int i) return i;
            if (o is long l) return l;
            if (o is double d) return d;
            throw new HalconException("tuple element is not a number: " + o);
        }

        /// <summary>Integer value; doubles are truncated.</summary>
        internal static long Lng(object o)
        {
            if (o is int i) return i;
            if (o is long l) return l;
            if (o is double d) return (long)d;
            throw new HalconException("tuple element is not a number: " + o);
        }

        internal static string Str(object o)
        {
            if (o is double d) return d == Math.Floor(d) && Math.Abs(d) < 1e15 ? d.ToString("0.0", CultureInfo.InvariantCulture) : d.ToString("0.######", CultureInfo.InvariantCulture);
            return Convert.ToString(o, CultureInfo.InvariantCulture);
        }

        /// <summary>Element-wise arithmetic; a tuple of length 1 is used with every element of the other; '+' with a string concatenates.</summary>
        internal static HTuple Op(HTuple a, HTuple b, char op)
        {
            int n = a.V.Count, m = b.V.Count;
            var r = new HTuple();
            if (n == 0 || m == 0) return r;
            if (n != m && n != 1 && m != 1) throw new HalconException("tuples of lengths " + n + " and " + m + " cannot be combined");
            for (int i = 0; i < Math.Max(n, m); i++) r.V.Add(Op(a.V[n == 1 ? 0 : i], b.V[m == 1 ? 0 : i], op));
            return r;
        }

        static object Op(object x, object y, char op)
        {
            if (op == '+' && (x is string || y is string)) return Str(x) + Str(y);
            if (IsInt(x) && IsInt(y))
            {
                long p = Lng(x), q = Lng(y);
                if (op == '/' && q == 0) throw new HalconException("division by zero");
                long v = op == '+' ? p + q : op == '-' ? p - q : op == '*' ? p * q : p / q;
                return x is int && y is int && v >= int.MinValue && v <= int.MaxValue ? (object)(int)v : v;
            }
            double a = Num(x), b = Num(y);
            return op == '+' ? a + b : op == '-' ? a - b : op == '*' ? a * b : a / b;
        }

        /// <summary>Lexicographic comparison, as tuples compare: element by element, then by length.</summary>
        internal static int Cmp(HTuple a, HTuple b)
        {
            for (int i = 0; i < Math.Min(a.V.Count, b.V.Count); i++)
            {
                int c = CmpEl(a.V[i], b.V[i]);
                if (c != 0) return c;
            }
            return a.V.Count.CompareTo(b.V.Count);
        }

        internal static int CmpEl(object x, object y)
        {
            bool sx = x is string, sy = y is string;
            if (sx && sy) return string.CompareOrdinal((string)x, (string)y);
            if (sx || sy) return sx ? 1 : -1;
            if (IsInt(x) && IsInt(y)) return Lng(x).CompareTo(Lng(y));
            return Num(x).CompareTo(Num(y));
        }
    }

    /// <summary>One element of a tuple, as read through or written into its indexer.</summary>
    public partial class HTupleElements
    {
        internal object Value;
        internal HTupleElements(object value) { Value = value; }

        public double D { get { return HTuple.Num(Value); } }
        public int I
        {
            get
            {
                if (!HTuple.IsInt(Value)) throw new HalconException("tuple element is not an integer: " + Value);
                return (int)HTuple.Lng(Value);
            }
        }
        public static HTuple operator -(HTupleElements e1, double t2) { return HTuple.Op(new HTuple(new[] { e1.Value }), t2, '-'); }
        public static bool operator <(HTupleElements e1, int t2) { return HTuple.CmpEl(e1.Value, t2) < 0; }
        public static HTuple operator -(HTupleElements e1, HTupleElements t2) { return HTuple.Op(new HTuple(new[] { e1.Value }), new HTuple(new[] { t2.Value }), '-'); }
        public static bool operator >(HTupleElements e1, double t2) { return HTuple.CmpEl(e1.Value, t2) > 0; }
        public static bool operator <(HTupleElements e1, double t2) { return HTuple.CmpEl(e1.Value, t2) < 0; }
        public static HTuple operator +(HTupleElements e1, double t2) { return HTuple.Op(new HTuple(new[] { e1.Value }), t2, '+'); }
        public static bool operator >(HTupleElements e1, int t2) { return HTuple.CmpEl(e1.Value, t2) > 0; }
        public static implicit operator double(HTupleElements hte) { return HTuple.Num(hte.Value); }
        public static implicit operator HTupleElements(string s) { return new HTupleElements(s); }
        public static implicit operator HTupleElements(double d) { return new HTupleElements(d); }
        public static implicit operator HTupleElements(int i) { return new HTupleElements(i); }
    }
}
