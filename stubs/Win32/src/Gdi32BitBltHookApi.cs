// Stand-in for an API hook on gdi32!BitBlt: while an instance lives, every Gdi32.BitBlt call of
// this process goes to its BitBltCall handler, which can reach the original through CallBaseBitBlt.
using System;

namespace SolvaTra.Common.Win32
{
    public sealed class Gdi32BitBltHookApi : IDisposable
    {
        public delegate bool BitBltDelegate(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

        private bool _installed;

        public event BitBltDelegate BitBltCall;

        public Gdi32BitBltHookApi()
        {
            Gdi32.BitBltHook += OnBitBlt;
            _installed = true;
        }

        public bool CallBaseBitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop)
        {
            return Gdi32.BitBltCore(hdc, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
        }

        public void Dispose()
        {
            if (_installed)
            {
                Gdi32.BitBltHook -= OnBitBlt;
                _installed = false;
            }
        }

        private bool OnBitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop)
        {
            BitBltDelegate handler = BitBltCall;
            if (handler != null)
            {
                return handler(hdc, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
            }
            return CallBaseBitBlt(hdc, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
        }
    }
}
