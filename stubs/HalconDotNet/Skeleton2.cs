// Stand-in for the HALCON library (HalconDotNet): compile-only skeleton, to be filled.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace HalconDotNet
{
    public partial class HRegion : HObject
    {
        public HRegion AffineTransRegion(HHomMat2D homMat2d, string interpolate) { throw new NotImplementedException(); }
        public HXLDCont GenContourRegionXld(string mode) { throw new NotImplementedException(); }
    }

    public partial class HImage : HObject
    {
        public HShapeModel CreateShapeModel(string numLevels, double angleStart, double angleExtent, string angleStep, string optimization, string metric, string contrast, string minContrast) { throw new NotImplementedException(); }
        public void FindShapeModel(HShapeModel modelID, double angleStart, double angleExtent, double minScore, int numMatches, double maxOverlap, string subPixel, double numLevels, double greediness, out HTuple row, out HTuple column, out HTuple angle, out HTuple score) { throw new NotImplementedException(); }
        public HXLDCont LinesGauss(double sigma, double low, double high, string lightDark, string extractWidth, string lineModel, string completeJunctions) { throw new NotImplementedException(); }
    }

    public partial class HXLDCont : HObject
    {
        public HXLDCont() { }
        public HXLDCont AffineTransContourXld(HHomMat2D homMat2D) { throw new NotImplementedException(); }
        public void FitCircleContourXld(string algorithm, int maxNumPoints, double maxClosureDist, int clippingEndPoints, int iterations, double clippingFactor, out double row, out double column, out double radius, out double startPhi, out double endPhi, out string pointOrder) { throw new NotImplementedException(); }
        public void FitLineContourXld(string algorithm, int maxNumPoints, int clippingEndPoints, int iterations, double clippingFactor, out HTuple rowBegin, out HTuple colBegin, out HTuple rowEnd, out HTuple colEnd, out HTuple nr, out HTuple nc, out HTuple dist) { throw new NotImplementedException(); }
        public void GenContourPolygonXld(HTuple row, HTuple col) { throw new NotImplementedException(); }
        public HRegion GenRegionContourXld(string mode) { throw new NotImplementedException(); }
        public HXLDCont UnionCollinearContoursXld(double maxDistAbs, double maxDistRel, double maxShift, double maxAngle, string mode) { throw new NotImplementedException(); }
    }

    public partial class HShapeModel : IDisposable
    {
        public HShapeModel() { }
        public void Dispose() { throw new NotImplementedException(); }
        public HXLDCont GetShapeModelContours(int level) { throw new NotImplementedException(); }
        public void ReadShapeModel(string fileName) { throw new NotImplementedException(); }
        public void SetShapeModelParam(string genParamName, double genParamValue) { throw new NotImplementedException(); }
        public void WriteShapeModel(string fileName) { throw new NotImplementedException(); }
    }

    public partial class HHomMat2D
    {
        public HHomMat2D() { }
        public void VectorAngleToRigid(double row1, double column1, double angle1, double row2, double column2, double angle2) { throw new NotImplementedException(); }
    }

    public static class HMisc
    {
        public static HTuple AngleLl(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2, HTuple rowB1, HTuple columnB1, HTuple rowB2, HTuple columnB2) { throw new NotImplementedException(); }
        public static double DistancePl(double row, double column, double row1, double column1, double row2, double column2) { throw new NotImplementedException(); }
        public static double DistancePp(double row1, double column1, double row2, double column2) { throw new NotImplementedException(); }
    }

    public static partial class HOperatorSet
    {
        public static void IntersectionLines(HTuple rowA1, HTuple columnA1, HTuple rowA2, HTuple columnA2, HTuple rowB1, HTuple columnB1, HTuple rowB2, HTuple columnB2, out HTuple row, out HTuple column, out HTuple isOverlapping) { throw new NotImplementedException(); }
    }

}
