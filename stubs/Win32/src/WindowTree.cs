// Part of the stand-in for the Windows window manager (user32): maps window handles onto the
// Windows Forms window tree, so that the user32 calls work on the windows of this process.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SolvaTra.Common.Win32
{
    internal static class WindowTree
    {
        internal static readonly IntPtr DesktopHandle = new IntPtr(0x10010);

        internal static Control Find(IntPtr handle)
        {
            if (handle == IntPtr.Zero || handle == DesktopHandle)
            {
                return null;
            }
            return Control.FromHandle(handle);
        }

        internal static bool IsDesktop(IntPtr handle)
        {
            return handle == IntPtr.Zero || handle == DesktopHandle;
        }

        internal static List<Control> GetChildren(IntPtr parent)
        {
            var result = new List<Control>();
            // The desktop's children here are only this process's open forms, whereas user32
            // enumerates the top-level windows of every process.
            if (IsDesktop(parent))
            {
                foreach (Form form in Application.OpenForms)
                {
                    result.Add(form);
                }
                return result;
            }

            Control control = Find(parent);
            if (control != null)
            {
                foreach (Control child in control.Controls)
                {
                    result.Add(child);
                }
            }
            return result;
        }

        internal static string GetClassName(Control control)
        {
            var info = control as IWindowClassInfo;
            if (info != null && info.ClassName != null)
            {
                return info.ClassName;
            }
            // The class name is built from the control's type name, unlike real Windows Forms
            // windows, which report the class name they registered with user32.
            return "WindowsForms10." + control.GetType().Name;
        }

        internal static int GetControlId(Control control)
        {
            var info = control as IWindowClassInfo;
            return info != null ? info.ControlId : 0;
        }

        internal static Rect ToRect(System.Drawing.Rectangle rectangle)
        {
            return new Rect(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
        }

        internal static System.Drawing.Rectangle GetScreenBounds(Control control)
        {
            return control.Parent != null ? control.Parent.RectangleToScreen(control.Bounds) : control.Bounds;
        }

        internal static Control GetFocused()
        {
            foreach (Form form in Application.OpenForms)
            {
                Control focused = FindFocused(form);
                if (focused != null)
                {
                    return focused;
                }
            }
            return null;
        }

        private static Control FindFocused(Control control)
        {
            if (control.Focused)
            {
                return control;
            }
            foreach (Control child in control.Controls)
            {
                Control focused = FindFocused(child);
                if (focused != null)
                {
                    return focused;
                }
            }
            return null;
        }
    }
}
