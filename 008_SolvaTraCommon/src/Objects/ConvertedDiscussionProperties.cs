using System.Collections.Generic;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A discussion made from a mail: the mail's thread parts become the discussion and its comments.
    /// </summary>
    public class ConvertedDiscussionProperties : CreateItemProperties
    {
        public string MessageId { get; set; }

        public string ConvertedMailGuid { get; set; }

        public Contact[] Recipients { get; set; }

        public bool NotifyRecipients { get; set; }

        public SolvaTraAttachment[] CommentAttachments { get; set; }

        public List<EmailThread> SplittedEmail { get; private set; }

        public void PopulatedSplittedEmail(List<EmailThread> splittedEmail)
        {
            SplittedEmail = splittedEmail;
        }
    }
}
