/*
 * Builds the SQL filter text for the attachment reports, maps a report grid and report id to the
 * table names that hold its data, reads the highest stored session index from one of three
 * database kinds, and lays out a small borderless progress dialog. The attachment filter reads
 * shared static state in Valuestore and ReportDisplay, and its result is also kept in the
 * attachmentQuery field. ShowGridData hands its table names back through an out list, and
 * GetSessionIndex chooses its connection by a dbType code. InitializeComponent wires the Cancel
 * button to btnCancel_Click, which asks the wb background worker to stop, and attaches the
 * worker's DoWork and RunWorkerCompleted handlers and the form's Load handler.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Threading;
using Mail_Analytics.User_Control;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System.Windows.Forms;
using DataGridTextColumn = System.Windows.Controls.DataGridTextColumn;
using DataGrid = System.Windows.Controls.DataGrid;
using UserControl = System.Windows.Controls.UserControl;
using ProgressBar = System.Windows.Controls.ProgressBar;


namespace Mail_Analytics
{
   public partial class FrmOutputDisplay : Form
    {
        /// <summary>
        /// Returns a SQL fragment that begins with " AND" and can be appended to a WHERE clause for
        /// report MAA3 (file-name rules), MAA4 (extension categories) or MAA5 (a size rule). For
        /// any other report id, or when the matching input is empty, the builder comes back empty.
        /// </summary>
        private StringBuilder GetAttachmentQuery()
        {
            // attachmentQuery is a field that is replaced on every call. A builder returned earlier stays its
            // own object, but attachmentQuery now refers to the new one.
            attachmentQuery = new StringBuilder();

            // Any exception here, such as a failed int.Parse on a malformed size, is logged, and
            // the builder is returned holding whatever text was appended before the failure.
            try
            {
                if (Valuestore.ReportId == "MAA3" || Valuestore.ReportId == "MAA4" || Valuestore.ReportId == "MAA5")
                {
                    if (Valuestore.ReportId == "MAA3")
                    {

                        // The group is opened only when at least one file-name rule exists, so an
                        // empty list adds no text at all.
                        if (ReportDisplay.lstAttachmentfileDetails.Count > 0)
                        {
                            // The first rule gets no leading OR. The flag is set after each pass,
                            // so every later rule is joined with OR.
                            bool addOrCond = false;

                            // The rules are OR-ed inside one pair of parentheses so the whole
                            // group combines with the rest of the WHERE clause as a single AND
                            // term. For example, two rules give " AND ( [Attachment File Name] =
                            // 'a.pdf' OR [Attachment File Name] like '%b%')".
                            attachmentQuery.Append(" AND (");

                            foreach (MailSuite.Support.AttachmentFileName obj in ReportDisplay.lstAttachmentfileDetails)
                            {
                                string queryStr = string.Empty;
                                string attachmentOperator = obj.AtchCondition;
                                // A null name becomes empty. Each single quote is doubled so the
                                // name stays inside its SQL literal: it's.pdf becomes 'it''s.pdf'.
                                string fileName = (obj.AtchFileName ?? string.Empty).Replace("'", "''");
                                string strOrCondition = string.Empty;

                                if (addOrCond)
                                    strOrCondition = "OR";

                                // The operator is matched after lowering its case. An operator
                                // that matches none of the branches leaves queryStr empty, so
                                // nothing is appended for that rule, but the OR flag is still set.
                                if (attachmentOperator.ToLower() == "equals")
                                    queryStr = string.Format(" {0} [Attachment File Name] = '{1}'", strOrCondition, fileName);
                                else if (attachmentOperator.ToLower() == "not equals")
                                    queryStr = string.Format(" {0} [Attachment File Name] <> '{1}'", strOrCondition, fileName);
                                else if (attachmentOperator.ToLower() == "contains")
                                    queryStr = string.Format(" {0} [Attachment File Name] like '%{1}%'", strOrCondition, fileName);
                                else if (attachmentOperator.ToLower() == "starts with")
                                    queryStr = string.Format(" {0} [Attachment File Name] like '{1}%'", strOrCondition, fileName);
                                else if (attachmentOperator.ToLower() == "does not starts with")
                                    queryStr = string.Format(" {0} [Attachment File Name] not like '{1}%'", strOrCondition, fileName);
                                else if (attachmentOperator.ToLower() == "ends with")
                                    queryStr = string.Format(" {0} [Attachment File Name] like '%{1}'", strOrCondition, fileName);
                                else if (attachmentOperator.ToLower() == "does not ends with")
                                    queryStr = string.Format(" {0} [Attachment File Name] not like '%{1}'", strOrCondition, fileName);

                                attachmentQuery.Append(queryStr);

                                addOrCond = true;
                            }

                            // Closes the parenthesised OR group opened before the loop.
                            attachmentQuery.Append(")");
                        }
                    }
                    else if (Valuestore.ReportId == "MAA4")
                    {
                        // If "allfiletypes" is selected, the extension filter is skipped entirely,
                        // so every category is kept.
                        if (Valuestore.lstAnalyticsFileExtension.Count > 0 && !Valuestore.lstAnalyticsFileExtension.Contains("allfiletypes"))
                        {
                            bool addOrCond = false;

                            attachmentQuery.Append(" AND (");

                            foreach (string strFileType in Valuestore.lstAnalyticsFileExtension)
                            {
                                string queryStr = string.Empty;
                                string fileType = string.Empty;
                                string strOrCondition = string.Empty;
                                if (addOrCond)
                                    strOrCondition = "OR";

                                // Maps the UI keys to the category values compared against
                                // [Extension Type]. A key outside these five leaves fileType
                                // empty, so that term compares against ''.
                                if (strFileType == "pdffile")
                                    fileType = "PDF";
                                else if (strFileType == "imagefile")
                                    fileType = "Image";
                                else if (strFileType == "officefile")
                                    fileType = "Office";
                                else if (strFileType == "zipfile")
                                    fileType = "ZIP";
                                else if (strFileType == "othertype")
                                    fileType = "Other";

                                // Selecting pdffile then zipfile produces " AND ( [Extension Type]
                                // = 'PDF' OR [Extension Type] = 'ZIP')".
                                queryStr = string.Format(" {0} [Extension Type] = '{1}'", strOrCondition, fileType);

                                attachmentQuery.Append(queryStr);

                                addOrCond = true;
                            }

                            attachmentQuery.Append(")");
                        }
                    }
                    else if (Valuestore.ReportId == "MAA5")
                    {
                        // The size rule is read as "condition : value unit", for example "Greater
                        // than : 2 MB". Text with no colon makes strempty[1] throw, and the outer
                        // catch logs it.
                        if (!string.IsNullOrEmpty(Valuestore.strAnalyticsAttachmentSize))
                        {
                            string[] strempty = Valuestore.strAnalyticsAttachmentSize.Split(':');

                            // The condition is trimmed and lowered so that it matches the
                            // lowercase literals below.
                            string strcondition = strempty[0].Trim().ToLower();
                            string strattachmentsize = strempty[1].Trim();
                            int intAttachmentSize = 0;
                            int intSecondRangeAttachmentSize = 0;

                            if (strcondition != "between")
                            {
                                // The value is split on single spaces, so "2 MB" gives "2" and
                                // "MB". The number must be a whole number, since "1.5" makes
                                // int.Parse throw.
                                string[] strAttachmentValue = strattachmentsize.Trim().Split(' ');

                                string strAtchValue = strAttachmentValue[0].Trim();

                                // A KB value is used as is. Any other unit is multiplied by 1024,
                                // so "2 MB" becomes 2048, which is compared against the column
                                // kept in KB.
                                if (strAttachmentValue[1].Trim().ToUpper() == "KB")
                                    intAttachmentSize = int.Parse(strAtchValue);
                                else
                                    intAttachmentSize = int.Parse(strAtchValue) * 1024;


                                // "greater than : 2 MB" appends " AND [Attachment Size (KB)] >
                                // 2048". A condition outside these five appends nothing.
                                if (strcondition == "equals (approximately)")
                                    attachmentQuery.Append(string.Format(" AND [Attachment Size (KB)] = {0}", intAttachmentSize));
                                else if (strcondition == "greater than")
                                    attachmentQuery.Append(string.Format(" AND [Attachment Size (KB)] > {0}", intAttachmentSize));
                                else if (strcondition == "greater than or equal to")
                                    attachmentQuery.Append(string.Format(" AND [Attachment Size (KB)] >= {0}", intAttachmentSize));
                                else if (strcondition == "less than")
                                    attachmentQuery.Append(string.Format(" AND [Attachment Size (KB)] < {0}", intAttachmentSize));
                                else if (strcondition == "less than or equal to")
                                    attachmentQuery.Append(string.Format(" AND [Attachment Size (KB)] <= {0}", intAttachmentSize));
                            }
                            else if (strcondition == "between")
                            {
                                // The range is split on "to": "1 MB to 5 MB" gives "1 MB " and " 5
                                // MB", which convert to 1024 and 5120. The result is " AND
                                // ([Attachment Size (KB)] >= 1024 AND [Attachment Size (KB)] <=
                                // 5120)". The bounds are used in the order given and are not
                                // swapped.
                                string[] strbetween = strattachmentsize.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);

                                string[] strAttachmentValue = strbetween[0].Trim().Split(' ');

                                string strAtchValue = strAttachmentValue[0].Trim();

                                if (strAttachmentValue[1].Trim().ToUpper() == "KB")
                                    intAttachmentSize = int.Parse(strAtchValue);
                                else
                                    intAttachmentSize = int.Parse(strAtchValue) * 1024;

                                string[] strAttachmentValue1 = strbetween[1].Trim().Split(' ');

                                string strAtchValue1 = strAttachmentValue1[0].Trim();

                                if (strAttachmentValue1[1].Trim().ToUpper() == "KB")
                                    intSecondRangeAttachmentSize = int.Parse(strAtchValue1);
                                else
                                    intSecondRangeAttachmentSize = int.Parse(strAtchValue1) * 1024;

                                attachmentQuery.Append(string.Format(" AND ([Attachment Size (KB)] >= {0} AND [Attachment Size (KB)] <= {1})", intAttachmentSize, intSecondRangeAttachmentSize));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the method still returns normally.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "GetAttachmentQuery", ex.Message);
            }
            // Returns the same builder that the attachmentQuery field now holds.
            return attachmentQuery;
        }

        /// <summary>
        /// Fills lstTableName with the table that holds the data for a report id within a grid. An
        /// unknown grid name or report id leaves the list empty, and a matched case adds at most
        /// one name.
        /// </summary>
        void ShowGridData(string reportId, string strGridName, string projectId, out List<String> lstTableName)
        {
            // The out list is created before any branch runs, so the caller always receives a
            // list, even when nothing matches.
            lstTableName = new List<string>();

           

            if (strGridName == "lstMailVolumeReport")
            {
                switch (reportId)
                {

                    case "mailinbound":
                    case "mailoutbound":
                    case "mailinoutbound":
                    case "MA1":
                    case "MA2":
                    case "MA3":
                    case "MA4":
                    case "MA5":
                    case "MA6":
                    case "MA7":
                    case "MA8":
                    case "MA9":
                    case "MA10":
                    case "MA11":
                    case "Mails_ON_Nw_Hours":
                    case "Conversation_Reports":

                        {
                            // The three inbound/outbound ids share one table. The break inside
                            // these braces leaves the switch.
                            if (reportId == "mailinbound" || reportId == "mailoutbound" || reportId == "mailinoutbound")
                            {
                                lstTableName.Add("tblInboundOutboundVolume");
                                break;
                            }
                            else
                            {
                                if (reportId == "MA1")
                                {
                                    lstTableName.Add("tblMailVolumebySubject");
                                }
                                else if (reportId == "MA2")
                                {
                                    // MA2 chooses between the distribution-size table and the
                                    // custom-size table by comparing the stored option text,
                                    // case-insensitively. Any other text falls to the custom-size
                                    // table.
                                    if (Valuestore.strAnalyticsVolumeDistSize.ToLower() == "show item count with distribution sub-range size")
                                    {
                                        lstTableName.Add("tblMailVolumebyDistributionSize");
                                    }
                                    else
                                    {
                                        lstTableName.Add("tblMailVolumebyCustomSize");
                                    }
                                }
                                else if (reportId == "MA3")
                                {
                                    lstTableName.Add("tblMailVolumebyBodyKeywords");
                                }
                                else if (reportId == "MA4")
                                {
                                    lstTableName.Add("tblMailFoldersRecipientsCount");
                                }
                                else if (reportId == "MA5")
                                {
                                    lstTableName.Add("tblMailVolumeReadUnreadCount");
                                }
                                else if (reportId == "MA6")
                                {
                                    lstTableName.Add("tblMailVolumeImportanceCount");
                                }
                                else if (reportId == "MA7")
                                {
                                    // An empty or null time option selects the overall folder
                                    // volume table. "day" and "week" both read the daily table. A
                                    // non-empty value outside the four known ones adds no table.
                                    if (!string.IsNullOrEmpty(Valuestore.strAnalyticsTimeValue))
                                    {
                                        if (Valuestore.strAnalyticsTimeValue.ToLower() == "hour of day")
                                        {
                                            lstTableName.Add("tblMailFoldersTimeHoursVolumeCount");

                                        }
                                        else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day" || Valuestore.strAnalyticsTimeValue.ToLower() == "week")
                                        {
                                            lstTableName.Add("tblMailFoldersTimeDailyVolumeCount");
                                        }
                                        else if (Valuestore.strAnalyticsTimeValue.ToLower() == "day of week")
                                        {
                                            lstTableName.Add("tblMailFoldersTimeDayOfWeekVolumeCount");
                                        }
                                    }
                                    else
                                    {
                                        lstTableName.Add("tblMailFoldersVolumeCount");
                                    }
                                }
                                else if (reportId == "MA8")
                                {
                                    lstTableName.Add("tblTopUsersbyMailboxCountandSize");
                                }
                                else if (reportId == "MA9" || reportId == "MA10" || reportId == "MA11")
                                {
                                    // MA9, MA10 and MA11 all read the same senders/receivers
                                    // table.
                                    lstTableName.Add("tblTopSendersReceiversbyMailCount");
                                }
                                else if (reportId == "Mails_ON_Nw_Hours")
                                {
                                    lstTableName.Add("TblMailsOnNonWorkingHours");
                                }
                                else if (reportId == "Conversation_Reports")
                                {
                                    lstTableName.Add("TBL_InboxConversation_Analytics_7");
                                }

                                break;
                            }

                        }

                }
            }
            else if (strGridName == "lstMailSizeReport")
            {
                switch (reportId)
                {
                    case "MAS1":
                    case "MAS2":

                        {
                            if (reportId == "MAS1")
                            {
                                lstTableName.Add("tblMailSizebyMessageSubject");
                            }
                            else if (reportId == "MAS2")
                            {
                                // MAS2 reads the same table as MA8 in the volume grid.
                                lstTableName.Add("tblTopUsersbyMailboxCountandSize");
                            }

                            break;
                        }

                }
            }
            else if (strGridName == "lstMailAttachmentReports")
            {
                switch (reportId)
                {
                    case "MAA1":
                    case "MAA2":
                    case "MAA3":
                    case "MAA4":
                    case "MAA5":
                        {
                            if (reportId == "MAA1")
                            {
                                lstTableName.Add("tblMailVolumebyAttachments");
                            }
                            else if (reportId == "MAA2")
                            {
                                lstTableName.Add("tblMailAttachmentsbySubject");
                            }
                            else if (reportId == "MAA3")
                            {
                                lstTableName.Add("tblMailAttachmentsbyFileName");
                            }
                            else if (reportId == "MAA4" || reportId == "MAA5")
                            {
                                // MAA4 and MAA5 read the same attachments table.
                                lstTableName.Add("tblMailAttachmentsbyKeywords");
                            }

                            break;
                        }
                }
            }
            else if (strGridName == "lstMailGrowthReport")
            {

                switch (reportId)
                {
                    case "usergrowth":
                    case "groupgrowth":
                    case "distgroupgrowth":
                    case "secgroupgrowth":
                    case "mailboxgrowth":
                    case "sharedmailboxgrowth":
                    case "publicfoldergrowth":

                        {
                            // Every growth report id reads the one growth table.
                            lstTableName.Add("tblAnalyticsGrowthReport");
                            break;
                        }
                }
            }
            else if (strGridName == "lstResourceMailbox")
            {
                switch (reportId)
                {
                    case "lbiRoomGeneral":
                    case "lbiRoomUsage":
                    case "lbiRoomTopUsers":

                        {
                            // Each resource-mailbox report id maps to its own table.
                            if (reportId == "lbiRoomGeneral")
                            {
                                lstTableName.Add("tblRoomDetails_1");
                            }
                            else if (reportId == "lbiRoomUsage")
                            {
                                lstTableName.Add("tblRoomEvents_1");
                            }
                            else if (reportId == "lbiRoomTopUsers")
                            {
                                lstTableName.Add("tblTopUsersONResourceMailBox");
                            }
                            break;
                        }

                }

            }
        }

        /// <summary>
        /// Returns the highest SessionIndex stored in TableName, using the connection selected by
        /// dbType: 0 is OleDb, 1 is SqlClient under the dbo schema, and 2 is SQLite. The other two
        /// connections are ignored. The table name is placed inside brackets in the SQL text. A
        /// dbType outside 0 to 2, an empty table, a closed connection or a failed query all leave
        /// the result at 1.
        /// </summary>
        public int GetSessionIndex(string TableName, System.Data.SqlClient.SqlConnection sqlCOnnection, System.Data.OleDb.OleDbConnection oledbconn, SQLiteConnection sqliteconn, short dbType)
        {
            // The default of 1 is returned whenever no value can be read.
            int maxindex = 1;

            try
            {
                if (dbType == 0)
                {
                    string strSql = string.Format(@"SELECT Max([SessionIndex]) FROM [{0}]", TableName);

                    using (System.Data.OleDb.OleDbCommand dbSessionCommand = new System.Data.OleDb.OleDbCommand(strSql, oledbconn))
                    {
                        {
                            try
                            {
                                // The direct cast needs an Int32 result. On an empty table, Max
                                // returns DBNull, the cast throws, and the failure is logged while
                                // maxindex stays 1.
                                maxindex = (int)dbSessionCommand.ExecuteScalar();
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "GetSessionIndex", ex.Message);
                            }
                        }
                    }
                }
                else if (dbType == 1)
                {
                    string strSql = string.Format(@"SELECT Max([SessionIndex]) FROM [dbo].[{0}]", TableName);

                    using (System.Data.SqlClient.SqlCommand dbSessionCommand = new System.Data.SqlClient.SqlCommand(strSql, sqlCOnnection))
                    {
                        {
                            try
                            {
                                // Unlike the OleDb branch, a failure here is swallowed without
                                // logging, and the result stays 1.
                                maxindex = (int)dbSessionCommand.ExecuteScalar();
                            }
                            catch { }
                        }
                    }
                }
                else if (dbType == 2)
                {
                    string strSql = string.Format(@"SELECT Max([SessionIndex]) FROM [{0}]", TableName);

                    using (SQLiteCommand dbSessionCommand = new SQLiteCommand(strSql, sqliteconn))
                    {

                        try
                        {
                            // SQLite usually returns integers as Int64, so the value is converted
                            // through its text rather than cast. An empty table yields DBNull,
                            // whose text is empty, so Parse throws and the result stays 1.
                            maxindex = int.Parse(dbSessionCommand.ExecuteScalar().ToString());
                        }
                        catch { }
                    }

                }

            }
            catch (Exception ex)
            {
                // This outer handler covers failures outside the inner try blocks, such as
                // building a command.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmOutputDisplay", "GetSessionIndex()", ex.Message);
            }
            return maxindex;
        }

        private string FormatSizeInKorBOrMB(string sizeValue)
        {
            string strSize = string.Empty;

            return strSize;
        }

        /// <summary>
        /// CancelAsync only sets the worker's CancellationPending flag, so the DoWork handler must
        /// check that flag for the work to stop. The call throws InvalidOperationException when
        /// cancellation is not supported; InitializeComponent enables it, and any exception is
        /// ignored here.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            try
            {
                wb.CancelAsync();
            }
            catch (Exception)
            {
              
            }
        }

        /// <summary>
        /// Called with disposing true from Dispose() and with false from a finalizer. In the second
        /// case managed components are left alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only components is disposed here, before the base Form disposes its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a borderless 355 by 143 dialog with no control box, not shown in the taskbar, and
        /// centred on its parent. It holds a fixed caption in label4, empty labels label1 to label3
        /// for status text (label2 and label3 start at zero width and grow with AutoSize once text
        /// is set), a progress bar, and a Cancel button. SuspendLayout and ResumeLayout group the
        /// layout work into one pass. The wb worker is set to report progress and support
        /// cancellation before its DoWork and RunWorkerCompleted handlers are attached, and the
        /// Load handler is attached last.
        /// </summary>
        private void InitializeComponent()
        {
            this.label3 = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.button1 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.wb = new System.ComponentModel.BackgroundWorker();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 55);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(0, 13);
            this.label3.TabIndex = 15;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(6, 96);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(342, 13);
            this.progressBar1.TabIndex = 14;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(130, 112);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 13;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 79);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(0, 13);
            this.label2.TabIndex = 12;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(14, 29);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(330, 13);
            this.label1.TabIndex = 11;
            // 
            // wb
            // 
            this.wb.WorkerReportsProgress = true;
            this.wb.WorkerSupportsCancellation = true;
            this.wb.DoWork += new System.ComponentModel.DoWorkEventHandler(this.wb_DoWork);
            this.wb.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.wb_RunWorkerCompleted);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(14, 8);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(175, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "Checking report data from last run...";
            // 
            // FrmOutputDisplay
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(355, 143);
            this.ControlBox = false;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label4);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmOutputDisplay";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "FrmOutputDisplay";
            this.Load += new System.EventHandler(this.FrmOutputDisplay_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
