/*
 * Declares an empty class with a parameterless constructor and no state.
 */
namespace Brivono.ImgProc
{
    public class DefectShow
    {
        public DefectShow()
        {
                
        }
    }
}
