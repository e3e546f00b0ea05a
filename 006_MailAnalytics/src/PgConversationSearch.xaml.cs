using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics
{
    /// <summary>
    /// The conversation dialog's page (ConversationDialogWindow): the mailboxes of the tenant to
    /// pick from (Exchange Online, Get-Mailbox), the date range and the response time limit. The
    /// picked mailboxes are lstFilterVal (name and address); the dialog's progress controls are
    /// handed in.
    /// </summary>
    public partial class PgConversationSearch : Page
    {
        private const string ModuleName = "PgConversationSearch";
        public List<ConversationFilterValueAnalytics> lstFilterVal = new List<ConversationFilterValueAnalytics>();
        public ProgressBar Userprogrssbar;
        public Label lblProgress;
        public Label lblUserCount;
        private readonly List<ConversationFilterValueAnalytics> mailboxes = new List<ConversationFilterValueAnalytics>();

        public PgConversationSearch()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (mailboxes.Count > 0)
                return;
            Runspace runspace = null;
            try
            {
                if (Valuestore.UseMFA)
                {
                    // A closed shared runspace cannot reopen, so a new connection replaces it.
                    if (Valuestore.RegularRunspace != null && Valuestore.RegularRunspace.RunspaceStateInfo.State == RunspaceState.Closed)
                    {
                        string message = string.Empty;
                        Common.ConnectToMFA(ref message, out runspace, "");
                        Valuestore.RegularRunspace = runspace;
                    }
                    runspace = Valuestore.RegularRunspace;
                }
                else
                {
                    Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, "https://outlook.office365.com/powershell-liveid/", out runspace, null, "");
                }
                PowerShell ps = PowerShell.Create().AddCommand("Get-Mailbox").AddParameter("ResultSize", "Unlimited");
                ps.Runspace = runspace;
                foreach (PSObject mailbox in ps.Invoke())
                {
                    mailboxes.Add(new ConversationFilterValueAnalytics { FieldName = Convert.ToString(mailbox.Properties["DisplayName"].Value), FieldValue = Convert.ToString(mailbox.Properties["PrimarySmtpAddress"].Value) });
                }
                ps.Dispose();
                if (lblUserCount != null)
                    lblUserCount.Content = string.Format("{0} mailbox(es)", mailboxes.Count);
                ShowMailboxes();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Page_Loaded", ex.Message);
            }
            finally
            {
                if (!Valuestore.UseMFA && runspace != null)
                    runspace.Dispose();
            }
        }

        private void ShowMailboxes()
        {
            string text = txtIndividual.Text.Trim().ToLower();
            lstMailboxes.SelectionChanged -= lstMailboxes_SelectionChanged;
            lstMailboxes.Items.Clear();
            foreach (ConversationFilterValueAnalytics mailbox in mailboxes.Where(m => text == "" || (m.FieldName ?? "").ToLower().Contains(text) || (m.FieldValue ?? "").ToLower().Contains(text)))
            {
                ListBoxItem item = new ListBoxItem { Content = string.Format("{0} <{1}>", mailbox.FieldName, mailbox.FieldValue), Tag = mailbox };
                lstMailboxes.Items.Add(item);
                item.IsSelected = lstFilterVal.Any(f => f.FieldValue == mailbox.FieldValue);
            }
            lstMailboxes.SelectionChanged += lstMailboxes_SelectionChanged;
        }

        private void txtIndividual_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowMailboxes();
        }

        private void lstMailboxes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (ListBoxItem item in e.AddedItems)
            {
                ConversationFilterValueAnalytics mailbox = (ConversationFilterValueAnalytics)item.Tag;
                if (!lstFilterVal.Any(f => f.FieldValue == mailbox.FieldValue))
                    lstFilterVal.Add(mailbox);
            }
            foreach (ListBoxItem item in e.RemovedItems)
            {
                lstFilterVal.RemoveAll(f => f.FieldValue == ((ConversationFilterValueAnalytics)item.Tag).FieldValue);
            }
            txtSlection.Text = string.Join("; ", lstFilterVal.Select(f => f.FieldName));
        }

        private void cmbDayRangePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first range is selected while the view loads, before the date pickers exist.
            if (dtpFromDate == null)
                return;
            string range = ((ComboBoxItem)cmbDayRangePicker.SelectedItem).Content.ToString().ToLower();
            bool oneDate = range == "on" || range == "on or before" || range == "on or after";
            dtpFromDate.IsEnabled = oneDate || range == "custom";
            dtpToDate.IsEnabled = range == "custom";
        }
    }
}
