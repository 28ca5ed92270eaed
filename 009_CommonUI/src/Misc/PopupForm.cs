using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;

namespace CommonUI.Misc
{
    /// <summary>
    /// A borderless popup owned by a window, shown at a point of the owner's client area. It closes
    /// (and disposes itself) on a mouse click that IsClickAllowed refuses (by default any click
    /// outside it), on one of _closeKeys, when the application loses focus, or on ClosePopup.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class PopupForm : Form, IMessageFilter
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_RBUTTONDOWN = 0x0204;
        private const int WM_MBUTTONDOWN = 0x0207;
        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int WM_NCRBUTTONDOWN = 0x00A4;

        protected List<Keys> _closeKeys = new List<Keys> { Keys.Escape };

        private bool _filterAdded;
        private Control _owner;
        private bool _closing;

        public PopupForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            KeyPreview = true;
            BackColor = Color.White;
        }

        public event EventHandler PopupClosed;

        public bool IsPopupClosed
        {
            get { return _closing; }
        }

        protected virtual ILog Log
        {
            get { return _log; }
        }

        /// <summary>
        /// Shows the popup at (left, top) in the owner's client coordinates (screen coordinates when the
        /// owner is only a handle of no known control).
        /// </summary>
        public void ShowPopup(IWin32Window parent, int left, int top)
        {
            try
            {
                var ownerControl = parent as Control ?? (parent != null ? Control.FromHandle(parent.Handle) : null);
                _owner = ownerControl;
                BeforeShow();
                Location = GetPopupLocation(ownerControl, left, top);
                if (!_filterAdded)
                {
                    Application.AddMessageFilter(this);
                    _filterAdded = true;
                }
                var ownerForm = ownerControl != null ? ownerControl.FindForm() : null;
                if (ownerForm != null && ownerForm != this)
                {
                    Show(ownerForm);
                }
                else if (parent != null)
                {
                    Show(parent);
                }
                else
                {
                    Show();
                }
                Location = GetPopupLocation(ownerControl, left, top);
                AfterShow();
            }
            catch (Exception ex)
            {
                Log.Error("Show popup failed", ex);
                ClosePopup();
            }
        }

        /// <summary>
        /// Mono gives a form the focus when it is shown, whatever ShowWithoutActivation says: a popup
        /// shown without activation is disabled while it is shown, so the focus stays where it was.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            bool keepFocus = value && ShowWithoutActivation && Enabled;
            if (keepFocus)
            {
                Enabled = false;
            }
            base.SetVisibleCore(value);
            if (keepFocus)
            {
                Enabled = true;
            }
        }

        public void ClosePopup()
        {
            if (_closing)
            {
                return;
            }
            _closing = true;
            RemoveFilter();
            try
            {
                CloseDispose();
            }
            catch (Exception ex)
            {
                Log.Error("Popup close failed", ex);
            }
            if (PopupClosed != null)
            {
                PopupClosed(this, EventArgs.Empty);
            }
            if (!IsDisposed)
            {
                Close();
                Dispose();
            }
        }

        /// <summary>
        /// Called once when the popup closes, before it is disposed.
        /// </summary>
        protected virtual void CloseDispose()
        {
        }

        /// <summary>
        /// Whether the current mouse click may happen without closing the popup: by default a click inside it.
        /// </summary>
        protected virtual bool IsClickAllowed()
        {
            return !IsDisposed && Visible && Bounds.Contains(Control.MousePosition);
        }

        /// <summary>
        /// The control the popup is shown for, once ShowPopup ran (null for a bare handle).
        /// </summary>
        protected Control PopupOwner
        {
            get { return _owner; }
        }

        /// <summary>
        /// Screen position of the popup: (left, top) in the owner's client area.
        /// </summary>
        protected virtual Point GetPopupLocation(Control owner, int left, int top)
        {
            return owner != null ? owner.PointToScreen(new Point(left, top)) : new Point(left, top);
        }

        protected virtual void BeforeShow()
        {
        }

        protected virtual void AfterShow()
        {
        }

        public bool PreFilterMessage(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_LBUTTONDOWN:
                case WM_RBUTTONDOWN:
                case WM_MBUTTONDOWN:
                case WM_NCLBUTTONDOWN:
                case WM_NCRBUTTONDOWN:
                    if (Visible && !_closing && !IsClickAllowed())
                    {
                        ClosePopup();
                    }
                    break;
            }
            return false;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && _closeKeys != null && _closeKeys.Contains(e.KeyCode))
            {
                e.Handled = true;
                ClosePopup();
            }
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (_closeKeys != null && _closeKeys.Contains(keyData & Keys.KeyCode) && (keyData & Keys.KeyCode) == Keys.Tab)
            {
                ClosePopup();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            if (!_closing && Visible && Form.ActiveForm == null && !IsClickAllowed())
            {
                ClosePopup();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            RemoveFilter();
            base.OnFormClosed(e);
            if (!_closing)
            {
                _closing = true;
                try
                {
                    CloseDispose();
                }
                catch (Exception ex)
                {
                    Log.Error("Popup close failed", ex);
                }
                if (PopupClosed != null)
                {
                    PopupClosed(this, EventArgs.Empty);
                }
            }
        }

        private void RemoveFilter()
        {
            if (_filterAdded)
            {
                Application.RemoveMessageFilter(this);
                _filterAdded = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            RemoveFilter();
            base.Dispose(disposing);
        }
    }
}
