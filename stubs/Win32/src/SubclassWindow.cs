// Part of the stand-in for comctl32 window subclassing: routes the messages of one Windows Forms
// window through the subclass procedures, newest first, as Windows does. Mono reports a position
// change only afterwards, as WM_WINDOWPOSCHANGED without a WINDOWPOS; this class turns it into
// the WM_WINDOWPOSCHANGING / WM_WINDOWPOSCHANGED pair with a real WINDOWPOS, applying what the
// procedures wrote into WM_WINDOWPOSCHANGING.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// Routes each message of one window through the subclass procedures and then to the window's
    /// own procedure, using a frame stack so that CallNext goes on after the procedure that calls
    /// it. Windows' DefWindowProc answers WM_WINDOWPOSCHANGED by sending WM_SIZE and WM_MOVE. Here,
    /// a position message that reaches the end of the chain outside a real message gets zero and
    /// nothing more. A move that Mono reports is replayed later through BeginInvoke, so
    /// WM_WINDOWPOSCHANGING arrives after the window has already moved. The window is released on
    /// WM_DESTROY, so the procedures get no later message, including the WM_NCDESTROY that comctl32
    /// still passes them.
    /// </summary>
    internal sealed class SubclassWindow : NativeWindow
    {
        private const int WM_DESTROY = 0x0002;
        private const int WM_WINDOWPOSCHANGING = 0x0046;
        private const int WM_WINDOWPOSCHANGED = 0x0047;
        private const int WM_NCCALCSIZE = 0x0083;
        private const int MaxNesting = 8;

        private sealed class Entry
        {
            public ComCtl32.SubclassProc Proc;
            public UIntPtr Id;
            public IntPtr RefData;
        }

        private readonly IntPtr _hwnd;
        private readonly List<Entry> _entries = new List<Entry>();
        private readonly Stack<int> _frames = new Stack<int>();
        private bool _applying;
        private bool _pending;
        private int _nesting;
        private Rectangle? _lastBounds;
        private Message _realMessage;
        private bool _inRealMessage;

        public SubclassWindow(IntPtr hwnd)
        {
            _hwnd = hwnd;
            AssignHandle(hwnd);
        }

        public bool IsEmpty
        {
            get { return _entries.Count == 0; }
        }

        public void Add(ComCtl32.SubclassProc proc, UIntPtr id, IntPtr refData)
        {
            foreach (Entry entry in _entries)
            {
                if (entry.Proc == proc && entry.Id == id)
                {
                    entry.RefData = refData;
                    return;
                }
            }
            _entries.Insert(0, new Entry { Proc = proc, Id = id, RefData = refData });
        }

        public bool Remove(ComCtl32.SubclassProc proc, UIntPtr id)
        {
            return _entries.RemoveAll(e => e.Proc == proc && e.Id == id) > 0;
        }

        public void Detach()
        {
            if (Handle != IntPtr.Zero)
            {
                ReleaseHandle();
            }
        }

        public IntPtr Send(int msg, IntPtr wParam, IntPtr lParam)
        {
            _frames.Push(-1);
            try
            {
                return CallNext(msg, wParam, lParam);
            }
            finally
            {
                _frames.Pop();
            }
        }

        public IntPtr CallNext(int msg, IntPtr wParam, IntPtr lParam)
        {
            int index = (_frames.Count > 0 ? _frames.Peek() : -1) + 1;
            if (index < _entries.Count)
            {
                Entry entry = _entries[index];
                _frames.Push(index);
                try
                {
                    return entry.Proc(_hwnd, msg, wParam, lParam, entry.Id, entry.RefData);
                }
                finally
                {
                    _frames.Pop();
                }
            }

            if (_inRealMessage && _realMessage.Msg == msg)
            {
                if (msg == WM_NCCALCSIZE)
                {
                    // Mono hands the message to the window's own procedure as well, which has taken
                    // its frame off the rectangle already; the default procedure would take it off again.
                    return IntPtr.Zero;
                }
                Message message = _realMessage;
                message.WParam = wParam;
                message.LParam = lParam;
                base.WndProc(ref message);
                return message.Result;
            }
            if (msg == WM_WINDOWPOSCHANGING || msg == WM_WINDOWPOSCHANGED)
            {
                return IntPtr.Zero;
            }
            return ComCtl32.CallWindowProcedure(Control.FromHandle(_hwnd), _hwnd, msg, wParam, lParam);
        }

        /// <summary>
        /// Moves the window the way SetWindowPos does: the procedures see WM_WINDOWPOSCHANGING first
        /// and may change the WINDOWPOS, the result is applied, then WM_WINDOWPOSCHANGED follows.
        /// </summary>
        public void SetPosition(WindowPos requested)
        {
            Control control = Control.FromHandle(_hwnd);
            if (control == null || _nesting >= MaxNesting)
            {
                return;
            }

            _nesting++;
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WindowPos)));
            try
            {
                Marshal.StructureToPtr(requested, ptr, false);
                Send(WM_WINDOWPOSCHANGING, IntPtr.Zero, ptr);
                var final = (WindowPos)Marshal.PtrToStructure(ptr, typeof(WindowPos));

                _applying = true;
                try
                {
                    User32.ApplyPosition(control, final);
                }
                finally
                {
                    _applying = false;
                }

                final.x = control.Left;
                final.y = control.Top;
                final.cx = control.Width;
                final.cy = control.Height;
                Marshal.StructureToPtr(final, ptr, false);
                _lastBounds = control.Bounds;
                Send(WM_WINDOWPOSCHANGED, IntPtr.Zero, ptr);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
                _nesting--;
            }
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_WINDOWPOSCHANGED && m.LParam == IntPtr.Zero)
            {
                base.WndProc(ref m);
                Control control = Control.FromHandle(_hwnd);
                if (!_applying && !_pending && control != null && _lastBounds != control.Bounds)
                {
                    // Mono reports the move while it is still applying it; the pair is sent once
                    // it is done.
                    _pending = true;
                    control.BeginInvoke(new Action(() =>
                    {
                        _pending = false;
                        if (!control.IsDisposed && _lastBounds != control.Bounds)
                        {
                            SetPosition(User32.GetPosition(control, 0));
                        }
                    }));
                }
                return;
            }

            Message previous = _realMessage;
            bool previousIn = _inRealMessage;
            _realMessage = m;
            _inRealMessage = true;
            try
            {
                m.Result = Send(m.Msg, m.WParam, m.LParam);
            }
            finally
            {
                _realMessage = previous;
                _inRealMessage = previousIn;
            }

            if (m.Msg == WM_DESTROY)
            {
                ComCtl32.Forget(_hwnd);
                Detach();
            }
        }
    }
}
