using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.JView;
using CommonUI.LightUi;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using EltaRel.Components.JView;
using EltaRel.Properties;
using EltaRel.UI.JView.Producteev;
using JsonObject = SolvaTra.Common.Utilities.JsonObject;

namespace EltaRel.UI.JView
{
	/// <summary>
	/// Window hosting the jView control; it is created on first ShowJViewRegion and disposed after
	/// the form closes.
	/// </summary>
	[DesignerCategory("")]
	internal sealed class JViewForm : Form, IJViewRegion
	{
		private readonly JViewHandler _jViewHandler;

		private JViewControl _jViewControl;

		public JViewForm()		
		{
			SuspendLayout();

			Font = RenderUtils.Segoe8;
			StartPosition = FormStartPosition.CenterScreen;
			Size = HiDpiUtils.ScaleValue(new Size(800, 600));
			MinimumSize = HiDpiUtils.ScaleValue(new Size(500, 300));
			_jViewHandler = new JViewHandler(this);			

			ResumeLayout();
		}

		#region Overrides

		protected override void OnClosed(EventArgs e)
		{
			_jViewHandler.SafeDispose(true);
			base.OnClosed(e);
			// Dispose is queued rather than called here, so it runs after the close handling
			// returns.
			this.InvokeActionAsync(Dispose); // Due to bug in node-webkit and clr interaction the dispose is async
		}

		#endregion

		#region IJViewRegion

		public IntPtr WindowHandle
		{
			get { return Handle; }
		}

		/// <summary>
		/// Control that actually renders jView/jView HTML
		/// </summary>
		public JViewControl JViewControl
		{
			get { return _jViewControl; }
		}

		/// <summary>
		/// jView form does not support social
		/// </summary>
		public bool SupportSocial
		{
			get { return false; }
		}

		/// <summary>
		/// Entry from jView or via a notification the Form is show and the jView control is lazy loaded
		/// </summary>
		public void ShowJViewRegion()
		{
			// The control is built once, on first show; later calls only reshow the form.
			if (_jViewControl == null)
			{
				//create jView control to render jView HTML
				_log.Info("Lazy init jView control...");
				_jViewControl = new JViewControl(_jViewHandler);
				_jViewControl.Dock = DockStyle.Fill;
				_jViewControl.Padding = HiDpiUtils.ScaleValue(new Padding(8, 0, 0, 0));

				Controls.Add(_jViewControl);
			}

			//show jView form
			if (!Visible)
			{
				Show();
			}
		}

		/// <summary>
		/// Unused it always opened or it does not
		/// </summary>
		public void HideJViewRegion()
		{
		}

		#endregion

		#region Public Functions

		/// <summary>
		/// Issues a notification alert
		/// </summary>
		/// <param name="item">the jView item involved in the notification</param>
		public void Show(EltaRel.Components.JView.Items.ProducteevJViewItem item)
		{
			_jViewHandler.ShowNotificationItem(item);
		}

		#endregion

		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
