using System;
using System.Data;
using System.IO;
using IxneVio;
using Xunit;

namespace Tests.IxneVio
{
    // A report viewer's export (ExportExchg.ExporttoLocal): the table is written to the path chosen, in
    // the format of its extension, staged in the Export folder of the data folder that settings.xml
    // names, which is process-wide.
    [Collection("ErrorLog")]
    public class ViewerExportTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "viewerexport-" + Guid.NewGuid().ToString("N"));
        readonly SettingsXml settingsXml;

        public ViewerExportTests()
        {
            Directory.CreateDirectory(dir);
            settingsXml = new SettingsXml(Path.Combine(dir, "data"));
        }

        public void Dispose()
        {
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AViewersReportIsExportedToCsv()
        {
            var report = new DataTable();
            report.Columns.Add("Display Name");
            report.Columns.Add("E-mail");
            report.Rows.Add("Ann Lee", "ann@contoso.example");
            report.Rows.Add("Bob Ray", "bob@contoso.example");
            string path = Path.Combine(dir, "Mailboxes.csv");

            new ExportExchg().ExporttoLocal(report, path, OverwriteCondition.rename, "Mailbox Report", false, null, "");

            string text = File.ReadAllText(path);
            Assert.Contains("Mailbox Report", text);
            Assert.Contains("Ann Lee", text);
            Assert.Contains("bob@contoso.example", text);
        }
    }
}
