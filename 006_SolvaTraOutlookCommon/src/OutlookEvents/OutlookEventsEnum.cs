/*
 * Internal identifiers for Outlook events, with explicit values 1 to 21. There is no zero member,
 * so default(OutlookEventsEnum) matches no name. Adding a new event means choosing an unused
 * number, because existing values may be stored or compared.
 */
namespace SolvaTra.Outlook.Common.OutlookEvents
{
    internal enum OutlookEventsEnum
	{
		NewExplorer = 1,
		ExplorerSelectionChange = 2,
		ExplorerBeforeFolderSwitch = 3,
		ExplorerFolderSwitch = 4,
		ExplorerClose = 5,
		ExplorerActivate = 6,
		ExplorerBeforeItemCopy = 7,
		ExplorerBeforeItemCut = 8, 
		ExplorerBeforeItemPaste = 9,
		ExplorerBeforeViewSwitch = 10,
		ExplorerViewSwitch = 11,
        SyncEnd = 12,
        NewInspector = 13,
		InspectorClose = 14,
		InspectorActivate = 15,
		InspectorDeactivate = 16,
        FolderContextMenuDisplay = 17,
        ItemContextMenuDisplay = 18,
		Quit = 19,
		ExplorerInlineResponse = 20,
		ExplorerInlineResponseClose = 21
	}
}
