using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Providers.Minevio;
using EltaRel.Components.JView.Items;
using EltaRel.UI.JView;

namespace EltaRel.Components.JView
{
    /// <summary>
    /// Inspector's custom region for jView, [Please note]:
    ///     Implements Outlook custom region control base.
    /// </summary>
    internal sealed class JViewInspectorRegion : InspectorCustomRegionControlBase, IJViewRegion
    {
        #region private fields

        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly JViewHandler _jViewHandler;
        private JViewControl _jViewControl;

        #endregion

        /// <summary>
        /// Ctor
        /// </summary>
        public JViewInspectorRegion() : base("InspectorWebReadingPane")
        {
            // Layout is suspended only around creating the handler; the jView control itself is
            // created later, on the first ShowJViewRegion call.
            SuspendLayout();
            _jViewHandler = new JViewHandler(this);
            ResumeLayout();
        }

        /// <see cref="InspectorCustomRegionControlBase.Log"/>
        protected override ILog Log { get { return _log; } }

        /// <summary>
        /// jView control
        /// </summary>
        public JViewControl JViewControl
        {
            [DebuggerStepThrough]
            get { return _jViewControl; }
        }

        /// <summary>
        /// Does custom explorer support social bar
        /// </summary>
        public bool SupportSocial
        {
            [DebuggerStepThrough]
            get { return false; }
        }

        /// <summary>
        /// <see cref="InspectorCustomRegionControlBase.Initialize"/>
        /// </summary>
        public override void Initialize()
        {
            // The current item is a COM object, so it is wrapped to be released when this block
            // ends, even if lookup or display throws.
            using (var comObjectAsDisposable = ComReleaser.Create<object>(Inspector.CurrentItem))
            {
                // Getting the item reply to recipients
                var inReplyTo = OutlookHelper.GetOutlookItemNotificationData(comObjectAsDisposable.ComObject);

                // Get the item's entry id
                var entryId = OutlookHelper.GetOutlookItemEntryId(comObjectAsDisposable.ComObject);

                // Get jView preview item
                var previewItem = JViewComponent.GetNotificationItem(inReplyTo, entryId);
                // A Minevio notification takes precedence; the Producteev lookup runs only when no
                // supported Minevio item was found.
                if (previewItem != null)
                {
                    _jViewHandler.ShowNotificationItem(previewItem);
                }
                else
                {
                    var producteevJViewItem = JViewComponent.GetProducteevNotificationItem(inReplyTo, entryId);
                    // This item may be null when the address matches neither service; the handler
                    // receives it as is.
                    _jViewHandler.ShowNotificationItem(producteevJViewItem);
                }
            }
        }

        /// <summary>
        /// <see cref="IJViewRegion.ShowJViewRegion"/>
        /// </summary>
        public void ShowJViewRegion()
        {
            // The control is built lazily on the first show, so inspectors that never show the
            // preview do not create it.
            if (_jViewControl == null)
            {
                _log.Info("Lazy init jView control...");
                _jViewControl = new JViewControl(_jViewHandler)
                {
                    Dock = DockStyle.Fill,
                    Padding = new Padding(8, 2, 0, 0)
                };
                Controls.Add(_jViewControl);
            }

            Show();
        }

        /// <summary>
        /// <see cref="IJViewRegion.HideJViewRegion"/>
        /// </summary>
        public void HideJViewRegion()
        {
            // Hiding is skipped when already hidden, which avoids redundant log lines and Hide
            // calls.
            if (Visible)
            {
                _log.Debug("Hides inspector jView region...");
                Hide();
            }
        }

        /// <summary>
        /// Dispose region's resources
        /// </summary>
        /// <param name="disposing">indicates if managed resources should be released</param>
        protected override void Dispose(bool disposing)
        {
            // The control may still be null here if the region was never shown; SafeDispose is
            // relied on for that case.
            if (disposing)
            {
                _jViewHandler.SafeDispose();
                _jViewControl.SafeDispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Explicit implementation exposes the base class window handle through the region
        /// interface.
        /// </summary>
        IntPtr IJViewRegion.WindowHandle
        {
            [DebuggerStepThrough]
            get { return WindowHandle; }
        }
    }
}
