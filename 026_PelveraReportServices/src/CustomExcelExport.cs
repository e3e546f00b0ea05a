using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.IO;
using DocumentFormat;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Pelvera.ReportServices
{
    public partial class CustomExcelExport
    {
        public const string MODULE_NAME = "Pelvera.ReportServices - CustomExcelExport";

        public CustomExcelExport()
        {
            Dictionary<string, string> o = new Dictionary<string, string>();
            ReportHeaders = new Dictionary<string, string>();
            InputFileName = string.Empty;
            DataAvailable = false;
            IsHeaderWritten = false;
            IsProductInfoWritten = false;
            // This is 2^20 = 1,048,576, the row limit of a single worksheet in the xlsx format.
            RowsPerPage = (long)Math.Pow(2.0, 20.0);
            // New instances start in evaluation mode, which adds the extra worksheet in
            // StartReportProcessing, until a caller sets IsEval to false.
            IsEval = true;
            EvalLimiter = false;
            // This dictionary starts empty and holds the column cells of the report.
            ColumnCells = o;
        }

        private bool _IsHeaderWritten;

        private bool IsHeaderWritten
        {
            [DebuggerNonUserCode]
            get
            {
                return _IsHeaderWritten;
            }
            [DebuggerNonUserCode]
            set
            {
                _IsHeaderWritten = value;
            }
        }

        private bool _IsProductInfoWritten;

        private bool IsProductInfoWritten
        {
            [DebuggerNonUserCode]
            get
            {
                return _IsProductInfoWritten;
            }
            [DebuggerNonUserCode]
            set
            {
                _IsProductInfoWritten = value;
            }
        }

        private string _XLSVersion;

        public string XLSVersion
        {
            [DebuggerNonUserCode]
            get
            {
                return _XLSVersion;
            }
            [DebuggerNonUserCode]
            set
            {
                _XLSVersion = value;
            }
        }

        private long _RowsPerPage;

        private long RowsPerPage
        {
            [DebuggerNonUserCode]
            get
            {
                return _RowsPerPage;
            }
            [DebuggerNonUserCode]
            set
            {
                _RowsPerPage = value;
            }
        }

        /// <summary>
        /// Holds the Product Information that should be written to the file. 
        /// </summary>
        private string _Productname;

        public string Productname
        {
            [DebuggerNonUserCode]
            get
            {
                return _Productname;
            }
            [DebuggerNonUserCode]
            set
            {
                _Productname = value;
            }
        }

        /// <summary>
        /// Holds the Product Version Information that should be written to the file. 
        /// </summary>
        private string _productVersion;

        public string productVersion
        {
            [DebuggerNonUserCode]
            get
            {
                return _productVersion;
            }
            [DebuggerNonUserCode]
            set
            {
                _productVersion = value;
            }
        }

        /// <summary>
        /// Holds the Excel Report File Name.
        /// </summary>
        private string _Reportname;

        public string Reportname
        {
            [DebuggerNonUserCode]
            get
            {
                return _Reportname;
            }
            [DebuggerNonUserCode]
            set
            {
                _Reportname = value;
            }
        }

        /// <summary>
        /// This flag is used to when Evaluation  Building.
        /// </summary>
        private bool _IsEval;

        public bool IsEval
        {
            [DebuggerNonUserCode]
            get
            {
                return _IsEval;
            }
            [DebuggerNonUserCode]
            set
            {
                _IsEval = value;
            }
        }

        /// <summary>
        /// This flag is used to restrict the no. of records when it is Evaluation  Building.
        /// </summary>
        private bool _EvalLimiter;

        private bool EvalLimiter
        {
            [DebuggerNonUserCode]
            get
            {
                return _EvalLimiter;
            }
            [DebuggerNonUserCode]
            set
            {
                _EvalLimiter = value;
            }
        }

        /// <summary>
        /// Holds Excel Report Column Cells
        /// </summary>
        private Dictionary<string, string> _ColumnCells;

        private Dictionary<string, string> ColumnCells
        {
            [DebuggerNonUserCode]
            get
            {
                return _ColumnCells;
            }
            [DebuggerNonUserCode]
            set
            {
                _ColumnCells = value;
            }
        }

        /// <summary>
        /// method added to implement the Report Headers in Excel Report.
        /// </summary>
        public void AddReportHeader(string HeaderName, string HeaderValue)
        {
            // Dictionary.Add throws ArgumentException on a duplicate header name and
            // ArgumentNullException on a null name, so each header name can be added only once.
            ReportHeaders.Add(HeaderName, HeaderValue);
        }

        private bool _dataAvaiable;

        /// <summary>
        /// Holds the value that the data is loaded or not.
        /// </summary>
        public bool DataAvailable
        {
            get
            {
                return _dataAvaiable;
            }
            set
            {
                _dataAvaiable = value;
            }
        }

        private string _InputFileName;

        /// <summary>
        /// Holds the Excel File for inserting the records.
        /// </summary>
        public string InputFileName
        {
            get
            {
                return _InputFileName;
            }
            set
            {
                _InputFileName = value;
            }
        }

        private bool _RecordSetAdded;

        public bool IsRecordSetAdded
        {
            get
            {
                return _RecordSetAdded;
            }
            set
            {
                _RecordSetAdded = value;
            }
        }

        /// <summary>
        /// Holds the Report is initialized or not.
        /// </summary>
        private bool _ReportInitialized;

        public bool IsReportInitialized
        {
            get
            {
                return _ReportInitialized;
            }
            set
            {
                _ReportInitialized = value;
            }
        }

        private StreamWriter _ItemWriter;

        public StreamWriter ItemWriter
        {
            get
            {
                return _ItemWriter;
            }
            set
            {
                _ItemWriter = value;
            }
        }

        private Dictionary<string, string> _ReportHeaders;

        public Dictionary<string, string> ReportHeaders
        {
            get
            {
                return _ReportHeaders;
            }
            set
            {
                _ReportHeaders = value;
            }
        }

        /// <summary>
        /// Initializes the Excel file for writing records.
        /// This creates the Excel file defined in the InputFileName, adds the worksheets, opens it and initializes the OpenXMLWriter.
        /// Then the Worksheet, Column and Sheet Data tags of the target sheet are written.
        /// </summary>
        public void StartReportProcessing()
        {
            try
            {
                CreateSpreadsheetWorkbook(InputFileName);
                string reportFormat = mGlob.ReportFormat;
                // GetRowsPerSheetInfo may change the report format, so the value is passed by ref
                // and written back to mGlob.
                GetRowsPerSheetInfo(ref reportFormat);
                mGlob.ReportFormat = reportFormat;
                // Evaluation builds get one extra worksheet, two in place of one. This is added on
                // top of whatever CreateSpreadsheetWorkbook itself creates.
                if (IsEval)
                {
                    for (int sheetIndex = 1; sheetIndex <= 2; sheetIndex++)
                        InsertWorksheet(InputFileName);
                }
                else
                {
                    for (int sheetIndex = 1; sheetIndex <= 1; sheetIndex++)
                        InsertWorksheet(InputFileName);
                }
                // Reopens the file that CreateSpreadsheetWorkbook and InsertWorksheet have already
                // built, so every worksheet part exists before streaming starts. It is opened
                // editable because the OpenXmlWriter writes into one of its parts.
                myDoc = SpreadsheetDocument.Open(InputFileName, true);
                workbookPart = myDoc.WorkbookPart;
                Items = Enumerable.ToList<WorksheetPart>(Enumerable.Select<WorksheetPart, WorksheetPart>(workbookPart.WorksheetParts, new Func<WorksheetPart, WorksheetPart>(SelectWorksheetPart)));
                if (Items.Count > 0)
                    worksheetPartItem = Items[checked((int)StartIndex)];
                // The writer streams into the target part, so elements must be closed in reverse
                // order of opening. Worksheet and SheetData stay open when this method returns,
                // and the code that writes rows has to end them.
                ExcelReportwriter = OpenXmlWriter.Create(worksheetPartItem);
                // Worksheet is opened first because Columns and SheetData are its children, and
                // Columns has to come before SheetData in the sheet XML.
                ExcelReportwriter.WriteStartElement(new Worksheet());
                // When the column count is zero no Columns element is written, and Excel uses its
                // default widths.
                if (mGlob.ExcelColumnCount != 0)
                {
                    ExcelReportwriter.WriteStartElement(new Columns());
                    List<OpenXmlAttribute> oxa = new List<OpenXmlAttribute>();
                    oxa.Add(new OpenXmlAttribute("min", null, "1"));
                    // A single Column entry covers columns 1 through ExcelColumnCount. For
                    // example, a count of 8 gives min=1, max=8 and a width of 25 for all eight
                    // columns.
                    oxa.Add(new OpenXmlAttribute("max", null, (mGlob.ExcelColumnCount).ToString()));
                    oxa.Add(new OpenXmlAttribute("width", null, "25"));
                    oxa.Add(new OpenXmlAttribute("bestFit", null, "1"));
                    // Column is empty, so it is closed at once. The second WriteEndElement closes
                    // Columns before SheetData opens.
                    ExcelReportwriter.WriteStartElement(new Column(), oxa);
                    ExcelReportwriter.WriteEndElement();
                    ExcelReportwriter.WriteEndElement();
                }
                ExcelReportwriter.WriteStartElement(new SheetData());
            }
            catch (Exception e)
            {
                // Errors are reported the VB way: the exception is set as the project error so
                // that Err() can supply its number and description to the log, and it is then
                // cleared. The exception is rethrown, so the caller stops there and does not go
                // on with a writer left null or half started.
                ProjectData.SetProjectError(e);
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, MODULE_NAME, "StartReportProcessing");
                ProjectData.ClearProjectError();
                throw;
            }
        }

        /// <summary>
        /// Excel Report Writer
        /// </summary>
        private OpenXmlWriter _ExcelReportwriter;

        private OpenXmlWriter ExcelReportwriter
        {
            [DebuggerNonUserCode]
            get
            {
                return _ExcelReportwriter;
            }
            [DebuggerNonUserCode]
            set
            {
                _ExcelReportwriter = value;
            }
        }

        /// <summary>
        /// Holds all worsheets in the Excel document
        /// </summary>
        private List<WorksheetPart> _Items;

        private List<WorksheetPart> Items
        {
            [DebuggerNonUserCode]
            get
            {
                return _Items;
            }
            [DebuggerNonUserCode]
            set
            {
                _Items = value;
            }
        }

        private WorksheetPart _worksheetPartItem;

        private WorksheetPart worksheetPartItem
        {
            [DebuggerNonUserCode]
            get
            {
                return _worksheetPartItem;
            }
            [DebuggerNonUserCode]
            set
            {
                _worksheetPartItem = value;
            }
        }

        private SpreadsheetDocument _myDoc;

        private SpreadsheetDocument myDoc
        {
            [DebuggerNonUserCode]
            get
            {
                return _myDoc;
            }
            [DebuggerNonUserCode]
            set
            {
                _myDoc = value;
            }
        }

        private WorkbookPart _workbookPart;

        private WorkbookPart workbookPart
        {
            [DebuggerNonUserCode]
            get
            {
                return _workbookPart;
            }
            [DebuggerNonUserCode]
            set
            {
                _workbookPart = value;
            }
        }


        /// <summary>
        /// Holds the index of the sheet in which the records are written
        /// </summary>
        private long _StartIndex;

        /// <summary>
        /// This is a zero-based position into Items, and it decides which worksheet receives the
        /// streamed rows.
        /// </summary>
        private long StartIndex
        {
            [DebuggerNonUserCode]
            get
            {
                return _StartIndex;
            }
            [DebuggerNonUserCode]
            set
            {
                _StartIndex = value;
            }
        }

        /// <summary>
        /// Holds the cuurent row number in the Excel file.
        /// </summary>
        private long _AddedRowIndex;

        /// <summary>
        /// This counts the rows written so far and is compared with RowsPerPage, which caps the
        /// rows on one sheet.
        /// </summary>
        private long AddedRowIndex
        {
            [DebuggerNonUserCode]
            get
            {
                return _AddedRowIndex;
            }
            [DebuggerNonUserCode]
            set
            {
                _AddedRowIndex = value;
            }
        }

        /// <summary>
        /// Holds the Worksheets  that are to be removed from the documents.
        /// </summary>
        private List<WorksheetPart> _RemoveItems;
        private List<WorksheetPart> RemoveItems
        {
            [DebuggerNonUserCode]
            get
            {
                return _RemoveItems;
            }
            [DebuggerNonUserCode]
            set
            {
                _RemoveItems = value;
            }
        }
    }
}
