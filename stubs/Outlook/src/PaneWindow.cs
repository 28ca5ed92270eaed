// Stands in for the mail client's windows: one of its native child windows.
using System.Windows.Forms;
using SolvaTra.Common.Win32;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// A child window of the client with the window class, title and control id the client's own
    /// window has, so the add-in finds it as it finds the real one.
    /// </summary>
    public class PaneWindow : Panel, IWindowClassInfo
    {
        public PaneWindow(string className, string title, int controlId = 0)
        {
            ClassName = className;
            Text = title;
            ControlId = controlId;
        }

        public string ClassName { get; private set; }

        public int ControlId { get; private set; }
    }
}
