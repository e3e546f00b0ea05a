using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ExchangeMailExtractor;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace Tests.PelveraOfficeApplication
{
    // The export wizards and runners list a mailbox's folders through ExchangeMail (paths below the
    // root asked for, with the ids they later bind) and download items as MIME. The tenant folder is
    // process-wide: tests that set it share this collection.
    [Collection("ErrorLog")]
    public class ExchangeMailTests : IDisposable
    {
        readonly string tenant = Path.Combine(Path.GetTempPath(), "tenant-" + Guid.NewGuid().ToString("N"));
        readonly string message = "From: Megan Bowen <meganb@contoso.example>\r\nTo: alexw@contoso.example\r\nSubject: Budget\r\nDate: Mon, 02 Mar 2026 10:00:00 +0000\r\n\r\nThe figures.\r\n";

        public ExchangeMailTests()
        {
            string mailbox = Path.Combine(tenant, "mail", "alexw@contoso.example");
            Directory.CreateDirectory(Path.Combine(mailbox, "Inbox", "Projects"));
            Directory.CreateDirectory(Path.Combine(mailbox, "Sent Items"));
            File.WriteAllText(Path.Combine(mailbox, "Inbox", "Projects", "budget.eml"), message);
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Directory.Delete(tenant, true);
        }

        ExchangeMail Connect(string user, ExchangeService service)
        {
            service.Credentials = new WebCredentials(user, "pw");
            service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            ExchangeMail mail = new ExchangeMail();
            mail.Exchangeversion = string.Empty;
            mail.Username = user;
            mail.Domainname = string.Empty;
            mail.password = "pw";
            mail.Servername = string.Empty;
            mail.GetInput();
            mail.Connect(service);
            return mail;
        }

        [Fact]
        public void ListsTheMailboxFoldersWithPathsAndIdsAndDownloadsAnItem()
        {
            ExchangeService service = new ExchangeService();
            ExchangeMail mail = Connect("alexw@contoso.example", service);
            Assert.Equal(string.Empty, mail.strError);

            mail.GetAllFolders(new List<WellKnownFolderName> { WellKnownFolderName.MsgFolderRoot }, service);

            Assert.Equal(string.Empty, mail.strError);
            List<string> paths = mail.FolderCollection.Select(f => f.FolderPath).ToList();
            Assert.Contains("\\Inbox", paths);
            Assert.Contains("\\Inbox\\Projects", paths);
            Assert.Contains("\\Sent Items", paths);
            folderCollection projects = mail.FolderCollection.Single(f => f.FolderPath == "\\Inbox\\Projects");
            Assert.Equal("Projects", projects.FName);

            // The wizards keep the id in the tree node's tag; the runner binds it and exports items.
            Folder folder = Folder.Bind(service, new FolderId(projects.Id));
            Item item = folder.FindItems(new ItemView(10)).Items.Single();
            Assert.Equal(message, Encoding.UTF8.GetString(mail.DownloadItem(item)));
        }

        [Fact]
        public void AMailboxThatCannotBeReachedIsReportedInStrError()
        {
            ExchangeService service = new ExchangeService();
            ExchangeMail mail = Connect("nobody@contoso.example", service);
            Assert.NotEqual(string.Empty, mail.strError);

            mail.GetAllFolders(new List<WellKnownFolderName> { WellKnownFolderName.MsgFolderRoot }, service);

            Assert.Empty(mail.FolderCollection);
            Assert.NotEqual(string.Empty, mail.strError);
        }
    }
}
