// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices): the service, its credentials and
// errors. Exchange Online can't be had here: the mailboxes are the local tenant folder's
// mail/<smtp>/… (stubs/README.md). Written from the project's callers, with only what they use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using TenantStandIn;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1 }
    public enum ConnectingIdType { SmtpAddress }
    [Flags] public enum TraceFlags : long { None = 0, All = 0x7FFFFFFFFFFFFFFF }

    public abstract class ExchangeCredentials { }

    public class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password) { User = username; }
        public WebCredentials(string username, string password, string domain) { User = username; }
        internal string User;
    }

    public class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token) { }
    }

    public class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id) { Id = id; }
        public string Id { get; set; }
    }

    /// <summary>What Exchange answers when a mailbox, folder or item isn't there.</summary>
    public class ServiceResponseException : Exception
    {
        internal ServiceResponseException(string message) : base(message) { }
    }

    public partial class ExchangeService
    {
        public ExchangeService() { }
        public ExchangeService(ExchangeVersion version) { }

        public Uri Url { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        public IWebProxy WebProxy { get; set; }
        public bool TraceEnabled { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public bool EnableScpLookup { get; set; }
        public int Timeout { get; set; } = 100000;
        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();

        /// <summary>The mailbox that a call without one names: the impersonated user, else the signed-in user.</summary>
        internal string DefaultMailbox
        {
            get
            {
                if (ImpersonatedUserId != null && !string.IsNullOrEmpty(ImpersonatedUserId.Id)) return ImpersonatedUserId.Id;
                var w = Credentials as WebCredentials;
                if (w != null && !string.IsNullOrEmpty(w.User)) return w.User;
                throw new ServiceResponseException("The mailbox to use is not known: no impersonated user and no credentials.");
            }
        }

        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, FolderView view)
        {
            return FindFolders(new FolderId(parentFolderName), null, view);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            return FindFolders(parentFolderId, null, view);
        }

        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, SearchFilter searchFilter, FolderView view)
        {
            return FindFolders(new FolderId(parentFolderName), searchFilter, view);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            string dir = Store.FolderPath(this, parentFolderId);
            var all = new List<Folder>();
            Store.Walk(dir, view.Traversal == FolderTraversal.Deep, d => all.Add(new Folder(this, d)));
            var found = all.Where(f => searchFilter == null || searchFilter.Matches(f)).ToList();
            var page = view.Page(found);
            return new FindFoldersResults(page, found.Count, view.Offset + page.Count < found.Count ? view.Offset + page.Count : (int?)null);
        }

        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, ItemView view)
        {
            return FindItems(new FolderId(parentFolderName), (SearchFilter)null, view);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            return FindItems(parentFolderId, (SearchFilter)null, view);
        }

        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ItemView view)
        {
            return FindItems(new FolderId(parentFolderName), searchFilter, view);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            string dir = Store.FolderPath(this, parentFolderId);
            var found = Directory.GetFiles(dir, "*.eml").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Item.Open(this, f)).Where(i => searchFilter == null || searchFilter.Matches(i)).ToList();
            found = view.Sort(found);
            var page = view.Page(found);
            return new FindItemsResults<Item>(page, found.Count, view.Offset + page.Count < found.Count ? view.Offset + page.Count : (int?)null);
        }
    }

    /// <summary>Where the tenant folder keeps mailboxes, folders and items.</summary>
    internal static class Store
    {
        private static readonly Dictionary<WellKnownFolderName, string> Names = new Dictionary<WellKnownFolderName, string>
        {
            { WellKnownFolderName.Inbox, "Inbox" }, { WellKnownFolderName.SentItems, "Sent Items" },
            { WellKnownFolderName.DeletedItems, "Deleted Items" }, { WellKnownFolderName.Drafts, "Drafts" },
            { WellKnownFolderName.Outbox, "Outbox" }, { WellKnownFolderName.JunkEmail, "Junk Email" },
            { WellKnownFolderName.Calendar, "Calendar" }, { WellKnownFolderName.Contacts, "Contacts" },
            { WellKnownFolderName.Tasks, "Tasks" }, { WellKnownFolderName.Notes, "Notes" },
            { WellKnownFolderName.Journal, "Journal" }, { WellKnownFolderName.SyncIssues, "Sync Issues" },
            { WellKnownFolderName.SearchFolders, ".searchfolders" },
            { WellKnownFolderName.ArchiveMsgFolderRoot, ".archive" }, { WellKnownFolderName.ArchiveInbox, ".archive/Inbox" },
            { WellKnownFolderName.RecoverableItemsDeletions, ".recoverable/Deletions" },
            { WellKnownFolderName.RecoverableItemsPurges, ".recoverable/Purges" },
        };

        internal static string WellKnownName(WellKnownFolderName name)
        {
            string n;
            return Names.TryGetValue(name, out n) ? n : "";
        }

        /// <summary>The folder of a mailbox; a mailbox the tenant lacks fails as Exchange answers it.</summary>
        internal static string MailboxRoot(string smtp)
        {
            string dir = TenantFolder.MailboxPath(smtp ?? "");
            if (string.IsNullOrEmpty(smtp) || !Directory.Exists(dir))
                throw new ServiceResponseException("The SMTP address has no mailbox associated with it.");
            return dir;
        }

        internal static string FolderPath(ExchangeService service, FolderId id)
        {
            string dir;
            if (id.UniqueId != null)
                dir = Path.Combine(TenantFolder.Root, id.UniqueId.Replace('/', Path.DirectorySeparatorChar));
            else if (id.FolderName == WellKnownFolderName.PublicFoldersRoot)
                dir = Path.Combine(TenantFolder.Root, "publicfolders");
            else
            {
                dir = MailboxRoot(id.Mailbox ?? service.DefaultMailbox);
                string n = WellKnownName(id.FolderName.Value);
                if (n.Length > 0) dir = Path.Combine(dir, n.Replace('/', Path.DirectorySeparatorChar));
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            }
            if (!Directory.Exists(dir))
                throw new ServiceResponseException("The specified folder could not be found in the store.");
            return dir;
        }

        /// <summary>The id of a file or folder: its path under the tenant folder, with '/'.</summary>
        internal static string IdOf(string path)
        {
            string root = Path.GetFullPath(TenantFolder.Root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
        }

        internal static string PathOf(string id)
        {
            return Path.Combine(TenantFolder.Root, id.Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>The mail folders under dir (not the files' folders that start with '.'), one level or all.</summary>
        internal static void Walk(string dir, bool deep, Action<string> visit)
        {
            foreach (string d in Directory.GetDirectories(dir).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                if (Path.GetFileName(d).StartsWith(".")) continue;
                visit(d);
                if (deep) Walk(d, true, visit);
            }
        }

        internal static string NewFile(string dir)
        {
            return Path.Combine(dir, Guid.NewGuid().ToString("N") + ".eml");
        }
    }
}
