/*
 * Context event arguments reporting which control was shown in a custom explorer region. They tie
 * together the sending explorer handle, the region location and a control kind. The constructor
 * stores all three, and GetArgsString renders the location and the control as text.
 */
using System;
using SolvaTra.Common.Context;
using SolvaTra.Outlook.Common.CustomRegions.Entities;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class MultiRegionControlShownEventArgs : SolvaTraContextEventArgs
    {
        public enum MultiRegionControl
        {
            SearchResults,
            StreamsView,
            ProducteevView,
            OutlookSearch,
            FolderGridView,
            GroupOrUserItemSelected
        }

        /// <summary>
        /// Location can be set only by the constructor, but Control has a public setter, so a
        /// handler can change it after construction.
        /// </summary>
        public CustomExplorerRegionLocation Location { get; private set; }
        public MultiRegionControl Control { get; set; }

        public MultiRegionControlShownEventArgs(IntPtr explorerId, CustomExplorerRegionLocation location, MultiRegionControl control) :
            base()
        {
            SenderExplorerId = explorerId;
            Location = location;
            Control = control;
        }

        protected override string GetArgsString()
        {
            // For example, this prints "Location: <location>, Control: StreamsView", using the
            // enum names of both values.
            return string.Format("Location: {0}, Control: {1}", Location, Control);
        }
    }
}
