using System;
using System.Collections.Generic;
using System.Text;
using SolvaTra.Common.Objects;


namespace MailItems
{
	using System.Collections.Generic;
	using SolvaTra.Outlook.Components.Indexing.Entities;

	/// <summary>
	/// A mutable holder for one message. Every field starts as null or default until its setter is
	/// called.
	/// </summary>
	internal sealed class MailItemInfo
	{
		private string contactsText = null;

		public string GetSubject()
		{
			return subject;
		}

		public void SetSubject(string value)
		{
			subject = value;
		}

		public System.DateTime GetReceivedTime()
		{
			return receivedTime;
		}

		public void SetReceivedTime(System.DateTime value)
		{
			receivedTime = value;
		}

		public string GetSenderName()
		{
			return senderName;
		}

		public void SetSenderName(string value)
		{
			senderName = value;
		}

		public string GetSenderEmail()
		{
			return senderEmail;
		}

		public void SetSenderEmail(string value)
		{
			senderEmail = value;
		}

		public string GetBody()
		{
			return body;
		}

		public void SetBody(string value)
		{
			body = value;
		}

		public DateTime DisplayTime { get; set; }

		public Contact GetContact()
		{
			return contact;
		}

		public void SetContact(Contact value)
		{
			contact = value;
		}

		public string GetCategory()
		{
			return category;
		}

		public void SetCategory(string value)
		{
			category = value;
		}

		private string subject;

		private System.DateTime receivedTime;

		private string senderName;

		private string senderEmail;

		private string body;

		private System.Collections.Generic.List<SolvaTra.Common.Objects.Contact> contacts;

		private System.Collections.Generic.List<string> tags;

		public System.Collections.Generic.List<SolvaTra.Common.Objects.Contact> GetContacts()
		{
			return contacts;
		}

		public void SetContacts(System.Collections.Generic.List<SolvaTra.Common.Objects.Contact> value)
		{
			contacts = value;
		}

		public System.Collections.Generic.List<string> GetTags()
		{
			return tags;
		}

		public void SetTags(System.Collections.Generic.List<string> value)
		{
			tags = value;
		}

		/// <summary>
		/// Returns comma separated display name and email address
		/// </summary>
		public string GetContactsText()
		{
			// The text is built once, on the first call, and cached. Calling SetContacts
			// afterwards does not refresh it.
			if (contactsText == null)
				contactsText = FormatContacts(GetContacts());

			return contactsText;
		}

		private SolvaTra.Common.Objects.Contact contact;

		private string category;

		/// <summary>
		/// Returns comma separated display name and email address
		/// </summary>
		private static string FormatContacts(ICollection<Contact> contactList)
		{
			if (contactList != null && contactList.Count > 0)
			{
				var builder = new StringBuilder();
				foreach (var item in contactList)
				{
					// Every entry ends in ", ". The final separator is removed below.
					builder.AppendFormat("{0} ({1}), ", item.DisplayName, item.Email);
				}
				// Drops the trailing ", ". Two contacts give "A (a@x), B (b@x)". Null names or
				// emails leave their slots empty.
				return builder.ToString(0, builder.Length - 2);
			}
			else
			{
				return null;
			}
		}
	}
}
