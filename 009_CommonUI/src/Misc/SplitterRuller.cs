/*
 * Draws a drag guide for a splitter: a narrow, semi-transparent topmost window that captures the
 * mouse and follows the cursor's screen X between two limits. Releasing the button or losing
 * capture ends the drag and passes the clamped distance from the start to adjustSizeBy, while
 * Escape ends it without applying. Finish acts once, however many of these events arrive.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Logging;

namespace CommonUI.Misc
{
    /// <summary>
    /// A thin vertical line in screen coordinates that follows the mouse while a splitter is dragged,
    /// kept between minLeft and maxLeft; on release it reports how far it moved from where the drag began.
    /// </summary>
    public class SplitterRuller
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Action<int> _adjustSizeBy;
        private readonly int _minLeft;
        private readonly int _maxLeft;
        private readonly int _startLeft;
        private readonly RullerForm _form;
        private bool _finished;

        public SplitterRuller(Action<int> adjustSizeBy, int minLeft, int maxLeft, int top, int height)
        {
            _adjustSizeBy = adjustSizeBy;
            // The limits are swapped when given in reverse order.
            _minLeft = Math.Min(minLeft, maxLeft);
            _maxLeft = Math.Max(minLeft, maxLeft);
            // The start is the cursor's screen X at construction, so this is built while the drag
            // begins.
            _startLeft = Cursor.Position.X;

            _form = new RullerForm();
            _form.Bounds = new Rectangle(Clamp(_startLeft), top, HiDpiUtils.ScaleValue(4), height);
            _form.MouseMove += OnMouseMove;
            _form.MouseUp += OnMouseUp;
            _form.MouseCaptureChanged += OnCaptureChanged;
            _form.KeyDown += OnKeyDown;
            _form.Show();
            // The bounds are set again after Show so the window has them once it is on screen.
            _form.Bounds = new Rectangle(Clamp(_startLeft), top, HiDpiUtils.ScaleValue(4), height);
            // Capture sends every mouse move and the release to this window even when the cursor
            // is outside it.
            _form.Capture = true;
        }

        public int Left
        {
            get { return _form.Left; }
        }

        private int Clamp(int x)
        {
            return Math.Max(_minLeft, Math.Min(_maxLeft, x));
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            _form.Left = Clamp(Cursor.Position.X);
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            Finish(true);
        }

        private void OnCaptureChanged(object sender, EventArgs e)
        {
            if (!_form.Capture)
            {
                Finish(true);
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Finish(false);
            }
        }

        private void Finish(bool apply)
        {
            if (_finished)
            {
                return;
            }
            // Marked finished first, because releasing capture and closing below raise
            // MouseCaptureChanged, which calls back into this method.
            _finished = true;
            // Both ends are clamped. Example: limits 300 to 700, with a drag from 500 released at
            // 820, give 700 - 500 = 200; a zero change calls nothing.
            var change = Clamp(Cursor.Position.X) - Clamp(_startLeft);
            _form.Capture = false;
            _form.Close();
            _form.Dispose();
            if (apply && change != 0)
            {
                try
                {
                    // A failure in the callback is logged rather than thrown out of the mouse
                    // event.
                    _adjustSizeBy(change);
                }
                catch (Exception ex)
                {
                    _log.Error("Splitter adjust failed", ex);
                }
            }
        }

        private class RullerForm : Form
        {
            public RullerForm()
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                TopMost = true;
                BackColor = Color.DimGray;
                Opacity = 0.6;
                MinimumSize = new Size(1, 1);
                Cursor = Cursors.VSplit;
            }

            /// <summary>
            /// The ruler shows without taking activation from the window being resized.
            /// </summary>
            protected override bool ShowWithoutActivation
            {
                get { return true; }
            }
        }
    }
}
