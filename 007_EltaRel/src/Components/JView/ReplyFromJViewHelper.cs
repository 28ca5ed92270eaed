/*
 * Opens the reply user interface for an item shown in jView. For Minevio, HandleRelpy first copies
 * user, server and external data from the item JSON into the object being replied to. It then
 * either shows a direct-message form or raises an OpenDiscussionEventArgs that carries the
 * serialized reply target. For Producteev, it shows a note form for the task. Each form is shown
 * modeless and is disposed through OnFormClose when it closes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using SolvaTra.Common.Context;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Minevio;
using SolvaTra.Providers.Producteev;
using EltaRel.Components.JView.JsonWrap;
using EltaRel.Components.Post;
using EltaRel.UI.Producteev;
using CommonExtensions = SolvaTra.Common.Utilities.CommonExtensions;

namespace EltaRel.Components.JView
{
    /// <summary>
    /// Interact with jView
    /// </summary>
    internal static class ReplyFromJViewHelper
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reply on item
        /// </summary>
        /// <param name="providerId">Provider id</param>
        /// <param name="rootTypeId">item root type id</param>
        /// <param name="rootItemId">item root id</param>
        /// <param name="jViewItem">jView item json</param>
        /// <param name="jViewComment">jView comment json</param>
        public static void HandleRelpy(string providerId, int rootTypeId, long rootItemId, JsonObject jViewItem, JsonObject jViewComment)
        {
            // An unknown provider id only logs a warning, and nothing is opened.
            var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(providerId);
            if (provider != null)
            {
                // This has to run first, because ReplyToDiscussion serializes the comment or item
                // after FixReplyToItemData has added the user, ServerUri and external fields to
                // it.
                FixReplyToItemData(jViewItem, jViewComment);

                // Direct messages get their own form. Every other root type, including threads and
                // posts, goes to the discussion path.
                if (rootTypeId == (int)SonarType.Message)
                {
                    ReplyToDirectMessage(provider, jViewItem);
                }
                else
                {
                    ReplyToDiscussion(provider, rootTypeId, rootItemId, jViewItem, jViewComment);
                }
            }
            else
            {
                _log.WarnFormat("Can't handle reply, couldn't find service provider: {0}", providerId);
            }
        }

        /// <summary>
        /// Replay on producteev notification
        /// </summary>
        /// <param name="providerId"> provider id</param>
        /// <param name="jViewItem"> jview item</param>
        public static void HandleProducteevReply(string providerId, ProducteevJViewJson jViewItem)
        {
            var provider = OutlookContext.Context.ProducteevManager.GetProviderById(providerId);
            if (provider != null)
            {
                _log.Info("Replying on a direct message...");

                // Show reply form
                var replyForm = new AddNoteForm(provider, jViewItem.TaskId, jViewItem.Title);
                // OnFormClose unsubscribes and disposes the form, because Show is modeless and the
                // form is held only by this local variable.
                replyForm.Closed += OnFormClose;

                replyForm.CenterFormByWindow(OutlookHelper.GetActiveWindowHandle());
                replyForm.Show();
                // TopMost is set after Show so the form comes to the front. It is then cleared
                // asynchronously on the UI context so the form does not stay above other windows.
                replyForm.TopMost = true;
                SolvaTraContext.Context.InvokeFormAsync(() => replyForm.TopMost = false);
            }
            else
            {
                _log.WarnFormat("Can't handle reply, couldn't find service provider: {0}", providerId);
            }
        }

        /// <summary>
        /// Fixes reply to item json.
        /// [Please note: When the DirectMessage is a reply to another direct message,
        ///  we need to get the correct user from the users collection] 
        /// </summary>
        private static void FixReplyToItemData(JsonObject jViewItem, JsonObject jViewComment)
        {
            // The comment, when one is given, is the reply target; otherwise the item itself is.
            var itemJsonData = jViewComment ?? jViewItem;

            var itemUserId = itemJsonData.GetString("userId");
            // The user record is taken from the item's users dictionary, keyed by the target's
            // userId, so a reply to a comment gets the comment author's user.
            itemJsonData["user"] = jViewItem["users"].Dictionary.GetValue(itemUserId);

            if (jViewComment != null)
            {
                // ServerUri is always copied from the parent item into the comment. The external
                // flag is copied only when the item has it set to true.
                jViewComment["ServerUri"] = jViewItem["ServerUri"];

                if (jViewItem.TryGetBoolean("external", false))
                {
                    jViewComment["external"] = jViewItem["external"];
                }
            }
        }

        /// <summary>
        /// Replay on direct message
        /// </summary>
        private static void ReplyToDirectMessage(IMinevioServiceProvider provider, JsonObject jViewItem)
        {
            // Services older than DirectMessageVersionSupported cannot take a direct-message
            // reply, so the user gets a warning that names the required version instead.
            if (provider.ServiceVersion >= ReplyDirectMessageForm.DirectMessageVersionSupported)
            {
                _log.Info("Replying on a direct message...");

                var resourceId = jViewItem.GetString("id");
                var receipientId = jViewItem.TryGetString("browseId", false);

                // Show reply form
                var replyForm = new ReplyDirectMessageForm(provider, resourceId, receipientId);
                replyForm.Closed += OnFormClose;

                replyForm.CenterFormByWindow(OutlookHelper.GetActiveWindowHandle());
                replyForm.Show();
                replyForm.TopMost = true;
                SolvaTraContext.Context.InvokeFormAsync(() => replyForm.TopMost = false);
            }
            else
            {
                _log.WarnFormat("Can't reply on direct message due to minevio version {0}", provider.ServiceVersion);

                CommonUI.MessageBox.ShowWarningOk(OStrings.Post_DirectMessageVersionSupport,
                                 ReplyDirectMessageForm.DirectMessageVersionSupported.ToString(3));
            }
        }

        /// <summary>
        /// handles form close, occurred when send direct message is completed.
        /// </summary>
        private static void OnFormClose(object sender, EventArgs e)
        {
            _log.Info("Done replying on direct message with result");

            // Dispose form handle
            var form = (Form)sender;
            // The same handler serves both reply forms. It detaches itself and disposes whichever
            // form closed.
            form.Closed -= OnFormClose;
            form.SafeDispose();
        }

        /// <summary>
        /// Replay on discussion
        /// </summary>
        private static void ReplyToDiscussion(IMinevioServiceProvider provider, int rootTypeId, long rootItemId, JsonObject jViewItem, JsonObject jViewComment)
        {
            _log.InfoFormat("Replying on a message / Thread... commenting on '{0}'", jViewComment != null ? "comment" : "item");

            var subject = GetSubjectForReply(jViewItem);
            var itemToSocialize = jViewComment ?? jViewItem;

            // A reply to a comment is sent as type Comment unless the root is a Thread or Post, in
            // which case the root type is kept. For example, a comment under a Thread gives
            // Thread. With no comment, the type is always rootTypeId.
            var itemType = (jViewComment != null) && 
                (rootTypeId != (int)SonarType.Thread) && 
                (rootTypeId != (int)SonarType.Post) 
                ? (int)SonarType.Comment 
                : rootTypeId;

            var argItems = new Dictionary<PostPropertyNames, string>
            {
                { PostPropertyNames.ServiceProviderId,  provider.UniqueId },
                { PostPropertyNames.JReplyObj,  JsonObject.Serialize(itemToSocialize) },
                { PostPropertyNames.ReplyItemId,    itemToSocialize.TryGetLong("id", null).ToString() },
                { PostPropertyNames.ReplyItemType,  itemType.ToString() },
                { PostPropertyNames.ReplyBrowseId,  itemToSocialize.TryGetString("browseId", true) },
                { PostPropertyNames.RootItemId,     rootItemId.ToString() },
                { PostPropertyNames.RootItemType,   rootTypeId.ToString() },
            };

            // The discussion opens only when CheckProvider(false) passes; otherwise the prepared
            // arguments are dropped without notice.
            if (provider.CheckProvider(false))
            {
                // Open reply / comment on discussion
                var args = new OpenDiscussionEventArgs(DiscussionType.ReplyFromPreview, subject, argItems);
                SolvaTraContext.Context.InvokeAsync(typeof(ReplyFromJViewHelper), args);
            }
        }

        private static string GetSubjectForReply(JsonObject itemJsonData)
        {
            var subject = itemJsonData.TryGetString("title", false);
            if (!string.IsNullOrEmpty(subject))
            {
                // The title is passed through StripHtml before the "RE: " prefix is added. An
                // empty or missing title is returned without the prefix.
                subject = "RE: " + subject.StripHtml(true);
            }
            return subject;
        }
    }
}
