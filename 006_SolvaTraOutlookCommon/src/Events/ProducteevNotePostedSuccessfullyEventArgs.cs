/*
 * Context event arguments that pair a task id with a note id. Neither value is checked, so either
 * may be null or empty. GetArgsString prints both ids.
 */
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class ProducteevNotePostedSuccessfullyEventArgs : SolvaTraContextEventArgs
    {
        public string TaskId { get; private set; }
        public string NoteId { get; private set; }

        public ProducteevNotePostedSuccessfullyEventArgs(string taskId, string noteId) : base()
        {
            TaskId = taskId;
            NoteId = noteId;
        }

        protected override string GetArgsString()
        {
            return string.Format("Task id: {0}, Note id: {1}", TaskId, NoteId);
        }
    }
}
