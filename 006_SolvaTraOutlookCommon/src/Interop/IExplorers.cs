using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// The Explorers object: its members and its events.
    /// </summary>
    [ComImport]
    [Guid("0006300A-0000-0000-C000-000000000046")]
    public interface IExplorers : IExplorersInterface, IExplorersEventsEvent
    {
    }
}
