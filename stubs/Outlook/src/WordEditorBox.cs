// Stands in for the mail client's Word editor: the window it edits the body in.
using System.Windows.Forms;
using SolvaTra.Common.Win32;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The body box, with the window class of the Word editor's editing window.
    /// </summary>
    public sealed class WordEditorBox : TextBox, IWindowClassInfo
    {
        public string ClassName
        {
            get { return "_WwG"; }
        }

        public int ControlId
        {
            get { return 0; }
        }
    }
}
