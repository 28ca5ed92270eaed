using System;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.CustomRegions.Handlers;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.CustomRegions
{
    /// <summary>
    /// Base explorer custom region control class
    /// </summary>
    public abstract class ExplorerCustomRegionControlBase : CustomRegionControlBase
    {
        /// <summary>
        /// Get the outlook explorer associated with this control
        /// </summary>
        public IExplorer Explorer
        {
            get
            {
                // Null until a handler has been assigned.
                return _CustomRegionHandler == null ? null : _CustomRegionHandler.OutlookWindow;
            }
        }

        private ExplorerCustomRegionHandlerBase _CustomRegionHandler;
        internal ExplorerCustomRegionHandlerBase CustomRegionHandler
        {
            get
            {
                return _CustomRegionHandler;
            }
            set
            {
                // The setter does not accept null: WindowHandle is read from the new value
                // straight away, so a null assignment throws.
                _CustomRegionHandler = value;
                WindowHandle = _CustomRegionHandler.WindowHandle;

                // Subclasses are notified only after WindowHandle has been set, so they can rely
                // on it.
                HandlerSet();
            }
        }

        /// <summary>
        /// Create instance of explorer custom region control class
        /// </summary>
        /// <param name="caption">Custom region button caption</param>
        protected ExplorerCustomRegionControlBase(String caption)
            : base(caption)
        {

        }


        /// <summary>
        /// Update custom region rectangle
        /// </summary>
        public override void UpdateCustomRegionRectangle()
        {
            // Throws if called before a handler has been assigned.
            CustomRegionHandler.UpdateCustomRegionRectangle();
        }


        /// <summary>
        /// Check if region visibility should be changed and does the change if required
        /// </summary>
        public void CheckShouldBeVisible()
        {
            CustomRegionHandler.CheckShouldBeVisible();
        }

        /// <summary>
        /// Validate visibility of control custom region in folder.
        /// By default it is always shown.
        /// </summary>
        /// <param name="folder">Current folder</param>
        public virtual Boolean ValidateRegionVisibility(OutlookFolderIdentity folder)
        {
            return true;
        }

        /// <summary>
        /// Notify visibility change and cancel if necessary
        /// </summary>
        /// <param name="value">True if becomes visible</param>
        protected override void SetVisibleCore(Boolean value)
        {
            Boolean orig = value;
            // Without a handler the control can never become visible, whatever was requested.
            Boolean regionVisibility = (CustomRegionHandler != null && CustomRegionHandler.ShouldBeShown);

            // Subclasses may veto the change; the final value is the veto result combined with the
            // handler's ShouldBeShown.
            Boolean overrideValue = OnBeforeCustomRegionVisibleChange(value);

            // Respect any rule enforcement
            value = overrideValue & regionVisibility;

            // Change if not equal after any rule enforcement.
            if (Visible != value)
            {
                Log.DebugFormat("Region visibility change... [Current: {0}] [Original: {1}] [ShouldBeShown: {2}] [Override: {3}]", Visible, orig, regionVisibility, overrideValue);

                if (CustomRegionHandler != null)
                {
                    // The handler is told before the base changes visibility, so it can adjust the
                    // layout first.
                    CustomRegionHandler.OnBeforeCustomRegionVisibleChange(value);
                }

                base.SetVisibleCore(value);
            }
        }

        /// <summary>
        /// Control associated with is set, this means the control can be used actively
        /// </summary>
        protected virtual void HandlerSet()
        {

        }
    }
}
