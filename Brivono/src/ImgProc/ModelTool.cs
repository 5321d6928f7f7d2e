/*
 * Holds the shape-matching template and region lists for CDP.CurrProduct. InitFiles must run after
 * a product is chosen, and it resets both lists to empty.
 */
using HalconDotNet;
using Brivono.Common;
using System;
using System.Collections.Generic;
using System.IO;

namespace Brivono.ImgProc
{
    public class ModelTool
    {

        public List<String> regionFiles;
        public List<HRegion> hRegions;
        //缩小后的模板
        public HShapeModel shapeModel;
        private string modelPath = "";


        public ModelTool()
        {
            regionFiles = null;
            hRegions = null;
            shapeModel = null;
        }

        /// <summary>
        /// Returns false and changes nothing when no product is current.
        /// </summary>
        public bool InitFiles()
        {
            bool result = false;
            if (CDP.CurrProduct != null)
            {
                regionFiles = new List<String>();
                hRegions = new List<HRegion>();

                // The path is relative, so it resolves against the working directory; for example,
                // an id of 7 looks for 7/small.shm.
                modelPath = CDP.CurrProduct.id + "/";
                
                // The template is loaded only when small.shm exists, and only then is the result
                // true; otherwise shapeModel keeps whatever it held before.
                if(File.Exists(modelPath + "small.shm"))
                {
                    shapeModel?.Dispose();
                    shapeModel = new HShapeModel();
                    shapeModel.ReadShapeModel(modelPath + "small.shm");
                    result = true;
                }
            }

            return result;
        }




    }
}
