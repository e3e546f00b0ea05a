/*
 * Renders six lists of property/value pairs as a single HTML page and shows it in an embedded
 * WebBrowser when the dialog loads. The constructor only stores the lists. On Load, FormLoad calls
 * three steps in a fixed order that all append to the shared StringBuilder strContent: the head
 * and style block, the body with one titled table per non-empty list, and the closing tag followed
 * by handing the text to the browser. TaskXmlDetails, declared alongside the form, is a plain bag
 * of task settings: connection, report scope, export, publish, e-mail and date-range options.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Data.SQLite;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    public partial class TaskSettings : Form
    {
        Panel panel1;
        Button btnClose;
        Panel panel2;
        /// <summary>
        /// Displays the generated page. It docks to fill panel2 above the button strip, so the page
        /// takes all the space the Close button does not use.
        /// </summary>
        WebBrowser _contentBrowser;
        /// <summary>
        /// Shared output buffer for the whole Load sequence. InitializeContent replaces it with a
        /// new builder and WriteDataToBrowser sets it to null, so the Add* helpers only work
        /// between those two calls.
        /// </summary>
        StringBuilder strContent = new StringBuilder();

        /// <summary>
        /// These empty lists are placeholders only. The constructor replaces each of them with the
        /// caller's list.
        /// </summary>
        List<ConnectionDetailsView> connectionViewList = new List<ConnectionDetailsView>();
        List<SourceDetailsView> sourceViewList = new List<SourceDetailsView>();
        List<EmailDetailsView> destinationViewList = new List<EmailDetailsView>();
        List<PublishDetailsView> publishViewList = new List<PublishDetailsView>();
        List<ExportDetailsView> exportViewList = new List<ExportDetailsView>();
        List<ScheduleDetailsView> scheduleViewList = new List<ScheduleDetailsView>();

        /// <summary>
        /// Stores the caller's list references without copying them. Items the caller adds or
        /// changes before the form loads therefore still appear in the page, because nothing is
        /// read until Load fires.
        /// </summary>
        public TaskSettings(List<ConnectionDetailsView> connView, List<SourceDetailsView> srcView, List<EmailDetailsView> destView, List<PublishDetailsView> pubView, List<ExportDetailsView> expView, List<ScheduleDetailsView> scheduleView)
        {
            // Builds the controls and wires Load to FormLoad. This is why the HTML is produced
            // when the form is first shown, not here.
            InitializeComponent();
            connectionViewList = connView;
            sourceViewList = srcView;
            destinationViewList = destView;
            publishViewList = pubView;
            exportViewList = expView;
            scheduleViewList = scheduleView;
        }

        /// <summary>
        /// The order matters. The head must be written before the body, and the closing tag plus
        /// the DocumentText assignment must come last, or the browser would receive a partial page.
        /// </summary>
        private void FormLoad(object sender, EventArgs e)
        {
            InitializeContent();
            TabulateDataFromDataGridView();
            WriteDataToBrowser();
        }

        /// <summary>
        /// Finishes the page and passes it to the browser. Setting DocumentText makes the
        /// WebBrowser load that string as its document.
        /// </summary>
        private void WriteDataToBrowser()
        {
            strContent.AppendLine("</HTML>");
            _contentBrowser.DocumentText = strContent.ToString();
            // The builder is emptied and dropped once its text has been handed over. Any later
            // Add* call before InitializeContent runs again would fail on the null builder.
            strContent.Remove(0, strContent.Length);
            strContent = null;
        }

        /// <summary>
        /// Opens the body and then writes every section. The sections are appended after the HEAD
        /// block that InitializeContent has already written.
        /// </summary>
        private void TabulateDataFromDataGridView()
        {
            strContent.AppendLine("<BODY>");
            AddConnectionDetails();
        }

        /// <summary>
        /// Emits one section per list in a fixed order: connection, source, e-mail, publish,
        /// export, schedule. Each section is a paragraph holding a shaded title table, followed by
        /// a bordered table with one row per item.
        /// </summary>
        private void AddConnectionDetails()
        {
            // An empty list produces nothing, not even its title. With only connection and
            // schedule items, for example, the page shows just those two sections.
            if (connectionViewList.Count > 0)
            {
                AddTableCellStartTag();
                AddTableHeaderRow("Connection Details");
                AddTableTagForOne();
                // Visits indexes 0 through Count - 1. A list with three items writes three rows in
                // list order.
                for (int rowCount = 0; rowCount <= connectionViewList.Count - 1; rowCount++)
                {
                    // A null Value is replaced with string.Empty before the call. AddTableRow runs
                    // Replace on the value, so it needs a non-null string.
                    if (connectionViewList[rowCount].Value != null)
                    {
                        // Passes false for onclick, so the cell gets a link only when the property
                        // label equals "Batch descriptor file".
                        AddTableRow(connectionViewList[rowCount].Property, connectionViewList[rowCount].Value, false);
                    }
                    else
                    {
                        AddTableRow(connectionViewList[rowCount].Property, string.Empty, false);
                    }
                }
                EndTableTag();
                AddTableCellEndTag();
            }
            // Same pattern as the connection block, applied to the source items.
            if (sourceViewList.Count > 0)
            {
                AddTableCellStartTag();
                AddTableHeaderRow("Source Details");
                AddTableTagForOne();
                for (int rowCount = 0; rowCount <= sourceViewList.Count - 1; rowCount++)
                {
                    if (sourceViewList[rowCount].Value != null)
                    {
                        AddTableRow(sourceViewList[rowCount].Property, sourceViewList[rowCount].Value, false);
                    }
                    else
                    {
                        AddTableRow(sourceViewList[rowCount].Property, string.Empty, false);
                    }
                }
                EndTableTag();
                AddTableCellEndTag();
            }
            // The e-mail section is filled from destinationViewList, not from a list named after
            // e-mail.
            if (destinationViewList.Count > 0)
            {
                AddTableCellStartTag();
                AddTableHeaderRow("E-mail Details");
                AddTableTagForOne();
                for (int rowCount = 0; rowCount <= destinationViewList.Count - 1; rowCount++)
                {
                    if (destinationViewList[rowCount].Value != null)
                    {
                        AddTableRow(destinationViewList[rowCount].Property, destinationViewList[rowCount].Value, false);
                    }
                    else
                    {
                        AddTableRow(destinationViewList[rowCount].Property, string.Empty, false);
                    }
                }
                EndTableTag();
                AddTableCellEndTag();
            }
            // Publish items follow the same empty-check, null-to-empty and row-writing steps.
            if (publishViewList.Count > 0)
            {
                AddTableCellStartTag();
                AddTableHeaderRow("Publish Details");
                AddTableTagForOne();
                for (int rowCount = 0; rowCount <= publishViewList.Count - 1; rowCount++)
                {
                    if (publishViewList[rowCount].Value != null)
                    {
                        AddTableRow(publishViewList[rowCount].Property, publishViewList[rowCount].Value, false);
                    }
                    else
                    {
                        AddTableRow(publishViewList[rowCount].Property, string.Empty, false);
                    }
                }
                EndTableTag();
                AddTableCellEndTag();
            }
            // Export items use the same section layout.
            if (exportViewList.Count > 0)
            {
                AddTableCellStartTag();
                AddTableHeaderRow("Export Details");
                AddTableTagForOne();
                for (int rowCount = 0; rowCount <= exportViewList.Count - 1; rowCount++)
                {
                    if (exportViewList[rowCount].Value != null)
                    {
                        AddTableRow(exportViewList[rowCount].Property, exportViewList[rowCount].Value, false);
                    }
                    else
                    {
                        AddTableRow(exportViewList[rowCount].Property, string.Empty, false);
                    }
                }
                EndTableTag();
                AddTableCellEndTag();
            }
            // Schedule is the last section written, so it appears at the bottom of the page.
            if (scheduleViewList.Count > 0)
            {
                AddTableCellStartTag();
                AddTableHeaderRow("Schedule Details");
                AddTableTagForOne();
                for (int rowCount = 0; rowCount <= scheduleViewList.Count - 1; rowCount++)
                {
                    if (scheduleViewList[rowCount].Value != null)
                    {
                        AddTableRow(scheduleViewList[rowCount].Property, scheduleViewList[rowCount].Value, false);
                    }
                    else
                    {
                        AddTableRow(scheduleViewList[rowCount].Property, string.Empty, false);
                    }
                }
                EndTableTag();
                AddTableCellEndTag();
            }
        }
        /// <summary>
        /// Closes the data table opened by AddTableTagForOne. It must be called once per section,
        /// before AddTableCellEndTag.
        /// </summary>
        private void EndTableTag()
        {
            strContent.AppendLine("	</TABLE>");
        }
        /// <summary>
        /// Closes the paragraph opened by AddTableCellStartTag. Together the two calls wrap the
        /// title table and the data table of a single section.
        /// </summary>
        private void AddTableCellEndTag()
        {
            strContent.AppendLine("</P>");
        }
        /// <summary>
        /// Writes one two-column row: the label in a left-aligned cell set to 40% width, and the
        /// value in the remaining cell. Both optional flags default to false, which is how every
        /// caller in this form uses them.
        /// </summary>
        private void AddTableRow(string taskProperty, string taskValue, bool onclick = false, bool taskValuefalg = false)
        {
            strContent.AppendLine("	<TR>");
            strContent.AppendLine("	<TD WIDTH=40%><P ALIGN=LEFT>" + taskProperty + "</P></TD>");
            // Only the value is escaped, and only '<' and '>'. For example, "a<b>" becomes
            // "a&lt;b&gt;". A caller that passes true for taskValuefalg supplies markup that is
            // written as it is. The property label is never escaped.
            if (taskValuefalg != true)
            {
                taskValue = taskValue.Replace("<", "&lt;");
                taskValue = taskValue.Replace(">", "&gt;");
            }
            // The link cases are checked in order. onclick wins over the label test, and only an
            // exact, case-sensitive match of "Batch descriptor file" gets the viewbatchfile link.
            if (onclick)
            {
                // The href is a bare word, not a path, so clicking it does not lead to a real page
                // by itself.
                strContent.AppendLine("	<TD><A HREF=ViewMetadataExportPath>" + taskValue + "</A></TD>");
            }
            else if (taskProperty == "Batch descriptor file")
            {
                strContent.AppendLine("	<TD><A HREF=viewbatchfile>" + taskValue + "</A></TD>");
            }
            else
            {
                strContent.AppendLine("	<TD>" + taskValue + "</TD>");
            }
            strContent.AppendLine("	</TR>");
            // The blank line only spaces out the generated source. It has no effect on how the
            // page is displayed.
            strContent.AppendLine("");
        }
        /// <summary>
        /// Opens the bordered, full-width data table for a section's rows. Its colour uses the
        /// system button-face colour, which matches the title bar drawn by AddTableHeaderRow.
        /// </summary>
        private void AddTableTagForOne()
        {
            strContent.AppendLine("	<TABLE WIDTH=100% BORDER=1 CELLPADDING=4 CELLSPACING=0 RULES=NONE BORDERCOLOR=BUTTONFACE>");
        }
        /// <summary>
        /// Draws a section title as a small borderless one-cell table. The text is written without
        /// escaping, so the caller's string goes into the page exactly as given.
        /// </summary>
        private void AddTableHeaderRow(string taskPropertyInfo)
        {
            strContent.AppendLine("<TABLE BORDER=0 BORDERCOLOR=\"#000000\" CELLPADDING=4 CELLSPACING=0 >");
            // The inline style uses the system colours buttonface and buttontext, so the title
            // matches the user's Windows colour scheme.
            strContent.AppendLine("<TR><TD style=background-color:buttonface;Color:buttontext;><P><B>" + taskPropertyInfo + "</B></P></TD></TR>");
            strContent.AppendLine("</TABLE>");
        }
        /// <summary>
        /// Starts the paragraph that holds a whole section. A matching AddTableCellEndTag call must
        /// follow.
        /// </summary>
        private void AddTableCellStartTag()
        {
            strContent.AppendLine("<P>");
        }
        /// <summary>
        /// Starts the page with a fresh builder, so calling Load again does not reuse text from an
        /// earlier run. It writes the head and a stylesheet that sets Tahoma 10pt for the body and
        /// table cells.
        /// </summary>
        private void InitializeContent()
        {
            // A new builder is needed here because WriteDataToBrowser leaves strContent null after
            // a previous run.
            strContent = new StringBuilder();
            strContent.AppendLine("<HTML>");
            strContent.AppendLine("<HEAD>");
            strContent.AppendLine("<STYLE>");
            strContent.AppendLine("BODY   {FONT-FAMILY:Tahoma;FONT-SIZE:10PT}");
            strContent.AppendLine("TABLE  {Border-Collapse:Collapse;Border:1Px Raised;}");
            strContent.AppendLine("TR     {Vertical-Align:Top}");
            strContent.AppendLine("TD     {FONT-FAMILY:Tahoma;FONT-SIZE:10PT}");
            strContent.AppendLine("TH     {Font-Size:10pt;background-color:buttonface;Color:buttontext;Border:1Px Solid #a9a9a9;Text-Align:Left}");
            strContent.AppendLine("HR     {Height:1Px;Color:Black}");
            // The Error, Info and Done classes are defined in the stylesheet, but no markup
            // written in this file uses them.
            strContent.AppendLine(".Error {Color:Red}");
            strContent.AppendLine(".Info  {Color:Blue}");
            strContent.AppendLine(".Done  {Color:Black}");
            strContent.AppendLine("</STYLE>");
            strContent.AppendLine("</HEAD>");
        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            // Closing the dialog ends ShowDialog, or closes the form if it was shown modeless.
            // Either way, Dispose then releases the designer components.
            Close();
        }

        /// <summary>
        /// Maps a lowercase short code to its display name by exact, case-sensitive match. For
        /// example, "siteinventory" gives "Site Inventory".
        /// </summary>
        private string GetReportNameFromShortName(string ShortTypeStr)
        {
            string ReportName = string.Empty;
            try
            {
                // A null or unknown code matches no case and falls to default. For example,
                // "SiteInventory" with capital letters yields "Limited Access Permissions".
                switch (ShortTypeStr)
                {
                    case "listinventory":
                        ReportName = "List Inventory";
                        break;
                    case "listiteminventory":
                        ReportName = "List Item Inventory";
                        break;
                    case "siteinventory":
                        ReportName = "Site Inventory";
                        break;
                    case "lstgeneralsettings":
                        ReportName = "List General Settings";
                        break;
                    case "lsttemplates":
                        ReportName = "List Templates";
                        break;
                    case "siteworkflowtemp":
                        ReportName = "Site Collection Workflow Templates";
                        break;
                    case "sitecolumns":
                        ReportName = "Site Columns";
                        break;
                    case "sitecontenttypes":
                        ReportName = "Site Content Types";
                        break;
                    case "sitesettings":
                        ReportName = "Site Settings";
                        break;
                    case "sitetemplates":
                        ReportName = "Site Templates";
                        break;
                    case "siteworkflows":
                        ReportName = "Site Workflows";
                        break;
                    case "webparts":
                        ReportName = "Web Parts";
                        break;
                    case "siteeffectiveperm":
                        ReportName = "Effective Permissions of Sites";
                        break;
                    case "listeffectiveperm":
                        ReportName = "Effective Permissions of Lists";
                        break;
                    case "foldereffectiveperm":
                        // This case returns at once instead of breaking. The result is the same:
                        // the name is assigned and returned.
                        return (ReportName = "Effective permissions of folders");
                    case "listitemeffectiveperm":
                        ReportName = "Effective Permissions of List Items";
                        break;
                    case "usereffectiveperm":
                        ReportName = "Effective Permissions of Users and Groups";
                        break;
                    case "userbasicperm":
                        ReportName = "Basic Permissions of Users and Groups";
                        break;
                    case "consolidatedperm":
                        ReportName = "Consolidated Permissions";
                        break;
                    case "listnounnique":
                        ReportName = "Lists with no unique securable objects";
                        break;
                    case "sitenounique":
                        ReportName = "Sites with no unique securable objects";
                        break;
                    case "emptyperm":
                        ReportName = "Unique securable objects with empty permissions";
                        break;
                    case "groupowners":
                        ReportName = "Group Ownership";
                        break;
                    case "limitedaccess":
                        ReportName = "Limited Access Permissions";
                        break;
                    default:
                        // The fallback text is identical to the "limitedaccess" result, so a
                        // caller cannot tell an unknown code from that one.
                        ReportName = "Limited Access Permissions";
                        break;
                }
            }
            catch (Exception ex1)
            {
                // On an exception, the message is logged under the "taskrunner" and
                // "getreportname()" labels. ReportName still holds whatever was assigned before
                // the exception, so the method returns that value.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "getreportname()", ex1.Message);
            }
            return ReportName;
        }

        #region Designer Generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit Dispose call, not during
            // finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            // The base call must still run in both cases, so the Form releases its own handle and
            // child controls.
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnClose = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this._contentBrowser = new System.Windows.Forms.WebBrowser();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnClose);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 571);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(666, 38);
            this.panel1.TabIndex = 1;
            // 
            // btnClose
            // 
            this.btnClose.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClose.Location = new System.Drawing.Point(582, 8);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this._contentBrowser);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(666, 571);
            this.panel2.TabIndex = 2;
            // 
            // _contentBrowser
            // 
            this._contentBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this._contentBrowser.Location = new System.Drawing.Point(0, 0);
            this._contentBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this._contentBrowser.Name = "_contentBrowser";
            this._contentBrowser.Size = new System.Drawing.Size(666, 571);
            this._contentBrowser.TabIndex = 1;
            // 
            // TaskSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(666, 609);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TaskSettings";
            this.ShowInTaskbar = false;
            this.Text = "Task Settings";
            this.Load += new System.EventHandler(this.FormLoad);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// One label/value pair for the connection section. The other five view classes below have
        /// the same shape, each feeding its own section of the page.
        /// </summary>
        public class ConnectionDetailsView
        {
            public string Property { get; set; }
            /// <summary>
            /// The value may be null. AddConnectionDetails shows a null value as an empty cell.
            /// </summary>
            public string Value { get; set; }
        }
        public class SourceDetailsView
        {
            public string Property { get; set; }
            public string Value { get; set; }
        }
        /// <summary>
        /// Supplies the rows of the "E-mail Details" section.
        /// </summary>
        public class EmailDetailsView
        {
            public string Property { get; set; }
            public string Value { get; set; }
        }
        public class PublishDetailsView
        {
            public string Property { get; set; }
            public string Value { get; set; }
        }
        public class ExportDetailsView
        {
            public string Property { get; set; }
            public string Value { get; set; }
        }
        /// <summary>
        /// Supplies the rows of the "Schedule Details" section, which is written last.
        /// </summary>
        public class ScheduleDetailsView
        {
            public string Property { get; set; }
            public string Value { get; set; }
        }
        #endregion
    }
    /// <summary>
    /// Flat holder for the settings of one reporting task. It has no behaviour of its own, and its
    /// property names group into connection, report, export, publish, e-mail and per-report
    /// date-range options.
    /// </summary>
    public class TaskXmlDetails
    {
        public string DestinationUrl { get; set; }
        /// <summary>
        /// Stored as an int code, not an enum, so its values are not checked here.
        /// </summary>
        public int DestSpAuthenticationType { get; set; }
        public string DestWndUserName { get; set; }
        public string FedAuthUrl { get; set; }
        public string WndCredType { get; set; }

        public string ReportName { get; set; }
        public string ReportCategory { get; set; }
        public string ReportScope { get; set; }
        public string ScopeList { get; set; }
        /// <summary>
        /// The OD in the name is kept as written.
        /// </summary>
        public bool IncludeODFilesChecked { get; set; }

        public bool ExportChecked { get; set; }
        public string ExportPath { get; set; }

        /// <summary>
        /// PublishSameSite and PublishDifferentSite are separate flags. Nothing in this class stops
        /// both from being true at once.
        /// </summary>
        public bool PublishChecked { get; set; }
        public bool PublishSameSite { get; set; }
        public bool PublishDifferentSite { get; set; }
        public string PublishUrl { get; set; }
        public int PublishSpAuthenticationType { get; set; }
        public string PublishWndUserName { get; set; }
        public string PublishFedAuthUrl { get; set; }
        public string PublishWndCredType { get; set; }
        public string PublishLibraryName { get; set; }
        public string PublishFileName { get; set; }
        public string PublishFileFormat { get; set; }
        public string OverwriteConditions { get; set; }

        /// <summary>
        /// The owner e-mail and manual e-mail options each have their own attachment format and
        /// compression flag.
        /// </summary>
        public bool EmailChecked { get; set; }
        public bool EmailtoOwnerChecked { get; set; }
        public string EmailOwnerAttachmentFormat { get; set; }
        public bool EmailOwnerCompressChecked { get; set; }
        public bool EmailtoManualChecked { get; set; }
        public string SmtpServer { get; set; }
        public string EmailFrom { get; set; }
        public string EmailTo { get; set; }
        public string EmailSubject { get; set; }
        public string EmailAttachmentFormat { get; set; }
        public bool EmailCompressChecked { get; set; }
        public string EmailBodyText { get; set; }

        public string Description { get; set; }
        public string TenantName { get; set; }
        public string ExportOverwrite { get; set; }
        public string TaskType { get; set; }
        public string ReportHeader { get; set; }
        /// <summary>
        /// An unused-looking free text slot whose name carries a type prefix; it is plain string
        /// data like the others.
        /// </summary>
        public string strCustomFields1 { get; set; } 

        public string UsersTypeSiteAdmin { get; set; }

        public string ReportCategoryHeader { get; set; }
        public string OtherReportsDateRangeOption { get; set; }
        /// <summary>
        /// DateTime properties default to DateTime.MinValue when they are not set.
        /// </summary>
        public DateTime OtherReportsStartDate { get; set; }
        public DateTime OtherReportsEndDate { get; set; }
        public string OtherReportsUserType { get; set; }
        /// <summary>
        /// This is a day count, separate from the start and end date pair above.
        /// </summary>
        public int OtherReportsRecentDays { get; set; }

        public string SpecificReportsDateRangeOption { get; set; }
        public DateTime SpecificReportsStartDate { get; set; }
        public DateTime SpecificReportsEndDate { get; set; }
        public string SpecificReportsUserType { get; set; }

        public string TopReportsDateRangeOption { get; set; }
        public DateTime TopReportsStartDate { get; set; }
        public DateTime TopReportsEndDate { get; set; }
        /// <summary>
        /// A user count for the top-users report, stored as a plain int.
        /// </summary>
        public int TopReportsTopUsers { get; set; }

        public string NewUserReportsDateRangeOption { get; set; }
        public DateTime NewUserReportsStartDate { get; set; }
        public DateTime NewUserReportsEndDate { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// The schedule type is stored as free text, with no fixed set of allowed values in this
        /// class.
        /// </summary>
        public string ScheduleReportType { get; set; }
        
    }
}
