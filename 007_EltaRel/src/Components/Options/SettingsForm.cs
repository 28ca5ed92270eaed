/*
 * Hosts the options page in a dialog: OK saves through the page and then closes, and Cancel closes
 * without saving.
 */
using SolvaTra.Common.Strings;

namespace EltaRel.Components.Options
{
    using System;
    using System.Windows.Forms;

    public sealed partial class SettingsForm : Form
    {
        /// <summary>
        /// ctor
        /// </summary>
        public SettingsForm()
            : base()
        {
            InitializeComponent();
            _okButton.Text = GStrings.G_Ok;
            _cancelButton.Text = GStrings.G_Cancel;
            Text = GStrings.G_OptionsAndHelp_Options_Title;
        }

        /// <summary>
        /// Cancel is also the form's CancelButton, so pressing Escape reaches this handler too.
        /// </summary>
        private void CloseButtonClick(object sender, EventArgs e)
        {
            Close();
        }
        private void OkButtonClick(object sender, EventArgs e)
        {
            if (!this._optionsGeneralControl.SaveSettings())
            {
                //if failed to save activity , dont close this window.
                return;
            }
            Close();
        }
    }
}
