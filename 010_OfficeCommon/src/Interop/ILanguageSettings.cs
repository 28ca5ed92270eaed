using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    [ComImport, Guid("000C0353-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ILanguageSettings
    {
        /// <summary>
        /// The LCID the host uses for the given purpose.
        /// </summary>
        [IndexerName("LanguageID")]
        int this[[In] MsoAppLanguageID id] { get; }
    }
}
