using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Spreadsheet;
using Pelvera.ReportServices;
using Xunit;

namespace Tests.PelveraReportServices
{
    // Every report of 003, 006, 012, 015, 017, 018, 020 and 024 is written by these three classes,
    // called in the same order: mGlob set up, headers added, Start, Append, End.
    public class ReportExportTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "reportexport-" + Guid.NewGuid().ToString("N"));

        public ReportExportTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static DataTable Table(int rows)
        {
            var t = new DataTable();
            t.Columns.Add("Display Name");
            t.Columns.Add("Mailbox Size");
            for (int i = 1; i <= rows; i++)
                t.Rows.Add("User " + i, (i * 10) + " MB");
            return t;
        }

        // As the callers do: counter reset, licence type and record cap copied, IsEval given.
        void Licence(string type, long cap)
        {
            mGlob.ErrLogFilePath = Path.Combine(dir, "error.log");
            mGlob.EvalCounter = 0;
            mGlob.LicenseType = type;
            mGlob.EVAL_RECORD_COUNT = cap;
        }

        string Csv(DataTable t, bool isEval)
        {
            string file = Path.Combine(dir, "report.csv");
            var csv = new CustomCSVExport { Productname = "Pelvera Office 365 Management Suite", ProductVersion = "6.3", InputFileName = file, ReportName = "List of Users" };
            csv.AddReportHeader("Report Name", "List of Users");
            csv.IsEval = isEval;
            csv.StartReportProcessing();
            csv.AppendDataFromDatatable(ref t);
            csv.EndReportProcessing("");
            return file;
        }

        string Xlsx(DataTable t, bool isEval)
        {
            string file = Path.Combine(dir, "report.xlsx");
            mGlob.ExcelColumnCount = t.Columns.Count;
            var xlsx = new CustomExcelExport { Productname = "Pelvera Office 365 Management Suite", productVersion = "6.3", InputFileName = file, Reportname = "List of Users" };
            xlsx.AddReportHeader("Report Name", "List of Users");
            xlsx.IsEval = isEval;
            xlsx.StartReportProcessing();
            xlsx.AppendDataFromDataTable(t);
            xlsx.EndReportProcessing("");
            return file;
        }

        string Html(DataTable t, bool isEval)
        {
            string file = Path.Combine(dir, "report.html");
            var html = new CustomHTMLExport { Productname = "Pelvera Office 365 Management Suite", ProductVersion = "6.3", InputFileName = file, ReportName = "List of Users" };
            html.AddReportHeader("Report Name", "List of Users");
            html.IsEval = isEval;
            html.StartReportProcessing();
            html.AppendDataFromDataTable(ref t);
            html.EndReportProcessing("");
            return file;
        }

        // The rows of the data sheet as text; the sheets in workbook order.
        static List<List<string>> ReadXlsx(string file, out List<string> sheetNames)
        {
            using (var doc = SpreadsheetDocument.Open(file, false))
            {
                Assert.Empty(new OpenXmlValidator().Validate(doc).Select(e => e.Description));
                var wb = doc.WorkbookPart;
                var sheets = wb.Workbook.Sheets.Elements<Sheet>().ToList();
                sheetNames = sheets.Select(s => s.Name.Value).ToList();
                var part = (WorksheetPart)wb.GetPartById(sheets[0].Id);
                return part.Worksheet.GetFirstChild<SheetData>().Elements<Row>()
                    .Select(r => r.Elements<Cell>().Select(c => c.InlineString.Text.Text).ToList()).ToList();
            }
        }

        static List<string> DataRowsAfterHeader(List<List<string>> rows)
        {
            int header = rows.FindIndex(r => r.Count == 2 && r[0] == "Display Name");
            Assert.True(header > 0, "no header row");
            return rows.Skip(header + 1).Select(r => string.Join("|", r)).ToList();
        }

        static List<string> CsvLinesAfterHeader(string file)
        {
            var lines = File.ReadAllLines(file).ToList();
            int header = lines.IndexOf("\"Display Name\",\"Mailbox Size\"");
            Assert.True(header > 0, "no header line");
            return lines.Skip(header + 1).ToList();
        }

        [Fact]
        public void TwoRowsAreWrittenToCsvXlsxAndHtml()
        {
            Licence("", -1);
            var csv = CsvLinesAfterHeader(Csv(Table(2), false));
            Assert.Equal(new[] { "\"User 1\",\"10 MB\"", "\"User 2\",\"20 MB\"" }, csv);
            Assert.StartsWith("\"Pelvera Office 365 Management Suite v6.3\"", File.ReadAllLines(Path.Combine(dir, "report.csv"))[0]);

            Licence("", -1);
            List<string> sheets;
            var rows = ReadXlsx(Xlsx(Table(2), false), out sheets);
            Assert.Equal(new[] { "List of Users" }, sheets);
            Assert.Equal("Pelvera Office 365 Management Suite v6.3", rows[0][0]);
            Assert.Equal(new[] { "Report Name:", "List of Users" }, rows[1]);
            Assert.Equal(new[] { "User 1|10 MB", "User 2|20 MB" }, DataRowsAfterHeader(rows));

            Licence("", -1);
            string html = File.ReadAllText(Html(Table(2), false));
            Assert.Contains("<Th>Display Name</Th>", html);
            Assert.Contains("<Td>User 2</Td>", html);
            Assert.Contains("End of report", html);
        }

        [Fact]
        public void EvaluationCapCutsTheRows()
        {
            // An evaluation export stops after EVAL_RECORD_COUNT records.
            Licence("", 1);
            Assert.Equal(new[] { "\"User 1\",\"10 MB\"" }, CsvLinesAfterHeader(Csv(Table(2), true)));
            Licence("", 1);
            List<string> sheets;
            var rows = ReadXlsx(Xlsx(Table(2), true), out sheets);
            Assert.Equal(new[] { "User 1|10 MB" }, DataRowsAfterHeader(rows));
            // The evaluation workbook carries a second sheet with the note.
            Assert.Equal(new[] { "List of Users", "Evaluation" }, sheets);
            Licence("", 1);
            Assert.DoesNotContain("User 2", File.ReadAllText(Html(Table(2), true)));

            // NFR and Consulting licences are capped too, unless the cap is -1.
            Licence("NFR License", 1);
            Assert.Single(CsvLinesAfterHeader(Csv(Table(2), false)));
            Licence("Consulting License", -1);
            Assert.Equal(2, CsvLinesAfterHeader(Csv(Table(2), false)).Count);
            // The counter is shared by the exports of one run: a spent cap writes nothing more.
            Licence("", 2);
            mGlob.EvalCounter = 1;
            Assert.Single(DataRowsAfterHeader(ReadXlsx(Xlsx(Table(2), true), out sheets)));
        }

        [Fact]
        public void UserReportWithoutExpanderNamesWritesItsRows()
        {
            // The user-report append called with its default (null) parent and child names.
            Licence("", -1);
            string file = Path.Combine(dir, "user.html");
            var html = new CustomHTMLExport { Productname = "Pelvera Office 365 Management Suite", ProductVersion = "6.3", InputFileName = file, ReportName = "List of Users", IsEval = false };
            DataTable t = Table(2);
            string userReport = "TRUE";
            html.StartReportProcessing();
            html.AppendUserReportDataFromDataTable(ref t, ref userReport);
            html.EndReportProcessing("");
            Assert.Contains(">User 2</font></Td>", File.ReadAllText(file));
        }

        [Fact]
        public void AnXlsxReportThatCannotBeMadeFailsAtItsStart()
        {
            // The report's folder is not there, so the workbook can't be created: the caller is told.
            Licence("", -1);
            mGlob.ExcelColumnCount = 2;
            var xlsx = new CustomExcelExport { Productname = "Pelvera Office 365 Management Suite", productVersion = "6.3", InputFileName = Path.Combine(dir, "missing", "report.xlsx"), Reportname = "List of Users", IsEval = false };
            xlsx.AddReportHeader("Report Name", "List of Users");
            Assert.ThrowsAny<IOException>(() => xlsx.StartReportProcessing());
        }

        [Fact]
        public void EmptyTableGivesAFileWithItsHeader()
        {
            Licence("", -1);
            Assert.Equal(new[] { "\"No data is available\"" }, CsvLinesAfterHeader(Csv(Table(0), false)));
            Licence("", -1);
            List<string> sheets;
            var rows = ReadXlsx(Xlsx(Table(0), false), out sheets);
            Assert.Equal(new[] { "No data is available" }, DataRowsAfterHeader(rows));
            Licence("", -1);
            string html = File.ReadAllText(Html(Table(0), false));
            Assert.Contains("<Th>Mailbox Size</Th>", html);
            Assert.Contains("No data is available", html);
        }
    }
}
