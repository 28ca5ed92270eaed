/*
 * Limits on how a task pane's dock position may change; the values cross COM as plain numbers.
 */
namespace Office.Common.Interop.CTP
{
    public enum CTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNone = 0,
        msoCTPDockPositionRestrictNoChange = 1,
        msoCTPDockPositionRestrictNoHorizontal = 2,
        msoCTPDockPositionRestrictNoVertical = 3
    }
}
