using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Pelvera.ReportServices
{
    /// <summary>
    /// The rows of the Excel report: the product line and report headers, the column names, the
    /// records up to the evaluation record cap, and the end of the report. Rows are streamed by
    /// the OpenXmlWriter that StartReportProcessing opens on the first worksheet.
    /// </summary>
    public partial class CustomExcelExport
    {
        // Cell formats of the stylesheet that CreateSpreadsheetWorkbook writes.
        private const uint STYLE_BOLD = 1;
        private const uint STYLE_PARENT = 2;
        private const uint STYLE_CHILD = 3;

        /// <summary>
        /// Creates the workbook with an empty sheet list and the stylesheet of the report.
        /// </summary>
        private void CreateSpreadsheetWorkbook(string filepath)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(filepath, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart wbPart = doc.AddWorkbookPart();
                wbPart.Workbook = new Workbook(new Sheets());
                WorkbookStylesPart stylesPart = wbPart.AddNewPart<WorkbookStylesPart>();
                stylesPart.Stylesheet = new Stylesheet(
                    new Fonts(new Font(), new Font(new Bold())),
                    new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }),
                              new Fill(new PatternFill { PatternType = PatternValues.Gray125 }),
                              new Fill(new PatternFill(new ForegroundColor { Rgb = "FFC8D9ED" }) { PatternType = PatternValues.Solid }),
                              new Fill(new PatternFill(new ForegroundColor { Rgb = "FFE1F1FE" }) { PatternType = PatternValues.Solid })),
                    new Borders(new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder())),
                    new CellFormats(new CellFormat(),
                                    new CellFormat { FontId = 1, ApplyFont = true },
                                    new CellFormat { FontId = 1, FillId = 2, ApplyFont = true, ApplyFill = true },
                                    new CellFormat { FontId = 1, FillId = 3, ApplyFont = true, ApplyFill = true }));
                stylesPart.Stylesheet.Save();
                wbPart.Workbook.Save();
            }
        }

        /// <summary>
        /// Sets the rows a worksheet holds: 65,536 for the XLS format, else 1,048,576 (XLSX, which
        /// an empty or unknown format becomes).
        /// </summary>
        private void GetRowsPerSheetInfo(ref string reportFormat)
        {
            if (string.Equals(reportFormat, "XLS", StringComparison.InvariantCultureIgnoreCase))
                RowsPerPage = 65536;
            else
            {
                reportFormat = "XLSX";
                RowsPerPage = (long)Math.Pow(2.0, 20.0);
            }
        }

        /// <summary>
        /// Adds an empty worksheet at the end of the workbook file.
        /// </summary>
        private void InsertWorksheet(string docName)
        {
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(docName, true))
            {
                WorksheetPart newWorksheetPart = doc.WorkbookPart.AddNewPart<WorksheetPart>();
                newWorksheetPart.Worksheet = new Worksheet(new SheetData());
                newWorksheetPart.Worksheet.Save();
                AddSheet(doc.WorkbookPart, newWorksheetPart);
            }
        }

        private static Sheet AddSheet(WorkbookPart wbPart, WorksheetPart part)
        {
            Sheets sheets = wbPart.Workbook.GetFirstChild<Sheets>();
            uint sheetId = 1;
            if (sheets.Elements<Sheet>().Any())
                sheetId = sheets.Elements<Sheet>().Max(s => s.SheetId.Value) + 1;
            Sheet sheet = new Sheet { Id = wbPart.GetIdOfPart(part), SheetId = sheetId, Name = "Sheet" + sheetId };
            sheets.Append(sheet);
            wbPart.Workbook.Save();
            return sheet;
        }

        private WorksheetPart SelectWorksheetPart(WorksheetPart part)
        {
            return part;
        }

        /// <summary>
        /// Appends the rows of the table; the first call writes the product line, the report
        /// headers and the column names.
        /// </summary>
        public void AppendDataFromDataTable(DataTable objRecords)
        {
            try
            {
                WriteReportInfo();
                if (!IsHeaderWritten)
                {
                    IsHeaderWritten = true;
                    WriteRow(objRecords.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList(), STYLE_BOLD);
                }
                foreach (DataRow dr in objRecords.Rows)
                {
                    if (EvalLimiter)
                        break;
                    DataAvailable = true;
                    WriteRow(dr.ItemArray.Select(v => v.ToString()).ToList(), 0);
                    CountRecord();
                }
                IsRecordSetAdded = true;
            }
            catch (Exception e)
            {
                ProjectData.SetProjectError(e);
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, MODULE_NAME, "AppendDataFromDataTable");
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Appends the rows of a grouped user report as CustomHTMLExport lays it out: a parent row
        /// (the ParentExpanderName column) before each row whose comparison column is
        /// ParentColumnName, a child row (the ChildExpanderName column) unless UserReport is
        /// "TRUE", and the row's columns from the comparison column on.
        /// </summary>
        public void AppendUserReportDataFromDataTable(DataTable objRecords, string UserReport, string ParentExpanderName = null, string ChildExpanderName = null, string ParentColumnName = null, string ChildColumnName = null)
        {
            int count = 0;
            int startPosition = 0;
            int childCreaterposition = 0;
            try
            {
                WriteReportInfo();
                int parentPosition = string.IsNullOrEmpty(ParentExpanderName) ? -1 : objRecords.Columns.IndexOf(ParentExpanderName);
                int childPosition = string.IsNullOrEmpty(ChildExpanderName) ? -1 : objRecords.Columns.IndexOf(ChildExpanderName);
                if (!string.IsNullOrEmpty(ParentColumnName))
                {
                    startPosition = string.IsNullOrEmpty(ChildColumnName) ? 1 : 2;
                    childCreaterposition = startPosition - 1;
                }
                foreach (DataRow dr in objRecords.Rows)
                {
                    if (EvalLimiter)
                        break;
                    DataAvailable = true;
                    count = checked(count + 1);
                    if (parentPosition >= 0 && string.Equals(dr[startPosition].ToString(), ParentColumnName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (childPosition < 0 || string.Equals(dr[childCreaterposition].ToString(), ChildColumnName, StringComparison.InvariantCultureIgnoreCase) || count == 1)
                            WriteRow(new List<string> { dr[parentPosition].ToString() }, STYLE_PARENT);
                        if (childPosition >= 0 && !string.Equals(UserReport, "TRUE", StringComparison.InvariantCultureIgnoreCase))
                            WriteRow(new List<string> { dr[childPosition].ToString() }, STYLE_CHILD);
                    }
                    List<string> values = new List<string>();
                    for (int i = startPosition; i < objRecords.Columns.Count; i++)
                        values.Add(dr[i].ToString());
                    WriteRow(values, 0);
                    CountRecord();
                }
                IsRecordSetAdded = true;
            }
            catch (Exception e)
            {
                ProjectData.SetProjectError(e);
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, MODULE_NAME, "AppendUserReportDataFromDataTable");
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Finishes the report: a no-data row when no record was written and the legends, closes
        /// the worksheet, writes the evaluation note on the evaluation worksheet, names the sheets
        /// and saves the file.
        /// </summary>
        public void EndReportProcessing(string legends = "")
        {
            try
            {
                WriteReportInfo();
                if (!DataAvailable)
                {
                    AddedRowIndex++;
                    WriteRow(new List<string> { "No data is available" }, 0);
                }
                if (!string.IsNullOrEmpty(legends))
                {
                    AddedRowIndex++;
                    WriteRow(new List<string> { legends }, 0);
                }
                ExcelReportwriter.WriteEndElement();
                ExcelReportwriter.WriteEndElement();
                ExcelReportwriter.Close();
                ExcelReportwriter = null;

                Sheets sheets = workbookPart.Workbook.GetFirstChild<Sheets>();
                string dataSheetId = workbookPart.GetIdOfPart(Items[checked((int)StartIndex)]);
                string sheetName = SheetName(Reportname);
                if (sheetName.Length > 0)
                    sheets.Elements<Sheet>().First(s => s.Id.Value == dataSheetId).Name = sheetName;
                if (IsEval && Items.Count > 1)
                {
                    WorksheetPart evalPart = Items.First(p => !ReferenceEquals(p, Items[checked((int)StartIndex)]));
                    evalPart.Worksheet = new Worksheet(new SheetData(new Row(NewCell("A1", "Note: This evaluation version exports only " + Conversions.ToString(mGlob.EVAL_RECORD_COUNT) + " records.", STYLE_BOLD)) { RowIndex = 1 }));
                    evalPart.Worksheet.Save();
                    string evalSheetId = workbookPart.GetIdOfPart(evalPart);
                    sheets.Elements<Sheet>().First(s => s.Id.Value == evalSheetId).Name = "Evaluation";
                }
                workbookPart.Workbook.Save();
                myDoc.Dispose();
                myDoc = null;
            }
            catch (Exception e)
            {
                ProjectData.SetProjectError(e);
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, MODULE_NAME, "EndReportProcessing");
                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Writes the product line and the report headers, once, followed by an empty row.
        /// </summary>
        private void WriteReportInfo()
        {
            if (IsProductInfoWritten)
                return;
            IsProductInfoWritten = true;
            WriteRow(new List<string> { Productname + " v" + productVersion, Conversions.ToString(DateTime.Now) }, STYLE_BOLD);
            foreach (KeyValuePair<string, string> header in ReportHeaders)
                WriteRow(new List<string> { header.Key + ":", header.Value }, 0);
            AddedRowIndex++;
        }

        /// <summary>
        /// Counts a written record against the evaluation cap, as CustomHTMLExport does.
        /// </summary>
        private void CountRecord()
        {
            if (IsEval)
            {
                mGlob.EvalCounter++;
                if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                    EvalLimiter = true;
            }
            else if (string.Compare(mGlob.LicenseType, "NFR License") == 0 | string.Compare(mGlob.LicenseType, "Consulting License") == 0)
            {
                if (mGlob.EVAL_RECORD_COUNT != -1)
                {
                    mGlob.EvalCounter++;
                    if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                        EvalLimiter = true;
                }
            }
        }

        /// <summary>
        /// Streams one row of text cells; a full worksheet continues on a new one.
        /// </summary>
        private void WriteRow(IList<string> values, uint styleIndex)
        {
            if (AddedRowIndex >= RowsPerPage)
                NextWorksheet();
            AddedRowIndex++;
            ExcelReportwriter.WriteStartElement(new Row(), new List<OpenXmlAttribute> { new OpenXmlAttribute("r", null, AddedRowIndex.ToString()) });
            for (int i = 0; i < values.Count; i++)
                ExcelReportwriter.WriteElement(NewCell(GetColumnCell(i) + AddedRowIndex.ToString(), values[i], styleIndex));
            ExcelReportwriter.WriteEndElement();
        }

        /// <summary>
        /// Closes the full worksheet and streams on into a new one at the end of the workbook.
        /// </summary>
        private void NextWorksheet()
        {
            ExcelReportwriter.WriteEndElement();
            ExcelReportwriter.WriteEndElement();
            ExcelReportwriter.Close();
            worksheetPartItem = workbookPart.AddNewPart<WorksheetPart>();
            AddSheet(workbookPart, worksheetPartItem);
            ExcelReportwriter = OpenXmlWriter.Create(worksheetPartItem);
            ExcelReportwriter.WriteStartElement(new Worksheet());
            ExcelReportwriter.WriteStartElement(new SheetData());
            AddedRowIndex = 0;
        }

        private static Cell NewCell(string reference, string value, uint styleIndex)
        {
            Cell cell = new Cell(new InlineString(new Text(XmlText(value)) { Space = SpaceProcessingModeValues.Preserve })) { CellReference = reference, DataType = CellValues.InlineString };
            if (styleIndex != 0)
                cell.StyleIndex = styleIndex;
            return cell;
        }

        /// <summary>
        /// The column letters of a zero-based column index (0 is A, 26 is AA), kept in ColumnCells.
        /// </summary>
        private string GetColumnCell(int index)
        {
            string key = index.ToString();
            string letters;
            if (!ColumnCells.TryGetValue(key, out letters))
            {
                letters = string.Empty;
                for (int n = index + 1; n > 0; n = (n - 1) / 26)
                    letters = (char)('A' + (n - 1) % 26) + letters;
                ColumnCells[key] = letters;
            }
            return letters;
        }

        /// <summary>
        /// Drops the characters XML can't hold (control characters other than tab and line breaks).
        /// </summary>
        private static string XmlText(string value)
        {
            if (value == null)
                return string.Empty;
            StringBuilder text = new StringBuilder(value.Length);
            foreach (char c in value)
                if (c >= ' ' || c == '\t' || c == '\n' || c == '\r')
                    text.Append(c);
            return text.ToString();
        }

        /// <summary>
        /// A worksheet name from the report name: at most 31 characters, without : \ / ? * [ ].
        /// </summary>
        private static string SheetName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return string.Empty;
            string sheetName = new string(name.Where(c => ":\\/?*[]".IndexOf(c) < 0).ToArray()).Trim();
            return sheetName.Length > 31 ? sheetName.Substring(0, 31) : sheetName;
        }
    }
}
