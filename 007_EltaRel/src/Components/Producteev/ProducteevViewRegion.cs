/*
 * Hosts the task list in an Outlook explorer custom region. The region owns one
 * ProducteevViewHandler, created in the constructor with the region itself, and builds the
 * ProducteevViewControl only on first show. The handler calls ShowRegion and HideRegion, and
 * _viewOn records which of the two ran last.
 */
using System.Reflection;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.CustomRegions;
using EltaRel.UI.Producteev.View;
using System;
using System.Drawing;
using ILog = SolvaTra.Common.Logging.ILog;

namespace EltaRel.Components.Producteev
{
    [global::System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal sealed class ProducteevViewRegion : ExplorerCustomRegionControlBase, IProducteevViewRegion
    {

        #region ---===== [Class's Properties] =====---

        #region Overrides of ExplorerCustomRegionControlBase

        protected override ILog Log => _log; 
        #endregion
        #endregion

        #region ---===== [Members] =====---
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ProducteevViewHandler _producteevViewHandler;
        private ProducteevViewControl _producteevControl;
        private bool _viewOn = false;
        #endregion

        #region ---===== [Initialization] =====---

        public ProducteevViewRegion(): base("ProducteevView")
        {
            _log.Debug("Ctor...");
            DoubleBuffered = true;
            BackColor = Color.White;
            // The handler reads IsCalendarView in its constructor; false here makes it subscribe
            // to the list show event instead of the calendar events.
            _producteevViewHandler = new ProducteevViewHandler(this);            
        }
        #endregion

        public bool ViewOn { get { return _viewOn; } }

        /// <summary>
        /// Gets Producteev view control that filles the panel
        /// </summary>
        public ProducteevViewControl ProducteevViewControl { get { return _producteevControl; } }

        public bool IsCalendarView => false;

        public void ShowRegion()
        {
            // The control is built once and reused on later shows; until the first show
            // ProducteevViewControl returns null.
            if (_producteevControl == null)
            {
                _log.Debug("Init streams control...");
                SuspendLayout();
                _producteevControl = new ProducteevViewControl(this, _producteevViewHandler);
                ResumeLayout();
            }

            // _viewOn changes before Visible in both ShowRegion and HideRegion, so
            // OnBeforeCustomRegionVisibleChange already reflects the new state when Visible is
            // assigned.
            _viewOn = true;
            Visible = true;
        }

        public void HideRegion()
        {
            _viewOn = false;
            Visible = false;
        }

        protected override bool OnBeforeCustomRegionVisibleChange(bool value)
        {
            // Reports _viewOn, so the result is true only between ShowRegion and HideRegion.
            return _viewOn;
        }

        /// <summary>
        /// Free unmanaged resources
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the handler removes its subscriptions to the global events, which
                // would otherwise keep this region reachable through them.
                _producteevViewHandler.SafeDispose();
            }
            
            base.Dispose(disposing);
        }

        #region Implementation of IProducteevViewRegion

        /// <summary>
        /// These explicit implementations expose the base WindowHandle and Visible through
        /// IProducteevViewRegion.
        /// </summary>
        IntPtr IProducteevViewRegion.WindowHandle { get { return WindowHandle; } }
        bool IProducteevViewRegion.Visible { get { return Visible; } }
        #endregion
    }
}
