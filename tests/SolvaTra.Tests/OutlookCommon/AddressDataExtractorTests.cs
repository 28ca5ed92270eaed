using System.Linq;
using SolvaTra.Outlook.Common;
using Xunit;

namespace SolvaTra.Tests.OutlookCommon
{
    public class AddressDataExtractorTests
    {
        private const string Headers =
            "Received: from mail.example.com\r\n" +
            "From: \"Ann Lee\" <ann@example.com>\r\n" +
            "To: Bob <bob@example.com>,\r\n" +
            " carol@example.com\r\n" +
            "Cc: Dan <dan@example.com>\r\n" +
            "Subject: plans\r\n";

        [Fact]
        public void SenderAndRecipientsComeFromTheInternetHeaders()
        {
            var extractor = new AddressDataExtractor();

            var sender = extractor.ExtractSender(new object(), Headers);
            var recipients = extractor.ExtractRecipients(new object(), Headers);

            Assert.Equal("ann@example.com", sender.Email);
            Assert.Equal("Ann Lee", sender.DisplayName);
            Assert.Equal(new[] { "bob@example.com", "carol@example.com", "dan@example.com" }, recipients.Select(c => c.Email).ToArray());
        }
    }
}
