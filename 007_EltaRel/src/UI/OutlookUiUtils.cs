/*
 * Holds shared UI helpers for the Outlook social bar. These are fixed colors and brushes, and a
 * check of which social providers are both allowed by machine settings and have a configured
 * account. There is also a popup for picking another participant of the current item, and a lookup
 * from provider id to icon. The methods do not depend on each other and share only the logger and
 * the static color values.
 */
using CommonUI;
using CommonUI.Misc;
using CommonUI.Properties;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Social;
using System.Linq;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System;

namespace EltaRel.UI {
	internal static class OutlookUiUtils {
		public static readonly Color RedBackColor = Color.FromArgb(208, 62, 29);
		public static readonly Color TabColor = Color.FromArgb(153, 153, 153);
		public static readonly Color TabSelectedColor = Color.FromArgb(133, 133, 133);
		public static readonly Color EditColor = Color.FromArgb(102, 102, 102);

		/// <summary>
		/// Each get calls RenderUtils.GetBrush again with the same RGB value.
		/// </summary>
		public static Brush SelectedBlueBrush {
			get { return RenderUtils.GetBrush(Color.FromArgb(216, 229, 247)); }
		}

		public static Brush SelectedDarkBlueBrush {
			get { return RenderUtils.GetBrush(Color.FromArgb(98, 171, 236)); }
		}

		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Check if at least one public social account is activated, according to the configuration.
		/// First value in the returned tuple specification is true if at least one public social account is activated, false otherwise.
		/// Second value in the returned tuple specification is true if at least one social group is activated, false otherwise.
		/// </summary>
		public static Tuple<bool, bool> CheckPublicSocialAccountsActivated() {
			// A missing setting counts as not disabled because of the false default, so each
			// provider starts out as activated.
			bool facebookActivated = !ConfigManager.IsSettingTrue(MachineSetting.FacebookDisabled, false);
			bool minevioActivated = !ConfigManager.IsSettingTrue(MachineSetting.MinevioDisabled, false);
			// Accounts are read only when at least one provider is still allowed. If both are
			// disabled, the result is (false, false) without reading the account store.
			if (facebookActivated || minevioActivated) {
				AccountSettings[] settings = AccountsConfigManager.GetAccounts();
				// facebook account has been found, or disabled
				facebookActivated = facebookActivated && settings.Any(settings1 => settings1.AccountType == AccountType.Facebook);
				// Example: with Facebook disabled, Minevio allowed and one Minevio account
				// configured, the result is (false, true).
				minevioActivated = minevioActivated && settings.Any(settings1 => settings1.AccountType == AccountType.Minevio);
			}
			return Tuple.Create(facebookActivated, minevioActivated);
		}


		public static void ShowContactsDropdown(Control parent, IntPtr windowHandle, SocialBarDataContext dataContext, int left, int top) {
			// The current contact is dropped and participants are grouped by Email, keeping the
			// first of each group and sorting by its ToString. Example: A and B share an address
			// and C is current, so the list holds only A.
			List<Contact> contacts = dataContext.Participants
				.Where(c => c != dataContext.Contact)
				.GroupBy(c => c.Email)
				.OrderBy(g => g.First().ToString())
				.Select(g => g.First())
				.ToList();

			_log.InfoFormat("Show more contacts dropdown... [{0}] [{1}, {2}] [Count: {3}]", parent, top, left, contacts.Count);
			// The callback looks up the chosen contact's index in the full Participants list, not
			// the filtered popup list, so SelectedNameIndex follows Participants positions.
			var popup = new PopupListLargeDropDown<Contact>((i, contact) => {
				_log.InfoFormat("Contact selected from more contacts dropdown... [{0}]", contact);
				dataContext.SelectedNameIndex = dataContext.Participants.FindIndex(contact1 => contact1 == contact);
				ExplorerContext explorerContext = OutlookContext.Context.GetExplorerContext(windowHandle);
				// Chat counts as open only when this window's social bar is in the Full state, and
				// that flag is passed along in the event.
				bool chatOpened = explorerContext.SocialBarState == SocialBarState.Full;
				SolvaTraContext.Context.InvokeAsync(parent, new ContactSelectedEventArgs(contact.DisplayName, contact.Email, dataContext.Participants, chatOpened, windowHandle, false));
			});
			// Options are set before ShowPopup so the list is already filled when it appears.
			popup.SetOptions(contacts);
			popup.ShowPopup(parent, left, top);
		}

		/// <summary>
		/// Provider ids are compared with AccountType names by case-sensitive string equality, so a
		/// differently cased id skips every branch below.
		/// </summary>
		public static Image GetProviderIcon(string providerId) {
			if (providerId == AccountType.Minevio.ToString()) {
				return CachedResources.Facebook;
			}
			if (providerId == AccountType.LinkedIn.ToString()) {
				return CachedResources.Linkedin;
			}
			if (providerId == AccountType.Facebook.ToString()) {
				return CachedResources.Twitter;
			}
			if (providerId == AccountType.Producteev.ToString()) {
				return CachedResources.Producteev;
			}
			// Any id that is not one of the four names gets its dark icon from the branding
			// manager.
			return SolvaTraContext.Context.BrandingManager.GetDarkIcon(providerId);
		}
	}
}
