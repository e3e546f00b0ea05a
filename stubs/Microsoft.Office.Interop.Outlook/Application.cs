// Stand-in for Outlook's Application, NameSpace and accounts (Microsoft.Office.Interop.Outlook). Outlook is
// a desktop program these machines lack; this plain stand-in keeps its profile as a folder: every
// subfolder of <LocalApplicationData>/Microsoft/Outlook is a mailbox store of the profile, named by the
// mailbox's address, and an account. Data files (PST) added with AddStore are folders too (Store.cs) and
// stay open for the life of the process, as in the one running Outlook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        public Application()
        {
            Session = new NameSpace();
        }

        public NameSpace Session { get; private set; }

        /// <summary>
        /// The session; "MAPI" is the only kind.
        /// </summary>
        public NameSpace GetNamespace(string type)
        {
            return Session;
        }
    }

    public class NameSpace
    {
        private static readonly List<Store> addedStores = new List<Store>();

        public NameSpace Session
        {
            get { return this; }
        }

        /// <summary>
        /// The profile's folder: one subfolder per mailbox store.
        /// </summary>
        public static string ProfileFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft", "Outlook"); }
        }

        private IEnumerable<Store> ProfileStores
        {
            get
            {
                if (!Directory.Exists(ProfileFolder))
                {
                    return Enumerable.Empty<Store>();
                }
                return Directory.GetDirectories(ProfileFolder).OrderBy(d => d, StringComparer.Ordinal).Select(d => new Store(d, Path.GetFileName(d), d));
            }
        }

        public Stores Stores
        {
            get
            {
                lock (addedStores)
                {
                    return new Stores(ProfileStores.Concat(addedStores).ToList());
                }
            }
        }

        /// <summary>
        /// The root folder of every store.
        /// </summary>
        public Folders Folders
        {
            get { return new Folders(Stores.Cast<Store>().Select(s => s.GetRootFolder()).ToList()); }
        }

        public Accounts Accounts
        {
            get { return new Accounts(ProfileStores.Select(s => new Account(s.DisplayName)).ToList()); }
        }

        /// <summary>
        /// Opens the data file at path (made where missing); one already open is left as it is.
        /// </summary>
        public void AddStore(object store)
        {
            string path = (string)store;
            lock (addedStores)
            {
                if (!addedStores.Any(s => s.FilePath == path))
                {
                    addedStores.Add(Store.DataFile(path));
                }
            }
        }

        /// <summary>
        /// Closes the data file that holds folder; its content stays on disk.
        /// </summary>
        public void RemoveStore(Folder folder)
        {
            lock (addedStores)
            {
                addedStores.RemoveAll(s => s.FilePath == folder.Store.FilePath);
            }
        }
    }

    public class Accounts : IEnumerable
    {
        private readonly List<Account> accounts;

        internal Accounts(List<Account> accounts)
        {
            this.accounts = accounts;
        }

        public int Count
        {
            get { return accounts.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return accounts.GetEnumerator();
        }
    }

    /// <summary>
    /// A mailbox account of the profile, named by its address.
    /// </summary>
    public class Account
    {
        internal Account(string smtpAddress)
        {
            SmtpAddress = smtpAddress;
        }

        public string SmtpAddress { get; private set; }

        public string DisplayName
        {
            get { return SmtpAddress; }
        }

        public string UserName
        {
            get { return SmtpAddress; }
        }
    }
}
