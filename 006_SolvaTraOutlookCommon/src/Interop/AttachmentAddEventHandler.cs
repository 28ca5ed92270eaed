/*
 * Handler type receiving one attachment COM interface, marked [In] so it is marshaled as input
 * only.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{

    public delegate void AttachmentAddEventHandler([In] IAttachment attachment);
}
