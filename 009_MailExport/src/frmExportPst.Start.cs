using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.UI;

namespace MailExport
{
    /// <summary>
    /// The rest of the export-to-PST wizard (the older one, through an Outlook profile): its view (the
    /// controls frmExportPst.cs declares, in plain form, a page a tab), the controls its pieces use
    /// that it doesn't declare, and the other names those pieces give its controls.
    /// </summary>
    public partial class frmExportPst : Form
    {
        // controls the pieces use that frmExportPst.cs doesn't declare
        private CheckBox chkMailbox, chkArchive, chkPublicFolder, chkCreateTimeStampFolder, chkAllUsers;
        private RadioButton rdoSkipExisting, rbtnRename, rbtnOverWrite, rbtnSkip;
        private TextBox txtStartAfter;
        private Button btnOAuthSignIn, logOffCurrentSesion;

        // the other names of the controls
        private TextBox txtScheduleName { get { return txtTaskName; } }
        private TextBox txtLocation { get { return txtLogFolderPath; } }
        private TextBox txtSavecsv { get { return txtCSVFileToImport; } }
        private RadioButton rbtnSave { get { return rdoImportCsv; } }
        private ComboBox cmbRunAs { get { return cmbOutProfile; } }
        private ListView lstRecipientUsers { get { return lvRecipients; } }
        private RadioButton rbtnThis { get { return rdoSchedule; } }
        private ComboBox cmbFrequency { get { return cmbScheduleType; } }
        private DateTimePicker dtpTime { get { return dtpWhenToRun_Copy; } }
        private DateTimePicker dtpStartDt { get { return dtpWhenToRun; } }
        private NumericUpDown numDays { get { return nudNumberOfHours; } }
        private NumericUpDown numMonthly { get { return nudNumberOfMins; } }
        private NumericUpDown numweekly { get { return nudMins; } }
        private RadioButton rbtnDayMonth { get { return radMinutes; } }
        private RadioButton rbtnEnableSoftDelMailbox { get { return rdoAllmailboxes; } }
        private CheckBox chkBoxSunday { get { return chkSunday; } }
        private CheckBox chkBoxMon { get { return chkMonday; } }
        private CheckBox chkBoxTue { get { return chkTuesday; } }
        private CheckBox chkBoxWed { get { return chkWednesday; } }
        private CheckBox chkBoxThu { get { return chkThursday; } }
        private CheckBox chkBoxFri { get { return chkFriday; } }
        private CheckBox chkBoxSat { get { return chkSaturday; } }
        private TreeView tvOnlineMailboxes { get { return tvMailboxFolders; } }
        private TreeView tvOnlinePublicFolders { get { return tvPublicFolders; } }
        private RadioButton rbtnSelected { get { return rdoSelectedFolders; } }
        private RadioButton rbtnFetch { get { return rdoAllFolders; } }
        private DataGridView dgvUsers { get { return dgvNamesEmails; } }
        private string method { get { return _selectedMonths; } }

        // the state the pieces share
        private Dictionary<string, string> selectedMailboxes = new Dictionary<string, string>();
        // the folders' loading was stopped
        private bool loadingStopped;
        private bool isTaskCreationError;
        // the log source: this window
        private string filename { get { return Name; } }

