// Stands in for the mail client's object model: a navigation group of the tasks module.
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// A group listing every task folder (a folder under a store's top-level "Tasks") of every store.
    /// </summary>
    public sealed class NavigationGroup : ClientObject, INavigationGroup
    {
        private readonly NavigationGroups _groups;

        internal NavigationGroup(OutlookApplication application, NavigationGroups groups, string name)
            : base(application)
        {
            _groups = groups;
            Name = name;
        }

        public string Name { get; set; }

        public INavigationFolders NavigationFolders
        {
            get { return new NavigationFolders(Application, this); }
        }

        public OlGroupType GroupType
        {
            get { return OlGroupType.olMyFoldersGroup; }
        }

        public int Position
        {
            get { return 1; }
            set { throw NotSupported("Position"); }
        }

        IApplication INavigationGroup.Application { get { return Application; } }
        OlObjectClass INavigationGroup.Class { get { throw NotSupported("Class"); } }
        INameSpace INavigationGroup.Session { get { return Session; } }
        object INavigationGroup.Parent { get { return _groups; } }
    }
}
