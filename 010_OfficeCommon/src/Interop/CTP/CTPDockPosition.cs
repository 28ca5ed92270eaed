/*
 * Where a custom task pane is docked, or floating; these numbers are passed to COM as they are.
 */
namespace Office.Common.Interop.CTP
{
    public enum CTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4
    }
}
