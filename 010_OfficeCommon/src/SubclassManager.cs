/*
 * Keeps at most one CustomSubclass per window handle and chains any number of window-procedure
 * callbacks onto it. Adding to a handle that already has a subclass only adds the callback.
 * ReleaseSubclass disposes the handle's subclass together with all of its callbacks, and Dispose
 * does this for every handle.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common.Win32;

namespace Office.Common
{
    /// <summary>
    /// Keeps the subclasses the regions put on host windows, one per window handle.
    /// </summary>
    public class SubclassManager : IDisposable
    {
        /// <summary>
        /// Same as WndProcCallback but without the refData parameter; the second AddSubclass adapts
        /// it.
        /// </summary>
        public delegate IntPtr SubclassCallWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled);

        private readonly Dictionary<IntPtr, CustomSubclass> _subclasses = new Dictionary<IntPtr, CustomSubclass>();

        public void AddSubclass(IntPtr handle, WndProcCallback callback)
        {
            CustomSubclass subclass;
            if (!_subclasses.TryGetValue(handle, out subclass))
            {
                subclass = new CustomSubclass("SubclassManager", handle);
                _subclasses[handle] = subclass;
            }
            // Callbacks accumulate: adding the same one twice makes it run twice, and only
            // ReleaseSubclass removes them.
            subclass.OnCallWndProc += callback;
        }

        public void AddSubclass(IntPtr handle, SubclassCallWndProc callback)
        {
            // The adapter drops refData before calling the callback.
            AddSubclass(handle, (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, IntPtr refData, ref bool handled) => callback(hwnd, msg, wParam, lParam, ref handled));
        }

        public void ReleaseSubclass(IntPtr handle)
        {
            CustomSubclass subclass;
            if (_subclasses.TryGetValue(handle, out subclass))
            {
                // The entry leaves the map before Dispose, so the map never holds a disposed
                // subclass.
                _subclasses.Remove(handle);
                subclass.Dispose();
            }
        }

        public void Dispose()
        {
            foreach (CustomSubclass subclass in _subclasses.Values)
            {
                subclass.Dispose();
            }
            _subclasses.Clear();
        }
    }
}
