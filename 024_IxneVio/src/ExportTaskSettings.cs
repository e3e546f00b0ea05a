/*
 * Shows an export task's settings as a read-only HTML page inside a fixed dialog that has a
 * browser above a Close button. The caller passes four lists of property/value pairs. When the
 * form loads, the page is built in one StringBuilder in three steps: the head and styles, then a
 * body with one titled table per non-empty list, then the closing tag before the text is handed to
 * the WebBrowser. The helper writers only append to that shared builder, so they work only between
 * the first and last steps.
 */
namespace IxneVio
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.Text;
    using static Pelvera.Office.Application.Logging.ErrorLog;

    public class ExportTaskSettings : Form
    {
        private IContainer components;

        private Panel panel1;

        private Button btnClose;

        private Panel panel2;

        private WebBrowser _contentBrowser;

        /// <summary>
        /// OnBeginLoad replaces this instance and OnEndLoad sets the field to null, so any helper
        /// that appends after loading ends would throw a NullReferenceException.
        /// </summary>
        private StringBuilder _documentTextBuilder = new StringBuilder();

        /// <summary>
        /// The constructor overwrites these empty lists with the caller's lists by reference, so
        /// changes the caller makes before Load fires still appear on the page.
        /// </summary>
        List<ConnectionDetailsView> connView = new List<ConnectionDetailsView>();
        List<ExportFolderDetailsView> folderView = new List<ExportFolderDetailsView>();
        List<ExportFileDetailsView> fileView = new List<ExportFileDetailsView>();
        List<ScheduleDetailsView> scheView = new List<ScheduleDetailsView>();


        /// <summary>
        /// InitializeComponent runs first because it creates the browser and wires the Load
        /// handler; the lists are only read later, when Load fires.
        /// </summary>
        public ExportTaskSettings(List<ConnectionDetailsView> UIconnVIew,List<ExportFolderDetailsView> UIfolderView, List<ExportFileDetailsView> UIfileView, List<ScheduleDetailsView> UIscheView)
        {
            InitializeComponent();
            connView = UIconnVIew;
            folderView = UIfolderView;
            fileView = UIfileView;
            scheView = UIscheView;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The order matters: OnBeginLoad creates the builder and writes the head, OnLoad adds the
        /// body content, and OnEndLoad closes the document and displays it.
        /// </summary>
        private void ExportTaskSettings_Load(object sender, EventArgs e)
        {
            this.OnBeginLoad();
            this.OnLoad();
            this.OnEndLoad();
        }

        /// <summary>
        /// DocumentText is set once from the finished string rather than written piece by piece.
        /// The builder is then emptied and released, since the browser keeps its own copy of the
        /// text.
        /// </summary>
        private void OnEndLoad()
        {
            this._documentTextBuilder.AppendLine("</HTML>");
            this._contentBrowser.DocumentText = this._documentTextBuilder.ToString();
            this._documentTextBuilder.Remove(0, this._documentTextBuilder.Length);
            this._documentTextBuilder = null;
        }

        private void OnLoad()
        {
            this._documentTextBuilder.AppendLine("<BODY>");
            WriteSettings();
        }



        /// <summary>
        /// Each list becomes a section only if it has at least one entry, so an empty list leaves
        /// no title or table. For example, connView holding {"Server","db1"} and {"Port",null}
        /// produces a "Task Details" title and a two-row table whose second value cell is empty.
        /// </summary>
        private void WriteSettings()
        {
           try
            {
                if (connView.Count > 0)
                {
                    this.StartParagraph();
                    this.WriteTableTitle("Task Details");
                    this.StartTable();
                    for (int j = 0; j <= this.connView.Count - 1; j++)
                    {
                        // A null Value is swapped for an empty string because AddTableRow calls
                        // Replace on the value, which would throw on null.
                        if (this.connView[j].Value != null)
                        {
                            this.AddTableRow(this.connView[j].Property, this.connView[j].Value, false, false);
                        }
                        else
                        {
                            this.AddTableRow(this.connView[j].Property, string.Empty, false, false);
                        }
                    }
                    this.EndTable();
                    this.EndParagraph();
                }

                if (folderView.Count > 0)
                {
                    this.StartParagraph();
                    this.WriteTableTitle("Export Folder Details");
                    this.StartTable();
                    for (int j = 0; j <= this.folderView.Count - 1; j++)
                    {
                        if (this.folderView[j].Value != null)
                        {
                            this.AddTableRow(this.folderView[j].Property, this.folderView[j].Value, false, false);
                        }
                        else
                        {
                            this.AddTableRow(this.folderView[j].Property, string.Empty, false, false);
                        }
                    }
                    this.EndTable();
                    this.EndParagraph();
                }

                if(fileView.Count > 0)
                {
                    this.StartParagraph();
                    this.WriteTableTitle("Export File Details");
                    this.StartTable();
                    for (int j = 0; j <= this.fileView.Count - 1; j++)
                    {
                        if (this.fileView[j].Value != null)
                        {
                            this.AddTableRow(this.fileView[j].Property, this.fileView[j].Value, false, false);
                        }
                        else
                        {
                            this.AddTableRow(this.fileView[j].Property, string.Empty, false, false);
                        }
                    }
                    this.EndTable();
                    this.EndParagraph();
                }

                if(scheView.Count > 0)
                {
                    this.StartParagraph();
                    this.WriteTableTitle("Schedule Details");
                    this.StartTable();
                    for (int j = 0; j <= this.scheView.Count - 1; j++)
                    {
                        if (this.scheView[j].Value != null)
                        {
                            this.AddTableRow(this.scheView[j].Property, this.scheView[j].Value, false, false);
                        }
                        else
                        {
                            this.AddTableRow(this.scheView[j].Property, string.Empty, false, false);
                        }
                    }
                    this.EndTable();
                    this.EndParagraph();
                }

            }
            catch(Exception ex)
            {
                // The exception is logged but not rethrown, so OnEndLoad still runs and shows
                // whatever sections were written before the failure.
                ActiveErrorLogWriter.WriteToLog("exporttasksettings", "writetasksettings", ex.Message);
            }
        }

        private void EndTable()
        {
            this._documentTextBuilder.AppendLine("\t</TABLE>");
        }

        private void EndParagraph()
        {
            this._documentTextBuilder.AppendLine("</P>");
        }

        /// <summary>
        /// Writes one two-column row. The name goes in unescaped in a 40%-wide cell. Unless
        /// manualHyperTextEscaping is set, only '&lt;' and '&gt;' in the value are escaped, so
        /// "a&lt;b" becomes "a&amp;lt;b", while '&amp;' and quotes pass through unchanged. Every
        /// caller here passes false for both flags, so the only linked cell comes from the exact
        /// name match below.
        /// </summary>
        private void AddTableRow(string name, string value, bool isLinkText = false, bool manualHyperTextEscaping = false)
        {
            this._documentTextBuilder.AppendLine("\t<TR>");
            this._documentTextBuilder.AppendLine("\t<TD WIDTH=40%><P ALIGN=LEFT>" + name + "</P></TD>");
            if (!manualHyperTextEscaping)
            {
                value = value.Replace("<", "&lt;");
                value = value.Replace(">", "&gt;");
            }
            if (isLinkText)
            {
                this._documentTextBuilder.AppendLine("\t<TD><A HREF=ViewMetadataExportPath>" + value + "</A></TD>");
            }
            else if (name == "Batch descriptor file")
            {
                this._documentTextBuilder.AppendLine("\t<TD><A HREF=viewbatchfile>" + value + "</A></TD>");
            }
            else
            {
                this._documentTextBuilder.AppendLine("\t<TD>" + value + "</TD>");
            }
            this._documentTextBuilder.AppendLine("\t</TR>");
            // The blank line only spaces out the HTML source and has no visible effect.
            this._documentTextBuilder.AppendLine("");
        }

        private void StartTable()
        {
            // The section data goes in this outer table. Its rows come from AddTableRow and it is
            // closed by EndTable.
            this._documentTextBuilder.AppendLine("\t<TABLE WIDTH=100% BORDER=1 CELLPADDING=4 CELLSPACING=0 RULES=NONE BORDERCOLOR=BUTTONFACE>");
        }

        /// <summary>
        /// The title is its own borderless one-cell table written before the data table inside the
        /// same paragraph, so it sits above the data rather than forming a header row of it.
        /// </summary>
        private void WriteTableTitle(string title)
        {
            this._documentTextBuilder.AppendLine("<TABLE BORDER=0 BORDERCOLOR=\"#000000\" CELLPADDING=4 CELLSPACING=0 >");
            this._documentTextBuilder.AppendLine("<TR><TD style=background-color:buttonface;Color:buttontext;><P><B>" + title + "</B></P></TD></TR>");
            this._documentTextBuilder.AppendLine("</TABLE>");
        }

        private void StartParagraph()
        {
            this._documentTextBuilder.AppendLine("<P>");
        }

        /// <summary>
        /// A fresh builder is created here so each load starts from an empty document. The styles
        /// set the fonts, and the TH rule and the Error/Info/Done classes are not used by the rows
        /// this form writes.
        /// </summary>
        private void OnBeginLoad()
        {
            this._documentTextBuilder = new StringBuilder();
            this._documentTextBuilder.AppendLine("<HTML>");
            this._documentTextBuilder.AppendLine("<HEAD>");
            this._documentTextBuilder.AppendLine("<STYLE>");
            this._documentTextBuilder.AppendLine("BODY   {FONT-FAMILY:Tahoma;FONT-SIZE:10PT}");
            this._documentTextBuilder.AppendLine("TABLE  {Border-Collapse:Collapse;Border:1Px Raised;}");
            this._documentTextBuilder.AppendLine("TR     {Vertical-Align:Top}");
            this._documentTextBuilder.AppendLine("TD     {FONT-FAMILY:Tahoma;FONT-SIZE:10PT}");
            this._documentTextBuilder.AppendLine("TH     {Font-Size:10pt;background-color:buttonface;Color:buttontext;Border:1Px Solid #a9a9a9;Text-Align:Left}");
            this._documentTextBuilder.AppendLine("HR     {Height:1Px;Color:Black}");
            this._documentTextBuilder.AppendLine(".Error {Color:Red}");
            this._documentTextBuilder.AppendLine(".Info  {Color:Blue}");
            this._documentTextBuilder.AppendLine(".Done  {Color:Black}");
            this._documentTextBuilder.AppendLine("</STYLE>");
            this._documentTextBuilder.AppendLine("</HEAD>");
        }

        /// <summary>
        /// The components container is disposed only on an explicit dispose, and only if it was
        /// created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// panel1 is docked to the bottom and holds the Close button. panel2 fills the rest and
        /// hosts the docked browser. panel2 is added before panel1 so that the bottom strip is
        /// docked first and the browser fills only the space above it.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExportTaskSettings));
            this.panel1 = new Panel();
            this.btnClose = new Button();
            this.panel2 = new Panel();
            this._contentBrowser = new WebBrowser();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            base.SuspendLayout();
            this.panel1.Controls.Add(this.btnClose);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 0x23B);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(0x29A, 0x26);
            this.panel1.TabIndex = 1;
            this.btnClose.Font = new System.Drawing.Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.btnClose.Location = new System.Drawing.Point(0x236, 8);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(0x4b, 0x17);
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.panel2.Controls.Add(this._contentBrowser);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(0x29A, 0x23B);
            this.panel2.TabIndex = 2;
            this._contentBrowser.Dock = DockStyle.Fill;
            this._contentBrowser.Location = new System.Drawing.Point(0, 0);
            this._contentBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this._contentBrowser.Name = "_contentBrowser";
            this._contentBrowser.Size = new System.Drawing.Size(0x29A, 0x23B);
            this._contentBrowser.TabIndex = 1;
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(0x29A, 0x261);
            base.Controls.Add(this.panel2);
            base.Controls.Add(this.panel1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "ExportTaskSettings";
            base.ShowInTaskbar = false;
            this.Text = "Export Task Settings";
            base.Load += new EventHandler(this.ExportTaskSettings_Load);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Holds one row of the "Task Details" section: Property fills the label cell and Value the
        /// data cell.
        /// </summary>
        public class ConnectionDetailsView
        {
            public string Property { get; set; }

            public string Value { get; set; }
        }

        /// <summary>
        /// Holds one row of the "Export Folder Details" section, laid out the same way.
        /// </summary>
        public class ExportFolderDetailsView
        {
            public string Property { get; set; }

            public string Value { get; set; }
        }

        /// <summary>
        /// Holds one row of the "Export File Details" section. A row whose Property is "Batch
        /// descriptor file" is shown as a link.
        /// </summary>
        public class ExportFileDetailsView
        {
            public string Property { get; set; }

            public string Value { get; set; }
        }

        /// <summary>
        /// Holds one row of the "Schedule Details" section, laid out the same way.
        /// </summary>
        public class ScheduleDetailsView
        {
            public string Property { get; set; }

            public string Value { get; set; }
        }
    }
}
