/*
 * Checks that HtmlParser.SplitMail cuts a reply chain at each quoted header, newest part first,
 * and names each part's sender. The first part gets the contact passed in; later parts get the
 * address or name found in their header. The header styles covered are Outlook's bordered
 * From/Sent/To/Subject block, "On ... wrote:" lines spread over several elements, a plain-text
 * header inside one paragraph, and a name-only header resolved through the recipients.
 * SplittingHelper wraps the same splitting for a SingleMessage and for marking the split points in
 * the HTML.
 */
using System.Linq;
using SolvaTra.Common.Objects;
using SolvaTra.Outlook.Html;
using SolvaTra.Outlook.Html.HtmlParsing;
using SolvaTra.Outlook.Html.Utilities;
using Xunit;

namespace SolvaTra.Tests.Html
{
    public class SplitMailTests
    {
        /// <summary>
        /// Passed as the author of the message, so the newest, unquoted part is credited to this
        /// contact.
        /// </summary>
        private static readonly Contact Carol = new Contact("carol@example.com", "Carol King");

        /// <summary>
        /// A reply over one quoted message. The div with the top border holds the quoted header,
        /// and the header text is expected to stay out of the quoted part's body.
        /// </summary>
        private const string OutlookThread =
            "<html><body><p>I will send the report tomorrow.</p>" +
            "<div style=\"border:none;border-top:solid #E1E1E1 1.0pt\"><p class=\"MsoNormal\"><b>From:</b> Bob Stone &lt;bob@example.com&gt;<br>" +
            "<b>Sent:</b> Monday, March 2, 2026 10:00 AM<br><b>To:</b> Carol King &lt;carol@example.com&gt;<br><b>Subject:</b> Report</p></div>" +
            "<p>Can you send the quarterly report?</p></body></html>";

        private static string[] Senders(string html, params Contact[] recipients)
        {
            // Keeps only each part's sender address, newest first; the recipients are the contacts
            // that a name-only header can be resolved against.
            return HtmlParser.SplitMail(html, false, Carol, recipients).Select(t => t.Sender.Email).ToArray();
        }

        [Fact]
        public void OutlookThreadSplitsNewestFirstWithSenders()
        {
            var threads = HtmlParser.SplitMail(OutlookThread, false, Carol, new Contact[0]);
            // Two parts are expected: the reply text, then the quoted message credited to the
            // address in its From line.
            Assert.Equal(new[] { "carol@example.com", "bob@example.com" }, threads.Select(t => t.Sender.Email));
            Assert.Contains("tomorrow", threads[0].HtmlBody);
            Assert.Contains("quarterly report", threads[1].HtmlBody);
            Assert.DoesNotContain("Subject:", threads[1].HtmlBody);
        }

        [Fact]
        public void SingleMessageStaysOne()
        {
            // With no header, the whole body stays one part, credited to the given contact.
            var threads = HtmlParser.SplitMail("<html><body><p>Hello there</p></body></html>", false, Carol, new Contact[0]);
            Assert.Equal(Carol, threads.Single().Sender);
        }

        [Fact]
        public void IPhoneRepliesOfOneDaySpreadOverSeveralNodesEachSplit()
        {
            const string html = "<html><body><div>Fine by me.</div><div>" +
                                "<span>On Mar 3, 2026, at 9:15 AM, Dana White &lt;dana@example.com&gt;</span> <span>wrote:</span><p>Friday works.</p>" +
                                "<span>On Mar 3, 2026,</span> <span>at 8:00 AM, Gil Ray &lt;gil@example.com&gt; wrote:</span><p>Lunch on Friday?</p>" +
                                "</div></body></html>";
            // Each "On ..., wrote:" header is split across spans, once even mid-sentence, yet each
            // must still start a part. Three senders therefore means both quoted messages were
            // found.
            Assert.Equal(new[] { "carol@example.com", "dana@example.com", "gil@example.com" }, Senders(html));
        }

        [Fact]
        public void PlainTextHeaderInOneParagraphKeepsTheQuotedBody()
        {
            const string html = "<html><body><p>Approved.</p><p>From: Eve Adams &lt;eve@example.com&gt;\nSent: Tuesday, March 3, 2026 8:00 AM\n" +
                                "To: Carol King &lt;carol@example.com&gt;\nSubject: Budget</p><p>Please approve the budget.</p></body></html>";
            // From, Sent, To and Subject are separated by newlines inside a single paragraph here;
            // the paragraph after it must still land in the quoted part.
            var threads = HtmlParser.SplitMail(html, false, Carol, new Contact[0]);
            Assert.Equal("eve@example.com", threads[1].Sender.Email);
            Assert.Contains("Please approve", threads[1].HtmlBody);
        }

        [Fact]
        public void SenderNamedOnlyIsResolvedByTheSingleRecipientOfThatName()
        {
            const string html = "<html><body><p>Done.</p><p>________________________________</p><p>From: Bob Stone</p>" +
                                "<p>Sent: Monday, March 2, 2026</p><p>To: Carol King</p><p>Subject: Task</p><p>Please do it.</p></body></html>";
            // The header gives only a display name. Of the three recipients, just one carries that
            // name (one has no name, one another name), so the quoted part at index 1 resolves to
            // that recipient's address.
            Assert.Equal("bob@example.com", Senders(html, new Contact("bob@example.com", "Bob Stone"), new Contact("desk@example.com", null), Carol)[1]);
        }

        [Fact]
        public void SplitMessageAndHighlightShowTheSplits()
        {
            // SplitMessage yields the same two parts, with the header's display name on the quoted
            // sender.
            var parts = SplittingHelper.SplitMessage(new SingleMessage(OutlookThread, Carol));
            Assert.Equal(2, parts.Count);
            Assert.Equal("Bob Stone", parts[1].Sender.DisplayName);

            // HighlightSplits returns the HTML with the split points marked by the
            // SplitterHighlight class, and the header text with its address is kept.
            var highlighted = SplittingHelper.HighlightSplits(OutlookThread);
            Assert.Contains("SplitterHighlight", highlighted);
            Assert.Contains("bob@example.com", highlighted);
        }
    }
}
