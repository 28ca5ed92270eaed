// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;

namespace SolvatraRedLib
{
    public interface IRDOMail
    {
        string EntryID { get; }

        string MessageClass { get; set; }

        string Subject { get; set; }

        string Body { get; set; }

        string HTMLBody { get; set; }

        string SenderName { get; set; }

        string SenderEmailAddress { get; set; }

        string To { get; set; }

        string CC { get; set; }

        string BCC { get; set; }

        RDORecipients Recipients { get; }

        bool Sent { get; set; }

        DateTime SentOn { get; set; }

        DateTime ReceivedTime { get; set; }

        DateTime CreationTime { get; }

        DateTime LastModificationTime { get; }

        string ConversationIndex { get; }

        string ConversationTopic { get; }

        int Importance { get; set; }

        int FlagStatus { get; set; }

        bool ReminderSet { get; set; }

        string BillingInformation { get; set; }

        RDOAttachments Attachments { get; }

        RDOFields Fields { get; }

        object get_Fields(object propTag);

        int GetIDsFromNames(string guid, object id);

        void Save();

        void SaveAs(string path, object type = null);

        RDOMail Move(object destFolder);

        RDOMail CopyTo(object destFolder);

        void Delete(object deleteFlags = null);
    }
}
