using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// The response time reports' picker (MainUI and the response time view open it): the
    /// tenant's objects of the report (distribution groups, shared mailboxes or user mailboxes,
    /// Exchange Online), the date range and the response time limit. The picked objects are
    /// SelecteduserList (address and name); the range and the limit are
    /// Valuestore.UserinboxinputDetails, as the response time dialog keeps them.
    /// </summary>
    public class ConversationUserPicker : Window
    {
        private const string ModuleName = "ConversationUserPicker";
        public List<TeamsReceipentCollection> SelecteduserList = new List<TeamsReceipentCollection>();

        private readonly string strReportName;
        private readonly ListBox lstObjects = new ListBox { SelectionMode = SelectionMode.Multiple, Height = 220 };
        private readonly ComboBox cmbDateRange = new ComboBox { Width = 110 };
        private readonly DatePicker dtpFrom = new DatePicker { Width = 110, IsEnabled = false };
        private readonly DatePicker dtpTo = new DatePicker { Width = 110, IsEnabled = false };
        private readonly ComboBox cmbTimeValue = new ComboBox { Width = 55 };
        private readonly ComboBox cmbTimeFormat = new ComboBox { Width = 80 };

        public ConversationUserPicker(string reportName)
        {
            strReportName = reportName;
            Title = reportName;
            Width = 560;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            foreach (string item in new[] { "Today", "Yesterday", "Last 7 days", "This week", "Last week", "This month", "Last month", "On", "On or before", "On or after", "Custom" })
                cmbDateRange.Items.Add(item);
            cmbDateRange.SelectionChanged += (s, e) =>
            {
                string range = cmbDateRange.SelectedItem.ToString().ToLower();
                dtpFrom.IsEnabled = range.StartsWith("on") || range == "custom";
                dtpTo.IsEnabled = range == "custom";
            };
            cmbDateRange.SelectedIndex = 2;
            foreach (string item in new[] { "1", "2", "4", "8", "12", "24", "48" })
                cmbTimeValue.Items.Add(item);
            cmbTimeValue.SelectedIndex = 0;
            foreach (string item in new[] { "minutes", "hours", "days", "weeks" })
                cmbTimeFormat.Items.Add(item);
            cmbTimeFormat.SelectedIndex = 1;

            StackPanel dates = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
            dates.Children.Add(new Label { Content = "Date range:" });
            dates.Children.Add(cmbDateRange);
            dates.Children.Add(dtpFrom);
            dates.Children.Add(dtpTo);
            StackPanel limit = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
            limit.Children.Add(new Label { Content = "Response time limit:" });
            limit.Children.Add(cmbTimeValue);
            limit.Children.Add(cmbTimeFormat);
            Button ok = new Button { Content = "_OK", Width = 80, Margin = new Thickness(4, 0, 4, 0), IsDefault = true };
            ok.Click += (s, e) => Finish();
            Button cancel = new Button { Content = "_Cancel", Width = 80, IsCancel = true };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel root = new StackPanel { Margin = new Thickness(8) };
            root.Children.Add(lstObjects);
            root.Children.Add(dates);
            root.Children.Add(limit);
            root.Children.Add(buttons);
            Content = root;
            Loaded += (s, e) => LoadObjects();
        }

        /// <summary>
        /// Lists the report's objects: distribution groups, shared mailboxes, or user mailboxes.
        /// </summary>
        private void LoadObjects()
        {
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
                PowerShell ps;
                if (strReportName == "ResponseTimeSummaryDistributionGroup")
                    ps = PowerShell.Create().AddCommand("Get-DistributionGroup");
                else if (strReportName == "Response_Time_Shared_Mailbox_Summary")
                    ps = PowerShell.Create().AddCommand("Get-Mailbox").AddParameter("RecipientTypeDetails", "SharedMailbox");
                else
                    ps = PowerShell.Create().AddCommand("Get-Mailbox").AddParameter("RecipientTypeDetails", "UserMailbox");
                ps.AddParameter("ResultSize", "Unlimited");
                ps.Runspace = runspace;
                foreach (PSObject recipient in ps.Invoke())
                {
                    TeamsReceipentCollection item = new TeamsReceipentCollection { lstName = Convert.ToString(recipient.Properties["DisplayName"].Value), lstEmailAddress = Convert.ToString(recipient.Properties["PrimarySmtpAddress"].Value) };
                    item.Tag = item.lstEmailAddress;
                    lstObjects.Items.Add(new ListBoxItem { Content = string.Format("{0} <{1}>", item.lstName, item.lstEmailAddress), Tag = item });
                }
                ps.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadObjects", ex.Message);
            }
            finally
            {
                if (!Valuestore.UseMFA && runspace != null)
                    runspace.Dispose();
            }
        }

        /// <summary>
        /// Keeps the picked objects, the range (from and to dates) and the limit, and closes.
        /// </summary>
        private void Finish()
        {
            if (lstObjects.SelectedItems.Count == 0)
            {
                MessageBox.Show("Please select a mailbox", "Information", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            string range = cmbDateRange.SelectedItem.ToString();
            DateTime from, to;
            if (dtpFrom.IsEnabled)
            {
                if (dtpFrom.SelectedDate == null || (dtpTo.IsEnabled && dtpTo.SelectedDate == null))
                {
                    MessageBox.Show("Select a date range to proceed", "Select Date", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                from = dtpFrom.SelectedDate.Value.Date;
                to = dtpTo.IsEnabled ? dtpTo.SelectedDate.Value.Date : from;
            }
            else
            {
                KeyValuePair<string, string[]> dates = AnalyticsDataCollection.GetRequiredDate(range).First();
                from = Convert.ToDateTime(dates.Key, CultureInfo.CurrentCulture);
                to = Convert.ToDateTime(dates.Value[0], CultureInfo.CurrentCulture);
            }
            SelecteduserList = lstObjects.SelectedItems.Cast<ListBoxItem>().Select(item => (TeamsReceipentCollection)item.Tag).ToList();
            Valuestore.UserinboxinputDetails.Clear();
            Valuestore.UserinboxinputDetails.Add(new Valuestore.ResponseTimeInputs { DateRange = range, FromDate = from, ToDate = to, TimeValue = cmbTimeValue.SelectedItem.ToString(), TimeFormat = cmbTimeFormat.SelectedItem.ToString() });
            DialogResult = true;
        }
    }
}
