// Stand-in for the HALCON library (HalconDotNet): the procedural operators called, the timer and the exception.
using System;
using System.Diagnostics;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        /// <summary>The pointer addresses the image's own plane, pinned while the image keeps it.</summary>
        public static void GetImagePointer1(HObject image, out HTuple pointer, out HTuple type, out HTuple width, out HTuple height)
        {
            var img = (HImage)image;
            pointer = new HTuple(new object[] { img.Pin(0) });
            type = "byte"; width = img.Width; height = img.Height;
        }

        public static void GetImagePointer3(HObject imageRGB, out HTuple pointerRed, out HTuple pointerGreen, out HTuple pointerBlue, out HTuple type, out HTuple width, out HTuple height)
        {
            var img = (HImage)imageRGB;
            if (img.CountChannels() != 3) throw new HalconException("get_image_pointer3 needs 3 channels");
            pointerRed = new HTuple(new object[] { img.Pin(0) });
            pointerGreen = new HTuple(new object[] { img.Pin(1) });
            pointerBlue = new HTuple(new object[] { img.Pin(2) });
            type = "byte"; width = img.Width; height = img.Height;
        }

        public static void GetImageSize(HObject image, out HTuple width, out HTuple height) { ((HImage)image).GetImageSize(out width, out height); }
        public static void TupleAbs(HTuple t, out HTuple abs) { abs = t.TupleAbs(); }
    }

    public static class HSystem
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>Seconds since an arbitrary start, for measuring intervals.</summary>
        public static double CountSeconds() { return clock.Elapsed.TotalSeconds; }
    }

    public class HalconException : Exception { public HalconException(string message) : base(message) { } }
}
