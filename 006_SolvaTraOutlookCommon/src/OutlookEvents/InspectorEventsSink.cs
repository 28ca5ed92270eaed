/*
 * Connects itself to an inspector's COM connection point as an event sink, and passes Activate and
 * Deactivate to the events invoker and Close to the owner's callback, each with the same handle
 * and inspector. Dispose or the finalizer unadvises the sink and releases the connection point.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Interop;
using System.Windows.Forms;
using System.Reflection;

namespace SolvaTra.Outlook.Common.OutlookEvents
{
	/// <summary>
	/// With no class interface, COM reaches this object only through the interfaces it implements,
	/// so the connection point calls it through IInspectorEvents.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None), ComVisible(true)]
	public sealed class InspectorEventsSink : IInspectorEvents, IDisposable
	{
		internal InspectorEventsSink(IntPtr inspectorHandle, IInspector inspector, IOutlookEventsInvoker outlookEventsHandler, Action<IntPtr, IInspector> onInspectorClose)
		{
			ArgChecker.AssertArgNotNull(inspectorHandle, nameof(inspectorHandle));
			ArgChecker.AssertArgNotNull(inspector, nameof(inspector));
			ArgChecker.AssertArgNotNull(outlookEventsHandler, "outlookEvents");
			ArgChecker.AssertArgNotNull(onInspectorClose, nameof(onInspectorClose));

			m_inspectorHandle = inspectorHandle;
			m_inspector = inspector;
			m_outlookEventsHandler = outlookEventsHandler;
			m_onInspectorClose = onInspectorClose;

			// If connecting fails, the error is logged and not thrown, so the sink can exist
			// without being advised and its cookie stays 0.
			try
			{
				s_log.Debug("Connect to inspector events...");

				// Get the inspector's connection point container.
				((IConnectionPointContainer)(m_inspector)).FindConnectionPoint(ref IID_InspectorEvents, out m_connectionPointForInspectorEvents);
				if (m_connectionPointForInspectorEvents != null)
				{
					// connect the to inspector events
					m_connectionPointForInspectorEvents.Advise(this, out m_inspectorEventsCookie);
					s_log.Debug("inspector events connection successful.");
				}
				else
				{
					s_log.Error("Failed to get connection point for inspector events");
				}
			}
			catch (Exception ex)
			{
				s_log.Error("Exception in inspector events connect", ex);
			}
		}

		#region Inspector Events

		public void Activate()
		{
			m_outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.InspectorActivate, m_inspectorHandle, m_inspector);
		}

		/// <summary>
		/// Close goes to the owner's callback, not the invoker, so the owner decides how the closed
		/// inspector is handled.
		/// </summary>
		public void Close()
		{
			m_onInspectorClose(m_inspectorHandle, m_inspector);
		}

		public void Deactivate()
		{
			m_outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.InspectorDeactivate, m_inspectorHandle, m_inspector);
		}

		#endregion // Interspector Events

		#region IDisposable Members
		public void Dispose()
		{
			this.Dispose(true);
		}

		~InspectorEventsSink()
		{
			Dispose(false);
		}
		#endregion

		/// <summary>
		/// Unadvise runs only with a nonzero cookie and a connection point. The cookie is then set
		/// to 0, so a second call skips Unadvise. The release still runs if Unadvise threw.
		/// Finalization is suppressed only on an explicit Dispose.
		/// </summary>
		private void Dispose(bool disposing)
		{
			try
			{
				s_log.Info("Dispose...");

				// unadvise the connection point
				if ((m_inspectorEventsCookie != 0) && (m_connectionPointForInspectorEvents != null))
				{
					s_log.Debug("Unadvise outlook inspector events sink...");
					m_connectionPointForInspectorEvents.Unadvise(m_inspectorEventsCookie);
				}
			}
			catch (Exception ex)
			{
				s_log.Error("Exception in dispose", ex);
			}

			m_inspectorEventsCookie = 0;
			ComReleaser.Release(m_connectionPointForInspectorEvents, false);

			if (disposing)
			{
				GC.SuppressFinalize(this);
			}
		}

		private static readonly ILog s_log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private readonly IntPtr m_inspectorHandle;
		private readonly IInspector m_inspector;
		private readonly IOutlookEventsInvoker m_outlookEventsHandler;
		private readonly Action<IntPtr, IInspector> m_onInspectorClose;

		/// <summary>
		/// This is static and not readonly because FindConnectionPoint takes the interface id by
		/// ref.
		/// </summary>
		private static Guid IID_InspectorEvents = new Guid("0006302A-0000-0000-C000-000000000046");
		private readonly IConnectionPoint m_connectionPointForInspectorEvents;
		/// <summary>
		/// A value of 0 means the sink is not currently advised.
		/// </summary>
		private int m_inspectorEventsCookie;
	}
}
