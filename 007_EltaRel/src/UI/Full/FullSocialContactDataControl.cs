/*
 * Shows one of three data views (info, bio and experience) for the contact held in a
 * SocialBarDataContext, and refreshes that view when the context reports changes.
 * SelectDataControl makes the chosen view the only visible one and fills it, while data-change
 * events refill only the view currently shown. When the context reports that the user was not
 * found, a message is painted over the control. The constructor's subscriptions are removed in
 * Dispose.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;

using CommonUI;
using EltaRel.Properties;
using CommonUI.Misc;

namespace EltaRel.UI.Full
{
    internal sealed class FullSocialContactDataControl : ScrollableVerticalControl
    {
        #region Private fields

        // Variables
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // Information
        private readonly SocialBarDataContext _dataContext;
        private readonly InfoControl _infoControl;
        private readonly BioControl _bioControl;
        private readonly ExperienceControl _experienceControl;
        /// <summary>
        /// The one view that is visible and kept updated; it starts as _infoControl, and the other
        /// two are hidden in the constructor.
        /// </summary>
        private DataControlBase _currentControl;
        /// <summary>
        /// Copied from the data context on every profile or provider change and read by OnPaint.
        /// </summary>
        private bool _isUserNotFound;

        #endregion

        public FullSocialContactDataControl(SocialBarDataContext dataContext)
        {
            _dataContext = dataContext;
            DoubleBuffered = true;
            BackColor = Color.White;
            _infoControl = new InfoControl(this);
            _bioControl = new BioControl(this);
            _experienceControl = new ExperienceControl(this);
            _bioControl.Visible = _experienceControl.Visible = false;
            _currentControl = _infoControl;

            // Clearing and profile changes share one handler, so a clear also refreshes the
            // current view and the not-found flag.
            _dataContext.SocialDataCleared += OnProfilesDataChanged;
            _dataContext.ProfilesDataChanged += OnProfilesDataChanged;
            _dataContext.ProvidersDataChanged += OnProviderDataChanged;
        }

        #region public methods

        public void SelectDataControl(int index)
        {
            _log.InfoFormat("Select social data tab to [{0}]", index == 1 ? "Bio" : index == 0 ? "Info" : "Experience");
            DataControlBase oldControl = _currentControl;
            // An index outside 0 to 2 leaves the current view in place, so nothing further
            // happens; the log message still names it as Experience.
            switch (index)
            {
                case 0:
                    _currentControl = _infoControl;
                    break;
                case 1:
                    _currentControl = _bioControl;
                    break;
                case 2:
                    _currentControl = _experienceControl;
                    break;
            }

            if (oldControl != _currentControl)
            {
                // Hidden views are not updated, so UpdateData runs when a view becomes visible to
                // bring it up to date.
                oldControl.Visible = false;

                _currentControl.Visible = true;
                _currentControl.UpdateData(_dataContext);
                PerformLayout();
                Invalidate();
            }
        }

        #endregion

        #region Notifications

        private void OnProfilesDataChanged()
        {
            _isUserNotFound = _dataContext.IsUserNotFound;
            _currentControl.UpdateData(_dataContext);

            PerformLayout();
            Invalidate();
        }

        /// <summary>
        /// A provider change does not refresh the view; it only repaints so the not-found message
        /// can appear.
        /// </summary>
        private void OnProviderDataChanged()
        {
            _isUserNotFound = _dataContext.IsUserNotFound;
            if (_isUserNotFound)
            {
                Invalidate();
            }
        }

        #endregion

        #region Drawing

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Drawn after the base painting, with the arrow image at the fixed offset (35, 10) and
            // the text centered and wrapped across the whole client area.
            if (_isUserNotFound)
            {
                e.Graphics.DrawImageUnscaled(CachedResources.EditArrow, 35, 10);
                TextRenderer.DrawText(e.Graphics, OStrings.O_SocialBar_Full_ContactDataControl_NotFound_Label,
                    RenderUtils.Segoe10, ClientRectangle, RenderUtils.LightBlackColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            }
        }

        #endregion

        #region IDispose

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes the three subscriptions made in the constructor.
                _dataContext.SocialDataCleared -= OnProfilesDataChanged;
                _dataContext.ProfilesDataChanged -= OnProfilesDataChanged;
                _dataContext.ProvidersDataChanged -= OnProviderDataChanged;
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
