/*
 * Checks the product license before the deprovisioning window runs, and builds that window. The
 * license check copies the license type, record limits and evaluation state into static globals on
 * SPProduct and MailSuite.Support.Valuestore. CheckEval sets up a license evaluator, then either
 * registers or evaluates, loads the limits for one module and decides between full and restricted
 * mode; its bool result tells the caller whether to go on. The form has header, details and
 * progress panels, and it ties the Stop button, a BackgroundWorker and an elapsed-time timer to
 * handlers. The Show helpers each write one fixed step message into the status label.
 */
using Microsoft.Azure.ActiveDirectory.GraphClient;
using SPOnlineReporter;
using System;
using System.Net;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using ZalvaVik;

namespace DeprovisionTaskRunner
{

    public partial class DeprovisionTaskRunner : Form
    {
        /// <summary>
        /// Public and static, so any code can change this name and every instance sees the change.
        /// </summary>
        public static string ModuleName = "DeprovisionTaskRunner";
        /// <summary>
        /// These static fields are shared by every instance of the form for the life of the
        /// process, and each starts as null or empty.
        /// </summary>
        private static NetworkCredential adminCredential = null;
        public static Microsoft.SharePoint.Client.ClientContext context = null;
        private static System.Management.Automation.Runspaces.Runspace powerShellRunspace = null;
        private static System.Net.CookieCollection sessionCookies = null;
        private static string pendingMessage = string.Empty;


        /// <summary>
        /// Sets the bar to continuous animation, which shows activity without a percentage. The
        /// designer already sets this style, so calling this matters only after the style was
        /// changed.
        /// </summary>
        private void ShowMarqueeStyle()
        {
            progressBar.Style = ProgressBarStyle.Marquee;
        }

        /// <summary>
        /// Reapplies the designer's animation speed of 30, for use after the bar's settings were
        /// changed.
        /// </summary>
        private void SetMarqueeSpeed()
        {
            progressBar.MarqueeAnimationSpeed = 30;
        }

