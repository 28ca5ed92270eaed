/*
 * Hosts several explorer region controls inside one region and presents them as a single one. Each
 * added child starts hidden, fills the host and gets the host's CustomRegionHandler, either when
 * it is added or later through HandlerSet. Visibility questions go to the children and their
 * answers are combined with a logical OR. The host updates its own Visible from each child's
 * VisibleChanged. ControlDispose unhooks and disposes the children before the base cleanup runs.
 */
namespace SolvaTra.Outlook.Common.CustomRegions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SolvaTra.Common.Logging;
    using SolvaTra.Common.Utilities;
    using SolvaTra.Outlook.Common.Entities;

    internal sealed class MultiHostRegionControl : ExplorerCustomRegionControlBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly List<ExplorerCustomRegionControlBase> regions;

        public MultiHostRegionControl(string caption)
            : base(caption)
        {
            this.regions = new List<ExplorerCustomRegionControlBase>();
        }

        protected override ILog Log
        {
            get { return Logger; }
        }

        /// <summary>
        /// Copies the host's current handler to every child added so far; children added after this
        /// get it in AddCustomRegion.
        /// </summary>
        protected override void HandlerSet()
        {
            foreach (var region in this.regions)
            {
                region.CustomRegionHandler = this.CustomRegionHandler;
            }
        }

        public void AddCustomRegion(ExplorerCustomRegionControlBase control)
        {
            ArgChecker.AssertArgNotNull(control, "region");
            Logger.InfoFormat("Add region control to multi host region.... [{0}]", control);
            this.regions.Add(control);
            // The child is hidden before the VisibleChanged subscription, so this change does not
            // reach OnSubRegionsVisibleChanged.
            control.Visible = false;
            control.VisibleChanged += this.OnSubRegionsVisibleChanged;
            if (this.CustomRegionHandler != null)
            {
                control.CustomRegionHandler = this.CustomRegionHandler;
            }
            this.Controls.Add(control);
            control.Dock = System.Windows.Forms.DockStyle.Fill;
        }

        /// <summary>
        /// Worked case: a child hiding while the host is visible gives false || false, so the host
        /// hides too; a child showing always shows the host.
        /// </summary>
        private void OnSubRegionsVisibleChanged(object sender, EventArgs e)
        {
            // A child shown while this host is hidden still reads as hidden, so the host is shown
            // and asks its children again.
            this.Visible = ((System.Windows.Forms.Control)sender).Visible || !this.Visible;
        }

        protected internal override bool OnBeforeCustomRegionVisibleChange(bool value)
        {
            // Any stops at the first child that returns true, so later children are not asked
            // about that change.
            return this.regions.Any(region => region.OnBeforeCustomRegionVisibleChange(value));
        }

        /// <summary>
        /// Every child is queried, and the result is true if any child validates; with no children
        /// the result is false.
        /// </summary>
        public override bool ValidateRegionVisibility(OutlookFolderIdentity folder)
        {
            var value = false;
            foreach (var region in this.regions)
            {
                value |= region.ValidateRegionVisibility(folder);
            }

            return value;
        }

        protected internal override void ControlDispose()
        {
            foreach (var region in this.regions)
            {
                // The handler is removed before each child is disposed, so visibility changes
                // during disposal no longer update this host.
                region.VisibleChanged -= this.OnSubRegionsVisibleChanged;
                region.ControlDispose();
            }

            base.ControlDispose();
        }
    }
}
