using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.CustomRegions.Handlers;

namespace SolvaTra.Outlook.Common.CustomRegions
{
    /// <summary>
    /// Fix Gdi32.BitBlt rendering for Outlook 2010 SUPERGRID controls
    /// Use Gdi32 rendering hooking to restore control rendering
    /// </summary>
    internal sealed class Gdi32RenderingFixHandler : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly CustomRegionsManager _CustomRegionsManager;

        private readonly InternalGraphics _InternalGraphics;
        private readonly Gdi32BitBltHookApi _GdiHook;

        /// <summary>
        /// Create instance
        /// </summary>
        /// <param name="customRegionsManager">CustomRegionsManager</param>
        public Gdi32RenderingFixHandler(CustomRegionsManager customRegionsManager)
        {
            ArgChecker.AssertArgNotNull(customRegionsManager, "customRegionsManager");

            _CustomRegionsManager = customRegionsManager;

            Log.Info("Create graphics...");
            _InternalGraphics = new InternalGraphics();

            Log.Info("Create GDI hook...");
            _GdiHook = new Gdi32BitBltHookApi();
            _GdiHook.BitBltCall += GdiHookBitBlt;
        }

        /// <summary>
        /// Check if this Gdi32 rendering fix is required, return true if required, false otherwise
        /// </summary>
        /// <param name="customRegion">Custom region location</param>
        public static Boolean IsFixRequired(CustomExplorerRegionLocation customRegion)
        {
            // Only Office version 14 needs the hook; every other version draws these locations
            // without it.
            return SolvaTraContext.Context.OfficeVersion == 14 &&
                   (customRegion == CustomExplorerRegionLocation.ReadingPane ||
                    customRegion == CustomExplorerRegionLocation.TableView ||
                    customRegion == CustomExplorerRegionLocation.TopTableView);
        }

        /// <summary>
        /// Release resources
        /// </summary>
        public void Dispose()
        {
            Log.Info("Dispose...");
            if (_InternalGraphics != null)
            {
                _InternalGraphics.SafeDispose(true);
            }
            if (_GdiHook != null)
            {
                _GdiHook.SafeDispose(true);
            }
        }

