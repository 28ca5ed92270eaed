/*
 * Exposes the item sink's calls as .NET events, and subscription is routed through
 * ItemEventsEventProvider.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [TypeLibType((short)0x10)]
    [ComEventInterface(typeof(IItemEvents), typeof(ItemEventsEventProvider))]
    public interface IItemEventsEvent
    {
        // Events
        event AttachmentAddEventHandler AttachmentAdd;
        event SendEventHandler BeforeSend;
    }
}
