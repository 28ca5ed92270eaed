// Stands in for the mail client's object model: the collection of explorer windows.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookExplorers : ClientObject, IExplorers
    {
        private readonly List<OutlookExplorer> _explorers = new List<OutlookExplorer>();

        internal OutlookExplorers(OutlookApplication application)
            : base(application)
        {
        }

        /// <summary>
        /// Raised for every explorer opened after the client's start-up (not for the first one,
        /// as in the client).
        /// </summary>
        public event NewExplorerEventHandler NewExplorer;

        public IEnumerable<OutlookExplorer> OpenExplorers
        {
            get { return _explorers.Where(e => e.IsOpen); }
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olExplorers; }
        }

        public object Parent
        {
            get { return Application; }
        }

        public int Count
        {
            get { return OpenExplorers.Count(); }
        }

        public IExplorer this[object index]
        {
            get { return OpenExplorers.ElementAt(System.Convert.ToInt32(index) - 1); }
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

        public IEnumerator GetEnumerator()
        {
            return OpenExplorers.ToList().GetEnumerator();
        }

        private OutlookExplorer Open(OutlookFolder folder, bool raiseNewExplorer)
        {
            var explorer = new OutlookExplorer(Application, folder);
            _explorers.Add(explorer);
            if (raiseNewExplorer)
            {
                NewExplorer?.Invoke(explorer);
            }
            return explorer;
        }
    }
}
