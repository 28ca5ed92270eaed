/*
 * Shows a compact read-only view of the item a post replies to, rebuilt from user properties
 * stored on the post item. LoadDataFromPostItem reads the item type, the account id and the
 * serialized reply object. It sets the base ServiceProvider, which runs its change events and
 * connectivity check, and hands the object and a fresh image cache to the mini view. The stored
 * type later decides whether UpdatePostItemBeforeSend asks about attachments.
 */
using System.Windows.Forms;
using CommonUI;
using CommonUI.JView;
using SolvaTra.Common;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Strings;
using MessageBox = CommonUI.MessageBox;

namespace EltaRel.Components.Post.Panels
{
    /// <summary>
    /// Panel that displays the item being replied to.
    /// </summary>
    class ItemReplyPanel : DiscussionInspectorPanelBase
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private JViewMiniControl _minijView;
        /// <summary>
        /// Keeps its default value until LoadDataFromPostItem reads a defined type number.
        /// </summary>
        private MinevioObjectType _itemType;
        private DiskImageCache _imageCache;

        public ItemReplyPanel()
        {
            _minijView = new JViewMiniControl { Dock = DockStyle.Fill };
            Controls.Add(_minijView);
        }

        public override bool UpdatePostItemBeforeSend(IPostItem postItem)
        {
            using (var attachments = ComReleaser.Create(postItem.Attachments))
            {
                // Check attachment on the item type
                if (attachments.HasComObject &&
                    attachments.ComObject.Count > 0 &&
                    _itemType != MinevioObjectType.Group &&
                    _itemType != MinevioObjectType.User)
                {
                    // Turns the enum name into lowercase words for the message, so a name such as
                    // BlogPost becomes "blog post". The B at index 0 is only lowered, while the P
                    // at index 4 is lowered and gets a space inserted before it. The i++ then
                    // steps past the shifted letter so it is not visited twice.
                    System.Text.StringBuilder typeName = new System.Text.StringBuilder(_itemType.ToString());
                    for (int i = 0; i < typeName.Length; i++)
                    {
                        if (char.IsUpper(typeName[i]))
                        {
                            typeName[i] = char.ToLower(typeName[i]);
                            if (i > 0)
                            {
                                typeName.Insert(i, ' ');
                                i++;
                            }
                        }
                    }

                    // Yes lets the send continue with the attachments; No returns false.
                    return MessageBox.ShowQuestionYesNo(OStrings.Post_AttachmentNotAllowedOnType, typeName.ToString());
                }
            }

            return true;
        }

        public override void LoadDataFromPostItem(IPostItem postItem, bool isPosted)
        {
            this.Height = 130;

            // int.Parse throws if the property value is not numeric. A number that is not a
            // defined MinevioObjectType leaves _itemType unchanged.
            int itemTypeInt = int.Parse(UserPropertiesHelper.GetUserPropertyValue(postItem, PostPropertyNames.ReplyItemType));
            if (System.Enum.IsDefined(typeof(MinevioObjectType), itemTypeInt))
            {
                _itemType = (MinevioObjectType)itemTypeInt;
            }

            string providerId = UserPropertiesHelper.GetUserPropertyValue(postItem, PostPropertyNames.ServiceProviderId);

            // The cast throws when the provider found by id is of another type.
            ServiceProvider = (SolvaTra.Providers.Minevio.MinevioServiceProvider)OutlookContext.Context.ProvidersManager.GetProviderById(providerId);

            string jReplyObjText = UserPropertiesHelper.GetUserPropertyValue(postItem, PostPropertyNames.JReplyObj);
            JsonObject jViewItem = JsonObject.Deserialize(jReplyObjText);

            // Prepare image cache
            _imageCache.SafeDispose();
            // The previous cache is disposed before a new one is taken, so loading again replaces
            // it instead of keeping both.
            _imageCache = OutlookContext.Context.ImageCacheManager.GetCache();

            try
            {
                _minijView.SetJViewItem(jViewItem, _imageCache);
            }
            catch (System.Exception ex)
            {
                // Errors from the mini view are only logged, so loading the post item still
                // completes.
                _log.Error("Exception in mini jView set item", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            _imageCache.SafeDispose();
            _imageCache = null;

            _minijView.SafeDispose();
            _minijView = null;

            base.Dispose(disposing);
        }
    }
}
