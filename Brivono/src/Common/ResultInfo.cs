/*
 * Holds the inspection result of one large image and turns its detected chips into integer grid
 * positions and output records. Chips are kept grouped by image row in SmallsByRow, keyed 1 to
 * Count. ExcuteSort or ExcuteSortEx anchors the middle chip of the fullest row at (0,0) and
 * spreads X/Y indices outward by dividing pixel offsets by the product pitch. When enabled, it
 * then flags chips that sit too close to a grid neighbour, sets SortStatus to 2 and raises
 * SortDoneEvent. CalSB, GetSendStr and WriteTxtFile read those indices, so they give meaningful
 * output only after a sort has run, and GetSmall maps grid indices back to a chip for the
 * neighbour checks. LostChip compares the chip counts of the edge rows with the inner rows, and
 * Dispose releases the HALCON images, tuples, region and row maps held by the instance.
 */
using HalconDotNet;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using System.Text;


using System.Diagnostics;

namespace Brivono.Common
{
    /// <summary>
    /// Dispose frees the HALCON objects stored in these properties and each SmallInfoMap in
    /// SmallsByRow, so none of them should be used after the result is disposed.
    /// </summary>
    public class ResultInfo : IDisposable
    {
        /// <summary>
        /// Supplies the pitch (DistanceX/DistanceY), chip width and height, gap limits, pixel
        /// offsets, channel count and defect ids. Both sort methods read it before their try block,
        /// so a null product there throws out of the method without SortStatus being set or
        /// SortDoneEvent raised.
        /// </summary>
        public ProductInfo CurrProduct { get; set; } = null;
        /// <summary>
        /// When set, GetSendStr appends it as the last record, after all chip records and without a
        /// record terminator.
        /// </summary>
        public SmallInfo SmallMark { get; set; } = null;

        public Dictionary<string, object> Params = new Dictionary<string, object>();
        /// <summary>
        /// Released and set to null by Dispose.
        /// </summary>
        public HImage imgEmp { get; set; }
        /// <summary>
        /// Dispose frees each image and then sets this list itself to null, so code that reads Imgs
        /// after Dispose must expect null.
        /// </summary>
        public List<HImage> Imgs { get; set; } = new List<HImage>();

        public List<string> ImgFiles { get; set; } = new List<string>();

        public int SortDirection { get; set; } = -1;
        /// <summary>
        /// Raised by the sort methods after SortStatus has been set to 2, with this instance as the
        /// only argument. It fires even when the sort logged an exception or had no rows to work
        /// on.
        /// </summary>
        public event SortDoneHandler SortDoneEvent;
        public HImage Img1 { get; set; }
        /// <summary>
        /// Index of this large image; it is repeated in every output record, in the empty packet
        /// and in the file names written by WriteTxtFile.
        /// </summary>
        public int BigIndex { get; set; }

        public string CmdIndex { get; set; }

        /// <summary>
        /// Appears as a header field in GetSendStr and as a folder and file-name part in
        /// WriteTxtFile.
        /// </summary>
        public string WaferTitle { get; set; }

        public string CSV_PATH { get; set; }

        public bool Need_CSV { get; set; }
        public ResultInfo LeftResult { get; set; }
        public ResultInfo RightResult { get; set; }
        public ResultInfo UpResult { get; set; }
        public ResultInfo DownResult { get; set; }
        public int BigWidth { get; set; }
        public int BigHeight { get; set; }
        public bool needShow { get; set; }//是否需要显示

        public bool isSmall { get; set; }

        public bool ProcDone { get; set; } = false;

        /// <summary>
        /// Static, so every ResultInfo instance takes this same lock whenever any SortStatus is
        /// read or written.
        /// </summary>
        private static readonly object sortStatusLock = new object();
        /// <summary>
        /// The finally block of each sort method sets this to 2; outside code changes it only
        /// through SortStatus.
        /// </summary>
        private int sortStatus = 0;

        /// <summary>
        /// Each read and each write takes sortStatusLock, so a thread polling the flag sees values
        /// written under the same lock. The lock covers only that single access, not the sort that
        /// runs before the value is set.
        /// </summary>
        public int SortStatus
        {
            get
            {
                lock (sortStatusLock)
                {
                    return sortStatus;
                }
            }
            set
            {
                lock (sortStatusLock)
                {
                    sortStatus = value;
                }
            }

        }

        /// <summary>
        /// 模板区域
        /// </summary>
        public HRegion MatchRegion { get; set; }

        /// <summary>
        /// 判断是否有大料
        /// </summary>
        public bool HasWafer { get; set; }
        public int ProcTime { get; set; }
        public int FindTime { get; set; }

        public TimeCount tk { get; set; } = new TimeCount();

        /// <summary>
        /// 按行每行小料
        /// </summary>
        public Dictionary<int, SmallInfoMap> SmallsByRow { get; set; }

        public int ProcCount { get; set; } = 0;


        /// <summary>
        /// Both sort methods assign indices only when this is true; otherwise they just set
        /// SortStatus to 2 and raise SortDoneEvent.
        /// </summary>
        public bool IsCenter { get; set; }

        /// <summary>
        /// 行列补偿值
        /// </summary>
        public int DistanceX { get; set; }
        /// <summary>
        /// The sort methods take their pitch from CurrProduct.DistanceX and CurrProduct.DistanceY,
        /// not from the DistanceX and DistanceY properties here.
        /// </summary>
        public int DistanceY { get; set; }

        public double LapRow { get; set; }
        public double LapColumn { get; set; }

        /// <summary>
        /// Rows, Cols, Angles and Scores are each disposed and set to null by Dispose.
        /// </summary>
        public HTuple Rows { get; set; }
        public HTuple Cols { get; set; }
        public HTuple Angles { get; set; }
        public HTuple Scores { get; set; }
        

