/*
 * Shows a read-only summary of an audit task in a dialog. It builds an HTML page as text and hands
 * it to the embedded web browser control. The constructor keeps five lists of property/value
 * pairs, one per section. On Load, OnBeginLoad, OnLoad and OnEndLoad run in that order on one
 * shared StringBuilder: the first opens the document and style sheet, the second opens the body
 * and writes a titled table for each non-empty list, and the last closes the document, gives it to
 * the browser and drops the builder.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;

namespace IxneVio.Audit
{
    public partial class AuditTaskSettings : Form
    {
        /// <summary>
        /// Row shape for the "Task Details" section; the four classes after it have the same two
        /// string properties and differ only in which section WriteSettings renders them into.
        /// </summary>
        public class ReportDetailsView
        {
            public string Property { get; set; }
            public string Value { get; set; }
        }
        public class DateRangeDetailsView
        {
            public string Property { get; set; }
            public string Value { get; set; }
        }
        public class SelectedEventsDetailsView
        {
            public string Property { get; set; }
            public string Value { get; set; }
        }
        public class SelectedUsersDetailsView
        {
            public string Property { get; set; }
            public string Value { get; set; }
        }
        public class ScheduleDetailsView
        {
            public string Property { get; set; }
            public string Value { get; set; }
        }
        /// <summary>
        /// Shared output buffer for the page: OnBeginLoad replaces it with a fresh builder and
        /// OnEndLoad sets it to null, so the append helpers only work between those two calls.
        /// </summary>
        private StringBuilder _documentTextBuilder = new StringBuilder();
        /// <summary>
        /// These empty lists are replaced by the constructor arguments; the form keeps the caller's
        /// list references, so entries changed before Load show up in the page.
        /// </summary>
        List<ReportDetailsView> connView = new List<ReportDetailsView>();
        List<DateRangeDetailsView> dateView = new List<DateRangeDetailsView>();
        List<SelectedEventsDetailsView> eventView = new List<SelectedEventsDetailsView>();
        List<SelectedUsersDetailsView> userView = new List<SelectedUsersDetailsView>();
        List<ScheduleDetailsView> scheView = new List<ScheduleDetailsView>();
        /// <summary>
        /// An empty list makes its section disappear; a null list makes its Count check in
        /// WriteSettings throw, which is caught and logged, so that section and the ones after it
        /// are not written.
        /// </summary>
        public AuditTaskSettings(List<ReportDetailsView> UIconnVIew, List<DateRangeDetailsView> UIdateView, List<SelectedEventsDetailsView> UIeventView, List<SelectedUsersDetailsView> UIuserView, List<ScheduleDetailsView> UIscheView)
        {
            InitializeComponent();
            connView = UIconnVIew;
            dateView = UIdateView;
            eventView = UIeventView;
            userView = UIuserView;
            scheView = UIscheView;
        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ExportTaskSettings_Load(object sender, EventArgs e)
        {
            // OnBeginLoad creates the builder that OnLoad appends to, and OnEndLoad closes the
            // markup and shows it, so the three calls cannot be reordered.
            this.OnBeginLoad();
            this.OnLoad();
            this.OnEndLoad();
        }
        private void OnEndLoad()
        {
            // Runs even when WriteSettings caught an exception, so the sections written before the
            // failure are still shown.
            _documentTextBuilder.AppendLine("</HTML>");
            _contentBrowser.DocumentText = _documentTextBuilder.ToString();
            // Once the text is handed to the browser the builder is cleared and released; any
            // helper called after this needs OnBeginLoad to run again first.
            _documentTextBuilder.Remove(0, _documentTextBuilder.Length);
            _documentTextBuilder = null;
        }
        private void OnLoad()
        {
            _documentTextBuilder.AppendLine("<BODY>");
            this.WriteSettings();
        }
        /// <summary>
        /// Writes up to five sections in a fixed order: task details, date range and other
        /// settings, selected events, selected users, schedule details. Each non-empty list becomes
        /// a paragraph holding a title table and then a data table with one row per entry, in list
        /// order.
        /// </summary>
        private void WriteSettings()
        {
            try
            {
                if (connView.Count > 0)
                {
                    StartParagraph();
                    WriteTableTitle("Task Details");
                    StartTable();
                    for (int index = 0; index <= connView.Count - 1; index++)
                    {
                        // AddTableRow calls Replace on the value when escaping is on, so a null
                        // value is swapped for an empty string here and in each section below.
                        if (connView[index].Value != null)
                        {
                            AddTableRow(connView[index].Property, connView[index].Value);
                        }
                        else
                        {
                            AddTableRow(connView[index].Property, string.Empty);
                        }
                    }
                    EndTable();
                    EndParagraph();
                }
                if (dateView.Count > 0)
                {
                    StartParagraph();
                    WriteTableTitle("Date range and other settings");
                    StartTable();
                    for (int index = 0; index <= dateView.Count - 1; index++)
                    {
                        if (dateView[index].Value != null)
                        {
                            AddTableRow(dateView[index].Property, dateView[index].Value);
                        }
                        else
                        {
                            AddTableRow(dateView[index].Property, string.Empty);
                        }
                    }
                    EndTable();
                    EndParagraph();
                }
                if (eventView.Count > 0)
                {
                    StartParagraph();
                    WriteTableTitle("Selected Events");
                    StartTable();
                    for (int index = 0; index <= eventView.Count - 1; index++)
                    {
                        if (eventView[index].Value != null)
                        {
                            AddTableRow(eventView[index].Property, eventView[index].Value);
                        }
                        else
                        {
                            AddTableRow(eventView[index].Property, string.Empty);
                        }
                    }
                    EndTable();
                    EndParagraph();
                }
                if (userView.Count > 0)
                {
                    StartParagraph();
                    WriteTableTitle("Selected Users");
                    StartTable();
                    for (int index = 0; index <= userView.Count - 1; index++)
                    {
                        if (userView[index].Value != null)
                        {
                            AddTableRow(userView[index].Property, userView[index].Value);
                        }
                        else
                        {
                            AddTableRow(userView[index].Property, string.Empty);
                        }
                    }
                    EndTable();
                    EndParagraph();
                }
                if (scheView.Count > 0)
                {
                    StartParagraph();
                    WriteTableTitle("Schedule Details");
                    StartTable();
                    for (int index = 0; index <= scheView.Count - 1; index++)
                    {
                        if (scheView[index].Value != null)
                        {
                            AddTableRow(scheView[index].Property, scheView[index].Value);
                        }
                        else
                        {
                            AddTableRow(scheView[index].Property, string.Empty);
                        }
                    }
                    EndTable();
                    EndParagraph();
                }
            }
            catch (Exception ex)
            {
                // One try block covers every section, so a failure stops the sections after it;
                // only the exception message is logged, under these two fixed keys.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("exporttasksettings", "writetasksettings", ex.Message);
            }
        }
        private void EndTable()
        {
            _documentTextBuilder.AppendLine("\t</TABLE>");
        }

        private void EndParagraph()
        {
            _documentTextBuilder.AppendLine("</P>");
        }

        /// <summary>
        /// Appends one two-column row: the name in a left-aligned cell 40% wide, the value in the
        /// second cell. With default arguments, '&lt;' and '&gt;' in the value become &amp;lt; and
        /// &amp;gt;, so "a&lt;b&gt;" shows as text instead of being parsed as a tag; the name goes
        /// in as given.
        /// </summary>
        private void AddTableRow(string name, string value, bool isLinkText = false, bool manualHyperTextEscaping = false)
        {
            _documentTextBuilder.AppendLine("\t<TR>");
            _documentTextBuilder.AppendLine("\t<TD WIDTH=40%><P ALIGN=LEFT>" + name + "</P></TD>");
            if (manualHyperTextEscaping == false)
            {
                value = value.Replace("<", "&lt;");
                value = value.Replace(">", "&gt;");
            }
            // isLinkText wins; otherwise a row whose name exactly equals "Batch descriptor file"
            // (case-sensitive) gets its value as a link to viewbatchfile, and every other row a
            // plain cell.
            if (isLinkText)
            {
                _documentTextBuilder.AppendLine("\t<TD><A HREF=ViewMetadataExportPath>" + value + "</A></TD>");
            }
            else if (name == "Batch descriptor file")
            {
                _documentTextBuilder.AppendLine("\t<TD><A HREF=viewbatchfile>" + value + "</A></TD>");
            }
            else
            {
                _documentTextBuilder.AppendLine("\t<TD>" + value + "</TD>");
            }
            _documentTextBuilder.AppendLine("\t</TR>");
            _documentTextBuilder.AppendLine("");
        }

        private void StartTable()
        {
            // RULES=NONE removes borders between cells, leaving only the outer frame.
            _documentTextBuilder.AppendLine("\t<TABLE WIDTH=100% BORDER=1 CELLPADDING=4 CELLSPACING=0 RULES=NONE BORDERCOLOR=BUTTONFACE>");
        }

        /// <summary>
        /// The title is its own one-cell borderless table in the system button colours, written
        /// before StartTable so it sits above the data table in the same paragraph.
        /// </summary>
        private void WriteTableTitle(string title)
        {
            _documentTextBuilder.AppendLine("<TABLE BORDER=0 BORDERCOLOR=\"#000000\" CELLPADDING=4 CELLSPACING=0 >");
            _documentTextBuilder.AppendLine("<TR><TD style=background-color:buttonface;Color:buttontext;><P><B>" + title + "</B></P></TD></TR>");
            _documentTextBuilder.AppendLine("</TABLE>");
        }

        private void StartParagraph()
        {
            _documentTextBuilder.AppendLine("<P>");
        }

        private void OnBeginLoad()
        {
            // A new builder is needed here because OnEndLoad sets the field to null.
            _documentTextBuilder = new StringBuilder();
            _documentTextBuilder.AppendLine("<HTML>");
            _documentTextBuilder.AppendLine("<HEAD>");
            _documentTextBuilder.AppendLine("<STYLE>");
            _documentTextBuilder.AppendLine("BODY   {FONT-FAMILY:Tahoma;FONT-SIZE:10PT}");
            _documentTextBuilder.AppendLine("TABLE  {Border-Collapse:Collapse;Border:1Px Raised;}");
            _documentTextBuilder.AppendLine("TR     {Vertical-Align:Top}");
            _documentTextBuilder.AppendLine("TD     {FONT-FAMILY:Tahoma;FONT-SIZE:10PT}");
            _documentTextBuilder.AppendLine("TH     {Font-Size:10pt;background-color:buttonface;Color:buttontext;Border:1Px Solid #a9a9a9;Text-Align:Left}");
            _documentTextBuilder.AppendLine("HR     {Height:1Px;Color:Black}");
            _documentTextBuilder.AppendLine(".Error {Color:Red}");
            _documentTextBuilder.AppendLine(".Info  {Color:Blue}");
            _documentTextBuilder.AppendLine(".Done  {Color:Black}");
            _documentTextBuilder.AppendLine("</STYLE>");
            _documentTextBuilder.AppendLine("</HEAD>");
        }
    }
}
