using SolvaTra.Common.Objects;
using SolvaTra.Outlook.Html.HtmlParsing;
using Xunit;

namespace SolvaTra.Tests.Html
{
    public class SplitMailTests
    {
        [Fact]
        public void SingleMessageStaysOne()
        {
            var sender = new Contact("ann@example.com", "Ann Lee");
            var threads = HtmlParser.SplitMail("<html><body><p>Hello there</p></body></html>", false, sender, new Contact[0]);
            Assert.Single(threads);
            Assert.Equal(sender, threads[0].Sender);
        }
    }
}
