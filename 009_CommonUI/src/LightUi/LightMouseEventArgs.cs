/*
 * Mouse event data for light components, with a settable Handled flag and a double-click flag that
 * defaults to clicks above one but can be given on its own.
 */
using System.Windows.Forms;

namespace CommonUI.LightUi
{
    public class LightMouseEventArgs : MouseEventArgs
    {
        private readonly bool _isDouble;

        public LightMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
            : this(button, clicks, x, y, delta, clicks > 1)
        {
        }

        public LightMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta, bool isDouble)
            : base(button, clicks, x, y, delta)
        {
            _isDouble = isDouble;
        }

        public bool Handled { get; set; }

        public bool IsDouble
        {
            get { return _isDouble; }
        }
    }
}
