using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using IxneVio.Audit;
using MailSuite.Support;
using Newtonsoft.Json.Linq;
using Pelvera.Office.Application.Logging;
using Xunit;

namespace Tests.IxneVio
{
    // The audit collection turns each record of the Management Activity API's content blobs into
    // one RowData (AuditAllColumns.Fetch) before the rows go to the audit tables. A record that
    // lacks a required field is logged and left out. The error log is process-wide.
    [Collection("ErrorLog")]
    public class AuditCollectionTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "audit-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        [Fact]
        public void AuditRecordBecomesOneRowWithItsDetails()
        {
            var record = JObject.Parse(@"{
                ""Id"": ""4f1c"", ""UserId"": ""adele@contoso.example"", ""Operation"": ""FileAccessed."",
                ""Workload"": ""SharePoint"", ""CreationTime"": ""2026-12-01T10:15:00"",
                ""UserKey"": ""i:0h.f|membership|adele"", ""SiteUrl"": ""https://contoso.sharepoint.com/sites/hr/"",
                ""ExtendedProperties"": [ { ""Name"": ""UserAgent"", ""Value"": ""Edge"" } ] }");
            var rows = new ConcurrentBag<RowData>();

            new AuditAllColumns().Fetch(record, ref rows, 7, "2026-12-01", "2026-12-02");

            RowData row = rows.Single();
            Assert.Equal("4f1c", row.Identity);
            Assert.Equal("adele@contoso.example", row.UserId);
            Assert.Equal("FileAccessed", row.Operations);
            Assert.Equal("SharePoint", row.Workload);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 15, 0), row.CreationDate);
            Assert.Equal(7, row.ResultIndex);
            Assert.Equal("2026-12-01To2026-12-02", row.CollectedDate);
            // Extended properties come first, then the optional fields found, one per line.
            Assert.StartsWith("UserAgent:Edge" + Environment.NewLine, row.EventDetails);
            Assert.Contains("UserKey:i:0h.f|membership|adele\r\n", row.EventDetails);
            Assert.Contains("SiteUrl:https://contoso.sharepoint.com/sites/hr/\r\n", row.EventDetails);
        }

        [Fact]
        public void MailboxRecordKeepsItsPlainFieldsAndEachDataEntryOnce()
        {
            var record = JObject.Parse(@"{
                ""Id"": ""7a2e"", ""UserId"": ""adele@contoso.example"", ""Operation"": ""MailboxLogin"",
                ""Workload"": ""Exchange"", ""CreationTime"": ""2026-12-01T10:15:00"",
                ""ClientInfoString"": ""Client=OWA"", ""ExternalAccess"": false, ""LogonType"": 0,
                ""MailboxGuid"": ""0b5c"", ""Data"": [ { ""Name"": ""Folder"", ""Value"": ""Inbox"" } ] }");
            var rows = new ConcurrentBag<RowData>();

            new AuditAllColumns().Fetch(record, ref rows, 1, "a", "b");

            string details = rows.Single().EventDetails;
            Assert.Contains("CleientInfo:Client=OWA\r\n", details);
            Assert.Contains("ExternalAccess:False\r\n", details);
            Assert.Contains("LogonType:a mailbox owner\r\n", details);
            Assert.Contains("MailboxGuid:0b5c\r\n", details);
            Assert.Contains("Folder:Inbox", details);
            Assert.Equal(details.IndexOf("Folder:Inbox"), details.LastIndexOf("Folder:Inbox"));
        }

        [Fact]
        public void RecordWithoutIdIsLoggedAndLeftOut()
        {
            ErrorLogWriter writer = ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            writer.ProductName = "Pelvera Office 365 Management Suite ";
            writer.ErrorLogPath = Path.Combine(folder, "Log");
            var rows = new ConcurrentBag<RowData>();

            new AuditAllColumns().Fetch(JObject.Parse(@"{ ""UserId"": ""adele@contoso.example"", ""Workload"": ""Exchange"" }"), ref rows, 0, "a", "b");

            Assert.Empty(rows);
            Assert.Contains(File.ReadAllLines(writer.ErrorLogFile), l => l.Contains("AuditAllColumns\tFetch\t"));
        }
    }
}
