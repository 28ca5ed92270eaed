/*
 * Exposes SyncEnd as a .NET event; adding or removing handlers is forwarded to
 * SyncObjectEventProvider.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
	[TypeLibType(TypeLibTypeFlags.FHidden), ComEventInterface(typeof(ISyncObjectEvents), typeof(SyncObjectEventProvider))]
	public interface ISyncObjectEventsEvent
	{
		event SyncEndEventHandler SyncEnd;
	}
}
