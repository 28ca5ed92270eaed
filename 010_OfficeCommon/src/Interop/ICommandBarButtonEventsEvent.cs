/*
 * Exposes a button's Click as a .NET event, carried out by CommandBarButtonEventsProvider.
 */
using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    [ComEventInterface(typeof(ICommandBarButtonEvents), typeof(CommandBarButtonEventsProvider))]
    public interface ICommandBarButtonEventsEvent
    {
        event CommandBarButtonClickEventHandler Click;
    }
}
