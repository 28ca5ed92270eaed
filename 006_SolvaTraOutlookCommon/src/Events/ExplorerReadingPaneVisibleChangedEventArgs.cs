/*
 * Event arguments reporting that an explorer's reading pane was shown or hidden, keyed by the
 * sender explorer handle; the base is built without an operation guid.
 */
using SolvaTra.Common.Context;
using System;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ExplorerReadingPaneVisibleChangedEventArgs : SolvaTraContextEventArgs
    {
        public ExplorerReadingPaneVisibleChangedEventArgs(IntPtr senderExplorerId, bool readingPaneVisible)
        {
            SenderExplorerId = senderExplorerId;
            ReadingPaneVisible = readingPaneVisible;
        }

        public bool ReadingPaneVisible { get; private set; }

        protected override string GetArgsString()
        {
            return "Visible: " + ReadingPaneVisible.ToString();
        }
    }
}
