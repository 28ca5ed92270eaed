// Stands in for the mail client's object model: the members of OutlookExplorer the add-in never calls.
using System;
using System.Collections;
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookExplorer
    {
        /// <summary>
        /// Each of these throws in this stub, unlike Outlook, where they are working members of the
        /// explorer.
        /// </summary>
        ICommandBars IExplorer.CommandBars { get { throw NotSupported("CommandBars"); } }
        IPanes IExplorer.Panes { get { throw NotSupported("Panes"); } }
        object IExplorer.Views { get { throw NotSupported("Views"); } }
        object IExplorer.HTMLDocument { get { throw NotSupported("HTMLDocument"); } }
        void IExplorer.SelectFolder(IMAPIFolder folder) { throw NotSupported("SelectFolder"); }
        void IExplorer.DeselectFolder(IMAPIFolder folder) { throw NotSupported("DeselectFolder"); }
        bool IExplorer.IsFolderSelected(IMAPIFolder folder) { throw NotSupported("IsFolderSelected"); }
    }
}
