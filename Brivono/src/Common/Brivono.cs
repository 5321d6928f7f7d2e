/*
 * Callback signatures that hand a ResultInfo back when an inspection or a sort finishes.
 */
namespace Brivono.Common
{
    public delegate void InspectDoneHandler(int nBigIndex, ResultInfo result);
    public delegate void SortDoneHandler(ResultInfo result);
}
