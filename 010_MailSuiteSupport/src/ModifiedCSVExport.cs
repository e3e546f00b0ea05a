/*
 * Appends the rows of a DataTable to a CSV file, and for a new file first writes a preamble and a
 * header row. When fileExists is false, StartReportProcessing writes the product name and version
 * with a timestamp, a blank line, one key,value line per ReportHeaders entry and another blank
 * line. It closes the file before the data pass reopens it in append mode. Every header and data
 * field is wrapped in double quotes, with inner quotes doubled. Failures in each method are logged
 * with the exception message and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace MailSuite.Support
{
    public class ModifiedCSVExport
    {
        /// <summary>
        /// Class name passed to the error log, together with the name of the failing method.
        /// </summary>
        private string sClassName = "MailSuite.Support_ModifiedCSVExport";
        /// <summary>
        /// Written as key,value lines in the preamble of a new file. It must be filled before the
        /// call with fileExists false, since later calls never write it.
        /// </summary>
        public Dictionary<string, string> ReportHeaders = new Dictionary<string, string>();

        /// <summary>
        /// Together with ProductVersion, forms the first preamble line, e.g. Tool and 2.1 give Tool
        /// v2.1, then a comma and the timestamp.
        /// </summary>
        public string Productname = string.Empty;

        public string ProductVersion = string.Empty;

        /// <summary>
        /// fileExists decides whether this call starts a report: false writes the preamble and the
        /// column header, true only adds rows. The writer opens in append mode either way, so
        /// existing content is kept.
        /// </summary>
        public void AppendDataFromDataTable(string InputFileName, DataTable grd, bool fileExists)
        {
            long Counter = 0;
            string methodName = "AppendDataFromDataTable";
            StringBuilder rowdata = new StringBuilder();
            try
            {
                if (!fileExists)
                {
                    // Runs before the writer below is opened. It closes its own writer first, so
                    // the two never hold the file at once and the preamble lands ahead of the
                    // header.
                    StartReportProcessing(InputFileName);
                }
                StreamWriter sw = new StreamWriter(InputFileName, true);

                StreamWriter swriter = sw;
                StringBuilder header = new StringBuilder();
                if (!fileExists)
                {
                    // Column names are written in table order, each quoted, and the trailing comma
                    // is trimmed afterwards.
                    foreach (DataColumn cols in grd.Columns)
                        header.Append(Escape(cols.ColumnName)).Append(",");
                    if (header.ToString().EndsWith(","))
                        header.Remove(header.Length - 1, 1);
                    sw.WriteLine(header.ToString());
                }
                foreach (DataRow row in grd.Rows)
                {
                    for (int inti = 0; inti <= grd.Columns.Count - 1; inti++)
                    {
                        if (grd.Columns.Count >= 1)
                        {
                            // Only the exact Environment.NewLine sequence becomes a space. A lone
                            // line feed that differs from that sequence stays inside the quoted
                            // field.
                            if (row[inti].ToString().Contains(Environment.NewLine))
                            {
                                string modified = string.Empty;
                                modified = row[inti].ToString().Replace(Environment.NewLine, " ");
                                rowdata.Append(Escape(modified)).Append(",");
                            }
                            else
                            {
                                rowdata.Append(Escape(row[inti].ToString())).Append(",");
                            }
                        }
                    }
                    if (rowdata.ToString().EndsWith(","))
                        rowdata.Remove(rowdata.Length - 1, 1);
                    swriter.WriteLine(rowdata.ToString());
                    Counter++;
                    // rowdata is reused for every row, so it is cleared after each WriteLine to
                    // keep one row's fields out of the next.
                    rowdata.Length = 0;
                }
                sw.Flush();
                sw.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(sClassName, methodName, ex.Message);
            }
        }

        /// <summary>
        /// Quotes every field and doubles any embedded quote, so commas and quotes stay inside one
        /// cell: a"b,c becomes "a""b,c".
        /// </summary>
        private string Escape(Object o)
        {
            return "\"" + o.ToString().Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Writes the preamble of a new file in append mode. Its fields pass through SafeString
        /// rather than Escape, so they are not quoted.
        /// </summary>
        private void StartReportProcessing(string csvfile)
        {
            string Method = "StartReportProcessing";
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(csvfile, true);
                StreamWriter swriter = sw;
                // The timestamp is DateTime.Now converted by ToString under the current culture.
                swriter.WriteLine(SafeString(Productname + " v" + ProductVersion) + "," + SafeString(DateTime.Now));
                swriter.WriteLine("");
                //Export Report Headers to CSV
                foreach (string key in ReportHeaders.Keys)
                {
                    string val = string.Empty;
                    // The key comes from the same dictionary, so this lookup finds its value.
                    ReportHeaders.TryGetValue(key, out val);
                    swriter.WriteLine(SafeString(key) + "," + SafeString(val));
                }
                swriter.WriteLine("");
                sw.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(sClassName, Method, ex.Message);
            }
            finally
            {
                // Also closes the writer when a write throws; after the Close in the try block,
                // this second Close has no effect.
                if (sw != null)
                    sw.Close();
            }
        }

        /// <summary>
        /// Appends a blank line and then strTotalSize, but only when strTotalSize is non-empty.
        /// With the default empty argument, the file is opened and closed unchanged.
        /// </summary>
        private void EndReportProcessing(string csvfile, string strTotalSize = "")
        {
            string strTotalMsg = "";
            string Method = "EndReportProcessing";
            try
            {
                StreamWriter sw = new StreamWriter(csvfile, true);
                StreamWriter swriter = sw;
                if (!string.Equals(string.Empty, strTotalSize, StringComparison.InvariantCultureIgnoreCase))
                {
                    swriter.WriteLine("");
                    strTotalMsg = strTotalSize;
                    swriter.WriteLine(strTotalMsg);
                }
                sw.Flush();
                sw.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(sClassName, Method, ex.Message);
            }
        }

        private string SafeString(object field)
        {
            // Returns the field's ToString text; the ?? operator substitutes an empty string only
            // when ToString itself returns null.
            return field.ToString() ?? "";
        }
    }
}
