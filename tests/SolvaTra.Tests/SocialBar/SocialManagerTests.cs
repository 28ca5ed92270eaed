using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Social.Storage;
using SolvaTra.Providers.Minevio;
using SolvaTra.Providers.Producteev;
using Xunit;

namespace SolvaTra.Tests.SocialBar
{
    /// <summary>
    /// The social manager as the social bar component starts it: accounts from Accounts.xml, the
    /// networks' data files, the social store, and a contact selected in an explorer.
    /// </summary>
    public class SocialManagerTests : IDisposable
    {
        private readonly string _dbPath = Path.Combine(Path.GetTempPath(), "SocialDb-" + Guid.NewGuid() + ".db");
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly SocialManager _manager;

        public SocialManagerTests()
        {
            SocialDb.FileNameForTesting = _dbPath;
            Write("Accounts.xml", "<Accounts><Account type=\"Twitter\" id=\"tw1\"/><Account type=\"LinkedIn\" id=\"li1\"/></Accounts>");
            Write(Path.Combine("Networks", "Twitter.xml"),
                  "<Network><Profile id=\"tw-ann\" name=\"Ann Lee\" email=\"ann@example.com\" title=\"Tweets\"><Post id=\"1\" time=\"2020-01-02T10:00:00Z\">Hello</Post></Profile></Network>");
            Write(Path.Combine("Networks", "LinkedIn.xml"),
                  "<Network><Profile id=\"li-ann\" name=\"Ann Lee\" email=\"ann@example.com\" title=\"Engineer\" company=\"Initech\"/></Network>");
            AccountsConfigManager.Reload();

            SolvaTraContext.Context = new OutlookContext();
            SolvaTraContext.Context.ProvidersManager = new MinevioProviderManager();
            SolvaTraContext.Context.ImageCacheManager = new DiskImageCacheManager();
            OutlookContext.Context.ProducteevManager = new ProducteevManager();
            _manager = new SocialManager();
            _manager.Initialize();
        }

        public void Dispose()
        {
            _manager.Dispose();
            foreach (var saved in _saved)
            {
                if (saved.Value == null)
                {
                    File.Delete(saved.Key);
                }
                else
                {
                    File.WriteAllText(saved.Key, saved.Value);
                }
            }

            AccountsConfigManager.Reload();
            SocialDb.FileNameForTesting = null;
        }

        [Fact]
        public void SelectingAContactFillsTheBarFromTheNetworks()
        {
            var explorer = new IntPtr(0x5100);
            var selected = new ContactSelectedEventArgs("Ann Lee", "ann@example.com", new List<SolvaTra.Common.Objects.Contact>(), true, explorer);
            OutlookContext.Context.GetExplorerContext(explorer).ContactChangeGuid = selected.Guid;
            SocialBarDataContext data = _manager.GetDataContext(explorer);

            SolvaTraContext.Context.Invoke(this, selected);

            Assert.True(SpinWait.SpinUntil(() => data.TwitterProfile != null && data.LinkinProfile != null, 10000));
            Assert.Equal("ann@example.com", data.ContactEmail);
            Assert.Equal("Initech", data.ContactCompany);
        }

        [Fact]
        public void DeletingAnAccountRemovesItsProvider()
        {
            Assert.False(_manager.IsEmpty());

            Write("Accounts.xml", "<Accounts/>");
            AccountsConfigManager.Reload();

            Assert.True(_manager.IsEmpty());
        }

        private void Write(string relativePath, string content)
        {
            string path = Path.Combine(CommonUtils.AppDataPath, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (!_saved.ContainsKey(path))
            {
                _saved[path] = File.Exists(path) ? File.ReadAllText(path) : null;
            }

            File.WriteAllText(path, content);
        }
    }
}
