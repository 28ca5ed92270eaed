// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MimeKit;

namespace SolvatraRedLib
{
    /// <summary>The To, Cc and Bcc mailboxes of a message, 1-based.</summary>
    public sealed class RDORecipients
    {
        private readonly List<RDORecipient> _recipients;

        internal RDORecipients(MimeMessage message)
        {
            _recipients = message.To.Mailboxes.Select(m => Create(m, 1))
                .Concat(message.Cc.Mailboxes.Select(m => Create(m, 2)))
                .Concat(message.Bcc.Mailboxes.Select(m => Create(m, 3)))
                .ToList();
        }

        public int Count
        {
            get { return _recipients.Count; }
        }

        [IndexerName("Default")]
        public RDORecipient this[int index]
        {
            get
            {
                if (index < 1 || index > _recipients.Count)
                {
                    throw MapiErrors.NotFound("recipient " + index);
                }
                return _recipients[index - 1];
            }
        }

        public RDORecipient Item(int index)
        {
            return this[index];
        }

        private static RDORecipient Create(MailboxAddress mailbox, int type)
        {
            return new RDORecipient(string.IsNullOrEmpty(mailbox.Name) ? mailbox.Address : mailbox.Name, mailbox.Address, type);
        }
    }
}