        /// <summary>
        /// Returns true unless the evaluation period is over, the type is plain evaluation, or the
        /// inner block throws. When it returns, the static license globals reflect what the
        /// evaluator reported. blnRegisterProduct chooses registration instead of an evaluation
        /// check, and strModuleName picks which limits are loaded. An exception outside the inner
        /// block is only logged, and the method returns the current result, which is still true at
        /// that point.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            bool result = true;
            try
            {
                Vss_LicEvaluation vEval;
                string _ApplicationDataLocalPath;
                vEval = new Vss_LicEvaluation();
                // Gives CommonApplicationData\Pelvera\Pelvera Office 365 Management Suite\6x,
                // the folder the license evaluator is pointed at.
                _ApplicationDataLocalPath = string.Format("{0}\\{1}\\{2}\\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
                try
                {
                    if (vEval != null)
                    {
                        vEval.SetAppPath(_ApplicationDataLocalPath);
                        vEval.ProductLongName = "Pelvera Office 365 Management Suite";
                        vEval.ProductShortName = "Office 365 Suite";
                        vEval.ProductVersion = "6.3";
                        vEval.ModuleName = strModuleName;

                        short iFlag1, iFlag2;
                        // The error log path is this folder plus \Log\ and a fixed file name.
                        string _strLogFolder = getLogFOlder();
                        vEval.ModuleVersion = strModuleVersion;
                        vEval.ProductLogFilePath = string.Format("{0}\\Log\\Pelvera Office 365 Management Suite ErrorLog.txt", _strLogFolder);
                        vEval.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                        var bIsEval = false;
                        vEval.SetProductTitle("Pelvera Office 365 Management Suite", ref bIsEval);
                        if (blnRegisterProduct)
                        {
                            // The registration code is narrowed to short and compared with
                            // vssNotEntered. When it equals that value, both global evaluation
                            // types keep whatever they held before the call.
                            iFlag1 = (short)vEval.RegisterProduct();
                            if (iFlag1 != (short)SPProduct.VSSEvalType.vssNotEntered)
                            {
                                SPProduct.gVssEvalType = (SPProduct.VSSEvalType)iFlag1;
                                MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)iFlag1;
                            }
                        }
                        else
                        {
                            iFlag2 = (short)IxneVio.Announcement.ModuleVerType.VerF;
                            // Evaluation is called once for each global store, with the same
                            // arguments both times.
                            SPProduct.gVssEvalType = vEval.Evaluation("Office 365 Suite", "6.1", iFlag2);
                            MailSuite.Support.Valuestore.gVssEvalType = vEval.Evaluation("Office 365 Suite", "6.1", iFlag2);
                        }

                        try
                        {
                            // Only the module named by strModuleName loads limits, and an empty or
                            // unmatched name leaves every limit untouched. For example, "500"
                            // under "records" gives ExchgEvalLimit 500, while a missing key or
                            // "n/a" gives 0.
                            if (strModuleName == "Exchange Reports")
                            {
                                try { MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(vEval.LicenseLimit["records"]); }
                                catch { MailSuite.Support.Valuestore.ExchgEvalLimit = 0; }
                            }
                            else if (strModuleName == "SharePoint Reports")
                            {
                                try { MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(vEval.LicenseLimit["records"]); }
                                catch { MailSuite.Support.Valuestore.SPEvalLimit = 0; }
                            }
                            else if (strModuleName == "Audit and Compliance Reports")
                            {
                                try { MailSuite.Support.Valuestore.AuditEvalLimit = int.Parse(vEval.LicenseLimit["records"]); }
                                catch { MailSuite.Support.Valuestore.AuditEvalLimit = 0; }
                            }
                            else if (strModuleName == "Microsoft Teams Reports")
                            {
                                try { MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(vEval.LicenseLimit["records"]); }
                                catch { MailSuite.Support.Valuestore.TeamsRecordsLimit = 0; }
                            }
                            else if (strModuleName == "Office 365 Export")
                            {
                                // The three export limits share one try block. If the public
                                // folders entry fails after the mailbox entry parsed, all three
                                // limits are reset to 0, including the mailbox limit that was
                                // already set.
                                try
                                {
                                    MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(vEval.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(vEval.LicenseLimit["public folders"]);
                                    MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(vEval.LicenseLimit["subfolders"]);
                                }
                                catch { MailSuite.Support.Valuestore.ExportMailBoxLimit = 0; MailSuite.Support.Valuestore.ExportPublicFolderLimit = 0; MailSuite.Support.Valuestore.ExportSubFolderLimit = 0; }
                            }
                            else if (strModuleName == "Office 365 Manager")
                            {
                                // The five manager limits are parsed in one try block, so any
                                // missing or non-numeric entry resets all five to 0, even those
                                // parsed before it.
                                try
                                {
                                    MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(vEval.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(vEval.LicenseLimit["admin roles"]);
                                    MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(vEval.LicenseLimit["groups"]);
                                    MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(vEval.LicenseLimit["records"]);
                                    MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(vEval.LicenseLimit["user accounts"]);
                                }
                                catch { MailSuite.Support.Valuestore.MgrMailboxLimit = 0; MailSuite.Support.Valuestore.MgrAdminRolesLimit = 0; MailSuite.Support.Valuestore.MgrGroupLimit = 0; MailSuite.Support.Valuestore.MgrRecordsLimit = 0; MailSuite.Support.Valuestore.MgrUserAccountLimit = 0; }
                            }
                        }
                        catch { }
                        // The license type goes to both stores. Display name, description and
                        // customer name are stored only on SPProduct.
                        SPProduct.gstrLicenseType = vEval.LicenseType;
                        MailSuite.Support.Valuestore.gstrLicenseType = vEval.LicenseType;
                        SPProduct.gstrLicenseDisplayName = vEval.LicenseDisplayName;
                        SPProduct.gstrLicenseDescription = vEval.LicenseDescription;
                        SPProduct.gstrCustomerName = vEval.CustomerName;

                        // An expired period clears result here, before the switch, whatever the
                        // evaluation type.
                        SPProduct.gblnEvalExpired = vEval.IsEvalPeriodExpired;
                        if (SPProduct.gblnEvalExpired)
                        {
                            result = false;
                        }
                        // Plain evaluation is always marked expired and fails the check. NFR and
                        // corporate evaluation record the total days and, while not expired, the
                        // current day number. Corporate and full only set their own flag, and
                        // other types change nothing here.
                        switch (SPProduct.gVssEvalType)
                        {
                            case SPProduct.VSSEvalType.vssEvaluation:
                                SPProduct.giMaxEvalDays = vEval.GetTotalPeriod();
                                SPProduct.gblnEvalExpired = true;
                                result = false;
                                break;
                            case SPProduct.VSSEvalType.vssNfr:
                                SPProduct.giMaxEvalDays = vEval.GetTotalPeriod();
                                if (!SPProduct.gblnEvalExpired)
                                    SPProduct.giNthEvalDay = vEval.GetNthDay();
                                // With a total period of 30 this reads "This is a 30-day
                                // evaluation version of Pelvera Office 365 Management Suite." The
                                // expiry message is the same text plus one space.
                                SPProduct.gStr_EvalMesg = "This is a " + SPProduct.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                SPProduct.GStr_EvalExpMesg = SPProduct.gStr_EvalMesg + " ";
                                break;
                            case SPProduct.VSSEvalType.vssCorporateEval:
                                SPProduct.giMaxEvalDays = vEval.GetTotalPeriod();
                                if (!SPProduct.gblnEvalExpired)
                                    SPProduct.giNthEvalDay = vEval.GetNthDay();
                                break;
                            case SPProduct.VSSEvalType.vssCorporate:
                                SPProduct.GB_IsCorporate = true;
                                break;
                            case SPProduct.VSSEvalType.vssFull:
                                SPProduct.GB_FullVersion = true;
                                break;
                        }
                        // The evaluator reference is dropped here; from this point only the
                        // globals are read.
                        vEval = null;
                        // GB_FullVersion is recomputed here and overrides the switch. It is true
                        // for corporate, restricted usage, corporate evaluation and full, and
                        // false for every other type, including NFR. GB_IsCorporate is never reset
                        // to false here, so a value from an earlier call can remain.
                        if (SPProduct.gVssEvalType == SPProduct.VSSEvalType.vssCorporate || SPProduct.gVssEvalType == SPProduct.VSSEvalType.vssRestrictedUsage || SPProduct.gVssEvalType == SPProduct.VSSEvalType.vssCorporateEval || SPProduct.gVssEvalType == SPProduct.VSSEvalType.vssFull)
                            SPProduct.GB_FullVersion = true;
                        else
                            SPProduct.GB_FullVersion = false;
                    }
                }
                catch (Exception)
                {
                    // Any failure while configuring or querying the evaluator shows this modal
                    // warning and fails the check. Globals assigned before the failure keep their
                    // new values.
                    MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    if (vEval != null)
                        vEval = null;
                    result = false;
                }
            }
            catch (Exception exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "CheckEval", exception.Message);
            }
            return result;
        }

