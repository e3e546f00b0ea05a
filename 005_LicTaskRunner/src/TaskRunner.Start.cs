global using OrganizationInformation = MailSuite.Support.FetchLicense.OrganizationInformation;
global using BulkUsersInformation = LicenseManager.frmLicenses.BulkUsersInformation;
global using BulkSelectedLicenses = LicenseManager.frmLicenses.BulkSelectedLicenses;
global using ModifiedDetails = LicenseManager.frmLicenses.ModifiedDetails;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows.Forms;
using MailSuite.Support;
using ManagerbyRules;

namespace LicTaskRunner
{
    /// <summary>
    /// The start of the runner and the members it shares across its files: the form's
    /// controls, the Exchange Online and MSOnline sessions and the users the rules work on.
    /// </summary>
    public partial class TaskRunner : Form
    {
        private List<CustomAttributeInformation> customAttColl = new List<CustomAttributeInformation>();
        private Runspace mailboxRunspace;
        private Runspace adminRunspace;
        private PSCredential adminCredential;
        private string powerShellUrl = "https://outlook.office365.com/powershell-liveid/";
        private static List<BulkUsersInformation> bulkUsers = new List<BulkUsersInformation>();

        /// <summary>
        /// The task name is the command line, as the main program and the task scheduler pass it; a form
        /// that its licence check closed has nothing to run.
        /// </summary>
        [STAThread]
        static void Main()
        {
            TaskRunner form = new TaskRunner();
            if (!form.IsDisposed)
                Application.Run(form);
        }

        private void InitializeComponent()
        {
            components = new Container();
            headerPanel = new Panel { Dock = DockStyle.Top, Height = 70 };
            headerLabel = new Label { Text = "Task :", Location = new Point(12, 12), AutoSize = true };
            taskNameBox = new TextBox { Location = new Point(80, 9), Size = new Size(300, 20), ReadOnly = true };
            dateTimeLabel = new Label { Location = new Point(12, 40), AutoSize = true };
            contentPanel = new Panel { Dock = DockStyle.Fill };
            fetchUsersLabel = new Label { Text = "Users :", Location = new Point(12, 10), AutoSize = true };
            fetchStatusLabel = new Label { Location = new Point(100, 10), AutoSize = true };
            licenseLabel = new Label { Text = "Licenses :", Location = new Point(12, 30), AutoSize = true };
            summaryLabel = new Label { Location = new Point(100, 30), AutoSize = true };
            progressBar = new ProgressBar { Location = new Point(12, 55), Size = new Size(370, 15), Style = ProgressBarStyle.Marquee };
            statusLabel = new Label { Location = new Point(12, 75), Size = new Size(370, 15) };
            footerPanel = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            elapsedTimeTitleLabel = new Label { Text = "Elapsed time :", Location = new Point(12, 12), AutoSize = true };
            elapsedLabel = new Label { Location = new Point(100, 12), AutoSize = true };
            elapsedLabel2 = new Label { Location = new Point(160, 12), AutoSize = true };
            detailsButton = new Button { Text = "&Details >>", Location = new Point(210, 8), Size = new Size(85, 23) };
            cancelButton = new Button { Text = "&Cancel", Location = new Point(300, 8), Size = new Size(80, 23) };
            worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            refreshTimer = new System.Windows.Forms.Timer(components) { Interval = 1000 };

            headerPanel.Controls.AddRange(new Control[] { headerLabel, taskNameBox, dateTimeLabel });
            contentPanel.Controls.AddRange(new Control[] { fetchUsersLabel, fetchStatusLabel, licenseLabel, summaryLabel, progressBar, statusLabel });
            footerPanel.Controls.AddRange(new Control[] { elapsedTimeTitleLabel, elapsedLabel, elapsedLabel2, detailsButton, cancelButton });
            ClientSize = new Size(394, 210);
            Controls.AddRange(new Control[] { contentPanel, footerPanel, headerPanel });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "License Task Runner";

            Load += HandleFormLoad;
            cancelButton.Click += OnCancelClicked;
            worker.DoWork += OnWorkerDoWork;
            worker.ProgressChanged += HandleProgressChanged;
            worker.RunWorkerCompleted += OnWorkerCompleted;
            refreshTimer.Tick += UpdateElapsedTime;
        }

        /// <summary>The search attribute that a custom attribute rule compares with (TaskRunner.RuleFilters.cs).</summary>
        private sealed partial class CustomAttributeFilter
        {
            public SearchAttributeMapping searchAtt;
        }

        /// <summary>A user paired with one of its service plans, as the licence rules filter them.</summary>
        internal sealed class UserServicePair<TUser, TService>
        {
            public TUser userInfo;
            public TService svcDetails;
        }

        /// <summary>Users of a group, by display name (LoadUsersFromGroup).</summary>
        private sealed class GroupMembershipFilter
        {
            public string groupVal;

            public bool IsInGroup(UsersInformation user)
            {
                return user.DisplayName == groupVal;
            }

            public bool IsNotInGroup(UsersInformation user)
            {
                return user.DisplayName != groupVal;
            }
        }
    }

    /// <summary>When a user was created (Get-User WhenCreated), for the created-date rules.</summary>
    public class CreatedDateDetails
    {
        public string SmtpAddress { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
