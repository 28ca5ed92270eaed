/*
 * Exposes NewExplorer as a .NET event, and the attribute routes subscribe and unsubscribe to
 * ExplorersEventProvider.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [ComEventInterface(typeof(IExplorersEvents), typeof(ExplorersEventProvider))]
    [TypeLibType((short)0x10)]
    public interface IExplorersEventsEvent
    {
        // Events
        event NewExplorerEventHandler NewExplorer;
    }
}
