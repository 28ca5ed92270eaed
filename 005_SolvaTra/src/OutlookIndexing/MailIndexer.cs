/*
 * Turns a batch of Outlook items from one store into four index writers (mail, attachment,
 * appointment and contact) and returns them together as an IndexSet. BuildIndex creates the
 * writers and passes each item through the mail, attachment, appointment and contact steps in that
 * order. Each step checks the item's message class or its sender and recipient data, then adds
 * data/metadata pairs to its own writer. The only state kept between calls is a per-store record
 * of email addresses and the display names already written for them, so a contact entry is added
 * only when an unseen address or name appears for that store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using System.Runtime.CompilerServices;
using System.Reflection;
using SolvaTra.Outlook.Components.Indexing.Entities;
using SolvaTra.Outlook.Components.Indexing;
using SolvaTra.Common;
using SolvaTra.Common.Objects;
namespace OutlookIndexing {
	internal sealed class MailIndexer {
		private static readonly ILog Log;

		/// <summary>
		/// Keyed first by store id, then by email address; the set holds the display names already
		/// written for that address. It lives as long as this MailIndexer, so later BuildIndex
		/// calls for the same store skip contacts written by earlier calls.
		/// </summary>
		private readonly Dictionary<string, Dictionary<string, HashSet<string>>> contactsByStore;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IndexSet BuildIndex(string storeId, ICollection<OutlookItem> items) {
			IndexWriter mailWriter = new IndexWriter(storeId, 
				IndexItemType.Mail, false);
			IndexWriter attachmentWriter = new IndexWriter(storeId, 
				IndexItemType.Attachment, false);
			IndexWriter appointmentWriter = new IndexWriter(storeId, 
				IndexItemType.Appointment, false);
			IndexWriter contactWriter = new IndexWriter(storeId, 
				IndexItemType.Contact, false);
			// The inner map is created on the first call for a store id and reused on every later
			// call.
			if (!contactsByStore.ContainsKey(storeId)) {
				contactsByStore[storeId] = new Dictionary<string, HashSet<string>>();
			}
			var knownContacts = contactsByStore[storeId];
			foreach (OutlookItem item in items) {
				// An exception in any step is logged with the entry id and the loop moves on to
				// the next item. Entries that earlier steps already added for that item stay in
				// their writers.
				try
				{
					IndexMail(item, mailWriter);
					IndexAttachments(item, attachmentWriter);
					IndexAppointment(item, appointmentWriter);
					IndexContacts(item, contactWriter, knownContacts);
				}
				catch (Exception ex)
				{
					Log.ErrorFormatEx(
						"Error indexing item. [EntryId: {0}]", 
						ex, 
						item.GetEntryId());
				}
			}
			return new IndexSet(mailWriter, 
				attachmentWriter, 
				appointmentWriter, 
				contactWriter);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void IndexMail(OutlookItem item, 
			IndexWriter writer) {
			// This is a case-insensitive prefix match, so message classes such as "IPM.Note.SMIME"
			// also count as mail.
			if (item.GetMessageClass().
				StartsWith("IPM.Note", 
				StringComparison.InvariantCultureIgnoreCase)) {
				IndexingData data = new IndexingData() {
					Body = item.GetBody(), 
					From = item.GetSender() == null ? string.Empty : string.Format("{0} ({1})",
						item.GetSender().DisplayName, 
						item.GetSender().Email), 
					Subject = item.GetSubject(), 
					Attachments = CommonUtils.JoinStrings(item.GetAttachmentNames(), 
						" "), 
					To = item.GetTo()
				};
				IndexingMetadata metadata = new IndexingMetadata() {
					ItemId = item.GetEntryId(), 
					LastModified = item.GetLastModified(), 
					ConversationId = ConversationHelper.GetConversationId(item.GetConversationIndex()), 
					ConversationIndex = item.GetConversationIndex(), 
					Type = IndexItemType.Mail, 
					DisplayTime = item.DisplayTime
				};
				writer.GetEntries().Add(data, metadata);
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void IndexAttachments(OutlookItem item, 
			IndexWriter writer) {
			if (item.GetAttachmentNames() != null) {
				// Only message classes starting with the mail or appointment prefix produce
				// attachment entries.
				if (item.GetMessageClass().
					StartsWith("IPM.Note", 
					StringComparison.InvariantCultureIgnoreCase) || 
					item.GetMessageClass().
					StartsWith("IPM.Appointment", 
					StringComparison.InvariantCultureIgnoreCase)) {
					// The attachment's position in the list becomes SeconderyItemId, which tells
					// apart entries that share an ItemId; the third attachment gets "2". Null or
					// empty names are skipped, but they still use up an index.
					for (int index = 0; index < item.GetAttachmentNames().Count; index++) {
						string attachmentName = item.GetAttachmentNames()[index];
						if (!attachmentName.IsNullOrEmpty()) {
							IndexingData data = new IndexingData() {
								From = item.GetSender() == null ? string.Empty : string.Format("{0} ({1})",
									item.GetSender().DisplayName, 
									item.GetSender().Email), 
								To = item.GetTo(), 
								Subject = attachmentName
							};
							IndexingMetadata metadata = new IndexingMetadata() {
								ItemId = item.GetEntryId(), 
								SeconderyItemId = index.ToString(), 
								LastModified = item.GetLastModified(), 
								Title = attachmentName, 
								Type = IndexItemType.Attachment, 
								DisplayTime = item.DisplayTime
							};
							writer.GetEntries().Add(data, metadata);
						}
					}
				}
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void IndexContacts(OutlookItem item, 
			IndexWriter writer, 
			Dictionary<string, HashSet<string>> knownContacts) {
			
			// The sender needs a non-empty email here. Recipients need only a non-empty display
			// name; a missing recipient email is caught in AddContact, which logs a warning.
			if (item.GetSender() != null && 
				!string.IsNullOrEmpty(item.GetSender().Email)) {
				AddContact(item.GetSender().DisplayName, 
					item.GetSender().Email, 
					writer, 
					knownContacts);
			}
			if (item.GetRecipients() != null) {
				foreach (Contact recipient in item.GetRecipients()) {
					if (!string.IsNullOrEmpty(recipient.DisplayName)) {
						AddContact(recipient.DisplayName, 
							recipient.Email, 
							writer, 
							knownContacts);
					}
				}
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void IndexAppointment(OutlookItem item, 
			IndexWriter writer) {
			// This is an exact, case-sensitive comparison, unlike the prefix checks elsewhere. So
			// "IPM.Appointment.X" gets attachment entries but no appointment entry.
			if (item.GetMessageClass() == "IPM.Appointment") {
				IndexingData data = new IndexingData() {
					Body = item.GetBody(), 
					Subject = item.GetSubject(), 
					From = item.GetSender() == null ? string.Empty : string.Format("{0} ({1})",
						item.GetSender().DisplayName, 
						item.GetSender().Email), 
					Attachments = CommonUtils.JoinStrings(item.GetAttachmentNames(), 
						" "), 
					To = item.GetTo()
				};
				IndexingMetadata metadata = new IndexingMetadata() {
					ItemId = item.GetEntryId(), 
					LastModified = item.GetLastModified(), 
					CustomData = item.GetSender() == null ? string.Empty : item.GetSender().DisplayName, 
					ConversationId = ConversationHelper.GetConversationId(item.GetConversationIndex()), 
					ConversationIndex = item.GetConversationIndex(), 
					Type = IndexItemType.Appointment, 
					DisplayTime = item.DisplayTime
				};
				writer.GetEntries().Add(data, metadata);
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void AddContact(string displayName, 
			string email, 
			IndexWriter writer, 
			Dictionary<string, HashSet<string>> knownContacts) {
			try {
				if (!email.IsNullOrEmpty()) {
					// If the email is already known and the name is null or already seen, the
					// method returns without writing. A new name for a known email is recorded and
					// written as a further entry. An email seen for the first time is recorded
					// (with its name only if non-null) and then written.
					if (knownContacts.ContainsKey(email)) {
						if (displayName == null || knownContacts[email].Contains(displayName)) {
							return;
						}
						knownContacts[email].Add(displayName);
					} else {
						knownContacts[email] = new HashSet<string>();
						if (displayName != null) {
							knownContacts[email].Add(displayName);
						}
					}
					// Normalization runs after recording, so the seen-name sets hold raw names,
					// not normalized ones.
					NormalizeDisplayName(ref displayName, ref email);
					string from = string.Format("{0} ( {1} )", displayName, email);
					IndexingData data = new IndexingData() {
						From = from
					};
					// The contact's identity is the email as ItemId plus the normalized name as
					// the secondary id.
					IndexingMetadata metadata = new IndexingMetadata() {
						ItemId = email, 
						SeconderyItemId = displayName, 
						LastModified = DateTime.UtcNow, 
						Type = IndexItemType.Contact, 
						IsReady = true, 
						DisplayTime = DateTime.UtcNow
					};
					writer.GetEntries().Add(data, metadata);
				} else {
					Log.WarnFormat("Unable to find email address [{0}]", displayName);
				}
			} catch(Exception ex) {
				Log.ErrorFormatEx("Error [{0}] [{1}]", ex, displayName, email);
			}
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void NormalizeDisplayName(ref string displayName, ref string email) {
			if (displayName.IsNullOrEmpty()) {
				displayName = email;
				return;
			}
			if (displayName.Contains("?")) {
				displayName = email;
				return;
			}
			if (displayName.IndexOf(email, StringComparison.OrdinalIgnoreCase) >= 0) {
				displayName = email;
				return;
			}
			// Otherwise outer whitespace is trimmed, then outer quotes, then runs of whitespace
			// collapse to one space: ' "Ann   Lee" ' becomes 'Ann Lee'.
			displayName = displayName.Trim();
			displayName = displayName.Trim(new char[] {
				'\'', 
				'"'
			});
			displayName = Regex.Replace(displayName, @"\s+", 
				" ", RegexOptions.Multiline);
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		public MailIndexer() {
			contactsByStore = new Dictionary<string, Dictionary<string, HashSet<string>>>();
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static MailIndexer() {
			// The logger is named after the declaring type, found through reflection on the
			// running static constructor.
			Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().
				DeclaringType);
		}
	}
}
