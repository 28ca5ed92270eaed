/*
 * The control collection of a command bar or popup; the indexer takes an object, so the index is
 * passed boxed.
 */
using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    [ComImport, Guid("000C0306-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICommandBarControls
    {
        int Count { get; }

        /// <summary>
        /// The control at a 1-based index.
        /// </summary>
        ICommandBarControl this[[In] object index] { get; }

        /// <summary>
        /// All five arguments are optional and can be left out; the new control is returned.
        /// </summary>
        ICommandBarControl Add([In, Optional] object type, [In, Optional] object id, [In, Optional] object parameter, [In, Optional] object before, [In, Optional] object temporary);
    }
}
