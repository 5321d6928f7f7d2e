/*
 * Groups shape-model matches of small parts into rows, builds one record per part with optional
 * per-channel crops, and marks parts that duplicate a neighbour or sit too close to the image
 * border. In merge mode it also measures each channel's alignment offset by re-matching a sample
 * of parts in the other channels. CalAngle loads the per-channel regions and models from a folder
 * named after the product id. It matches the rotation model on one image and derives an angle from
 * the match angles or rectangle orientations, plus, when the aspect ratio allows, from lines
 * fitted through the rows that SortMatch builds. The ResultInfo passed by reference is the shared
 * state: SortMatch fills its SmallsByRow dictionary under keys 1, 2, 3… and later loops index it
 * from 1 to Count. Smaller helpers return a colour name per defect type, a mean gray value and an
 * RGB/HSV split.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using HalconDotNet;//添加命名空间
using Brivono.Common;

namespace Brivono.ImgProc
{
    public static class ImgProcUtil
    {
        #region 内存指针copy
        /// <summary>  
        /// CopyMemory(拷贝内存)函数 [winapi函数 ]
        /// </summary>  
        /// <param name="dest">目标地址</param>  
        /// <param name="source">源地址</param>  
        /// <param name="size">大小</param>  
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern Int64 CopyMemory(IntPtr dest, IntPtr source, Int32 size);
        #endregion
        /// <summary>
        /// Walks the matches in ascending row order and collects them into a current row until the
        /// next match lies too far off vertically, then closes that row. With more than two
        /// buffered points, the test fits a robust line through them and measures how far the next
        /// match is from that line at its column. With one or two points, it uses the plain row
        /// difference against DistanceY / 2. Each closed row is sorted by column, turned into
        /// SmallInfo records and stored in result.SmallsByRow under the next key starting at 1. The
        /// last match always closes the final row.
        /// </summary>
        public static void SortMatch(ProductInfo newProduct, HTuple Row, HTuple Col, HTuple Angle, HTuple Scor, int DistanceY,ref ResultInfo result,bool isAngle=false, List<List<HRegion>> newHRegions = null, List<HShapeModel> newModels = null)
        {
            try
            {
                // One sort index is applied to all four tuples, so each match keeps its own row,
                // column, angle and score together.
                HTuple rowOrder = Row.TupleSortIndex();
                HTuple Rows = Row.TupleSelect(rowOrder);
                HTuple Cols = Col.TupleSelect(rowOrder);
                HTuple Angles = Angle.TupleSelect(rowOrder);
                HTuple Scors = Scor.TupleSelect(rowOrder);
                // Col, Angle and Scor are expected to have the same length as Row. With zero
                // matches the loop below never runs and no row is stored.
                int MatchN = Row.TupleLength();
                // Write position inside the current row buffers; it goes back to 0 each time a row
                // is closed.
                int rowN = 0;//集合中的行下标

                //新建临时Tuple
                HTuple trows = new HTuple();
                HTuple tcols = new HTuple();
                HTuple tpangles = new HTuple();
                HTuple tpscor = new HTuple();
                HTuple trows1 = new HTuple();
                HTuple tcols1 = new HTuple();
                HTuple tpangles1 = new HTuple();
                HTuple tpscor1 = new HTuple();
                HTuple sortIndex = new HTuple();

                // cmap collects the current row and is replaced by a fresh instance after each row
                // is stored, so every key owns its own map.
                SmallInfoMap cmap = new SmallInfoMap(result.CmdIndex, result.WaferTitle, newProduct, newHRegions, newModels);
                cmap.SmallInfos = new List<SmallInfo>();
                cmap.ImgEmp = result.imgEmp;
                // Key for the next stored row. Starting at 1 gives the keys 1..n that the loops
                // after the grouping pass rely on when they index SmallsByRow[k].
                int rowCount = 1;//总共的行数
                for (int i = 0; i < MatchN; i++)
                {
                    // Assigning at index rowN grows the tuple by one, so match i is always in the
                    // buffer before the break test for match i+1.
                    trows[rowN] = Rows.TupleSelect(i);
                    tcols[rowN] = Cols.TupleSelect(i);
                    tpangles[rowN] = Angles.TupleSelect(i);
                    tpscor[rowN] = Scors.TupleSelect(i);
                    rowN++;
                    // For every match but the last, this decides whether match i+1 still belongs
                    // to the current row. If it does not, the buffered row is closed here and i+1
                    // starts the next one.
                    if (i < MatchN - 1)
                    {
                        //行高度差>DistanceY /2 分行处理（或者直接寻找Col最小？这种简单，但有可能出现曲线）
                        HTuple disY;
                        HTuple lineDisY = new HTuple();
                        // disY is only read in the short-row branch below.
                        HOperatorSet.TupleAbs(Rows.TupleSelect(i) - Rows.TupleSelect(i + 1), out disY);
                        // A line needs enough points to be meaningful. With one or two buffered
                        // points the code falls back to the raw row distance between consecutive
                        // matches.
                        if (trows.TupleLength() > 2)
                        {
                            HXLDCont rowXld = new HXLDCont();
                            rowXld.GenContourPolygonXld(trows, tcols);
                            HTuple rowBegin, colBegin, rowEnd, colEnd, nr, nc, dist;
                            // Tukey-weighted fit over the whole contour (-1), with no points
                            // dropped at the ends (0), 5 iterations and clipping factor 2. This
                            // lets one stray point bend the line less than a plain least-squares
                            // fit would.
                            rowXld.FitLineContourXld("tukey", -1, 0, 5, 2, out rowBegin, out colBegin, out rowEnd, out colEnd,
                                out nr, out nc, out dist);
                            //计算直线上的Y偏差
                            HTuple SRow, SCol, isP;
                            // The second line is vertical through the next match, with a helper
                            // point 250 rows above it. The intersection row SRow is therefore the
                            // fitted row line's height at that match's column, so a tilted row
                            // does not trigger a false break.
                            HOperatorSet.IntersectionLines(rowBegin, colBegin, rowEnd, colEnd, Rows.TupleSelect(i + 1), Cols.TupleSelect(i + 1),
                                                        Rows.TupleSelect(i + 1) - 250, Cols.TupleSelect(i + 1), out SRow, out SCol, out isP);
                            HOperatorSet.TupleAbs(Rows.TupleSelect(i + 1) - SRow, out lineDisY);
                            // The length check covers an empty intersection result. Example:
                            // DistanceY 100 and DisRate 0.5 start a new row once the next match is
                            // more than 50 rows off the fitted line.
                            if (lineDisY.TupleLength() > 0 && (double)lineDisY > DistanceY * newProduct.DisRate)
                            {
                                // Sorting by column puts SmallInfos in left-to-right order. The
                                // duplicate check further down compares only neighbours in this
                                // order.
                                sortIndex = tcols.TupleSortIndex();//根据Col升序排序
                                tcols1 = tcols.TupleSelect(sortIndex);//手动Col排序
                                trows1 = trows.TupleSelect(sortIndex);
                                tpangles1 = tpangles.TupleSelect(sortIndex);
                                tpscor1 = tpscor.TupleSelect(sortIndex);
                                for (int tii = 0; tii < trows1.TupleLength(); tii++)
                                {
                                    // Every part starts as OK. Only match i and earlier are in the
                                    // buffer here; match i+1 becomes the first point of the next
                                    // row.
                                    SmallInfo sinfo = new SmallInfo();
                                    sinfo.CurrProduct=newProduct;
                                    sinfo.defect = DefectType.OK;
                                    sinfo.Score = tpscor1[tii];
                                    sinfo.Row = trows1[tii];
                                    sinfo.Column = tcols1[tii];
                                    sinfo.Angle = tpangles1[tii];
                                    // Only in show mode are the outline rectangle and the
                                    // per-channel crops built; otherwise a SmallInfo holds just
                                    // position, angle and score.
                                    if (AppCfg.Cfg.showMode)
                                    {
                                        sinfo.Rect = new HRegion();
                                        // The fresh HRegion is disposed before GenRectangle2 gives
                                        // it its region, the same pattern used for regions read
                                        // from file in CalAngle.
                                        sinfo.Rect.Dispose();
                                        // Centred on the match shifted by RectOffRow/RectOffCol,
                                        // with half-lengths from WaferWidth/WaferHeight.
                                        // WaferWidth is an int (CalAngle assigns it to one), so
                                        // for example 101 / 2 gives 50.
                                        sinfo.Rect.GenRectangle2(sinfo.Row + newProduct.RectOffRow, sinfo.Column + newProduct.RectOffCol, sinfo.Angle,
                                            newProduct.WaferWidth / 2, newProduct.WaferHeight / 2);
                                        HRegion cropRect = new HRegion();
                                        cropRect.GenEmptyRegion();
                                        // The crop rectangle uses CropWidth/CropHeight, so the
                                        // cut-out image can be larger or smaller than the outline
                                        // drawn in Rect.
                                        cropRect.GenRectangle2(sinfo.Row + newProduct.RectOffRow, sinfo.Column + newProduct.RectOffCol, sinfo.Angle,
                                            newProduct.CropWidth / 2, newProduct.CropHeight / 2);
                                        // One crop is taken per channel, and null is kept for
                                        // channels without an image or whose crop fails, so
                                        // sinfo.Imgs stays aligned with channel index. Exceptions
                                        // in this branch only are swallowed per channel.
                                        for (int imgIndex = 0; imgIndex < newProduct.ChannelCount; imgIndex++)
                                        {
                                            try
                                            {
                                                if (result.Imgs[imgIndex]!=null)
                                                {
                                                    // ReduceDomain limits the channel image to the crop
                                                    // rectangle, and CropDomain cuts out its bounding
                                                    // box as a new image. The intermediate reduced image
                                                    // is then disposed.
                                                    HImage reduced = result.Imgs[imgIndex].ReduceDomain(cropRect);
                                                    sinfo.Imgs.Add(reduced.CropDomain());
                                                    reduced.Dispose();
                                                }
                                                else
                                                {
                                                    sinfo.Imgs.Add(null);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                sinfo.Imgs.Add(null);
                                            }
                                        }
                                        cropRect.Dispose();
                                    }
                                    cmap.SmallInfos.Add(sinfo);
                                }
                                //加入集合
                                cmap.RowIndex = rowCount;
                                // A key that already exists, for example when SmallsByRow already
                                // held rows before this call, is logged and the new row is
                                // disposed. rowCount still advances, so the next row gets a new
                                // key.
                                cmap.BigIndex = result.BigIndex;
                                if (!result.SmallsByRow.ContainsKey(rowCount))
                                {
                                    result.SmallsByRow.Add(rowCount, cmap);
                                }
                                else
                                {
                                    AppLog.Error("集合内已经包含了此Key值：" + rowCount);
                                    cmap.Dispose();
                                }
                                rowCount++;
                                //重置
                                cmap = new SmallInfoMap(result.CmdIndex, result.WaferTitle, newProduct, newHRegions, newModels);
                                cmap.SmallInfos = new List<SmallInfo>();
                                cmap.ImgEmp = result.imgEmp;
                                rowN = 0;
                                tcols = new HTuple();
                                trows = new HTuple();
                                tpangles = new HTuple();
                                tpscor = new HTuple();
                            }
                            rowXld.Dispose(); rowXld = null;
                        }
                        else
                        {
                            // DistanceY is an int, so the threshold is truncated: DistanceY 101
                            // gives 50, and a gap of 51 rows starts a new row.
                            if (disY > DistanceY / 2)
                            {

                                sortIndex = tcols.TupleSortIndex();//根据Col升序排序
                                tcols1 = tcols.TupleSelect(sortIndex);//手动Col排序
                                trows1 = trows.TupleSelect(sortIndex);
                                tpangles1 = tpangles.TupleSelect(sortIndex);
                                tpscor1 = tpscor.TupleSelect(sortIndex);
                                for (int tii = 0; tii < trows1.TupleLength(); tii++)
                                {
                                    SmallInfo sinfo = new SmallInfo();
                                    sinfo.CurrProduct=newProduct;
                                    sinfo.defect = DefectType.OK;
                                    sinfo.Score = tpscor1[tii];
                                    sinfo.Row = trows1[tii];
                                    sinfo.Column = tcols1[tii];
                                    sinfo.Angle = tpangles1[tii];
                                    if (AppCfg.Cfg.showMode)
                                    {
                                        sinfo.Rect = new HRegion();
                                        sinfo.Rect.Dispose();
                                        sinfo.Rect.GenRectangle2(sinfo.Row + newProduct.RectOffRow, sinfo.Column + newProduct.RectOffCol, sinfo.Angle,
                                            newProduct.WaferWidth / 2, newProduct.WaferHeight / 2);
                                        HRegion cropRect = new HRegion();
                                        cropRect.GenEmptyRegion();
                                        cropRect.GenRectangle2(sinfo.Row + newProduct.RectOffRow, sinfo.Column + newProduct.RectOffCol, sinfo.Angle,
                                            newProduct.CropWidth / 2, newProduct.CropHeight / 2);
                                        // Unlike the fitted-line branch, this crop loop has no
                                        // per-channel try. An exception here reaches the outer
                                        // catch and ends SortMatch with only the rows stored so
                                        // far.
                                        for (int imgIndex = 0; imgIndex < newProduct.ChannelCount; imgIndex++)
                                        {
                                            if (result.Imgs[imgIndex] != null)
                                            {
                                                HImage reduced = result.Imgs[imgIndex].ReduceDomain(cropRect);
                                                sinfo.Imgs.Add(reduced.CropDomain());
                                                reduced.Dispose();
                                            }
                                            else
                                            {
                                                sinfo.Imgs.Add(null);
                                            }
                                        }
                                        cropRect.Dispose();
                                    }
                                    cmap.SmallInfos.Add(sinfo);
                                }
                                //加入集合
                                cmap.RowIndex = rowCount;
                                cmap.BigIndex = result.BigIndex;
                                // Dictionary.Add throws on an existing key. The outer catch then
                                // logs it, and the duplicate, border and offset passes do not run.
                                result.SmallsByRow.Add(rowCount, cmap);
                                rowCount++;
                                //重置
                                cmap = new SmallInfoMap(result.CmdIndex, result.WaferTitle, newProduct, newHRegions, newModels);
                                cmap.SmallInfos = new List<SmallInfo>();
                                cmap.ImgEmp = result.imgEmp;
                                rowN = 0;
                                tcols = new HTuple();
                                trows = new HTuple();
                                tpangles = new HTuple();
                                tpscor = new HTuple();
                            }
                        }
                        // These two tuples are created anew for every match, so they are released
                        // at the end of each pass.
                        disY.Dispose(); disY = null;
                        lineDisY.Dispose(); lineDisY = null;
                    }
                    else//已经遍历到最后一个
                    {
                        //在这里处理最后一行
                        sortIndex = tcols.TupleSortIndex();//根据Col升序排序
                        // Closes the final row. The buffer holds at least match i here, so with
                        // MatchN > 0 the last row is never empty.
                        tcols1 = tcols.TupleSelect(sortIndex);//手动Col排序
                        trows1 = trows.TupleSelect(sortIndex);
                        tpangles1 = tpangles.TupleSelect(sortIndex);
                        tpscor1 = tpscor.TupleSelect(sortIndex);
                        for (int tii = 0; tii < tcols1.TupleLength(); tii++)
                        {
                            SmallInfo sinfo = new SmallInfo();
                            sinfo.CurrProduct=newProduct;
                            sinfo.defect = DefectType.OK;
                            sinfo.Score = tpscor1[tii];
                            sinfo.Row = trows1[tii];
                            sinfo.Column = tcols1[tii];
                            sinfo.Angle = tpangles1[tii];
                            if (AppCfg.Cfg.showMode)
                            {
                                sinfo.Rect = new HRegion();
                                sinfo.Rect.Dispose();
                                sinfo.Rect.GenRectangle2(sinfo.Row + newProduct.RectOffRow, sinfo.Column + newProduct.RectOffCol, sinfo.Angle,
                                    newProduct.WaferWidth / 2, newProduct.WaferHeight / 2);
                                HRegion cropRect = new HRegion();
                                cropRect.GenEmptyRegion();
                                cropRect.GenRectangle2(sinfo.Row + newProduct.RectOffRow, sinfo.Column + newProduct.RectOffCol, sinfo.Angle,
                                    newProduct.CropWidth / 2, newProduct.CropHeight / 2);
                                for (int imgIndex = 0; imgIndex < newProduct.ChannelCount; imgIndex++)
                                {                                    
                                    if (result.Imgs[imgIndex]!=null)
                                    {
                                        HImage reduced = result.Imgs[imgIndex].ReduceDomain(cropRect);
                                        sinfo.Imgs.Add(reduced.CropDomain());
                                        reduced.Dispose();
                                    }
                                    else
                                    {
                                        sinfo.Imgs.Add(null);
                                    }
                                }
                                cropRect.Dispose();
                            }
                            cmap.SmallInfos.Add(sinfo);
                        }
                        //加入集合
                        cmap.RowIndex = rowCount;
                        cmap.BigIndex = result.BigIndex;
                        result.SmallsByRow.Add(rowCount, cmap);
                        rowCount++;
                    }
                }
                // Second pass over the stored rows. Duplicates and border parts are only flagged
                // with IsRepeat and stay in the lists, so indices and counts do not change.
                for (int k = 1; k <= result.SmallsByRow.Count; k++)
                {
                    // Compares each part with its right neighbour; j stops at Count - 2 so j + 1
                    // stays in range. A part already flagged is skipped, so after a flagged
                    // neighbour the next part is not compared with the earlier one. Example:
                    // DistanceX 200 and DistanceY 150 give limits 120 and 90, so neighbours 100
                    // columns and 20 rows apart flag the right one.
                    for (int j = 0; j < result.SmallsByRow[k].SmallInfos.Count - 1; j++)//在这里去掉重复的
                    {
                        if (!result.SmallsByRow[k].SmallInfos[j].IsRepeat)
                        {
                            double x = result.SmallsByRow[k].SmallInfos[j].Column;
                            double nextX = result.SmallsByRow[k].SmallInfos[j + 1].Column;
                            double y = result.SmallsByRow[k].SmallInfos[j].Row;
                            double nextY = result.SmallsByRow[k].SmallInfos[j + 1].Row;
                            double disx = Math.Abs(x - nextX);
                            double disy = Math.Abs(y - nextY);
                            if (disx < newProduct.DistanceX * 0.6 && disy < newProduct.DistanceY * 0.6)
                            {
                                result.SmallsByRow[k].SmallInfos[j + 1].IsRepeat = true;
                            }
                        }

                    }
                    List<int> edgeDies = new List<int>();
                    for (int i = 0; i < result.SmallsByRow[k].SmallInfos.Count; i++)
                    {
                        if (!result.SmallsByRow[k].SmallInfos[i].IsRepeat)
                        {
                            // s1 to s4 are the distances from the offset rectangle centre to the
                            // top, bottom, left and right edges of a ShmHeight by ShmWidth area.
                            double s1 = result.SmallsByRow[k].SmallInfos[i].Row + newProduct.RectOffRow;//计算某个点到上边的距离
                            double s2 = newProduct.ShmHeight - (result.SmallsByRow[k].SmallInfos[i].Row + newProduct.RectOffRow);//计算某个点到下边的距离
                            double s3 = result.SmallsByRow[k].SmallInfos[i].Column + newProduct.RectOffCol;
                            double s4 = (newProduct.ShmWidth) - (result.SmallsByRow[k].SmallInfos[i].Column + newProduct.RectOffCol);
                            // hinf, vinf and edgeDies are computed but not read afterwards.
                            double hinf = (newProduct.DistanceX - newProduct.WaferWidth) / 2;
                            double vinf = (newProduct.DistanceY - newProduct.WaferHeight) / 2;
                            // A part is flagged when its half-size rectangle would reach past any
                            // edge. Example: ShmWidth 2000, WaferWidth 100 and centre column 1960
                            // give s4 = 40 < 50, so the part is flagged.
                            if (s1 < newProduct.WaferHeight / 2
                            || s2 < newProduct.WaferHeight / 2
                            || s3 < newProduct.WaferWidth / 2
                            || s4 < newProduct.WaferWidth / 2)
                            {
                                result.SmallsByRow[k].SmallInfos[i].IsRepeat = true;
                                edgeDies.Add(i);
                            }
                        }
                    }
                }
                //拼通道的偏移量计算
                if (newProduct.MergeChannel  && !isAngle)
                {
                    // Runs only with MergeChannel set and isAngle false; CalAngle passes true, so
                    // it skips this stage. model_channel is 1-based, hence the - 1.
                    // ModelRowOffs[k] is the row offset that the saved model positions already
                    // predict between channel k and the model channel.
                    List<double> ModelRowOffs = new List<double>();
                    List<double> ModelColOffs = new List<double>();
                    List<double> ModelAngleOffs = new List<double>();
                    List<List<double>> rowOffsetSamples = new List<List<double>>();
                    List<List<double>> colOffsetSamples = new List<List<double>>();
                    List<List<double>> angleOffsetSamples = new List<List<double>>();
                    for (int k = 0; k < newProduct.ChannelCount; k++)
                    {
                        ModelRowOffs.Add(newProduct.RegionModelRows[k] - newProduct.RegionModelRows[newProduct.model_channel - 1]);
                        ModelColOffs.Add(newProduct.RegionModelCols[k] - newProduct.RegionModelCols[newProduct.model_channel - 1]);
                        ModelAngleOffs.Add(newProduct.RegionModelAngles[k] - newProduct.RegionModelAngles[newProduct.model_channel - 1]);
                        rowOffsetSamples.Add(new List<double>());
                        colOffsetSamples.Add(new List<double>());
                        angleOffsetSamples.Add(new List<double>());
                    }
                        // At most 50 samples, and at most a third of the matches. Example: 30
                        // matches give 10 samples. Fewer than 3 matches give 0 samples; a channel
                        // without samples gets an offset of 0.
                        int sampleCount = Math.Min(50, MatchN/3);
                        // Samples are taken from the first entries of the unsorted Row/Col/Angle
                        // parameters, that is in the caller's match order, not in row order.
                        for (int k = 0; k < sampleCount; k++)
                        {
                            double row = Row[k];
                            double col = Col[k];
                            double angle = Angle[k];
                            HRegion searchRect = new HRegion();
                            searchRect.GenEmptyRegion();

                            // The search area is centred like the outline rectangle, with
                            // half-lengths scaled by ModelZoomSize.
                            searchRect.GenRectangle2(
                                        row + newProduct.RectOffRow, col + newProduct.RectOffCol, angle,
                                        newProduct.WaferWidth * newProduct.ModelZoomSize, newProduct.WaferHeight * newProduct.ModelZoomSize
                                         );
                            for (int z = 0; z < newProduct.ChannelCount; z++)
                            {
                                var fineMatch = newProduct.FineMatchs[z];
                                // The model channel adds a zero sample, so its averaged offset
                                // stays 0.
                                if (z != (newProduct.model_channel - 1))
                                {
                                    // Every other channel needs an image in result.Imgs and a
                                    // model in newModels at index z. A null there throws, and the
                                    // outer catch ends the method.
                                    HImage img = result.Imgs[z].ReduceDomain(searchRect);
                                    HTuple fineRows, fineCols, fineAngles, fineScores;
                                    // Angles in the settings are in degrees and are converted to
                                    // radians. minScore is a percentage, divided by 100. Asking
                                    // for 1 match returns only the best one.
                                    img.FindShapeModel(newModels[z], (double)new HTuple(fineMatch.angleStart).TupleRad(),
                                           (double)new HTuple(fineMatch.angleEnd).TupleRad(), fineMatch.minScore / 100.0, 1, fineMatch.overLap,
                                           "least_squares_very_high"/*不知道用几阶，只能写死*/, fineMatch.numLevels, fineMatch.greediness, out fineRows, out fineCols, out fineAngles, out fineScores
                                      );
                                    if (fineRows.TupleLength() > 0)
                                    {
                                        // The sample is the measured shift minus the shift the
                                        // models already predict. Example: model offset 12 and a
                                        // fine match 15 rows below the coarse one give a sample of
                                        // 3.
                                        double rowoffset = (double)(fineRows[0] - row);
                                        rowOffsetSamples[z].Add(rowoffset - ModelRowOffs[z]);
                                        double coloffset = (double)(fineCols[0] - col);
                                        colOffsetSamples[z].Add(coloffset - ModelColOffs[z]);
                                        double angleoffset = (double)(fineAngles[0] - angle);
                                        angleOffsetSamples[z].Add(angleoffset - ModelAngleOffs[z]);
                                    }
                                    fineRows.Dispose(); fineCols.Dispose(); fineAngles.Dispose(); fineScores.Dispose();
                                    img.Dispose(); img = null;
                                }
                                else
                                {
                                    rowOffsetSamples[z].Add(0);
                                    colOffsetSamples[z].Add(0);
                                    angleOffsetSamples[z].Add(0);
                                }
                            }
                            searchRect.Dispose(); searchRect = null;
                        }
                    // The same averaged offsets are written to every row. DefaultIfEmpty makes a
                    // channel with no samples average to 0 instead of throwing. RowOffset,
                    // ColOffset and AngleOffset must hold at least ChannelCount entries.
                    for (int k = 1; k <= result.SmallsByRow.Count; k++)//每一行
                    {
                        for (int z = 0; z < newProduct.ChannelCount; z++)
                        {
                            result.SmallsByRow[k].RowOffset[z] = rowOffsetSamples[z].DefaultIfEmpty().Average();
                            result.SmallsByRow[k].ColOffset[z] = colOffsetSamples[z].DefaultIfEmpty().Average();
                            result.SmallsByRow[k].AngleOffset[z] = angleOffsetSamples[z].DefaultIfEmpty().Average();
                        }//每一个通道
                    }//每一行
                }


                //释放空间
                rowOrder.Dispose(); rowOrder = null;
                // Only reached when no exception occurred; on the catch path these tuples are left
                // to the garbage collector.
                Rows.Dispose(); Rows = null;
                Cols.Dispose(); Cols = null;
                Angles.Dispose(); Angles = null;
                Scors.Dispose(); Scors = null;
                trows.Dispose(); trows = null;
                tcols.Dispose(); tcols = null;
                tpangles.Dispose(); tpangles = null;
                tpscor.Dispose(); tpscor = null;
                trows1.Dispose(); trows1 = null;
                tcols1.Dispose(); tcols1 = null;
                tpangles1.Dispose(); tpangles1 = null;
                tpscor1.Dispose(); tpscor1 = null;
                sortIndex.Dispose(); sortIndex = null;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller keeps whatever rows were
                // stored before the failure.
                AppLog.Error("SortMatch Error:" + ex.ToString());
            }
        }

        //decompose IMG
        public static bool DecImage(HImage imgOriginal, out HImage imgR, out HImage imgG, out HImage imgB, out HImage imgH, out HImage imgS, out HImage imgV)
        {
            // Returns true only for a three-channel image: the R, G and B planes are split out,
            // then H, S and V are computed from them. Any other channel count leaves all six
            // outputs null and returns false. If the HSV step throws, R, G and B may already be
            // set while the result is false.
            bool decomposed = false;
            imgR = null; imgG = null; imgB = null; imgH = null; imgS = null; imgV = null;
            try
            {
                int channels = imgOriginal.CountChannels();
                if (channels == 3)
                {
                    imgR = imgOriginal.Decompose3(out imgG, out imgB);
                    imgH = imgR.TransFromRgb(imgG, imgB, out imgS, out imgV, "hsv");
                    decomposed = true;
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString());
            }
            return decomposed;
        }
        /// <summary>
        /// Returns the mean gray value of image inside region and discards the deviation. A null
        /// image or region gives 0, which looks the same as a real mean of 0.
        /// </summary>
        public static double GetMean(HImage image, HRegion region)
        {
            double ret = 0;
            if (image != null && region != null)
            {
                double dev;
                ret = image.Intensity(region, out dev);
            }
            return ret;
        }

        /// <summary>
        /// Estimates the part rotation in degrees, rounded to two decimals. Returns -1000 on error,
        /// or when the rotation model is missing or finds nothing. Result holds the row-sorted
        /// matches of the model channel.
        /// </summary>
        public static double CalAngle(ProductInfo newProduct, HImage image, out ResultInfo result)
        {
            // -1000 marks failure. It is returned on an exception, when the rotation model file is
            // missing, or when the model finds no match.
            double finalret = -1000;
            TimeCount calAngleTime = new TimeCount();
            // Created first, so the out parameter is assigned on every path, including early
            // returns and exceptions.
            result = new ResultInfo();
            calAngleTime.Reset();
            List<List<HRegion>> regs = null;
            List<HShapeModel> models = null;
            try {
                int w = newProduct.WaferWidth;
                int h = newProduct.WaferHeight;

                double nA1 = 0; double nA2 = 0;
                result.Imgs = new List<HImage>();

                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                // The file name uses one ASCII character derived from model_channel - 1. It is the
                // same scheme the model loop below uses with the 0-based channel index, so this
                // names the model file of the model channel.
                string rotateModelFile = "small_" + asciiEncoding.GetString(new byte[] { (byte)(97 + newProduct.model_channel - 1) }) + ".shm";

                // A relative path, so it resolves against the process working directory, with the
                // product id as the folder name.
                string rootDir = newProduct.id + @"/";
                regs = new List<List<HRegion>>();
                for (int region_c = 0; region_c < newProduct.ChannelCount; region_c++)
                {
                    List<HRegion> channelRegions = new List<HRegion>();
                    // Files are looked up as region_<channel>_<region id>.tif. A missing file adds
                    // null, so each list stays index-aligned with MulRegions.
                    for (int region_i = 0; region_i < newProduct.MulRegions[region_c].Count; region_i++)
                    {
                        HRegion region = null;
                        if (File.Exists(rootDir + @"region_" + region_c + @"_" + newProduct.MulRegions[region_c][region_i].id + @".tif"))
                        {
                            region = new HRegion();
                            region.Dispose();//先Dispose一下
                            region.ReadRegion(rootDir + @"region_" + region_c + @"_" + newProduct.MulRegions[region_c][region_i].id + @".tif");
                        }
                        channelRegions.Add(region);
                    }
                    regs.Add(channelRegions);
                }

                //加载所有的视觉模型
                models = new List<HShapeModel>();
                var modelNames = new List<string>();

                for (int model_c = 0; model_c < newProduct.ChannelCount; model_c++)
                {
                    HShapeModel model = null;
                    modelNames.Add(asciiEncoding.GetString(new byte[] { (byte)(97 + model_c) }));
                    //加载上一次保存的模型位置
                    var modelfullpath = newProduct.id + @"/small_" + modelNames[model_c] + @".shm";
                    // A missing model file adds null. SortMatch only reads newModels in merge
                    // mode, which this method disables by passing isAngle true.
                    if (File.Exists(modelfullpath))
                    {
                        model = new HShapeModel();
                        model.ReadShapeModel(modelfullpath);
                    }
                    models.Add(model);
                    // Only the model channel's image is cloned into result.Imgs and the rest stay
                    // null, so SortMatch's crop loops add null for those channels.
                    if (model_c + 1 == newProduct.model_channel)//转角选取的通道增加
                    {
                        result.Imgs.Add(image.Clone());
                    }
                    else
                    {
                        result.Imgs.Add(null);
                    }
                }


                HRegion dieRects = new HRegion();

                if (File.Exists(rootDir + rotateModelFile))
                {
                    HShapeModel SmallShapeModel = new HShapeModel();
                    SmallShapeModel.ReadShapeModel(rootDir + rotateModelFile);
                    HTuple rows, cols, angles, scores;
                    //模板匹配：从编号上图->转角模板匹配
                    var rotateMatch = newProduct.RotateMatch;
                    // min_contrast is set from the rotation settings before the search.
                    SmallShapeModel.SetShapeModelParam("min_contrast", rotateMatch.contrast);

                    // A match count of 0 returns every match above the minimum score, not just the
                    // best one.
                    image.FindShapeModel(SmallShapeModel,
                        (double)new HTuple(rotateMatch.angleStart).TupleRad(),
                        (double)new HTuple(rotateMatch.angleEnd).TupleRad(),
                        rotateMatch.minScore / 100.0, 0, rotateMatch.overLap, "least_squares", rotateMatch.numLevels, rotateMatch.greediness,
                        out rows, out cols, out angles, out scores);
                    SmallShapeModel.Dispose(); SmallShapeModel = null;

                    if (rows.TupleLength() > 0)
                    {
                        for (int i = 0; i < rows.TupleLength(); i++)
                        {
                            // Brings each angle into the range -π to π so the mean angle below is
                            // not thrown off by wrap-around.
                            if (angles[i] > Math.PI) { angles[i] -= Math.PI * 2; }
                            if (angles[i] < -Math.PI) { angles[i] += Math.PI * 2; }
                        }
                        dieRects.GenEmptyRegion();
                        // One rectangle per match, each with half-lengths w / 2 and h / 2, built
                        // in a single call.
                        HTuple halfWidths = HTuple.TupleGenConst(rows.TupleLength(), w / 2);
                        HTuple halfHeights = HTuple.TupleGenConst(rows.TupleLength(), h / 2);
                        dieRects.GenRectangle2(rows, cols, angles, halfWidths, halfHeights);
                        halfWidths.Dispose(); halfWidths = null;
                        halfHeights.Dispose(); halfHeights = null;
                    }
                    else
                    {
                        // No match: -1000 is returned here. The finally block still releases
                        // regions and models, but the timing log at the end is skipped.
                        AppLog.Error("计算旋转角度时未匹配到点！");
                        return finalret;
                    }

                    #region 计算角度2
                    HTuple Row,
                            Col,
                            Len1,
                            Len2,
                            Phi,
                            PhiArr = new HTuple();

                    // Landscape parts: rectangles are kept only when both half-lengths lie within
                    // ±20 % of the expected values. nA1 is the negated mean match angle in
                    // degrees; for example, a mean of 0.01 rad gives about -0.57°.
                    if (w > h)
                    {
                        dieRects = dieRects.SelectShape("rect2_len1", "and", w * 0.8 / 2, w * 1.2 / 2);
                        dieRects = dieRects.SelectShape("rect2_len2", "and", h * 0.8 / 2, h * 1.2 / 2);
                        dieRects.SmallestRectangle2(out Row, out Col, out Phi, out Len1, out Len2);
                        HTuple AnglePhi = angles.TupleMean();
                        HTuple InvPhi = -AnglePhi;
                        nA1 = InvPhi.TupleDeg();
                    }
                    else
                    {
                        // Portrait parts swap the roles of w and h in the filter, and nA1 comes
                        // from rectangle orientations instead of match angles. Example: Phi 1.55
                        // rad gives π/2 - 1.55 ≈ 0.021 rad, about 1.19°. Unlike the landscape
                        // branch, this value is not negated.
                        dieRects = dieRects.SelectShape("rect2_len1", "and", h * 0.8 / 2, h * 1.2 / 2);
                        dieRects = dieRects.SelectShape("rect2_len2", "and", w * 0.8 / 2, w * 1.2 / 2);
                        dieRects.SmallestRectangle2(out Row, out Col, out Phi, out Len1, out Len2);
                        HTuple phiOffsets = new HTuple();
                        // In the portrait case, the long axis is vertical, so each Phi is
                        // converted to its offset from ±90°.
                        for (int i = Phi.TupleLength(), j = 0; j < i; j++)
                        {
                            if (Phi[j] > 0)
                            {
                                phiOffsets[j] = Math.PI / 2 - Phi[j];
                            }
                            else
                            {
                                phiOffsets[j] = -1 * Math.PI / 2 - Phi[j];
                            }
                        }
                        HTuple AnglePhi = phiOffsets.TupleMean();
                        nA1 = AnglePhi.TupleDeg();
                    }
                    // The row-line estimate runs only when the width-to-height ratio is below 2.
                    // For example, 300×200 gives 1.5 and runs, while 500×200 gives 2.5 and is
                    // skipped. A portrait part, with w ≤ h, always passes.
                    if ((double)w / h < 2)//本子视野宽高比大于2的话就不要再使用本子视野，因为本子视野只传一张大图
                    {
                        int matchN = rows.TupleLength();
                        if (matchN > 0)
                        {
                            //排序
                            result.SmallsByRow = new Dictionary<int, SmallInfoMap>();
                            HTuple rwws = rows;
                            HTuple ccls = cols;
                            // SmallsByRow is a new dictionary, so keys start at 1 without
                            // collisions. isAngle true skips the channel-offset stage, which would
                            // need the other channel images left null above.
                            SortMatch(newProduct, rwws, ccls, angles, scores, newProduct.DistanceY, ref result, true,regs,models);
                            ccls.Dispose(); ccls = null;
                            rwws.Dispose(); rwws = null;
                            //计算集合 行数大于10行再计算转角
                            if (result.SmallsByRow.Count > 10)
                            {
                                // At least 11 rows are needed. Each row with more than 3 parts
                                // gets a robust line fit, and its angle to a horizontal line is
                                // collected; shorter rows add nothing.
                                for (int k = 1; k <= result.SmallsByRow.Count; k++)//每一行
                                {
                                    HXLDCont fitRowXld = new HXLDCont();
                                    HTuple fitRowArrY = new HTuple();
                                    HTuple fitRowArrX = new HTuple();
                                    //循环遍历
                                    for (int i = 0; i < result.SmallsByRow[k].SmallInfos.Count; i++)
                                    {
                                        fitRowArrY[i] = result.SmallsByRow[k].SmallInfos[i].Row;//小die的Y值集合
                                        fitRowArrX[i] = result.SmallsByRow[k].SmallInfos[i].Column;//小die的X值集合
                                    }
                                    if (fitRowArrY.TupleLength() > 3)
                                    {
                                        fitRowXld.GenContourPolygonXld(fitRowArrY, fitRowArrX);//先生成点xld
                                        HTuple RowBegin, ColBegin, RowEnd, ColEnd, Nr, Nc, Dist;
                                        fitRowXld.FitLineContourXld(
                                                "tukey", -1, 0, 5, 2, out RowBegin,
                                                out ColBegin, out RowEnd, out ColEnd, out Nr, out Nc, out Dist
                                                );
                                        // The second line runs from the fitted line's start point
                                        // 200 columns to the right, so it is horizontal and the
                                        // result is the row's tilt against the image axis.
                                        PhiArr = PhiArr.TupleConcat(HMisc.AngleLl(RowBegin, ColBegin, RowEnd, ColEnd, RowBegin, ColBegin, RowBegin, ColBegin + 200));
                                        RowBegin.Dispose(); RowBegin = null;
                                        ColBegin.Dispose(); ColBegin = null;
                                        RowEnd.Dispose(); RowEnd = null;
                                        ColEnd.Dispose(); ColEnd = null;
                                        Nr.Dispose(); Nr = null;
                                        Nc.Dispose(); Nc = null;
                                        Dist.Dispose(); Dist = null;
                                    }
                                    fitRowXld.Dispose(); fitRowXld = null;
                                    fitRowArrY.Dispose(); fitRowArrY = null;
                                    fitRowArrX.Dispose(); fitRowArrX = null;
                                }

                                if (PhiArr.TupleLength() > 0)
                                {
                                    // Stays 0 when no row was long enough, which the combination
                                    // step below reads as "not available".
                                    nA2 = PhiArr.TupleMean().TupleDeg();
                                }
                            }
                        }
                    }
                    #endregion

                    rows.Dispose(); rows = null;
                    cols.Dispose(); cols = null;
                    angles.Dispose(); angles = null;
                    scores.Dispose(); scores = null;
                    Row.Dispose(); Row = null;
                    Col.Dispose(); Col = null;
                    Phi.Dispose(); Phi = null;
                    Len1.Dispose(); Len1 = null;
                    Len2.Dispose(); Len2 = null;
                }
                else
                {
                    // Missing rotation model: -1000 is returned without matching. The finally
                    // block still runs.
                    return finalret;
                }
                dieRects.Dispose(); dieRects = null;
                // A value of exactly 0 counts as missing. If one estimate is 0 the other is used,
                // otherwise both are averaged. Example: nA1 0.40 and nA2 0.46 give 0.43, and a
                // true angle of 0 is treated the same as a missing one.
                if (nA1 == 0)
                {
                    finalret = nA2;
                }
                else
                {
                    if (nA2 == 0)
                    {
                        finalret = nA1;
                    }
                    else
                    {
                        finalret = (nA1 + nA2) / 2;
                    }
                }
                // Rounded to two decimals, so 0.434 becomes 0.43.
                finalret = Math.Round(finalret, 2);

            }
            catch (Exception ex)
            {
                AppLog.Error("CalAngle Error:" + ex.ToString());
                // The method still reaches the timing log and returns -1000 after the finally
                // block has released regions and models.
                finalret = -1000;
            }
            finally
            {
                // Regions and models are released once SortMatch has finished with them, on
                // every path.
                if (regs != null && regs.Count > 0)
                {
                    for (int k = 0; k < regs.Count; k++)
                    {
                        if (regs[k] != null)
                        {
                            for (int p = 0; p < regs[k].Count; p++)
                            {
                                if (regs[k][p] != null)
                                {
                                    regs[k][p].Dispose();
                                    regs[k][p] = null;
                                }
                            }
                        }
                    }
                    regs.Clear(); regs = null;
                }
                if (models != null && models.Count > 0)
                {
                    for (int k = 0; k < models.Count; k++)
                    {
                        if (models[k] != null)
                        {
                            models[k].Dispose();
                            models[k] = null;
                        }
                    }
                    models.Clear();
                    models = null;
                }
            }

            // Logged only on paths that reach the end of the method; the two early returns inside
            // the try skip it.
            AppLog.Debug("计算角度耗时：" + calAngleTime.GetTime());
            return finalret;
        }
        
        static void TestMethod()
        {
            HRegion shrinked = new HRegion();
            int count = shrinked.CountObj();
            if (count >= 5)
            {
                HRegion allBigRegion = new HRegion();
                allBigRegion.GenEmptyRegion();
                for (int i = count; i > count - 5; i--)
                {
                    HRegion selected = shrinked.SelectObj(i);
                    allBigRegion = allBigRegion.ConcatObj(selected);
                }
            }


        }

        /// <summary>
        /// 获取各个负像的代表颜色
        /// </summary>
        public static string GetColorByDefect(DefectType defect)
        {
            // The colours are name strings. Any DefectType without its own case, including values
            // added later, keeps cyan.
            string ret = "cyan";
            switch (defect)
            {
                case DefectType.OK:
                    ret = "green";
                    break;
                case DefectType.FaGuangQuBuLiang:
                    ret = "pink";
                    break;
                case DefectType.FingerBuLiang:
                    ret = "yellow";
                    break;
                case DefectType.ShuangBao:
                    ret = "red";
                    break;
                case DefectType.DianJiBuLiangN:
                    ret = "blue";
                    break;
                case DefectType.DianJiBuLiangP:
                    ret = "black";
                    break;
                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Reads the first channel's pointer, pixel type and size from hObj and builds a new
        /// single-channel HImage from them. hObj must remain valid while GenImage1 reads through
        /// the pointer.
        /// </summary>
        private static HImage HObjectToHImage1(HObject hObj)
        {
            HImage hImage = new HImage();
            HTuple pointer, type, width, height;
            HOperatorSet.GetImagePointer1(hObj, out pointer, out type, out width, out height);
            hImage.GenImage1(type, width, height, pointer);
            return hImage;
        }
        /// <summary>
        /// Same as the single-channel helper, but hObj must have three channels. The three plane
        /// pointers are passed in R, G, B order to GenImage3.
        /// </summary>
        private static HImage HObjectToHImage3(HObject hObj)
        {
            HImage hImage = new HImage();
            HTuple pointerR, pointerG, pointerB, type, width, height;
            HOperatorSet.GetImagePointer3(hObj, out pointerR, out pointerG, out pointerB, out type, out width, out height);
            hImage.GenImage3(type, width, height, pointerR, pointerG, pointerB);
            return hImage;
        }

    }
}
