/*
 * IDispatch picture interface used for command bar buttons; PictureDisp implements it over a
 * Bitmap.
 */
using System;
using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    [ComImport, Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPictureDisp
    {
        [DispId(0)]
        int Handle { get; }

        [DispId(2)]
        int hPal { get; }

        [DispId(3)]
        short Type { get; }

        [DispId(4)]
        int Width { get; }

        [DispId(5)]
        int Height { get; }
    }
}
