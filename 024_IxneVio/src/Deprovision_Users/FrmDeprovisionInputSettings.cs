/*
 * Builds a read-only HTML summary of the users chosen for deprovisioning and the task options
 * chosen for them, and shows it in an embedded WebBrowser. Callers fill the public fields, then
 * call OnBeginLoad, OnLoad and OnEndLoad in that order. OnBeginLoad starts a fresh StringBuilder
 * with the head and styles, OnLoad adds the body and the settings, and OnEndLoad closes the
 * document, hands it to the browser and drops the builder. Every private helper appends raw markup
 * to that one shared builder, so the order of their calls is the order of the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio.Deprovision_Users
{
    public class FrmDeprovisionInputSettings : Form
    {
        /// <summary>
        /// Keys are the user names listed under "Selected User(s)"; the array values are not read
        /// here. The dictionary must be non-null, or WriteSettings stops before writing any task.
        /// </summary>
        public Dictionary<string, string[]> dctDeprovisionUsersColl;
        public bool ResetUserPasswordchecked = false;
        public bool ResetMobileDeviceschecked = false;
        public bool ReplaceAccountchecked = false;
        public bool GrantFullAccesstoUserforAdminchecked = false;
        public bool ArchiveUserMailboxchecked = false;
        public bool GrantAccesstoUserOnedrivechecked = false;
        public bool ArchiveOneDriveContentchecked = false;
        public bool ForwardEmailAddresschecked = false;
        public bool ConvertUsertoSharedMailboxchecked = false;
        public bool RemoveUserfromDistributionGroupchecked = false;
        public bool RemoveUserfromAdminRoleschecked = false;
        public bool DeleteUserchecked = false;
        public bool blnEmailResetPassword = false;
        /// <summary>
        /// Must be non-null whenever ResetUserPasswordchecked is true, because its Count is read
        /// without a null check.
        /// </summary>
        public List<string> lstEmailAddressResetPasswordColl;
        public bool blnForceResetPasswordChange = false;
        public Dictionary<string, string[]> dctReplaceAccount;
        public Dictionary<string, string[]> dctReplaceAccountAdditional;
        public string strGrantAccessRunAsAccount;
        public string strExportUserMailboxlocation;
        public string strExportOverwriteCondition;
        public string strRunAsExportUserAccount;
        public string strOneDriveAdminAccess;
        public string strOneDriveAdminURL;
        public string strArchiveOneDriveLocation;
        /// <summary>
        /// Each value array needs at least two elements, because WriteSettings formats Value[0] and
        /// Value[1] into the forwarding column.
        /// </summary>
        public Dictionary<string, string[]> dctForwardEmailAddresstoAnotherMailboxCol;
        public string ForwardingType;
        public bool blnRemoveUserfromRecyclebin = false;

        /// <summary>
        /// Static, so one value is shared by every instance of the form rather than held per
        /// window.
        /// </summary>
        public static bool ScheduleChecked = false;
        public string ScheduleType;
        public string ScheduleStartDate;
        public string ScheduleStartTime;

        private IContainer components;
        private WebBrowser ContentWebbrowser;
        public Panel PnlInputSetting;

        /// <summary>
        /// Only builds the controls; nothing is shown until the three-step OnBeginLoad, OnLoad,
        /// OnEndLoad sequence runs.
        /// </summary>
        public FrmDeprovisionInputSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Does nothing, so opening the form alone renders no settings.
        /// </summary>
        private void FrmDeprovisionInputSettings_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Closes the document and assigns the whole text to the browser in one step. The builder
        /// is then emptied and set to null, so OnBeginLoad must run again before another OnLoad or
        /// OnEndLoad.
        /// </summary>
        public void OnEndLoad()
        {
            _documentTextBuilder.AppendLine("</HTML>");
            ContentWebbrowser.DocumentText = _documentTextBuilder.ToString();
            _documentTextBuilder.Remove(0, _documentTextBuilder.Length);
            _documentTextBuilder = null;
        }
        /// <summary>
        /// Requires OnBeginLoad first, so that the head precedes this body.
        /// </summary>
        public void OnLoad()
        {
            _documentTextBuilder.AppendLine("<BODY>");
            WriteSettings();
        }

        /// <summary>
        /// Writes the users block and then one titled block for each checked option, with a
        /// two-column table of only the values that are set. Any exception is logged and swallowed,
        /// so the markup appended before the failure stays and is still shown.
        /// </summary>
        private void WriteSettings()
        {
            try
            {
                if (dctDeprovisionUsersColl.Count > 0)
                {
                    StartParagraph();
                    WriteTableTitle("De-Provision Users");

                    StartTable();
                    // Only the first row carries the label, so the names stack in one column.
                    // Users A, B and C give the rows ("Selected User(s)", A), ("", B) and ("", C).
                    bool tableHeadingFlag = false;
                    foreach (KeyValuePair<string, string[]> kvp in dctDeprovisionUsersColl)
                    {
                        if (!tableHeadingFlag)
                        {
                            tableHeadingFlag = true;
                            AddTableRow("Selected User(s)", kvp.Key);
                        }
                        else
                        {
                            AddTableRow(string.Empty, kvp.Key);
                        }
                    }
                    EndTable();
                    EndParagraph();
                }
                //Heading Of table
                WriteTableTitle("De-Provision Tasks to be performed:");

                if (ResetUserPasswordchecked == true)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Reset user's password");
                    StartTable();
                    
                    // The flag is shown only when true; a false setting leaves no row.
                    if (blnEmailResetPassword)
                    {
                        AddTableRow("Send Email", "True");
                    }
                    if (lstEmailAddressResetPasswordColl.Count > 0)
                    {
                        // Uses the same first-row labelling as the user list, so only the first
                        // address gets the "Email Addresses" label.
                        bool tableHeadingFlag = false;
                        foreach (string s in lstEmailAddressResetPasswordColl)
                        {
                            if (!tableHeadingFlag)
                            {
                                tableHeadingFlag = true;
                                AddTableRow("Email Addresses", s);
                            }
                            else
                            {
                                AddTableRow(string.Empty, s);
                            }
                        }
                    }
                    if (blnForceResetPasswordChange)
                    {
                        AddTableRow("Force Password Change", "True");
                    }
                    EndTable();
                    EndParagraph();
                }

                if (ResetMobileDeviceschecked == true)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Remove access from mobile device");
                    // This option has no settings, so it renders as its title followed by an empty
                    // table.
                    StartTable();
                    EndTable();
                    EndParagraph();
                }

                if (ReplaceAccountchecked == true)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Replace user account with another account");
                    EndParagraph();

                }

                if (GrantFullAccesstoUserforAdminchecked == true)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Grant full access to administrator for user's mailbox");
                    StartTable();
                    // The IsNullOrEmpty guards here and below leave out rows for settings the user
                    // did not fill in.
                    if (!string.IsNullOrEmpty(strGrantAccessRunAsAccount))
                    {
                        AddTableRow("Run As account", strGrantAccessRunAsAccount);
                    }
                    EndTable();
                    EndParagraph();
                }

                if (ArchiveUserMailboxchecked == true)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Archive user's mailbox to PST");
                    StartTable();
                    if (!string.IsNullOrEmpty(strRunAsExportUserAccount))
                    {
                        AddTableRow("Run As account", strRunAsExportUserAccount);
                    }
                    if (!string.IsNullOrEmpty(strExportUserMailboxlocation))
                    {
                        AddTableRow("Export Location", strExportUserMailboxlocation);
                    }
                    if (!string.IsNullOrEmpty(strExportOverwriteCondition))
                    {
                        AddTableRow("Overwrite Condition", strExportOverwriteCondition);
                    }
                    EndTable();
                    EndParagraph();
                }

                if (GrantAccesstoUserOnedrivechecked == true)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Grant access to administrator for user's one drive");
                    StartTable();
                    // Unlike the neighbouring blocks this value is passed without a guard.
                    // AddTableRow calls Replace on it, so a null value throws, and the catch below
                    // cuts the page off at this point.
                    AddTableRow("Admin URL", strOneDriveAdminAccess);
                    EndTable();
                    EndParagraph();
                }

                if (ArchiveOneDriveContentchecked == true)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Archive user's one drive content");
                    StartTable();
                    if (!string.IsNullOrEmpty(strOneDriveAdminURL))
                    {
                        AddTableRow("Admin URL", strOneDriveAdminURL);
                    }
                    if (!string.IsNullOrEmpty(strArchiveOneDriveLocation))
                    {
                        AddTableRow("Export Location", strArchiveOneDriveLocation);
                    }
                    EndTable();
                    EndParagraph();
                }

                if (ForwardEmailAddresschecked == true)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Forward user's incoming emails");
                    StartTable();
                    if (dctForwardEmailAddresstoAnotherMailboxCol.Count > 0)
                    {
                        // A bold header row is added only when there is at least one forwarding
                        // entry, so an empty dictionary gives an empty table.
                        AddTableRowTitle("User Name", "Forwarding Address");
                        foreach (KeyValuePair<string, string[]> kvp in dctForwardEmailAddresstoAnotherMailboxCol)
                        {
                            // Joins the first two array elements as "first (second)". The values
                            // {"A", "B"} give "A (B)".
                            string strForwardingAddress = string.Format("{0} ({1})", kvp.Value[0], kvp.Value[1]);
                            AddTableRow(kvp.Key, strForwardingAddress);
                        }
                    }
                    EndTable();
                    EndParagraph();
                }

                if (ConvertUsertoSharedMailboxchecked == true)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Convert user mailbox to shared mailbox");
                    StartTable();
                    EndTable();
                    EndParagraph();
                }

                if (RemoveUserfromDistributionGroupchecked == true)
                {
                    WriteOptionsTableTitle("Remove user from distribution groups");
                }

                if (RemoveUserfromAdminRoleschecked == true)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Remove user from admin roles");
                    EndParagraph();
                }

                if (DeleteUserchecked == true)
                {
                    StartParagraph();
                    WriteOptionsTableTitle("Delete user account");
                    EndParagraph();
                }
            }
            catch (Exception ex)
            {
                // Records only the message under two fixed identifiers, so the stack trace is not
                // kept.
                ActiveErrorLogWriter.WriteToLog("exporttasksettings", "writetasksettings", ex.Message);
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
        /// Writes one row: a 40%-wide label cell and a value cell. Only &lt; and &gt; in the value
        /// are turned into entities, and only when manualHyperTextEscaping is false; the label is
        /// inserted as is. The value must be non-null. A link row points to a fixed HREF, and
        /// escaping runs before the link is built, so link text is escaped too.
        /// </summary>
        private void AddTableRow(string name, string value, bool isLinkText = false, bool manualHyperTextEscaping = false)
        {
            _documentTextBuilder.AppendLine("\t<TR>");
            _documentTextBuilder.AppendLine("\t<TD WIDTH=40%><P ALIGN=LEFT>" + name + "</P></TD>");

            if (!manualHyperTextEscaping)
            {
                value = value.Replace("<", "&lt;");
                value = value.Replace(">", "&gt;");
            }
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
            // The blank line only spaces out the generated source and does not change the rendered
            // page.
            _documentTextBuilder.AppendLine("");
        }

        /// <summary>
        /// Writes a row with both cells in bold and no escaping of either text; the two optional
        /// flags do not change the output.
        /// </summary>
        private void AddTableRowTitle(string name, string value, bool isLinkText = false, bool manualHyperTextEscaping = false)
        {
            _documentTextBuilder.AppendLine("\t<TR>");
            _documentTextBuilder.AppendLine("\t<TD WIDTH=40%><P ALIGN=LEFT><B>" + name + "</B></P></TD>");
            _documentTextBuilder.AppendLine("\t<TD><B>" + value + "</B></TD>");
            _documentTextBuilder.AppendLine("\t</TR>");
            _documentTextBuilder.AppendLine("");

        }
        private void StartTable()
        {
            // Opens the inner table that rows go into. Each call must be paired with EndTable, as
            // the blocks in WriteSettings do.
            _documentTextBuilder.AppendLine("\t<TABLE WIDTH=100% BORDER=1 CELLPADDING=4 CELLSPACING=0 RULES=NONE BORDERCOLOR=BUTTONFACE>");
        }

        private void WriteTableContentText(string content)
        {
            _documentTextBuilder.AppendLine(content);
        }

        /// <summary>
        /// Renders a heading as a separate one-cell borderless table with the system button-face
        /// background. The title is inserted without escaping.
        /// </summary>
        private void WriteTableTitle(string title)
        {
            _documentTextBuilder.AppendLine("<TABLE BORDER=0 BORDERCOLOR=\"#000000\" CELLPADDING=4 CELLSPACING=0 >");
            _documentTextBuilder.AppendLine("<TR><TD style=background-color:buttonface;Color:buttontext;><P><B>" + title + "</B></P></TD></TR>");
            _documentTextBuilder.AppendLine("</TABLE>");
        }

        /// <summary>
        /// Renders an option name as a bold list item inside its own one-cell table, which gives
        /// the bullet look of each task. The title is not escaped.
        /// </summary>
        private void WriteOptionsTableTitle(string title)
        {
            _documentTextBuilder.AppendLine("<TABLE BORDER=0 BORDERCOLOR=\"#000000\" CELLPADDING=5 CELLSPACING=0 >");
            _documentTextBuilder.AppendLine("<TR><TD><LI><B>" + title + "</B></LI></TD></TR>");
            _documentTextBuilder.AppendLine("</TABLE>");
        }

        private void StartParagraph()
        {
            _documentTextBuilder.AppendLine("<P>");
        }

        /// <summary>
        /// The initial builder is replaced by OnBeginLoad, so content appended before that call
        /// would be discarded.
        /// </summary>
        private StringBuilder _documentTextBuilder = new StringBuilder();

        /// <summary>
        /// Always starts a new builder, which discards any earlier content and allows the form to
        /// be rebuilt after OnEndLoad has set the builder to null. The styles use Tahoma 10pt and
        /// system colours so the page blends with the form.
        /// </summary>
        public void OnBeginLoad()
        {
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

        /// <summary>
        /// InitializeComponent never assigns components, so in the shown code only the base
        /// disposal does any work.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the browser inside a panel that fills the client area, sets a fixed 671 by 461
        /// client size, disables maximize and minimize, and connects the empty Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmDeprovisionInputSettings));
            this.ContentWebbrowser = new WebBrowser();
            this.PnlInputSetting = new Panel();
            this.PnlInputSetting.SuspendLayout();
            this.SuspendLayout();
            // 
            // ContentWebbrowser
            // 
            this.ContentWebbrowser.Location = new Point(0, 0);
            this.ContentWebbrowser.MinimumSize = new Size(20, 20);
            this.ContentWebbrowser.Name = "ContentWebbrowser";
            this.ContentWebbrowser.Size = new Size(671, 460);
            this.ContentWebbrowser.TabIndex = 0;
            // 
            // PnlInputSetting
            // 
            this.PnlInputSetting.BackColor = SystemColors.Window;
            this.PnlInputSetting.Controls.Add(this.ContentWebbrowser);
            this.PnlInputSetting.Dock = DockStyle.Fill;
            this.PnlInputSetting.Location = new Point(0, 0);
            this.PnlInputSetting.Name = "PnlInputSetting";
            this.PnlInputSetting.Size = new Size(671, 461);
            this.PnlInputSetting.TabIndex = 1;
            // 
            // FrmDeprovisionInputSettings
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(671, 461);
            this.Controls.Add(this.PnlInputSetting);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmDeprovisionInputSettings";
            this.Text = "FrmDeprovisionInputSettings";
            this.Load += new EventHandler(this.FrmDeprovisionInputSettings_Load);
            this.PnlInputSetting.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
