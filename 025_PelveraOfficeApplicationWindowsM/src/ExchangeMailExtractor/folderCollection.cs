namespace ExchangeMailExtractor
{
    /// <summary>
    /// One folder that ExchangeMail.GetAllFolders found: its EWS id, its path below the root folder
    /// that was asked for ("\Inbox\Sub") and its display name.
    /// </summary>
    public class folderCollection
    {
        public string Id { get; set; }
        public string FolderPath { get; set; }
        public string FName { get; set; }
    }
}

// Imported by a partial file of MailExport.FrmOneDriveExport, which takes nothing from it.
namespace ExchangeMailExtractor.Util.Common { }
