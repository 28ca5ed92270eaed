/*
 * Shows an explorer search bar region whose visibility and indexing-progress overlay follow a
 * nullable super-search setting. The constructor builds the search bar control, hooks its
 * BeforeSearch callback and subscribes to super-search enable changes. The change handler creates
 * or disposes the progress overlay and sets Visible to match. Before a search, an undecided (null)
 * setting makes the user choose to activate, remove or cancel. Painting draws the bar background
 * and then the overlay, and ControlDispose unsubscribes and disposes the overlay.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using CommonUI;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Common.Strings;

namespace EltaRel.Components.Search.Regions
{
    public sealed class SearchBar2003Region : ExplorerCustomRegionControlBase
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        protected override ILog Log { get { return _log; } }
        private readonly SearchBarControl _searchBarControl;
        private readonly ToolTip _toolTip;
        /// <summary>
        /// Not readonly: the overlay is created when super search is enabled and disposed and set
        /// to null when it is disabled, so null means there is no overlay to paint.
        /// </summary>
        private IndexingProgressHookControl _indexingProgressControl;

        public SearchBar2003Region() : base("SearchBar")
        {
            using (var odc = new ODC("SearchBarCtor", "2003"))
            {
                _log.Info("Ctor...");
                _searchBarControl = new SearchBarControl(this);
                _searchBarControl.BeforeSearch += OnBeforeSearch;
                // The base height of 28 is assigned before the HiDpiUtils call, so that call
                // starts from this value.
                Height = 28;
                HiDpiUtils.ScaleHeight(this);
                _toolTip = new ToolTip();
                _toolTip.ToolTipTitle = "Indexing";
                // SuperSearchEnabled is a nullable bool, so both null (undecided) and false skip
                // creating the overlay here.
                if (OutlookContext.Context.Capabilities.SuperSearchEnabled == true)
                {
                    _indexingProgressControl = new IndexingProgressHookControl(this, this, _toolTip, false);
                }
                // Unsubscribed again in ControlDispose; without that, the context would keep
                // calling into a disposed region.
                SolvaTraContext.Context.GetEventHolder<SuperSearchEnableChangedEventArgs>().Event += OnSuperSearchEnableChangedEvent;
                odc.Successful = true;
            }
        }

        protected override bool OnBeforeCustomRegionVisibleChange(bool value)
        {
            // A null setting is treated as true, so an undecided setting gives the same answer as
            // enabled; only an explicit false returns false.
            return OutlookContext.Context.Capabilities.SuperSearchEnabled??true;
        }

        /// <summary>
        /// Returns false only when super search is already enabled or the user has just chosen to
        /// activate it; an explicit false, choosing to remove, or cancelling all return true.
        /// </summary>
        private bool OnBeforeSearch()
        {
            if (OutlookContext.Context.Capabilities.SuperSearchEnabled == null)
            {
                // The dictionary keys are the response codes matched by the switch; 0 is cancel,
                // and any unexpected response also falls into the default case.
                var buttons = new Dictionary<int, string>
                {
                    {1, OStrings.O_Search_Activating_Activate},
                    {2, OStrings.O_Search_Activating2003_Remove},
                    {0, GStrings.G_Cancel}
                };
                int response = CommonUI.MessageBox.ShowQuestion(OStrings.O_Search_Activating_Q, buttons);
                switch (response)
                {
                    case 1:
                        _log.Info("Enable super search...");
                        SolvaTraContext.Context.Invoke(this, new SuperSearchEnableChangedEventArgs(true));
                        return false;
                    case 2:
                        _log.Info("Disable super search...");
                        SolvaTraContext.Context.Invoke(this, new SuperSearchEnableChangedEventArgs(false));
                        return true;
                    default:
                        _log.Info("Cancel...");
                        return true;
                }
            }
            return OutlookContext.Context.Capabilities.SuperSearchEnabled != true;
        }

        void OnSuperSearchEnableChangedEvent(object sender, SuperSearchEnableChangedEventArgs args)
        {
            if (args.Enabled)
            {
                // The null check stops a second overlay from being created when enable is raised
                // again or the constructor already made one.
                if (_indexingProgressControl == null)
                {
                    _indexingProgressControl = new IndexingProgressHookControl(this, this, _toolTip, false);
                }
            }
            else
            {
                if (_indexingProgressControl != null)
                {
                    _indexingProgressControl.Dispose();
                    // Cleared so that OnPaint and ControlDispose skip the disposed instance and a
                    // later enable creates a fresh overlay.
                    _indexingProgressControl = null;
                }
            }
            Visible = args.Enabled;
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            // Paint errors are logged and not allowed to propagate out of the paint handler.
            try
            {
                base.OnPaintBackground(pevent);
                _searchBarControl.DrawBackground(pevent.Graphics);
            }
            catch (System.Exception ex)
            {
                _log.Error("Exception in paint background", ex);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // An empty clip rectangle means nothing needs repainting, and a null overlay means
                // super search is off.
                if (!e.ClipRectangle.IsEmpty && _indexingProgressControl != null)
                {
                    _indexingProgressControl.OnPaint(e);
                }
            }
            catch (System.Exception ex)
            {
                _log.Error("Exception in paint", ex);
            }
        }

        protected override void ControlDispose()
        {
            // The handler is removed before disposal so that no enable-change event reaches the
            // region during teardown.
            SolvaTraContext.Context.GetEventHolder<SuperSearchEnableChangedEventArgs>().Event -= OnSuperSearchEnableChangedEvent;
            if (_indexingProgressControl != null)
            {
                _indexingProgressControl.Dispose();
            }
            base.ControlDispose();
        }
    }
}
