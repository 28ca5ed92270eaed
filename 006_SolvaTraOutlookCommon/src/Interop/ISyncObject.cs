using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// The SyncObject object: its members and its events.
    /// </summary>
    [ComImport]
    [Guid("00063083-0000-0000-C000-000000000046")]
    public interface ISyncObject : ISyncObjectInterface, ISyncObjectEventsEvent
    {
    }
}
