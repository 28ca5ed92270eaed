/*
 * Context event arguments for showing a task preview. They carry the network id, the task id, an
 * optional note id, an optional mail entry id and the sender's explorer handle.
 */
using System;
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ShowProducteevPreviewEventArgs : SolvaTraContextEventArgs
    {
        public string NetworkId { get; private set; }
        public string TaskId { get; private set; }
        public string SelectedNoteId { get; private set; }
        public string MailItemEntryId { get; private set; }

        public ShowProducteevPreviewEventArgs(IntPtr explorerId, Guid guid, string providerId, string taskId,
                                              string selectedNoteId=null, string mailEntryId=null)
            : base(guid)
        {
            // providerId is stored as NetworkId; the two trailing ids default to null when they
            // are omitted.
            NetworkId = providerId;
            TaskId = taskId;
            SelectedNoteId = selectedNoteId;
            MailItemEntryId = mailEntryId;
            SenderExplorerId = explorerId;
        }

        protected override string GetArgsString()
        {
            // A null TaskId prints as "TaskId: NULL".
            return String.Format("TaskId: {0}", TaskId ?? "NULL");
        }
    }
}