        private void OnDetailsButtonClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The components container owns elapsedTimer, so disposing it also disposes the timer.
        /// This happens only when disposing is true; a finaliser call goes straight to the base
        /// form.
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
        /// Builds the fixed-size dialog with a docked header, a fill panel for the task details,
        /// and a bottom panel holding the progress bar and buttons. Layout is suspended until every
        /// control is added. The Name strings differ from the field names, so a lookup by control
        /// name must use the Name value. The worker reports progress and accepts cancellation. The
        /// timer is created disabled with the default interval, so it ticks only after something
        /// starts it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.headerPanel = new System.Windows.Forms.Panel();
            this.taskNameTextBox = new System.Windows.Forms.TextBox();
            this.taskNameLabel = new System.Windows.Forms.Label();
            this.dateTimeLabel = new System.Windows.Forms.Label();
            this.mainPanel = new System.Windows.Forms.Panel();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.closeButton = new System.Windows.Forms.Button();
            this.elapsedTimeLabel = new System.Windows.Forms.Label();
            this.ElapsedLabel = new System.Windows.Forms.Label();
            this.endTaskButton = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.statusLabel = new System.Windows.Forms.Label();
            this.actionLabel = new System.Windows.Forms.Label();
            this.emailLabel = new System.Windows.Forms.Label();
            this.errorCountLabel = new System.Windows.Forms.Label();
            this.featureNameLabel = new System.Windows.Forms.Label();
            this.detailLabel = new System.Windows.Forms.Label();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.elapsedTimer = new System.Windows.Forms.Timer(this.components);
            this.headerPanel.SuspendLayout();
            this.mainPanel.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // headerPanel
            // 
            this.headerPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.headerPanel.Controls.Add(this.taskNameTextBox);
            this.headerPanel.Controls.Add(this.taskNameLabel);
            this.headerPanel.Controls.Add(this.dateTimeLabel);
            this.headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.headerPanel.Location = new System.Drawing.Point(0, 0);
            this.headerPanel.Name = "panel1";
            this.headerPanel.Size = new System.Drawing.Size(669, 28);
            this.headerPanel.TabIndex = 4;
            // 
            // taskNameTextBox
            // 
            this.taskNameTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.taskNameTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.taskNameTextBox.Location = new System.Drawing.Point(556, 7);
            this.taskNameTextBox.Name = "txtTaskValue";
            this.taskNameTextBox.ReadOnly = true;
            this.taskNameTextBox.Size = new System.Drawing.Size(100, 14);
            this.taskNameTextBox.TabIndex = 5;
            this.taskNameTextBox.Visible = false;
            // 
            // taskNameLabel
            // 
            this.taskNameLabel.AutoSize = true;
            this.taskNameLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.taskNameLabel.Location = new System.Drawing.Point(457, 7);
            this.taskNameLabel.Name = "lblTaskName";
            this.taskNameLabel.Size = new System.Drawing.Size(72, 13);
            this.taskNameLabel.TabIndex = 4;
            this.taskNameLabel.Text = "Task Name:";
            this.taskNameLabel.Visible = false;
            // 
            // dateTimeLabel
            // 
            this.dateTimeLabel.AutoSize = true;
            this.dateTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dateTimeLabel.Location = new System.Drawing.Point(11, 9);
            this.dateTimeLabel.Name = "lblDateTime";
            this.dateTimeLabel.Size = new System.Drawing.Size(89, 13);
            this.dateTimeLabel.TabIndex = 1;
            this.dateTimeLabel.Text = "Date and Time";
            // 
            // mainPanel
            // 
            this.mainPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.mainPanel.Controls.Add(this.bottomPanel);
            this.mainPanel.Controls.Add(this.statusLabel);
            this.mainPanel.Controls.Add(this.actionLabel);
            this.mainPanel.Controls.Add(this.emailLabel);
            this.mainPanel.Controls.Add(this.errorCountLabel);
            this.mainPanel.Controls.Add(this.featureNameLabel);
            this.mainPanel.Controls.Add(this.detailLabel);
            this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainPanel.Location = new System.Drawing.Point(0, 28);
            this.mainPanel.Name = "panel2";
            this.mainPanel.Size = new System.Drawing.Size(669, 159);
            this.mainPanel.TabIndex = 5;
            // 
            // bottomPanel
            // 
            this.bottomPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.bottomPanel.Controls.Add(this.closeButton);
            this.bottomPanel.Controls.Add(this.elapsedTimeLabel);
            this.bottomPanel.Controls.Add(this.ElapsedLabel);
            this.bottomPanel.Controls.Add(this.endTaskButton);
            this.bottomPanel.Controls.Add(this.progressBar);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 85);
            this.bottomPanel.Name = "panel3";
            this.bottomPanel.Size = new System.Drawing.Size(667, 72);
            this.bottomPanel.TabIndex = 10;
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(501, 39);
            this.closeButton.Name = "btnDetails";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 24;
            this.closeButton.Text = "&Details >>";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Visible = false;
            this.closeButton.Click += new System.EventHandler(this.OnDetailsButtonClick);
            // 
            // elapsedTimeLabel
            // 
            this.elapsedTimeLabel.AutoSize = true;
            this.elapsedTimeLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.elapsedTimeLabel.Location = new System.Drawing.Point(15, 44);
            this.elapsedTimeLabel.Name = "ElapsedTimeLabel";
            this.elapsedTimeLabel.Size = new System.Drawing.Size(84, 13);
            this.elapsedTimeLabel.TabIndex = 22;
            this.elapsedTimeLabel.Text = "Elapsed Time:";
            // 
            // ElapsedLabel
            // 
            this.ElapsedLabel.AutoSize = true;
            this.ElapsedLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ElapsedLabel.Location = new System.Drawing.Point(103, 44);
            this.ElapsedLabel.Name = "TimeLabel";
            this.ElapsedLabel.Size = new System.Drawing.Size(67, 13);
            this.ElapsedLabel.TabIndex = 21;
            this.ElapsedLabel.Text = "00.00:00:00";
            // 
            // endTaskButton
            // 
            this.endTaskButton.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.endTaskButton.Location = new System.Drawing.Point(582, 39);
            this.endTaskButton.Name = "btnEndTask";
            this.endTaskButton.Size = new System.Drawing.Size(75, 23);
            this.endTaskButton.TabIndex = 2;
            this.endTaskButton.Text = "&Stop";
            this.endTaskButton.UseVisualStyleBackColor = true;
            this.endTaskButton.Click += new System.EventHandler(this.EndTaskClick);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(14, 10);
            this.progressBar.MarqueeAnimationSpeed = 30;
            this.progressBar.Name = "progressBar1";
            this.progressBar.Size = new System.Drawing.Size(643, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 1;
            // 
            // statusLabel
            // 
            this.statusLabel.AutoSize = true;
            this.statusLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.statusLabel.Location = new System.Drawing.Point(109, 58);
            this.statusLabel.Name = "lblStatus";
            this.statusLabel.Size = new System.Drawing.Size(70, 13);
            this.statusLabel.TabIndex = 9;
            this.statusLabel.Text = "Processing...";
            // 
            // actionLabel
            // 
            this.actionLabel.AutoSize = true;
            this.actionLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.actionLabel.Location = new System.Drawing.Point(11, 58);
            this.actionLabel.Name = "lblAction";
            this.actionLabel.Size = new System.Drawing.Size(47, 13);
            this.actionLabel.TabIndex = 2;
            this.actionLabel.Text = "Status:";
            // 
            // emailLabel
            // 
            this.emailLabel.AutoSize = true;
            this.emailLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.emailLabel.Location = new System.Drawing.Point(110, 33);
            this.emailLabel.Name = "lblDestProvider";
            this.emailLabel.Size = new System.Drawing.Size(79, 13);
            this.emailLabel.TabIndex = 8;
            this.emailLabel.Text = "Enumerating...";
            // 
            // errorCountLabel
            // 
            this.errorCountLabel.AutoSize = true;
            this.errorCountLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.errorCountLabel.Location = new System.Drawing.Point(11, 33);
            this.errorCountLabel.Name = "lblTaskDestination";
            this.errorCountLabel.Size = new System.Drawing.Size(71, 13);
            this.errorCountLabel.TabIndex = 7;
            this.errorCountLabel.Text = "User Name:";
            // 
            // featureNameLabel
            // 
            this.featureNameLabel.AutoSize = true;
            this.featureNameLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.featureNameLabel.Location = new System.Drawing.Point(111, 9);
            this.featureNameLabel.Name = "lblFeatureName";
            this.featureNameLabel.Size = new System.Drawing.Size(97, 13);
            this.featureNameLabel.TabIndex = 6;
            this.featureNameLabel.Text = "De-provision Users";
            // 
            // detailLabel
            // 
            this.detailLabel.AutoSize = true;
            this.detailLabel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.detailLabel.Location = new System.Drawing.Point(11, 9);
            this.detailLabel.Name = "lblTaskSrc";
            this.detailLabel.Size = new System.Drawing.Size(89, 13);
            this.detailLabel.TabIndex = 5;
            this.detailLabel.Text = "Feature Name:";
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_DoWork);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.HandleProgressChanged);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.OnWorkerCompleted);
            // 
            // elapsedTimer
            // 
            this.elapsedTimer.Tick += new System.EventHandler(this.UpdateElapsedTime);
            // 
            // DeprovisionTaskRunner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(669, 187);
            this.Controls.Add(this.mainPanel);
            this.Controls.Add(this.headerPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeprovisionTaskRunner";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Task Runner - Pelvera Office 365 Management Suite";
            this.headerPanel.ResumeLayout(false);
            this.headerPanel.PerformLayout();
            this.mainPanel.ResumeLayout(false);
            this.mainPanel.PerformLayout();
            this.bottomPanel.ResumeLayout(false);
            this.bottomPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private bool IsSelectedUser(IUser userName)
        {
            return !(userName.UserPrincipalName.ToLower() != this.DeprovisionUserEmailAddress.ToLower());
        }

        private void ShowFeatureName()
        {
            // Like every Show helper below, this writes to a control directly, so it must run on
            // the thread that created the form. That means a handler such as
            // HandleProgressChanged, not the worker's DoWork thread.
            featureNameLabel.Text = taskDetails.FeatureName;
        }

        private void ShowUserEmail()
        {
            emailLabel.Text = DeprovisionUserEmailAddress;
        }
        private void ShowResettingPassword()
        {
            // string.Format with no placeholders returns the text unchanged, so each helper here
            // just sets a fixed status message.
            statusLabel.Text = string.Format("Resetting user password...");
        }
        private void ShowRemovingMobileAccess()
        {
            statusLabel.Text = string.Format("Removing user mobile device access...");
        }
        private void ShowReplacingUserAccount()
        {
            statusLabel.Text = string.Format("Replacing user account with another account...");
        }
        private void ShowGrantingFullMailboxAccess()
        {
            statusLabel.Text = string.Format("Granting full access permissions to the user account for administrator account...");
        }
        private void ShowArchivingMailbox()
        {
            statusLabel.Text = string.Format("Archiving user mailbox to PST file...");
        }
        private void ShowGrantingOneDriveAccess()
        {
            statusLabel.Text = string.Format("Granting admin access permissions to user one drive...");
        }
        private void ShowArchivingOneDrive()
        {
            statusLabel.Text = string.Format("Archiving user one drive content...");
        }
        private void ShowCopyingAdminRolePermissions()
        {
            // This and ShowCopyingAdminRolePermissionsStatus show the same text, so either one
            // produces the same display.
            statusLabel.Text = string.Format("Copying Admin Role Permissions for Users...");
        }
        private void ShowCopyingAdminRolePermissionsStatus()
        {
            statusLabel.Text = string.Format("Copying Admin Role Permissions for Users...");
        }
        private void ShowCopyingGroupMembership()
        {
            statusLabel.Text = string.Format("Copying group membership for Users...");
        }
        private void ShowRemovingForwardingAddress()
        {
            statusLabel.Text = string.Format("Removing user email forwarding address...");
        }
        private void ShowForwardingIncomingEmail()
        {
            statusLabel.Text = string.Format("Forwarding user incoming emails to another mailbox...");
        }
        private void ShowConvertingToSharedMailbox()
        {
            statusLabel.Text = string.Format("Converting user mailbox to a shared mailbox...");
        }
        private void ShowRemovingFromDistributionGroups()
        {
            statusLabel.Text = string.Format("Removing user from distribution groups...");
        }
        private void ShowRemovingFromAdminRoles()
        {
            statusLabel.Text = string.Format("Removing user from administrator roles...");
        }
        private void ShowRemovingExchangeRolePermissions()
        {
            statusLabel.Text = string.Format("Removing user from exchange role permissions...");
        }
        private void ShowRemovingLicenses()
        {
            statusLabel.Text = string.Format("Removing user licenses...");
        }
        private void ShowRestrictingAccess()
        {
            statusLabel.Text = string.Format("Restricting user access...");
        }
        private void ShowDeletingUserAccount()
        {
            statusLabel.Text = string.Format("Deleting user account...");
        }
        /// <summary>
        /// Holds the replacement account's profile fields. Every property is typed Object, so any
        /// value can be stored and numbers are boxed; readers must cast back to the type that was
        /// stored, and an unset property reads as null.
        /// </summary>
        public class UserReplaceDeprovsionDetails
        {
            public Object SelectedUserName { get; set; }
            public Object FirstName { get; set; }
            public Object LastName { get; set; }
            public Object DisplayName { get; set; }
            public Object UserName { get; set; }
            public Object JobTitle { get; set; }
            public Object Department { get; set; }
            public Object Office { get; set; }
            public Object OfficePhone { get; set; }
            public Object MobilePhone { get; set; }
            public Object FaxNumber { get; set; }
            public Object StreetAddress { get; set; }
            public Object City { get; set; }
            public Object State { get; set; }
            public Object ZipCode { get; set; }
            public Object Country { get; set; }
        }
    }
}
