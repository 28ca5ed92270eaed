/*
 * IDispatch view of any command bar control; buttons and popups build on it.
 */
using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    [ComImport, Guid("000C0308-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICommandBarControl
    {
        bool BeginGroup { get; set; }

        string Caption { get; set; }

        bool Enabled { get; set; }

        int Id { get; }

        string Tag { get; set; }

        string TooltipText { get; set; }

        MsoControlType Type { get; }

        bool Visible { get; set; }

        /// <summary>
        /// The temporary argument is optional and can be left out by callers.
        /// </summary>
        void Delete([In, Optional] object temporary);

        void Execute();
    }
}
