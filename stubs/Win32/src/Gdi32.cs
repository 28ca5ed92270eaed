// Stand-in for the gdi32 calls (device contexts, bitmaps, regions, BitBlt), done over
// System.Drawing: a handle names a Graphics/Bitmap/Region object held in this process.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SolvaTra.Common.Win32
{
    public static class Gdi32
    {
        public const int SRCCOPY = 0x00CC0020;
        private const int ERROR = 0;
        private const int NULLREGION = 1;
        private const int SIMPLEREGION = 2;
        private const int COMPLEXREGION = 3;

        private sealed class DeviceContext : IDisposable
        {
            public Bitmap Bitmap;
            public Graphics Graphics;

            public void Dispose()
            {
                if (Graphics != null)
                {
                    Graphics.Dispose();
                }
            }
        }

        private static readonly Dictionary<IntPtr, object> _objects = new Dictionary<IntPtr, object>();
        private static readonly object _lock = new object();
        private static long _nextHandle = 0x20000;

        internal static event Func<IntPtr, int, int, int, int, IntPtr, int, int, int, bool> BitBltHook;

        public static IntPtr CreateCompatibleDC(IntPtr hdc)
        {
            // Windows starts a memory DC with a one-pixel monochrome bitmap; here the 1×1 bitmap
            // is 32-bit colour, and hdc is ignored.
            var bitmap = new Bitmap(1, 1);
            return Add(new DeviceContext { Bitmap = bitmap, Graphics = Graphics.FromImage(bitmap) });
        }

        public static IntPtr CreateCompatibleBitmap(IntPtr hdc, int cx, int cy)
        {
            // hdc is ignored and the bitmap is always 32-bit colour; a zero size gives a 1×1
            // colour bitmap, where Windows returns a 1×1 monochrome one.
            return Add(new Bitmap(Math.Max(cx, 1), Math.Max(cy, 1)));
        }

        public static IntPtr SelectObject(IntPtr hdc, IntPtr h)
        {
            var dc = Get<DeviceContext>(hdc);
            object obj = Get<object>(h);
            if (dc == null || obj == null)
            {
                return IntPtr.Zero;
            }

            var bitmap = obj as Bitmap;
            if (bitmap != null)
            {
                IntPtr previous = FindHandle(dc.Bitmap);
                if (dc.Graphics != null)
                {
                    dc.Graphics.Dispose();
                }
                dc.Bitmap = bitmap;
                dc.Graphics = Graphics.FromImage(bitmap);
                return previous;
            }

            var region = obj as Region;
            if (region != null)
            {
                SelectClipRgn(hdc, h);
                // Windows returns the type of the selected region; this stub always reports
                // SIMPLEREGION, even for an empty or complex region. Objects other than bitmaps
                // and regions, such as pens, brushes and fonts, select nothing and give zero.
                return new IntPtr(SIMPLEREGION);
            }
            return IntPtr.Zero;
        }

        public static bool DeleteDC(IntPtr hdc)
        {
            var dc = Get<DeviceContext>(hdc);
            if (dc == null)
            {
                return false;
            }
            Remove(hdc);
            dc.Dispose();
            return true;
        }

        public static bool DeleteObject(IntPtr hObject)
        {
            var obj = Get<object>(hObject) as IDisposable;
            if (obj == null || obj is DeviceContext)
            {
                return false;
            }
            Remove(hObject);
            obj.Dispose();
            return true;
        }

        public static IntPtr CreateRectRgnIndirect(ref Rect lprc)
        {
            return Add(new Region(Rectangle.FromLTRB(lprc.Left, lprc.Top, lprc.Right, lprc.Bottom)));
        }

        public static int CombineRgn(IntPtr hrgnDest, IntPtr hrgnSrc1, IntPtr hrgnSrc2, CombinerRgn fnCombineMode)
        {
            var dest = Get<Region>(hrgnDest);
            var src1 = Get<Region>(hrgnSrc1);
            var src2 = Get<Region>(hrgnSrc2);
            if (dest == null || src1 == null || (src2 == null && fnCombineMode != CombinerRgn.RGN_COPY))
            {
                return ERROR;
            }

            Region result = src1.Clone();
            switch (fnCombineMode)
            {
                case CombinerRgn.RGN_AND:
                    result.Intersect(src2);
                    break;
                case CombinerRgn.RGN_OR:
                    result.Union(src2);
                    break;
                case CombinerRgn.RGN_XOR:
                    result.Xor(src2);
                    break;
                case CombinerRgn.RGN_DIFF:
                    result.Exclude(src2);
                    break;
            }
            lock (_lock)
            {
                _objects[hrgnDest] = result;
            }
            if (!ReferenceEquals(dest, src1) && !ReferenceEquals(dest, src2))
            {
                dest.Dispose();
            }
            return GetRegionType(result);
        }

        public static int SelectClipRgn(IntPtr hdc, IntPtr hrgn)
        {
            var dc = Get<DeviceContext>(hdc);
            if (dc == null || dc.Graphics == null)
            {
                return ERROR;
            }
            if (hrgn == IntPtr.Zero)
            {
                dc.Graphics.ResetClip();
                return SIMPLEREGION;
            }
            var region = Get<Region>(hrgn);
            if (region == null)
            {
                return ERROR;
            }
            dc.Graphics.Clip = region.Clone();
            return GetRegionType(region);
        }

        public static bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop)
        {
            var hook = BitBltHook;
            if (hook != null)
            {
                return hook(hdc, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
            }
            return BitBltCore(hdc, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
        }

        internal static bool BitBltCore(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop)
        {
            var dest = Get<DeviceContext>(hdc);
            var src = Get<DeviceContext>(hdcSrc);
            // Only SRCCOPY is carried out; any other raster operation fails here, where Windows
            // applies it.
            if (dest == null || dest.Graphics == null || src == null || src.Bitmap == null || dwRop != SRCCOPY)
            {
                return false;
            }
            dest.Graphics.DrawImage(src.Bitmap, new Rectangle(nXDest, nYDest, nWidth, nHeight), new Rectangle(nXSrc, nYSrc, nWidth, nHeight), GraphicsUnit.Pixel);
            return true;
        }

        private static int GetRegionType(Region region)
        {
            using (var bitmap = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                if (region.IsEmpty(graphics))
                {
                    return NULLREGION;
                }
                return region.GetRegionScans(new System.Drawing.Drawing2D.Matrix()).Length > 1 ? COMPLEXREGION : SIMPLEREGION;
            }
        }

        private static IntPtr Add(object obj)
        {
            lock (_lock)
            {
                var handle = new IntPtr(_nextHandle++);
                _objects[handle] = obj;
                return handle;
            }
        }

        private static void Remove(IntPtr handle)
        {
            lock (_lock)
            {
                _objects.Remove(handle);
            }
        }

        private static T Get<T>(IntPtr handle) where T : class
        {
            lock (_lock)
            {
                object obj;
                return _objects.TryGetValue(handle, out obj) ? obj as T : null;
            }
        }

        private static IntPtr FindHandle(object obj)
        {
            lock (_lock)
            {
                foreach (KeyValuePair<IntPtr, object> pair in _objects)
                {
                    if (ReferenceEquals(pair.Value, obj))
                    {
                        return pair.Key;
                    }
                }
            }
            return IntPtr.Zero;
        }
    }
}
