/*
 * Builds a scrollable column of ProfileItem rows for one explorer and keeps them current. There is
 * one row per configured provider, then one per supported social network type. Three change events
 * on the shared SocialBarDataContext each run UpdateData, which passes the context to every row,
 * and Disposed removes those handlers. Layout stacks the rows vertically and reports the total
 * height to the parent as its scroll height.
 */
using System.Linq;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Interfaces;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.UI.Entity
{
    internal sealed class ProfileItemsList : LightContainer
    {
        private readonly SocialBarDataContext _dataContext;

        public ProfileItemsList(ScrollableVerticalControl parent, SocialBarDataContext dataContext) : base(parent, true, false) 
        {
            _dataContext = dataContext;

            // Minevio providers
            var providers       = SolvaTraContext.Context.ProvidersManager.GetProviders(false);
            foreach (var p in providers)
            {
                var providerId  = p.UniqueId;
                base.AddChildControl(new ProfileItem(dataContext.ExplorerId, providerId, p.InstanceName));
            }

            var accounts = AccountsConfigManager.GetSupportedAccounts();
            // Any makes each network appear at most once, however many accounts of that type
            // exist. A type with no supported account gets no row.
            var anyLinkedIn = accounts.Any(a => a.AccountType == AccountType.LinkedIn);
            var anyFacebook = accounts.Any(a => a.AccountType == AccountType.Facebook);
            var anyTwitter = accounts.Any(a => a.AccountType == AccountType.Twitter);

            if (anyLinkedIn)
            {
                base.AddChildControl(new ProfileItem(dataContext.ExplorerId, "LinkedIn", "LinkedIn"));
            }

            if (anyFacebook)
            {
                base.AddChildControl(new ProfileItem(dataContext.ExplorerId, "Facebook", "Facebook"));
            }

            if (anyTwitter)
            {
                base.AddChildControl(new ProfileItem(dataContext.ExplorerId, "Twitter", "Twitter"));
            }

            // Bind to view model
            _dataContext.ProfilesDataChanged += UpdateData;
            _dataContext.ProvidersDataChanged += UpdateData;
            _dataContext.AvatarDataChanged += UpdateData;

            // Runs once straight away so the rows show current data before any change event fires.
            UpdateData();
        }

        private void UpdateData()
        {
            foreach (var item in _childComponents.OfType<ProfileItem>())
            {
                item.UpdateData(_dataContext);
            }
        }

        protected override void Layout()
        {
            if (_childComponents != null && _childComponents.Count > 0)
            {
                Width = _parent.Width;
                Height = _childComponents.Sum(c => c.Height);
                ((ScrollableVerticalControl) _parent).ScrollClientHeight = Height;

                var panelWidth  = ((ScrollableVerticalControl) _parent).GetWidth();
                var middle      = 0;

                foreach (var child in _childComponents)
                {
                    // Each row starts one pixel below the previous one. For rows of 40 and 30 px,
                    // the tops are 0 and 41.
                    child.Top = middle;
                    child.Width = panelWidth;
                    middle += child.Height + 1;
                }
            }
            else
            {
                // With no rows, the container collapses to zero height before the base layout
                // runs.
                Height = 0;
            }
            
            base.Layout();
        }

        protected override void Disposed()
        {
            // Unsubscribing stops the data context from calling UpdateData on this list after it
            // is disposed.
            _dataContext.ProfilesDataChanged -= UpdateData;
            _dataContext.ProvidersDataChanged -= UpdateData;
            _dataContext.AvatarDataChanged -= UpdateData;
            base.Disposed();
        }
    }
}
