using MailSuite.Support;

namespace IxneVio.Teams
{
    // The report database's kind (Valuestore.DBType) under the names the Teams output display uses;
    // each value is MailSuite.Support.DBType's.
    public enum DBForm : short
    {
        Access = DBType.Access,
        SQLServer = DBType.SQLServer,
        SQLite = DBType.SQLite
    }
}
