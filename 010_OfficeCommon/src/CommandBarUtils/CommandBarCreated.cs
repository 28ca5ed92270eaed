/*
 * Callback type run after a command bar control has been created.
 */
namespace Office.Common.CommandBarUtils
{
    public delegate void CommandBarCreated(CommandBarCreatedArgs args);
}
