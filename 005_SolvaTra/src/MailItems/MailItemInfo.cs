/*
 * Holds the fields of one mail item through get/set pairs with no validation, and builds a display
 * string of its recipients on demand. GetRecipientsText formats the recipient list through
 * FormatContacts and keeps the result in recipientsText. Recipients must therefore be set before
 * the first call to that method.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SolvaTra.Common.Objects;


namespace MailItems
{
	using System.Collections.Generic;
	using SolvaTra.Outlook.Components.Indexing.Entities;

	internal sealed class MailItemInfo
	{
		/// <summary>
		/// Null means the text is not yet built. It also stays null after a call when the recipient
		/// list was null or empty, so that case is recomputed on every call.
		/// </summary>
		private string recipientsText = null;

		public string GetEntryId()
		{
			return entryId;
		}

		public void SetEntryId(string value)
		{
			entryId = value;
		}

		public System.DateTime GetUpdateTime()
		{
			return updateTime;
		}

		public void SetUpdateTime(System.DateTime value)
		{
			updateTime = value;
		}

		public string GetSubject()
		{
			return subject;
		}

		public void SetSubject(string value)
		{
			subject = value;
		}

		public string GetBody()
		{
			return body;
		}

		public void SetBody(string value)
		{
			body = value;
		}

		public string GetMessageClass()
		{
			return messageClass;
		}

		public void SetMessageClass(string value)
		{
			messageClass = value;
		}

		public DateTime DisplayTime { get; set; }

		public Contact GetSender()
		{
			return sender;
		}

		public void SetSender(Contact value)
		{
			sender = value;
		}

		public string GetConversationIndex()
		{
			return conversationIndex;
		}

		public void SetConversationIndex(string value)
		{
			conversationIndex = value;
		}

		private string entryId;

		private System.DateTime updateTime;

		private string subject;

		private string body;

		private string messageClass;

		private System.Collections.Generic.List<SolvaTra.Common.Objects.Contact> recipients;

		private System.Collections.Generic.List<string> attachments;

		public System.Collections.Generic.List<SolvaTra.Common.Objects.Contact> GetRecipients()
		{
			return recipients;
		}

		public void SetRecipients(System.Collections.Generic.List<SolvaTra.Common.Objects.Contact> value)
		{
			recipients = value;
		}

		public System.Collections.Generic.List<string> GetAttachments()
		{
			return attachments;
		}

		public void SetAttachments(System.Collections.Generic.List<string> value)
		{
			attachments = value;
		}

		/// <summary>
		/// Returns comma separated display name and email address
		/// </summary>
		public string GetRecipientsText()
		{
			// The text is built once, on the first call, and cached. Calling SetRecipients
			// afterwards does not refresh it.
			if (recipientsText == null)
				recipientsText = FormatContacts(GetRecipients());

			return recipientsText;
		}

		private SolvaTra.Common.Objects.Contact sender;

		private string conversationIndex;

		/// <summary>
		/// Returns comma separated display name and email address
		/// </summary>
		private static string FormatContacts(ICollection<Contact> contactList)
		{
			// A null or empty collection yields null rather than an empty string, so callers of
			// GetRecipientsText must handle null.
			if (contactList != null && contactList.Count > 0)
			{
				var builder = new StringBuilder();
				foreach (var item in contactList)
				{
					// A null DisplayName or Email formats as empty text inside the pattern.
					builder.AppendFormat("{0} ({1}), ", item.DisplayName, item.Email);
				}
				// Cuts the final two characters, the ", " appended after the last contact, so
				// contacts Ann/a and Bob/b give "Ann (a), Bob (b)".
				return builder.ToString(0, builder.Length - 2);
			}
			else
			{
				return null;
			}
		}
	}
}
