using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    [ComImport, Guid("000C0304-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICommandBar
    {
        string Name { get; set; }

        ICommandBarControls Controls { get; }

        bool Visible { get; set; }

        void Delete();

        /// <summary>
        /// The first control of the bar (and, with recursive, of its popups) matching the given
        /// type, id, tag and visibility; null when none does.
        /// </summary>
        ICommandBarControl FindControl([In, Optional] object type, [In, Optional] object id, [In, Optional] object tag, [In, Optional] object visible, [In, Optional] object recursive);
    }
}
