using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows.Forms;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace MailboxPermission
{
    /// <summary>
    /// The recipient picker of the mailbox permission wizards: lists the tenant's recipients of one
    /// kind from Exchange Online (Reports: 0 mailboxes, 1 distribution groups, 2 admin role groups),
    /// the ones in Reciptcoll ticked, and hands the ticked ones back in Recipientcollection keyed by
    /// display name: e-mail address, distinguished name, alias, identity.
    /// </summary>
    public class RecipientPicker : Form
    {
        private const string ModuleName = "RecipientPicker";
        private static readonly string[] Cmdlets = { "Get-Mailbox", "Get-DistributionGroup", "Get-RoleGroup" };

        public short Reports;
        /// <summary>The kind listed, as the status line names it (" mailbox(s)").</summary>
        public string Type = " recipient(s)";
        public string UserName = string.Empty;
        public string Password = string.Empty;
        public Dictionary<string, string[]> Reciptcoll;
        public Dictionary<string, string[]> Recipientcollection;

        private readonly Label lblDescription = new Label();
        private readonly Label lblStatus = new Label();
        private readonly ListView lvwRecipients = new ListView();
        private readonly Button btnOK = new Button();
        private readonly Button btnCancel = new Button();
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private readonly Dictionary<string, string[]> recipients = new Dictionary<string, string[]>();
        /// <summary>Why nothing could be listed, when the session could not be had.</summary>
        private string error;

        public RecipientPicker()
        {
            lblDescription.Dock = DockStyle.Top;
            lblDescription.Height = 30;
            lvwRecipients.Dock = DockStyle.Fill;
            lvwRecipients.View = View.Details;
            lvwRecipients.CheckBoxes = true;
            lvwRecipients.FullRowSelect = true;
            lvwRecipients.Columns.Add("Name", 250);
            lvwRecipients.Columns.Add("E-mail Address", 280);
            lblStatus.SetBounds(8, 12, 300, 20);
            btnOK.Text = "OK";
            btnOK.Enabled = false;
            btnOK.SetBounds(370, 8, 75, 25);
            btnOK.Click += OnOKClick;
            btnCancel.Text = "Cancel";
            btnCancel.SetBounds(455, 8, 75, 25);
            btnCancel.DialogResult = DialogResult.Cancel;
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 42 };
            buttons.Controls.AddRange(new Control[] { lblStatus, btnOK, btnCancel });
            Controls.Add(lvwRecipients);
            Controls.Add(lblDescription);
            Controls.Add(buttons);
            ClientSize = new System.Drawing.Size(545, 420);
            StartPosition = FormStartPosition.CenterParent;
            CancelButton = btnCancel;
            worker.DoWork += (sender, e) => LoadRecipients();
            worker.RunWorkerCompleted += (sender, e) => ShowRecipients();
            Load += (sender, e) =>
            {
                lblStatus.Text = "Loading" + Type + "...";
                worker.RunWorkerAsync();
            };
        }

        public string Description
        {
            get { return lblDescription.Text; }
            set { lblDescription.Text = value; }
        }

        /// <summary>The recipients of the kind asked for, from an Exchange Online session.</summary>
        private void LoadRecipients()
        {
            Runspace runspace = null;
            try
            {
                string url = "https://outlook.office365.com/powershell-liveid/";
                if (Valuestore.UseMFA)
                {
                    string message = string.Empty;
                    if (Valuestore.RegularRunspace == null || Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        Common.ConnectToMFA(ref message, out runspace, "");
                        Valuestore.RegularRunspace = runspace;
                    }
                    runspace = Valuestore.RegularRunspace;
                }
                else
                {
                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri(url), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", new PSCredential(UserName, Common.ToSecureString(Password)));
                    Common.OpenRunspace(UserName, Password, url, out runspace, connectionInfo, "");
                }
                if (runspace == null || runspace.RunspaceStateInfo.State != RunspaceState.Opened)
                {
                    error = "Could not connect to Exchange Online with the account given.";
                    return;
                }
                using (PowerShell shell = PowerShell.Create())
                {
                    shell.Runspace = runspace;
                    shell.AddCommand(Cmdlets[Math.Min(Math.Max((int)Reports, 0), Cmdlets.Length - 1)]).AddParameter("ResultSize", "Unlimited");
                    Collection<PSObject> results = shell.Invoke();
                    foreach (PSObject recipient in results)
                    {
                        string name = Text(recipient, "DisplayName");
                        if (string.IsNullOrEmpty(name)) name = Text(recipient, "Name");
                        if (string.IsNullOrEmpty(name) || name == "Discovery Search Mailbox" || recipients.ContainsKey(name))
                            continue;
                        recipients.Add(name, new string[] { Text(recipient, "PrimarySmtpAddress"), Text(recipient, "DistinguishedName"), Text(recipient, "Alias"), Text(recipient, "Identity") });
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadRecipients", ex.Message);
            }
            finally
            {
                if (runspace != null && !Valuestore.UseMFA) runspace.Dispose();
            }
        }

        private static string Text(PSObject recipient, string property)
        {
            PSPropertyInfo value = recipient.Properties[property];
            return value == null || value.Value == null ? string.Empty : value.Value.ToString();
        }

        private void ShowRecipients()
        {
            foreach (KeyValuePair<string, string[]> recipient in recipients.OrderBy(r => r.Key))
            {
                ListViewItem item = lvwRecipients.Items.Add(recipient.Key);
                item.SubItems.Add(recipient.Value[0]);
                item.Checked = Reciptcoll != null && Reciptcoll.ContainsKey(recipient.Key);
            }
            lblStatus.Text = error ?? recipients.Count + Type + " found.";
            btnOK.Enabled = recipients.Count > 0;
        }

        private void OnOKClick(object sender, EventArgs e)
        {
            Recipientcollection = lvwRecipients.Items.Cast<ListViewItem>().Where(i => i.Checked).ToDictionary(i => i.Text, i => recipients[i.Text]);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
