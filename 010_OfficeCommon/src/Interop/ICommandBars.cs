using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    [ComImport, Guid("000C0302-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICommandBars
    {
        int Count { get; }

        /// <summary>
        /// The bar by 1-based index or by name.
        /// </summary>
        ICommandBar this[[In] object index] { get; }

        ICommandBar Add([In, Optional] object name, [In, Optional] object position, [In, Optional] object menuBar, [In, Optional] object temporary);

        /// <summary>
        /// The first control matching the given type, id, tag and visibility; null when none does.
        /// </summary>
        ICommandBarControl FindControl([In, Optional] object type, [In, Optional] object id, [In, Optional] object tag, [In, Optional] object visible);

        void ExecuteMso([In] string idMso);
    }
}
