using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace Pelvera.ReportServices
{
    /// <summary>
    /// Writes a report as a CSV file, called like CustomHTMLExport: StartReportProcessing writes the
    /// product line and the report headers, the Append methods write the column names once and the
    /// rows (up to the evaluation record cap), and EndReportProcessing finishes the file.
    /// </summary>
    public class CustomCSVExport
    {
        private string strAssemblyName = "Pelvera.ReportServices - CustomCSVExport";

        public CustomCSVExport()
        {
            // A new instance counts as a trial edition until IsEval is set to false.
            this.ReportHeaders = new Dictionary<string, string>();
            this.IsEval = true;
            this.EvalLimiter = false;
        }

        public string ReportName { get; set; }

        public string Productname { get; set; }

        public string ProductVersion { get; set; }

        /// <summary>
        /// Output file of the report [Ex. D:\Report.csv]
        /// </summary>
        public string InputFileName { get; set; }

        public Dictionary<string, string> ReportHeaders { get; set; }

        public bool IsEval { get; set; }

        private bool DataAvailable { get; set; }

        private bool IsReportInitialized { get; set; }

        private bool EvalLimiter { get; set; }

        private StreamWriter CSVWriter { get; set; }

        public void AddReportHeader(string HeaderName, string HeaderValue)
        {
            try
            {
                this.ReportHeaders.Add(HeaderName, HeaderValue);
            }
            catch (Exception ex)
            {
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "AddReportHeader");
            }
        }

        /// <summary>
        /// Creates the file (replacing an older one) with the product line and the report headers.
        /// </summary>
        public void StartReportProcessing()
        {
            try
            {
                this.CSVWriter = new StreamWriter(this.InputFileName, false, Encoding.UTF8);
                WriteLine(new string[] { this.Productname + " v" + this.ProductVersion, Conversions.ToString(DateTime.Now) });
                foreach (KeyValuePair<string, string> header in this.ReportHeaders)
                    WriteLine(new string[] { header.Key, header.Value });
                CSVWriter.WriteLine();
                CSVWriter.Close();
                CSVWriter = null;
            }
            catch (Exception ex)
            {
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "StartReportProcessing");
            }
        }

        /// <summary>
        /// Appends the rows of the table; the first Append call writes the column names.
        /// </summary>
        public void AppendDataFromDatatable(ref DataTable objRecords)
        {
            try
            {
                this.CSVWriter = new StreamWriter(this.InputFileName, true, Encoding.UTF8);
                if (!this.IsReportInitialized)
                {
                    this.IsReportInitialized = true;
                    List<string> names = new List<string>();
                    foreach (DataColumn col in objRecords.Columns)
                        names.Add(col.ColumnName);
                    WriteLine(names);
                }
                foreach (DataRow dr in objRecords.Rows)
                {
                    if (this.EvalLimiter)
                        break;
                    this.DataAvailable = true;
                    List<string> values = new List<string>();
                    for (int i = 0; i < objRecords.Columns.Count; i++)
                        values.Add(dr[i].ToString());
                    WriteLine(values);
                    CountRecord();
                }
                CSVWriter.Close();
                CSVWriter = null;
            }
            catch (Exception ex)
            {
                if (CSVWriter != null)
                {
                    CSVWriter.Close();
                    CSVWriter = null;
                }
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "AppendDataFromDatatable");
            }
        }

        /// <summary>
        /// Appends the rows of a grouped user report as CustomHTMLExport lays it out: a parent line
        /// (the ParentExpanderName column) before each row whose comparison column is
        /// ParentColumnName, a child line (the ChildExpanderName column) unless UserReport is
        /// "TRUE", and the row's columns from the comparison column on.
        /// </summary>
        public void AppendUserReportDataFromDatatable(ref DataTable objRecords, ref string UserReport, string ParentExpanderName = null, string ChildExpanderName = null, string ParentColumnName = null, string ChildColumnName = null)
        {
            int count = 0;
            int startPosition = 0;
            int childCreaterposition = 0;
            try
            {
                this.CSVWriter = new StreamWriter(this.InputFileName, true, Encoding.UTF8);
                this.IsReportInitialized = true;
                int parentPosition = string.IsNullOrEmpty(ParentExpanderName) ? -1 : objRecords.Columns.IndexOf(ParentExpanderName);
                int childPosition = string.IsNullOrEmpty(ChildExpanderName) ? -1 : objRecords.Columns.IndexOf(ChildExpanderName);
                if (!string.IsNullOrEmpty(ParentColumnName))
                {
                    startPosition = string.IsNullOrEmpty(ChildColumnName) ? 1 : 2;
                    childCreaterposition = startPosition - 1;
                }
                foreach (DataRow dr in objRecords.Rows)
                {
                    if (this.EvalLimiter)
                        break;
                    this.DataAvailable = true;
                    count = checked(count + 1);
                    if (parentPosition >= 0 && string.Equals(dr[startPosition].ToString(), ParentColumnName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (childPosition < 0 || string.Equals(dr[childCreaterposition].ToString(), ChildColumnName, StringComparison.InvariantCultureIgnoreCase) || count == 1)
                            WriteLine(new string[] { dr[parentPosition].ToString() });
                        if (childPosition >= 0 && !string.Equals(UserReport, "TRUE", StringComparison.InvariantCultureIgnoreCase))
                            WriteLine(new string[] { dr[childPosition].ToString() });
                    }
                    List<string> values = new List<string>();
                    for (int i = startPosition; i < objRecords.Columns.Count; i++)
                        values.Add(dr[i].ToString());
                    WriteLine(values);
                    CountRecord();
                }
                CSVWriter.Close();
                CSVWriter = null;
            }
            catch (Exception ex)
            {
                if (CSVWriter != null)
                {
                    CSVWriter.Close();
                    CSVWriter = null;
                }
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "AppendUserReportDataFromDatatable");
            }
        }

        /// <summary>
        /// Finishes the report: a no-data line when no row was written, then the legends.
        /// </summary>
        public void EndReportProcessing(string legends = "")
        {
            try
            {
                this.CSVWriter = new StreamWriter(this.InputFileName, true, Encoding.UTF8);
                if (!this.DataAvailable)
                    WriteLine(new string[] { "No data is available" });
                if (!string.IsNullOrEmpty(legends))
                {
                    CSVWriter.WriteLine();
                    WriteLine(new string[] { legends });
                }
                CSVWriter.Close();
                CSVWriter = null;
            }
            catch (Exception ex)
            {
                mGlob.WriteToLog(Information.Err().Number.ToString(), Information.Err().Description, strAssemblyName, "EndReportProcessing");
            }
        }

        /// <summary>
        /// Counts a written record against the evaluation cap, as CustomHTMLExport does.
        /// </summary>
        private void CountRecord()
        {
            if (this.IsEval)
            {
                mGlob.EvalCounter++;
                if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                    this.EvalLimiter = true;
            }
            else if (string.Compare(mGlob.LicenseType, "NFR License") == 0 | string.Compare(mGlob.LicenseType, "Consulting License") == 0)
            {
                if (mGlob.EVAL_RECORD_COUNT != -1)
                {
                    mGlob.EvalCounter++;
                    if (mGlob.EvalCounter >= mGlob.EVAL_RECORD_COUNT)
                        this.EvalLimiter = true;
                }
            }
        }

        /// <summary>
        /// Writes one line, each field quoted and its quotes doubled.
        /// </summary>
        private void WriteLine(IEnumerable<string> fields)
        {
            List<string> quoted = new List<string>();
            foreach (string field in fields)
                quoted.Add("\"" + (field ?? string.Empty).Replace("\"", "\"\"") + "\"");
            CSVWriter.WriteLine(string.Join(",", quoted));
        }
    }
}
