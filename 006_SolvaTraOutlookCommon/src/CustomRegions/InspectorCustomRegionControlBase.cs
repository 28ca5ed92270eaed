using SolvaTra.Outlook.Common.CustomRegions.Handlers;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.CustomRegions
{
    /// <summary>
    /// This is the base class for inspector custom region.
    /// </summary>
    public abstract class InspectorCustomRegionControlBase : CustomRegionControlBase
    {
        #region Members

        /// <summary>
        /// Gets or sets the inspector.
        /// </summary>
        /// <value>The inspector.</value>
        public IInspector Inspector { get; set; }

        /// <summary>
        /// Must be set before UpdateCustomRegionRectangle is called.
        /// </summary>
        internal InspectorCustomRegionHandlerBase CustomRegionHandler { get; set; }

        #endregion

        #region C'tors

        protected InspectorCustomRegionControlBase(string caption) 
            : base(caption)
        {
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public virtual void Initialize()
        {

        }

        #endregion

        #region Overrides

        /// <summary>
        /// Called when active explorer or inspector is changed.
        /// </summary>
        public override void UpdateCustomRegionRectangle()
        {
            // Passes the update to the handler, which throws if CustomRegionHandler is null.
            CustomRegionHandler.UpdateCustomRegionRectangle();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Inspector custom control set visibility override
        /// </summary>
        /// <param name="value">Original value set by customer</param>
        protected override void SetVisibleCore(bool value)
        {
            // The requested value is kept only so the log can show it next to any override.
            bool originalValue = value;

            // Extendability for controls logic
            value = OnBeforeCustomRegionVisibleChange(value);

            // Change visibility
            if (Visible != value)
            {
                // Logs and changes visibility only when the effective value differs, so repeated
                // identical requests are ignored.
                Log.DebugFormat("Region visibility change... [Current: {0}] [Original: {1}] [Override: {2}]",
                    Visible, originalValue, value);

                base.SetVisibleCore(value);
            }
        }
        #endregion
    }
}
