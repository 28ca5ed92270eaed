/*
 * Shows this region only while a search is active in its own explorer window and that window's
 * current folder has identity 1001. Three context events update two flags, and visibility is
 * recomputed from both. The constructor subscribes to those events and defers building the inner
 * SearchResultsControl until Outlook initialization runs the registered action.
 */
using System;
using System.Drawing;
using System.Reflection;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Search;
using EltaRel.UI.Search;

namespace EltaRel.Components.Search.Regions
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class SearchResultsRegion : ExplorerCustomRegionControlBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set by an invoke-search event for this window and cleared by close-search; one half of
        /// the visibility condition.
        /// </summary>
        private bool _searchViewOn;
        /// <summary>
        /// True while this window's current folder identity is 1001; recomputed on each folder
        /// change for this window.
        /// </summary>
        private bool _onSearchPreviewFolder;

        protected override ILog Log
        {
            get { return _log; }
        }

        public SearchResultsRegion() : base("SearchResults")
        {
            _log.Debug("Ctor...");
            DoubleBuffered = true;
            BackColor = Color.White;

            OutlookContext.Context.GetEventHolder<CloseSearchEventArgs>().Event += OnCloseSearchEvent;
            OutlookContext.Context.GetEventHolder<ExplorerFolderChangedEventArgs>().Event += OnExplorerFolderChangedEvent;
            OutlookContext.Context.GetEventHolder<InvokeSearchEventArgs>().Event += OnInvokeSearchEvent;
            // The results control is built later, when the registered init action runs, not here
            // in the constructor.
            OutlookInitializeExecuter.AddInitOnOutlookAction("SearchResultsFormCtor",SearchResultsFormLazyCtor);
        }

        private void SearchResultsFormLazyCtor()
        {
            // Layout is suspended while the child control is created so the region lays out once
            // afterwards.
            SuspendLayout();
            new SearchResultsControl(this);
            ResumeLayout();
        }

        protected override bool OnBeforeCustomRegionVisibleChange(bool value)
        {
            // Ignores the requested value, so the region can become visible only when both flags
            // are true.
            return _searchViewOn && _onSearchPreviewFolder;
        }

        private void OnInvokeSearchEvent(object sender, InvokeSearchEventArgs e)
        {
            // Events raised for other explorer windows are ignored.
            if ((IntPtr)WindowHandle == e.SenderExplorerId)
            {
                _searchViewOn = true;
                Visible = _searchViewOn && _onSearchPreviewFolder;
            }
        }

        private void OnExplorerFolderChangedEvent(object sender, ExplorerFolderChangedEventArgs e)
        {
            if ((IntPtr)WindowHandle == e.SenderExplorerId)
            {
                _onSearchPreviewFolder = (int)e.FolderIdentity == 1001;
                Visible = _searchViewOn && _onSearchPreviewFolder;
            }
        }

        private void OnCloseSearchEvent(object sender, CloseSearchEventArgs e)
        {
            // A zero sender id closes search in every explorer window, not just a matching one.
            if (((IntPtr)WindowHandle == e.SenderExplorerId) || (e.SenderExplorerId == IntPtr.Zero))
            {
                _searchViewOn = false;
                Visible = false;
            }
        }
    }
}
