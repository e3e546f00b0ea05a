using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Mail_Analytics;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace Tests.MailAnalytics
{
    // Mail analytics over a mailbox read through EWS into the report database (SQLite, DBType 2).
    // The database kind and the tenant folder are process-wide: these tests share the collection.
    [Collection("ErrorLog")]
    public class MailVolumeTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "analytics-" + Guid.NewGuid().ToString("N"));
        readonly short dbType = Valuestore.DBType;

        public MailVolumeTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "mail", "a@contoso.com", "Inbox"));
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", folder);
            Valuestore.DBType = 2;
        }

        public void Dispose()
        {
            Valuestore.DBType = dbType;
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            Directory.Delete(folder, true);
        }

        void Mail(string name, DateTime received)
        {
            File.WriteAllText(Path.Combine(folder, "mail", "a@contoso.com", "Inbox", name + ".eml"),
                "From: b@contoso.com\r\nTo: a@contoso.com\r\nSubject: " + name + "\r\nDate: " +
                new DateTimeOffset(received).ToString("ddd, d MMM yyyy HH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture) +
                "\r\n\r\nbody\r\n");
        }

        List<Item> Inbox()
        {
            var service = new ExchangeService(ExchangeVersion.Exchange2007_SP1)
            {
                Credentials = new WebCredentials("a@contoso.com", "x"),
                ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, "a@contoso.com")
            };
            return service.FindItems(WellKnownFolderName.Inbox, new ItemView(100)).Items.ToList();
        }

        [Fact]
        public void HourlyVolumeIsTheAverageMailCountPerDayOfEachHour()
        {
            Mail("one", new DateTime(2026, 12, 1, 9, 10, 0));
            Mail("two", new DateTime(2026, 12, 1, 9, 40, 0));
            Mail("three", new DateTime(2026, 12, 2, 15, 5, 0));
            SqlConnection sql;
            OleDbConnection ole;
            SQLiteConnection lite;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, 2, "Test", Path.Combine(folder, "report.sqlite")));
            using (lite)
            {
                // Each run is a new session of the same table.
                for (int run = 1; run <= 2; run++)
                    new AnalyticsDataCollection().GetMailboxFoldersTimeHoursVolumeCount(Inbox(), "A", "a@contoso.com", "\\Inbox", "Inbox",
                        sql, ole, lite, "between", "12/01/2026 to 12/02/2026");

                if (lite.State != System.Data.ConnectionState.Open) lite.Open();
                var rows = new List<object[]>();
                using (var cmd = new SQLiteCommand("SELECT [Date], [09:00 to 09:59], [15:00 to 15:59], [10:00 to 10:59], [Total Mail Count], [SessionIndex] FROM tblMailFoldersTimeHoursVolumeCount ORDER BY [SessionIndex]", lite))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read()) { var row = new object[6]; reader.GetValues(row); rows.Add(row); }

                Assert.Equal(2, rows.Count);
                Assert.Equal(1.0, Convert.ToDouble(rows[0][1]));
                Assert.Equal(0.5, Convert.ToDouble(rows[0][2]));
                Assert.Equal(0.0, Convert.ToDouble(rows[0][3]));
                Assert.Equal(3, Convert.ToInt32(rows[0][4]));
                Assert.Equal(new[] { 1, 2 }, rows.Select(r => Convert.ToInt32(r[5])));
            }
        }

        [Fact]
        public void MailsWithoutSubjectDoNotDropTheMailsAfterThem()
        {
            // Newest first: the mail without a subject is read before the two others.
            Mail("Offer", new DateTime(2026, 12, 1, 9, 0, 0));
            Mail("Order", new DateTime(2026, 12, 1, 10, 0, 0));
            File.WriteAllText(Path.Combine(folder, "mail", "a@contoso.com", "Inbox", "none.eml"),
                "From: b@contoso.com\r\nTo: a@contoso.com\r\nDate: Wed, 2 Dec 2026 09:00:00 +0000\r\n\r\nbody\r\n");
            SqlConnection sql;
            OleDbConnection ole;
            SQLiteConnection lite;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, 2, "Test", Path.Combine(folder, "report.sqlite")));
            using (lite)
            {
                new AnalyticsDataCollection().GetMailSizeBySubject(Inbox(), "A", "a@contoso.com", "\\Inbox", "Inbox", sql, ole, lite);

                if (lite.State != System.Data.ConnectionState.Open) lite.Open();
                var subjects = new List<string>();
                using (var cmd = new SQLiteCommand("SELECT [Message Subject] FROM tblMailSizebyMessageSubject", lite))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read()) subjects.Add(reader.IsDBNull(0) ? null : reader.GetString(0));
                Assert.Equal(new[] { null, "Offer", "Order" }, subjects.OrderBy(s => s));
            }
        }

        [Fact]
        public void OnOrBeforeAPastDateCountsTheMailsUpToThatDate()
        {
            Mail("one", new DateTime(2020, 6, 1, 9, 10, 0));
            Mail("two", new DateTime(2020, 6, 2, 9, 40, 0));
            SqlConnection sql;
            OleDbConnection ole;
            SQLiteConnection lite;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, 2, "Test", Path.Combine(folder, "report.sqlite")));
            using (lite)
            {
                new AnalyticsDataCollection().GetMailboxFoldersTimeHoursVolumeCount(Inbox(), "A", "a@contoso.com", "\\Inbox", "Inbox",
                    sql, ole, lite, "on or before", "06/02/2020");

                if (lite.State != System.Data.ConnectionState.Open) lite.Open();
                using (var cmd = new SQLiteCommand("SELECT [09:00 to 09:59], [Total Mail Count] FROM tblMailFoldersTimeHoursVolumeCount", lite))
                using (var reader = cmd.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(1.0, Convert.ToDouble(reader.GetValue(0)));
                    Assert.Equal(2, Convert.ToInt32(reader.GetValue(1)));
                }
            }
        }

        [Fact]
        public void TopUsersOfARoomAreStoredWithTheirMeetingCount()
        {
            string calendar = Path.Combine(folder, "mail", "room@contoso.com", "Calendar");
            Directory.CreateDirectory(calendar);
            for (int i = 1; i <= 2; i++)
                File.WriteAllText(Path.Combine(calendar, "m" + i + ".eml"), "From: b@contoso.com\r\nSubject: Sync\r\nDate: Tue, 1 Dec 2026 09:00:00 +0000\r\n" +
                    "X-Item-Class: IPM.Appointment\r\nX-RequiredAttendees: Ann <ann@contoso.com>\r\n\r\nbody\r\n");
            var service = new ExchangeService(ExchangeVersion.Exchange2007_SP1)
            {
                Credentials = new WebCredentials("admin@contoso.com", "x"),
                ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, "room@contoso.com")
            };
            SqlConnection sql;
            OleDbConnection ole;
            SQLiteConnection lite;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, 2, "Test", Path.Combine(folder, "report.sqlite")));
            using (lite)
            {
                new AnalyticsDataCollection().GetListofTopUsersOnRessourceMB(service.FindItems(WellKnownFolderName.Calendar, new ItemView(100)).Items.ToList(), service,
                    "Room", "room@contoso.com", "\\Calendar", "Calendar", sql, ole, lite);

                if (lite.State != System.Data.ConnectionState.Open) lite.Open();
                using (var cmd = new SQLiteCommand("SELECT [Email Address], [DisplayName], [Total count] FROM tblTopUsersONResourceMailBox", lite))
                using (var reader = cmd.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("ann@contoso.com", reader.GetValue(0));
                    Assert.Equal("Ann", reader.GetValue(1));
                    Assert.Equal(2, Convert.ToInt32(reader.GetValue(2)));
                    Assert.False(reader.Read());
                }
            }
        }

        [Fact]
        public void AttachmentsAreListedByFileNameWithTheirSize()
        {
            File.WriteAllText(Path.Combine(folder, "mail", "a@contoso.com", "Inbox", "quote.eml"),
                "From: b@contoso.com\r\nTo: a@contoso.com\r\nSubject: Quote\r\nDate: Tue, 1 Dec 2026 09:00:00 +0000\r\n" +
                "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n" +
                "--b1\r\nContent-Type: text/plain\r\n\r\nsee attached\r\n" +
                "--b1\r\nContent-Type: application/pdf\r\nContent-Disposition: attachment; filename=\"quote.pdf\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" +
                Convert.ToBase64String(new byte[2048]) + "\r\n--b1--\r\n");
            var service = new ExchangeService(ExchangeVersion.Exchange2007_SP1)
            {
                Credentials = new WebCredentials("a@contoso.com", "x"),
                ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, "a@contoso.com")
            };
            SqlConnection sql;
            OleDbConnection ole;
            SQLiteConnection lite;
            Assert.True(Common.OpenSQLConnection("", "", "", 0, "", out sql, out ole, out lite, 2, "Test", Path.Combine(folder, "report.sqlite")));
            using (lite)
            {
                new AnalyticsDataCollection().GetMailAttachmentsByFileName(Inbox(), service, "A", "a@contoso.com", "\\Inbox", "Inbox", sql, ole, lite);

                if (lite.State != System.Data.ConnectionState.Open) lite.Open();
                using (var cmd = new SQLiteCommand("SELECT [Type], [Message Subject], [Attachment File Name], [Total Attachment Count], [Total Attachment Size (KB)] FROM tblMailAttachmentsbyFileName", lite))
                using (var reader = cmd.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("Inbound", reader.GetValue(0));
                    Assert.Equal("Quote", reader.GetValue(1));
                    Assert.Equal("quote.pdf", reader.GetValue(2));
                    Assert.Equal(1, Convert.ToInt32(reader.GetValue(3)));
                    Assert.Equal(2.0, Convert.ToDouble(reader.GetValue(4)));
                    Assert.False(reader.Read());
                }
            }
        }
    }
}
