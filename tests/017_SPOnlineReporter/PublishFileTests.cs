using System;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client;
using SPOnlineReporter;
using Xunit;
using OverwriteCondition = IxneVio.OverwriteCondition;

namespace Tests.SPOnlineReporter
{
    // A SharePoint report (ReportViewer's Export dialog, SPTaskRunner's publish step) is written by
    // PublishFile.ExporttoLocal: to a file on disk (export) or into a document library (publish),
    // keeping or replacing a file of the same name, by way of a work file in the data folder that
    // settings.xml names. The tenant folder and settings.xml are process-wide.
    [Collection("ErrorLog")]
    public class PublishFileTests : IDisposable
    {
        const string SiteUrl = "https://contoso.sharepoint.com/sites/hr";
        readonly string dir = Path.Combine(Path.GetTempPath(), "spo-" + Guid.NewGuid().ToString("N"));
        readonly string tenant;
        readonly SettingsXml settingsXml;

        public PublishFileTests()
        {
            tenant = Path.Combine(dir, "tenant");
            Directory.CreateDirectory(tenant);
            // One site with a document library that already holds Sites.csv.
            System.IO.File.WriteAllText(Path.Combine(tenant, "sites.json"), @"[{ ""Url"": """ + SiteUrl + @""", ""Title"": ""HR"",
  ""Lists"": [{ ""Id"": ""6f1d3a52-0000-4000-8000-000000000001"", ""Title"": ""Reports"", ""BaseTemplate"": 101, ""BaseType"": 1,
    ""RootFolder"": ""/sites/hr/Reports"",
    ""Items"": [{ ""Id"": 1, ""FileSystemObjectType"": ""File"", ""FileRef"": ""/sites/hr/Reports/Sites.csv"", ""FileLeafRef"": ""Sites.csv"" }] }] }]");
            string old = Path.Combine(tenant, "sites", "contoso.sharepoint.com", "sites", "hr", "Reports", "Sites.csv");
            Directory.CreateDirectory(Path.GetDirectoryName(old));
            System.IO.File.WriteAllText(old, "old report");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            settingsXml = new SettingsXml(Path.Combine(dir, "data"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            settingsXml.Dispose();
            Directory.Delete(dir, true);
        }

        static DataTable SiteInventory()
        {
            var t = new DataTable();
            t.Columns.Add("Site Title");
            t.Columns.Add("Size", typeof(double));
            t.Rows.Add("HR Portal", 1.25);
            t.Rows.Add("HR Archive", 2.25);
            return t;
        }

        static void Export(string path, OverwriteCondition overwrite)
        {
            new PublishFile().ExporttoLocal(SiteInventory(), path, null, "", PublishCondition.export, overwrite, "", "", SiteUrl, "siteinventory", "Specified site only", false);
        }

        [Fact]
        public void ExportWritesTheCsvReportAndRenamesOrOverwritesAnExistingFile()
        {
            string path = Path.Combine(dir, "sites.csv");
            Export(path, OverwriteCondition.overwrite);

            string text = System.IO.File.ReadAllText(path);
            // The internal report name is shown by its display name, with the total size of the sites.
            Assert.Contains("Site Inventory", text);
            Assert.Contains("Total size of all sites", text);
            Assert.Contains("3.5 MB", text);
            Assert.Contains("HR Archive", text);

            // Rename keeps the file there and writes a stamped one beside it; overwrite replaces it.
            System.IO.File.WriteAllText(path, "kept");
            Export(path, OverwriteCondition.rename);
            Assert.Equal("kept", System.IO.File.ReadAllText(path));
            string renamed = Directory.GetFiles(dir, "sites_*.csv").Single();
            Assert.Contains("HR Portal", System.IO.File.ReadAllText(renamed));

            Export(path, OverwriteCondition.overwrite);
            Assert.Contains("HR Portal", System.IO.File.ReadAllText(path));
            // The work files are gone once the report is in place.
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "data", "Export")));
        }

        [Fact]
        public void PublishUploadsToTheLibraryReplacingOrRenamingTheFileThere()
        {
            var context = new ClientContext(SiteUrl);
            new PublishFile().ExporttoLocal(SiteInventory(), "", context, "Reports", PublishCondition.publish, OverwriteCondition.overwrite, "Sites", ".csv", SiteUrl, "siteinventory", "Specified site only", false);

            string library = Path.Combine(tenant, "sites", "contoso.sharepoint.com", "sites", "hr", "Reports");
            // Overwrite puts the new report in place of the old file of the same name.
            Assert.Contains("HR Archive", System.IO.File.ReadAllText(Path.Combine(library, "Sites.csv")));

            new PublishFile().ExporttoLocal(SiteInventory(), "", new ClientContext(SiteUrl), "Reports", PublishCondition.publish, OverwriteCondition.rename, "Sites", ".csv", SiteUrl, "siteinventory", "Specified site only", false);
            var check = new ClientContext(SiteUrl);
            ListItemCollection items = check.Web.Lists.GetByTitle("Reports").GetItems(CamlQuery.CreateAllItemsQuery());
            check.Load(items);
            check.ExecuteQuery();
            Assert.Equal(2, items.Count);
            Assert.Contains(items, i => ((string)i["FileLeafRef"]).StartsWith("Sites_") && ((string)i["FileLeafRef"]).EndsWith(".csv"));
        }
    }
}
