using System.Runtime.InteropServices;

namespace Office.Common.Interop.Word
{
    [ComImport, Guid("0002099D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHyperlink
    {
        string ScreenTip { get; }

        /// <summary>
        /// Removes the link and keeps its text.
        /// </summary>
        void Delete();
    }
}
