// Stands in for the mail client's object model: the ids of the events it raises.
using System;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// Event interfaces and DispIds as the client's type library gives them.
    /// </summary>
    public static class ClientEvents
    {
        public static readonly Guid ApplicationEvents = new Guid("0006302C-0000-0000-C000-000000000046");
        public static readonly Guid ExplorerEvents = new Guid("0006300F-0000-0000-C000-000000000046");
        public static readonly Guid InspectorEvents = new Guid("0006302A-0000-0000-C000-000000000046");

        public const int Activate = 0xF001;
        public const int FolderSwitch = 0xF002;
        public const int BeforeFolderSwitch = 0xF003;
        public const int ViewSwitch = 0xF004;
        public const int BeforeViewSwitch = 0xF005;
        public const int Deactivate = 0xF006;
        public const int SelectionChange = 0xF007;
        public const int Close = 0xF008;

        public const int ItemSend = 0xF002;
        public const int Startup = 0xF006;
        public const int Quit = 0xF007;
        public const int ItemContextMenuDisplay = 0xFB41;
        public const int FolderContextMenuDisplay = 0xFB42;
    }
}
