/*
 * Places a custom region as a strip across the top of an inspector window and pushes the
 * inspector's editor window down beneath it. Injection finds the editor window and its parent,
 * subclasses the editor through the manager's SubclassManager and reparents the control onto that
 * parent. Each WM_WINDOWPOSCHANGING for the editor is rewritten so the control spans the parent's
 * width at the top. The editor fills the rest with a one-pixel inset, and
 * UpdateCustomRegionRectangle applies the same geometry directly. Disposing releases the subclass.
 */
using System;
using Office.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Win32;
using SolvaTra.Common.Win32.Enums;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Interop;

// ReSharper disable once CheckNamespace
namespace SolvaTra.Outlook.Common.CustomRegions.Handlers
{
    internal sealed class InspectorTopHandler : InspectorCustomRegionHandlerBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private IntPtr _editorHandle = IntPtr.Zero;
        private IntPtr _inspectorParent= IntPtr.Zero;
        private IntPtr _inspectorParent2 = IntPtr.Zero;

        protected override ILog Log
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return Logger; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public InspectorTopHandler(CustomRegionsManager manager,
                                   InspectorCustomRegionTemplateItem template,
                                   IInspector inspector,
                                   IntPtr inspectorHandle)
            : base(manager, template, inspector, inspectorHandle)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void UpdateCustomRegionRectangle()
        {
            // Uses the same layout as the WM_WINDOWPOSCHANGING branch but applies it through
            // MoveWindow, which itself sends that message to the subclassed editor, where the same
            // values are recomputed.
            CorrectControlVisible();

            var rect = Win32Helper.GetClientRect(_inspectorParent);
            // Example: parent client 800 x 600 with a control 40 high puts the editor at 1,41 with
            // size 798 x 518.
            User32.MoveWindow(_editorHandle, 1, _control.Height + 1, rect.Right - rect.Left - 2, rect.Bottom - rect.Top - 2 - _control.Height, true);
            _control.Invalidate();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool InjectCustomRegionInner()
        {
            CreateRegionControlInstance();

            _editorHandle = CustomRegionLocationHelper.GetInspectorEditorHandle(_windowHandle);
            if (_editorHandle != IntPtr.Zero)
            {
                _inspectorParent = User32.GetParent(_editorHandle);
                if (_inspectorParent != IntPtr.Zero)
                {
                    Logger.DebugFormat("Inject custom region now... [0x{0}] [{1}]", _editorHandle.ToString("x"), _template.ControlType.Name);

                    _inspectorParent2 = User32.GetParent(_inspectorParent);
                    // The subclass is installed before the forced resize below, so that resize
                    // passes through OnSubclassCallWndProc.
                    _manager.SubclassManager.AddSubclass(_editorHandle, OnSubclassCallWndProc);
                    User32.SetParent(_control.Handle, _inspectorParent);
                    CorrectControlVisible();
                    _control.Visible = true;

                    WindowsPositionHelper.ForceRegionResize(_editorHandle);
                    // Initialize and the first paint run only after the control has been parented
                    // and sized.
                    _control.Initialize();
                    _control.Invalidate();
                    return true;
                }
            }

            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CorrectControlVisible()
        {
            Win32Helper.ShowTopControls(_inspectorParent, ShowWindowCommand.Hide, _editorHandle, _control.Handle);
        }

        /// <summary>
        /// Visibility changes of the control cause no relayout in this handler.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnCustomRegionVisibleChanged(object sender, EventArgs e)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IntPtr OnSubclassCallWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, IntPtr refData, ref bool handled)
        {
            switch (uMsg)
            {
                case WindowMessages.WM_WINDOWPOSCHANGING:
                    var windowpos = Win32Helper.ReadWindowPosFromPtr(lParam);

                    // A zero width passes through unchanged. Otherwise the control is stretched to
                    // the parent's full client width at 0,0 and repainted before the editor's
                    // position is rewritten.
                    if (windowpos.cx != 0)
                    {
                        var parentRect = Win32Helper.GetClientRect(_inspectorParent);
                        _control.Left = 0;
                        _control.Top = 0;
                        _control.Width = parentRect.Right - parentRect.Left;
                        _control.Refresh();

                        windowpos.x = 1;
                        windowpos.y = _control.Height + 1;
                        windowpos.cx = parentRect.Right - parentRect.Left - 2;
                        windowpos.cy = parentRect.Bottom - parentRect.Top - 2 - _control.Height;
                        // Writing back into lParam makes the window manager use these values
                        // instead of the requested ones.
                        Win32Helper.WriteWindowsPosToPtr(windowpos, lParam);
                    }
                    break;
                case WindowMessages.WM_SIZE:
                case WindowMessages.WM_WINDOWPOSCHANGED:
                    _control.Invalidate();
                    break;
            }

            return IntPtr.Zero;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Disposing()
        {
            base.Disposing();
            // The editor's subclass is released after the base teardown has run.
            _manager.SubclassManager.ReleaseSubclass(_editorHandle);
        }
    }
}
