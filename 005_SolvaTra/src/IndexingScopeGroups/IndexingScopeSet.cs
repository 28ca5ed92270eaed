/*
 * Groups four IndexingScope instances, one each for mail, attachments, appointments and contacts,
 * as given at construction. Each getter returns the same stored instance, so metadata added
 * through a scope obtained here reaches anyone else holding that scope.
 */
using SolvaTra.Outlook.Components.Indexing.Entities;


namespace IndexingScopeGroups
{
    using IndexingModels;


    internal sealed class IndexingScopeSet
    {
        private readonly IndexingScope mailScope;
        private readonly IndexingScope attachmentScope;
        private readonly IndexingScope appointmentScope;
        private readonly IndexingScope contactScope;

        /// <summary>
        /// Arguments are stored as given, with no null check, so any getter may return null.
        /// </summary>
        public IndexingScopeSet(IndexingScope mail, IndexingScope attachment, IndexingScope appointment, IndexingScope contact)
        {
            mailScope = mail;
            attachmentScope = attachment;
            appointmentScope = appointment;
            contactScope = contact;
        }

        public IndexingScope GetMailScope()
        {
            return mailScope;
        }

        public IndexingScope GetAttachmentScope()
        {
            return attachmentScope;
        }

        public IndexingScope GetAppointmentScope()
        {
            return appointmentScope;
        }

        public IndexingScope GetContactScope()
        {
            return contactScope;
        }
    }
}
