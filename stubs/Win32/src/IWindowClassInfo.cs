// Part of the stand-in for the Windows window manager: a Windows Forms control that plays a native
// window of another program (the stand-in mail client's panes) implements this to carry the
// window class name and control id that user32 would report for it.
namespace SolvaTra.Common.Win32
{
    public interface IWindowClassInfo
    {
        string ClassName { get; }

        int ControlId { get; }
    }
}
