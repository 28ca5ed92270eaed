using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// A sharing invitation or request; the add-in only tells it apart from other items.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00063137-0000-0000-C000-000000000046")]
    public interface ISharingItem
    {
        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)] get; }
    }
}
