using System;
using System.Data.SQLite;
using System.IO;
using Pelvera.Office.Application.Logging;

namespace Tests
{
    /// <summary>
    /// A test's own temp folder, with the process-wide places that the stand-ins and the code use pointed
    /// into it: the tenant folder (TENANT_STANDIN_DIR, Dir\tenant), the credential store
    /// (CREDENTIALMANAGER_DIR, Dir\credentials) and the error log (Dir\Log). Dispose points them back,
    /// lets go of the SQLite files and deletes the folder.
    /// </summary>
    public sealed class TestTenant : IDisposable
    {
        public readonly string Dir, Tenant;

        public TestTenant(string name)
        {
            Dir = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Tenant = Path.Combine(Dir, "tenant");
            Directory.CreateDirectory(Tenant);
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", Tenant);
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", Path.Combine(Dir, "credentials"));
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile).ErrorLogPath = Path.Combine(Dir, "Log");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Environment.SetEnvironmentVariable("CREDENTIALMANAGER_DIR", null);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            SQLiteConnection.ClearAllPools();
            Directory.Delete(Dir, true);
        }
    }
}
