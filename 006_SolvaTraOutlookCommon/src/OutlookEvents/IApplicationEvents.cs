/*
 * Outlook application event sink, declared as dispatch-only, so events arrive by DispId and member
 * order has no effect.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.OutlookEvents
{
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("0006302C-0000-0000-C000-000000000046")]
    [ComImport]
    public interface IApplicationEvents
    {
        /// <summary>
        /// Unlike the other events, Quit is declared as returning int.
        /// </summary>
        [DispId(61447)]
        int Quit();

        [DispId(64322)]
        void FolderContextMenuDisplay(object commandBar, object folder);

        [DispId(64321)]
        void ItemContextMenuDisplay(object commandBar, object selection);
    }
}
