/*
 * Defines the dispatch-only sink for a single item's events, which Outlook calls when an
 * attachment is added and when the item is sent.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [ComImport]
    [InterfaceType((short)2)]
    [ComVisible(true)]
    [TypeLibType((short)0x1000)]
    [Guid("0006303A-0000-0000-C000-000000000046")]
    public interface IItemEvents
    {
        // Methods
        [MethodImpl(MethodImplOptions.PreserveSig), DispId(0xf00b)]
        void AttachmentAdd([In] IAttachment attachment);
        /// <summary>
        /// cancel is passed by ref as [In, Out], so a value the handler sets is marshalled back to
        /// Outlook.
        /// </summary>
        [DispId(0xf005), MethodImpl(MethodImplOptions.PreserveSig)]
        void Send([In, Out] ref bool cancel);
    }
}
