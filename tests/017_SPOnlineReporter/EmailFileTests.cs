using System;
using System.IO;
using System.IO.Packaging;
using SPOnlineReporter;
using Xunit;

namespace Tests.SPOnlineReporter
{
    // A mailed SharePoint report (SendMail, SPTaskRunner) is attached zipped when the user asks:
    // EmailFile.ZipFilesAndFolders packs the ';'-separated files and folders, replacing an older zip.
    public class EmailFileTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "spomail-" + Guid.NewGuid().ToString("N"));

        public EmailFileTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "Logs", "Run 1"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ZipHoldsTheFilesUnderTheirNamesAndTheFoldersWithTheirPaths()
        {
            string report = Path.Combine(dir, "List Inventory.csv");
            File.WriteAllText(report, "List Title,Size\r\nDocuments,1.5\r\n");
            File.WriteAllText(Path.Combine(dir, "Logs", "Run 1", "run.txt"), "done");
            string zip = Path.Combine(dir, "report.zip");
            File.WriteAllText(zip, "an older zip");

            Assert.True(new EmailFile().ZipFilesAndFolders(report + ";" + Path.Combine(dir, "Logs") + ";" + Path.Combine(dir, "missing.csv"), zip));

            using (Package package = Package.Open(zip, FileMode.Open, FileAccess.Read))
            {
                // Spaces in names become underscores; a folder keeps the paths below it.
                PackagePart part = package.GetPart(new Uri("/List_Inventory.csv", UriKind.Relative));
                using (var reader = new StreamReader(part.GetStream()))
                    Assert.Equal("List Title,Size\r\nDocuments,1.5\r\n", reader.ReadToEnd());
                Assert.True(package.PartExists(new Uri("/Run_1/run.txt", UriKind.Relative)));
                Assert.Equal("text/plain", package.GetPart(new Uri("/Run_1/run.txt", UriKind.Relative)).ContentType);
            }

            // No zip path: nothing is packed, and the caller attaches the report itself.
            Assert.False(new EmailFile().ZipFilesAndFolders(report, ""));
        }
    }
}
