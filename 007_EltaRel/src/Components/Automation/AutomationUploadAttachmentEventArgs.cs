/*
 * Event with no data, raised by the upload-attachment keyboard shortcut.
 */
using SolvaTra.Common.Context;

namespace EltaRel.Components.Automation
{
    public class AutomationUploadAttachmentEventArgs : SolvaTraContextEventArgs
    {
    }
}
