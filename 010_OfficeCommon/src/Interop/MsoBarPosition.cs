/*
 * Where a command bar sits; the values run from 0 to 6.
 */
namespace Office.Common.Interop
{
    public enum MsoBarPosition
    {
        msoBarLeft = 0,
        msoBarTop = 1,
        msoBarRight = 2,
        msoBarBottom = 3,
        msoBarFloating = 4,
        msoBarPopup = 5,
        msoBarMenuBar = 6
    }
}
