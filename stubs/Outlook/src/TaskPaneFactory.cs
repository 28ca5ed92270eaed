// Stands in for the Office task pane factory the mail client hands to its add-ins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Office.Common.Interop.CTP;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// Creates task panes docked in an explorer's MsoDockRight; the pane's control is created from
    /// its ProgId as COM would: the per-user class registration names the assembly and class.
    /// </summary>
    public sealed class TaskPaneFactory : ICTPFactory
    {
        private readonly OutlookApplication _application;
        private readonly List<TaskPane> _panes = new List<TaskPane>();

        internal TaskPaneFactory(OutlookApplication application)
        {
            _application = application;
        }

        public CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow)
        {
            var explorer = (CTPParentWindow == null || CTPParentWindow == Type.Missing ? _application.ActiveExplorer() : CTPParentWindow) as OutlookExplorer;
            if (explorer == null)
            {
                throw new COMException("Task panes dock in explorer windows only", unchecked((int)0x80070057));
            }
            var pane = new TaskPane(_application, this, explorer, CTPTitle, CreateControl(CTPAxID));
            _panes.Add(pane);
            return pane;
        }

        /// <summary>
        /// The width of the right dock of the explorer: its visible panes side by side.
        /// </summary>
        internal int GetDockWidth(OutlookExplorer explorer)
        {
            return _panes.Where(p => p.Explorer == explorer && p.Visible).Sum(p => p.Width);
        }

        internal void Remove(TaskPane pane)
        {
            _panes.Remove(pane);
        }

        internal void LayoutDock(OutlookExplorer explorer)
        {
            int x = 0;
            foreach (TaskPane pane in _panes.Where(p => p.Explorer == explorer && p.Visible))
            {
                pane.Host.SetBounds(x, 0, pane.Width, explorer.Window.RightDock.Height);
                x += pane.Width;
            }
            explorer.Window.LayoutFrame();
        }

        private static Control CreateControl(string progId)
        {
            var clsid = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Classes\" + progId + @"\CLSID", string.Empty, null) as string;
            if (clsid == null)
            {
                throw new COMException("Class not registered: " + progId, unchecked((int)0x80040154));
            }
            string server = @"HKEY_CURRENT_USER\Software\Classes\CLSID\" + clsid + @"\InprocServer32";
            var assemblyName = Registry.GetValue(server, "Assembly", null) as string;
            var className = Registry.GetValue(server, "Class", null) as string;
            if (assemblyName == null || className == null)
            {
                throw new COMException("No managed server registered for " + progId, unchecked((int)0x80040154));
            }
            Type type = Assembly.Load(assemblyName).GetType(className, true);
            return (Control)Activator.CreateInstance(type);
        }
    }
}
