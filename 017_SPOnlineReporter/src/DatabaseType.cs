using MailSuite.Support;

namespace SPOnlineReporter
{
    // The report database's kind (Valuestore.DBType) under the names the dashboards use; each
    // value is MailSuite.Support.DBType's.
    public enum DatabaseType : short
    {
        MSAccess = DBType.Access,
        MSSqlServer = DBType.SQLServer,
        Sqlserver = MSSqlServer,
        SQLite = DBType.SQLite
    }
}
