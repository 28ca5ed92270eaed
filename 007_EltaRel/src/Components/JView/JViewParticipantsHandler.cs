using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Utilities.Collections;
using SolvaTra.Outlook.Common;
using EltaRel.Components.JView.JsonWrap;

namespace EltaRel.Components.JView
{
    /// <summary>
    /// A class that handles the fetching of all the participants from a jView item (Including the item's creator).
    /// </summary>
    internal sealed class JViewParticipantsHandler : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IJViewRegion _jViewRegion;
        private List<Contact> _participants;

        /// <summary>
        /// Initializes a new instance of the <see cref="JViewParticipantsHandler"/> class.
        /// </summary>
        /// <param name="jViewRegion"> The region that holds the jView web browser. </param>
        public JViewParticipantsHandler(IJViewRegion jViewRegion)
        {
            ArgChecker.AssertArgNotNull(jViewRegion, "jViewRegion");
            _jViewRegion = jViewRegion;
            // The interceptor is removed in Dispose. Without that call, the context event holder
            // keeps this handler alive.
            OutlookContext.Context.GetEventHolder<ContactSelectedEventArgs>().Interceptor +=
                OnContactSelectedEventInterceptor;
        }

        /// <summary>
        /// Gets the participants (current item creator + followers + responsibles + notes' creators).
        /// </summary>
        public List<Contact> Participants
        {
            get { return _participants; }
        }

