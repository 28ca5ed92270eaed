/*
 * Event data for a person selected in the window identified by SenderExplorerId. The person is
 * stored as an email address and a display name. Each selection carries a Guid, and
 * IsCurrentOperation compares that Guid with the latest one the context holds for the window, so
 * work for a superseded selection can stop. All constructors end in the (IntPtr, Guid) one. The
 * overloads without a Guid create a new one, making the event a fresh operation.
 */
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
            // The (IntPtr, Guid) constructor leaves the person unset and only ensures the list is
            // not null.
            AdditionalContacts = new List<Contact>();
        }

        public ContactSelectedEventArgs(string displayName, string email, List<Contact> additionalContacts, bool feedsRequired, IntPtr senderExplorerId)
            : this(displayName, email, additionalContacts, feedsRequired, senderExplorerId, Guid.NewGuid())
        {
        }

        /// <summary>
        /// forceReselect: handle the selection even when the person is the one already selected.
        /// </summary>
        public ContactSelectedEventArgs(string displayName, string email, List<Contact> additionalContacts, bool feedsRequired, IntPtr senderExplorerId, bool forceReselect)
            : this(displayName, email, additionalContacts, feedsRequired, senderExplorerId, Guid.NewGuid())
        {
            // Set after chaining, so this overload is the only way to make it true.
            ForceReselect = forceReselect;
        }

        public ContactSelectedEventArgs(string displayName, string email, List<Contact> additionalContacts, bool feedsRequired, IntPtr senderExplorerId, Guid guid)
            : this(senderExplorerId, guid)
        {
            ContactDisplayName = displayName;
            ContactEmail = email;
            // A null list is replaced by an empty one.
            AdditionalContacts = additionalContacts ?? new List<Contact>();
            FeedsRequired = feedsRequired;
        }

        public bool ForceReselect { get; private set; }

        public string ContactDisplayName { get; protected set; }

        public string ContactEmail { get; protected set; }

        public Contact Contact
        {
            // Without an email there is no Contact, even if a display name is set. Each get builds
            // a new object, so changes made to it are not kept.
            get { return ContactEmail == null ? null : new Contact(ContactEmail, ContactDisplayName); }
            set
            {
                // Assigning null clears both the email and the display name.
                ContactEmail = value == null ? null : value.Email;
                ContactDisplayName = value == null ? null : value.DisplayName;
            }
        }

        /// <summary>
        /// The public setter may still assign null, which GetArgsString counts as 0.
        /// </summary>
        public List<Contact> AdditionalContacts { get; set; }

        public bool FeedsRequired { get; protected set; }

        /// <summary>
        /// True while this selection is still the latest one of its window.
        /// </summary>
        public bool IsCurrentOperation()
        {
            // Needs SolvaTraContext.Context to be set. Any newer selection in the same window
            // makes this false.
            return SolvaTraContext.Context.GetContactChangeGuid(SenderExplorerId) == Guid;
        }

        protected override string GetArgsString()
        {
            return string.Format("Contact: {0} <{1}>, Additional: {2}", ContactDisplayName, ContactEmail, AdditionalContacts == null ? 0 : AdditionalContacts.Count);
        }
    }
}
