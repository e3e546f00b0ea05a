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
