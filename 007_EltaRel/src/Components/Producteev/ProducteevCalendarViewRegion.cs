/*
 * Explorer region that hosts ProducteevViewControl in the Calendar folder. The handler created in
 * the constructor gets this region through IProducteevViewRegion. The control is created on the
 * first ShowRegion. _viewOn gates both the base class's visibility hook and folder validation, and
 * validation also requires the folder to equal Calendar. Disposing the region disposes the
 * handler.
 */
using System;
using System.Reflection;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Entities;
using EltaRel.UI.Producteev.View;

namespace EltaRel.Components.Producteev
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal sealed class ProducteevCalendarViewRegion : ExplorerCustomRegionControlBase, IProducteevViewRegion
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ProducteevViewHandler _producteevViewHandler;
        private ProducteevViewControl _producteevControl;

        /// <summary>
        /// True between ShowRegion and HideRegion; ViewOn exposes it.
        /// </summary>
        private bool _viewOn;

        protected override ILog Log { get { return _log; } }

        public ProducteevCalendarViewRegion()
            : base("ProducteevCalendarView")
        {
            _log.Debug("Ctor...");

            //Reduce glitches.
            DoubleBuffered = true;

            BackColor = System.Drawing.Color.White;

            _producteevViewHandler = new ProducteevViewHandler(this);
        }

        public bool ViewOn
        {
            get { return _viewOn; }
        }

        public ProducteevViewControl ProducteevViewControl
        {
            get { return _producteevControl; }
        }

        /// <summary>
        /// Explicit interface members pass the base window handle and visibility through to the
        /// handler's view of the region.
        /// </summary>
        IntPtr IProducteevViewRegion.WindowHandle { get { return base.WindowHandle; } }
        bool IProducteevViewRegion.Visible { get { return base.Visible; } }

        /// <summary>
        /// Always true for this region.
        /// </summary>
        public bool IsCalendarView { get { return true; } }

        public void ShowRegion()
        {
            if (_producteevControl == null)
            {
                //Lazy loading.

                _log.Debug("Init streams control...");

                // Layout is suspended while the control is built and attached, so no partial
                // layouts run in between.
                SuspendLayout();
                _producteevControl = new ProducteevViewControl(this, _producteevViewHandler);
                ResumeLayout();
            }

            _viewOn = true;
            // Runs after _viewOn is set, so it sees the region as switched on.
            CheckShouldBeVisible();
            Visible = true;
        }

        public void HideRegion()
        {
            _viewOn = false;
            Visible = false;
        }

        protected override bool OnBeforeCustomRegionVisibleChange(bool value)
        {
           return _viewOn;
        }

        public override bool ValidateRegionVisibility(OutlookFolderIdentity folder)
        {
            // Both conditions must hold, so the region is rejected in every other folder even
            // while switched on.
            return _viewOn && Equals(folder, OutlookFolderIdentity.Calendar);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The handler is disposed together with the region.
                _producteevViewHandler.SafeDispose(true);
            }
            base.Dispose(disposing);
        }
    }
}
