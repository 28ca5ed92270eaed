using System;
using System.Reflection;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using System.Windows.Forms;
using SolvaTra.Outlook.Common.Social;

namespace EltaRel.UI.Full
{
    public sealed class FullSocialBarControl
    {
        private const int TOP_PANEL_MIN_HEIGHT = 200;
        private const int BOTTOM_PANEL_MIN_HEIGHT = 150;

        private readonly ExplorerCustomRegionControlBase _region;
        private readonly SplitContainer _splitContainer;
        private readonly FullSocialTopPanel _topPanel;        
        private readonly FullSocialBottomPanel _bottomPanel;        
        private readonly SocialBarDataContext _dataContext;
        
        public FullSocialBarControl(ExplorerCustomRegionControlBase region)
        {
            ArgChecker.AssertArgNotNull(region, "region");
            _region = region;           
            _region.Disposed += OnDisposed;

            _topPanel = new FullSocialTopPanel(region) { Dock = DockStyle.Fill };            
            _bottomPanel = new FullSocialBottomPanel(region) { Dock = DockStyle.Fill };
            
            _splitContainer = new SplitContainer
            {
                Dock = DockStyle.Fill,  
                Orientation = Orientation.Horizontal,                
            };

            _splitContainer.Panel1.Controls.Add(_topPanel);
            _splitContainer.Panel2.Controls.Add(_bottomPanel);

            // Panel1 keeps its height when the region resizes, so the restored divider position
            // stays put and the bottom panel takes the change.
            _splitContainer.FixedPanel = FixedPanel.Panel1;
            _splitContainer.SplitterWidth = 5;            

            // Make sure to set these height as soon as we load the control to get proper splitter distances
            try
            {
                // SplitContainer throws if a minimum size does not fit its current size. The
                // exception is swallowed and the defaults are kept.
                _splitContainer.Panel1MinSize = TOP_PANEL_MIN_HEIGHT;
                _splitContainer.Panel2MinSize = BOTTOM_PANEL_MIN_HEIGHT;           
            }
            catch
            {
            } 
            
            _splitContainer.SplitterMoved += OnSplitterMoved;            
            _region.Controls.Add(_splitContainer);
            // Under Mono a window made after its siblings lies above them; the contact data control must stay on top.
            _splitContainer.HandleCreated += (sender, args) => _splitContainer.BeginInvoke((Action)_splitContainer.SendToBack);

            try
            {
                // Restore splitter distance
                int splitDist = OutlookContext.Context.OutlookCache.FullSocialSplitterDistance;

                // Make sure we have enough height for the panels...
                if (_splitContainer.Height < _splitContainer.Panel1MinSize + _splitContainer.Panel2MinSize + splitDist)
                {
                    // The container is made tall enough before the distance is set, because
                    // SplitterDistance throws when it falls outside the min-size limits.
                    _splitContainer.Height = _splitContainer.Panel1MinSize + _splitContainer.Panel2MinSize + splitDist;
                }

                // A stored value of 0 or less means nothing was saved, so 250 is used. The result
                // is clamped to [Panel1MinSize, Height - Panel2MinSize]; with minima of 200 and
                // 150 and a height of 600, a saved 500 becomes 450.
                _splitContainer.SplitterDistance = Math.Min(Math.Max(splitDist > 0 ? splitDist : 250, _splitContainer.Panel1MinSize), _splitContainer.Height - _splitContainer.Panel2MinSize);                 
            }
            catch (Exception ex)
            {
                _log.Warn("Exception in setting splitter distance", ex);
            }

            // We need to synchronize with other social bar (Full/Mini) if it starts with OutlookApp. 
            _dataContext = OutlookContext.Context.SocialManager.GetDataContext(_region.WindowHandle);

            _region.VisibleChanged += OnRegionVisibleChanged;
        }       

        private void OnSplitterMoved(object sender, SplitterEventArgs splitterEventArgs)
        {           
            // Make sure to update panel data after splitter resized
            _topPanel.PerformLayout();
            // Both panels are laid out again and repainted so their contents follow the new split.
            _topPanel.Invalidate();
            _bottomPanel.PerformLayout();
            _bottomPanel.Invalidate();
            
            // Save splitter distance
            OutlookContext.Context.OutlookCache.FullSocialSplitterDistance = _splitContainer.SplitterDistance;
        }

        /// <summary>
        /// While the region is hidden, updates may be missed, so everything is raised again when it
        /// reappears.
        /// </summary>
        private void OnRegionVisibleChanged(object sender, EventArgs e)
        {
            // Must raise events to ensure all contact data is properly set when we switch tabs            
            if (_region.Visible)
                _dataContext.RaiseAllContactEvents();
        }

        private void OnDisposed(object sender, EventArgs eventArgs)
        {
            // Handlers are detached before disposal so no callback reaches disposed controls.
            _region.Disposed -= OnDisposed;
            _splitContainer.SplitterMoved -= OnSplitterMoved;            
            _region.VisibleChanged -= OnRegionVisibleChanged;           
            _splitContainer.SafeDispose(false);
            _topPanel.SafeDispose(false);
        }               

        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
