/*
 * Hosts the full-size social bar as a region in an Outlook explorer and decides whether it is
 * visible. The constructor only sets sizes and registers OutlookSideBarLateInit with
 * OutlookInitializeExecuter. That late step reads the explorer's bar state, subscribes to
 * show/hide events, builds the FullSocialBarControl and marks the region loaded. Visibility is
 * always recomputed by GetVisibleValue from local flags and the explorer context, whether the
 * trigger is a show/hide event, a folder check or the base class asking before a visibility
 * change.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using EltaRel.UI.Full;

namespace EltaRel.Components.SocialBar
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public sealed class FullSocialBarRegion : ExplorerCustomRegionControlBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Stays false until late initialization completes, which keeps the region hidden before
        /// its content control exists.
        /// </summary>
        private bool _loaded = false;

        protected override ILog Log
        {
            get { return _log; }
        }
        
        public FullSocialBarRegion()
            : base("FullSocialBar")
        {
            this.DoubleBuffered = true;
            this.Size = new Size(300, 700);
            // The minimum and maximum sizes are DPI-scaled, but the initial 300 x 700 size is not.
            this.MinimumSize = HiDpiUtils.ScaleValue(new Size(180, 10));
            this.MaximumSize = HiDpiUtils.ScaleValue(new Size(800, 3000));
            OutlookInitializeExecuter.AddInitOnOutlookAction("OutlookSideBarCtor", this.OutlookSideBarLateInit);
        }

        /// <summary>
        /// _viewOn follows the show/hide choice sent through events; _shouldShow is false only
        /// while the public folders root is selected.
        /// </summary>
        private bool _viewOn = true;
        private bool _shouldShow = true;

        private void OutlookSideBarLateInit()
        {
            using (ODC logger = new ODC("OutlookSideBarCtor", 0))
            {
                try
                {
                    _log.Debug("Init...");

                    this.SuspendLayout();
                    // Seeds _viewOn from the explorer's current state, so the bar starts shown
                    // only when that state is Full.
                    _viewOn = OutlookContext.Context.GetExplorerContext(this.WindowHandle).SocialBarState == SocialBarState.Full;
                    OutlookContext.Context.GetEventHolder<ShowHideSocialFormEventArgs>().Event += this.OnShowHideEvent;
                    // The control is created with this region and is not kept in a field.
                    new FullSocialBarControl(this);

                    // _loaded is set before visibility is computed; otherwise SetFormVisibility
                    // would hide the bar.
                    this._loaded = true;
                    this.ResumeLayout();
                    this.SetFormVisibility();
                    
                    // Successful is set only when every step above has completed; an exception
                    // leaves it unset and is logged instead.
                    logger.Successful = true;
                }
                catch (System.Exception ex)
                {
                    _log.Error("Error", ex);
                }
            }
        }

        private void OnShowHideEvent(object sender, ShowHideSocialFormEventArgs e)
        {
            // A zero SenderExplorerId addresses every explorer; otherwise only the explorer owning
            // this region reacts, and only to the FullSocialBar form.
            if (e.SenderExplorerId == System.IntPtr.Zero || e.SenderExplorerId == WindowHandle)
                if (e.FormName == ShowHideSocialFormEventArgs.FormsNames.FullSocialBar)
                {
                    this._viewOn = e.Visible;
                    this.SetFormVisibility();
                }
        }


        /// <summary>
        /// The requested value is ignored, and the computed visibility always wins.
        /// </summary>
        protected override bool OnBeforeCustomRegionVisibleChange(bool value)
        {
            return GetVisibleValue();
        }

        private void SetFormVisibility()
        {
            this.CheckShouldBeVisible();
            this.Visible = this.GetVisibleValue();
        }

        private bool GetVisibleValue()
        {
            var ec = OutlookContext.Context.GetExplorerContext(this.WindowHandle);

            // All conditions must hold. For example, Full state in a Search folder still hides
            // the bar.
            return _loaded && _viewOn
                && _shouldShow 
                && ec.SocialBarState == SocialBarState.Full 
                && ec.CurrentFolderIdentity != OutlookFolderIdentity.MinevioApplicationFolder;
        }

        /// <summary>
        /// For example, selecting PublicFoldersAllPublicFolders sets _shouldShow to false, so
        /// Visible becomes false and false is returned whatever the bar state is.
        /// </summary>
        public override bool ValidateRegionVisibility(OutlookFolderIdentity folder)
        {
            _shouldShow = folder != OutlookFolderIdentity.PublicFoldersAllPublicFolders;

            Visible = GetVisibleValue();
            return _shouldShow;
        }
    }
}
