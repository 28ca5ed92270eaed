using System;
using System.Collections.Generic;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// A person was selected in a window. Interceptors may cancel it when the person did not change.
    /// </summary>
    public class ContactSelectedEventArgs : SolvaTraCancelableContextEventArgs
    {
        public ContactSelectedEventArgs(IntPtr senderExplorerId, Guid guid)
            : base(guid)
        {
            SenderExplorerId = senderExplorerId;
            AdditionalContacts = new List<Contact>();
        }

        public string ContactDisplayName { get; protected set; }

        public string ContactEmail { get; protected set; }

        public Contact Contact
        {
            get { return ContactEmail == null ? null : new Contact(ContactEmail, ContactDisplayName); }
        }

        public List<Contact> AdditionalContacts { get; protected set; }

        public bool FeedsRequired { get; protected set; }

        /// <summary>
        /// True while this selection is still the latest one of its window.
        /// </summary>
        public bool IsCurrentOperation()
        {
            return SolvaTraContext.Context.GetContactChangeGuid(SenderExplorerId) == Guid;
        }

        protected override string GetArgsString()
        {
            return string.Format("Contact: {0} <{1}>, Additional: {2}", ContactDisplayName, ContactEmail, AdditionalContacts == null ? 0 : AdditionalContacts.Count);
        }
    }
}
