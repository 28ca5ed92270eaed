// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SolvatraRedLib
{
    /// <summary>The sub-folders of a folder, 1-based or by name (null for an unknown name).</summary>
    public sealed class RDOFolders
    {
        private readonly RDOFolder _parent;
        private readonly List<string> _directories;

        internal RDOFolders(RDOFolder parent)
        {
            _parent = parent;
            _directories = Directory.Exists(parent.DirectoryPath)
                ? Directory.GetDirectories(parent.DirectoryPath)
                    .Where(d => !LocalStore.IsHiddenName(Path.GetFileName(d)))
                    .OrderBy(d => d, StringComparer.Ordinal)
                    .ToList()
                : new List<string>();
        }

        public int Count
        {
            get { return _directories.Count; }
        }

        [IndexerName("Default")]
        public RDOFolder this[object index]
        {
            get
            {
                var name = index as string;
                if (name != null)
                {
                    var directory = _directories.FirstOrDefault(d => string.Equals(Path.GetFileName(d), name, StringComparison.OrdinalIgnoreCase));
                    return directory == null ? null : RDOFolder.Open(_parent.Session, _parent.LocalStore, directory);
                }
                int position = Convert.ToInt32(index);
                if (position < 1 || position > _directories.Count)
                {
                    throw MapiErrors.NotFound("folder " + position);
                }
                return RDOFolder.Open(_parent.Session, _parent.LocalStore, _directories[position - 1]);
            }
        }

        public ItemProperty<RDOFolder> Item
        {
            get { return new ItemProperty<RDOFolder>(index => this[index]); }
        }

        /// <summary>
        /// In this stub folderType is ignored, so the new folder's item type comes only from the
        /// name of its top-level folder (see DefaultItemType), while the library uses this argument
        /// to set the new folder's type.
        /// </summary>
        public RDOFolder Add(string name, object folderType = null)
        {
            if (string.IsNullOrEmpty(name) || LocalStore.IsHiddenName(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw MapiErrors.InvalidParameter(name);
            }
            var directory = Path.Combine(_parent.DirectoryPath, name);
            if (Directory.Exists(directory))
            {
                throw MapiErrors.Collision(name);
            }
            Directory.CreateDirectory(directory);
            _directories.Add(directory);
            return RDOFolder.Open(_parent.Session, _parent.LocalStore, directory);
        }
    }
}
