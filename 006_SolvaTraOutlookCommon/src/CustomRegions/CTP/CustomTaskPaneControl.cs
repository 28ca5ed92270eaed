namespace SolvaTra.Outlook.Common.CustomRegions.CTP
{
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// Custom Task Pane Control
    /// </summary>
    [Guid("5FAF15AF-6680-4894-916E-27B77C78E59B")]
    [ComVisible(true)]
    [ProgId("OutlookCommon.CustomTaskPaneControl")]
    public class CustomTaskPaneControl : Control
    {
    }
}
