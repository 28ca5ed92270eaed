using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using Office.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.CustomRegions.Handlers
{
	/// <summary>
	/// InspectorContentHandler
	/// </summary>
	internal sealed class InspectorContentHandler : InspectorCustomRegionHandlerBase
	{
		#region Fields

		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private IntPtr _content;
		private IntPtr _parent;

		#endregion

		/// <summary>
		/// Gets the logger.
		/// </summary>
		/// <value>
		/// The logger.
		/// </value>
		protected override ILog Log
		{
			get { return Logger; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InspectorContentHandler" /> class.
		/// </summary>
		/// <param name="manager">The manager.</param>
		/// <param name="template">The template.</param>
		/// <param name="inspector">The inspector.</param>
		/// <param name="inspectorHandle">The inspector handle.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public InspectorContentHandler(
			CustomRegionsManager manager,
			InspectorCustomRegionTemplateItem template,
			IInspector inspector,
			IntPtr inspectorHandle)
			: base(manager, template, inspector, inspectorHandle)
		{
		}

		#region Helper methods

		/// <summary>
		/// Injects the custom form inner.
		/// </summary>
		/// <returns></returns>
		protected override bool InjectCustomRegionInner()
		{
			CreateRegionControlInstance();
			_content = CustomRegionLocationHelper.GetInspectorContentHandle(_windowHandle);

			if (_content != IntPtr.Zero)
			{
				_parent = User32.GetParent(_content);
				if (_parent != IntPtr.Zero)
				{
					Log.DebugFormat("Inject custom region now... [0x{0}] [{1}]", _content.ToString("x"), _template.ControlType.Name);

					// Subclassed first so every later position change of the hidden content window
					// is mirrored to the control.
					_manager.SubclassManager.AddSubclass(_content, OnWndProcContent);
					// Shares the content window's parent so the control can take the content's
					// exact rectangle.
					User32.SetParent(_control.Handle, _parent);
					// The control replaces the content window: the original is hidden and the
					// control takes its place.
					User32.ShowWindow(_content, ShowWindowCommand.SW_HIDE);
					_control.Visible = true;

					// Redraw the window
					WindowsPositionHelper.ForceRegionResize(_content);
					_control.Initialize();
					_control.Invalidate();

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Called when [custom region visible changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected override void OnCustomRegionVisibleChanged(object sender, EventArgs e)
		{
			// Shows the original content whenever the control is hidden, so the area is never left
			// empty.
			User32.ShowWindow(_content, _control.Visible ? ShowWindowCommand.SW_HIDE : ShowWindowCommand.SW_SHOW);

			// for hiding / showing our control
			WindowsPositionHelper.ForceRegionResize(_content);
		}

		/// <summary>
		/// Called when [WNDPROC content].
		/// </summary>
		/// <param name="hwnd">The HWND.</param>
		/// <param name="msg">The MSG.</param>
		/// <param name="wParam">The w param.</param>
		/// <param name="lParam">The l param.</param>
		/// <param name="ptrSuperClass">The SuperClass.</param>
		/// <param name="handled">if set to <c>true</c> [handled].</param>
		/// <returns></returns>
		private IntPtr OnWndProcContent(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, IntPtr ptrSuperClass, ref bool handled)
		{
			if (msg == 0x46 /*WM_WINDOWPOSCHANGING*/)
			{
				WindowPos pos = Win32Helper.ReadWindowPosFromPtr(lParam);
				// Copies the content window's requested position and size onto the control, even
				// while the content window is hidden; a show or hide leaves them out (SWP_NOMOVE,
				// SWP_NOSIZE) and the control keeps its own.
				if ((pos.flags & User32.SWP_NOMOVE) == 0)
					_control.Location = new Point(pos.x, pos.y);
				if ((pos.flags & 0x1 /*SWP_NOSIZE*/) == 0)
					_control.Size = new Size(pos.cx, pos.cy);
			}

			return IntPtr.Zero;
		}

		/// <summary>
		/// disposing code inside a try-catch block so the inheritor may implement the disposing logic on its top
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Disposing()
		{
			// The subclass is released and the original content shown again before the control is
			// disposed, so the window is never left blank.
			_manager.SubclassManager.ReleaseSubclass(_content);
			User32.ShowWindow(_content, ShowWindowCommand.SW_SHOW);
			base.Disposing();
		}

		#endregion
	}
}
