using MailSuite.Support;

namespace IxneVio
{
    // The kinds that the settings windows store in ServerSettings.xml and read back: the report database
    // (DBType 0 Access, 1 SQL Server, 2 SQLite), the SQL Server sign-in (0 Windows, 1 SQL) and the proxy
    // (ProxyKind 0 Internet Explorer's settings, 1 none, 2 manual; CredentialKind 0 a stored profile,
    // 1 the credentials given).

    /// <summary>The database as the settings readers take it: SQL Server, else the local SQLite database.</summary>
    public enum DBTypes : short
    {
        DBExpress = DBType.SQLite,
        Local = DBExpress,
        SQL = DBType.SQLServer,
        SQLServer = SQL
    }

    /// <summary>The settings window's database choices; None is a stored kind that it doesn't offer (Access).</summary>
    public enum ServiceDBType : short
    {
        None = DBType.Access,
        SQLServer = DBType.SQLServer,
        SQLite = DBType.SQLite
    }

    public enum SqlServerAuthenticationModes : short
    {
        WindowsAuthentication = 0,
        SQLAuthentication = 1
    }

    public enum AuthenticationMode : short
    {
        WindowsAuthentication = SqlServerAuthenticationModes.WindowsAuthentication,
        SQLAuthentication = SqlServerAuthenticationModes.SQLAuthentication
    }

    public enum SQLAtuhenticationMode : short
    {
        Windows = SqlServerAuthenticationModes.WindowsAuthentication,
        Sql = SqlServerAuthenticationModes.SQLAuthentication
    }

    public enum ProxyScriptKind : short
    {
        IESettings = 0,
        NoProxy = 1,
        ManualProxy = 2
    }

    public enum ProxyCredentialKind : short
    {
        UserProfile = 0,
        SpecifiedCredentials = 1
    }

    /// <summary>
    /// The settings window's pages as SelectedNode opens it on one (its list: 0 database, 1 tenants,
    /// 2 Exchange Online, 3 SharePoint Online, 4 OneDrive, 5 migration planning servers, 6 other).
    /// </summary>
    public enum Nodes
    {
        MigrationExchange = 5
    }
}
