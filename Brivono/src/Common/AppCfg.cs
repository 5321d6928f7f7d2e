using System.Collections.Generic;
using Brivono.ImgProc;

namespace Brivono.Common
{
    /// <summary>
    /// 程序配置
    /// </summary>
    public class AppCfg
    {
        public static AppCfg Cfg { get; set; } = new AppCfg();

        public static List<object> ImgWriters { get; set; }

        public bool showMode { get; set; }

        /// <summary>
        /// The same product as CDP.CurrProduct: setting one sets both.
        /// </summary>
        public ProductInfo CurrProduct
        {
            get { return CDP.CurrProduct; }
            set { CDP.Refresh(value); }
        }

        public bool saveReport { get; set; }

        public string save_path { get; set; } = "";

        public bool save_ng { get; set; }
    }
}
