using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// The response time report's page of ConversationDialogWindow: the mailboxes of a kind ("Mailbox", "Shared") or the distribution groups ("Distributed")
    /// of the tenant (Exchange Online), the one picked kept in strUserSelection as
    /// "kind[VSS]address%name" (as ConversationViewer and AllConvCollection read it), the date range
    /// (the pickers shown say which: one date, a range or none for a preset), the response time
    /// limit, the holidays (DateConversation) and the sender filters (ConversationSettings).
    /// </summary>
    public class PgConversationInitial : Page
    {
        private const string ModuleName = "PgConversationInitial";
        public static string strUserSelection = string.Empty;
        public ProgressBar Userprogrssbar = new ProgressBar();
        public Label lblProgress = new Label();
        public Label lblUserCount = new Label();
        public List<AllRecordAccord> addnlFilter = new List<AllRecordAccord>();
        public List<Holiday> lstHollDays = new List<Holiday>();
        public bool isInternalOmit = true;
        internal ListView lvwSelectedConversation = new ListView();
        internal ComboBox cbStart = DateChoices();
        internal DatePicker StopTimeText = new DatePicker { Visibility = Visibility.Collapsed };
        internal DatePicker StopTillText = new DatePicker { Visibility = Visibility.Collapsed };
        internal TextBox txtNumeric = new TextBox { Text = "1", Width = 50 };
        internal ComboBox cbMonthly = new ComboBox { Width = 80 };
        private readonly CheckBox chkInternal = new CheckBox { Content = "Include internal mails", IsChecked = true, Margin = new Thickness(10, 0, 0, 0) };
        private readonly string kind;

        public PgConversationInitial(string strKind)
        {
            kind = strKind;
            foreach (string unit in new[] { "Mins", "Hrs", "Days", "Weeks" })
                cbMonthly.Items.Add(new ComboBoxItem { Content = unit });
            cbMonthly.SelectedIndex = 1;
            cbStart.SelectionChanged += (s, e) =>
            {
                string range = ((ComboBoxItem)cbStart.SelectedItem).Content.ToString();
                StopTimeText.Visibility = range.StartsWith("On") || range == "Custom" ? Visibility.Visible : Visibility.Collapsed;
                StopTillText.Visibility = range == "Custom" ? Visibility.Visible : Visibility.Collapsed;
            };
            lvwSelectedConversation.DisplayMemberPath = "FieldName";
            lvwSelectedConversation.SelectionChanged += (s, e) =>
            {
                ConversationFilterValue picked = lvwSelectedConversation.SelectedItem as ConversationFilterValue;
                if (picked != null)
                    strUserSelection = kind + "[VSS]" + picked.FieldValue + "%" + picked.FieldName;
            };
            chkInternal.Click += (s, e) => isInternalOmit = chkInternal.IsChecked == true;
            Button btnHolidays = new Button { Content = "Holidays...", Margin = new Thickness(10, 0, 0, 0) };
            btnHolidays.Click += (s, e) =>
            {
                DateConversation dates = new DateConversation(lstHollDays) { Owner = Window.GetWindow(this) };
                if (dates.ShowDialog() == true)
                    lstHollDays = dates.lstHoliday;
            };
            Button btnFilters = new Button { Content = "Sender filters...", Margin = new Thickness(10, 0, 0, 0) };
            btnFilters.Click += (s, e) =>
            {
                ConversationSettings settings = new ConversationSettings { Owner = Window.GetWindow(this) };
                settings.allContext.AddRange(addnlFilter);
                settings.prnlContext.AddRange(addnlFilter);
                if (settings.ShowDialog() == true)
                    addnlFilter = settings.allContext;
            };
            DockPanel root = new DockPanel { Margin = new Thickness(5) };
            StackPanel options = new StackPanel();
            options.Children.Add(Row(new Label { Content = "Date range:" }, cbStart, StopTimeText, StopTillText));
            options.Children.Add(Row(new Label { Content = "Response time limit:" }, txtNumeric, cbMonthly, chkInternal));
            options.Children.Add(Row(btnHolidays, btnFilters));
            DockPanel.SetDock(options, Dock.Bottom);
            root.Children.Add(options);
            root.Children.Add(lvwSelectedConversation);
            Content = root;
            Loaded += (s, e) => LoadRecipients();
        }

        private void LoadRecipients()
        {
            if (lvwSelectedConversation.Items.Count > 0)
                return;
            List<ConversationFilterValue> recipients = kind == "Distributed" ? GetRecipients("Get-DistributionGroup", null) : GetRecipients("Get-Mailbox", kind == "Shared" ? "SharedMailbox" : "UserMailbox");
            recipients.ForEach(r => lvwSelectedConversation.Items.Add(r));
            lblUserCount.Content = string.Format("{0} object(s)", recipients.Count);
        }

        /// <summary>The tenant's recipients of a cmdlet (Exchange Online), as name (FieldName) and address (FieldValue).</summary>
        internal static List<ConversationFilterValue> GetRecipients(string cmdlet, string recipientTypeDetails)
        {
            List<ConversationFilterValue> recipients = new List<ConversationFilterValue>();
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
                    Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, "https://outlook.office365.com/powershell-liveid/", out runspace, null, "");
                PowerShell ps = PowerShell.Create().AddCommand(cmdlet).AddParameter("ResultSize", "Unlimited");
                if (recipientTypeDetails != null)
                    ps.AddParameter("RecipientTypeDetails", recipientTypeDetails);
                ps.Runspace = runspace;
                foreach (PSObject recipient in ps.Invoke())
                {
                    recipients.Add(new ConversationFilterValue { FieldName = Convert.ToString(recipient.Properties["DisplayName"].Value), FieldValue = Convert.ToString(recipient.Properties["PrimarySmtpAddress"].Value) });
                }
                ps.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetRecipients", ex.Message);
            }
            finally
            {
                if (!Valuestore.UseMFA && runspace != null)
                    runspace.Dispose();
            }
            return recipients;
        }

        /// <summary>The date ranges the dialog turns into dates (GetConversionDate1), then one date or a custom range.</summary>
        internal static ComboBox DateChoices()
        {
            ComboBox choices = new ComboBox { Width = 110 };
            foreach (string range in new[] { "Yesterday", "Today", "Last 7 days", "Last Week", "This Week", "This Month", "Last Month", "On", "On or before", "On or after", "Custom" })
                choices.Items.Add(new ComboBoxItem { Content = range });
            choices.SelectedIndex = 2;
            return choices;
        }

        internal static StackPanel Row(params UIElement[] children)
        {
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
            foreach (UIElement child in children)
                row.Children.Add(child);
            return row;
        }
    }
}
