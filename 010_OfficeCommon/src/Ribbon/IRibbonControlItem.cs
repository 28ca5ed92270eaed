using System;
using System.Drawing;

namespace Office.Common.Ribbon
{
    /// <summary>
    /// A node of the add-in's ribbon tree.
    /// </summary>
    public interface IRibbonControlItem
    {
        /// <summary>
        /// Position among the siblings (lower first).
        /// </summary>
        int Order { get; set; }

        IRibbonControlItem AddChild(RibbonControlType type);

        /// <summary>
        /// A child standing for a built-in control of the host (by idMso).
        /// </summary>
        IRibbonControlItem AddBuiltInChild(RibbonControlType type, string idMso, string screentip = null, Func<RibbonCallbackArgs, object> callback = null);

        IRibbonControlItem AddGroupChild(string label, Image image, string screentip = null, Func<RibbonCallbackArgs, object> getVisibleCallback = null);

        IRibbonControlItem AddGalleryChild(string label, string screentip, bool isLarge, Image image, Func<RibbonCallbackArgs, object> callback, Action<RibbonActionArgs> action = null);

        /// <summary>
        /// A button; index, when given, is its Order among the siblings.
        /// </summary>
        IRibbonControlItem AddButtonChild(string label, string screentip, bool isLarge, Image image, Action<RibbonActionArgs> action, Func<RibbonCallbackArgs, object> callback = null, int index = -1);

        /// <summary>
        /// An entry of a gallery or menu.
        /// </summary>
        IRibbonControlItem AddItemChild(string label, string screentip, Image image, Action<RibbonActionArgs> action);

        void SetProperty(RibbonProperties property, string value);

        /// <summary>
        /// Makes the host ask the control's callback for this property.
        /// </summary>
        void AddPropertyCallback(RibbonPropertiesCallback property);

        /// <summary>
        /// Makes the host ask the control's callbacks again.
        /// </summary>
        void Invalidate();

        void Invalidate(bool includeChildren);
    }
}