        private void InitializeComponent()
        {
            components = new Container();
            // Every control and component the window declares, under its own name.
            foreach (FieldInfo field in typeof(frmExportPst).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                if ((typeof(Control).IsAssignableFrom(field.FieldType) || typeof(Component).IsAssignableFrom(field.FieldType)) && !field.FieldType.IsAbstract
                    && field.FieldType.GetConstructor(Type.EmptyTypes) != null && field.GetValue(this) == null)
                {
                    object created = Activator.CreateInstance(field.FieldType);
                    if (created is Control)
                        ((Control)created).Name = field.Name;
                    field.SetValue(this, created);
                }
            }
            lblFolderSelection.Text = "Folders:";
            chkMailbox.Text = "Mailbox";
            chkMailbox.Checked = true;
            chkArchive.Text = "Online archive";
            chkPublicFolder.Text = "Public folders";
            chkCreateTimeStampFolder.Text = "A new folder for each run";
            chkAllUsers.Text = "All users";
            rdoSkipExisting.Text = "Skip existing";
            rbtnRename.Text = "Rename";
            rbtnRename.Checked = true;
            rbtnOverWrite.Text = "Overwrite";
            radOffice365.Text = "Office 365";
            radOffice365.Checked = true;
            radExchange.Text = "Exchange";
            radOnlineSelected.Text = "Mailboxes listed here";
            radOnlineSelected.Checked = true;
            rdoImportCsv.Text = "Mailboxes of a CSV file";
            rdoAllmailboxes.Text = "All mailboxes";
            rdoAllmailboxes.Checked = true;
            rdoRecipients.Text = "Specific mailboxes";
            rdoAllFolders.Text = "All folders";
            rdoAllFolders.Checked = true;
            rdoSelectedFolders.Text = "Selected folders";
            rdoExcludeFolders.Text = "All but the selected folders";
            rdoRunNow.Text = "Run now";
            rdoRunNow.Checked = true;
            rdoSchedule.Text = "Schedule";
            radMinutes.Text = "Day";
            radMinutes.Checked = true;
            radDays.Text = "The";
            foreach (RadioButton radio in new[] { radOffice365, radExchange, rdoOnPremise, rdoOnline, radOnlineSelected, rdoImportCsv, rdoAllmailboxes, rdoRecipients,
                rdoAllFolders, rdoSelectedFolders, rdoExcludeFolders, rdoRunNow, rdoSchedule, radMinutes, radDays, rdoSkipExisting, rbtnRename, rbtnOverWrite })
                radio.AutoSize = true;
            lvRecipients.View = View.Details;
            lvRecipients.FullRowSelect = true;
            lvRecipients.Size = new Size(500, 150);
            colName = lvRecipients.Columns.Add("Name", 160);
            colEmail = lvRecipients.Columns.Add("E-mail address", 220);
            colType = lvRecipients.Columns.Add("Type", 100);
            dgvNamesEmails.Size = new Size(500, 200);
            dgvNamesEmails.Columns.Add("name", "Display name");
            dgvNamesEmails.Columns.Add("email", "E-mail address");
            tvMailboxFolders.CheckBoxes = true;
            tvMailboxFolders.Size = new Size(480, 200);
            tvPublicFolders.CheckBoxes = true;
            tvPublicFolders.Size = new Size(480, 200);
            cmbScheduleType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbScheduleType.Items.AddRange(new object[] { "Daily", "Weekly", "Monthly", "Once", "At System startup", "At Logon", "When idle" });
            cmbDays.Items.AddRange(new object[] { "FIRST", "SECOND", "THIRD", "FOURTH", "LAST" });
            cmbDays_Spction.Items.AddRange(new object[] { "SUNDAY", "MONDAY", "TUESDAY", "WEDNESDAY", "THURSDAY", "FRIDAY", "SATURDAY" });
            dtpWhenToRun_Copy.Format = DateTimePickerFormat.Time;
            dtpWhenToRun_Copy.ShowUpDown = true;
            nudNumberOfHours.Minimum = nudNumberOfMins.Minimum = nudMins.Minimum = 1;
            txtTaskName.Width = txtLogFolderPath.Width = txtCSVFileToImport.Width = 300;
            btnNext.Text = "&Next >";
            btnClose.Text = "< &Back";
            btnFinish.Text = "&Finish";
            btnCancel.Text = "Cancel";
            btnRecAdd.Text = "Add...";
            btnRecRemove.Text = "Remove";
            btnLogFolderPath.Text = "Browse...";
            btnBrowseCsv.Text = "Browse...";
            cmdMonths.Text = "Months...";

            tabMailboxFolders.Text = "Mailbox folders";
            tabMailboxFolders.Controls.Add(tvMailboxFolders);
            tabPublicFolders.Text = "Public folders";
            tabPublicFolders.Controls.Add(tvPublicFolders);
            tabFolders.Size = new Size(500, 240);
            tabFolders.TabPages.AddRange(new[] { tabMailboxFolders, tabPublicFolders });
            pnlFolderTabs.Controls.Add(tabFolders);
            pnlFolderTabs.Size = tabFolders.Size;
            pnlFolderOptions.Controls.Add(Row(rdoAllFolders, rdoSelectedFolders, rdoExcludeFolders));
            pnlFolderOptions.AutoSize = true;
            pnlRecipientButtons.Controls.Add(Row(btnRecAdd, btnRecRemove));
            pnlRecipientButtons.AutoSize = true;
            Fill(panelDays, "Daily", nudNumberOfHours);
            Fill(panelWeek, "Weekly", nudMins, chkSunday, chkMonday, chkTuesday, chkWednesday, chkThursday, chkFriday, chkSaturday);
            Fill(panelMonth, "Monthly", radMinutes, nudNumberOfMins, radDays, cmbDays, cmbDays_Spction, cmdMonths);
            Fill(panelChoose, "Once", dtpWhenToRun);
            Fill(panelCustom, "When idle", txtStartAfter);
            Fill(panelSchedular, "Schedule", cmbScheduleType, dtpWhenToRun_Copy, panelDays, panelWeek, panelMonth, panelChoose, panelCustom);
            foreach (Control panel in new Control[] { panelWeek, panelMonth, panelChoose, panelCustom })
                panel.Visible = false;
            Page(tabGettingStarted, "Getting started", lblIntro1, Row(radOffice365, radExchange), Row(rdoOnPremise, rdoOnline));
            Page(tabMailboxSelection, "Mailboxes", Row(radOnlineSelected, rdoImportCsv), Row(rdoAllmailboxes, rdoRecipients), lvRecipients, pnlRecipientButtons,
                Row(lblOutProfile, cmbOutProfile, cmbExchProfile, chkAllUsers), Row(txtCSVFileToImport, btnBrowseCsv));
            Page(tabMailboxList, "Mailbox list", dgvNamesEmails);
            Page(tabExportSettings, "Export settings", Row(chkMailbox, chkArchive, chkPublicFolder), lblFolderSelection, pnlFolderOptions, lblMailFoldersList, prbList, pnlFolderTabs,
                Row(chkIncludeSubfolders, chkCheckMail, chkCheckCalendar, chkCheckContacts, chkCreateSeparatePst), Row(rdoSkipExisting, rbtnRename, rbtnOverWrite));
            Page(tabTaskSettings, "Task settings", Row(lblTaskName, txtTaskName), Row(lblLogFolder, txtLogFolderPath, btnLogFolderPath), chkCreateTimeStampFolder,
                Row(rdoRunNow, rdoSchedule), panelSchedular);
            TabControlWizard1.Dock = DockStyle.Fill;
            TabControlWizard1.TabPages.AddRange(new[] { tabGettingStarted, tabMailboxSelection, tabMailboxList, tabExportSettings, tabTaskSettings });
            pnlBody.Dock = DockStyle.Fill;
            pnlBody.Controls.Add(TabControlWizard1);
            pnlHeader.Dock = DockStyle.Top;
            pnlHeader.Height = 48;
            pnlHeader.Controls.Add(Row(lblTiTle, lblSubTitle));
            pnlFooter.Dock = DockStyle.Bottom;
            pnlFooter.Height = 36;
            pnlFooter.Controls.Add(Row(btnClose, btnNext, btnFinish, btnCancel));

            btnNext.Click += btnNext_Click;
            btnClose.Click += btnBack_Click;
            btnFinish.Click += btnFinish_Click;
            btnCancel.Click += btnCancel_Click;
            btnRecAdd.Click += BtnRecAdd_Click;
            btnRecRemove.Click += btnRecRemove_Click;
            btnLogFolderPath.Click += btnLogFolderPath_Click;
            btnBrowseCsv.Click += btnBrowseImport_Click;
            cmdMonths.Click += cmdMonths_Click;
            cmbScheduleType.SelectedIndexChanged += cmdScheduledType_SelectedIndexChanged;
            nudNumberOfHours.KeyPress += nudNumberOfHours_KeyPress;
            nudNumberOfMins.KeyPress += nudNumberOfMins_KeyPress;
            txtStartAfter.KeyPress += cmbIdleCheckDuration_KeyPress;
            nudCPUDuration.KeyPress += nudCPUDuration_KeyPress;
            radMinutes.CheckedChanged += radMinutes_CheckedChanged;
            radDays.CheckedChanged += radDays_CheckedChanged;
            rdoAllmailboxes.CheckedChanged += rdoAllmailboxes_CheckedChanged;
            rdoRecipients.CheckedChanged += rdoRecipients_CheckedChanged;
            rdoImportCsv.CheckedChanged += rdbImportMailboxes_CheckedChanged;
            rdoSelectedFolders.CheckedChanged += rbAllFolders_CheckedChanged;
            chkMailbox.CheckedChanged += cbEnableFolderFilter_CheckedChanged;
            chkPublicFolder.CheckedChanged += cbEnableFolderFilter_CheckedChanged;
            chkAllUsers.CheckedChanged += chkAll_CheckedChanged;
            tvMailboxFolders.AfterCheck += tvExchangeStructure_AfterCheck;
            tvPublicFolders.AfterCheck += tvExchangeStructure_AfterCheck;
            bgwLoad.DoWork += backgroundWorker1_DoWork;
            bgwLoad.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;
            bgwHierarchy.DoWork += bgWorker_DoWork;
            bgwHierarchy.RunWorkerCompleted += bgWorker_RunWorkerCompleted;
            lnkHelp.LinkClicked += linkLabel5_LinkClicked;

            Controls.Add(pnlBody);
            Controls.Add(pnlFooter);
            Controls.Add(pnlHeader);
            ClientSize = new Size(600, 600);
            Name = "frmExportPst";
            Text = "Export to PST";
            StartPosition = FormStartPosition.CenterScreen;
            Load += frmMailExport_Load;
        }

        private static void Page(TabPage page, string text, params Control[] controls)
        {
            page.Text = text;
            FlowLayoutPanel flow = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            flow.Controls.AddRange(controls);
            page.Controls.Add(flow);
        }

        private static void Fill(GroupBox group, string text, params Control[] controls)
        {
            group.Text = text;
            group.AutoSize = true;
            group.Controls.Add(Row(controls));
        }

        /// <summary>One line of controls; radio buttons on it form one group.</summary>
        private static FlowLayoutPanel Row(params Control[] controls)
        {
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Dock = DockStyle.Fill };
            row.Controls.AddRange(controls);
            return row;
        }
    }
}
