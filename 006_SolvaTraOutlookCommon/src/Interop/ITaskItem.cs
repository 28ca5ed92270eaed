using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// The TaskItem object: its members and its events.
    /// </summary>
    [ComImport]
    [Guid("00063035-0000-0000-C000-000000000046")]
    public interface ITaskItem : ITaskItemInterface, IItemEventsEvent
    {
    }
}
