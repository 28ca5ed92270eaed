using System;
using Office.Common.Interop;

namespace Office.Common.Ribbon
{
    /// <summary>
    /// A host request for one property of a control; Data is the item index for the Items* properties.
    /// </summary>
    public class RibbonCallbackArgs : EventArgs
    {
        public RibbonCallbackArgs(RibbonPropertiesCallback property, IRibbonControl control, object data)
        {
            Property = property;
            Control = control;
            Data = data;
        }

        public RibbonPropertiesCallback Property { get; private set; }

        public IRibbonControl Control { get; private set; }

        public object Data { get; private set; }
    }
}
