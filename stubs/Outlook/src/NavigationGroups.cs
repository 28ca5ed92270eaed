// Stands in for the mail client's object model: the navigation groups of the tasks module.
using System.Collections;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The groups of the tasks module: "My Tasks" only.
    /// </summary>
    public sealed class NavigationGroups : ClientObject, INavigationGroups
    {
        private readonly TasksModule _module;
        private readonly NavigationGroup _myTasks;

        internal NavigationGroups(OutlookApplication application, TasksModule module)
            : base(application)
        {
            _module = module;
            _myTasks = new NavigationGroup(application, this, "My Tasks");
        }

        public int Count
        {
            get { return 1; }
        }

        public INavigationGroup this[object index]
        {
            // Any index gives My Tasks, and GetDefaultNavigationGroup ignores its argument. The
            // client looks groups up by number or by name.
            get { return _myTasks; }
        }

        public INavigationGroup GetDefaultNavigationGroup(OlGroupType defaultFolderGroup)
        {
            return _myTasks;
        }

        public IEnumerator GetEnumerator()
        {
            return new object[] { _myTasks }.GetEnumerator();
        }

        IApplication INavigationGroups.Application { get { return Application; } }
        OlObjectClass INavigationGroups.Class { get { throw NotSupported("Class"); } }
        INameSpace INavigationGroups.Session { get { return Session; } }
        object INavigationGroups.Parent { get { return _module; } }
        INavigationGroup INavigationGroups.Create(string groupDisplayName) { throw NotSupported("Create"); }
        void INavigationGroups.Delete(INavigationGroup group) { throw NotSupported("Delete"); }
    }
}
