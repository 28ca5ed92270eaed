// Stands in for the mail client's object model: the collection of explorer windows.
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookExplorers : ClientWindows<OutlookExplorer, ExplorerWindow>, IExplorers
    {
        internal OutlookExplorers(OutlookApplication application)
            : base(application)
        {
        }

        /// <summary>
        /// Raised for every explorer opened after the client's start-up (not for the first one,
        /// as in the client).
        /// </summary>
        public event NewExplorerEventHandler NewExplorer;

        public OlObjectClass Class
        {
            get { return OlObjectClass.olExplorers; }
        }

        public IExplorer this[object index]
        {
            get { return OpenAt(index); }
        }

        IApplication IExplorersInterface.Application
        {
            get { return Application; }
        }

        INameSpace IExplorersInterface.Session
        {
            get { return Session; }
        }

        /// <summary>
        /// A new explorer on the folder, not shown until Display.
        /// </summary>
        public IExplorer Add(object folder, OlFolderDisplayMode displayMode)
        {
            return Open((OutlookFolder)folder, true);
        }

        /// <summary>
        /// The start-up explorer: NewExplorer is not raised for it.
        /// </summary>
        public OutlookExplorer OpenStartupExplorer(OutlookFolder folder)
        {
            return Open(folder, false);
        }

        private OutlookExplorer Open(OutlookFolder folder, bool raiseNewExplorer)
        {
            var explorer = Track(new OutlookExplorer(Application, folder));
            if (raiseNewExplorer)
            {
                NewExplorer?.Invoke(explorer);
            }
            return explorer;
        }
    }
}
