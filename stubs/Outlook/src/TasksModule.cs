// Stands in for the mail client's object model: the tasks module of the navigation pane.
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The tasks module: one navigation group, "My Tasks", holding every task folder of the stores.
    /// </summary>
    public sealed class TasksModule : ClientObject, INavigationModule, ITasksModule
    {
        private readonly NavigationModules _modules;

        internal TasksModule(OutlookApplication application, NavigationModules modules)
            : base(application)
        {
            _modules = modules;
        }

        public OlNavigationModuleType NavigationModuleType
        {
            get { return OlNavigationModuleType.olModuleTasks; }
        }

        public string Name
        {
            get { return "Tasks"; }
        }

        public INavigationGroups NavigationGroups
        {
            get { return new NavigationGroups(Application, this); }
        }

        /// <summary>
        /// Position is fixed at 1 and Visible at true here, and setting either throws, unlike
        /// Outlook, where both can be set.
        /// </summary>
        public int Position
        {
            get { return 1; }
            set { throw NotSupported("Position"); }
        }

        public bool Visible
        {
            get { return true; }
            set { throw NotSupported("Visible"); }
        }

        IApplication INavigationModule.Application { get { return Application; } }
        OlObjectClass INavigationModule.Class { get { throw NotSupported("Class"); } }
        INameSpace INavigationModule.Session { get { return Session; } }
        object INavigationModule.Parent { get { return _modules; } }
        IApplication ITasksModule.Application { get { return Application; } }
        OlObjectClass ITasksModule.Class { get { throw NotSupported("Class"); } }
        INameSpace ITasksModule.Session { get { return Session; } }
        object ITasksModule.Parent { get { return _modules; } }
    }
}
