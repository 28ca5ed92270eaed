// Stands in for the mail client's object model: a folder shown in a navigation group.
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed class NavigationFolder : ClientObject, INavigationFolder
    {
        private readonly NavigationFolders _folders;
        private readonly OutlookFolder _folder;

        internal NavigationFolder(OutlookApplication application, NavigationFolders folders, OutlookFolder folder)
            : base(application)
        {
            _folders = folders;
            _folder = folder;
        }

        public IMAPIFolder Folder
        {
            get { return _folder; }
        }

        public string DisplayName
        {
            get { return _folder.Name; }
        }

        IApplication INavigationFolder.Application { get { return Application; } }
        OlObjectClass INavigationFolder.Class { get { throw NotSupported("Class"); } }
        INameSpace INavigationFolder.Session { get { return Session; } }
        object INavigationFolder.Parent { get { return _folders; } }
        /// <summary>
        /// IsSelected and IsSideBySide always read false and throw when set. In the client they
        /// report and change whether the folder is selected or shown side by side.
        /// </summary>
        bool INavigationFolder.IsSelected { get { return false; } set { throw NotSupported("IsSelected"); } }
        bool INavigationFolder.IsSideBySide { get { return false; } set { throw NotSupported("IsSideBySide"); } }
        int INavigationFolder.Position { get { throw NotSupported("Position"); } set { throw NotSupported("Position"); } }
        bool INavigationFolder.IsRemovable { get { return false; } }
    }
}
