// Stands in for the mail client's object model: a folder's sub-folders (or the stores' top folders).
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookFolders : ClientObject, IFolders
    {
        private readonly object _parent;
        private readonly Func<List<RDOFolder>> _list;
        private readonly RDOFolder _parentFolder;
        private int _position;

        internal OutlookFolders(OutlookApplication application, object parent, Func<List<RDOFolder>> list, RDOFolder parentFolder)
            : base(application)
        {
            _parent = parent;
            _list = list;
            _parentFolder = parentFolder;
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olFolders; }
        }

        public object Parent
        {
            get { return _parent; }
        }

        public int Count
        {
            get { return _list().Count; }
        }

        IApplication IFolders.Application
        {
            get { return Application; }
        }

        INameSpace IFolders.Session
        {
            get { return Session; }
        }

        /// <summary>
        /// By 1-based position or by name.
        /// </summary>
        public IMAPIFolder Item(object index)
        {
            List<RDOFolder> folders = _list();
            var name = index as string;
            RDOFolder folder = name != null
                ? folders.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
                : Convert.ToInt32(index) >= 1 && Convert.ToInt32(index) <= folders.Count ? folders[Convert.ToInt32(index) - 1] : null;
            if (folder == null)
            {
                throw new System.Runtime.InteropServices.COMException("The folder does not exist: " + index, unchecked((int)0x8004010F));
            }
            return new OutlookFolder(Application, folder);
        }

        public IMAPIFolder Add(string name, object type)
        {
            if (_parentFolder == null)
            {
                throw NotSupported("Add");
            }
            return new OutlookFolder(Application, _parentFolder.Folders.Add(name, type));
        }

        public IMAPIFolder GetFirst()
        {
            _position = 0;
            return GetNext();
        }

        public IMAPIFolder GetLast()
        {
            _position = Count + 1;
            return GetPrevious();
        }

        public IMAPIFolder GetNext()
        {
            List<RDOFolder> folders = _list();
            _position = Math.Min(_position + 1, folders.Count + 1);
            return _position <= folders.Count ? new OutlookFolder(Application, folders[_position - 1]) : null;
        }

        public IMAPIFolder GetPrevious()
        {
            List<RDOFolder> folders = _list();
            _position = Math.Max(_position - 1, 0);
            return _position >= 1 ? new OutlookFolder(Application, folders[_position - 1]) : null;
        }
    }
}
