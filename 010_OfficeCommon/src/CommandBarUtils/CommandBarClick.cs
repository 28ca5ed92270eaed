/*
 * Callback type for a click on a created command bar control.
 */
namespace Office.Common.CommandBarUtils
{
    public delegate void CommandBarClick(CommandBarClickArgs args);
}
