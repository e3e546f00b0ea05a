using MailSuite.Support;

namespace Mail_Analytics
{
    // The report database's kind (Valuestore.DBType) under each name the analytics code reads it by;
    // every value is MailSuite.Support.DBType's.

    public static class Database_Type
    {
        public const short Microsoft_Access = (short)DBType.Access;
        public const short Microsoft_SQL = (short)DBType.SQLServer;
        public const short SQLite = (short)DBType.SQLite;
    }

    public enum DBFormat : short
    {
        Access = DBType.Access,
        MSSQL = DBType.SQLServer,
        Sqlite = DBType.SQLite
    }

    public static class DataBaseType
    {
        public const short MSAccess = (short)DBType.Access;
        public const short SqlServer = (short)DBType.SQLServer;
        public const short SQLite = (short)DBType.SQLite;
    }

    // AccessConnection is the local report database, which its callers read and create
    // through the SQLite connection with SQLite's column types.
    public enum ConnectionAccessType : short
    {
        AccessConnection = DBType.SQLite,
        MSSQLConnection = DBType.SQLServer
    }

    public enum DatabaseType_ : short
    {
        MSAccessDatabase = DBType.Access,
        MSSQLDatabase = DBType.SQLServer,
        SQLiteDatabase = DBType.SQLite
    }

    public enum DatabaseTypeEnum : short
    {
        StandAlone = DBType.Access,
        SqlServer = DBType.SQLServer,
        SQLite = DBType.SQLite
    }

    public enum DBTypes : short
    {
        MSACCESS = DBType.Access,
        SQLSERVER = DBType.SQLServer,
        SQLITE = DBType.SQLite
    }

    // The kind of a report column, as the filter dialog reads it from the database
    // (GetDataTypeForFieldName): text, number, date or yes/no.
    public enum FilterDataTypes : short
    {
        TEXT = 0,
        NUMERIC = 1,
        DATETIME = 2,
        BOOLEAN = 3
    }

    public static class Converters
    {
        public static class DBConnection
        {
            public const short MSHighEnd = (short)DBType.Access;
            public const short SqlServer = (short)DBType.SQLServer;
            public const short SQLite = (short)DBType.SQLite;
        }
    }
}
