using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CommonUI.Properties;

namespace CommonUI.Misc
{
    /// <summary>
    /// The About box: the product's logo, name, version and copyright.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class AboutForm : Form
    {
        public AboutForm()
        {
            var assembly = Assembly.GetEntryAssembly() ?? typeof(AboutForm).Assembly;
            var product = CommonUiUtils.GetProductName();
            var copyright = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute));
            Text = "About " + product;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Font = RenderUtils.Segoe9;
            ClientSize = HiDpiUtils.ScaleValue(new Size(340, 170));
            var logo = new PictureBox { Image = CachedResources.LogoWhite, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Branding.BrandingManager.DefaultBackColor, Dock = DockStyle.Top, Height = HiDpiUtils.ScaleValue(50) };
            var text = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Text = string.Format("{0}{1}Version {2}{1}{3}", product, Environment.NewLine, assembly.GetName().Version, copyright != null ? copyright.Copyright : string.Empty)
            };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // The Fill label is added before the Top and Bottom controls, so docking lays it out
            // last and it takes the space left between the logo and the button.
            Controls.Add(text);
            Controls.Add(logo);
            Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = ok;
        }
    }
}
