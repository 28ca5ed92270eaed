/*
 * Builds the options page that shows and saves the Super Search indexing settings and the general
 * add-in settings. On load it reads machine settings to hide some options, then closes the gaps
 * they leave by moving the remaining check boxes up and shrinking the group box and the parent.
 * Options still shown are filled from user settings, and the indexing status comes from the
 * indexing database. SaveSettings writes the check box states back and raises change events; it
 * relies on OnLoad having run, because it reads the visibility that OnLoad set. The button
 * handlers raise context events to reindex, toggle Super Search or disable the add-in.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Strings;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;

namespace EltaRel.Components.Options
{
    public partial class OptionsGeneralControl : UserControl
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public OptionsGeneralControl()
            : base()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it sets text on the controls that call
            // creates; OnLoad later replaces some of these texts, such as the toggle button label
            // and the status.
            FillUiTextFromResources();
        }

        #region listeners

        protected override void OnLoad(EventArgs e)
        {
            // A true machine setting removes the streams row: the ribbon check box takes the
            // notification row and the notification check box takes the streams row. With the
            // designer layout (rows at 19, 40 and 61, each 17 high), the ribbon box moves to 40,
            // the notification box to 19, and the group shrinks from 117 to 100. The two Top
            // assignments must stay in this order, or the ribbon box would get the already moved
            // value.
            if (ConfigManager.IsSettingTrue(MachineSetting.DisableStreamsFeature, false))
            {
                _disableStreamsFeatureCheckBox.Visible = false;
                _generalGroupBox.Height -= _disableStreamsFeatureCheckBox.Height;
                _minevioRibbonGroupPosEndcheckBox.Top = _disableNotificationMailsBrowserCheckBox.Top;
                _disableNotificationMailsBrowserCheckBox.Top = _disableStreamsFeatureCheckBox.Top;
                // Parent is null when the control is not hosted, and then only the group box
                // shrinks.
                if (Parent != null)
                {
                    Parent.Height -= _disableNotificationMailsBrowserCheckBox.Height;
                }
            }
            else
            {
                _disableStreamsFeatureCheckBox.Checked = ConfigManager.IsSettingTrue(SettingName.DisableStreamsFeature, false);
            }

            // When the notification option is hidden too, the ribbon check box takes its current
            // row, which is the first row if the block above already ran.
            if (ConfigManager.IsSettingTrue(MachineSetting.DisableNotificationMailsBrowser, false))
            {
                _disableNotificationMailsBrowserCheckBox.Visible = false;
                _generalGroupBox.Height -= _disableNotificationMailsBrowserCheckBox.Height;
                _minevioRibbonGroupPosEndcheckBox.Top = _disableNotificationMailsBrowserCheckBox.Top;
                if (Parent != null)
                {
                    Parent.Height -= _disableNotificationMailsBrowserCheckBox.Height;
                }
            }
            else
            {
                // Replaces the label set in FillUiTextFromResources with a different shared string
                // while the option is shown.
                _disableNotificationMailsBrowserCheckBox.Text = GStrings.G_OptionsAndHelp_Options_DisableNotificationPreview_Label;
                _disableNotificationMailsBrowserCheckBox.Checked = ConfigManager.IsSettingTrue(SettingName.DisableNotificationMailsBrowser, false);
            }

            // The ribbon option is shown only when Is2010OrAbove is true, and SaveSettings makes
            // the same check before writing it.
            if (SolvaTraContext.Is2010OrAbove())
            {
                _minevioRibbonGroupPosEndcheckBox.Checked = ConfigManager.IsSettingTrue(SettingName.MinevioRibbonGroupPositionRight, false);
            }
            else
            {
                _minevioRibbonGroupPosEndcheckBox.Visible = false;
                _generalGroupBox.Height -= _minevioRibbonGroupPosEndcheckBox.Height;
                if (Parent != null)
                {
                    Parent.Height -= _minevioRibbonGroupPosEndcheckBox.Height;
                }
            }

            // When the machine disables Super Search, the whole indexing group is hidden and the
            // general group takes its place at the top; the parent shrinks by that group's height,
            // 71 in the designer layout. Hiding the group also makes its online Exchange check box
            // report Visible as false, so SaveSettings skips that setting.
            if (ConfigManager.IsSettingTrue(MachineSetting.DisableMinevioSuperSearch, false))
            {
                _indexingGroup.Visible = false;
                //move to the top
                _generalGroupBox.Top = _indexingGroup.Top;
                if (Parent != null)
                {
                    Parent.Height -= _indexingGroup.Height;
                }
            }
            else
            {
                if (OutlookContext.Context.Capabilities.SuperSearchEnabled.GetValueOrDefault(false))
                {
                    // Reads the stored indexing progress; a status not matched below keeps the
                    // collecting-data text set at construction.
                    var record = IndexingDBHandler.GetIndexingProgress();
                    switch (record.Status)
                    {
                        case IndexingProgressStatus.CollectingData:
                            _IndexingStatus.Text = OStrings.O_OptionsAndHelp_SuperSearch_Index_CollectingDataMessage;
                            _IndexingStatus.ForeColor = System.Drawing.Color.Black;
                            break;
                        case IndexingProgressStatus.Indexing:
                            _IndexingStatus.Text = OStrings.O_OptionsAndHelp_SuperSearch_Index_IndexingMessage;
                            _IndexingStatus.ForeColor = System.Drawing.Color.Black;
                            break;
                        case IndexingProgressStatus.Finished:
                            _IndexingStatus.Text = OStrings.O_OptionsAndHelp_SuperSearch_Index_FinishedMessage;
                            _IndexingStatus.ForeColor = System.Drawing.Color.Green;
                            break;
                    }
                    // While Super Search is enabled, the toggle button offers to disable it and
                    // reindexing is allowed; otherwise the button offers to enable it and
                    // reindexing is blocked.
                    _enableDisableSuperSearchButton.Text = OStrings.O_OptionsAndHelp_SuperSearch_Disable_Button;
                    _reindexButton.Enabled = true;
                }
                else
                {
                    _IndexingStatus.Text = OStrings.O_OptionsAndHelp_SuperSearch_Index_DisabledMessage;
                    _IndexingStatus.ForeColor = System.Drawing.Color.DarkRed;
                    _enableDisableSuperSearchButton.Text = OStrings.O_OptionsAndHelp_SuperSearch_Enable_Button;
                    _reindexButton.Enabled = false;
                }
                //disable online exchange indexing checkbox
                using (var store = MapiHelper.DefaultStore)
                {
                    if (store.ComObject.IsExchangeOnlineStore())
                    {
                        _disableOnlineExchangeIndexCheckBox.Checked = ConfigManager.IsSettingTrue(SettingName.DisableOnlineExchangeIndexing, false);
                    }
                    else
                    {
                        // A hidden check box is how SaveSettings knows not to write this setting
                        // for a store that is not online Exchange.
                        _disableOnlineExchangeIndexCheckBox.Visible = false;
                    }
                }
            }
        }

        #endregion

        #region operations
        /// <returns>true if update succeede</returns>
        public bool SaveSettings()
        {
            // The notification and streams settings are written and their change events raised on
            // every save, even when unchanged, unless a machine setting hides the option.
            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableNotificationMailsBrowser, false))
            {
                bool value = _disableNotificationMailsBrowserCheckBox.Checked;
                ConfigManager.SetSetting(SettingName.DisableNotificationMailsBrowser, value.ToString());
                // The notification change is raised through the Outlook context's event holder,
                // and the streams change below through the shared context.
                OutlookContext.Context.GetEventHolder<DisableNotificationMailBrowserSettingChangedEventArgs>().InvokeEvent(this, new DisableNotificationMailBrowserSettingChangedEventArgs(value));
            }

            if (!ConfigManager.IsSettingTrue(MachineSetting.DisableStreamsFeature, false))
            {
                bool value = _disableStreamsFeatureCheckBox.Checked;
                ConfigManager.SetSetting(SettingName.DisableStreamsFeature, value.ToString());
                SolvaTraContext.Context.Invoke(this, new DisableStreamsFeatureSettingChangedEventArgs(value));
            }

            // The ribbon and online Exchange settings are written only when the check box differs
            // from the stored value, so an unchanged dialog leaves them alone.
            if (SolvaTraContext.Is2010OrAbove() && _minevioRibbonGroupPosEndcheckBox.Checked != ConfigManager.IsSettingTrue(SettingName.MinevioRibbonGroupPositionRight, false))
            {
                ConfigManager.SetSetting(SettingName.MinevioRibbonGroupPositionRight, _minevioRibbonGroupPosEndcheckBox.Checked.ToString());
            }

            if (_disableOnlineExchangeIndexCheckBox.Visible && _disableOnlineExchangeIndexCheckBox.Checked != ConfigManager.IsSettingTrue(SettingName.DisableOnlineExchangeIndexing, false))
            {
                ConfigManager.SetSetting(SettingName.DisableOnlineExchangeIndexing, _disableOnlineExchangeIndexCheckBox.Checked.ToString());
                // Changing the online Exchange choice restarts indexing asynchronously, passing
                // false where the reindex button passes true.
                SolvaTraContext.Context.InvokeAsync(this, new RestartIndexEventArgs(false, null));
            }

            // Every path returns true, so SettingsForm always closes after saving.
            return true;
        }
        #endregion
        #region events
        private void OnReindexButtonClick(object sender, EventArgs e)
        {
            _IndexingStatus.Text = OStrings.O_OptionsAndHelp_SuperSearch_Index_ReindexMessage;
            _IndexingStatus.ForeColor = System.Drawing.Color.Black;
            // The button stays disabled while this page is open, unless the Super Search toggle
            // enables it again.
            _reindexButton.Enabled = false;
            OutlookContext.Context.Invoke(this, new RestartIndexEventArgs(true, null));
        }

        private void OnEnableSuperSearchButton_Click(object sender, EventArgs e)
        {
            // The requested state is the opposite of the current capability, with an unknown value
            // counted as disabled: null or false asks to enable.
            bool superSearchEnableState = !OutlookContext.Context.Capabilities.SuperSearchEnabled.GetValueOrDefault(false);
            var switchEvent = new SuperSearchEnableChangingEventArgs(superSearchEnableState);
            // Handlers of the changing event may set Cancel, which leaves the page as it was.
            SolvaTraContext.Context.Invoke(this, switchEvent);

            if (!switchEvent.Cancel)
            {
                _reindexButton.Enabled = superSearchEnableState;
                // Nothing shown enables the toggle button again, so it stays disabled for the rest
                // of this page's life.
                _enableDisableSuperSearchButton.Enabled = false;
                _IndexingStatus.Text = superSearchEnableState ? OStrings.O_OptionsAndHelp_SuperSearch_Index_EnablingMessage : OStrings.O_OptionsAndHelp_SuperSearch_Index_DisablingMessage;
                _IndexingStatus.ForeColor = System.Drawing.Color.Black;
                //make sure the search will be closed so the check will be called.
                SolvaTraContext.Context.Invoke(this, new CloseSearchEventArgs(IntPtr.Zero, true));
                SolvaTraContext.Context.Invoke(this, new SuperSearchActiveChangedEventArgs(superSearchEnableState, IntPtr.Zero));
            }
        }

        private void OnDisableAddinButtonClick(object sender, EventArgs e)
        {
            // ParentForm is null when the control is not inside a form; the form is closed before
            // the toggle event is queued asynchronously.
            if (ParentForm != null)
            {
                ParentForm.Close();
            }
            OutlookContext.Context.InvokeAsync(this, new ToggleDisableAddinEventArgs());
        }
        #endregion
        #region private methods

        /// <summary>
        /// Sets every caption from the resource strings; the status starts at the collecting-data
        /// message.
        /// </summary>
        private void FillUiTextFromResources()
        {
            _indexingGroup.Text = OStrings.O_OptionsAndHelp_SuperSearch_GroupTitle;
            _enableDisableSuperSearchButton.Text = OStrings.O_OptionsAndHelp_SuperSearch_Enable_Button;
            _reindexButton.Text = OStrings.O_OptionsAndHelp_SuperSearch_Reindex_Button;
            _indexStatusLbl.Text = OStrings.O_OptionsAndHelp_SuperSearch_IndexStatus_Label;
            _IndexingStatus.Text = OStrings.O_OptionsAndHelp_SuperSearch_Index_CollectingDataMessage;
            _disableOnlineExchangeIndexCheckBox.Text = OStrings.O_OptionsAndHelp_SuperSearch_Index_DisableOnlineExchange_ChkBox;

            _generalGroupBox.Text = OStrings.O_OptionsAndHelp_General_GroupTitle;
            _disableNotificationMailsBrowserCheckBox.Text = OStrings.O_OptionsAndHelp_General_DisableNotificationPreview_ChkBox;
            _disableStreamsFeatureCheckBox.Text = OStrings.O_OptionsAndHelp_General_DisableStreams_ChkBox;
            _minevioRibbonGroupPosEndcheckBox.Text = OStrings.O_OptionsAndHelp_General_PositionRibbonRight_ChkBox;
            _disableAddinButton.Text = OStrings.O_OptionsAndHelp_General_DisableAddin_Button;
        }

        private void OnIndexStatusLblResize(object sender, EventArgs e)
        {
            // Keeps the status value right after its caption. With the designer caption at 6 and a
            // width of 67, the value moves to 73, and a longer localized caption pushes it further
            // right.
            _IndexingStatus.Left = _indexStatusLbl.Right;
        }

        #endregion
    }
}
