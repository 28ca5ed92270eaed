// Stands in for the mail client's object model: an inspector (item) window.
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookInspector : ClientWindowObject<InspectorWindow>, IInspector
    {
        private readonly object _currentItem;

        /// <summary>
        /// An inspector on a mail item, or on another item (currentItem) whose message that mail item holds.
        /// </summary>
        internal OutlookInspector(OutlookApplication application, OutlookMailItem item, object currentItem = null)
            : base(application, ClientEvents.InspectorEvents)
        {
            Item = item;
            _currentItem = currentItem;
            Window = new InspectorWindow(this);
        }

        public OutlookMailItem Item { get; private set; }

        public ICommandBars CommandBars
        {
            get { return new InspectorCommandBars(this); }
        }

        public object WordEditor
        {
            get { return Window.Word; }
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olInspector; }
        }

        public object CurrentItem
        {
            get { return _currentItem ?? Item; }
        }

        /// <summary>
        /// The stand-in edits plain text.
        /// </summary>
        public OlEditorType EditorType
        {
            get { return OlEditorType.olEditorText; }
        }

        IApplication IInspector.Application
        {
            get { return Application; }
        }

        INameSpace IInspector.Session
        {
            get { return Session; }
        }

        public bool IsWordMail()
        {
            return false;
        }

        public void Display(object modal)
        {
            if (modal is bool && (bool)modal)
            {
                Window.ShowDialog();
            }
            else
            {
                Window.Show();
            }
        }

        /// <summary>
        /// Closes the window; olSave saves the item first.
        /// </summary>
        public void Close(OlInspectorClose saveMode)
        {
            if (saveMode == OlInspectorClose.olSave)
            {
                Window.SaveEdits();
                Item.Save();
            }
            Window.Close();
        }
    }
}
