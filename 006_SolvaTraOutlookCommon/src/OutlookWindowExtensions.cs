using System;

namespace SolvaTra.Outlook.Common
{
    public static class OutlookWindowExtensions
    {
        /// <summary>
        /// The explorer's table view (its list of items) window, or zero when it has none.
        /// </summary>
        public static IntPtr GetTableView(this IntPtr explorerHandle)
        {
            return CustomRegions.CustomRegionLocationHelper.GetTableViewHandle(explorerHandle);
        }
    }
}
