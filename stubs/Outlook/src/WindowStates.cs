// Stands in for the mail client's object model: window states between the client and the forms.
using System.Windows.Forms;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    internal static class WindowStates
    {
        public static OlWindowState From(FormWindowState state)
        {
            switch (state)
            {
                case FormWindowState.Maximized:
                    return OlWindowState.olMaximized;
                case FormWindowState.Minimized:
                    return OlWindowState.olMinimized;
                default:
                    return OlWindowState.olNormalWindow;
            }
        }

        public static FormWindowState To(OlWindowState state)
        {
            switch (state)
            {
                case OlWindowState.olMaximized:
                    return FormWindowState.Maximized;
                case OlWindowState.olMinimized:
                    return FormWindowState.Minimized;
                default:
                    return FormWindowState.Normal;
            }
        }
    }
}
