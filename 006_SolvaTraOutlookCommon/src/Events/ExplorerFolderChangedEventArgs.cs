/*
 * Event arguments that carry a snapshot of the folder an explorer has switched to: its identity,
 * entry id, path, display name, default item type and whether web view is on. They are tagged with
 * the sender explorer handle and an operation guid. Only the identity and the path appear in the
 * log text.
 */
using System;
using SolvaTra.Common.Context;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ExplorerFolderChangedEventArgs : SolvaTraContextEventArgs
    {
        #region Constructors
        /// <summary>
        /// The guid goes to the base constructor, while SenderExplorerId is inherited and assigned
        /// here.
        /// </summary>
        public ExplorerFolderChangedEventArgs(Guid guid, IntPtr senderExplorerId, string folderEntryId, OlItemType defaultItemType, OutlookFolderIdentity currentFolderIdentity, string folderName, string folderPath, bool webViewOn) :
            base(guid)
        {
            SenderExplorerId = senderExplorerId;
            FolderIdentity = currentFolderIdentity;
            FolderEntryId = folderEntryId;
            FolderPath = folderPath;
            DefaultItemType = defaultItemType;
            WebViewOn = webViewOn;
            FolderName = folderName;
        }
        #endregion

        #region Properties

        public OutlookFolderIdentity FolderIdentity { get; private set; }

        public string FolderEntryId { get; private set; }

        public string FolderPath { get; private set; }

        /// <summary>
        /// Unlike the other properties, FolderName and WebViewOn have public setters, so handlers
        /// can change them after construction.
        /// </summary>
        public string FolderName { get; set; }

        public OlItemType DefaultItemType { get; private set; }

        public bool WebViewOn { get; set; }

        #endregion

        #region Overridden Methods

        protected override string GetArgsString()
        {
            return string.Format("Identity: {0}, Path: {1}", FolderIdentity, FolderPath);
        }
        #endregion
    }
}
