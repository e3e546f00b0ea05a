using MailSuite.Support;

namespace IxneVio.Audit
{
    // The report database's kind as the settings store it (DatabaseSettings' DBType), under the names
    // the named reports use; each value is MailSuite.Support.DBType's.
    public enum DBSource : short
    {
        Access = DBType.Access,
        Sqlserver = DBType.SQLServer,
        SQLite = DBType.SQLite
    }
}
