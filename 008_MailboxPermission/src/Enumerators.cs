using MailSuite.Support;

namespace MailboxPermission
{
    /// <summary>
    /// The report database kinds, by the numbers FunctionsOfMA's callers pass
    /// (the same numbers as MailSuite.Support.DBType).
    /// </summary>
    public static class Enumerators
    {
        public enum DBTypes : short
        {
            MSAccess = DBType.Access,
            SQLServer = DBType.SQLServer,
            SQLiteDB = DBType.SQLite
        }
    }
}