        /// <summary>
        /// Hook callback for every BitBlt in the process. Only copies whose target window carries a
        /// handler needing the fix are redirected; all others pass straight to the original BitBlt.
        /// </summary>
        private Boolean GdiHookBitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop)
        {
            // Get the hdc's window
            IntPtr explorerHandle = User32.WindowFromDC(hdc);
            if (explorerHandle != IntPtr.Zero)
            {
                // The destination rectangle decides whether this copy covers a custom region's
                // control; partial repaints return null and fall through unchanged.
                IEnumerable<ExplorerCustomRegionHandlerBase> handlers = GetRequiredFixHandlers(explorerHandle, new Rectangle(nXDest, nYDest, nWidth, nHeight));
                if (handlers != null)
                {
                    Rect windowRect;
                    User32.GetWindowRect(explorerHandle, out windowRect);
                    // Moves the window rectangle to origin 0,0 so the region is in window-relative
                    // coordinates, the same space as the DC being drawn to.
                    User32.OffsetRect(ref windowRect, -windowRect.Left, -windowRect.Top);
                    IntPtr windowRgn = Gdi32.CreateRectRgnIndirect(ref windowRect);

                    // The copy is served from the internal graphics DC, sized to the whole window,
                    // rather than from the original source DC.
                    IntPtr newHdc = _InternalGraphics.ResetDC(explorerHandle, hdcSrc, windowRect.Right - windowRect.Left, windowRect.Bottom - windowRect.Top, dwRop);
                    // Passed by ref because the handlers carve native control areas out of the
                    // region before it is used as the clip.
                    ExecuteFixHandlersRendering(handlers, _InternalGraphics, hdcSrc, ref windowRgn);

                    // Clipping to the combined region keeps the copy from overwriting areas
                    // excluded by the handlers.
                    Gdi32.SelectClipRgn(hdc, windowRgn);
                    Boolean result = _GdiHook.CallBaseBitBlt(hdc, nXDest, nYDest, nWidth, nHeight, newHdc, nXSrc, nYSrc, dwRop);

                    // The region was created here and must be deleted on every redirected path, or
                    // each repaint leaks a GDI object.
                    Gdi32.DeleteObject(windowRgn);
                    return result;
                }
            }

            return _GdiHook.CallBaseBitBlt(hdc, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
        }

        /// <summary>
        /// Find and return explorer custom region handlers which
        /// require Gdi32 BitBlt to be hooked in order to properly render SUPERGRID areas
        /// </summary>
        /// <param name="explorerHandle">Explorer handle</param>
        /// <param name="rect">Repaint rectangle</param>
        /// <returns>The handlers if the conditions are met, null otherwise</returns>
        private IEnumerable<ExplorerCustomRegionHandlerBase> GetRequiredFixHandlers(IntPtr explorerHandle, Rectangle rect)
        {
            List<ExplorerCustomRegionHandlerBase> list = null;

            Rect explorerWindow = Win32Helper.GetWindowRect(explorerHandle);
            foreach (ExplorerCustomRegionHandlerBase handler in _CustomRegionsManager.GetCustomRegionsHandlers(explorerHandle))
            {
                if (handler.RequiresGdiHandling && handler.Control != null && handler.Control.Handle != IntPtr.Zero)
                {
                    Rect clientRect = Win32Helper.GetWindowClientRect(handler.Control.Handle, explorerWindow);
                    // The 8 pixel slack on the left lets a repaint that starts slightly inside the
                    // control still count as covering it; the other three edges must be fully
                    // covered.
                    if (rect.Left <= clientRect.Left + 8 && 
                        rect.Right >= clientRect.Right &&
                        rect.Top <= clientRect.Top && 
                        rect.Bottom >= clientRect.Bottom)
                    {
                        // The list is created lazily so that "no handler matched" is reported as
                        // null, which the caller checks for.
                        if (list == null) list = new List<ExplorerCustomRegionHandlerBase>();
                        list.Add(handler);
                    }
                }
            }

            return list;
        }

        private static void ExecuteFixHandlersRendering(IEnumerable<ExplorerCustomRegionHandlerBase> handlers, InternalGraphics graphics, IntPtr srchdc, ref IntPtr rgn)
        {
            foreach (ExplorerCustomRegionHandlerBase handler in handlers)
            {
                // Locations without a case here are skipped silently; IsFixRequired allows only
                // these three.
                switch (handler.Template.Location)
                {
                    case CustomExplorerRegionLocation.ReadingPane:
                    case CustomExplorerRegionLocation.TableView:
                        RenderReadingPaneFixHandlerRegion(handler, graphics, srchdc, rgn);
                        break;
                    case CustomExplorerRegionLocation.TopTableView:
                        RenderTableViewFixHandlerRegion(handler, graphics, srchdc, rgn);
                        break;
                }
            }
        }

        private static void RenderReadingPaneFixHandlerRegion(ExplorerCustomRegionHandlerBase handler, InternalGraphics graphics, IntPtr srchdc, IntPtr rgn)
        {
            graphics.UpdateDC(srchdc);
            ExcludeNativeRegion(handler, rgn);
        }

        private static void RenderTableViewFixHandlerRegion(ExplorerCustomRegionHandlerBase handler, InternalGraphics graphics, IntPtr srchdc, IntPtr rgn)
        {
            Rect subclassRect;
            User32.GetWindowRect(handler.SubclassHandle, out subclassRect);
            WindowInfo windowInfo;
            User32.GetWindowInfo(handler.WindowHandle, out windowInfo);
            Rect windowRect = windowInfo.rcWindow;
            Rect clientRect = windowInfo.rcClient;

            // Converts the subclass rectangle from screen coordinates to window-relative ones to
            // match the internal DC.
            User32.OffsetRect(ref subclassRect, -windowRect.Left, -windowRect.Top);
            // Width of the left non-client border, subtracted so the copy lines up with the client
            // area.
            Int32 offset = clientRect.Left - windowRect.Left;


            graphics.UpdateDC(srchdc);

            // 0x00CC0020 is SRCCOPY, a plain copy of source pixels.
            Gdi32.BitBlt(graphics.DC, 
                subclassRect.Left - offset, subclassRect.Top,
                subclassRect.Right - subclassRect.Left, subclassRect.Bottom - subclassRect.Top,
                srchdc, 
                handler.Control.Left, handler.Control.Top, 
                0x00CC0020);

            using (Bitmap bitmap = new Bitmap(handler.Control.Width, handler.Control.Height))
            {
                using (Graphics graphic = Graphics.FromImage(bitmap))
                {
                    IntPtr temphdc = graphic.GetHdc();
                    // 0x0317 is WM_PRINT; the flags make the control paint itself into the
                    // temporary bitmap DC, because its on-screen pixels are not drawn correctly.
                    User32.SendMessage(handler.Control.Handle, 0x0317, temphdc, (IntPtr)0x16);
                    // Places the control's own image directly above the subclass rectangle,
                    // shifted 8 pixels left, matching the tolerance used when selecting handlers.
                    Gdi32.BitBlt(graphics.DC, subclassRect.Left - 8, subclassRect.Top - handler.Control.Height, handler.Control.Width, handler.Control.Height, temphdc, 0, 0, 0x00CC0020);
                    // The HDC must be released before the Graphics is disposed, or GDI+ reports
                    // the object as busy.
                    graphic.ReleaseHdc(temphdc);
                }
            }
        }

        private static void ExcludeNativeRegion(ExplorerCustomRegionHandlerBase handler, IntPtr rgn)
        {
            WindowInfo windowInfo;
            User32.GetWindowInfo(handler.WindowHandle, out windowInfo);
            Rect windowRect = windowInfo.rcWindow;

            Rect subclassRect = Win32Helper.GetWindowRect(handler.Control.Handle);
            User32.OffsetRect(ref subclassRect, -windowRect.Left, -windowRect.Top);

            IntPtr nativeRgn = Gdi32.CreateRectRgnIndirect(ref subclassRect);
            // XOR removes the native control area from the clip region, provided it lies inside
            // the region; an area outside it would be added instead.
            Gdi32.CombineRgn(rgn, rgn, nativeRgn, CombinerRgn.RGN_XOR);
            Gdi32.DeleteObject(nativeRgn);
        }
    }
}
