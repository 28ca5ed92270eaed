using Office.Common.Interop.CTP;

namespace Office.Common
{
    /// <summary>
    /// Gives the task pane factory the host handed to the add-in; null until the host has done so.
    /// </summary>
    public interface ICustomTaskPaneProvider
    {
        ICTPFactory CtpFactoryInstance { get; }
    }
}
