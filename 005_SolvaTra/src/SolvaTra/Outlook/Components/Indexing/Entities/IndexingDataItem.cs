/*
 * Carries the fields of one item read for indexing and renders its recipient list as a single line
 * of text on demand.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SolvaTra.Common.Objects;

namespace SolvaTra.Outlook.Components.Indexing.Entities
{
internal sealed class IndexingDataItem
{
    /// <summary>
    /// Cache for RecipientsString; null means not yet built or no recipients.
    /// </summary>
    private string m_recipientsString;

    // Properties
    public string EntryId { get; set; }

    public DateTime UpdateTime { get; set; }

    public string Subject { get; set; }

    public string Body { get; set; }

    public string MessageClass { get; set; }

    public DateTime DisplayTime { get; set; }

    public Contact Sender { get; set; }

    public string ConverationIndex { get; set; }

    public List<Contact> Recipients { get; set; }

    public List<string> Attachments { get; set; }

    public string RecipientsString
    {
        get
        {
            // Built on first read, so later changes to Recipients are not reflected unless the
            // cached result was null.
            if (m_recipientsString == null)
            {
                m_recipientsString = GetRecipientsString(Recipients);
            }

            return m_recipientsString;
        }
    }

    // Methods
    private static string GetRecipientsString(ICollection<Contact> recipients)
    {
        if (recipients != null && recipients.Count > 0)
        {
            var sb = new StringBuilder();

            foreach (var r in recipients)
            {
                sb.AppendFormat("{0} ({1}), ", r.DisplayName, r.Email);
            }

            // Drops the trailing ", ": two contacts give "A (a@x), B (b@y)".
            return sb.ToString(0, sb.Length - 2);
        }

        // Null also for an empty list.
        return null;
    }
}
}
