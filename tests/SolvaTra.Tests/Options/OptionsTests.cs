/*
 * Exercises the general options page and two related components against the real user settings
 * file and the add-in's registry key. The constructor snapshots the settings file and the
 * AddinDisabled value and installs a fresh Outlook context. Dispose puts both stored values back,
 * so each test may change them freely. The tests drive private check boxes and a button handler
 * through reflection, then poll for effects that arrive asynchronously.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CommonUI.Branding;
using EltaRel.Components.Options;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events.Search;
using Xunit;

namespace SolvaTra.Tests.Options
{
    /// <summary>
    /// The general options and the add-in's disabled flag, as the options dialog and the
    /// enable/disable button keep them, and the branding a search phrase forces.
    /// </summary>
    public class OptionsTests : IDisposable
    {
        /// <summary>
        /// Registry key under HKEY_CURRENT_USER that holds the AddinDisabled flag.
        /// </summary>
        private const string AddinKey = @"Software\Minevio\Minevio For Outlook";

        private readonly string _savedSettings;
        private readonly string _savedFlag;

        public OptionsTests()
        {
            // Null records that no settings file existed, so Dispose deletes the one a test
            // creates.
            _savedSettings = File.Exists(ConfigManager.UserSettingsPath) ? File.ReadAllText(ConfigManager.UserSettingsPath) : null;
            _savedFlag = RegistryUtils.TryGetValue<string>(RegHkey.HKEY_CURRENT_USER, AddinKey, "AddinDisabled", null);
            SolvaTraContext.Context = new OutlookContext { OfficeVersion = 16 };
        }

        public void Dispose()
        {
            if (_savedSettings == null)
            {
                File.Delete(ConfigManager.UserSettingsPath);
            }
            else
            {
                File.WriteAllText(ConfigManager.UserSettingsPath, _savedSettings);
            }
            // A flag that was absent is written back as an empty string rather than removed.
            RegistryUtils.SetValue(RegHkey.HKEY_CURRENT_USER, AddinKey, "AddinDisabled", _savedFlag ?? string.Empty);
        }

        [Fact]
        public void SavingTheOptionsStoresEachGeneralOptionAndAnnouncesTheStreamsChoice()
        {
            // Stays null unless the event fires, so the final assertion also proves that it fired.
            bool? streamsDisabled = null;
            EventHandler<DisableStreamsFeatureSettingChangedEventArgs> listener = (s, e) => streamsDisabled = e.DisableStreamsFeature;
            SolvaTraContext.Context.GetEventHolder<DisableStreamsFeatureSettingChangedEventArgs>().Event += listener;
            try
            {
                using (var control = new OptionsGeneralControl())
                {
                    Check(control, "_disableStreamsFeatureCheckBox", true);
                    Check(control, "_disableNotificationMailsBrowserCheckBox", true);
                    Check(control, "_minevioRibbonGroupPosEndcheckBox", true);

                    // SaveSettings must report success before the stored values are checked.
                    Assert.True(control.SaveSettings());
                }
            }
            finally
            {
                // Unsubscribed in finally so a failed test leaves no handler on the shared
                // context.
                SolvaTraContext.Context.GetEventHolder<DisableStreamsFeatureSettingChangedEventArgs>().Event -= listener;
            }

            // The default false means a missing setting fails the assertion.
            Assert.True(ConfigManager.IsSettingTrue(SettingName.DisableStreamsFeature, false));
            Assert.True(ConfigManager.IsSettingTrue(SettingName.DisableNotificationMailsBrowser, false));
            Assert.True(ConfigManager.IsSettingTrue(SettingName.MinevioRibbonGroupPositionRight, false));
            Assert.True(streamsDisabled);
        }

        [Fact]
        public void DisableAddinInTheOptionsSetsTheFlagTheAddinStartsDisabledBy()
        {
            // Starts from an enabled add-in so the flag can only turn true through the click.
            RegistryUtils.SetValue(RegHkey.HKEY_CURRENT_USER, AddinKey, "AddinDisabled", false.ToString());
            var toggle = new ToggleDisableAddinComponent();
            toggle.Initialize();
            using (var control = new OptionsGeneralControl())
            {
                // What a click on its "Disable add-in" button runs.
                control.GetType().GetMethod("OnDisableAddinButtonClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { null, EventArgs.Empty });
            }

            // Polls at most 50 × 100 ms, five seconds, before the final check.
            for (int i = 0; i < 50 && !OutlookHelper.IsAddinDisabled(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(OutlookHelper.IsAddinDisabled());
            toggle.Dispose();
        }

        [Fact]
        public void SearchingILoveSolvatraTurnsTheBrandColourOnAndILoveMinevioTurnsItOff()
        {
            var branding = new BrandingManager();
            SolvaTraContext.Context.BrandingManager = branding;
            // Created by name from the options assembly; its constructor gets true.
            var easteregg = (ComponentBase)Activator.CreateInstance(typeof(OptionsGeneralControl).Assembly.GetType("EltaRel.Components.Easteregg.EastereggComponent", true), true);
            easteregg.InitializeAsync();

            SolvaTraContext.Context.Invoke(this, new SearchRequestEventArgs(IntPtr.Zero, Guid.NewGuid(), "I love SolvaTra"));
            // SpinUntil returns false once 5000 ms pass without the colour changing.
            Assert.True(SpinWait.SpinUntil(() => branding.BackColor == Color.FromArgb(0x57, 0x82, 0x1f), 5000));

            // This phrase is all lower case, so the test also expects a lowercase search to be
            // matched.
            SolvaTraContext.Context.Invoke(this, new SearchRequestEventArgs(IntPtr.Zero, Guid.NewGuid(), "i love minevio"));
            Assert.True(SpinWait.SpinUntil(() => branding.BackColor == BrandingManager.DefaultBackColor, 5000));
        }

        private static void Check(Control control, string field, bool value)
        {
            // Sets the private check box the way a tick would, without a visible form.
            var checkBox = (CheckBox)control.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
            checkBox.Checked = value;
        }
    }
}
