// Stands in for the mail client's object model: the view an explorer shows its folder in.
using System;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The current view of an explorer. Applying it reads the folder again and, as the client does
    /// when it shows a folder, selects the first item when nothing is selected.
    /// </summary>
    public sealed class OutlookView : ClientObject, IView
    {
        private readonly OutlookExplorer _explorer;

        internal OutlookView(OutlookApplication application, OutlookExplorer explorer)
            : base(application)
        {
            _explorer = explorer;
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olView; }
        }

        public object Parent
        {
            get { return _explorer; }
        }

        IApplication IView.Application
        {
            get { return Application; }
        }

        INameSpace IView.Session
        {
            get { return Session; }
        }

        public string Name
        {
            get { return "Messages"; }
            set { throw NotSupported("Name"); }
        }

        public string XML { get; set; }

        public void Apply()
        {
            var list = _explorer.Window.ItemList;
            _explorer.Window.ShowItems(null);
            if (list.SelectedItems.Count == 0 && list.Items.Count > 0)
            {
                list.Items[0].Selected = true;
            }
        }

        public void Save()
        {
        }

        IView IView.Copy(string name, OlViewSaveOption saveOption) { throw NotSupported("Copy"); }
        void IView.Delete() { throw NotSupported("Delete"); }
        void IView.Reset() { throw NotSupported("Reset"); }
        string IView.Language { get { throw NotSupported("Language"); } set { throw NotSupported("Language"); } }
        bool IView.LockUserChanges { get { throw NotSupported("LockUserChanges"); } set { throw NotSupported("LockUserChanges"); } }
        OlViewSaveOption IView.SaveOption { get { throw NotSupported("SaveOption"); } }
        bool IView.Standard { get { throw NotSupported("Standard"); } }
        OlViewType IView.ViewType { get { throw NotSupported("ViewType"); } }
        void IView.GoToDate(DateTime date) { throw NotSupported("GoToDate"); }
        string IView.Filter { get { throw NotSupported("Filter"); } set { throw NotSupported("Filter"); } }
    }
}
