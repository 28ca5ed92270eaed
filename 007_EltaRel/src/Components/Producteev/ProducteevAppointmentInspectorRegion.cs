/*
 * Hosts the task footer strip in an Outlook inspector. Initialize reads the current item's
 * notification data and entry id to find the linked task, then hands it to the handler. The
 * handler calls back into ShowRegion or HideRegion and writes through
 * ProducteevAppointmentControl. The strip is created on the first ShowRegion, so that property is
 * null before then. _viewOn records whether showing was requested, and the base class's visibility
 * hook answers with it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Entities;
using EltaRel.Components.JView.Items;
using EltaRel.UI;
using EltaRel.UI.Producteev.View;

namespace EltaRel.Components.Producteev
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal sealed class ProducteevAppointmentInspectorRegion : InspectorCustomRegionControlBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ProducteevAppointmentInspectorHandler _handler;
        private ProducteevAppointmentInspector _control;

        /// <summary>
        /// Set by ShowRegion and cleared by HideRegion; it is the only input to
        /// OnBeforeCustomRegionVisibleChange.
        /// </summary>
        private bool _viewOn;

        public ProducteevAppointmentInspectorRegion()
            : base("InspectorFooterPane")
        {
            _log.Debug("Ctor...");

            //Reduce glitches.
            DoubleBuffered = true;

            // The handler gets this region, and the strip created later gets the same handler, so
            // the calls run region → handler → strip → handler.
            _handler = new ProducteevAppointmentInspectorHandler(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the strip created by ShowRegion.
                _control.SafeDispose(false);
            }
            base.Dispose(disposing);
        }

        internal ProducteevAppointmentInspector ProducteevAppointmentControl
        {
            get { return _control; }
        }

        public void ShowRegion()
        {
            if (_control == null)
            {
                //Lazy loading.
                _log.Debug("Init producteev appointment inspector control...");

                _control = new ProducteevAppointmentInspector(this, _handler);
                // Sizes the new strip at once instead of waiting for the next OnLayout.
                LayoutControls();
            }

            _viewOn = true;
            Visible = true;
        }

        public void HideRegion()
        {
            _viewOn = false;
            Visible = false;
        }

        /// <summary>
        /// When the item has no linked task, the handler is not called and the region is left as it
        /// is.
        /// </summary>
        public override void Initialize()
        {
            //Find last selected producteev task.
            using (var currentItem = ComReleaser.Create(Inspector.CurrentItem))
            {
                var notificationFilterData = OutlookHelper.GetOutlookItemNotificationData(currentItem.ComObject);
                var entryId = OutlookHelper.GetOutlookItemEntryId(currentItem.ComObject);

                var selectedProducteevTaskItem = ProducteevUtils.GetProducteevNotificationItem(notificationFilterData,
                                                                                               entryId);

                if (selectedProducteevTaskItem != null)
                {
                    _handler.ShowItem(selectedProducteevTaskItem);
                }
            }
        }

        protected override ILog Log { get { return _log; } }

        /// <summary>
        /// Ignores the requested value and answers with _viewOn, so visibility follows ShowRegion
        /// and HideRegion.
        /// </summary>
        protected override bool OnBeforeCustomRegionVisibleChange(bool value)
        {
            return _viewOn;
        }

        protected override void OnLayout(LayoutEventArgs args)
        {
            base.OnLayout(args);

            LayoutControls();
        }

        private void LayoutControls()
        {
            if (_control != null)
            {

                // The region's height is fixed at 24 units, scaled for the current DPI.
                Height = HiDpiUtils.ScaleValue(24);

                _control.Top = 0;
                _control.Left = 0;
                // The strip fills the whole region; its own Layout then places the children.
                _control.Width = Width;
                _control.Height = Height;

                _control.PerformLayout();
            }
        }
    }
}
