using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.CustomRegions.Entities;

namespace SolvaTra.Outlook.Common.CustomRegions.Handlers
{
	/// <summary>
	/// CustomRegionHandlerBase
	/// </summary>
	/// <typeparam name="T1">The type of the 1.</typeparam>
	/// <typeparam name="T2">The type of the 2.</typeparam>
	/// <typeparam name="T3">The type of the 3.</typeparam>
	internal abstract class CustomRegionHandlerBase<T1, T2, T3> : IDisposable
		where T1 : CustomRegionTemplateItemBase
		where T3 : CustomRegionControlBase
	{
		#region Fields

		protected readonly CustomRegionsManager _manager;
		protected readonly T1 _template;
		protected readonly T2 _outlookWindow;
		protected readonly IntPtr _windowHandle;
		protected Timer _injectCustomRegionTimer;
		/// <summary>
		/// Counts every injection try, synchronous, posted and timer-driven alike; it is never
		/// reset, so it decides which retry stage and timer interval apply.
		/// </summary>
		protected int _injectCustomRegionAttempt;
		protected T3 _control;

		/// <summary>
		/// Set before Disposing runs so a second Dispose, or one re-entered from Disposing, does
		/// nothing.
		/// </summary>
		protected bool _disposed;

		#endregion

		/// <summary>
		/// Gets the logger.
		/// </summary>
		/// <value>
		/// The logger.
		/// </value>
		protected abstract ILog Log { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="CustomRegionHandlerBase&lt;T1, T2,T3&gt;"/> class.
		/// </summary>
		/// <param name="manager">The manager.</param>
		/// <param name="template">The template.</param>
		/// <param name="outlookWindow">The outlook window.</param>
		/// <param name="windowHandle">The window handle.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected CustomRegionHandlerBase(CustomRegionsManager manager, T1 template, T2 outlookWindow, IntPtr windowHandle)
		{
			ArgChecker.AssertArgNotNull(manager, "manager");
			ArgChecker.AssertArgNotNull(template, "template");
			ArgChecker.AssertArgNotNull(outlookWindow, "outlookWindow");
			// An IntPtr is a value type and is never null, so this check cannot reject
			// IntPtr.Zero.
			ArgChecker.AssertArgNotNull(windowHandle, "windowHandle");

			_manager = manager;
			_template = template;
			_outlookWindow = outlookWindow;
			_windowHandle = windowHandle;
		}

		/// <summary>
		/// Gets the template.
		/// </summary>
		/// <value>
		/// The template.
		/// </value>
		public T1 Template
		{
			get { return _template; }
		}

		/// <summary>
		/// Gets the outlook window.
		/// </summary>
		/// <value>
		/// The outlook window.
		/// </value>
		public T2 OutlookWindow
		{
			get { return _outlookWindow; }
		}

		/// <summary>
		/// Gets the window handle.
		/// </summary>
		/// <value>
		/// The window handle.
		/// </value>
		public IntPtr WindowHandle
		{
			get { return _windowHandle; }
		}

		/// <summary>
		/// Gets the control.
		/// </summary>
		/// <value>
		/// The control.
		/// </value>
		public T3 Control
		{
			get { return _control; }
		}

		#region Outlook specific methods

		/// <summary>
		/// Injects the custom form.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InjectCustomRegion()
		{
			Log.DebugFormat("Inject custom region... [{0}] [WindowHandle: 0x{1}]", _template.ControlType.Name, _windowHandle.ToString("x"));

			// The operation stays open until injection succeeds, so its duration covers all
			// retries; it is disposed in the success branch or on the successful timer tick.
			ODC op = new ODC("InjectCustomRegion", _template.ControlType.Name, true, 0);
			InjectCustomRegionWhenPossible(op);
		}

		/// <summary>
		/// Updates the custom region rectangle.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual void UpdateCustomRegionRectangle()
		{
		}

		/// <summary>
		/// Called before [custom region visible change].
		/// </summary>
		/// <param name="visible">if set to <c>true</c> [visible].</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal virtual void OnBeforeCustomRegionVisibleChange(bool visible)
		{
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			if (!_disposed)
			{
				try
				{
					// Set before the call, so if Disposing throws, the handler still counts as
					// disposed and is not retried.
					_disposed = true;
					Disposing();
				}
				catch (Exception ex)
				{
					Log.ErrorFormatEx("Exception in custom region handler dispose [{0}]", ex, GetType());
				}
			}
		}

		/// <summary>
		/// Injects the custom region when possible.
		/// </summary>
		/// <param name="odc">The odc.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InjectCustomRegionWhenPossible(ODC odc)
		{
			_injectCustomRegionAttempt++;
			if (!InjectCustomRegionInner())
			{
				// The first two failures are retried by posting to the form's message queue; from
				// the third failure on, a polling timer takes over.
				if (_injectCustomRegionAttempt < 3)
				{
					Log.DebugFormat("Inject failed, make invoke async attempt... [Attempt: {0}]", _injectCustomRegionAttempt);
					OutlookContext.Context.InvokeFormAsync(() => InjectCustomRegionWhenPossible(odc));
				}
				else
				{
					Log.DebugFormat("Inject failed, start async inject retry loop... [Attempt: {0}]", _injectCustomRegionAttempt);
					// The operation is carried on the timer's Tag so the tick handler can close it
					// after success.
					_injectCustomRegionTimer = new Timer();
					_injectCustomRegionTimer.Interval = 30;
					_injectCustomRegionTimer.Tick += OnInjectCustomRegionTimerTick;
					_injectCustomRegionTimer.Tag = odc;
					_injectCustomRegionTimer.Start();
				}
			}
			else
			{
				odc.AddOperationData(_injectCustomRegionAttempt);
				odc.Dispose();
			}
		}

		/// <summary>
		/// Called when [inject custom region timer tick].
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="e">The e.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnInjectCustomRegionTimerTick(object source, EventArgs e)
		{
			try
			{
				_injectCustomRegionAttempt++;
				if (InjectCustomRegionInner())
				{
					ODC odc = (ODC)_injectCustomRegionTimer.Tag;
					_injectCustomRegionTimer.SafeDispose(true);
					odc.Dispose();
				}
				else
				{
					// Warns only at these three counts to keep the log quiet while polling goes on
					// without a limit.
					if (_injectCustomRegionAttempt == 50 || _injectCustomRegionAttempt == 200 || _injectCustomRegionAttempt == 1000)
					{
						Log.WarnFormat("Failed to inject custom form after [{0}] retries", _injectCustomRegionAttempt);
					}

					// Backoff by attempt count: 25 ms below 50, 50 ms below 100, 100 ms below 200,
					// then 1000 ms. For example, attempt 150 waits 100 ms.
					_injectCustomRegionTimer.Interval = _injectCustomRegionAttempt < 50 ? 25 :
						_injectCustomRegionAttempt < 100 ? 50 : _injectCustomRegionAttempt < 200 ? 100 : 1000;
				}
			}
			catch (Exception ex)
			{
				Log.Error("Exception in inject custom region", ex);
				// After an exception the timer keeps running at 200 ms; the next normal failure
				// resets the interval by attempt count.
				_injectCustomRegionTimer.Interval = 200;
			}
		}

		/// <summary>
		/// disposing code inside a try-catch block so the inheritor may implement the disposing logic on its top
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void Disposing()
		{
			if (_injectCustomRegionTimer != null)
			{
				// Stops any pending retry loop so no tick injects into a disposed handler.
				_injectCustomRegionTimer.SafeDispose(true);
			}

			if (_control != null)
			{
				// Unsubscribed before disposal so the handler does not react to visibility changes
				// caused by disposing the control.
				_control.VisibleChanged -= OnCustomRegionVisibleChanged;
				_control.SafeDispose(true);
			}
		}

		/// <summary>
		/// Called when [custom region visible changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		protected abstract void OnCustomRegionVisibleChanged(object sender, EventArgs e);

		/// <summary>
		/// Injects the custom region inner.
		/// </summary>
		/// <returns><c>true</c> if the custom region is injected, otherwise <c>false</c></returns>
		protected abstract bool InjectCustomRegionInner();

		#endregion
	}
}
