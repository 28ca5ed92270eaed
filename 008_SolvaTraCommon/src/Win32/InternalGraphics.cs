/*
 * Keeps a memory device context with a selected bitmap and copies a source device context into it
 * with a stored raster operation. ResetDC rebuilds the pair only when none exists or the size
 * changed. For example, 100×50 followed by 100×50 again reuses the pair, while a later 120×50
 * recreates it; UpdateDC then repeats the copy.
 */
using System;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// An off-screen device context of a window's size, filled from a source device context.
    /// </summary>
    public class InternalGraphics : IDisposable
    {
        private IntPtr _bitmap;
        private int _width;
        private int _height;
        /// <summary>
        /// Raster operation used for every copy; ResetDC replaces it even when the bitmap is
        /// reused.
        /// </summary>
        private int _rop = Gdi32.SRCCOPY;

        public IntPtr DC { get; private set; }

        public IntPtr ResetDC(IntPtr windowHandle, IntPtr sourceDC, int width, int height, int rop)
        {
            if (DC == IntPtr.Zero || width != _width || height != _height)
            {
                Release();
                DC = Gdi32.CreateCompatibleDC(sourceDC);
                _bitmap = Gdi32.CreateCompatibleBitmap(sourceDC, width, height);
                Gdi32.SelectObject(DC, _bitmap);
                _width = width;
                _height = height;
            }
            _rop = rop;
            UpdateDC(sourceDC);
            return DC;
        }

        public void UpdateDC(IntPtr sourceDC)
        {
            // Before the first ResetDC, or after Dispose, there is nothing to copy into.
            if (DC != IntPtr.Zero)
            {
                Gdi32.BitBlt(DC, 0, 0, _width, _height, sourceDC, 0, 0, _rop);
            }
        }

        public void Dispose()
        {
            Release();
        }

        private void Release()
        {
            if (DC != IntPtr.Zero)
            {
                Gdi32.DeleteDC(DC);
                DC = IntPtr.Zero;
            }
            if (_bitmap != IntPtr.Zero)
            {
                Gdi32.DeleteObject(_bitmap);
                _bitmap = IntPtr.Zero;
            }
        }
    }
}
