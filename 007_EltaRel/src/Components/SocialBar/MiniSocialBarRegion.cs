/*
 * Hosts the compact social bar region in an Outlook explorer. It subscribes to show/hide events in
 * its constructor and builds its MiniSocialBarControl when the base calls HandlerSet. It computes
 * visibility from _shouldShow, the explorer's bar state and the current folder.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using EltaRel.UI.Mini;

namespace EltaRel.Components.SocialBar
{
    public sealed class MiniSocialBarRegion : ExplorerCustomRegionControlBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override ILog Log
        {
            get { return _log; }
        }

        private bool _shouldShow = true;

        public MiniSocialBarRegion()
            : base("MiniSocialBar")
        {
            _log.Info("Ctor...");
            DoubleBuffered = true;
            // A setting value of 0, or a missing setting through the default 0, lets the bar show;
            // any other value starts it hidden.
            _shouldShow = ConfigManager.GetInt(SettingName.ShowSocialBarOnStartup, 0) == 0;
            OutlookContext.Context.GetEventHolder<ShowHideSocialFormEventArgs>().Event += OnShowHideEvent;
        }

        protected override void HandlerSet()
        {
            // Layout is suspended while the control is built, so the region lays out once after
            // the control is added.
            SuspendLayout();
            new MiniSocialBarControl(this);
            ResumeLayout();
        }

        protected override bool OnBeforeCustomRegionVisibleChange(bool value)
        {
            return GetVisibleValue();
        }

        private bool GetVisibleValue()
        {
            var ec = OutlookContext.Context.GetExplorerContext(WindowHandle);

            // For example, state Mini in an ordinary folder with _shouldShow true gives true,
            // while state Full or the MinevioApplicationFolder gives false.
            return _shouldShow && ec.SocialBarState == SocialBarState.Mini && ec.CurrentFolderIdentity != OutlookFolderIdentity.MinevioApplicationFolder;
        }

        private void OnShowHideEvent(object sender, ShowHideSocialFormEventArgs e)
        {
            if (e.SenderExplorerId == IntPtr.Zero || e.SenderExplorerId == WindowHandle)
                if (e.FormName == ShowHideSocialFormEventArgs.FormsNames.MiniSocialBar)
                {
                    _shouldShow = e.Visible;
                    // Visible is taken straight from the event rather than from GetVisibleValue.
                    Visible = e.Visible;
                }
        }

        public override bool ValidateRegionVisibility(OutlookFolderIdentity folder)
        {
            // The folder argument is not used here, so unlike the full bar, this region is not
            // hidden for the public folders root.
            Visible = GetVisibleValue();
            return _shouldShow;
        }

    }
}
