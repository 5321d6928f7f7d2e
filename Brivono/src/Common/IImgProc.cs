/*
 * Contract for image processors: Init prepares from an optional product, and Process fills a
 * ResultInfo.
 */
using HalconDotNet;

namespace Brivono.Common
{
    public interface IImgProc
    {
        void Process(ResultInfo result);
        bool Init(ProductInfo product = null);
    }
}
