/*
 * Builds one HTML report file in stages, reopening the file at InputFileName for every stage
 * instead of keeping a writer open between calls. StartReportProcessing runs first: it creates or
 * overwrites the file and writes the page head, a product banner and a table of the ReportHeaders
 * pairs, then opens the data table and its first row. The Append methods add rows from data
 * readers, a grid view or a data table, and whichever runs first closes that row, most of them
 * after writing header cells into it; EndReportProcessing then closes the table and the page.
 * IsReportInitialized, DataAvailable and EvalLimiter carry state from one call to the next, while
 * the row limit counter is kept in mGlob. Exceptions inside AddReportHeader and the report-writing
 * methods are caught and passed to mGlob.WriteToLog rather than rethrown.
 */
#region USINGS

using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

#endregion USINGS

namespace Pelvera.ReportServices
{
    /// <summary>
    /// Custom reports generating classes
    /// </summary>
    public class CustomHTMLExport
    {

        #region "Declarations"

        /// <summary>
        /// Written without escaping into the Title element by StartReportProcessing.
        /// </summary>
        private string _ReportName;
        private string _Productname;
        private string _ProductVersion;
        /// <summary>
        /// Path of the report being written. StartReportProcessing truncates or creates it, and
        /// every Append method and EndReportProcessing reopen it in append mode, so it must name
        /// the same file for the whole report.
        /// </summary>
        private string _InputFileName;
        /// <summary>
        /// Label and value pairs shown in the info table near the top of the page; values are
        /// escaped there but labels are not. AddReportHeader uses Dictionary.Add, so each label can
        /// appear only once.
        /// </summary>
        private Dictionary<string, string> _ReportHeaders;
        /// <summary>
        /// When true, each row written by an Append method advances mGlob.EvalCounter toward
        /// mGlob.EVAL_RECORD_COUNT; the constructor starts it as true.
        /// </summary>
        private bool _IsEval;
        /// <summary>
        /// Set when any Append call reads its first row, and not cleared anywhere in this class;
        /// EndReportProcessing shows its no-data message only while it is false.
        /// </summary>
        private bool _DataAvailable;
        /// <summary>
        /// Marks that the header row opened by StartReportProcessing has been closed. The first
        /// Append call sets it and writes the header cells. Nothing resets it, so if the same
        /// instance is used for a second report after another StartReportProcessing call, no header
        /// cells are written.
        /// </summary>
        private bool _IsReportInitialized;
        private bool _IsRecordSetAdded;
        /// <summary>
        /// Raised when the mGlob counter reaches EVAL_RECORD_COUNT. AppendDataFromGridView and
        /// AppendDataFromDataTable skip every row while it is set.
        /// AppendUserReportDataFromDataTable lets it hold back only count and DataAvailable, and
        /// the data reader methods do not read it.
        /// </summary>
        private bool _EvalLimiter;
        /// <summary>
        /// Holds a writer only during one public call: each call creates a new StreamWriter over
        /// InputFileName and, when it finishes normally, closes it and sets the field back to null.
        /// </summary>
        private StreamWriter _HTMLWriter;
        /// <summary>
        /// Assembly file/Class name for reporting log events.
        /// </summary>
        private string strAssemblyName = "Pelvera.ReportServices - CustomHTMLExport";

        /// <summary>
        /// Charset text written into the page's Meta element; it is only text and does not set the
        /// encoding that any writer uses.
        /// </summary>
        private string EncodingType = "UTF-8";

        #endregion

        #region "Constructor"

