/*
 * Presents NewInspector as a .NET event, and the attribute routes its add and remove to
 * InspectorsEventProvider.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [ComEventInterface(typeof(IInspectorsEvents), typeof(InspectorsEventProvider))]
    [TypeLibType((short)0x10)]
    public interface IInspectorsEventsEvent
    {
        // Events
        event NewInspectorEventHandler NewInspector;
    }
}
