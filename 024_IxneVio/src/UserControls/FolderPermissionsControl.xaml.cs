namespace IxneVio.UserControls {
    using Microsoft.Exchange.WebServices.Data;
    
    
    /// <summary>
    /// Read level for a folder permission. The numeric values 0 to 3 are fixed and may be persisted
    /// or compared.
    /// </summary>
    public enum MailboxFolderReadAccess {
        
        None = 0,
        
        FullDetails = 1,
        
        FreeBusy = 2,
        
        FreeBusySubject = 3,
    }
    
    /// <summary>
    /// Delete level: none, own items only, or all items. The values 0 to 2 are fixed.
    /// </summary>
    public enum MailboxFolderDeleteAccess {
        
        None = 0,
        
        Own = 1,
        
        All = 2,
    }

    /// <summary>
    /// The rights of one mailbox folder permission level: the standard roles are listed once
    /// (PermissionName) and a folder's ticked rights are matched against them.
    /// </summary>
    public class MailboxFolderPermissions {
        public string PermissionName { get; set; }
        public bool CreateItems { get; set; }
        public bool CreateSubFolders { get; set; }
        public bool EditOwn { get; set; }
        public bool EditAll { get; set; }
        public bool FolderOwner { get; set; }
        public bool FolderContact { get; set; }
        public bool FolderVisible { get; set; }
        public MailboxFolderReadAccess ReadAccess { get; set; }
        public MailboxFolderDeleteAccess DeleteAccess { get; set; }
    }

    /// <summary>
    /// The rights of one public folder permission level (client permissions).
    /// </summary>
    public class PublicFolderPermissions {
        public string PermissionName { get; set; }
        public bool ReadItems { get; set; }
        public bool CreateItems { get; set; }
        public bool CreateSubFolders { get; set; }
        public bool EditOwn { get; set; }
        public bool EditAll { get; set; }
        public bool DeleteOwn { get; set; }
        public bool DeleteAll { get; set; }
        public bool FolderOwner { get; set; }
        public bool FolderContact { get; set; }
        public bool FolderVisible { get; set; }
    }
}
