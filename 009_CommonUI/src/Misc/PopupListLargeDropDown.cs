using System;

namespace CommonUI.Misc
{
    /// <summary>
    /// The popup list with taller rows and a larger font.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class PopupListLargeDropDown<T> : PopupListDropDown<T>
    {
        public PopupListLargeDropDown(Action<int, T> onSelected)
            : this(false, onSelected)
        {
        }

        public PopupListLargeDropDown(bool showIcons, Action<int, T> onSelected)
            : base(onSelected, RenderUtils.Segoe10, HiDpiUtils.ScaleValue(30))
        {
            ShowIcons = showIcons;
        }
    }
}
