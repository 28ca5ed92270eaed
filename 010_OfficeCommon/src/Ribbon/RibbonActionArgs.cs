using System;
using Office.Common.Interop;

namespace Office.Common.Ribbon
{
    /// <summary>
    /// A click on a control; for a gallery Data is the chosen item as Tuple(selectedId, selectedIndex).
    /// </summary>
    public class RibbonActionArgs : EventArgs
    {
        public RibbonActionArgs(IRibbonControl control, object data)
        {
            Control = control;
            Data = data;
        }

        public IRibbonControl Control { get; private set; }

        public object Data { get; private set; }
    }
}
