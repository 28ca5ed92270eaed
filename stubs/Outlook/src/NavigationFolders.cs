// Stands in for the mail client's object model: the folders of a navigation group.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The task folders of all stores, in store order, each followed by its sub-folders.
    /// </summary>
    public sealed class NavigationFolders : ClientObject, INavigationFolders
    {
        private readonly NavigationGroup _group;
        private readonly List<NavigationFolder> _folders;

        internal NavigationFolders(OutlookApplication application, NavigationGroup group)
            : base(application)
        {
            _group = group;
            RDOStores stores = Session.Rdo.Stores;
            _folders = Enumerable.Range(1, stores.Count)
                                 .SelectMany(i => TaskFolders(stores[i].IPMRootFolder))
                                 .Select(f => new NavigationFolder(application, this, new OutlookFolder(application, f)))
                                 .ToList();
        }

        public int Count
        {
            get { return _folders.Count; }
        }

        /// <summary>
        /// 1-based, as the client's collections are.
        /// </summary>
        public INavigationFolder this[object index]
        {
            // Only a number is accepted, and an index out of range throws the list's own
            // exception. The client also takes a folder's display name here.
            get { return _folders[System.Convert.ToInt32(index) - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return _folders.GetEnumerator();
        }

        private static IEnumerable<RDOFolder> TaskFolders(RDOFolder folder)
        {
            RDOFolders children = folder.Folders;
            for (int i = 1; i <= children.Count; i++)
            {
                RDOFolder child = children[i];
                if (child.DefaultItemType == (int)rdoItemType.olTaskItem)
                {
                    yield return child;
                }

                foreach (RDOFolder below in TaskFolders(child))
                {
                    yield return below;
                }
            }
        }

        IApplication INavigationFolders.Application { get { return Application; } }
        OlObjectClass INavigationFolders.Class { get { throw NotSupported("Class"); } }
        INameSpace INavigationFolders.Session { get { return Session; } }
        object INavigationFolders.Parent { get { return _group; } }
        /// <summary>
        /// Add and Remove throw here, where the client adds a folder to the group or removes it.
        /// </summary>
        INavigationFolder INavigationFolders.Add(IMAPIFolder folder) { throw NotSupported("Add"); }
        void INavigationFolders.Remove(INavigationFolder removableFolder) { throw NotSupported("Remove"); }
    }
}
