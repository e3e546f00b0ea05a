using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Exchange.WebServices.Data;

namespace ExchangeMailExtractor
{
    /// <summary>
    /// Connects to an Exchange mailbox over EWS and lists its folders. The caller sets the
    /// connection inputs (Username, password, Domainname, Servername, Exchangeversion), calls
    /// GetInput and then Connect with its ExchangeService; GetAllFolders then fills FolderCollection.
    /// Failures are gathered in strError instead of being thrown.
    /// </summary>
    public class ExchangeMail
    {
        public string Servername;
        public string Username;
        public string password;
        public string Domainname;
        public string Exchangeversion;
        public string strError = string.Empty;

        /// <summary>
        /// The folders of the last GetAllFolders call, each root's folders in depth-first order.
        /// </summary>
        public List<folderCollection> FolderCollection = new List<folderCollection>();

        private NetworkCredential credential;
        private ExchangeService service;

        /// <summary>
        /// Takes the connection inputs: the credential of Username, password and Domainname (none
        /// when no user name is set).
        /// </summary>
        public void GetInput()
        {
            strError = string.Empty;
            Servername = (Servername ?? string.Empty).Trim();
            Exchangeversion = (Exchangeversion ?? string.Empty).Trim();
            credential = string.IsNullOrEmpty(Username) ? null : new NetworkCredential(Username.Trim(), password, (Domainname ?? string.Empty).Trim());
        }

        /// <summary>
        /// Uses the given service for this mailbox. A service without credentials takes those of
        /// GetInput, and one without a URL the EWS address of Servername. The connection is checked
        /// by binding the message folder root; a failure goes to strError.
        /// </summary>
        public void Connect(ExchangeService exchangeService)
        {
            service = exchangeService;
            if (service.Credentials == null && credential != null)
            {
                service.Credentials = string.IsNullOrEmpty(credential.Domain)
                    ? new WebCredentials(credential.UserName, credential.Password)
                    : new WebCredentials(credential.UserName, credential.Password, credential.Domain);
            }
            if (service.Url == null && !string.IsNullOrEmpty(Servername))
            {
                service.Url = new Uri("https://" + Servername + "/EWS/Exchange.asmx");
            }
            try
            {
                Folder.Bind(service, WellKnownFolderName.MsgFolderRoot);
            }
            catch (Exception ex)
            {
                strError += ex.Message;
            }
        }

        /// <summary>
        /// Lists every folder below each of the given folders (all levels) into FolderCollection,
        /// with its path below that folder. A root that fails adds its error to strError and the
        /// other roots are still listed.
        /// </summary>
        public void GetAllFolders(List<WellKnownFolderName> rootFolders, ExchangeService exchangeService)
        {
            FolderCollection = new List<folderCollection>();
            strError = string.Empty;
            foreach (WellKnownFolderName rootFolder in rootFolders)
            {
                try
                {
                    Folder root = Folder.Bind(exchangeService, rootFolder);
                    // Paths by folder id, so that each folder's path is its parent's path and its
                    // name; a deep search returns parents before their subfolders.
                    Dictionary<string, string> paths = new Dictionary<string, string>();
                    paths[root.Id.UniqueId] = string.Empty;
                    int offset = 0;
                    FindFoldersResults results;
                    do
                    {
                        FolderView view = new FolderView(1000, offset);
                        view.Traversal = FolderTraversal.Deep;
                        results = exchangeService.FindFolders(root.Id, view);
                        foreach (Folder folder in results.Folders)
                        {
                            string parentPath;
                            if (folder.ParentFolderId == null || !paths.TryGetValue(folder.ParentFolderId.UniqueId, out parentPath))
                            {
                                parentPath = string.Empty;
                            }
                            string path = parentPath + "\\" + folder.DisplayName;
                            paths[folder.Id.UniqueId] = path;
                            FolderCollection.Add(new folderCollection { Id = folder.Id.UniqueId, FolderPath = path, FName = folder.DisplayName });
                        }
                        offset += results.Folders.Count;
                    }
                    while (results.MoreAvailable);
                }
                catch (Exception ex)
                {
                    strError += ex.Message;
                }
            }
        }

        /// <summary>
        /// The item's full MIME content (a message as .eml, a contact as vCard, an appointment as
        /// iCalendar).
        /// </summary>
        public byte[] DownloadItem(Item item)
        {
            item.Load(new PropertySet(ItemSchema.MimeContent));
            return item.MimeContent.Content;
        }
    }
}
