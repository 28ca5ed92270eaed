// Stand-in for the dwmapi desktop composition query. The X11 desktop this runs on has no desktop
// window manager composition in the Windows sense, so composition is reported as off.
namespace SolvaTra.Common.Win32
{
    public static class Dwmapi
    {
        public static int DwmIsCompositionEnabled(out bool enabled)
        {
            enabled = false;
            return 0;
        }
    }
}
