using System.Runtime.InteropServices;

namespace Office.Common.Interop.Word
{
    /// <summary>
    /// A contiguous part of a document.
    /// </summary>
    [ComImport, Guid("0002095E-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRange
    {
        string Text { get; }

        /// <summary>
        /// Moves the start by count units (back when negative); returns how many units it moved.
        /// </summary>
        int MoveStart(WdUnits unit, int count);
    }
}
