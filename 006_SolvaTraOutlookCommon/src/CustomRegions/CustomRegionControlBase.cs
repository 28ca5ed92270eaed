using System;
using System.Windows.Forms;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Logging;

namespace SolvaTra.Outlook.Common.CustomRegions
{
    /// <summary>
    /// This is the base class for all custom regions.
    /// </summary>
    public abstract class CustomRegionControlBase : Control
    {
        #region Members

        /// <summary>
        /// Each subclass supplies its own logger; Dispose uses it, so it must not return null.
        /// </summary>
        protected abstract ILog Log { get; }

        private IntPtr _windowHandle;

        #endregion

        #region C'tors

        protected CustomRegionControlBase(string caption)
        {
            // The caption is stored as the control's Text.
            Text = caption;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set from outside; this class never assigns it itself.
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return _windowHandle; }
            set { _windowHandle = value; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Called when active explorer or inspector is changed.
        /// </summary>
        public virtual void UpdateCustomRegionRectangle()
        {

        }
        
        #endregion

        /// <summary>
        /// Called internaly by the custom region before it is about to change the control visibility.
        /// </summary>
        /// <param name="value">Control visibility state to set</param>
        /// <returns>Return the controle visibility to set</returns>
        protected internal virtual bool OnBeforeCustomRegionVisibleChange(bool value)
        {
            return value;
        }

        #region Protected Methods
        
        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Control"/> and its child controls and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Errors from ControlDispose are logged and swallowed so base.Dispose always runs.
            try
            {
                Log.InfoFormat("Dispose... [{0}]", GetType().Name);
                ControlDispose();
            }
            catch (Exception ex)
            {
                Log.Warn("Exception in custom region dispose", ex);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Hook for subclass cleanup; runs on every Dispose call, whether disposing is true or
        /// false.
        /// </summary>
        protected internal virtual void ControlDispose()
        {

        }

        #endregion
    }
}
