/*
 * Holds the results of one defect-inspection pass: Halcon regions, counts, timing, size and
 * identity fields, and lists of flaw records. The constructor puts every field in a zero or empty
 * state and creates both lists, so callers can fill them at once. Dispose releases each region and
 * flaw record it holds and sets each reference to null. A second call therefore finds only nulls
 * and releases nothing again. ToString joins the identity and size fields into one labelled line
 * for display or logging.
 */
using HalconDotNet;
using Brivono.Common;
using System;
using System.Collections.Generic;

namespace Brivono.ImgProc
{
    public class DefectData : IDisposable
    {
        public HRegion TransRegion;

        public HRegion TransRegionEro;

        public HRegion DefectRegion;

        /// <summary>
        /// 缺陷数量
        /// </summary>
        public int DefectCount;

        /// <summary>
        /// 耗时
        /// </summary>
        public double ProcTime;
        /// <summary>
        /// 发现缺陷
        /// </summary>
        public bool Found;

        public double width;
        public double height;

        public double area;

        public int regionID;

        public int defectID;

        public string funtype;

        public int imgchannel;

        public FlawInfo flawInfo;


        public List<FlawInfo> flawInfos;

        /// <summary>
        /// 单张图像缺陷所有信息
        /// </summary>
        public List<PreFlawInfo> preFlawInfos;

        public DefectData()
        {
            this.TransRegion = null;
            this.TransRegionEro = null;
            this.DefectRegion = null;
            this.DefectCount = 0;
            this.ProcTime = 0;
            this.Found = false;
            this.width = 0;
            this.height = 0;
            this.area = 0;
            this.regionID = 0;
            this.defectID = 0;
            this.funtype = "";
            this.imgchannel = 0;
            this.flawInfo = null;
            // Both lists start empty rather than null, so code that receives a new instance can
            // call Add on them without a null check.
            this.flawInfos = new List<FlawInfo>();
            this.preFlawInfos = new List<PreFlawInfo>();
        }

        public void Dispose()
        {
            if (this.TransRegion != null)
            {
                this.TransRegion.Dispose();
                this.TransRegion = null;
            }
            if (this.TransRegionEro != null)
            {
                this.TransRegionEro.Dispose();
                this.TransRegionEro = null;

            }
            if (this.DefectRegion != null)
            {
                this.DefectRegion.Dispose();
                this.DefectRegion = null;
            }
            if (this.flawInfo != null)
            {
                this.flawInfo.Dispose();
                this.flawInfo = null;
            }
            // Each entry is disposed and replaced with null but stays in the list, so Count is
            // unchanged after Dispose. Code that reads the list afterwards must expect null
            // entries.
            if (this.flawInfos != null && this.flawInfos.Count > 0)
            {
                for (int i = 0; i < this.flawInfos.Count; i++)
                {
                    if (this.flawInfos[i] != null)
                    {
                        this.flawInfos[i].Dispose();
                        this.flawInfos[i] = null;
                    }
                }
            }
            if (this.preFlawInfos != null && this.preFlawInfos.Count > 0)
            {
                for (int i = 0; i < this.preFlawInfos.Count; i++)
                {
                    if (this.preFlawInfos[i] != null)
                    {
                        this.preFlawInfos[i].Dispose();
                        this.preFlawInfos[i] = null;
                    }
                }
            }
        }

        public override string ToString()
        {
            // The numbers use default ToString formatting, so the decimal separator of area, width
            // and height follows the current culture.
            return "区域:" + this.regionID.ToString() + ",缺陷:" + this.defectID.ToString() + ",通道:" + this.imgchannel.ToString()
                 +",方法:"+this.funtype+",特征值:"+this.area.ToString() + ",宽:" + this.width.ToString() + ",高:" + this.height.ToString();
        }
    }
}
