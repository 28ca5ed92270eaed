// Stands in for the mail client's object model: the modules of the navigation pane.
using System.Collections;
using System.Runtime.InteropServices;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The modules of the navigation pane: the tasks module only; asking for another one fails as
    /// for a module the client does not have.
    /// </summary>
    public sealed class NavigationModules : ClientObject, INavigationModules
    {
        private readonly NavigationPane _pane;
        private readonly TasksModule _tasks;

        internal NavigationModules(OutlookApplication application, NavigationPane pane)
            : base(application)
        {
            _pane = pane;
            _tasks = new TasksModule(application, this);
        }

        public int Count
        {
            get { return 1; }
        }

        public INavigationModule this[object index]
        {
            get { return GetNavigationModule(OlNavigationModuleType.olModuleTasks); }
        }

        public INavigationModule GetNavigationModule(OlNavigationModuleType moduleType)
        {
            if (moduleType != OlNavigationModuleType.olModuleTasks)
            {
                throw new COMException("The stand-in client has no navigation module " + moduleType, unchecked((int)0x8004010F));
            }

            return _tasks;
        }

        public IEnumerator GetEnumerator()
        {
            return new object[] { _tasks }.GetEnumerator();
        }

        IApplication INavigationModules.Application { get { return Application; } }
        OlObjectClass INavigationModules.Class { get { throw NotSupported("Class"); } }
        INameSpace INavigationModules.Session { get { return Session; } }
        object INavigationModules.Parent { get { return _pane; } }
    }
}
