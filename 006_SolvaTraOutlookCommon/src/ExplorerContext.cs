/*
 * Holds the per-window state for one Outlook explorer, identified by the handle passed at
 * construction. The social bar state is read from configuration once, when the object is created.
 * Every other property is a plain settable value describing the current folder, item, contact,
 * search and pane toggles.
 */
using System;
using SolvaTra.Common.Config;
using SolvaTra.Common.Objects;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common
{
    public sealed class ExplorerContext
    {
        /// <summary>
        /// The stored setting is cast straight to SocialBarState, falling back to 0 when it is
        /// absent, so an integer matching no enum member still casts without error.
        /// </summary>
        public ExplorerContext(IntPtr explorerId)
        {
            ExplorerHandle = explorerId;
            SocialBarState = (SocialBarState)ConfigManager.GetInt(SettingName.OutlookRightClickSocialBar, 0);
        }

        /// <summary>
        /// Only the constructor assigns this here, so it stays fixed for the object's lifetime.
        /// </summary>
        public IntPtr ExplorerHandle { get; private set; }

        public Guid ContactChangeGuid { get; set; }

        public Contact CurrentContact { get; set; }

        public Guid SearchGuid { get; set; }

        public Guid SelectionChangeGuid { get; set; }

        public string CurrentFolderEntryId { get; set; }

        public OlItemType CurrentFolderDefaultItemType { get; set; }

        public string CurrentFolderPath { get; set; }

        public string CurrentFolderName { get; set; }

        public OutlookFolderIdentity CurrentFolderIdentity { get; set; }

        public string CurrentFolderStoreId { get; set; }

        public string CurrentItemEntryId { get; set; }

        public string CurrentItemMessageClass { get; set; }

        public string CurrentItemReplyRecipientNames { get; set; }

        public bool? CurrentItemHasAttachments { get; set; }

        public string CurrentPostItemBillingInfo { get; set; }

        public SocialBarState SocialBarState { get; set; }

        public bool ReadingPaneVisible { get; set; }

        public bool ReadingPaneMiniSocialAutoSwitch { get; set; }

        public bool WebViewOn { get; set; }

        public bool PostBarsEnabled { get; set; }

        public bool AttachmentsBarsEnabled { get; set; }

        public string LastFolderId { get; set; }
    }
}