        /// <summary>
        /// Updates the current participants.
        /// </summary>
        /// <param name="jViewItem"> The jView item to update from. </param>
        /// <param name="selectedItemId"> [Optional] The ID of the item that was selected (to select the default contact). </param>
        public void Update(IJViewJson jViewItem, string selectedItemId)
        {
            try
            {
                // A null item leaves the previous participants untouched; call Clear to drop them.
                if (jViewItem != null)
                {
                    UpdateCurrentParticipantsImp(jViewItem, selectedItemId);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Failed to update current participants from jView", ex);
            }
        }

        /// <summary>
        /// Clears the current participants.
        /// </summary>
        public void Clear()
        {
            _participants = null;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            OutlookContext.Context.GetEventHolder<ContactSelectedEventArgs>().Interceptor -=
                OnContactSelectedEventInterceptor;
        }

        /// <summary>
        /// Called when a contact-selected-event is raised.
        /// </summary>
        private void OnContactSelectedEventInterceptor(object sender, ContactSelectedEventArgs args)
        {
            // Only events raised for this handler's own window are rewritten, and never the ones
            // this handler raises itself, so its own notification keeps the contact it picked.
            // With no participants loaded the event passes through unchanged.
            if ((IntPtr)args.SenderExplorerId == _jViewRegion.WindowHandle && sender != this && _participants != null)
            {
                // Change the additional contacts to current participants
                args.AdditionalContacts = _participants;

                // Change the primary contact if necessary
                if (args.Contact != null)
                {
                    // OnlySingle matches by display name; when the name is missing from the list
                    // or shared by several participants, the event's own contact is kept.
                    args.Contact = _participants.OnlySingle(contact => contact.DisplayName == args.Contact.DisplayName) ?? args.Contact;
                }
            }
        }

        /// <summary>
        /// Updates the current participants.
        /// </summary>
        /// <param name="jViewItem"> The jView item to update from. </param>
        /// <param name="selectedItemId"> [Optional] The ID of the item that was selected (to select the default contact). </param>
        private void UpdateCurrentParticipantsImp(IJViewJson jViewItem, string selectedItemId)
        {
            if (jViewItem is MinevioJViewJson)
            {
                var usersObject = jViewItem.Json["users"];
                // Minevio users are keyed objects, so the dictionary values are taken in whatever
                // order it enumerates them, and the first one becomes the fallback default
                // contact. Unlike the Producteev path, duplicates are not removed.
                _participants = new List<Contact>(usersObject.Count);
                foreach (var user in usersObject.Dictionary.Values)
                {
                    AddContactToList(_participants, new MinevioContactJson(user));
                }
            }
            else if (jViewItem is ProducteevJViewJson)
            {
                _participants = GetProducteevParticipants(jViewItem);
            }

            // If the item is neither a Minevio nor a Producteev item, _participants still holds the
            // previous list or is null; a null list throws here and the exception is logged by
            // Update.
            if (_participants.Count > 0)
            {
                // Notify a contact-selected-event
                var outlookContext = OutlookContext.Context.GetExplorerContext(_jViewRegion.WindowHandle);
                // A contact already selected in this explorer takes precedence over any default
                // worked out from the item.
                var defaultToContact = outlookContext.CurrentContact;
                if (defaultToContact == null)
                {
                    // Determine the default-to contact:
                    // 1. The comment's author contact
                    if (selectedItemId != null && jViewItem.Comments != null)
                    {
                        foreach (var commentJson in jViewItem.Comments)
                        {
                            if (String.Equals(commentJson.Id, selectedItemId, StringComparison.OrdinalIgnoreCase))
                            {
                                // Comment authors are matched by email, not display name. If the
                                // author has no email, no participant matches and the creator is
                                // used instead.
                                defaultToContact = _participants.Find(contact => contact.Email == commentJson.Author.Email);
                                break;
                            }
                        }
                    }

                    // 2. If no other default contact determined, the jView item creator is the default contact
                    if (defaultToContact == null)
                    {
                        // Only reached when the list is not empty. For Producteev items the
                        // creator is added first and kept by Distinct, so it stays at index 0 when
                        // it has an email.
                        defaultToContact = _participants.First();
                    }
                }
                else
                {
                    // If primary contact is in the participants list, then make sure that the contact is from the list.
                    // Because the user selected the contact from the participants list, but the object is different.
                    defaultToContact = _participants.OnlySingle(contact => contact.DisplayName == defaultToContact.DisplayName) ?? defaultToContact;
                }

                // The event asks to show the social bar only when it is already open, so a closed
                // bar stays closed.
                bool showSocialBar = outlookContext.SocialBarState == SolvaTra.Outlook.Common.Entities.SocialBarState.Full;
                // The event is raised asynchronously with this handler as sender, which the
                // interceptor uses to skip it.
                OutlookContext.Context.InvokeAsync(this,
                                                   new ContactSelectedEventArgs(defaultToContact.DisplayName,
                                                                                defaultToContact.Email,
                                                                                _participants,
                                                                                showSocialBar,
                                                                                _jViewRegion.WindowHandle,
                                                                                false));
            }
        }

        /// <summary>
        /// Returns the participants of a Produteev task.
        /// </summary>
        /// <param name="jViewItem"> The JSON object of the Produteev task. </param>
        private static List<Contact> GetProducteevParticipants(IJViewJson jViewItem)
        {
            var creatorObject = jViewItem.Json["task"]["creator"];
            var followersObject = jViewItem.Json["task"]["followers"];
            var responsibleObject = jViewItem.Json["task"]["responsibles"];
            var notesObject = jViewItem.Json.TryGetValue("notes");

            // Item creator + followers + responsibles + notes' creators
            var participants = new List<Contact>(1 + (followersObject.IsArray ? followersObject.Array.Length : 0) + (responsibleObject.IsArray ? responsibleObject.Array.Length : 0) + (notesObject != null && notesObject.IsArray ? notesObject.Array.Length : 0));
            AddContactToList(participants, new ProducteevContactJson(creatorObject));

            // Lists that are missing or not arrays in the task JSON are skipped without error, but
            // the creator, followers and responsibles keys must exist.
            if (followersObject.IsArray)
            {
                foreach (var followerObject in followersObject.Array)
                {
                    AddContactToList(participants, new ProducteevContactJson(followerObject));
                }
            }
            if (responsibleObject.IsArray)
            {
                foreach (var assigneeObject in responsibleObject.Array)
                {
                    AddContactToList(participants, new ProducteevContactJson(assigneeObject));
                }
            }
            if (notesObject != null && notesObject.IsArray)
            {
                foreach (var noteObject in notesObject.Array)
                {
                    AddContactToList(participants, new ProducteevContactJson(noteObject["creator"]));
                }
            }

            // Duplicates are removed by email and the first occurrence is kept, so someone who is
            // both creator and follower stays in the creator's position. Email comparison uses the
            // key's default equality, so case differences count as different people.
            return participants.Distinct(new KeyEqualityComparer<Contact>(contact => contact.Email)).ToList();
        }

        /// <summary>
        /// Adds a contact to the list (only if the email isn't null or empty).
        /// </summary>
        /// <param name="participants"> The list of current participants. </param>
        /// <param name="userJson"> The JSON object of the user to add to list. </param>
        private static void AddContactToList(List<Contact> participants, IContactJson userJson)
        {
            string email = userJson.Email;
            string displayName = userJson.DisplayName;
            // A participant without an email is dropped, since email is the key used for matching
            // comment authors and for removing duplicates.
            if (!email.IsNullOrEmpty())
            {
                participants.Add(new Contact(email, displayName));
            }
        }
    }
}
