namespace IxneVio
{
    /// <summary>
    /// The pickers' Reports number that reads the users' cache (Cache_User_Mailbox, and
    /// Cache_UserAttributeMailbox for their attributes).
    /// </summary>
    public enum ReportList
    {
        ExchangeMailboxSize = 5,
    }

    /// <summary>
    /// The advanced user picker's Reports number: 0 the mailboxes' cache (Cache_Mailbox), 5 the
    /// users' (Cache_User_Mailbox).
    /// </summary>
    public enum ExchangeReport
    {
        Mailbox = 0,
        AllUsersMailBoxSize = 5,
    }

    /// <summary>
    /// The recipient picker's kinds (RecipientPickerDialog.Reports) that the report viewer asks
    /// for: 0 mailboxes, 1 users, 2 groups, 3 contacts, 4 public folders, 5 licensed users, 6 to 8
    /// the Teams pickers.
    /// </summary>
    public static class SupportReportPickerType
    {
        public const short ExchangeMailBoxUsers = 0;
        public const short SharePointOnlineUsers = 1;
        public const short SharePointOnlineGroups = 2;
        public const short SharePointOnlineContacts = 3;
        public const short SharePointOnlinePublicFolders = 4;
        public const short LicenseUsers = 5;
        public const short TeamsUserMembership = 6;
        public const short TeamsMembers = 7;
        public const short TeamsUsers = 8;
    }

    /// <summary>
    /// The pickers' cache tables by their Reports number: 0 Cache_Mailbox, 5 Cache_User_Mailbox.
    /// </summary>
    public static class DataCollectionTables
    {
        public enum DataBase_Tables
        {
            Mailbox = 0,
            User_Mailbox = 5,
        }
    }
}
