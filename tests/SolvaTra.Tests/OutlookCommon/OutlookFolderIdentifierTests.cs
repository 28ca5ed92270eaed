/*
 * Checks that folder paths are recognised by the localized default name of their last segment,
 * English or German, and that a folder nested below a default folder counts as not default.
 */
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Entities;
using Xunit;

namespace SolvaTra.Tests.OutlookCommon
{
    public class OutlookFolderIdentifierTests
    {
        [Fact]
        public void Identify_KnowsDefaultFoldersByTheirLocalizedNamesButNotTheirSubfolders()
        {
            // The second argument is a plain object here; only the path decides these results.
            Assert.Equal(OutlookFolderIdentity.Inbox, OutlookFolderIdentifier.Identify(@"\\Personal Folders\Inbox", new object()));
            Assert.Equal(OutlookFolderIdentity.Inbox, OutlookFolderIdentifier.Identify(@"\\Persönliche Ordner\Posteingang", new object()));
            Assert.Equal(OutlookFolderIdentity.SentMail, OutlookFolderIdentifier.Identify(@"\\Personal Folders\Sent Items", new object()));
            Assert.Equal(OutlookFolderIdentity.NotDefault, OutlookFolderIdentifier.Identify(@"\\Personal Folders\Inbox\Projects", new object()));
        }
    }
}