        /// <summary>
        /// Gives every chip in SmallsByRow integer grid indices X and Y relative to an origin chip.
        /// The fullest row is indexed first, right of the origin and then left. Then come the rows
        /// below it in increasing key and the rows above it in decreasing key; each of these starts
        /// from a seed chip and spreads both ways. Every step rounds a pixel offset from an already
        /// indexed reference chip to whole pitches, and an optional last pass marks chips whose gap
        /// to a grid neighbour is below the product limit.
        /// </summary>
        public void ExcuteSortEx()
        {
            // Read outside the try block. The pitch values are integers and the centre-row passes
            // divide integers by them, so a pitch of zero throws DivideByZeroException there,
            // which the catch below logs.
            int distanceY = CurrProduct.DistanceY;
            int distanceX = CurrProduct.DistanceX;
            // Times only the coordinate work; the elapsed time goes to the debug log at the end of
            // the method.
            TimeCount timed = new TimeCount();
            timed.Reset();
            try
            {
                // With no rows the method does no work but still reaches the finally block and
                // raises the event.
                if (SmallsByRow != null && SmallsByRow.Count > 0)
                {
                    if (IsCenter)//大图中有中心
                    {
                        //步骤一: 找到X最大值 设为原点
                        //步骤二: 根据原点往左排序，计算左边小结构的X      
                        //步骤三: 根据X最大值往右排序 计算右边小结构的X        
                        //步骤四: 根据原点往上排序 计算上边小结构的X  
                        //步骤五: 根据原点上排序 计算上边小结构的Y    
                        //步骤六: 往下排序 计算下边小结构的Y  
                        //步骤七: 往上排序 计算左边小结构的X ,从原点下边开始小结构 
                        //步骤八: 往右边计算X

                        //找到X最大值 设为原点
                        int maxCountRow = 1,
                                 maxCount = 0;
                        // Keys are read as 1 through Count, so SmallsByRow must hold exactly those
                        // keys; a gap throws KeyNotFoundException, which the catch logs. The test
                        // is strict, so on a tie the lowest key wins: counts 8, 10, 10 choose row
                        // 2.
                        for (int i = 1; i <= SmallsByRow.Count; i++)
                        {
                            if (SmallsByRow[i].SmallInfos.Count > maxCount)
                            {
                                maxCountRow = i;
                                maxCount = SmallsByRow[i].SmallInfos.Count;
                            }
                        }


                        //找到最大个数，选择中间的设为原点
                        int mid = maxCount / 2;
                        // mid is maxCount / 2, so with 9 chips the origin is index 4, the exact
                        // middle, and with 10 chips it is index 5, the right one of the two middle
                        // chips. The origin gets (0,0) without any check of IsRepeat.
                        SmallsByRow[maxCountRow].SmallInfos[mid].X = 0;
                        SmallsByRow[maxCountRow].SmallInfos[mid].Y = 0;
                        SmallsByRow[maxCountRow].SmallInfos[mid].IsSort = true;

                        //先排符合条件的小料右边 判断方法： 离 X最大值小料中的 X 根据列坐标来定的 x距离越小，值越大
                        int centreIndex = mid + 1;
                        // Walks right from the origin. Every index from mid up to centreIndex - 1
                        // has been handled already, so the reference search below looks only among
                        // chips that carry indices.
                        while (centreIndex < SmallsByRow[maxCountRow].SmallInfos.Count)
                        {
                            // Repeat chips are skipped here and are also skipped as references, so
                            // they keep whatever X and Y they had before the sort.
                            if (SmallsByRow[maxCountRow].SmallInfos[centreIndex].IsRepeat)
                            {
                                centreIndex++;
                                continue;
                            }
                            // The left neighbour is the default reference and stays so only if no
                            // non-repeat chip in the searched range comes in under the starting
                            // distance.
                            int refer_index = centreIndex - 1;

                            double disMin = 99999999;
                            // Picks the nearest reference by summed horizontal and vertical
                            // distance. The range starts at mid, so chips left of the origin are
                            // never used in this pass.
                            for (int f_k = mid; f_k <= centreIndex - 1; f_k++)
                            {
                                if (SmallsByRow[maxCountRow].SmallInfos[f_k].IsRepeat) continue;
                                double dis_x = Math.Abs(SmallsByRow[maxCountRow].SmallInfos[f_k].Column - SmallsByRow[maxCountRow].SmallInfos[centreIndex].Column);
                                double dis_y = Math.Abs(SmallsByRow[maxCountRow].SmallInfos[f_k].Row - SmallsByRow[maxCountRow].SmallInfos[centreIndex].Row);
                                if (dis_x + dis_y < disMin)
                                {
                                    refer_index = f_k;
                                    disMin = dis_x + dis_y;
                                }
                            }

                            //以refer_index为参考 ，计算相应的X值 和 Y值
                            long xVal = SmallsByRow[maxCountRow].SmallInfos[refer_index].X + (int)(SmallsByRow[maxCountRow].SmallInfos[centreIndex].Column - SmallsByRow[maxCountRow].SmallInfos[refer_index].Column) / distanceX;
                            // Carry step: with pitch 100 and a column offset of 260, (int)260 /
                            // 100 gives 2 and the remainder 60 exceeds 50, so X becomes the
                            // reference X plus 3. Here only a positive remainder above half a
                            // pitch adds one; distanceX / 2 is integer division.
                            if ((SmallsByRow[maxCountRow].SmallInfos[centreIndex].Column - SmallsByRow[maxCountRow].SmallInfos[refer_index].Column) % distanceX > (distanceX / 2))
                                xVal = xVal + 1;

                            // The row offset is truncated to an integer, and long division rounds
                            // toward zero. A remainder beyond half a pitch moves Y one step
                            // further in the sign of the offset. With pitch 80 and ysub -130: -130
                            // / 80 = -1, |-130 % 80| = 50 > 40, so Y = reference Y - 2.
                            long ysub = (int)(SmallsByRow[maxCountRow].SmallInfos[centreIndex].Row - SmallsByRow[maxCountRow].SmallInfos[refer_index].Row);
                            long yVal = SmallsByRow[maxCountRow].SmallInfos[refer_index].Y + ysub / distanceY;
                            if (Math.Abs(ysub % distanceY) > (distanceY / 2))
                            {
                                if (ysub > 0)
                                    yVal = yVal + 1;
                                else
                                    yVal = yVal - 1;
                            }



                            // Setting IsSort makes this chip eligible as a reference for the
                            // left-side pass and for the row passes that follow.
                            SmallsByRow[maxCountRow].SmallInfos[centreIndex].X = xVal;
                            SmallsByRow[maxCountRow].SmallInfos[centreIndex].Y = yVal;
                            SmallsByRow[maxCountRow].SmallInfos[centreIndex].IsSort = true;

                            centreIndex++;
                        }

                        //然后排符合条件的小料左边，判断方法：大于地一排的X
                        centreIndex = mid - 1;
                        // Walks left from the origin down to index 0.
                        while (centreIndex >= 0)
                        {
                            if (SmallsByRow[maxCountRow].SmallInfos[centreIndex].IsRepeat)
                            {
                                centreIndex--;
                                continue;
                            }

                            // The right neighbour is the default reference. It is replaced by the
                            // nearest chip anywhere in the row that is not a repeat and already
                            // has IsSort set.
                            int ref_index = centreIndex + 1;

                            double disMin = 99999999;
                            for (int f_k = 0; f_k < SmallsByRow[maxCountRow].SmallInfos.Count; f_k++)
                            {
                                if (SmallsByRow[maxCountRow].SmallInfos[f_k].IsRepeat) continue;
                                double dis_x = Math.Abs(SmallsByRow[maxCountRow].SmallInfos[f_k].Column - SmallsByRow[maxCountRow].SmallInfos[centreIndex].Column);
                                double dis_y = Math.Abs(SmallsByRow[maxCountRow].SmallInfos[f_k].Row - SmallsByRow[maxCountRow].SmallInfos[centreIndex].Row);
                                // Only IsSort chips qualify. At this point those are the origin,
                                // the chips right of it and the chips left of it already handled
                                // in this loop.
                                if (dis_x + dis_y < disMin && SmallsByRow[maxCountRow].SmallInfos[f_k].IsSort)
                                {
                                    ref_index = f_k;
                                    disMin = dis_x + dis_y;
                                }
                            }

                            //step1: 用中心行的小料位置 与当前行的小料计算差值
                            long ref_x = (int)(SmallsByRow[maxCountRow].SmallInfos[centreIndex].Column - SmallsByRow[maxCountRow].SmallInfos[ref_index].Column);
                            //step2: 将差值除以补偿值，余数超过一半时进位
                            long xVal = SmallsByRow[maxCountRow].SmallInfos[ref_index].X + (int)ref_x / distanceX;
                            // Same signed rounding as the Y step: with pitch 100 and ref_x -340,
                            // -340 / 100 = -3 and |-340 % 100| = 40 is not above 50, so X =
                            // reference X - 3.
                            if (Math.Abs(ref_x % distanceX) > (distanceX / 2))
                            {
                                if (ref_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                            }


                            long ref_y = (int)(SmallsByRow[maxCountRow].SmallInfos[centreIndex].Row - SmallsByRow[maxCountRow].SmallInfos[ref_index].Row);
                            long yVal = SmallsByRow[maxCountRow].SmallInfos[ref_index].Y + ref_y / distanceY;

                            if (Math.Abs(ref_y % distanceY) > (distanceY / 2))
                            {
                                if (ref_y > 0)
                                    yVal = yVal + 1;
                                else
                                    yVal = yVal - 1;
                            }

                            // The chip now counts as indexed for every later reference search.
                            SmallsByRow[maxCountRow].SmallInfos[centreIndex].X = xVal;
                            SmallsByRow[maxCountRow].SmallInfos[centreIndex].Y = yVal;
                            SmallsByRow[maxCountRow].SmallInfos[centreIndex].IsSort = true;

                            centreIndex--;
                        }




                        //先排符合条件的下边 判断方法： 离 X最大值小料中的 X 根据列坐标来定的 x距离越小，值越大
                        for (int row_d = maxCountRow + 1; row_d <= SmallsByRow.Count; row_d++)
                        {
                            //先根据中心行来确定下面一行
                            // The seed chip of this row is the one closest to any non-repeat
                            // chip in the rows from the centre row down to the row above. The
                            // seed index is kept in mid, and the rest of the row spreads out
                            // from it.
                            mid = 0;
                            // Upper bound on the summed distance for the seed: a chip that is 9999
                            // or more in summed distance from every reference chip cannot become
                            // the seed.
                            double seedDisMin = 9999;
                            // Each non-repeat chip of this row is compared with every non-repeat
                            // chip of the rows from the centre row down to the row directly above.
                            // Those rows were all indexed by earlier passes because rows below are
                            // handled in increasing key.
                            for (int d = 0; d < SmallsByRow[row_d].SmallInfos.Count; d++)
                            {
                                if (SmallsByRow[row_d].SmallInfos[d].IsRepeat) continue;

                                //需求改正向上排，所以这里与中心行
                                for (int c = maxCountRow; c < row_d; c++)
                                {
                                    // The comparison is strict, so among equal distances the first
                                    // pair found wins, which favours the centre row and lower chip
                                    // indices.
                                    for (int d_i = 0; d_i < SmallsByRow[c].SmallInfos.Count; d_i++)
                                    {
                                        if (SmallsByRow[c].SmallInfos[d_i].IsRepeat) continue;

                                        double dis_x = (SmallsByRow[row_d].SmallInfos[d].Column - SmallsByRow[c].SmallInfos[d_i].Column);
                                        double dis_abs_x = Math.Abs(dis_x);
                                        double dis_y = (SmallsByRow[row_d].SmallInfos[d].Row - SmallsByRow[c].SmallInfos[d_i].Row);
                                        double dis_abs_y = Math.Abs(dis_y);

                                        // Each chip that lowers the running minimum gets indices
                                        // on the spot, so earlier candidates of this row also end
                                        // up with X, Y and IsSort set. The spreading loops below
                                        // revisit them.
                                        if (dis_abs_x + dis_abs_y < seedDisMin)
                                        {
                                            seedDisMin = dis_abs_x + dis_abs_y;
                                            mid = d;

                                            // The quotient is computed in floating point and cast
                                            // to int, which truncates toward zero. For dis_x 430
                                            // and pitch 200 that is 2, and 430 % 200 = 30 is not
                                            // above 100, so X = reference X + 2.
                                            long xVal = SmallsByRow[c].SmallInfos[d_i].X + (int)(dis_x / distanceX);
                                            if ((dis_abs_x) % distanceX > (distanceX / 2))
                                            {
                                                if (dis_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                            }

                                            long yVal = SmallsByRow[c].SmallInfos[d_i].Y + (int)(dis_y / distanceY);
                                            if ((dis_abs_y) % distanceY > (distanceY / 2))
                                            {
                                                if (dis_y > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                            }

                                            SmallsByRow[row_d].SmallInfos[d].X = xVal;
                                            SmallsByRow[row_d].SmallInfos[d].Y = yVal;
                                            SmallsByRow[row_d].SmallInfos[d].IsSort = true;
                                        }

                                    }
                                }
                            }

                            // Spreads right from the seed. Every non-repeat chip left of mid_d was
                            // indexed by the seed step or by an earlier turn of this loop.
                            int mid_d = mid + 1;
                            while (mid_d < SmallsByRow[row_d].SmallInfos.Count)
                            {
                                // Repeat chips are neither indexed nor used as references in this
                                // spread.
                                if (SmallsByRow[row_d].SmallInfos[mid_d].IsRepeat)
                                {
                                    mid_d++;
                                    continue;
                                }
                                bool pitchFilter = true;
                                // The first pass (pitchFilter true) accepts only references whose
                                // offset is within 20% of a whole pitch in both axes. With a
                                // pitch of 100, an offset of 215 gives 0.15 and is accepted,
                                // while 250 gives 0.5 and is rejected. If nothing qualifies,
                                // the loop repeats once with the filter off.
                                while (true)
                                {
                                    // Reset for every pass. Because it is compared with squared
                                    // distances, this bound admits only references closer than
                                    // about 31,600.
                                    double disMin = 999999999;
                                    // The in-row left neighbour is tried first, unless it is a
                                    // repeat.
                                    if (!SmallsByRow[row_d].SmallInfos[mid_d - 1].IsRepeat)
                                    {
                                        double ref_dx = (SmallsByRow[row_d].SmallInfos[mid_d].Column - SmallsByRow[row_d].SmallInfos[mid_d - 1].Column);
                                        double ref_dy = (SmallsByRow[row_d].SmallInfos[mid_d].Row - SmallsByRow[row_d].SmallInfos[mid_d - 1].Row);
                                        // Leftover fraction of a pitch: with pitch 100 an offset
                                        // of 290 gives 0.9, which passes as close to three
                                        // pitches.
                                        double ref_mod_x = (Math.Abs(ref_dx) % distanceX) / distanceX;
                                        double ref_mod_y = (Math.Abs(ref_dy) % distanceY) / distanceY;
                                        // The distance here is squared Euclidean, while the seed
                                        // step above uses the sum of absolute offsets.
                                        if (Math.Pow(ref_dx, 2) + Math.Pow(ref_dy, 2) < disMin && (!pitchFilter || ((ref_mod_x <= 0.2 || ref_mod_x >= 0.8) && (ref_mod_y <= 0.2 || ref_mod_y >= 0.8))))
                                        {
                                            disMin = Math.Pow(ref_dx, 2) + Math.Pow(ref_dy, 2);
                                            // Uses the same truncate-then-carry rounding as the
                                            // seed step, taken from the neighbour's indices.
                                            long xVal = SmallsByRow[row_d].SmallInfos[mid_d - 1].X + (int)(ref_dx / distanceX);
                                            if ((Math.Abs(ref_dx)) % distanceX > (distanceX / 2))
                                            {
                                                if (ref_dx > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                            }

                                            long yVal = SmallsByRow[row_d].SmallInfos[mid_d - 1].Y + (int)(ref_dy / distanceY);
                                            if ((Math.Abs(ref_dy)) % distanceY > (distanceY / 2))
                                            {
                                                if (ref_dy > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                            }

                                            SmallsByRow[row_d].SmallInfos[mid_d].X = xVal;
                                            SmallsByRow[row_d].SmallInfos[mid_d].Y = yVal;
                                            SmallsByRow[row_d].SmallInfos[mid_d].IsSort = true;
                                        }

                                    }
                                    // Then every non-repeat chip in the rows from the centre row
                                    // to the row above is tried. One replaces the neighbour's
                                    // result only if it is strictly closer and, in the first pass,
                                    // lies on the pitch grid.
                                    for (int c = maxCountRow; c < row_d; c++)
                                    {
                                        for (int d_i = 0; d_i < SmallsByRow[c].SmallInfos.Count; d_i++)
                                        {
                                            if (SmallsByRow[c].SmallInfos[d_i].IsRepeat) continue;
                                            double dis_x = (SmallsByRow[row_d].SmallInfos[mid_d].Column - SmallsByRow[c].SmallInfos[d_i].Column);
                                            double dis_abs_x = Math.Abs(dis_x);
                                            double dis_y = (SmallsByRow[row_d].SmallInfos[mid_d].Row - SmallsByRow[c].SmallInfos[d_i].Row);
                                            double dis_abs_y = Math.Abs(dis_y);
                                            double mod_x = (dis_abs_x % distanceX) / distanceX;
                                            double mod_y = (dis_abs_y % distanceY) / distanceY;
                                            // This test uses the disMin left by the neighbour
                                            // check, so ties go to the neighbour first and then to
                                            // earlier rows and lower indices.
                                            if (Math.Pow(dis_abs_x, 2) + Math.Pow(dis_abs_y, 2) < disMin && (!pitchFilter || ((mod_x <= 0.2 || mod_x >= 0.8) && (mod_y <= 0.2 || mod_y >= 0.8))))
                                            {
                                                disMin = Math.Pow(dis_abs_x, 2) + Math.Pow(dis_abs_y, 2);
                                                long xVal = SmallsByRow[c].SmallInfos[d_i].X + (int)(dis_x / distanceX);
                                                if ((dis_abs_x) % distanceX > (distanceX / 2))
                                                {
                                                    if (dis_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                                }

                                                long yVal = SmallsByRow[c].SmallInfos[d_i].Y + (int)(dis_y / distanceY);
                                                if ((dis_abs_y) % distanceY > (distanceY / 2))
                                                {
                                                    if (dis_y > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                                }

                                                SmallsByRow[row_d].SmallInfos[mid_d].X = xVal;
                                                SmallsByRow[row_d].SmallInfos[mid_d].Y = yVal;
                                                SmallsByRow[row_d].SmallInfos[mid_d].IsSort = true;
                                            }
                                        }
                                    }
                                    // The loop ends as soon as the chip carries IsSort. A chip
                                    // already marked during the seed search ends here after the
                                    // filtered pass, even if that pass matched nothing.
                                    if (SmallsByRow[row_d].SmallInfos[mid_d].IsSort) break;
                                    pitchFilter = false;
                                }

                                mid_d++;
                            }

                            // Spreads left from the seed toward index 0, using the right neighbour
                            // as the in-row reference.
                            int id_d = mid - 1;
                            while (id_d >= 0)
                            {
                                if (SmallsByRow[row_d].SmallInfos[id_d].IsRepeat)
                                {
                                    id_d--;
                                    continue;
                                }
                                bool pitchFilter = true;
                                while (true)
                                {
                                    double disMin = 999999999;
                                    // The right neighbour id_d + 1 has already been handled: it is
                                    // either the seed or a chip from an earlier turn of this loop.
                                    if (!SmallsByRow[row_d].SmallInfos[id_d + 1].IsRepeat)
                                    {
                                        double ref_dx = (SmallsByRow[row_d].SmallInfos[id_d].Column - SmallsByRow[row_d].SmallInfos[id_d + 1].Column);
                                        double ref_dy = (SmallsByRow[row_d].SmallInfos[id_d].Row - SmallsByRow[row_d].SmallInfos[id_d + 1].Row);
                                        // Absolute offsets are computed again for the filter and
                                        // squared by multiplication; the result equals the Pow
                                        // form used in the other loops.
                                        double ref_abs_x = Math.Abs(SmallsByRow[row_d].SmallInfos[id_d].Column - SmallsByRow[row_d].SmallInfos[id_d + 1].Column);
                                        double ref_abs_y = Math.Abs(SmallsByRow[row_d].SmallInfos[id_d].Row - SmallsByRow[row_d].SmallInfos[id_d + 1].Row);
                                        double ref_mod_x = (ref_abs_x % distanceX) / distanceX;
                                        double ref_mod_y = (ref_abs_y % distanceY) / distanceY;
                                        if (ref_abs_x * ref_abs_x + ref_abs_y * ref_abs_y < disMin && (!pitchFilter || ((ref_mod_x <= 0.2 || ref_mod_x >= 0.8) && (ref_mod_y <= 0.2 || ref_mod_y >= 0.8))))
                                        {
                                            disMin = ref_abs_x * ref_abs_x + ref_abs_y * ref_abs_y;
                                            long xVal = SmallsByRow[row_d].SmallInfos[id_d + 1].X + (int)(ref_dx / distanceX);
                                            if ((Math.Abs(ref_dx)) % distanceX > (distanceX / 2))
                                            {
                                                if (ref_dx > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                            }

                                            long yVal = SmallsByRow[row_d].SmallInfos[id_d + 1].Y + (int)(ref_dy / distanceY);
                                            if ((Math.Abs(ref_dy)) % distanceY > (distanceY / 2))
                                            {
                                                if (ref_dy > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                            }

                                            SmallsByRow[row_d].SmallInfos[id_d].X = xVal;
                                            SmallsByRow[row_d].SmallInfos[id_d].Y = yVal;
                                            SmallsByRow[row_d].SmallInfos[id_d].IsSort = true;

                                        }


                                    }
                                    // The rows from the centre row to the row above are searched
                                    // the same way as in the rightward spread.
                                    for (int c = maxCountRow; c < row_d; c++)
                                    {
                                        for (int d_i = 0; d_i < SmallsByRow[c].SmallInfos.Count; d_i++)
                                        {
                                            if (SmallsByRow[c].SmallInfos[d_i].IsRepeat) continue;
                                            double dis_x = (SmallsByRow[row_d].SmallInfos[id_d].Column - SmallsByRow[c].SmallInfos[d_i].Column);
                                            double dis_abs_x = Math.Abs(dis_x);
                                            double dis_y = (SmallsByRow[row_d].SmallInfos[id_d].Row - SmallsByRow[c].SmallInfos[d_i].Row);
                                            double dis_abs_y = Math.Abs(dis_y);
                                            double mod_x = (dis_abs_x % distanceX) / distanceX;
                                            double mod_y = (dis_abs_y % distanceY) / distanceY;
                                            if (Math.Pow(dis_abs_x, 2) + Math.Pow(dis_abs_y, 2) < disMin && (!pitchFilter || ((mod_x <= 0.2 || mod_x >= 0.8) && (mod_y <= 0.2 || mod_y >= 0.8))))
                                            {
                                                disMin = Math.Pow(dis_abs_x, 2) + Math.Pow(dis_abs_y, 2);
                                                long xVal = SmallsByRow[c].SmallInfos[d_i].X + (int)(dis_x / distanceX);
                                                if ((dis_abs_x) % distanceX > (distanceX / 2))
                                                {
                                                    if (dis_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                                }

                                                long yVal = SmallsByRow[c].SmallInfos[d_i].Y + (int)(dis_y / distanceY);
                                                if ((dis_abs_y) % distanceY > (distanceY / 2))
                                                {
                                                    if (dis_y > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                                }

                                                SmallsByRow[row_d].SmallInfos[id_d].X = xVal;
                                                SmallsByRow[row_d].SmallInfos[id_d].Y = yVal;
                                                SmallsByRow[row_d].SmallInfos[id_d].IsSort = true;
                                            }
                                        }
                                    }

                                    // Leaves after the first pass that indexed the chip; otherwise
                                    // the pass is run again with the filter off.
                                    if (SmallsByRow[row_d].SmallInfos[id_d].IsSort) break;
                                    pitchFilter = false;
                                }


                                id_d--;
                            }

                        }

                        //再往上排
                        for (int row_i = maxCountRow - 1; row_i >= 1; row_i--)
                        {
                            // Seed index for this row above the centre, reset to 0 before the
                            // search.
                            mid = 0;
                            // This one disMin serves first as the seed bound and is then reset for
                            // each pass inside the spreading loops, so the same variable covers
                            // the whole row.
                            double disMin = 9999;
                            for (int row_k = 0; row_k < SmallsByRow[row_i].SmallInfos.Count; row_k++)
                            {
                                if (SmallsByRow[row_i].SmallInfos[row_k].IsRepeat) continue;
                                // References run from the centre row toward this row, over rows
                                // already indexed by this upward pass. With the strict test, ties
                                // favour the centre row because it is visited first.
                                for (int row_k1 = maxCountRow; row_k1 > row_i; row_k1--)
                                {
                                    for (int row_k2 = 0; row_k2 < SmallsByRow[row_k1].SmallInfos.Count; row_k2++)
                                    {
                                        if (SmallsByRow[row_k1].SmallInfos[row_k2].IsRepeat) continue;
                                        double dis_x = (SmallsByRow[row_i].SmallInfos[row_k].Column - SmallsByRow[row_k1].SmallInfos[row_k2].Column);
                                        double dis_abs_x = Math.Abs(dis_x);
                                        double dis_y = (SmallsByRow[row_i].SmallInfos[row_k].Row - SmallsByRow[row_k1].SmallInfos[row_k2].Row);
                                        double dis_abs_y = Math.Abs(dis_y);

                                        // As for the rows below, each improving chip is indexed at
                                        // once, and the last improvement becomes the seed.
                                        if (dis_abs_x + dis_abs_y < disMin)
                                        {
                                            disMin = dis_abs_x + dis_abs_y;
                                            mid = row_k;

                                            //查找对应的坐标

                                            long xVal = SmallsByRow[row_k1].SmallInfos[row_k2].X + (int)(dis_x / distanceX);
                                            if ((dis_abs_x) % distanceX > (distanceX / 2))
                                            {
                                                if (dis_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                            }

                                            long yVal = SmallsByRow[row_k1].SmallInfos[row_k2].Y + (int)(dis_y / distanceY);
                                            if ((dis_abs_y) % distanceY > (distanceY / 2))
                                            {
                                                if (dis_y > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                            }

                                            SmallsByRow[row_i].SmallInfos[row_k].X = xVal;
                                            SmallsByRow[row_i].SmallInfos[row_k].Y = yVal;
                                            SmallsByRow[row_i].SmallInfos[row_k].IsSort = true;
                                        }

                                    }
                                }
                            }



                            // Rightward spread in the row above, with the same two-pass scheme as
                            // for the rows below.
                            int mid_d = mid + 1;
                            while (mid_d < SmallsByRow[row_i].SmallInfos.Count)
                            {
                                if (SmallsByRow[row_i].SmallInfos[mid_d].IsRepeat)
                                {
                                    mid_d++;
                                    continue;
                                }
                                bool pitchFilter = true;
                                while (true)
                                {
                                    // Resets the shared disMin for each pass.
                                    disMin = 999999999;
                                    // The left neighbour comes first, when it is not a repeat.
                                    if (!SmallsByRow[row_i].SmallInfos[mid_d - 1].IsRepeat)
                                    {
                                        double ref_dx = (SmallsByRow[row_i].SmallInfos[mid_d].Column - SmallsByRow[row_i].SmallInfos[mid_d - 1].Column);
                                        double ref_dy = (SmallsByRow[row_i].SmallInfos[mid_d].Row - SmallsByRow[row_i].SmallInfos[mid_d - 1].Row);
                                        // The mod values repeat the absolute offsets inline. With
                                        // pitch 120 and an offset of 250, 10 / 120 is about 0.08,
                                        // so the reference is accepted.
                                        double ref_mod_x = (Math.Abs(SmallsByRow[row_i].SmallInfos[mid_d].Column - SmallsByRow[row_i].SmallInfos[mid_d - 1].Column) % distanceX) / distanceX;
                                        double ref_mod_y = (Math.Abs(SmallsByRow[row_i].SmallInfos[mid_d].Row - SmallsByRow[row_i].SmallInfos[mid_d - 1].Row) % distanceY) / distanceY;
                                        if (Math.Pow(ref_dx, 2.0) + Math.Pow(ref_dy, 2.0) < disMin && (!pitchFilter || ((ref_mod_x <= 0.2 || ref_mod_x >= 0.8) && (ref_mod_y <= 0.2 || ref_mod_y >= 0.8))))
                                        {
                                            disMin = Math.Pow(ref_dx, 2.0) + Math.Pow(ref_dy, 2.0);
                                            long xVal = SmallsByRow[row_i].SmallInfos[mid_d - 1].X + (int)(ref_dx / distanceX);
                                            if ((Math.Abs(ref_dx)) % distanceX > (distanceX / 2))
                                            {
                                                if (ref_dx > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                            }

                                            long yVal = SmallsByRow[row_i].SmallInfos[mid_d - 1].Y + (int)(ref_dy / distanceY);
                                            if ((Math.Abs(ref_dy)) % distanceY > (distanceY / 2))
                                            {
                                                if (ref_dy > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                            }

                                            SmallsByRow[row_i].SmallInfos[mid_d].X = xVal;
                                            SmallsByRow[row_i].SmallInfos[mid_d].Y = yVal;
                                            SmallsByRow[row_i].SmallInfos[mid_d].IsSort = true;
                                        }
                                    }

                                    //直接用上一行排，没有中心排序准确
                                    for (int row_k1 = maxCountRow; row_k1 > row_i; row_k1--)
                                    {
                                        // References come from the rows between this row and the
                                        // centre row, with the centre row first.
                                        for (int row_k2 = 0; row_k2 < SmallsByRow[row_k1].SmallInfos.Count; row_k2++)
                                        {
                                            if (SmallsByRow[row_k1].SmallInfos[row_k2].IsRepeat) continue;
                                            double dis_x = (SmallsByRow[row_i].SmallInfos[mid_d].Column - SmallsByRow[row_k1].SmallInfos[row_k2].Column);
                                            double dis_abs_x = Math.Abs(dis_x);
                                            double dis_y = (SmallsByRow[row_i].SmallInfos[mid_d].Row - SmallsByRow[row_k1].SmallInfos[row_k2].Row);
                                            double dis_abs_y = Math.Abs(dis_y);
                                            double mod_x = (dis_abs_x % distanceX) / distanceX;
                                            double mod_y = (dis_abs_y % distanceY) / distanceY;
                                            if (Math.Pow(dis_abs_x, 2.0) + Math.Pow(dis_abs_y, 2.0) < disMin && (!pitchFilter || ((mod_x <= 0.2 || mod_x >= 0.8) && (mod_y <= 0.2 || mod_y >= 0.8))))
                                            {
                                                disMin = Math.Pow(dis_abs_x, 2.0) + Math.Pow(dis_abs_y, 2.0);
                                                long xVal = SmallsByRow[row_k1].SmallInfos[row_k2].X + (int)(dis_x / distanceX);
                                                if ((dis_abs_x) % distanceX > (distanceX / 2))
                                                {
                                                    if (dis_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                                }

                                                long yVal = SmallsByRow[row_k1].SmallInfos[row_k2].Y + (int)(dis_y / distanceY);
                                                if ((dis_abs_y) % distanceY > (distanceY / 2))
                                                {
                                                    if (dis_y > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                                }

                                                SmallsByRow[row_i].SmallInfos[mid_d].X = xVal;
                                                SmallsByRow[row_i].SmallInfos[mid_d].Y = yVal;
                                                SmallsByRow[row_i].SmallInfos[mid_d].IsSort = true;
                                            }

                                        }
                                    }

                                    // Ends once the chip is indexed; otherwise the pass repeats
                                    // without the filter.
                                    if (SmallsByRow[row_i].SmallInfos[mid_d].IsSort) break;
                                    pitchFilter = false;
                                }
                                mid_d++;
                            }

                            // Leftward spread from the seed to index 0, with the right neighbour
                            // as the in-row reference.
                            int mid_d1 = mid - 1;
                            while (mid_d1 >= 0)
                            {
                                if (SmallsByRow[row_i].SmallInfos[mid_d1].IsRepeat)
                                {
                                    mid_d1--;
                                    continue;
                                }
                                bool pitchFilter = true;
                                while (true)
                                {
                                    disMin = 999999999;

                                    if (!SmallsByRow[row_i].SmallInfos[mid_d1 + 1].IsRepeat)
                                    {
                                        double ref_dx = (SmallsByRow[row_i].SmallInfos[mid_d1].Column - SmallsByRow[row_i].SmallInfos[mid_d1 + 1].Column);
                                        double ref_dy = (SmallsByRow[row_i].SmallInfos[mid_d1].Row - SmallsByRow[row_i].SmallInfos[mid_d1 + 1].Row);
                                        double ref_mod_x = (Math.Abs(SmallsByRow[row_i].SmallInfos[mid_d1].Column - SmallsByRow[row_i].SmallInfos[mid_d1 + 1].Column) % distanceX) / distanceX;
                                        double ref_mod_y = (Math.Abs(SmallsByRow[row_i].SmallInfos[mid_d1].Row - SmallsByRow[row_i].SmallInfos[mid_d1 + 1].Row) % distanceY) / distanceY;
                                        if (Math.Pow(ref_dx, 2.0) + Math.Pow(ref_dy, 2.0) < disMin && (!pitchFilter || ((ref_mod_x <= 0.2 || ref_mod_x >= 0.8) && (ref_mod_y <= 0.2 || ref_mod_y >= 0.8))))
                                        {
                                            disMin = Math.Pow(ref_dx, 2.0) + Math.Pow(ref_dy, 2.0);
                                            // ref_dx is negative when moving left: -310 with pitch
                                            // 100 gives (int)(-3.1) = -3 and a remainder of 10, so
                                            // X = neighbour X - 3.
                                            long xVal =
                                                SmallsByRow[row_i].SmallInfos[mid_d1 + 1].X +
                                                      (int)(ref_dx / distanceX);
                                            if ((Math.Abs(ref_dx)) % distanceX > (distanceX / 2))
                                            {
                                                if (ref_dx > 0) xVal++; else xVal--;
                                            }

                                            long yVal = SmallsByRow[row_i].SmallInfos[mid_d1 + 1].Y + (int)(ref_dy / distanceY);
                                            if ((Math.Abs(ref_dy)) % distanceY > (distanceY / 2))
                                            {
                                                if (ref_dy > 0) yVal++; else yVal--;
                                            }

                                            SmallsByRow[row_i].SmallInfos[mid_d1].X = xVal;
                                            SmallsByRow[row_i].SmallInfos[mid_d1].Y = yVal;
                                            SmallsByRow[row_i].SmallInfos[mid_d1].IsSort = true;
                                        }
                                    }

                                    // Then the rows between this row and the centre row are
                                    // searched, and the nearest qualifying chip wins.
                                    for (int row_k1 = maxCountRow; row_k1 > row_i; row_k1--)
                                    {
                                        for (int row_k2 = 0; row_k2 < SmallsByRow[row_k1].SmallInfos.Count; row_k2++)
                                        {
                                            if (SmallsByRow[row_k1].SmallInfos[row_k2].IsRepeat) continue;

                                            double dis_x = (SmallsByRow[row_i].SmallInfos[mid_d1].Column - SmallsByRow[row_k1].SmallInfos[row_k2].Column);
                                            double dis_abs_x = Math.Abs(dis_x);
                                            double dis_y = (SmallsByRow[row_i].SmallInfos[mid_d1].Row - SmallsByRow[row_k1].SmallInfos[row_k2].Row);
                                            double dis_abs_y = Math.Abs(dis_y);
                                            double mod_x = (dis_abs_x % distanceX) / distanceX;
                                            double mod_y = (dis_abs_y % distanceY) / distanceY;
                                            if (Math.Pow(dis_abs_x, 2.0) + Math.Pow(dis_abs_y, 2.0) < disMin && (!pitchFilter || ((mod_x <= 0.2 || mod_x >= 0.8) && (mod_y <= 0.2 || mod_y >= 0.8))))
                                            {
                                                disMin = Math.Pow(dis_abs_x, 2.0) + Math.Pow(dis_abs_y, 2.0);
                                                long xVal = SmallsByRow[row_k1].SmallInfos[row_k2].X + (int)(dis_x / distanceX);
                                                if ((dis_abs_x) % distanceX > (distanceX / 2))
                                                {
                                                    if (dis_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                                }

                                                long yVal = SmallsByRow[row_k1].SmallInfos[row_k2].Y + (int)(dis_y / distanceY);
                                                if ((dis_abs_y) % distanceY > (distanceY / 2))
                                                {
                                                    if (dis_y > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                                }

                                                SmallsByRow[row_i].SmallInfos[mid_d1].X = xVal;
                                                SmallsByRow[row_i].SmallInfos[mid_d1].Y = yVal;
                                                SmallsByRow[row_i].SmallInfos[mid_d1].IsSort = true;
                                            }
                                        }
                                    }
                                    if (SmallsByRow[row_i].SmallInfos[mid_d1].IsSort) break;
                                    pitchFilter = false;
                                }


                                mid_d1--;
                            }

                        }
                        // The gap check runs only when the product enables it. It reads the
                        // indices just assigned, so it has to follow the passes above.
                        if (CurrProduct != null && CurrProduct.SBEnabled)
                        {
                            // Every non-repeat chip in every row is visited, so each adjacent pair
                            // is measured twice, once from each side.
                            for (int Xrow = 1; Xrow <= SmallsByRow.Count; Xrow++)
                            {
                                for (int Smallindex = 0; Smallindex < SmallsByRow[Xrow].SmallInfos.Count; Smallindex++)
                                {
                                    var block = SmallsByRow[Xrow].SmallInfos[Smallindex];
                                    if (block.IsRepeat) continue;
                                    // Neighbours are looked up by grid index, one step left,
                                    // right, up and down.
                                    long Leftx = block.X - 1;
                                    long Rightx = block.X + 1;
                                    long upy = block.Y - 1;
                                    long downy = block.Y + 1;
                                    // GetSmall scans all rows for each lookup, so this pass costs
                                    // about four full scans per chip.
                                    var Lefts = GetSmall(Leftx, block.Y);

                                    if (Lefts != null)
                                    {
                                        // Centre-to-centre distance minus the chip width gives the
                                        // gap between two chips. Columns 1000 and 1105 with
                                        // WaferWidth 100 give 5, and with SBDisX 10 both chips are
                                        // flagged.
                                        int dis = (int)Math.Abs(block.Column - Lefts.Column) - CurrProduct.WaferWidth;
                                        block.LeftDis = dis;
                                        // Both chips of the pair receive the flag and the defect
                                        // id, so a chip can be flagged from a neighbour visited
                                        // before or after it.
                                        if (dis < CurrProduct.SBDisX)
                                        {
                                            block.defectID = CurrProduct.ShuangBaoID();
                                            block.IsSB = true;
                                            Lefts.IsSB = true;
                                            Lefts.defectID = CurrProduct.ShuangBaoID();
                                        }

                                    }

                                    var Rights = GetSmall(Rightx, block.Y);

                                    if (Rights != null)
                                    {
                                        // The distance is cast to int before the width is
                                        // subtracted, as on the left side, and is then stored in
                                        // RightDis as a double.
                                        double dis = (int)Math.Abs(block.Column - Rights.Column) - CurrProduct.WaferWidth;
                                        block.RightDis = dis;
                                        if (dis < CurrProduct.SBDisX)
                                        {
                                            block.defectID = CurrProduct.ShuangBaoID();
                                            block.IsSB = true;
                                            Rights.IsSB = true;
                                            Rights.defectID = CurrProduct.ShuangBaoID();
                                        }

                                    }
                                    // Vertical neighbours use the row distance, WaferHeight and
                                    // SBDisY instead.
                                    var Ups = GetSmall(block.X, upy);
                                    if (Ups != null)
                                    {

                                        // For rows 2000 and 2185 with WaferHeight 180 the gap is
                                        // 5.
                                        double dis = (int)Math.Abs(block.Row - Ups.Row) - CurrProduct.WaferHeight;
                                        block.UpDis = dis;
                                        if (dis < CurrProduct.SBDisY)
                                        {
                                            block.defectID = CurrProduct.ShuangBaoID();
                                            block.IsSB = true;
                                            Ups.IsSB = true;
                                            Ups.defectID = CurrProduct.ShuangBaoID();
                                        }
                                    }


                                    // Downward neighbour, measured by the same rule as the upward
                                    // one.
                                    var Downs = GetSmall(block.X, downy);
                                    if (Downs != null)
                                    {


                                        double dis = (int)Math.Abs(block.Row - Downs.Row) - CurrProduct.WaferHeight;
                                        block.DownDis = dis;
                                        if (dis < CurrProduct.SBDisY)
                                        {
                                            block.defectID = CurrProduct.ShuangBaoID();
                                            block.IsSB = true;
                                            Downs.IsSB = true;
                                            Downs.defectID = CurrProduct.ShuangBaoID();
                                        }
                                    }
                                }


                            }


                        }




                    }


                }

            }


            catch (Exception ex)
            {
                // The exception is logged and swallowed. Indices assigned before the failure stay
                // on the chips, and the rest keep their old values.
                AppLog.Error("Excute Sort Error:" + ex.ToString());
            }
            finally
            {
                // Runs both on success and after a logged error, so a caller waiting for 2 also
                // sees a failed sort finish.
                this.SortStatus = 2;
            }

            // Raised outside the try block, so an exception thrown by a handler reaches the caller
            // of the sort.
            if (this.SortDoneEvent != null)
            {
                this.SortDoneEvent(this);
            }

            AppLog.Debug("计算坐标耗时:" + timed.GetTime().ToString());

        }

        /// <summary>
        /// Assigns grid indices and gap flags by the same steps as ExcuteSortEx, step for step,
        /// with the same status update and event at the end.
        /// </summary>
        public void ExcuteSort()
        {
            // As in ExcuteSortEx, these reads happen before the try block, so a null CurrProduct
            // escapes uncaught.
            int distanceY = CurrProduct.DistanceY;
            int distanceX = CurrProduct.DistanceX;
            TimeCount timed = new TimeCount();
            timed.Reset();
            try
            {
                // No rows means no indices, but the status update and the event still follow.
                if (SmallsByRow != null && SmallsByRow.Count > 0)
                {
                    if (IsCenter)//大图中有中心
                    {
                        //步骤一: 找到X最大值 设为原点
                        //步骤二: 根据原点往左排序，计算左边小结构的X      
                        //步骤三: 根据X最大值往右排序 计算右边小结构的X        
                        //步骤四: 根据原点往上排序 计算上边小结构的X  
                        //步骤五: 根据原点上排序 计算上边小结构的Y    
                        //步骤六: 往下排序 计算下边小结构的Y  
                        //步骤七: 往上排序 计算左边小结构的X ,从原点下边开始小结构 
                        //步骤八: 往右边计算X

                        //找到X最大值 设为原点
                        int maxCountRow = 1,
                                 maxCount = 0;
                        // Chooses the row with the most chips as the centre row, taking the lowest
                        // key on a tie.
                        for (int i = 1; i <= SmallsByRow.Count; i++)
                        {
                            if (SmallsByRow[i].SmallInfos.Count > maxCount)
                            {
                                maxCountRow = i;
                                maxCount = SmallsByRow[i].SmallInfos.Count;
                            }
                        }


                        //找到最大个数，选择中间的设为原点
                        int mid = maxCount / 2;
                        // Places the origin at index maxCount / 2, for example index 3 for 7
                        // chips.
                        SmallsByRow[maxCountRow].SmallInfos[mid].X = 0;
                        SmallsByRow[maxCountRow].SmallInfos[mid].Y = 0;
                        SmallsByRow[maxCountRow].SmallInfos[mid].IsSort = true;

                        //先排符合条件的小料右边 判断方法： 离 X最大值小料中的 X 根据列坐标来定的 x距离越小，值越大
                        int centreIndex = mid + 1;
                        // Right of the origin, each chip references the nearest indexed chip
                        // between mid and itself.
                        while (centreIndex < SmallsByRow[maxCountRow].SmallInfos.Count)
                        {
                            if (SmallsByRow[maxCountRow].SmallInfos[centreIndex].IsRepeat)
                            {
                                centreIndex++;
                                continue;
                            }
                            int refer_index = centreIndex - 1;

                            double disMin = 99999999;
                            for (int f_k = mid; f_k <= centreIndex - 1; f_k++)
                            {
                                if (SmallsByRow[maxCountRow].SmallInfos[f_k].IsRepeat) continue;
                                double dis_x = Math.Abs(SmallsByRow[maxCountRow].SmallInfos[f_k].Column - SmallsByRow[maxCountRow].SmallInfos[centreIndex].Column);
                                double dis_y = Math.Abs(SmallsByRow[maxCountRow].SmallInfos[f_k].Row - SmallsByRow[maxCountRow].SmallInfos[centreIndex].Row);
                                if (dis_x + dis_y < disMin)
                                {
                                    refer_index = f_k;
                                    disMin = dis_x + dis_y;
                                }
                            }

                            //以refer_index为参考 ，计算相应的X值 和 Y值
                            long xVal = SmallsByRow[maxCountRow].SmallInfos[refer_index].X + (int)(SmallsByRow[maxCountRow].SmallInfos[centreIndex].Column - SmallsByRow[maxCountRow].SmallInfos[refer_index].Column) / distanceX;
                            // Column carry: an offset of 149 with pitch 100 gives 1 with a
                            // remainder of 49, which is not above 50, so X rises by 1.
                            if ((SmallsByRow[maxCountRow].SmallInfos[centreIndex].Column - SmallsByRow[maxCountRow].SmallInfos[refer_index].Column) % distanceX > (distanceX / 2))
                                xVal = xVal + 1;

                            // Row carry with sign: ysub 95 and pitch 60 give 95 / 60 = 1 with a
                            // remainder of 35 > 30, so Y rises by 2.
                            long ysub = (int)(SmallsByRow[maxCountRow].SmallInfos[centreIndex].Row - SmallsByRow[maxCountRow].SmallInfos[refer_index].Row);
                            long yVal = SmallsByRow[maxCountRow].SmallInfos[refer_index].Y + ysub / distanceY;
                            if (Math.Abs(ysub % distanceY) > (distanceY / 2))
                            {
                                if (ysub > 0)
                                    yVal = yVal + 1;
                                else
                                    yVal = yVal - 1;
                            }



                            SmallsByRow[maxCountRow].SmallInfos[centreIndex].X = xVal;
                            SmallsByRow[maxCountRow].SmallInfos[centreIndex].Y = yVal;
                            SmallsByRow[maxCountRow].SmallInfos[centreIndex].IsSort = true;

                            centreIndex++;
                        }

                        //然后排符合条件的小料左边，判断方法：大于地一排的X
                        centreIndex = mid - 1;
                        // Left of the origin, each chip references the nearest IsSort chip
                        // anywhere in the centre row.
                        while (centreIndex >= 0)
                        {
                            if (SmallsByRow[maxCountRow].SmallInfos[centreIndex].IsRepeat)
                            {
                                centreIndex--;
                                continue;
                            }

                            int ref_index = centreIndex + 1;

                            double disMin = 99999999;
                            // Candidates are limited to non-repeat chips that already carry
                            // IsSort.
                            for (int f_k = 0; f_k < SmallsByRow[maxCountRow].SmallInfos.Count; f_k++)
                            {
                                if (SmallsByRow[maxCountRow].SmallInfos[f_k].IsRepeat) continue;
                                double dis_x = Math.Abs(SmallsByRow[maxCountRow].SmallInfos[f_k].Column - SmallsByRow[maxCountRow].SmallInfos[centreIndex].Column);
                                double dis_y = Math.Abs(SmallsByRow[maxCountRow].SmallInfos[f_k].Row - SmallsByRow[maxCountRow].SmallInfos[centreIndex].Row);
                                if (dis_x + dis_y < disMin && SmallsByRow[maxCountRow].SmallInfos[f_k].IsSort)
                                {
                                    ref_index = f_k;
                                    disMin = dis_x + dis_y;
                                }
                            }

                            //step1: 用中心行的小料位置 与当前行的小料计算差值
                            long ref_x = (int)(SmallsByRow[maxCountRow].SmallInfos[centreIndex].Column - SmallsByRow[maxCountRow].SmallInfos[ref_index].Column);
                            //step2: 将差值除以补偿值，余数超过一半时进位
                            long xVal = SmallsByRow[maxCountRow].SmallInfos[ref_index].X + (int)ref_x / distanceX;
                            // Rounds away from the reference when more than half a pitch is left
                            // over.
                            if (Math.Abs(ref_x % distanceX) > (distanceX / 2))
                            {
                                if (ref_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                            }


                            long ref_y = (int)(SmallsByRow[maxCountRow].SmallInfos[centreIndex].Row - SmallsByRow[maxCountRow].SmallInfos[ref_index].Row);
                            long yVal = SmallsByRow[maxCountRow].SmallInfos[ref_index].Y + ref_y / distanceY;

                            if (Math.Abs(ref_y % distanceY) > (distanceY / 2))
                            {
                                if (ref_y > 0)
                                    yVal = yVal + 1;
                                else
                                    yVal = yVal - 1;
                            }

                            SmallsByRow[maxCountRow].SmallInfos[centreIndex].X = xVal;
                            SmallsByRow[maxCountRow].SmallInfos[centreIndex].Y = yVal;
                            SmallsByRow[maxCountRow].SmallInfos[centreIndex].IsSort = true;

                            centreIndex--;
                        }




                        //先排符合条件的下边 判断方法： 离 X最大值小料中的 X 根据列坐标来定的 x距离越小，值越大
                        for (int row_d = maxCountRow + 1; row_d <= SmallsByRow.Count; row_d++)
                        {
                            //先根据中心行来确定下面一行
                            mid = 0;
                            // Seed search for a row below the centre, bounded by a summed distance
                            // of 9999.
                            double seedDisMin = 9999;
                            for (int d = 0; d < SmallsByRow[row_d].SmallInfos.Count; d++)
                            {
                                if (SmallsByRow[row_d].SmallInfos[d].IsRepeat) continue;

                                //需求改正向上排，所以这里与中心行
                                for (int c = maxCountRow; c < row_d; c++)
                                {
                                    // References are the non-repeat chips from the centre row down
                                    // to the row above.
                                    for (int d_i = 0; d_i < SmallsByRow[c].SmallInfos.Count; d_i++)
                                    {
                                        if (SmallsByRow[c].SmallInfos[d_i].IsRepeat) continue;

                                        double dis_x = (SmallsByRow[row_d].SmallInfos[d].Column - SmallsByRow[c].SmallInfos[d_i].Column);
                                        double dis_abs_x = Math.Abs(dis_x);
                                        double dis_y = (SmallsByRow[row_d].SmallInfos[d].Row - SmallsByRow[c].SmallInfos[d_i].Row);
                                        double dis_abs_y = Math.Abs(dis_y);

                                        // The last chip to lower the running minimum becomes the
                                        // seed mid.
                                        if (dis_abs_x + dis_abs_y < seedDisMin)
                                        {
                                            seedDisMin = dis_abs_x + dis_abs_y;
                                            mid = d;

                                            long xVal = SmallsByRow[c].SmallInfos[d_i].X + (int)(dis_x / distanceX);
                                            if ((dis_abs_x) % distanceX > (distanceX / 2))
                                            {
                                                if (dis_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                            }

                                            long yVal = SmallsByRow[c].SmallInfos[d_i].Y + (int)(dis_y / distanceY);
                                            if ((dis_abs_y) % distanceY > (distanceY / 2))
                                            {
                                                if (dis_y > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                            }

                                            SmallsByRow[row_d].SmallInfos[d].X = xVal;
                                            SmallsByRow[row_d].SmallInfos[d].Y = yVal;
                                            SmallsByRow[row_d].SmallInfos[d].IsSort = true;
                                        }

                                    }
                                }
                            }

                            // Rightward spread from the seed in the row below.
                            int mid_d = mid + 1;
                            while (mid_d < SmallsByRow[row_d].SmallInfos.Count)
                            {
                                if (SmallsByRow[row_d].SmallInfos[mid_d].IsRepeat)
                                {
                                    mid_d++;
                                    continue;
                                }
                                // The first pass accepts only references that sit close to a whole
                                // number of pitches away.
                                bool pitchFilter = true;
                                while (true)
                                {
                                    double disMin = 999999999;
                                    if (!SmallsByRow[row_d].SmallInfos[mid_d - 1].IsRepeat)
                                    {
                                        double ref_dx = (SmallsByRow[row_d].SmallInfos[mid_d].Column - SmallsByRow[row_d].SmallInfos[mid_d - 1].Column);
                                        double ref_dy = (SmallsByRow[row_d].SmallInfos[mid_d].Row - SmallsByRow[row_d].SmallInfos[mid_d - 1].Row);
                                        double ref_mod_x = (Math.Abs(ref_dx) % distanceX) / distanceX;
                                        double ref_mod_y = (Math.Abs(ref_dy) % distanceY) / distanceY;
                                        // Squared distance and pitch test for the in-row left
                                        // neighbour.
                                        if (Math.Pow(ref_dx, 2) + Math.Pow(ref_dy, 2) < disMin && (!pitchFilter || ((ref_mod_x <= 0.2 || ref_mod_x >= 0.8) && (ref_mod_y <= 0.2 || ref_mod_y >= 0.8))))
                                        {
                                            disMin = Math.Pow(ref_dx, 2) + Math.Pow(ref_dy, 2);
                                            long xVal = SmallsByRow[row_d].SmallInfos[mid_d - 1].X + (int)(ref_dx / distanceX);
                                            if ((Math.Abs(ref_dx)) % distanceX > (distanceX / 2))
                                            {
                                                if (ref_dx > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                            }

                                            long yVal = SmallsByRow[row_d].SmallInfos[mid_d - 1].Y + (int)(ref_dy / distanceY);
                                            if ((Math.Abs(ref_dy)) % distanceY > (distanceY / 2))
                                            {
                                                if (ref_dy > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                            }

                                            SmallsByRow[row_d].SmallInfos[mid_d].X = xVal;
                                            SmallsByRow[row_d].SmallInfos[mid_d].Y = yVal;
                                            SmallsByRow[row_d].SmallInfos[mid_d].IsSort = true;
                                        }

                                    }
                                    // Cross-row references win only when strictly closer than the
                                    // best so far.
                                    for (int c = maxCountRow; c < row_d; c++)
                                    {
                                        for (int d_i = 0; d_i < SmallsByRow[c].SmallInfos.Count; d_i++)
                                        {
                                            if (SmallsByRow[c].SmallInfos[d_i].IsRepeat) continue;
                                            double dis_x = (SmallsByRow[row_d].SmallInfos[mid_d].Column - SmallsByRow[c].SmallInfos[d_i].Column);
                                            double dis_abs_x = Math.Abs(dis_x);
                                            double dis_y = (SmallsByRow[row_d].SmallInfos[mid_d].Row - SmallsByRow[c].SmallInfos[d_i].Row);
                                            double dis_abs_y = Math.Abs(dis_y);
                                            double mod_x = (dis_abs_x % distanceX) / distanceX;
                                            double mod_y = (dis_abs_y % distanceY) / distanceY;
                                            if (Math.Pow(dis_abs_x, 2) + Math.Pow(dis_abs_y, 2) < disMin && (!pitchFilter || ((mod_x <= 0.2 || mod_x >= 0.8) && (mod_y <= 0.2 || mod_y >= 0.8))))
                                            {
                                                disMin = Math.Pow(dis_abs_x, 2) + Math.Pow(dis_abs_y, 2);
                                                long xVal = SmallsByRow[c].SmallInfos[d_i].X + (int)(dis_x / distanceX);
                                                if ((dis_abs_x) % distanceX > (distanceX / 2))
                                                {
                                                    if (dis_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                                }

                                                long yVal = SmallsByRow[c].SmallInfos[d_i].Y + (int)(dis_y / distanceY);
                                                if ((dis_abs_y) % distanceY > (distanceY / 2))
                                                {
                                                    if (dis_y > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                                }

                                                SmallsByRow[row_d].SmallInfos[mid_d].X = xVal;
                                                SmallsByRow[row_d].SmallInfos[mid_d].Y = yVal;
                                                SmallsByRow[row_d].SmallInfos[mid_d].IsSort = true;
                                            }
                                        }
                                    }
                                    // Leaves once the chip is indexed; otherwise it retries with
                                    // pitchFilter false.
                                    if (SmallsByRow[row_d].SmallInfos[mid_d].IsSort) break;
                                    pitchFilter = false;
                                }

                                mid_d++;
                            }

                            // Leftward spread from the seed in the row below.
                            int id_d = mid - 1;
                            while (id_d >= 0)
                            {
                                if (SmallsByRow[row_d].SmallInfos[id_d].IsRepeat)
                                {
                                    id_d--;
                                    continue;
                                }
                                bool pitchFilter = true;
                                while (true)
                                {
                                    double disMin = 999999999;
                                    if (!SmallsByRow[row_d].SmallInfos[id_d + 1].IsRepeat)
                                    {
                                        double ref_dx = (SmallsByRow[row_d].SmallInfos[id_d].Column - SmallsByRow[row_d].SmallInfos[id_d + 1].Column);
                                        double ref_dy = (SmallsByRow[row_d].SmallInfos[id_d].Row - SmallsByRow[row_d].SmallInfos[id_d + 1].Row);
                                        double ref_abs_x = Math.Abs(SmallsByRow[row_d].SmallInfos[id_d].Column - SmallsByRow[row_d].SmallInfos[id_d + 1].Column);
                                        double ref_abs_y = Math.Abs(SmallsByRow[row_d].SmallInfos[id_d].Row - SmallsByRow[row_d].SmallInfos[id_d + 1].Row);
                                        double ref_mod_x = (ref_abs_x % distanceX) / distanceX;
                                        double ref_mod_y = (ref_abs_y % distanceY) / distanceY;
                                        // Pitch test on the absolute offsets to the right
                                        // neighbour.
                                        if (ref_abs_x * ref_abs_x + ref_abs_y * ref_abs_y < disMin && (!pitchFilter || ((ref_mod_x <= 0.2 || ref_mod_x >= 0.8) && (ref_mod_y <= 0.2 || ref_mod_y >= 0.8))))
                                        {
                                            disMin = ref_abs_x * ref_abs_x + ref_abs_y * ref_abs_y;
                                            long xVal = SmallsByRow[row_d].SmallInfos[id_d + 1].X + (int)(ref_dx / distanceX);
                                            if ((Math.Abs(ref_dx)) % distanceX > (distanceX / 2))
                                            {
                                                if (ref_dx > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                            }

                                            long yVal = SmallsByRow[row_d].SmallInfos[id_d + 1].Y + (int)(ref_dy / distanceY);
                                            if ((Math.Abs(ref_dy)) % distanceY > (distanceY / 2))
                                            {
                                                if (ref_dy > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                            }

                                            SmallsByRow[row_d].SmallInfos[id_d].X = xVal;
                                            SmallsByRow[row_d].SmallInfos[id_d].Y = yVal;
                                            SmallsByRow[row_d].SmallInfos[id_d].IsSort = true;

                                        }


                                    }
                                    // Same cross-row search as in the rightward spread.
                                    for (int c = maxCountRow; c < row_d; c++)
                                    {
                                        for (int d_i = 0; d_i < SmallsByRow[c].SmallInfos.Count; d_i++)
                                        {
                                            if (SmallsByRow[c].SmallInfos[d_i].IsRepeat) continue;
                                            double dis_x = (SmallsByRow[row_d].SmallInfos[id_d].Column - SmallsByRow[c].SmallInfos[d_i].Column);
                                            double dis_abs_x = Math.Abs(dis_x);
                                            double dis_y = (SmallsByRow[row_d].SmallInfos[id_d].Row - SmallsByRow[c].SmallInfos[d_i].Row);
                                            double dis_abs_y = Math.Abs(dis_y);
                                            double mod_x = (dis_abs_x % distanceX) / distanceX;
                                            double mod_y = (dis_abs_y % distanceY) / distanceY;
                                            if (Math.Pow(dis_abs_x, 2) + Math.Pow(dis_abs_y, 2) < disMin && (!pitchFilter || ((mod_x <= 0.2 || mod_x >= 0.8) && (mod_y <= 0.2 || mod_y >= 0.8))))
                                            {
                                                disMin = Math.Pow(dis_abs_x, 2) + Math.Pow(dis_abs_y, 2);
                                                long xVal = SmallsByRow[c].SmallInfos[d_i].X + (int)(dis_x / distanceX);
                                                if ((dis_abs_x) % distanceX > (distanceX / 2))
                                                {
                                                    if (dis_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                                }

                                                long yVal = SmallsByRow[c].SmallInfos[d_i].Y + (int)(dis_y / distanceY);
                                                if ((dis_abs_y) % distanceY > (distanceY / 2))
                                                {
                                                    if (dis_y > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                                }

                                                SmallsByRow[row_d].SmallInfos[id_d].X = xVal;
                                                SmallsByRow[row_d].SmallInfos[id_d].Y = yVal;
                                                SmallsByRow[row_d].SmallInfos[id_d].IsSort = true;
                                            }
                                        }
                                    }

                                    if (SmallsByRow[row_d].SmallInfos[id_d].IsSort) break;
                                    pitchFilter = false;
                                }


                                id_d--;
                            }

                        }

                        //再往上排
                        for (int row_i = maxCountRow - 1; row_i >= 1; row_i--)
                        {
                            // Seed for a row above the centre; these rows are handled from the
                            // centre outward, in decreasing key.
                            mid = 0;
                            double disMin = 9999;
                            for (int row_k = 0; row_k < SmallsByRow[row_i].SmallInfos.Count; row_k++)
                            {
                                if (SmallsByRow[row_i].SmallInfos[row_k].IsRepeat) continue;
                                // References run from the centre row back to the row just below
                                // this one.
                                for (int row_k1 = maxCountRow; row_k1 > row_i; row_k1--)
                                {
                                    for (int row_k2 = 0; row_k2 < SmallsByRow[row_k1].SmallInfos.Count; row_k2++)
                                    {
                                        if (SmallsByRow[row_k1].SmallInfos[row_k2].IsRepeat) continue;
                                        double dis_x = (SmallsByRow[row_i].SmallInfos[row_k].Column - SmallsByRow[row_k1].SmallInfos[row_k2].Column);
                                        double dis_abs_x = Math.Abs(dis_x);
                                        double dis_y = (SmallsByRow[row_i].SmallInfos[row_k].Row - SmallsByRow[row_k1].SmallInfos[row_k2].Row);
                                        double dis_abs_y = Math.Abs(dis_y);

                                        if (dis_abs_x + dis_abs_y < disMin)
                                        {
                                            disMin = dis_abs_x + dis_abs_y;
                                            mid = row_k;

                                            //查找对应的坐标

                                            long xVal = SmallsByRow[row_k1].SmallInfos[row_k2].X + (int)(dis_x / distanceX);
                                            if ((dis_abs_x) % distanceX > (distanceX / 2))
                                            {
                                                if (dis_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                            }

                                            long yVal = SmallsByRow[row_k1].SmallInfos[row_k2].Y + (int)(dis_y / distanceY);
                                            if ((dis_abs_y) % distanceY > (distanceY / 2))
                                            {
                                                if (dis_y > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                            }

                                            SmallsByRow[row_i].SmallInfos[row_k].X = xVal;
                                            SmallsByRow[row_i].SmallInfos[row_k].Y = yVal;
                                            SmallsByRow[row_i].SmallInfos[row_k].IsSort = true;
                                        }

                                    }
                                }
                            }



                            // Rightward spread in the row above.
                            int mid_d = mid + 1;
                            while (mid_d < SmallsByRow[row_i].SmallInfos.Count)
                            {
                                if (SmallsByRow[row_i].SmallInfos[mid_d].IsRepeat)
                                {
                                    mid_d++;
                                    continue;
                                }
                                bool pitchFilter = true;
                                while (true)
                                {
                                    // Resets the row-level disMin for each pass.
                                    disMin = 999999999;
                                    if (!SmallsByRow[row_i].SmallInfos[mid_d - 1].IsRepeat)
                                    {
                                        double ref_dx = (SmallsByRow[row_i].SmallInfos[mid_d].Column - SmallsByRow[row_i].SmallInfos[mid_d - 1].Column);
                                        double ref_dy = (SmallsByRow[row_i].SmallInfos[mid_d].Row - SmallsByRow[row_i].SmallInfos[mid_d - 1].Row);
                                        double ref_mod_x = (Math.Abs(SmallsByRow[row_i].SmallInfos[mid_d].Column - SmallsByRow[row_i].SmallInfos[mid_d - 1].Column) % distanceX) / distanceX;
                                        double ref_mod_y = (Math.Abs(SmallsByRow[row_i].SmallInfos[mid_d].Row - SmallsByRow[row_i].SmallInfos[mid_d - 1].Row) % distanceY) / distanceY;
                                        if (Math.Pow(ref_dx, 2.0) + Math.Pow(ref_dy, 2.0) < disMin && (!pitchFilter || ((ref_mod_x <= 0.2 || ref_mod_x >= 0.8) && (ref_mod_y <= 0.2 || ref_mod_y >= 0.8))))
                                        {
                                            disMin = Math.Pow(ref_dx, 2.0) + Math.Pow(ref_dy, 2.0);
                                            long xVal = SmallsByRow[row_i].SmallInfos[mid_d - 1].X + (int)(ref_dx / distanceX);
                                            if ((Math.Abs(ref_dx)) % distanceX > (distanceX / 2))
                                            {
                                                if (ref_dx > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                            }

                                            long yVal = SmallsByRow[row_i].SmallInfos[mid_d - 1].Y + (int)(ref_dy / distanceY);
                                            if ((Math.Abs(ref_dy)) % distanceY > (distanceY / 2))
                                            {
                                                if (ref_dy > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                            }

                                            SmallsByRow[row_i].SmallInfos[mid_d].X = xVal;
                                            SmallsByRow[row_i].SmallInfos[mid_d].Y = yVal;
                                            SmallsByRow[row_i].SmallInfos[mid_d].IsSort = true;
                                        }
                                    }

                                    //直接用上一行排，没有中心排序准确
                                    for (int row_k1 = maxCountRow; row_k1 > row_i; row_k1--)
                                    {
                                        // Cross-row search over the rows between this row and the
                                        // centre.
                                        for (int row_k2 = 0; row_k2 < SmallsByRow[row_k1].SmallInfos.Count; row_k2++)
                                        {
                                            if (SmallsByRow[row_k1].SmallInfos[row_k2].IsRepeat) continue;
                                            double dis_x = (SmallsByRow[row_i].SmallInfos[mid_d].Column - SmallsByRow[row_k1].SmallInfos[row_k2].Column);
                                            double dis_abs_x = Math.Abs(dis_x);
                                            double dis_y = (SmallsByRow[row_i].SmallInfos[mid_d].Row - SmallsByRow[row_k1].SmallInfos[row_k2].Row);
                                            double dis_abs_y = Math.Abs(dis_y);
                                            double mod_x = (dis_abs_x % distanceX) / distanceX;
                                            double mod_y = (dis_abs_y % distanceY) / distanceY;
                                            if (Math.Pow(dis_abs_x, 2.0) + Math.Pow(dis_abs_y, 2.0) < disMin && (!pitchFilter || ((mod_x <= 0.2 || mod_x >= 0.8) && (mod_y <= 0.2 || mod_y >= 0.8))))
                                            {
                                                disMin = Math.Pow(dis_abs_x, 2.0) + Math.Pow(dis_abs_y, 2.0);
                                                long xVal = SmallsByRow[row_k1].SmallInfos[row_k2].X + (int)(dis_x / distanceX);
                                                if ((dis_abs_x) % distanceX > (distanceX / 2))
                                                {
                                                    if (dis_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                                }

                                                long yVal = SmallsByRow[row_k1].SmallInfos[row_k2].Y + (int)(dis_y / distanceY);
                                                if ((dis_abs_y) % distanceY > (distanceY / 2))
                                                {
                                                    if (dis_y > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                                }

                                                SmallsByRow[row_i].SmallInfos[mid_d].X = xVal;
                                                SmallsByRow[row_i].SmallInfos[mid_d].Y = yVal;
                                                SmallsByRow[row_i].SmallInfos[mid_d].IsSort = true;
                                            }

                                        }
                                    }

                                    if (SmallsByRow[row_i].SmallInfos[mid_d].IsSort) break;
                                    pitchFilter = false;
                                }
                                mid_d++;
                            }

                            // Leftward spread in the row above.
                            int mid_d1 = mid - 1;
                            while (mid_d1 >= 0)
                            {
                                if (SmallsByRow[row_i].SmallInfos[mid_d1].IsRepeat)
                                {
                                    mid_d1--;
                                    continue;
                                }
                                bool pitchFilter = true;
                                while (true)
                                {
                                    disMin = 999999999;

                                    if (!SmallsByRow[row_i].SmallInfos[mid_d1 + 1].IsRepeat)
                                    {
                                        double ref_dx = (SmallsByRow[row_i].SmallInfos[mid_d1].Column - SmallsByRow[row_i].SmallInfos[mid_d1 + 1].Column);
                                        double ref_dy = (SmallsByRow[row_i].SmallInfos[mid_d1].Row - SmallsByRow[row_i].SmallInfos[mid_d1 + 1].Row);
                                        double ref_mod_x = (Math.Abs(SmallsByRow[row_i].SmallInfos[mid_d1].Column - SmallsByRow[row_i].SmallInfos[mid_d1 + 1].Column) % distanceX) / distanceX;
                                        double ref_mod_y = (Math.Abs(SmallsByRow[row_i].SmallInfos[mid_d1].Row - SmallsByRow[row_i].SmallInfos[mid_d1 + 1].Row) % distanceY) / distanceY;
                                        if (Math.Pow(ref_dx, 2.0) + Math.Pow(ref_dy, 2.0) < disMin && (!pitchFilter || ((ref_mod_x <= 0.2 || ref_mod_x >= 0.8) && (ref_mod_y <= 0.2 || ref_mod_y >= 0.8))))
                                        {
                                            disMin = Math.Pow(ref_dx, 2.0) + Math.Pow(ref_dy, 2.0);
                                            // The neighbour's X plus the truncated pitch count of
                                            // the leftward offset.
                                            long xVal =
                                                SmallsByRow[row_i].SmallInfos[mid_d1 + 1].X +
                                                      (int)(ref_dx / distanceX);
                                            if ((Math.Abs(ref_dx)) % distanceX > (distanceX / 2))
                                            {
                                                if (ref_dx > 0) xVal++; else xVal--;
                                            }

                                            long yVal = SmallsByRow[row_i].SmallInfos[mid_d1 + 1].Y + (int)(ref_dy / distanceY);
                                            if ((Math.Abs(ref_dy)) % distanceY > (distanceY / 2))
                                            {
                                                if (ref_dy > 0) yVal++; else yVal--;
                                            }

                                            SmallsByRow[row_i].SmallInfos[mid_d1].X = xVal;
                                            SmallsByRow[row_i].SmallInfos[mid_d1].Y = yVal;
                                            SmallsByRow[row_i].SmallInfos[mid_d1].IsSort = true;
                                        }
                                    }

                                    for (int row_k1 = maxCountRow; row_k1 > row_i; row_k1--)
                                    {
                                        for (int row_k2 = 0; row_k2 < SmallsByRow[row_k1].SmallInfos.Count; row_k2++)
                                        {
                                            if (SmallsByRow[row_k1].SmallInfos[row_k2].IsRepeat) continue;

                                            double dis_x = (SmallsByRow[row_i].SmallInfos[mid_d1].Column - SmallsByRow[row_k1].SmallInfos[row_k2].Column);
                                            double dis_abs_x = Math.Abs(dis_x);
                                            double dis_y = (SmallsByRow[row_i].SmallInfos[mid_d1].Row - SmallsByRow[row_k1].SmallInfos[row_k2].Row);
                                            double dis_abs_y = Math.Abs(dis_y);
                                            double mod_x = (dis_abs_x % distanceX) / distanceX;
                                            double mod_y = (dis_abs_y % distanceY) / distanceY;
                                            if (Math.Pow(dis_abs_x, 2.0) + Math.Pow(dis_abs_y, 2.0) < disMin && (!pitchFilter || ((mod_x <= 0.2 || mod_x >= 0.8) && (mod_y <= 0.2 || mod_y >= 0.8))))
                                            {
                                                disMin = Math.Pow(dis_abs_x, 2.0) + Math.Pow(dis_abs_y, 2.0);
                                                long xVal = SmallsByRow[row_k1].SmallInfos[row_k2].X + (int)(dis_x / distanceX);
                                                if ((dis_abs_x) % distanceX > (distanceX / 2))
                                                {
                                                    if (dis_x > 0) xVal = xVal + 1; else xVal = xVal - 1;
                                                }

                                                long yVal = SmallsByRow[row_k1].SmallInfos[row_k2].Y + (int)(dis_y / distanceY);
                                                if ((dis_abs_y) % distanceY > (distanceY / 2))
                                                {
                                                    if (dis_y > 0) yVal = yVal + 1; else yVal = yVal - 1;
                                                }

                                                SmallsByRow[row_i].SmallInfos[mid_d1].X = xVal;
                                                SmallsByRow[row_i].SmallInfos[mid_d1].Y = yVal;
                                                SmallsByRow[row_i].SmallInfos[mid_d1].IsSort = true;
                                            }
                                        }
                                    }
                                    if (SmallsByRow[row_i].SmallInfos[mid_d1].IsSort) break;
                                    pitchFilter = false;
                                }


                                mid_d1--;
                            }

                        }
                        // Gap check between grid neighbours, run only when SBEnabled is set.
                        if (CurrProduct != null && CurrProduct.SBEnabled)
                        {
                            for (int Xrow = 1; Xrow <= SmallsByRow.Count; Xrow++)
                            {
                                for (int Smallindex = 0; Smallindex < SmallsByRow[Xrow].SmallInfos.Count; Smallindex++)
                                {
                                    var block = SmallsByRow[Xrow].SmallInfos[Smallindex];
                                    // Repeat chips are not checked, and GetSmall never returns
                                    // them as neighbours.
                                    if (block.IsRepeat) continue;
                                    long Leftx = block.X - 1;
                                    long Rightx = block.X + 1;
                                    long upy = block.Y - 1;
                                    long downy = block.Y + 1;
                                    var Lefts = GetSmall(Leftx, block.Y);

                                    if (Lefts != null)
                                    {
                                        // Gap = |column difference| - WaferWidth, compared with
                                        // SBDisX.
                                        int dis = (int)Math.Abs(block.Column - Lefts.Column) - CurrProduct.WaferWidth;
                                        block.LeftDis = dis;
                                        if (dis < CurrProduct.SBDisX)
                                        {
                                            block.defectID = CurrProduct.ShuangBaoID();
                                            block.IsSB = true;
                                            Lefts.IsSB = true;
                                            Lefts.defectID = CurrProduct.ShuangBaoID();
                                        }

                                    }

                                    var Rights = GetSmall(Rightx, block.Y);

                                    if (Rights != null)
                                    {
                                        double dis = (int)Math.Abs(block.Column - Rights.Column) - CurrProduct.WaferWidth;
                                        block.RightDis = dis;
                                        if (dis < CurrProduct.SBDisX)
                                        {
                                            block.defectID = CurrProduct.ShuangBaoID();
                                            block.IsSB = true;
                                            Rights.IsSB = true;
                                            Rights.defectID = CurrProduct.ShuangBaoID();
                                        }

                                    }
                                    var Ups = GetSmall(block.X, upy);
                                    if (Ups != null)
                                    {

                                        // Vertical gap = |row difference| - WaferHeight, compared
                                        // with SBDisY.
                                        double dis = (int)Math.Abs(block.Row - Ups.Row) - CurrProduct.WaferHeight;
                                        block.UpDis = dis;
                                        if (dis < CurrProduct.SBDisY)
                                        {
                                            block.defectID = CurrProduct.ShuangBaoID();
                                            block.IsSB = true;
                                            Ups.IsSB = true;
                                            Ups.defectID = CurrProduct.ShuangBaoID();
                                        }
                                    }


                                    var Downs = GetSmall(block.X, downy);
                                    if (Downs != null)
                                    {

                                        

                                        double dis = (int)Math.Abs(block.Row - Downs.Row) - CurrProduct.WaferHeight;
                                        block.DownDis = dis;
                                        if (dis < CurrProduct.SBDisY)
                                        {
                                            block.defectID = CurrProduct.ShuangBaoID();
                                            block.IsSB = true;
                                            Downs.IsSB = true;
                                            Downs.defectID = CurrProduct.ShuangBaoID();
                                        }
                                    }
                                }


                            }


                        }




                    }


                }

            }


            catch (Exception ex)
            {
                // The exception is logged and swallowed.
                AppLog.Error("Excute Sort Error:" + ex.ToString());
            }
            finally
            {
                // Status 2 is set whether or not the sort failed.
                this.SortStatus = 2;
            }

            // Handlers run after the status has its final value.
            if (this.SortDoneEvent != null)
            {
                this.SortDoneEvent(this);
            }

            AppLog.Debug("计算坐标耗时:" + timed.GetTime().ToString());

        }

        /// <summary>
        /// Re-checks chips already flagged IsSB, using the product's WaferSBWidthDown and
        /// WaferSBHeightDown limits instead of SBDisX and SBDisY. A chip is cleared only when it
        /// has all four grid neighbours and none of the four gaps is below its limit; it is then
        /// graded again through SortNGLevel(true). Chips with a missing neighbour keep their flag.
        /// The lookups rely on X and Y set by a prior sort.
        /// </summary>
        public void CalSB()
        {
            try
            {
                // Nothing happens without rows. An exception below is logged and ends the pass,
                // leaving the later chips unchanged.
                if (SmallsByRow != null && SmallsByRow.Count > 0)
                {
                    for (int Xrow = 1; Xrow <= SmallsByRow.Count; Xrow++)
                    {
                        for (int Smallindex = 0; Smallindex < SmallsByRow[Xrow].SmallInfos.Count; Smallindex++)
                        {
                            var block = SmallsByRow[Xrow].SmallInfos[Smallindex];
                            // Any chip carrying IsSB is re-checked here, repeats included, while
                            // its neighbours are still found only among non-repeat chips.
                            if (block.IsSB)
                            {
                                long Leftx = block.X - 1;
                                long Rightx = block.X + 1;
                                long upy = block.Y - 1;
                                long downy = block.Y + 1;


                                var Lefts = GetSmall(Leftx, block.Y);
                                var Rights = GetSmall(Rightx, block.Y);
                                var Ups = GetSmall(block.X, upy);
                                // Each of these lookups is a full scan through GetSmall.
                                var Downs = GetSmall(block.X, downy);
                                // A chip stays doubled when any side is too close; otherwise it is
                                // graded again without the ShuangBao class.
                                if (Lefts != null && Rights != null && Ups != null && Downs != null)
                                {
                                    // The flag is cleared first and set again by any side whose
                                    // gap is too small.
                                    block.IsSB = false;
                                    // For columns 500 and 598 with WaferWidth 100 the gap is -2,
                                    // which is below any non-negative WaferSBWidthDown, so the
                                    // chip stays flagged.
                                    double dis = Math.Abs(block.Column - Lefts.Column) - CurrProduct.WaferWidth;
                                    if (dis < CurrProduct.WaferSBWidthDown)
                                    {
                                        block.IsSB = true;
                                        block.defect = DefectType.ShuangBao;
                                    }
                                    dis = Math.Abs(block.Column - Rights.Column) - CurrProduct.WaferWidth;
                                    if (dis < CurrProduct.WaferSBWidthDown)
                                    {
                                        block.IsSB = true;
                                        block.defect = DefectType.ShuangBao;
                                    }

                                    // Vertical gaps use WaferHeight and WaferSBHeightDown.
                                    dis = Math.Abs(block.Row - Ups.Row) - CurrProduct.WaferHeight;
                                    if (dis < CurrProduct.WaferSBHeightDown)
                                    {
                                        block.IsSB = true;
                                        block.defect = DefectType.ShuangBao;
                                    }
                                    dis = Math.Abs(block.Row - Downs.Row) - CurrProduct.WaferHeight;
                                    if (dis < CurrProduct.WaferSBHeightDown)
                                    {
                                        block.IsSB = true;
                                        block.defect = DefectType.ShuangBao;
                                    }
                                    // The chip is graded again only when every side has passed.
                                    if (!block.IsSB)
                                    {
                                        block.SortNGLevel(true);
                                    }
                                }

                            }

                        }


                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown.
                AppLog.Error(ex.ToString());
            }
        }


        /// <summary>
        /// 获取发送结果字符串
        /// </summary>
        /// <returns></returns>
        public string GetSendStr(bool isLocal = false)
        {
            // Builds one text packet for this image. Unless isLocal is set it starts with a header
            // carrying WaferTitle and BigIndex. Each non-repeat chip then adds one record, and
            // SmallMark, if set, adds a final one. The grid X and Y in each record come from a
            // prior sort.
            string headStr = "#|5|" + this.WaferTitle + "|" + this.BigIndex.ToString() + "|";

            //保存到本地时不要报头
            string sendStr = "";
            // Local saving leaves the header out, so the result starts directly with the first
            // record.
            if (!isLocal)
            {
                sendStr = headStr;
            }

            // Holds the most recent chip record. It stays empty only when no non-repeat chip
            // exists, and the empty-packet check below relies on that.
            string smallInfoStr = "";
            // Counts the non-repeat chips for the log line only.
            int chipCount = 0;
            // Rows are read in key order and chips in list order, so records follow the layout of
            // SmallsByRow, not the order of X or Y.
            if (SmallsByRow != null && SmallsByRow.Count > 0)
            {
                //新版排序，必须加正确的补偿值，经过排序后的整个行数比原来要大
                for (int i = 1; i <= SmallsByRow.Count; i++)
                {
                    for (int k1 = 0; k1 < SmallsByRow[i].SmallInfos.Count; k1++)
                    {
                        // Repeat chips are left out of the packet entirely.
                        if (SmallsByRow[i].SmallInfos[k1].IsRepeat) continue;
                        // Records end with "|" for sending and with CRLF for a local file. With
                        // saveReport set, the defect field comes from DLInfo.DefectID instead of
                        // defectID.
                        string recordEnd = isLocal ? "\r\n" : "|";
                        // Pixel positions are shifted by the product's rectangle offset and
                        // truncated after the offset is added.
                        if (AppCfg.Cfg.saveReport)
                            smallInfoStr = ((int)(SmallsByRow[i].SmallInfos[k1].Column + CurrProduct.RectOffCol)).ToString() + " " + ((int)(SmallsByRow[i].SmallInfos[k1].Row + CurrProduct.RectOffRow)).ToString() + " " + SmallsByRow[i].SmallInfos[k1].X.ToString() + " " + SmallsByRow[i].SmallInfos[k1].Y.ToString() + " " + this.BigIndex.ToString() + " 1 " + SmallsByRow[i].SmallInfos[k1].DLInfo.DefectID.ToString() + " 0";
                        else
                            smallInfoStr = ((int)(SmallsByRow[i].SmallInfos[k1].Column + CurrProduct.RectOffCol)).ToString() + " " + ((int)(SmallsByRow[i].SmallInfos[k1].Row + CurrProduct.RectOffRow)).ToString() + " " + SmallsByRow[i].SmallInfos[k1].X.ToString() + " " + SmallsByRow[i].SmallInfos[k1].Y.ToString() + " " + this.BigIndex.ToString() + " 1 " + SmallsByRow[i].SmallInfos[k1].defectID.ToString() + " 0";


                        // Channel results follow, space-separated, with an empty field for each
                        // channel the chip lacks, so the field count depends only on ChannelCount.
                        // With ChannelCount 3 and results [1, 0] this gives " 1 0 ".
                        string inlineStr = " ";
                        for (int ni = 0; ni < CurrProduct.ChannelCount; ni++)
                        {
                            if (SmallsByRow[i].SmallInfos[k1].ChannelResult.Count > ni)
                            {
                                inlineStr += SmallsByRow[i].SmallInfos[k1].ChannelResult[ni].ToString();
                                inlineStr += (ni != CurrProduct.ChannelCount - 1) ? " " : "";
                            }
                            else
                            {
                                inlineStr += (ni != CurrProduct.ChannelCount - 1) ? " " : "";
                            }

                        }
                        string dlInfoStr = "";
                        // With saveReport set, three more fields from DLInfo follow: channel id,
                        // report id and flaw id.
                        if (AppCfg.Cfg.saveReport)
                            dlInfoStr += " " + SmallsByRow[i].SmallInfos[k1].DLInfo.ChannelID.ToString() + " " + SmallsByRow[i].SmallInfos[k1].DLInfo.ReportID + " " + SmallsByRow[i].SmallInfos[k1].DLInfo.FlawID.ToString();

                        string recFileNameStr = "";
                        if (AppCfg.Cfg.saveReport)
                            recFileNameStr = " " + SmallsByRow[i].SmallInfos[k1].fileName;

                        string aiReTypes = "";
                        // With UseAI set, a bracketed list of defect ids is appended, one per
                        // entry in NLevels mapped through GetDefectByLevel; two levels mapping to
                        // ids 3 and 7 give " [3,7]". A chip with no levels gets the OK class id
                        // alone.
                        if (CurrProduct.UseAI)
                        {

                            aiReTypes = " [";
                            if (SmallsByRow[i].SmallInfos[k1].NLevels.Count > 0)
                            {
                                for (int level = 0; level < SmallsByRow[i].SmallInfos[k1].NLevels.Count; level++)
                                {
                                    var defect = CurrProduct.GetDefectByLevel(SmallsByRow[i].SmallInfos[k1].NLevels[level]);
                                    aiReTypes += defect.ID.ToString();
                                    if (level != SmallsByRow[i].SmallInfos[k1].NLevels.Count - 1)
                                    {
                                        aiReTypes += ",";
                                    }
                                }
                            }
                            else
                            {
                                aiReTypes += CurrProduct.OKClassID().ToString();
                            }
                            aiReTypes += "]";

                        }

                        // Record layout: pixel column, pixel row, X, Y, BigIndex, 1, defect id, 0,
                        // channel results, optional DLInfo fields, optional AI list, terminator.
                        sendStr += smallInfoStr + inlineStr + dlInfoStr + aiReTypes + recordEnd;
                        chipCount++;
                    }
                }
            }

            // With no non-repeat chip, one placeholder record is sent instead: zero positions,
            // BigIndex, -1, and a ";" terminator.
            if (smallInfoStr.Length == 0)
            {
                //没有小料，则发送空包
                smallInfoStr = "0 0 0 0 " + this.BigIndex.ToString() + " -1 0 0;";
                sendStr += smallInfoStr;
            }

            if (SmallMark != null)
            {
                // The mark record uses its raw pixel position without the product offset and is
                // appended without a terminator.
                string markInfoStr = ((int)SmallMark.Column).ToString() + " " + ((int)SmallMark.Row).ToString() + " " + SmallMark.X.ToString() + " " + SmallMark.Y.ToString() + " " + this.BigIndex.ToString() + " 1 " + SmallMark.defectID.ToString() + " 0";
                // Channel fields are padded the same way as for chips.
                string markInlineStr = " ";
                for (int ni = 0; ni < CurrProduct.ChannelCount; ni++)
                {
                    if (SmallMark.ChannelResult.Count > ni)
                    {
                        markInlineStr += SmallMark.ChannelResult[ni].ToString();
                        markInlineStr += (ni != CurrProduct.ChannelCount - 1) ? " " : "";
                    }
                    else
                    {
                        markInlineStr += (ni != CurrProduct.ChannelCount - 1) ? " " : "";
                    }

                }

                string aiReTypes = "";
                if (CurrProduct.UseAI)
                {
                    // For the mark, the AI list holds only its own defectID.
                    aiReTypes = " [" + SmallMark.defectID.ToString() + "]";
                }

                sendStr += markInfoStr + markInlineStr + aiReTypes;
            }



            // Logs how many non-repeat chips were written.
            AppLog.Info("大图：" + this.BigIndex.ToString() + "小料个数：" + chipCount.ToString());

            return sendStr;

        }

        /// <summary>
        /// 缺料判断
        /// </summary>
        /// <returns></returns>
        public bool LostChip()
        {
            // Reports whether the first or last row looks short. The inner rows, all but the first
            // and last, give a mean and a maximum count. Only when the mean is above the maximum
            // minus 5 is an edge row below mean - 2 taken as missing chips. Example: counts 15,
            // 20, 20, 19, 20 give an inner mean of 19 (19.67 truncated) and a max of 20; 19 > 15
            // and the first row's 15 < 17, so the result is true.
            bool isLost = false;
            // Any exception, such as from a null SmallsByRow, is logged and the method returns
            // false.
            try
            {
                HTuple rowCounts = new HTuple();
                HTuple innerRowCounts = new HTuple();
                // Both tuples receive the per-row chip counts in key order, with index 0 holding
                // row 1.
                for (int i = 1; i <= SmallsByRow.Count; i++)
                {
                    rowCounts[i - 1] = SmallsByRow[i].SmallInfos.Count;
                    innerRowCounts[i - 1] = SmallsByRow[i].SmallInfos.Count;
                }
                //移除最后一行的个数
                int length = innerRowCounts.TupleLength();
                // The last entry is removed first, so index 0 still refers to the first row when
                // it is removed next.
                innerRowCounts = innerRowCounts.TupleRemove(length - 1);
                innerRowCounts = innerRowCounts.TupleRemove(0);
                //取个数平均值
                int average = (int)innerRowCounts.TupleMean();
                int max = (int)innerRowCounts.TupleMax();
                // Requires the inner rows to be close in count. With inner counts 8, 20, 17 the
                // mean 15 is not above 15, so no edge check is made and the result is false.
                if (average > max - 5)
                {
                    //判断第一行个数及最后一行个数
                    if (rowCounts[0] < average - 2 || rowCounts[rowCounts.TupleLength() - 1] < average - 2)
                    {
                        isLost = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString());
            }
            return isLost;
        }

        /// <summary>
        /// 将数据写到文件中
        /// </summary>
        public void WriteTxtFile()
        {
            // Writes per-image text files under a fixed folder tree. These are a position file
            // with one line per chip, a path file listing one image name per channel for each
            // chip, and, for NG chips when enabled, the chip images themselves; an empty index
            // file comes last. Every chip in SmallsByRow is written, repeats included, with the
            // numeric value of its defect enum. Files of the same BigIndex name are overwritten
            // because each stream uses FileMode.Create.
            string ok_dir = "d:/npy_path/ok";
            if (!Directory.Exists(ok_dir))
            {
                Directory.CreateDirectory(ok_dir);
            }
            AppLog.Debug("开始写txt文件，" + this.BigIndex.ToString());
            // Files are grouped in one folder per WaferTitle and named after BigIndex.
            string pos_path = "d:/npy_path/pos_set/" + this.WaferTitle + "/";
            if (!Directory.Exists(pos_path))
            {
                Directory.CreateDirectory(pos_path);
            }
            string pos_file_Name = this.BigIndex.ToString() + ".txt";
            // The position file and the path file are opened before the try block and closed in
            // its finally block.
            FileStream fs = new FileStream(pos_path + pos_file_Name, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs);

            string npy_path = "d:/npy_path/pathfile/" + this.WaferTitle + "/";
            if (!Directory.Exists(npy_path))
            {
                Directory.CreateDirectory(npy_path);
            }
            FileStream fs1 = new FileStream(npy_path + pos_file_Name, FileMode.Create);
            StreamWriter sw1 = new StreamWriter(fs1);

            try
            {
                if (SmallsByRow != null && SmallsByRow.Count > 0)
                {
                    // Numbers the chips across all rows and supplies the chip part of each image
                    // name.
                    int Smallcount = 0;
                    for (int i = 1; i <= SmallsByRow.Count; i++)
                    {
                        for (int k1 = 0; k1 < SmallsByRow[i].SmallInfos.Count; k1++)
                        {
                            // Position line: truncated pixel column and row without the product
                            // offset, X, Y, BigIndex, 1, the enum value of the defect, 0.
                            string smallInfoStr = ((int)SmallsByRow[i].SmallInfos[k1].Column).ToString() + " " + ((int)SmallsByRow[i].SmallInfos[k1].Row).ToString() + " " + SmallsByRow[i].SmallInfos[k1].X.ToString() + " " + SmallsByRow[i].SmallInfos[k1].Y.ToString() + " " + this.BigIndex.ToString() + " 1 " + ((int)SmallsByRow[i].SmallInfos[k1].defect).ToString() + " 0";
                            sw.WriteLine(smallInfoStr);
                            string out_image_names = "";
                            // One name per channel, joined by "|" in the path file.
                            for (int ni = 0; ni < CurrProduct.ChannelCount; ni++)
                            {

                                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                                // Channel letters come from ASCII codes 97 upward, so channel 0 is
                                // a, channel 1 is b and channel 2 is c.
                                Byte[] asciiEncodingByte = new Byte[] { (Byte)(ni + 97) };
                                String output_alpha = asciiEncoding.GetString(asciiEncodingByte);

                                // Names are built for every chip, even when no image is written
                                // for it, so the path file lists one entry per channel for each
                                // chip.
                                String output_name = AppCfg.Cfg.save_path + "/" + CurrProduct.model + "/" + this.WaferTitle + "/" + ((int)SmallsByRow[i].SmallInfos[k1].defect).ToString() + "/" + this.WaferTitle + "_" + this.BigIndex.ToString() + "_" + Smallcount.ToString() + "_" + output_alpha + ".jpg";
                                out_image_names += output_name;

                                if (ni < CurrProduct.ChannelCount - 1)
                                {
                                    out_image_names += "|";
                                }

                                // Images are written only when image writers are configured and
                                // the chip has an image for this channel.
                                if (AppCfg.ImgWriters != null && AppCfg.ImgWriters.Count > 0 && SmallsByRow[i].SmallInfos[k1].Imgs.Count > ni)
                                {
                                    // Only non-OK chips are saved, and only with save_ng set;
                                    // their folder is the defect's numeric value under model and
                                    // WaferTitle.
                                    if (SmallsByRow[i].SmallInfos[k1].defect != DefectType.OK && AppCfg.Cfg.save_ng)
                                    {
                                        string ng_path = AppCfg.Cfg.save_path + "/" + CurrProduct.model + "/" + this.WaferTitle + "/" + ((int)SmallsByRow[i].SmallInfos[k1].defect).ToString() + "/"; 
                                        string out_image_name = this.WaferTitle + "_" + this.BigIndex.ToString() + "_" + Smallcount.ToString() + "_" + output_alpha + ".jpg";
                                        if (!Directory.Exists(ng_path))
                                        {
                                            Directory.CreateDirectory(ng_path);
                                        }
                                        // Written as JPEG to the same path that the path file
                                        // lists for this channel.
                                        SmallsByRow[i].SmallInfos[k1].Imgs[ni].WriteImage("jpg", 0, ng_path + out_image_name);
                                    }

                                }
                            }
                            sw1.WriteLine(out_image_names);
                            Smallcount++;
                        }
                    }
                }
                else
                {
                    // Without chips, the position file gets one placeholder line, like the empty
                    // packet of GetSendStr but without the ";" terminator, and the path file stays
                    // empty.
                    string smallInfoStr = "0 0 0 0 " + this.BigIndex.ToString() + " -1 0 0";
                    sw.WriteLine(smallInfoStr);
                }
            }
            finally
            {
                // The writers are closed even when writing fails, so the files are not left open.
                sw.Flush();
                sw.Close();
                fs.Close();

                sw1.Flush();
                sw1.Close();
                fs1.Close();
            }

            // The index file is written empty and only after both data files have been closed; if
            // writing them threw, the exception leaves the method before this file is created.
            string idx_path = "d:/npy_path/index/" + this.WaferTitle + "/";
            if (!Directory.Exists(idx_path))
            {
                Directory.CreateDirectory(idx_path);
            }
            FileStream fs2 = new FileStream(idx_path + pos_file_Name, FileMode.Create);
            StreamWriter sw2 = new StreamWriter(fs2);
            sw2.Flush();
            sw2.Close();
            fs2.Close();


            AppLog.Debug("结束写txt文件，" + this.BigIndex.ToString());
        }

        /// <summary>
        /// 获取指定的小料
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private SmallInfo GetSmall(long x, long y)
        {
            // Returns the first non-repeat chip with the given grid indices, searching rows in key
            // order, or null when none matches. Each call scans every chip.
            SmallInfo found = null;

            for (int i = 1; i <= SmallsByRow.Count; i++)
            {
                // Every match has the same X, so the OrderBy keeps list order and First returns
                // the lowest list index in the lowest row key that matches.
                var matches = SmallsByRow[i].SmallInfos.Where(s => !s.IsRepeat && s.X == x && s.Y == y).OrderBy(s => s.X);

                if (matches.Count() > 0)
                {
                    found = matches.First();
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Frees the HALCON images, tuples, region and every row map and sets each reference to
        /// null, so a second call finds nothing to free. Errors are logged rather than thrown, and
        /// a failure skips the releases that follow it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                //释放硬盘图像
                if (this.Imgs != null && this.Imgs.Count > 0)
                {
                    // Each image is disposed and its slot nulled before the list itself is cleared
                    // and dropped.
                    for (int i = 0; i < this.Imgs.Count; i++)
                    {
                        if (this.Imgs[i] != null)
                        {
                            this.Imgs[i].Dispose();
                            this.Imgs[i] = null;
                        }
                    }
                    this.Imgs.Clear();
                    this.Imgs = null;
                }

                if (this.imgEmp != null)
                {
                    this.imgEmp.Dispose();
                    this.imgEmp = null;
                }
                //释放矩阵
                if (this.Rows != null)
                {
                    this.Rows.Dispose();
                    this.Rows = null;
                }
                if (this.Cols != null)
                {
                    this.Cols.Dispose();
                    this.Cols = null;
                }
                if (this.Angles != null)
                {
                    this.Angles.Dispose();
                    this.Angles = null;
                }
                if (this.Scores != null)
                {
                    this.Scores.Dispose();
                    this.Scores = null;
                }

                //释放区域
                if (this.MatchRegion != null)
                {
                    this.MatchRegion.Dispose();
                    this.MatchRegion = null;
                }
                // Rows are freed by key 1 through Count, the same key rule the sort methods use.
                if (this.SmallsByRow != null && this.SmallsByRow.Count > 0)
                {
                    for (int i = 1; i < this.SmallsByRow.Count + 1; i++)
                    {
                        if (this.SmallsByRow[i] != null)
                        {
                            this.SmallsByRow[i].Dispose();
                            this.SmallsByRow[i] = null;
                        }
                    }

                    // Cleared and set to null, so later reads of SmallsByRow see null rather than
                    // disposed maps.
                    this.SmallsByRow.Clear();
                    this.SmallsByRow = null;

                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString());
            }
        }
    }


}