        /// <summary>
        /// Public constructor
        /// </summary>
        public CustomHTMLExport()
        {
            // The dictionary has to exist before AddReportHeader or StartReportProcessing run,
            // since both use it without a null check.
            this.ReportHeaders = new Dictionary<string, string>();
            // Every instance starts in evaluation mode, where each written row counts toward the
            // mGlob limit; a caller that should not be limited this way sets IsEval to false
            // before appending.
            this.IsEval = true;
            this.EvalLimiter = false;
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// Gets or sets report name for the custom report
        /// </summary>
        public string ReportName
        {
            get { return _ReportName; }
            set { _ReportName = value; }
        }

        /// <summary>
        /// Gets or sets product name
        /// </summary>
        public string Productname
        {
            get { return _Productname; }
            set { _Productname = value; }
        }

        /// <summary>
        /// Gets or sets product version
        /// </summary>
        public string ProductVersion
        {
            get { return _ProductVersion; }
            set { _ProductVersion = value; }
        }

        /// <summary>
        /// Gets or sets output file name of the custom report [Ex. D:\Report.HTML]
        /// </summary>
        public string InputFileName
        {
            get { return _InputFileName; }
            set { _InputFileName = value; }
        }                     

        /// <summary>
        /// Gets or sets headers of the custom report
        /// </summary>
        public Dictionary<string, string> ReportHeaders
        {
            get { return _ReportHeaders; }
            set { _ReportHeaders = value; }
        }

        /// <summary>
        /// Gets or sets value to indicate trial edition
        /// </summary>
        public bool IsEval
        {
            get { return _IsEval; }
            set { _IsEval = value; }
        }

        private bool DataAvailable
        {
            get { return _DataAvailable; }
            set { _DataAvailable = value; }
        }

        private bool IsReportInitialized
        {
            get { return _IsReportInitialized; }
            set { _IsReportInitialized = value; }
        }

        private bool IsRecordSetAdded
        {
            get { return _IsRecordSetAdded; }
            set { _IsRecordSetAdded = value; }
        }

        private bool EvalLimiter
        {
            get { return _EvalLimiter; }
            set { _EvalLimiter = value; }
        }

        private StreamWriter HTMLWriter
        {
            get { return _HTMLWriter; }
            set { _HTMLWriter = value; }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Adds a header value for the custom report
        /// </summary>
        /// <param name="HeaderName">Header key</param>
        /// <param name="HeaderValue">Header value</param>
        public void AddReportHeader(string HeaderName, string HeaderValue)
        {
            try
            {
                // Dictionary.Add throws for a duplicate or null key; the catch below logs it and
                // leaves the dictionary unchanged. Adding 'Server' twice therefore keeps the first
                // value, and the info table shows one Server row.
                this.ReportHeaders.Add(HeaderName, HeaderValue);
            }
            catch (Exception ex)
            {
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "AddReportHeader");
            }

        }

        /// <summary>
        /// Writes comparison rows from a SqlDataReader. Each row shows only the Headers that come
        /// before the one named columnName; that column is read but not shown, and its value
        /// decides where black separator rows go. The colour maps and lists drive one background
        /// colour and one font decision per row. Rows whose 'Folder Path' repeats the previous
        /// row's have their folder cells blanked. The reader must expose a 'Folder Path' column,
        /// because it is read after every written row.
        /// </summary>
        public void AppendDatareaderforCompareACLUsingSQL(SqlDataReader dataReader, List<string> Headers, bool IsHighlightNeeded = false, Dictionary<string, string> ItemstoHighlightwithColor = null, string Columnkey = "", List<string> ItemstoHiglight = null, List<string> PermissionstoHighlight = null, List<string> AccounttoHighlight = null, bool IsCompareACLs = false, Dictionary<string, string> ItemstoHighlightwithBackColor = null, string columnName = "")
        {
            string colorx = "";
            StringBuilder Value = new StringBuilder();
            bool blnHighlightFound = false;
            string strFontColor = "";
            string prevFolder = "";
            int count = 0;
            bool compare = false;
            bool blnHighlightFoundpermission = false;
            bool blnHighlightFoundfolder = false;
            bool blnHighlightFoundaccount = false;
            List<string> chlist = new List<string>();
            List<string> columnstobehighlist = new List<string>();
            string FromHasValue = "No";
            bool Iscolumnhighilighted = false;
            try
            {
                // Append mode keeps everything written by StartReportProcessing and earlier calls.
                // This writer uses the StreamWriter default encoding rather than the explicit
                // Encoding.UTF8 that AppendDatareaderforSQL and AppendDatareaderforMDB pass.
                this.HTMLWriter = new StreamWriter(this.InputFileName, true);

                if (!this.IsReportInitialized)
                {
                    this.IsReportInitialized = true;                   
                    // Header cells stop at columnName, so that header and every header listed
                    // after it get no Th cell. The data cells below stop at the same place, which
                    // keeps the columns aligned. With columnName left at its empty default, no
                    // header equals it and all headers are written.
                    foreach (string strItem1 in Headers)
                    {
                        if (Headers.Count >= 1)
                        {
                            if (string.Equals(strItem1, columnName, StringComparison.InvariantCultureIgnoreCase))
                                break;
                            else
                                HTMLWriter.WriteLine("     <Th>" + strItem1 + "</Th>");
                        }
                    }
                    // With highlighting requested and no font-colour map, a Highlight Comments
                    // header cell follows the shown headers.
                    if (IsHighlightNeeded & ItemstoHighlightwithColor == null)
                    {
                        HTMLWriter.WriteLine("  <Th>Highlight Comments </Th>");
                        IsHighlightNeeded = true;
                    }
                    HTMLWriter.WriteLine("    </Tr>");
                }
                // Only the keys of the two colour maps are copied into lists; when a key matches
                // during the row scans, its colour is read back from the map by that key.
                if (IsHighlightNeeded & !(ItemstoHighlightwithColor == null))
                {                    
                    foreach (string strItem in ItemstoHighlightwithColor.Keys)
                    {
                        columnstobehighlist.Add(strItem);
                    }
                }
                if (IsHighlightNeeded & !(ItemstoHighlightwithBackColor == null))
                {
                    foreach (string strItem in ItemstoHighlightwithBackColor.Keys)
                    {
                        chlist.Add(strItem);
                    }
                }
                // No EvalLimiter test guards this loop. In a limited mode, if the counter already
                // stands at or above the limit, the first row is still written, and the check
                // after it then stops the loop.
                while (dataReader.Read())
                {
                    if (!this.DataAvailable) this.DataAvailable = true;

                    // Inserts a separator row when the columnName value equals FromHasValue, which
                    // starts as 'No' and flips between 'No' and 'Yes' after each separator. For
                    // the values No, No, Yes, Yes, No, separators go before rows 1, 3 and 5. The
                    // match is ordinal and case-sensitive, so 'no' or 'YES' never produces a
                    // separator.
                    foreach (string strItem in Headers)
                    {
                        if (string.Equals(strItem, columnName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (string.Equals(dataReader[strItem].ToString(), FromHasValue))
                            {                              
                                HTMLWriter.WriteLine("    <Tr Class='Tr'>");
                                // The separator carries one black cell per header before
                                // columnName, the same count as a data row, and it is written
                                // before the data row that triggered it.
                                foreach (string strItem1 in Headers)
                                {
                                    if (string.Equals(strItem1, columnName, StringComparison.InvariantCultureIgnoreCase))
                                        break;
                                    else
                                        HTMLWriter.WriteLine("     <Td Style=background-color:Black> </Td>");
                                }
                                HTMLWriter.WriteLine("    </Tr>");
                                if (string.Compare(FromHasValue, "No", false) == 0)
                                    FromHasValue = "Yes";
                                else if (string.Compare(FromHasValue, "Yes", false) == 0)
                                    FromHasValue = "No";
                            }                            
                        }
                    }
                    HTMLWriter.WriteLine("    <Tr Class='Tr'>");
                    // compare belongs to one row: it records that a folder cell in this row was
                    // blanked, so any later folder cell in the same row is blanked as well.
                    compare = false;
                    // Chooses the row's background colour. For every header and every back-colour
                    // key, a true result from mGlob.IsListContaningValueForBackColor sets colorx
                    // from the map, but only for the keys 'Yes' and 'No' in any case, and a later
                    // match overwrites an earlier one. colorx is declared outside the row loop and
                    // is not cleared, so a row without a match keeps the colour of an earlier row.
                    // Until the first match, cells carry an empty background-color.
                    foreach (string listitem in Headers)
                    {
                        if (IsHighlightNeeded & !(ItemstoHighlightwithBackColor == null))
                        {
                            foreach (string color in chlist)
                            {
                                if (Conversions.ToBoolean(mGlob.IsListContaningValueForBackColor(dataReader[listitem].ToString(), color, listitem, columnName, ref blnHighlightFoundpermission)))
                                {
                                    if (string.Equals("Yes", color, StringComparison.InvariantCultureIgnoreCase))
                                        colorx = ItemstoHighlightwithBackColor[color];
                                    else if (string.Equals("No", color, StringComparison.InvariantCultureIgnoreCase))
                                        colorx = ItemstoHighlightwithBackColor[color];
                                }
                            }
                        }
                    }
                    // Finds the first header whose value triggers a font decision. Both flags are
                    // reset at the top of each header, and the loop breaks right after either is
                    // set. After the loop at most one of them is true, and it applies to every
                    // cell of the row. The 'Modified' key and every other key take their colour
                    // the same way, from ItemstoHighlightwithColor by the matched key.
                    foreach (string str in Headers)
                    {
                        blnHighlightFound = false;
                        Iscolumnhighilighted = false;
                        if (IsHighlightNeeded & !(ItemstoHighlightwithColor == null))
                        {
                            foreach (string strColheader in columnstobehighlist)
                            {
                                if (Conversions.ToBoolean(mGlob.IsListContaningValue(dataReader[str].ToString(), strColheader, str, Columnkey, ref blnHighlightFoundpermission)))
                                {
                                    Iscolumnhighilighted = true;
                                    if (string.Equals("Modified", strColheader, StringComparison.InvariantCultureIgnoreCase))
                                        strFontColor = ItemstoHighlightwithColor[strColheader];
                                    else
                                    {
                                        strFontColor = ItemstoHighlightwithColor[strColheader];
                                    }
                                    break;
                                }

                            }
                            if (Iscolumnhighilighted)
                                break;
                        }
                        else if (IsHighlightNeeded && Conversions.ToBoolean(Operators.OrObject(Operators.OrObject(mGlob.IsListContaningItem(dataReader[str].ToString(), ItemstoHiglight, str, ref blnHighlightFoundfolder), mGlob.IsListContaningPermissioons(dataReader[str].ToString(), PermissionstoHighlight, str, ref blnHighlightFoundpermission)), mGlob.IsListContaningselectedAccounts(dataReader[str].ToString(), AccounttoHighlight, str, ref blnHighlightFoundaccount))))
                        {
                            blnHighlightFound = true;
                            break;
                        }
                    }
                    // Writes one cell per header up to columnName. Values have '<' and '>' escaped
                    // and CRLF turned into <Br/>, and an empty result is replaced by &nbsp; so
                    // that no cell is written empty.
                    foreach (string str in Headers)
                    {
                        if (string.Equals(str, columnName, StringComparison.InvariantCultureIgnoreCase))
                            break;
                        if (Headers.Count >= 1)
                        {
                            // IsDBNull on a string is never true, so the else branch always runs.
                            // A DBNull field becomes an empty string and then &nbsp;.
                            if (Information.IsDBNull(dataReader[str].ToString()))
                            {
                                Value.Append(Strings.Replace(Strings.Replace(Strings.Replace("", "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                    Value.Append("&nbsp;");
                                HTMLWriter.WriteLine("     <Td >" + Value.ToString() + "</Td>");
                            }
                            else
                            {
                                Value.Append(Strings.Replace(Strings.Replace(Strings.Replace(dataReader[str].ToString(), "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                    Value.Append("&nbsp;");
                                // A list match writes the whole row's text in red with no
                                // background. A font-colour match uses colorx as the background
                                // and strFontColor for the text. Otherwise cells get only the
                                // background colorx.
                                if (blnHighlightFound)
                                    HTMLWriter.WriteLine("     <Td> <font color=red>" + Value.ToString() + "</font></Td>");
                                else if (Iscolumnhighilighted)
                                {
                                    // 'Folder Path' and 'Sub-Folders' cells are blanked when their
                                    // escaped value equals the previous row's Folder Path,
                                    // ignoring case. That also sets compare, which blanks any
                                    // later folder cell in the row. Example: the previous Folder
                                    // Path is 'Data\A', and the current row has Folder Path
                                    // 'data\a' followed by Sub-Folders 'Logs'; both cells come out
                                    // blank with only the background colour.
                                    if (string.Equals(str, "Folder Path", StringComparison.InvariantCultureIgnoreCase) | string.Equals(str, "Sub-Folders", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (string.Equals(prevFolder, Value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + "> </font></Td>");
                                            compare = true;
                                        }
                                        else
                                        {
                                            if (compare)
                                                HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + "> </font></Td>");
                                            else
                                                HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + ">" + Value.ToString() + "</font></Td>");
                                        }
                                    }
                                    else
                                        HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + "> <font color=" + strFontColor + ">" + Value.ToString() + "</font></Td>");
                                }
                                else
                                {
                                    // The same folder blanking as above, for rows without a
                                    // font-colour match; only the background colour is applied.
                                    if (string.Equals(str, "Folder Path", StringComparison.InvariantCultureIgnoreCase) | string.Equals(str, "Sub-Folders", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (string.Equals(prevFolder, Value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + "> </Td>");
                                            compare = true;
                                        }
                                        else
                                        {
                                            if (compare)
                                                HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + "> </Td>");
                                            else
                                                HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + ">" + Value.ToString() + "</Td>");
                                        }
                                    }
                                    else
                                        HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + ">" + Value.ToString() + "</Td>");
                                }
                            }
                        }
                        // Value is reused for every cell, so it is emptied after each one;
                        // otherwise each cell would carry the text of the cells before it.
                        Value.Length = 0;
                    }
                    HTMLWriter.WriteLine("    </Tr>");
                    count++;
                    // In evaluation mode each written row adds one to mGlob.EvalCounter, and
                    // reaching EVAL_RECORD_COUNT sets EvalLimiter and leaves the loop. The check
                    // follows the row, so with a limit of 10 and the counter at 8, two more rows
                    // are written. Outside evaluation, only the license types 'NFR License' and
                    // 'Consulting License' (case-sensitive) are counted, and an EVAL_RECORD_COUNT
                    // of -1 leaves them unlimited. Any other license writes every row.
                    if (this.IsEval)
                    {
                        mGlob.EvalCounter++;
                        if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                        {
                            this.EvalLimiter = true;
                            break;
                        }
                    }
                    else if (string.Compare(mGlob.LicenseType, "NFR License") == 0 | string.Compare(mGlob.LicenseType, "Consulting License") == 0)
                    {
                        if (mGlob.EVAL_RECORD_COUNT != -1)
                        {
                            mGlob.EvalCounter++;
                            if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                            {
                                this.EvalLimiter = true;
                                break;
                            }
                        }
                    }
                    Value.Length = 0;
                    // prevFolder is taken after the row, so the next row compares its folder cells
                    // against it. A reader without a 'Folder Path' column throws here after the
                    // first row is written, and the catch ends the call.
                    prevFolder = dataReader["Folder Path"].ToString();
                }
                // On an exception the catch logs and closes the writer.
                HTMLWriter.Flush();
                HTMLWriter.Close();

                HTMLWriter = null;
            }
            catch (Exception ex)
            {
                // Closing here releases the file when a row fails part way. The rows written
                // before the failure stay in the file, because Close flushes the buffer first.
                if (HTMLWriter != null)
                {
                    HTMLWriter.Close();
                    HTMLWriter = null;
                }
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "AppendDataReaderComparisonforSQL");
            }
        }
        /// <summary>
        /// Same output as AppendDatareaderforCompareACLUsingSQL, reading an OleDbDataReader. The
        /// separator, colour, folder-blanking and row-limit rules are the same, and the hidden
        /// column is named ColumnName here. The reader must also have a 'Folder Path' column.
        /// </summary>
        public void AppendDatareaderforCompareACLUsingMDB(OleDbDataReader dataReader, List<string> Headers, bool IsHighlightNeeded = false, Dictionary<string, string> ItemstoHighlightwithColor = null, string Columnkey = "", List<string> ItemstoHiglight = null, List<string> PermissionstoHighlight = null, List<string> AccounttoHighlight = null, bool IsCompareACLs = false, Dictionary<string, string> ItemstoHighlightwithBackColor = null, string ColumnName = "")
        {
            string colorx = "";
            StringBuilder Value = new StringBuilder();
            bool blnHighlightFound = false;           
            string strFontColor = "";
            int count = 0;
            bool compare = false;
            string prevFolder = "";
            bool blnHighlightFoundpermission = false;
            bool blnHighlightFoundfolder = false;
            bool blnHighlightFoundaccount = false;
            List<string> chlist = new List<string>();
            List<string> columnstobehighlist = new List<string>();
            string FromHasValue = "No";
            bool Iscolumnhighilighted = false;
            try
            {
                this.HTMLWriter = new StreamWriter(this.InputFileName, true);
                if (!this.IsReportInitialized)
                {
                    this.IsReportInitialized = true;
                    foreach (string strItem1 in Headers)
                    {
                        if (Headers.Count >= 1)
                        {
                            if (string.Equals(strItem1, ColumnName, StringComparison.InvariantCultureIgnoreCase))
                                break;
                            else
                                HTMLWriter.WriteLine("     <Th>" + strItem1 + "</Th>");
                        }
                    }
                    if (IsHighlightNeeded & ItemstoHighlightwithColor == null)
                    {
                        HTMLWriter.WriteLine("  <Th>Highlight Comments </Th>");
                        IsHighlightNeeded = true;
                    }
                    HTMLWriter.WriteLine("    </Tr>");
                }
                if (IsHighlightNeeded & !(ItemstoHighlightwithColor == null))
                {
                    foreach (string strItem in ItemstoHighlightwithColor.Keys)
                    {
                        columnstobehighlist.Add(strItem);
                    }
                }
                if (IsHighlightNeeded & !(ItemstoHighlightwithBackColor == null))
                {
                    foreach (string strItem in ItemstoHighlightwithBackColor.Keys)
                    {
                        chlist.Add(strItem);
                    }
                }
                // As in the SQL variant, a row may be preceded by a black separator row when its
                // ColumnName value equals the awaited 'No' or 'Yes'.
                while (dataReader.Read())
                {
                    if (!this.DataAvailable) this.DataAvailable = true;

                    foreach (string strItem in Headers)
                    {
                        if (string.Equals(strItem, ColumnName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (string.Equals(dataReader[strItem].ToString(), FromHasValue))
                            {                                
                                HTMLWriter.WriteLine("    <Tr Class='Tr'>");
                                foreach (string strItem1 in Headers)
                                {
                                    if (string.Equals(strItem1, ColumnName, StringComparison.InvariantCultureIgnoreCase))
                                        break;
                                    else
                                        HTMLWriter.WriteLine("     <Td Style=background-color:Black> </Td>");
                                }
                                HTMLWriter.WriteLine("    </Tr>");
                                if (string.Compare(FromHasValue, "No", false) == 0)
                                    FromHasValue = "Yes";
                                else if (string.Compare(FromHasValue, "Yes", false) == 0)
                                    FromHasValue = "No";
                            }
                        }
                    }
                    
                    HTMLWriter.WriteLine("    <Tr Class='Tr'>");
                    compare = false;
                    foreach (string listitem in Headers)
                    {
                        if (IsHighlightNeeded & !(ItemstoHighlightwithBackColor == null))
                        {
                            foreach (string color in chlist)
                            {
                                if (Conversions.ToBoolean(mGlob.IsListContaningValueForBackColor(dataReader[listitem].ToString(), color, listitem, ColumnName, ref blnHighlightFoundpermission)))
                                {
                                    if (string.Equals("Yes", color, StringComparison.InvariantCultureIgnoreCase))
                                        colorx = ItemstoHighlightwithBackColor[color];
                                    else if (string.Equals("No", color, StringComparison.InvariantCultureIgnoreCase))
                                        colorx = ItemstoHighlightwithBackColor[color];
                                }
                            }
                        }
                    }
                    foreach (string str in Headers)
                    {
                        blnHighlightFound = false;
                        Iscolumnhighilighted = false;
                        if (IsHighlightNeeded & !(ItemstoHighlightwithColor == null))
                        {
                            foreach (string strColheader in columnstobehighlist)
                            {
                                if (Conversions.ToBoolean(mGlob.IsListContaningValue(dataReader[str].ToString(), strColheader, str, Columnkey, ref blnHighlightFoundpermission)))
                                {
                                    Iscolumnhighilighted = true;
                                    if (string.Equals("Modified", strColheader, StringComparison.InvariantCultureIgnoreCase))
                                        strFontColor = ItemstoHighlightwithColor[strColheader];
                                    else
                                    {
                                        strFontColor = ItemstoHighlightwithColor[strColheader];
                                    }
                                    break;
                                }
                            }
                            if (Iscolumnhighilighted)
                                break;
                        }
                        else if (IsHighlightNeeded && Conversions.ToBoolean(Operators.OrObject(Operators.OrObject(mGlob.IsListContaningItem(dataReader[str].ToString(), ItemstoHiglight, str, ref blnHighlightFoundfolder), mGlob.IsListContaningPermissioons(dataReader[str].ToString(), PermissionstoHighlight, str, ref blnHighlightFoundpermission)), mGlob.IsListContaningselectedAccounts(dataReader[str].ToString(), AccounttoHighlight, str, ref blnHighlightFoundaccount))))
                        {
                            blnHighlightFound = true;
                            break;
                        }
                    }
                    // Cells stop at ColumnName, matching the header cells and the separator rows
                    // written above.
                    foreach (string str in Headers)
                    {
                        if (string.Equals(str, ColumnName, StringComparison.InvariantCultureIgnoreCase))
                            break;
                        if (Headers.Count >= 1)
                        {
                            if (Information.IsDBNull(dataReader[str].ToString()))
                            {
                                Value.Append(Strings.Replace(Strings.Replace(Strings.Replace("", "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                    Value.Append("&nbsp;");
                                HTMLWriter.WriteLine("     <Td >" + Value.ToString() + "</Td>");
                            }
                            else
                            {
                                Value.Append(Strings.Replace(Strings.Replace(Strings.Replace(dataReader[str].ToString(), "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                    Value.Append("&nbsp;");
                                if (blnHighlightFound)
                                    HTMLWriter.WriteLine("     <Td> <font color=red>" + Value.ToString() + "</font></Td>");
                                else if (Iscolumnhighilighted)
                                {
                                    if (string.Equals(str, "Folder Path", StringComparison.InvariantCultureIgnoreCase) | string.Equals(str, "Sub-Folders", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (string.Equals(prevFolder, Value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + "> </font></Td>");
                                            compare = true;
                                        }
                                        else
                                        {
                                            if (compare)
                                                HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + ">  </font></Td>");
                                            else
                                                HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + ">" + Value.ToString() + "</font></Td>");
                                        }
                                    }
                                    else
                                        HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + "> <font color=" + strFontColor + ">" + Value.ToString() + "</font></Td>");
                                }
                                else
                                {
                                    if (string.Equals(str, "Folder Path", StringComparison.InvariantCultureIgnoreCase) | string.Equals(str, "Sub-Folders", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (string.Equals(prevFolder, Value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + "> </Td>");
                                            compare = true;
                                        }
                                        else
                                        {
                                            if (compare)
                                                HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + "> </Td>");
                                            else
                                                HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + ">" + Value.ToString() + "</Td>");
                                        }
                                    }
                                    else
                                        HTMLWriter.WriteLine("     <Td style=background-color:" + colorx + ">" + Value.ToString() + "</Td>");
                                }
                            }
                        }
                        Value.Length = 0;
                    }
                    HTMLWriter.WriteLine("    </Tr>");
                    count++;
                   
                    if (this.IsEval)
                    {
                        mGlob.EvalCounter++;
                        if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                        {
                            this.EvalLimiter = true;
                            break;
                        }
                    }
                    else if (string.Compare(mGlob.LicenseType, "NFR License") == 0 | string.Compare(mGlob.LicenseType, "Consulting License") == 0)
                    {
                        if (mGlob.EVAL_RECORD_COUNT != -1)
                        {
                            mGlob.EvalCounter++;
                            if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                            {
                                this.EvalLimiter = true;
                                break;
                            }
                        }
                    }
                    Value.Length = 0;
                    // The OleDb reader is asked for 'Folder Path' by name after every row, so a
                    // query without that column ends the call here through the catch.
                    prevFolder = dataReader["Folder Path"].ToString();
                }
                HTMLWriter.Flush();
                HTMLWriter.Close();

                HTMLWriter = null;
            }
            catch (Exception ex)
            {
                if (HTMLWriter != null)
                {
                    HTMLWriter.Close();
                    HTMLWriter = null;
                }
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "AppendDataReaderComparisonforMDB");
            }
        }
        /// <summary>
        /// Writes data reader rows with every header shown. For each row, the first header whose
        /// value triggers a check fixes one format for all of that row's cells. A list match gives
        /// red text, a font-colour match gives the mapped font colour, and a back-colour match
        /// gives the mapped background. With highlighting on and neither map given, a Highlight
        /// Comments column holds the mGlob.GetHighlightcomments text for red rows.
        /// </summary>
        public void AppendDatareaderforMDB(OleDbDataReader dataReader, List<string> Headers, bool IsHighlightNeeded = false, Dictionary<string, string> ItemstoHighlightwithColor = null, string Columnkey = "", List<string> ItemstoHiglight = null, List<string> PermissionstoHighlight = null, List<string> AccounttoHighlight = null, Dictionary<string, string> ItemstoHighlightwithBackColor = null)
        {
            string strColor = "";
            bool blnHighlightFound = false;
            StringBuilder Value = new StringBuilder();
            bool ACLColorFound = false;
            bool BackColorFound = false;
            bool IsHighlightCommentsAdded = false;
            string strFontColor = "red";
            int fontcolorcount = 0;
            bool blnHighlightFoundpermission = false;
            bool blnHighlightFoundfolder = false;
            bool blnHighlightFoundaccount = false;
            try
            {
                // Encoding.UTF8 agrees with the UTF-8 charset that StartReportProcessing declares
                // in the page head.
                this.HTMLWriter = new StreamWriter(this.InputFileName, true, Encoding.UTF8);
                if (!this.IsReportInitialized)
                {
                    this.IsReportInitialized = true;
                    foreach (string strItem in Headers)
                    {
                        if (Headers.Count >= 1)
                            HTMLWriter.WriteLine("     <Th>" + strItem + "</Th>");
                    }
                    // IsHighlightCommentsAdded is local to this call and is set only here, when
                    // this call writes the header row; it alone decides below whether rows get a
                    // comment cell.
                    if (IsHighlightNeeded & ItemstoHighlightwithColor == null & ItemstoHighlightwithBackColor == null)
                    {
                        HTMLWriter.WriteLine("  <Th>Highlight Comments </Th>");
                        IsHighlightCommentsAdded = true;
                    }
                    HTMLWriter.WriteLine("    </Tr>");
                }
                List<string> columnstobehighlist = new List<string>();
                if (IsHighlightNeeded & !(ItemstoHighlightwithColor == null))
                {
                    foreach (string strItem in ItemstoHighlightwithColor.Keys)
                    {
                        columnstobehighlist.Add(strItem);
                    }
                }
                List<string> chlist = new List<string>();
                if (IsHighlightNeeded & !(ItemstoHighlightwithBackColor == null))
                {
                    foreach (string strItem in ItemstoHighlightwithBackColor.Keys)
                    {
                        chlist.Add(strItem);
                    }
                }
                while (dataReader.Read())
                {
                    if (!this.DataAvailable) this.DataAvailable = true;
                    HTMLWriter.WriteLine("    <Tr Class='Tr'>");
                    // Each header resets the three flags, and each branch leaves the header loop
                    // as soon as it sets its flag, so at most one flag is true afterwards. The
                    // back-colour test also runs for a header whose font-colour or list test found
                    // nothing, before the next header is tried.
                    foreach (string strItem in Headers)
                    {
                        blnHighlightFound = false;
                        ACLColorFound = false;
                        BackColorFound = false;
                        if (IsHighlightNeeded & !(ItemstoHighlightwithColor == null))
                        {
                            foreach (string strColheader in columnstobehighlist)
                            {
                                if (Conversions.ToBoolean(mGlob.IsListContaningValue(dataReader[strItem].ToString(), strColheader, strItem, Columnkey, ref blnHighlightFoundpermission)))
                                {
                                    ACLColorFound = true;
                                    // 'Modified' matches cycle through fontcolorcount, which
                                    // counts across all rows of this call. The first and second
                                    // matches use the mapped colour, and the third and fourth use
                                    // Black. The fourth also resets the count, so the fifth uses
                                    // the mapped colour again. Other keys use their mapped colour
                                    // every time.
                                    if (string.Equals("Modified", strColheader, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        fontcolorcount++;
                                        if (fontcolorcount == 3)
                                            strFontColor = "Black";
                                        else if (fontcolorcount == 4)
                                        {
                                            strFontColor = "Black";
                                            fontcolorcount = 0;
                                        }
                                        else
                                            strFontColor = ItemstoHighlightwithColor[strColheader];
                                    }
                                    else
                                        strFontColor = ItemstoHighlightwithColor[strColheader];
                                    break;
                                }
                            }
                            if (ACLColorFound)
                                break;
                        }
                        else if (IsHighlightNeeded && Conversions.ToBoolean(Operators.OrObject(Operators.OrObject(mGlob.IsListContaningItem(dataReader[strItem].ToString(), ItemstoHiglight, strItem, ref blnHighlightFoundfolder), mGlob.IsListContaningPermissioons(dataReader[strItem].ToString(), PermissionstoHighlight, strItem, ref blnHighlightFoundpermission)), mGlob.IsListContaningselectedAccounts(dataReader[strItem].ToString(), AccounttoHighlight, strItem, ref blnHighlightFoundaccount))))
                        {
                            blnHighlightFound = true;
                            break;
                        }
                        if (IsHighlightNeeded & !(ItemstoHighlightwithBackColor == null))
                        {
                            foreach (string strColheader in chlist)
                            {
                                // Back colour uses a different mGlob test,
                                // IsValueContainingInListForBackColor, with Columnkey; the first
                                // key that matches supplies strColor from
                                // ItemstoHighlightwithBackColor.
                                if (Conversions.ToBoolean(mGlob.IsValueContainingInListForBackColor(dataReader[strItem].ToString(), strColheader, strItem, Columnkey, ref blnHighlightFoundpermission)))
                                {
                                    strColor = ItemstoHighlightwithBackColor[strColheader];
                                    BackColorFound = true;
                                    break;
                                }
                            }
                            if (BackColorFound)
                                break;
                        }
                    }
                    // Every header gets a cell in header order, escaped and defaulted to &nbsp; as
                    // in the comparison methods; the one flag found above picks the cell format.
                    foreach (string item in Headers)
                    {
                        if (Headers.Count >= 1)
                        {
                            if (Information.IsDBNull(dataReader[item].ToString()))
                            {
                                Value.Append(Strings.Replace(Strings.Replace(Strings.Replace("", "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                    Value.Append("&nbsp;");
                                HTMLWriter.WriteLine("     <Td >" + Value.ToString() + "</Td>");
                            }
                            else
                            {
                                Value.Append(Strings.Replace(Strings.Replace(Strings.Replace(dataReader[item].ToString(), "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                    Value.Append("&nbsp;");
                                // Cell formatting
                                if (blnHighlightFound)
                                    HTMLWriter.WriteLine("     <Td> <font color=red>" + Value.ToString() + "</font></Td>");
                                else if (ACLColorFound)
                                    HTMLWriter.WriteLine("     <Td> <font color=" + strFontColor + ">" + Value.ToString() + "</font></Td>");
                                else if (BackColorFound)
                                    HTMLWriter.WriteLine("     <Td style=background-color:" + strColor + ">" + Value.ToString() + "</Td>");
                                else
                                {
                                    HTMLWriter.WriteLine("     <Td>" + Value.ToString() + "</Td>");
                                }
                            }
                        }
                        Value.Length = 0;
                    }
                    // A red row gets a comment cell only when GetHighlightcomments returns text;
                    // for null or empty text no cell is written. The three flags it receives are
                    // updated by ref in the list checks and are not reset by this method between
                    // rows.
                    if (IsHighlightCommentsAdded)
                    {
                        if (blnHighlightFound)
                        {
                            string strACL = mGlob.GetHighlightcomments(blnHighlightFoundfolder, blnHighlightFoundpermission, blnHighlightFoundaccount);
                            if (!string.IsNullOrEmpty(strACL))
                                HTMLWriter.WriteLine("     <Td> <font color=red>" + strACL.ToString() + "</font></Td>");
                        }
                        else
                            HTMLWriter.WriteLine("     <Td> </Td>");
                    }
                    HTMLWriter.WriteLine("    </Tr>");
                    if (this.IsEval)
                    {
                        mGlob.EvalCounter++;
                        if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                        {
                            this.EvalLimiter = true;
                            break;
                        }
                    }
                    else if (string.Compare(mGlob.LicenseType, "NFR License") == 0 | string.Compare(mGlob.LicenseType, "Consulting License") == 0)
                    {
                        if (mGlob.EVAL_RECORD_COUNT != -1)
                        {
                            mGlob.EvalCounter++;
                            if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                            {
                                this.EvalLimiter = true;
                                break;
                            }
                        }
                    }
                    Value.Length = 0;
                }
                HTMLWriter.Flush();
                HTMLWriter.Close();
                HTMLWriter = null;
            }
            catch (Exception ex)
            {
                if (HTMLWriter != null)
                {
                    HTMLWriter.Close();
                    HTMLWriter = null;
                }
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "AppendDataReaderforMDB");
            }
        }

        /// <summary>
        /// Same output as AppendDatareaderforMDB, reading a SqlDataReader. The header, highlight,
        /// Modified colour cycle, comment column and row-limit rules are the same; only the reader
        /// type and the logged method name differ.
        /// </summary>
        public void AppendDatareaderforSQL(SqlDataReader dataReader, List<string> Headers, bool IsHighlightNeeded = false, Dictionary<string, string> ItemstoHighlightwithColor = null, string Columnkey = "", List<string> ItemstoHiglight = null, List<string> PermissionstoHighlight = null, List<string> AccounttoHighlight = null, Dictionary<string, string> ItemstoHighlightwithBackColor=null)
        {
            string strColor = "";
            bool blnHighlightFound = false;
            StringBuilder Value = new StringBuilder();
            bool ACLColorFound = false;
            bool BackColorFound = false;
            bool IsHighlightCommentsAdded = false;
            string strFontColor = "red";
            int fontcolorcount = 0;
            bool blnHighlightFoundpermission = false;
            bool blnHighlightFoundfolder = false;
            bool blnHighlightFoundaccount = false;
            try
            {
                this.HTMLWriter = new StreamWriter(this.InputFileName, true, Encoding.UTF8);
                if (!this.IsReportInitialized)
                {
                    this.IsReportInitialized = true;
                    foreach (string strItem in Headers)
                    {
                        if (Headers.Count >= 1)
                            HTMLWriter.WriteLine("     <Th>" + strItem + "</Th>");
                    }
                    if (IsHighlightNeeded & ItemstoHighlightwithColor == null&ItemstoHighlightwithBackColor==null)
                    {
                        HTMLWriter.WriteLine("  <Th>Highlight Comments </Th>");
                        IsHighlightCommentsAdded = true;
                    }                    
                    HTMLWriter.WriteLine("    </Tr>");
                }
                List<string> columnstobehighlist = new List<string>();
                if (IsHighlightNeeded & !(ItemstoHighlightwithColor == null))
                {
                    foreach (string strItem in ItemstoHighlightwithColor.Keys)
                    {
                        columnstobehighlist.Add(strItem);
                    }
                }
                List<string> chlist = new List<string>();
                if (IsHighlightNeeded & !(ItemstoHighlightwithBackColor == null))
                {
                    foreach (string strItem in ItemstoHighlightwithBackColor.Keys)
                    {
                        chlist.Add(strItem);
                    }
                }
                while (dataReader.Read())
                {
                    if (!this.DataAvailable) this.DataAvailable = true;
                    HTMLWriter.WriteLine("    <Tr Class='Tr'>");
                    foreach (string strItem in Headers)
                    {
                        blnHighlightFound = false;
                        ACLColorFound = false;
                        BackColorFound = false;
                        if (IsHighlightNeeded & !(ItemstoHighlightwithColor == null))
                        {
                            foreach (string strColheader in columnstobehighlist)
                            {
                                if (Conversions.ToBoolean(mGlob.IsListContaningValue(dataReader[strItem].ToString(), strColheader, strItem, Columnkey, ref blnHighlightFoundpermission)))
                                {
                                    ACLColorFound = true;
                                    if (string.Equals("Modified", strColheader, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // fontcolorcount starts at zero in each call, so the Black
                                        // third and fourth 'Modified' matches are counted within
                                        // one call, not across calls.
                                        fontcolorcount++;
                                        if (fontcolorcount == 3)
                                            strFontColor = "Black";
                                        else if (fontcolorcount == 4)
                                        {
                                            strFontColor = "Black";
                                            fontcolorcount = 0;
                                        }
                                        else
                                        strFontColor = ItemstoHighlightwithColor[strColheader];
                                    }
                                    else
                                        strFontColor = ItemstoHighlightwithColor[strColheader];                                    
                                    break;
                                }
                            }
                            if (ACLColorFound)
                                break;
                        }
                        else if (IsHighlightNeeded && Conversions.ToBoolean(Operators.OrObject(Operators.OrObject(mGlob.IsListContaningItem(dataReader[strItem].ToString(), ItemstoHiglight, strItem, ref blnHighlightFoundfolder), mGlob.IsListContaningPermissioons(dataReader[strItem].ToString(), PermissionstoHighlight, strItem, ref blnHighlightFoundpermission)), mGlob.IsListContaningselectedAccounts(dataReader[strItem].ToString(), AccounttoHighlight, strItem, ref blnHighlightFoundaccount))))
                        {
                            blnHighlightFound = true;
                            break;
                        }
                        if (IsHighlightNeeded & !(ItemstoHighlightwithBackColor == null))
                        {
                            foreach (string strColheader in chlist)
                            {
                                if (Conversions.ToBoolean(mGlob.IsValueContainingInListForBackColor(dataReader[strItem].ToString(), strColheader, strItem, Columnkey, ref blnHighlightFoundpermission)))
                                {
                                    strColor = ItemstoHighlightwithBackColor[strColheader];
                                    BackColorFound = true;
                                   break;
                                }
                            }
                            if (BackColorFound)
                                break;
                        }                      
                    }
                    foreach (string item in Headers)
                    {
                        if (Headers.Count >= 1)
                        {
                            if (Information.IsDBNull(dataReader[item].ToString()))
                            {
                                Value.Append(Strings.Replace(Strings.Replace(Strings.Replace("", "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                    Value.Append("&nbsp;");
                                HTMLWriter.WriteLine("     <Td >" + Value.ToString() + "</Td>");
                            }
                            else
                            {
                                Value.Append(Strings.Replace(Strings.Replace(Strings.Replace(dataReader[item].ToString(), "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                    Value.Append("&nbsp;");
                                // Cell formatting
                                if (blnHighlightFound)
                                    HTMLWriter.WriteLine("     <Td> <font color=red>" + Value.ToString() + "</font></Td>");
                                else if (ACLColorFound)
                                    HTMLWriter.WriteLine("     <Td> <font color=" + strFontColor + ">" + Value.ToString() + "</font></Td>");
                                else if (BackColorFound)
                                    HTMLWriter.WriteLine("     <Td style=background-color:" + strColor + ">" + Value.ToString() + "</Td>");
                                else
                                {
                                    HTMLWriter.WriteLine("     <Td>" + Value.ToString() + "</Td>");
                                }
                            }
                        }
                        Value.Length = 0;
                    }
                    if (IsHighlightCommentsAdded)
                    {
                        if (blnHighlightFound)
                        {
                            string strACL = mGlob.GetHighlightcomments(blnHighlightFoundfolder, blnHighlightFoundpermission, blnHighlightFoundaccount);
                            if (!string.IsNullOrEmpty(strACL))
                                HTMLWriter.WriteLine("     <Td> <font color=red>" + strACL.ToString() + "</font></Td>");
                        }
                        else
                            HTMLWriter.WriteLine("     <Td> </Td>");
                    }
                    HTMLWriter.WriteLine("    </Tr>");
                    if (this.IsEval)
                    {
                        mGlob.EvalCounter++;
                        if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                        {
                            this.EvalLimiter = true;
                            break;
                        }
                    }
                    else if (string.Compare(mGlob.LicenseType, "NFR License") == 0 | string.Compare(mGlob.LicenseType, "Consulting License") == 0)
                    {
                        if (mGlob.EVAL_RECORD_COUNT != -1)
                        {
                            mGlob.EvalCounter++;
                            if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                            {
                                this.EvalLimiter = true;
                                break;
                            }
                        }
                    }
                    Value.Length = 0;
                }
                HTMLWriter.Flush();
                HTMLWriter.Close();
                HTMLWriter = null;
            }
            catch (Exception ex)
            {
                if (HTMLWriter != null)
                {
                    HTMLWriter.Close();
                    HTMLWriter = null;
                }
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "AppendDataReaderforSql");
            }
        }

        /// <summary>
        /// Finalizes the custom report
        /// </summary>
        public void EndReportProcessing(string legends = "")
        {
            String strMessage;
            try
            {
                // Append mode adds the closing markup after whatever the Append calls wrote; this
                // writer uses the default StreamWriter encoding.
                this.HTMLWriter = new StreamWriter(this.InputFileName, true);
                strMessage = "";
                // DataAvailable stays false when no Append call read a row, for example when every
                // source was empty; the red message is then written below the closed column table.
                if (!this.DataAvailable)
                {
                    this.HTMLWriter.WriteLine("   </Table>");
                    this.HTMLWriter.WriteLine("   <Br/>");
                    this.HTMLWriter.WriteLine("   <Font Color='Red'>No data is available</Font><Br><Br>");
                }
                this.HTMLWriter.WriteLine("   </Table>");
                this.HTMLWriter.WriteLine("   <Br/>");
                // Any legends text other than the empty string is written without escaping, so it
                // may carry markup. A null legends is not equal to string.Empty under this
                // comparison, so it still writes a legend line, with no text.
                if (!string.Equals(string.Empty, legends, StringComparison.InvariantCultureIgnoreCase))
                {
                    strMessage = legends;
                    this.HTMLWriter.WriteLine(" <Br/><Font Style='width:100%;text-align:left'>" + strMessage + "</Font>");
                }
                // The trailer and the closing Body and Html tags are written on every call that
                // gets this far, with or without data.
                this.HTMLWriter.WriteLine("   <Br/><Font style='width:100%;background-color:#ffeee0;text-align:center'>End of report</Font>");
                this.HTMLWriter.WriteLine(" </Body>");
                this.HTMLWriter.WriteLine("</Html>");
                this.HTMLWriter.Flush();
                this.HTMLWriter.Close();

                this.HTMLWriter = null;
            }
            catch (Exception ex)
            {
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "EndReportProcessing");
            }
        }

        /// <summary>
        /// Initializes the custom report
        /// </summary>
        public void StartReportProcessing()
        {
            int i;
            string strTemp;
            string strHeaderValue;
            try
            {
                // Append false truncates an existing file, so this call starts a new report and
                // must come before any Append or EndReportProcessing call for the same path;
                // calling it later discards the rows already written.
                this.HTMLWriter = new StreamWriter(this.InputFileName, false);
                HTMLWriter.WriteLine("<Html>");
                HTMLWriter.WriteLine(" <Head>");
                HTMLWriter.WriteLine("<Meta charset=" + EncodingType + "></Meta>");
                // ReportName, Productname and ProductVersion are written without escaping.
                HTMLWriter.WriteLine("  <Title>" + this.ReportName + "</Title>");
                HTMLWriter.WriteLine(" </Head>");
                HTMLWriter.WriteLine("  <Style>");
                HTMLWriter.WriteLine("  <!--");
                HTMLWriter.WriteLine("  HR     {Height:1Px;Width:100%;}");
                HTMLWriter.WriteLine("  Table  {Width:100%;Border-Collapse:Collapse;Border:1px Outset}");
                HTMLWriter.WriteLine("  TH     {background-color:#d4d0c8;Border:1Px Outset}");
                HTMLWriter.WriteLine("  TR     {Text-Align:Left;Vertical-Align:Top;Font-Size:14;Font-Weight:regular}");
                HTMLWriter.WriteLine("  TD     {Border-Right:1Px Solid;;Vertical-Align:Top;Font-Size:16;}");
                HTMLWriter.WriteLine("  .TableNone {Width:100%;Border:0Px}");
                HTMLWriter.WriteLine("  .TableInfo {Width:0%;Border:0Px}");
                HTMLWriter.WriteLine("  .TdNone {Border:0Px}");
                HTMLWriter.WriteLine("  .Tr0    {BackGround-Color:#FFFFFF}");
                HTMLWriter.WriteLine("  .Tr1    {BackGround-Color:#EEEEEE}");
                HTMLWriter.WriteLine("  -->");
                HTMLWriter.WriteLine("  </Style>");
                HTMLWriter.WriteLine(" <Body>");
                HTMLWriter.WriteLine("  <Table Class='TableNone'Border='1'>");
                HTMLWriter.WriteLine("    <Tr>");
                HTMLWriter.WriteLine("    <Td Class='TdNone'><Font Size='4'><B>" + this.Productname + " v" + this.ProductVersion + "</B></Font></Td>");
                // The timestamp is the local time at which this method runs, converted to text by
                // Conversions.ToString.
                HTMLWriter.WriteLine("    <Td Class='TdNone' Align='Right'>" + Conversions.ToString(DateTime.Now) + "</Td>");
                HTMLWriter.WriteLine("    </Tr>");
                HTMLWriter.WriteLine("    <Tr><Td Class='TdNone' Colspan='3'><Hr/></Td></Tr>");
                HTMLWriter.WriteLine("    <Tr>");
                HTMLWriter.WriteLine("    <Td Class='TdNone' ColSpan='3'>");
                // The info table opened here holds the ReportHeaders pairs and is closed by the
                // tags written after the loop.
                HTMLWriter.WriteLine("    <Table Border='1' Class='TableInfo'>");
                HTMLWriter.WriteLine("    </Tr>");
                i = 0;
                // With more than three headers, a horizontal rule and a fresh info table are
                // started before the sixth and the eighth pairs (i of 5 and 7). With 8 pairs the
                // groups hold pairs 1 to 5, 6 to 7, and 8. With 4 or 5 pairs no break occurs,
                // because i never reaches 5. Pair order is the dictionary's enumeration order.
                foreach (string strItem in this.ReportHeaders.Keys)
                {
                    if (this.ReportHeaders.Keys.Count > 3)
                    {
                        if (i == 5 | i == 7)
                        {
                            HTMLWriter.WriteLine("  <Table Class='TableNone'>");
                            HTMLWriter.WriteLine("   <Tr><Td Class='TdNone' Colspan='2'><Hr/></Td></Tr>");
                            HTMLWriter.WriteLine("  </Table>");
                            HTMLWriter.WriteLine("    <Tr>");
                            HTMLWriter.WriteLine("    <Td Class='TdNone' ColSpan='3'>");
                            HTMLWriter.WriteLine("    <Table Border='1' Class='TableInfo'>");
                            HTMLWriter.WriteLine("    </Tr>");
                        }
                    }

                    strHeaderValue = string.Empty;
                    // The key comes from the dictionary's own Keys, so TryGetValue finds it. The
                    // value is escaped for '<' and '>' while the label is not. A null value makes
                    // Replace throw, and the catch logs it with the header block unfinished.
                    ReportHeaders.TryGetValue(strItem, out strHeaderValue);
                    strTemp = strHeaderValue;
                    HTMLWriter.WriteLine("    <Tr>");
                    HTMLWriter.WriteLine("    <Td Class='TdNone' VAlign='Top'><B>" + strItem + ":&nbsp;</B></Td>");
                    HTMLWriter.WriteLine("    <Td Class='TdNone'>" + strTemp.Replace("<", "&lt;").Replace(">", "&gt;") + "</Td>");
                    HTMLWriter.WriteLine("    </Tr>");
                    i = checked(i + 1);
                }
               
                HTMLWriter.WriteLine("    </Table>");
                HTMLWriter.WriteLine("    </Td>");
                HTMLWriter.WriteLine("    </Table>");
                HTMLWriter.WriteLine("   <Br>");
                // The page is left with an opened Table and Tr, so that the first Append call can
                // write its Th cells into that row and close it; EndReportProcessing later closes
                // the table.
                HTMLWriter.WriteLine("   <Table>");
                HTMLWriter.WriteLine("    <Tr>");
                // Close flushes the buffered text before releasing the file, so no separate Flush
                // call is needed.
                HTMLWriter.Close();

                HTMLWriter = null;
            }
            catch (Exception ex)
            {
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "StartReportProcessing");
            }

        }

        /// <summary>
        /// Appends records to the custom report
        /// </summary>
        /// <param name="objRecords">Grid view holding the report data</param>
        public void AppendDataFromGridView(ref DataGridView objRecords)
        {
            Int64 recordsCount = 0;

            StringBuilder Value = new StringBuilder();
            try
            {
                // Append mode keeps the page start; the header cells below are written only by the
                // first Append call on this instance.
                this.HTMLWriter = new StreamWriter(this.InputFileName, true);
                if (!this.IsReportInitialized)
                {
                    this.IsReportInitialized = true;
                    // Header cells use HeaderText for every column in the Columns collection,
                    // hidden ones included, in column index order.
                    foreach (DataGridViewColumn col in objRecords.Columns)
                    {
                        if (objRecords.Columns.Count >= 1)
                            HTMLWriter.WriteLine("     <Th>" + col.HeaderText + "</Th>");
                    }
                    HTMLWriter.WriteLine("    </Tr>");
                }

                // Rows are written in the grid's Rows order, including the new-row placeholder
                // when the grid shows one.
                foreach (DataGridViewRow dr in objRecords.Rows)
                {
                    // Once EvalLimiter is set, whether by this call or an earlier one, the
                    // remaining rows are passed over: the loop still walks them but writes
                    // nothing.
                    if (!this.EvalLimiter)
                    {
                        if (!this.DataAvailable) this.DataAvailable = true;
                        HTMLWriter.WriteLine("    <Tr Class='Tr'>");
                        // Cells are read by column index, the same order as the header cells
                        // above, not the order in which the columns are shown on screen.
                        for (Int32 i = 0; i <= checked(objRecords.Columns.Count - 1); i++)
                        {
                            if (objRecords.Columns.Count >= 1)
                            {
                                // Null cell values are checked first, because calling ToString on
                                // null throws. DBNull values reach the else branch as empty text
                                // and are written as &nbsp;.
                                if (dr.Cells[i].Value == null || Information.IsDBNull(dr.Cells[i].Value.ToString()))
                                {
                                    Value.Append(Strings.Replace(Strings.Replace(Strings.Replace("", "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                    if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                        Value.Append("&nbsp;");
                                    HTMLWriter.WriteLine("     <Td>" + Value.ToString() + "</Td>");
                                }
                                else
                                {
                                    Value.Append(Strings.Replace(Strings.Replace(Strings.Replace(dr.Cells[i].Value.ToString(), "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                    if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                        Value.Append("&nbsp;");
                                    HTMLWriter.WriteLine("     <Td>" + Value.ToString() + "</Td>");
                                }
                            }
                            Value.Length = 0;
                        }
                        HTMLWriter.WriteLine("    </Tr>");


                        recordsCount = checked(recordsCount + 1L);
                        // The same row limit as in the data reader methods applies; after the
                        // break, EvalLimiter also keeps later calls from writing rows.
                        if (this.IsEval)
                        {
                            mGlob.EvalCounter++;
                            if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                            {
                                this.EvalLimiter = true;
                                break;                                
                            }
                        }
                        else if (string.Compare(mGlob.LicenseType, "NFR License") == 0 | string.Compare(mGlob.LicenseType, "Consulting License") == 0)
                        {

                            if (mGlob.EVAL_RECORD_COUNT != -1)
                            {
                                mGlob.EvalCounter++;
                                if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                                {
                                    this.EvalLimiter = true;
                                    break;
                                    
                                }
                            }
                        }
                        Value.Length = 0;
                    }
                }
                HTMLWriter.Flush();
                HTMLWriter.Close();
                HTMLWriter = null;
            }
            catch (Exception ex)
            {
                if (HTMLWriter != null)
                {
                    HTMLWriter.Close();
                    HTMLWriter = null;
                }
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "AppendDataFromGridView");
            }
        }


        /// <summary>
        /// Appends records to the custom report
        /// </summary>
        /// <param name="objRecords">Data table holding the report data</param>
        public void AppendDataFromDataTable(ref DataTable objRecords)
        {
            Int64 recordsCount = 0;

            StringBuilder Value = new StringBuilder();
            try
            {
                // Same flow as AppendDataFromGridView, taking header names from ColumnName and
                // cell text from the DataRow by column index.
                this.HTMLWriter = new StreamWriter(this.InputFileName, true);
                if (!this.IsReportInitialized)
                {
                    this.IsReportInitialized = true;
                    foreach (DataColumn col in objRecords.Columns)
                    {
                        // Column names are written without escaping, unlike the cell values.
                        if (objRecords.Columns.Count >= 1)
                            HTMLWriter.WriteLine("     <Th>" + col.ColumnName + "</Th>");
                    }
                    HTMLWriter.WriteLine("    </Tr>");
                }

                foreach (DataRow dr in objRecords.Rows)
                {
                    // As in AppendDataFromGridView, rows are skipped once EvalLimiter is set, even
                    // when an earlier call set it.
                    if (!this.EvalLimiter)
                    {
                        if (!this.DataAvailable) this.DataAvailable = true;
                        HTMLWriter.WriteLine("    <Tr Class='Tr'>");
                        for (Int32 i = 0; i <= checked(objRecords.Columns.Count - 1); i++)
                        {
                            if (objRecords.Columns.Count >= 1)
                            {
                                if (Information.IsDBNull(dr[i].ToString()))
                                {
                                    Value.Append(Strings.Replace(Strings.Replace(Strings.Replace("", "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                    if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                        Value.Append("&nbsp;");
                                    HTMLWriter.WriteLine("     <Td>" + Value.ToString() + "</Td>");
                                }
                                else
                                {
                                    Value.Append(Strings.Replace(Strings.Replace(Strings.Replace(dr[i].ToString(), "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                    if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                        Value.Append("&nbsp;");
                                    HTMLWriter.WriteLine("     <Td>" + Value.ToString() + "</Td>");
                                }
                            }
                            Value.Length = 0;
                        }
                        HTMLWriter.WriteLine("    </Tr>");


                        recordsCount = checked(recordsCount + 1L);
                        if (this.IsEval)
                        {
                            mGlob.EvalCounter++;
                            if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                            {
                                this.EvalLimiter = true;
                                break;
                            }
                        }
                        else if (string.Compare(mGlob.LicenseType, "NFR License") == 0 | string.Compare(mGlob.LicenseType, "Consulting License") == 0)
                        {

                            if (mGlob.EVAL_RECORD_COUNT != -1)
                            {
                                mGlob.EvalCounter++;
                                if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                                {
                                    this.EvalLimiter = true;
                                    break;

                                }
                            }
                        }
                        Value.Length = 0;
                    }
                }
                HTMLWriter.Flush();
                HTMLWriter.Close();
                HTMLWriter = null;
            }
            catch (Exception ex)
            {
                if (HTMLWriter != null)
                {
                    HTMLWriter.Close();
                    HTMLWriter = null;
                }
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "AppendDataFromGridView");
            }
        }

        /// <summary>
        /// Appends records to the custom report
        /// </summary>
        /// <param name="objRecords">Data table holding the report data</param>
        public void AppendUserReportDataFromDataTable(ref DataTable objRecords, ref string UserReport, string ParentExpanderName = null, string ChildExpanderName = null, string ParentColumnName = null, string ChildColumnName = null)
        {
            // Writes a grouped table without header cells; the first call only closes the header
            // row that StartReportProcessing left open. Columns before startPosition act as hidden
            // keys. A row whose key column matches ParentColumnName is preceded by a blue parent
            // group row showing the ParentExpanderName column. With a child expander, it is also
            // preceded by a lighter child group row showing the ChildExpanderName column.
            Int64 recordsCount = 0;

            StringBuilder Value = new StringBuilder();

            int count = 0;

            bool family = false;
            bool parent = false;
            bool child = false;
            bool childonly = false;

            int parentPosition = 0;
            int childPosition = 0;
            int startPosition = 0;
            int childCreaterposition = 0;

            try
            {
                this.HTMLWriter = new StreamWriter(this.InputFileName, true);
                if (!this.IsReportInitialized)
                {
                    this.IsReportInitialized = true;

                    HTMLWriter.WriteLine("    </Tr >");
                }
                count = 0;
                // Each of these tests is true for any non-null name, empty text included, because
                // the left operand of | already decides it. An unknown name gives IndexOf -1.
                // Writing a group row would then read dr[-1] and throw, and the catch handles that
                // by ending the call.
                if (!(ParentExpanderName == null) | !string.IsNullOrEmpty(ParentExpanderName))
                {
                    family = true;
                    parentPosition = objRecords.Columns.IndexOf(ParentExpanderName);
                }
                if (!(ChildExpanderName == null) | !string.IsNullOrEmpty(ChildExpanderName))
                {
                    child = true;
                    childPosition = objRecords.Columns.IndexOf(ChildExpanderName);
                }
                // startPosition is both the first column that gets a cell and the column compared
                // with ParentColumnName, and childCreaterposition is the column compared with
                // ChildColumnName. With both names given they are 2 and 1, and with only
                // ParentColumnName they are 1 and 0. Without ParentColumnName both stay 0, so no
                // column is hidden and column 0 is the compared key.
                if (!(ParentColumnName == null) | !string.IsNullOrEmpty(ParentColumnName))
                {
                    parent = true;
                    if (!(ChildColumnName == null) | !string.IsNullOrEmpty(ChildColumnName))
                    {
                        childonly = true;
                        startPosition = 2;
                        childCreaterposition = 1;
                    }
                    else
                    {
                        startPosition = 1;
                        childCreaterposition = 0;
                    }
                }


                foreach (DataRow dr in objRecords.Rows)
                {
                    // familycolumnvalue is reset for each row; once a cell in the row matches
                    // ParentColumnName, every later cell in that row is shaded too.
                    bool familycolumnvalue=false;
                    // Unlike AppendDataFromDataTable, the row is written even when EvalLimiter is
                    // set; the flag only keeps count and DataAvailable from changing.
                    if (!this.EvalLimiter)
                    {
                        if (!this.DataAvailable) this.DataAvailable = true;
                        count = checked(count + 1);
                    }
                    // Group rows get Columns.Count - number + 1 cells, where number is 2 without a
                    // child expander and 3 with one. With 6 columns that gives 5 or 4 cells, which
                    // matches the data cells when startPosition is 1 or 2, since the columns
                    // before startPosition get none.
                    int number = 0;
                    if ((ChildExpanderName == null) | string.IsNullOrEmpty(ChildExpanderName))
                        number = 2;
                    else
                    {
                        number = 3;
                    }
                    // The check runs per record, so an empty or null ParentExpanderName is logged
                    // once for every row, and each row is still written without group rows.
                    if (string.IsNullOrEmpty(ParentExpanderName))
                        mGlob.WriteToLog(Information.Err().Number.ToString(), "The parent Expander Name is Empty", strAssemblyName, "AppendUserReportDataFromDatatable");
                    else
                    {
                        if ((ChildExpanderName == null) | string.IsNullOrEmpty(ChildExpanderName))
                        {
                            // The key column and ParentColumnName are compared after lower-casing
                            // both, so ParentColumnName must be non-null whenever
                            // ParentExpanderName is set; a null name throws and the catch ends the
                            // call. A match writes the parent group row before this record.
                            if (Operators.CompareString(dr[startPosition].ToString().ToLower(), ParentColumnName.ToLower(), false) == 0)
                            {
                                for (Int32 i = 0; i <= checked(objRecords.Columns.Count - number); i++)
                                {
                                    if (i == 0)
                                    {
                                        HTMLWriter.WriteLine("    <Tr Class='Tr' style='border-top:1px solid' >");
                                        // Group row text goes through WebUtility.HtmlEncode, which
                                        // also escapes '&' and quotes, while the data cells below
                                        // get only the '<', '>' and CRLF replacement.
                                        HTMLWriter.WriteLine("<Td style='background-color:rgb(200,217,237);white-space:nowrap;font-family:Calibri;'><font size=5><b>" + WebUtility.HtmlEncode(dr[parentPosition].ToString()) + "</b></font></Td>");
                                    }
                                    else
                                    {
                                        HTMLWriter.WriteLine("<Td style=background-color:#C8D9ED;font-family:Calibri;> </font></Td>");
                                    }
                                }
                                // Opens the row that this record's data cells go into. The method
                                // writes an opening Tr only after a group row, and the data cell
                                // loop below writes none of its own.
                                HTMLWriter.WriteLine("    <Tr Class='Tr'>");
                            }
                        }
                        else
                        {
                            if (Operators.CompareString(dr[startPosition].ToString().ToLower(), ParentColumnName.ToLower(), false) == 0)
                            {
                                // & binds tighter than |, so this reads childMatch | (parentMatch
                                // & count == 1). parentMatch already holds inside this branch, so
                                // the parent group row is written when the ChildColumnName column
                                // matches or on the first counted row. ChildColumnName must be
                                // non-null here, since ToLower is called on it.
                                if (Operators.CompareString(dr[childCreaterposition].ToString().ToLower(), ChildColumnName.ToLower(), false) == 0 | Operators.CompareString(dr[startPosition].ToString().ToLower(), ParentColumnName.ToLower(), false) == 0 & count == 1)
                                {
                                    for (Int32 i = 0; i <= checked(objRecords.Columns.Count - number); i++)
                                    {
                                        if (i == 0)
                                        {
                                            HTMLWriter.WriteLine("    <Tr Class='Tr' style='border-top:1px solid' >");
                                            HTMLWriter.WriteLine("<Td style='background-color:rgb(200,217,237);white-space:nowrap;font-family:Calibri;'><font size=5><b>" + WebUtility.HtmlEncode(dr[parentPosition].ToString()) + "</b></font></Td>");
                                        }
                                        else
                                        {
                                            HTMLWriter.WriteLine("<Td style=background-color:#C8D9ED;font-family:Calibri;> </font></Td>");
                                        }
                                    }
                                    HTMLWriter.WriteLine("    <Tr Class='Tr'>");
                                }
                                // The child group row follows every parent match unless UserReport
                                // upper-cases to 'TRUE'. 'true' and 'True' therefore both suppress
                                // it, and a null UserReport throws.
                                if (!(Operators.CompareString(UserReport.ToUpper(), "TRUE", false) == 0))
                                {
                                    for (Int32 j = 0; j <= checked(objRecords.Columns.Count - number); j++)
                                    {
                                        if (j == 0)
                                            HTMLWriter.WriteLine("    <Td style=background-color:#E1F1FE;white-space:nowrap;font-family:Calibri;><font size=4><b>" + WebUtility.HtmlEncode(dr[childPosition].ToString()) + "</b></font></Td>");
                                        else
                                            HTMLWriter.WriteLine("    <Td style=background-color:#E1F1FE;font-family:Calibri;> </font></Td>");
                                    }
                                    HTMLWriter.WriteLine("    <Tr Class='Tr'>");
                                }
                            }
                        }
                    }
                    for (Int32 i = 0; i <= checked(objRecords.Columns.Count - 1); i++)
                    {
                        if (objRecords.Columns.Count >= 1)
                        {
                            if (Information.IsDBNull(dr[i].ToString()))
                            {
                                Value.Append(Strings.Replace(Strings.Replace(Strings.Replace("", "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                    Value.Append("&nbsp;");
                                if (i > 1)
                                {
                                    if (Operators.CompareString(dr[i].ToString().ToLower(), ParentColumnName.ToLower(), false) == 0)
                                    {
                                        HTMLWriter.WriteLine("    <Td style=background-color:Lavender;white-space:nowrap;font-family:Calibri;><font size=3><b>" + Value.ToString() + "</b></font></Td>");
                                        familycolumnvalue = true;
                                    }
                                    else if (familycolumnvalue)
                                        HTMLWriter.WriteLine("     <Td style=background-color:Lavender;white-space:nowrap;font-family:Calibri;><font size=3><b>" + Value.ToString() + "</b></font></Td>");
                                    else if (i == startPosition)
                                        HTMLWriter.WriteLine("     <Td style=white-space:nowrap;font-family:Calibri;>" + Value.ToString() + "</font></Td>");
                                    else
                                        HTMLWriter.WriteLine("     <Td font-family:Calibri;>" + Value.ToString() + "</Td>");
                                }
                            }
                            else
                            {
                                Value.Append(Strings.Replace(Strings.Replace(Strings.Replace(dr[i].ToString(), "<", "&lt;"), ">", "&gt;"), "\r\n", "<Br/>"));
                                if (Operators.CompareString(Value.ToString(), "", false) == 0)
                                    Value.Append("&nbsp;");
                                // Columns before startPosition are hidden keys and get no cell. A
                                // value equal to ParentColumnName, ignoring case, gets a bold
                                // Lavender cell, and so does every later cell in the row; the
                                // startPosition cell is kept on one line. Example: startPosition
                                // 1, values 'k', 'Admins', 'Group', 'x' and ParentColumnName
                                // 'group' give 'Admins' on one line, then 'Group' and 'x' in
                                // Lavender.
                                if(startPosition>i)
                                {
                                }
                                else if (ParentColumnName != null && Operators.CompareString(dr[i].ToString().ToLower(), ParentColumnName.ToLower(), false) == 0)
                                {
                                    HTMLWriter.WriteLine("     <Td style=background-color:Lavender;white-space:nowrap;font-family:Calibri;><font size=3><b>" + Value.ToString() + "</b></font></Td>");
                                    familycolumnvalue = true;
                                }
                                else if (familycolumnvalue)
                                    HTMLWriter.WriteLine("     <Td style=background-color:Lavender;white-space:nowrap;font-family:Calibri;><font size=3><b>" + Value.ToString() + "</b></font></Td>");
                                else if (i == startPosition)
                                    HTMLWriter.WriteLine("     <Td style=white-space:nowrap;font-family:Calibri;>" + Value.ToString() + "</font></Td>");
                                else
                                    HTMLWriter.WriteLine("     <Td font-family:Calibri;>" + Value.ToString() + "</Td>");
                            }
                        }
                        Value.Length = 0;
                    }
                    HTMLWriter.WriteLine("    </Tr>");

                    recordsCount = checked(recordsCount + 1L);
                    // The limit check follows the written row. In a limited mode, a call that
                    // starts with the counter already at or above EVAL_RECORD_COUNT still writes
                    // one row before stopping.
                    if (this.IsEval)
                    {
                        mGlob.EvalCounter++;
                        if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                        {
                            this.EvalLimiter = true;
                            break;
                        }
                    }
                    else if (string.Compare(mGlob.LicenseType, "NFR License") == 0 | string.Compare(mGlob.LicenseType, "Consulting License") == 0)
                    {
                        if (mGlob.EVAL_RECORD_COUNT != -1)
                        {
                            mGlob.EvalCounter++;
                            if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                            {
                                this.EvalLimiter = true;
                                break;

                            }
                        }
                    }
                    Value.Length = 0;


                }

                HTMLWriter.Flush();
                HTMLWriter.Close();
                HTMLWriter = null;
            }
            catch (Exception ex)
            {
                // Rows written before a failure stay in the file, because Close flushes the buffer
                // before the log entry is made.
                if (HTMLWriter != null)
                {
                    HTMLWriter.Close();
                    HTMLWriter = null;
                }
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "AppendUserReportDataFromGridView");
            }
        }


        #endregion

    }
}
