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
}
