/*
 * Shows an explorer search bar region only while the custom search provider is active, not the
 * built-in Outlook search. The starting choice is read from the Ex_UseOldSearchBar setting in the
 * constructor. Later changes arrive as SuperSearchActiveChangedEventArgs and apply when they
 * target this window or carry a zero sender id. The search bar control draws the background and
 * initializes its folder once the handler is set.
 */
using System.Windows.Forms;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Events;

namespace EltaRel.Components.Search.Regions
{
    public sealed class SearchBar2007Region : ExplorerCustomRegionControlBase
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        protected override ILog Log { get { return _log; } }
        private readonly SearchBarControl _searchBarControl;

        public SearchBar2007Region() : base("SearchBar")
        {
            using (var odc = new ODC("SearchBarCtor", "2007"))
            {
                _log.Debug("Ctor...");
                SuspendLayout();

                _searchBarControl = new SearchBarControl(this);
                OutlookContext.Context.GetEventHolder<SuperSearchActiveChangedEventArgs>().Event += OnSwitchSearchProvider;
                // The unsubscribe is tied to Disposed so the context event holder stops calling
                // this region once it is gone.
                Disposed += (s, a) => OutlookContext.Context.GetEventHolder<SuperSearchActiveChangedEventArgs>().Event -= OnSwitchSearchProvider;
                _isOutlookProvider = ConfigManager.IsSettingTrue(SettingName.Ex_UseOldSearchBar, true);
                ResumeLayout();
                odc.Successful = true;
            }
        }

        protected override void HandlerSet()
        {
            base.HandlerSet();
            // Folder initialization happens here, after the base handler setup, and not in the
            // constructor.
            _searchBarControl.InitFolder();
        }

        protected override bool OnBeforeCustomRegionVisibleChange(bool value)
        {
            // The requested value is ignored: the region may be shown only while the Outlook
            // provider is not in use.
            return !_isOutlookProvider;
        }

        private void OnSwitchSearchProvider(object sender, SuperSearchActiveChangedEventArgs e)
        {
            // A zero SenderExplorerId acts as a broadcast to every region; otherwise only the
            // region whose window handle matches applies the change.
            if ((System.IntPtr) WindowHandle == e.SenderExplorerId || e.SenderExplorerId == System.IntPtr.Zero)
            {
                _isOutlookProvider = !e.SuperSearchActive;
                Visible = !_isOutlookProvider;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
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

        /// <summary>
        /// True while the built-in Outlook search is used; after an event it is the inverse of
        /// SuperSearchActive, and Visible is always set to its inverse.
        /// </summary>
        private bool _isOutlookProvider;
    }
}
