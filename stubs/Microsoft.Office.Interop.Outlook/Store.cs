// Stand-in for Outlook's stores and folders (Microsoft.Office.Interop.Outlook): a store is a folder on
// disk, its Outlook folders are subfolders, and each saved item is a file in them (Items.cs). A data
// file (PST) at "x\archive.pst" is kept in the folder "x\archive", beside any file of that name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class Stores : IEnumerable
    {
        private readonly List<Store> stores;

        internal Stores(List<Store> stores)
        {
            this.stores = stores;
        }

        public IEnumerator GetEnumerator()
        {
            return stores.GetEnumerator();
        }
    }

    public class Store
    {
        internal Store(string directory, string displayName, string filePath)
        {
            Directory = directory;
            DisplayName = displayName;
            FilePath = filePath;
        }

        internal static Store DataFile(string path)
        {
            string directory = Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, Path.GetFileNameWithoutExtension(path));
            System.IO.Directory.CreateDirectory(directory);
            return new Store(directory, Path.GetFileNameWithoutExtension(path), path);
        }

        internal string Directory { get; private set; }

        internal string DisplayName { get; private set; }

        public string FilePath { get; private set; }

        public Folder GetRootFolder()
        {
            return new Folder(this, Directory, DisplayName);
        }

        /// <summary>
        /// The store's Calendar, Contacts or Tasks folder (made where missing).
        /// </summary>
        public Folder GetDefaultFolder(OlDefaultFolders folderType)
        {
            string name = folderType == OlDefaultFolders.olFolderCalendar ? "Calendar" : folderType == OlDefaultFolders.olFolderContacts ? "Contacts" : "Tasks";
            return GetRootFolder().Folders.Add(name, folderType);
        }
    }

    public class Folder
    {
        internal Folder(Store store, string directory, string name)
        {
            Store = store;
            Directory = directory;
            Name = name;
        }

        internal Store Store { get; private set; }

        internal string Directory { get; private set; }

        public string Name { get; private set; }

        public Folders Folders
        {
            get
            {
                List<Folder> folders = System.IO.Directory.Exists(Directory)
                    ? System.IO.Directory.GetDirectories(Directory).Where(d => !d.EndsWith(Items.AttachmentsSuffix, StringComparison.Ordinal)).OrderBy(d => d, StringComparer.Ordinal).Select(d => new Folder(Store, d, Path.GetFileName(d))).ToList()
                    : new List<Folder>();
                return new Folders(folders, this);
            }
        }

        public Items Items
        {
            get { return new Items(this); }
        }
    }

    public class Folders : IEnumerable
    {
        private readonly List<Folder> folders;
        private readonly Folder parent;

        internal Folders(List<Folder> folders, Folder parent = null)
        {
            this.folders = folders;
            this.parent = parent;
        }

        /// <summary>
        /// The subfolder of this name, made where missing.
        /// </summary>
        public Folder Add(string name, object type)
        {
            string directory = Path.Combine(parent.Directory, name);
            System.IO.Directory.CreateDirectory(directory);
            return new Folder(parent.Store, directory, name);
        }

        public IEnumerator GetEnumerator()
        {
            return folders.GetEnumerator();
        }
    }
}
