// Stands in for the mail client's object model: the navigation pane of an explorer (its modules).
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The navigation pane; of its modules only the tasks module exists.
    /// </summary>
    public sealed class NavigationPane : ClientObject, INavigationPane
    {
        private readonly NavigationModules _modules;

        internal NavigationPane(OutlookApplication application)
            : base(application)
        {
            _modules = new NavigationModules(application, this);
        }

        public INavigationModules Modules
        {
            get { return _modules; }
        }

        IApplication INavigationPane.Application { get { return Application; } }
        OlObjectClass INavigationPane.Class { get { throw NotSupported("Class"); } }
        INameSpace INavigationPane.Session { get { return Session; } }
        object INavigationPane.Parent { get { throw NotSupported("Parent"); } }
        bool INavigationPane.IsCollapsed { get { return false; } set { throw NotSupported("IsCollapsed"); } }
        INavigationModule INavigationPane.CurrentModule { get { throw NotSupported("CurrentModule"); } set { throw NotSupported("CurrentModule"); } }
        int INavigationPane.DisplayedModuleCount { get { return 1; } set { throw NotSupported("DisplayedModuleCount"); } }
    }
}
