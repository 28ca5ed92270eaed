/*
 * Checks that HtmlParser.CleanHtml turns Word-style list paragraphs into nested ul and ol lists.
 * The list id and level of each paragraph sit in its mso-list style, and the @list style sheet
 * rules decide between bullets and numbering.
 */
using SolvaTra.Outlook.Html.HtmlParsing;
using Xunit;

namespace SolvaTra.Tests.Html
{
    public class CleanHtmlTests
    {
        /// <summary>
        /// Builds one list paragraph. Here list is the list id, such as l0, and level its depth,
        /// such as level1. The span marked mso-list:Ignore holds the typed marker, which the
        /// cleaned output is expected to drop.
        /// </summary>
        private static string Item(string list, string level, string text)
        {
            return "<p class=\"MsoListParagraph\" style=\"margin-left:36.0pt;mso-list:" + list + " " + level + " lfo1\">" +
                   "<span style=\"mso-list:Ignore\">1.</span>" + text + "</p>";
        }

        private static string Body(string items)
        {
            // In this style sheet, level1 of l0 has a bullet format and level2 roman-lower, so
            // level1 items belong in ul and level2 items in a nested ol.
            return "<html><head><style>@list l0:level1 {mso-level-number-format:bullet;} @list l0:level2 {mso-level-number-format:roman-lower;}</style></head>" +
                   "<body><div class=\"WordSection1\">" + items + "</div></body></html>";
        }

        [Fact]
        public void WordListsBecomeNestedLists()
        {
            var html = HtmlParser.CleanHtml(Body(Item("l0", "level1", "apples") + Item("l0", "level2", "green") + Item("l0", "level1", "pears")));
            Assert.Matches("<ul><li>.*apples.*<ol><li>.*green.*</li></ol>.*<li>.*pears", html);
            Assert.DoesNotContain("MsoListParagraph", html);

            // An empty item holds only the marker; the list is still converted.
            html = HtmlParser.CleanHtml(Body(Item("l0", "level1", "apples") + Item("l0", "level1", "")));
            Assert.Matches("<ul><li>.*apples.*</li><li></li></ul>", html);
        }

        [Fact]
        public void ListWhoseIdStartsLikeTheOpenOneIsNotNestedInIt()
        {
            // The ids l10 and l1 share the prefix l1. Matching ids by prefix would put the second
            // item inside the first list, so two separate lists are expected.
            var html = HtmlParser.CleanHtml(Body(Item("l10", "level1", "first") + Item("l1", "level1", "second")));
            Assert.Matches("<ul><li>.*first.*</li></ul><ul><li>.*second", html);
        }

        [Fact]
        public void ListsWithoutAStyleSheetBecomeBulletLists()
        {
            // Without any @list rules, level1 items fall back to a ul.
            var html = HtmlParser.CleanHtml("<html><body><div class=\"WordSection1\">" + Item("l0", "level1", "one") + Item("l0", "level1", "two") + "</div></body></html>");
            Assert.Matches("<ul><li>.*one.*</li><li>.*two", html);
        }
    }
}
