/*
 * Builds and parses the "ProducteevPost-networkId-taskId" marker that links a mail item to a task.
 * A mail's reply-recipient names are recognised as this marker only while the ProducteevManager
 * has at least one provider, and are then split into network and task IDs. The file also derives a
 * .msg file name from a mail subject.
 */
using System;
using System.Linq;
using System.Reflection;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using EltaRel.Components.JView.Items;
using OutlookContext = SolvaTra.Outlook.Common.OutlookContext;

namespace EltaRel.Components.Producteev
{
    internal static class ProducteevUtils
    {
        #region Private fields

        /// <summary>
        /// Prefix shared by encoding and recognition; the decoder checks the shorter "producteev"
        /// prefix, which this value also satisfies.
        /// </summary>
        private const string ProducteevPostBillingInfo = "ProducteevPost";
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Producteev notification post

        public static string EncodeProducteevNotificationItem(string networkId, string taskId)
        {
            string encodedString = null;
            // If either ID is empty the result is null rather than a partial marker.
            if (!networkId.IsNullOrEmpty() && !taskId.IsNullOrEmpty())
            {
                encodedString = string.Format("{0}-{1}-{2}", ProducteevPostBillingInfo, networkId, taskId);
            }
            return encodedString;
        }

        public static ProducteevJViewItem GetProducteevNotificationItem(string replyRecipientNames, string entryId)
        {
            ProducteevJViewItem item = null;
            // Returns null unless the text carries the marker and decodes cleanly.
            if (!replyRecipientNames.IsNullOrEmpty() && IsProducteevReplyToSignature(replyRecipientNames))
            {
                item = DecodeProducteevNotificationItem(replyRecipientNames, entryId);
            }
            return item;
        }

        public static string GetFileNameForSubject(string subject)
        {
            string fileName;
            if (subject.IsNullOrEmpty())
                fileName = "Email.msg";
            else if (subject.Length > 100)
                fileName = subject.Substring(0, 100) + ".msg";
            else
                fileName = subject + ".msg";
            fileName = PathHelper.RemoveIllegalCharacters(fileName);
            return fileName;
        }

        #endregion

        #region Private methods

        private static bool IsProducteevReplyToSignature(string inReplyTo)
        {
            if (!inReplyTo.IsNullOrEmpty() && OutlookContext.Context.ProducteevManager != null && OutlookContext.Context.ProducteevManager.Providers.Any())
            {
                // Matching ignores case, so "producteevpost-..." is accepted too.
                if (inReplyTo.StartsWith(ProducteevPostBillingInfo, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private static ProducteevJViewItem DecodeProducteevNotificationItem(string dataStr, string entryId = null)
        {
            ProducteevJViewItem item = null;
            try
            {
                if (!dataStr.IsNullOrEmpty() && dataStr.StartsWith("producteev", StringComparison.OrdinalIgnoreCase))
                {
                    string[] parts = dataStr.Split('-');
                    // The text must split into exactly three dash-separated parts with two
                    // 24-character IDs, such as "ProducteevPost-" plus 24 characters, a dash and
                    // 24 more; an ID containing '-' yields extra parts and no item.
                    if (parts.Length == 3 && parts[1].Length == 24 && parts[2].Length == 24)
                    {
                        item = new ProducteevJViewItem();
                        item.TaskId = parts[2];
                        item.NetworkId = parts[1];
                        item.MailItemEntryId = entryId;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("Failed parsing notification email address", e);
            }
            return item;
        }

        #endregion
    }
}
