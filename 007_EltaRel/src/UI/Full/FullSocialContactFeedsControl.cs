/*
 * Shows one of three feed views for the contact held in a SocialBarDataContext and keeps that view
 * filled as feed results arrive. FullSocialBottomPanel picks the view by calling SelectDataControl
 * with an index from 0 to 2. When the mail feed view is current and the context holds no email
 * feeds, a SearchOutlookFeedsEventArgs request for this explorer window is raised through
 * SolvaTraContext. Each feeds-found event refreshes only its own view, and only while this control
 * is visible and that view is current.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;

using CommonUI;
using CommonUI.LightUi;
using CommonUI.Misc;

namespace EltaRel.UI.Full
{
    internal sealed class FullSocialContactFeedsControl : ScrollableVerticalControl
    {
        #region Private fields

        // Variables
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly SocialBarDataContext _dataContext;

        // State
        private readonly IntPtr _explorerHandle;

        // Information
        private readonly MinevioFeedControl _minevioFeedsControl;
        private readonly PublicFeedControl _publicFeedsControl;
        private readonly OutlookFeedControl _outlookFeedsControl;
        /// <summary>
        /// The one visible view; it starts as _minevioFeedsControl, and the other two are hidden in
        /// the constructor.
        /// </summary>
        private DataControlBase _currentControl;
        #endregion

        public FullSocialContactFeedsControl(SocialBarDataContext dataContext, IntPtr explorerHandle)
        {
            _dataContext = dataContext;
            _explorerHandle = explorerHandle;
            DoubleBuffered = true;
            BackColor = Color.White;
            _minevioFeedsControl = new MinevioFeedControl(this);
            _publicFeedsControl = new PublicFeedControl(this);
            _outlookFeedsControl = new OutlookFeedControl(this, explorerHandle);
            _publicFeedsControl.Visible = _outlookFeedsControl.Visible = false;
            _currentControl = _minevioFeedsControl;

            _dataContext.SocialDataCleared += OnSocialDataCleared;
            _dataContext.PublicFeedsFound += OnPublicFeedsFound;
            _dataContext.MinevioFeedsFound += OnMinevioFeedsFound;
            _dataContext.OutlookFeedsFound += OnOutlookFeedsFound;
        }

        #region public methods

        public void SelectDataControl(int index)
        {
            _log.InfoFormat("Select social feeds tab to [{0}]", index == 1 ? "Public" : index == 0 ? "Minevio" : "Outlook");
            DataControlBase oldControl = _currentControl;
            // An index outside 0 to 2 keeps the current view, but CheckLoadOutlookFeed still runs.
            switch (index)
            {
                case 0:
                    _currentControl = _minevioFeedsControl;
                    break;
                case 1:
                    _currentControl = _publicFeedsControl;
                    break;
                case 2:
                    _currentControl = _outlookFeedsControl;
                    break;
            }
            // Runs even when the selection did not change, so selecting the mail view again while
            // no email feeds are present requests another search.
            CheckLoadOutlookFeed();


            if (oldControl != _currentControl)
            {
                oldControl.Visible = false;

                _currentControl.Visible = true;
                _currentControl.UpdateData(_dataContext);
                PerformLayout();
                Invalidate();
            }
        }

        #endregion

        #region private methods

        private void CheckLoadOutlookFeed()
        {
            // A search is requested only while the email feed list is empty; once feeds exist,
            // selecting the view does not search again.
            if (_currentControl == _outlookFeedsControl && _dataContext.EmailFeeds.Count <= 0)
            {
                SolvaTraContext.Context.Invoke(this, new SearchOutlookFeedsEventArgs(_explorerHandle));
            }
        }

        #endregion

        #region Notifications

        private void OnSocialDataCleared()
        {
            // Ignored while hidden; otherwise it refills the current view, and
            // CheckLoadOutlookFeed requests a new search if the mail view is current and no email
            // feeds remain.
            if (Visible)
            {
                _currentControl.UpdateData(_dataContext);
                CheckLoadOutlookFeed();
                PerformLayout();
                Invalidate();
            }
        }

        private void OnPublicFeedsFound()
        {
            // Views that are not current are skipped here; SelectDataControl fills them through
            // UpdateData when they are shown.
            if (Visible && _currentControl == _publicFeedsControl)
            {
                _publicFeedsControl.UpdateData(_dataContext);
                PerformLayout();
                Invalidate();
            }
        }

        private void OnMinevioFeedsFound()
        {
            if (Visible && _currentControl == _minevioFeedsControl)
            {
                _minevioFeedsControl.UpdateData(_dataContext);
                PerformLayout();
                Invalidate();
            }
        }

        private void OnOutlookFeedsFound()
        {
            if (Visible && _currentControl == _outlookFeedsControl)
            {
                _outlookFeedsControl.UpdateData(_dataContext);
                PerformLayout();
                Invalidate();
            }
        }

        #endregion

        #region IDispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the four subscriptions made in the constructor.
                _dataContext.SocialDataCleared -= OnSocialDataCleared;
                _dataContext.PublicFeedsFound -= OnPublicFeedsFound;
                _dataContext.MinevioFeedsFound -= OnMinevioFeedsFound;
                _dataContext.OutlookFeedsFound -= OnOutlookFeedsFound;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
