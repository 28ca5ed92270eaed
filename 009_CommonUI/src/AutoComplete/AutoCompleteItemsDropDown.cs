using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI.Misc;

namespace CommonUI.AutoComplete
{
    /// <summary>
    /// A drop-down of suggestions under a text box that leaves the focus in the text box: the text
    /// box passes its keys through HandleExternalKeyDown (arrows move, Enter picks, Escape closes).
    /// Picking an item calls onItemSelected and closes. An info text replaces the list when there
    /// is nothing to show.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class AutoCompleteItemsDropDown : PopupForm
    {
        private readonly Action<object> _onItemSelected;
        private readonly AutoCompleteDropDownItemsView _itemsView;
        private bool _itemsShown;
        private readonly Label _infoLabel;
        private Control _parentControl;

        public AutoCompleteItemsDropDown(Action<object> onItemSelected)
        {
            _onItemSelected = onItemSelected;
            IsAllowClicksOnParent = true;
            Padding = new Padding(1);
            Width = HiDpiUtils.ScaleValue(200);
            _itemsView = new AutoCompleteDropDownItemsView { Location = new Point(1, 1), MaximumSize = new Size(0, HiDpiUtils.ScaleValue(300)), TabStop = false };
            _itemsView.ItemClicked += Pick;
            _itemsView.Resize += (s, e) => FitHeight();
            _infoLabel = new Label { Location = new Point(1, 1), AutoSize = false, Visible = false, ForeColor = RenderUtils.LightBlackColor, Font = RenderUtils.Segoe9, Padding = new Padding(3) };
            Controls.Add(_itemsView);
            Controls.Add(_infoLabel);
            _infoLabel.Height = _infoLabel.Font.Height + HiDpiUtils.ScaleValue(8);
        }

        /// <summary>
        /// Whether clicks on the control the drop-down was shown for keep it open.
        /// </summary>
        public bool IsAllowClicksOnParent { get; set; }

        /// <summary>
        /// The drop-down's screen bounds.
        /// </summary>
        public Rectangle Rectangle
        {
            get { return Bounds; }
        }

        public object SelectedItem
        {
            get { return _itemsView.SelectedItem; }
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        public void SetItems(object[] items)
        {
            _itemsShown = true;
            _infoLabel.Visible = false;
            _itemsView.Visible = true;
            _itemsView.SetItems(items);
            FitHeight();
        }

        public void SetInfoText(string text)
        {
            _itemsShown = false;
            _infoLabel.Text = text;
            _infoLabel.Visible = true;
            _itemsView.Visible = false;
            FitHeight();
        }

        /// <summary>
        /// Shows the drop-down at (left, top) of the text box with the given width (or moves it there).
        /// </summary>
        public void Show(Control textBox, int left, int top, int width)
        {
            _parentControl = textBox;
            Width = width + 2;
            if (Visible)
            {
                Location = GetPopupLocation(textBox, left, top);
                return;
            }
            ShowPopup(textBox, left, top);
        }

        /// <summary>
        /// Handles a key typed in the text box; true when the drop-down used it.
        /// </summary>
        public bool HandleExternalKeyDown(Keys keyData)
        {
            if (IsDisposed || !Visible)
            {
                return false;
            }
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                    _itemsView.SelectUp();
                    return true;
                case Keys.Down:
                    _itemsView.SelectDown();
                    return true;
                case Keys.Enter:
                case Keys.Tab:
                    if (_itemsView.Visible && _itemsView.SelectedItem != null)
                    {
                        Pick(_itemsView.SelectedItem);
                        return true;
                    }
                    return false;
                case Keys.Escape:
                    ClosePopup();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The owner gets the item before the popup closes: closing ends the owner's search.
        /// </summary>
        private void Pick(object item)
        {
            if (_onItemSelected != null)
            {
                _onItemSelected(item);
            }
            ClosePopup();
        }

        private void FitHeight()
        {
            _itemsView.Width = ClientSize.Width - 2;
            _infoLabel.Width = ClientSize.Width - 2;
            // Visible reads false until the popup is shown, so the kind of content is kept apart.
            var content = _itemsShown ? _itemsView.Height : _infoLabel.Height;
            ClientSize = new Size(ClientSize.Width, content + 2);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_itemsView != null)
            {
                _itemsView.Width = ClientSize.Width - 2;
                _infoLabel.Width = ClientSize.Width - 2;
            }
        }

        protected override bool IsClickAllowed()
        {
            if (base.IsClickAllowed())
            {
                return true;
            }
            var parent = _parentControl ?? PopupOwner;
            return IsAllowClicksOnParent && parent != null && !parent.IsDisposed &&
                   parent.RectangleToScreen(parent.ClientRectangle).Contains(Control.MousePosition);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(RenderUtils.BorderPen, 0, 0, Width - 1, Height - 1);
        }
    }
}
