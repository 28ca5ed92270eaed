using System;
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
	/// InspectorEditorHeaderHandler
	/// </summary>
	internal sealed class InspectorEditorHeaderHandler : InspectorCustomRegionHandlerBase
	{
		#region Fields

		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private IntPtr _header;
		private IntPtr _parentOfHeader;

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
		/// Initializes a new instance of the <see cref="InspectorEditorHeaderHandler" /> class.
		/// </summary>
		/// <param name="manager">The manager.</param>
		/// <param name="template">The template.</param>
		/// <param name="inspector">The inspector.</param>
		/// <param name="inspectorHandle">The inspector handle.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public InspectorEditorHeaderHandler(
			CustomRegionsManager manager,
			InspectorCustomRegionTemplateItem template,
			IInspector inspector,
			IntPtr inspectorHandle)
			: base(manager, template, inspector, inspectorHandle)
		{
		}

		#region Outlook specific methods

		/// <summary>
		/// Updates the custom region rectangle.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void UpdateCustomRegionRectangle()
		{
			// The host lays the editor out again and the subclass hook pushes it below the control
			// by the control's height plus a 2-pixel gap, keeping its bottom edge.
			WindowsPositionHelper.ForceRegionResize(_header);

			_control.Invalidate();
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// disposing code inside a try-catch block so the inheritor may implement the disposing logic on its top
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void Disposing()
		{
			base.Disposing();

			// Runs after the base disposes the control and timer, so the subclass is removed last.
			_manager.SubclassManager.ReleaseSubclass(_header);
		}

		/// <summary>
		/// Injects the custom form inner.
		/// </summary>
		/// <returns></returns>
		protected override bool InjectCustomRegionInner()
		{
			// Called on every attempt, so it must tolerate a control that already exists.
			CreateRegionControlInstance();
			_header = CustomRegionLocationHelper.GetInspectorEditorHandle(_windowHandle);

			if (_header != IntPtr.Zero)
			{
				_parentOfHeader = User32.GetParent(_header);
				if (_parentOfHeader != IntPtr.Zero)
				{
					Log.DebugFormat("Inject custom region now... [0x{0}] [{1}]", _header.ToString("x"), _template.ControlType.Name);
					User32.GetParent(_parentOfHeader);

					// Subclassed before the control is shown so the first resize already leaves
					// room for it.
					_manager.SubclassManager.AddSubclass(_header, OnWndProcHeader);
					// The control becomes a sibling of the editor, sharing its parent, so both are
					// laid out in the same client area.
					User32.SetParent(_control.Handle, _parentOfHeader);

					_control.Visible = true;
					_control.Initialize();
					// Forces a layout pass so the subclass hook shifts the editor below the
					// control right away.
					WindowsPositionHelper.ForceRegionResize(_header);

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
			WindowsPositionHelper.ForceRegionResize(_header);
		}

		/// <summary>
		/// Called when [WNDPROC header].
		/// </summary>
		/// <param name="hwnd">The HWND.</param>
		/// <param name="msg">The MSG.</param>
		/// <param name="wParam">The w param.</param>
		/// <param name="lParam">The l param.</param>
		/// <param name="ptrSuperClass">The SuperClass.</param>
		/// <param name="handled">if set to <c>true</c> [handled].</param>
		/// <returns></returns>
		private IntPtr OnWndProcHeader(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, IntPtr ptrSuperClass, ref bool handled)
		{
			switch (msg)
			{
				case 0x46: // WM_WINDOWPOSCHANGING
					WindowPos pos = Win32Helper.ReadWindowPosFromPtr(lParam);
					// Skips zero-width moves and leaves the editor untouched while the control is
					// hidden.
					if (pos.cx != 0 && _control.Visible)
					{
						_control.Top = pos.y;
						_control.Left = pos.x;
						// Width is cx, so the control spans the editor's full width.
						_control.Width = pos.cx;
						// The editor gets the same slot moved down by the control height plus 2
						// pixels and shortened by that amount, so the two never overlap.
						pos.y += 2 + _control.Height;
						pos.cy -= 2 + _control.Height;
						Win32Helper.WriteWindowsPosToPtr(pos, lParam);
						_control.Refresh();
					}
					break;
				case 0x05: // WM_SIZE
				case 0x47: // WM_WINDOWPOSCHANGED
					_control.Invalidate();
					break;
			}

			// Zero is returned without setting handled, so the original window procedure still
			// processes every message.
			return IntPtr.Zero;
		}

		#endregion
	}
}
