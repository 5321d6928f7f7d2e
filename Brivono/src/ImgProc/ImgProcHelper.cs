using System;
using System.Xml.Serialization;
using HalconDotNet;
using Brivono.Common;
using System.Windows;

namespace Brivono.ImgProc
{
    public static class ImgProcHelper
    {
        /// <summary>
        /// 创建图像处理对象
        /// </summary>
        /// <param name="sClassName">对象名称</param>
        /// <param name="sAssembleName">程序集名称</param>
        public static IImgProc CreateProcByName(string sClassName, string sAssembleName = null)
        {
            IImgProc proc = null;
            try
            {
                // Type.GetType with no assembly-qualified name searches only the calling assembly
                // and mscorlib, so a type in another assembly needs sAssembleName.
                Type type = Type.GetType(sAssembleName == null ? sClassName : sClassName + ", " + sAssembleName, true);
                object instance = Activator.CreateInstance(type);
                if (instance != null)
                {
                    if (instance is IImgProc)
                    {
                        proc = (IImgProc)instance;
                    }
                }
            }
            catch (Exception ex)
            {
                AppLog.Error(ex.ToString());
            }
            return proc;
        }
    }
}
