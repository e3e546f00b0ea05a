using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics.User_Control
{
    /// <summary>
    /// The resource mailbox reports' dialog (ReportDisplay opens it): the tenant's room and
    /// equipment mailboxes to pick (Exchange Online, Get-Mailbox), the meeting date the reports
    /// filter on (Valuestore.RoomEventSelectedDate: Start, End or Created) and the date range
    /// (Valuestore.strAnalyticsDateRange and strAnalyticsDateValue, as the report wizard writes
    /// them). The picked rooms are Recipientcollection (address, then name, distinguished name,
    /// alias and identity); it stays null when the dialog is cancelled.
    /// </summary>
    public class RoomSelection : Window
    {
        private const string ModuleName = "RoomSelection";
        public short Reports;
        public bool MailboxReport;
        public bool UseUsers;
        public string UserName = string.Empty;
        public string Password = string.Empty;
        public Dictionary<string, string[]> UserSelectionColl;
        public Dictionary<string, string[]> Recipientcollection;

        private readonly string strReportName;
        private readonly ListBox lstRooms = new ListBox { SelectionMode = SelectionMode.Multiple, Height = 220 };
        private readonly ComboBox cmbEvent = new ComboBox { Width = 110 };
        private readonly ComboBox cmbDateRange = new ComboBox { Width = 120 };
        private readonly DatePicker dtpFrom = new DatePicker { Width = 120, IsEnabled = false };
        private readonly DatePicker dtpTo = new DatePicker { Width = 120, IsEnabled = false };

        public RoomSelection(string reportName, string reportId, string reportCategory)
        {
            strReportName = reportName;
            Title = reportName;
            Width = 520;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            foreach (string item in new[] { "Start", "End", "Created" })
                cmbEvent.Items.Add(item);
            cmbEvent.SelectedIndex = 0;
            foreach (string item in new[] { "Last 7 days", "Today", "Yesterday", "Last week", "This week", "Last month", "This month", "On", "On or after", "On or before", "Between" })
                cmbDateRange.Items.Add(item);
            cmbDateRange.SelectionChanged += (s, e) =>
            {
                string range = cmbDateRange.SelectedItem.ToString().ToLower();
                dtpFrom.IsEnabled = range.StartsWith("on") || range == "between";
                dtpTo.IsEnabled = range == "between";
            };
            cmbDateRange.SelectedIndex = 0;

            StackPanel dates = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
            dates.Children.Add(new Label { Content = "Meeting" });
            dates.Children.Add(cmbEvent);
            dates.Children.Add(cmbDateRange);
            dates.Children.Add(dtpFrom);
            dates.Children.Add(dtpTo);
            Button ok = new Button { Content = "_OK", Width = 80, Margin = new Thickness(4, 0, 4, 0), IsDefault = true };
            ok.Click += (s, e) => Finish();
            Button cancel = new Button { Content = "_Cancel", Width = 80, IsCancel = true };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel root = new StackPanel { Margin = new Thickness(8) };
            root.Children.Add(new Label { Content = "Resource mailboxes" });
            root.Children.Add(lstRooms);
            root.Children.Add(dates);
            root.Children.Add(buttons);
            Content = root;
            Loaded += (s, e) => LoadRooms();
        }

        /// <summary>
        /// Lists the room and equipment mailboxes; those of UserSelectionColl are picked.
        /// </summary>
        private void LoadRooms()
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
                    Common.OpenRunspace(UserName, Password, "https://outlook.office365.com/powershell-liveid/", out runspace, null, "");
                PowerShell ps = PowerShell.Create().AddCommand("Get-Mailbox").AddParameter("RecipientTypeDetails", "RoomMailbox,EquipmentMailbox").AddParameter("ResultSize", "Unlimited");
                ps.Runspace = runspace;
                foreach (PSObject mailbox in ps.Invoke())
                {
                    string address = Convert.ToString(mailbox.Properties["PrimarySmtpAddress"].Value);
                    string[] details = new[] { Convert.ToString(mailbox.Properties["DisplayName"].Value), Convert.ToString(mailbox.Properties["DistinguishedName"].Value), Convert.ToString(mailbox.Properties["Alias"].Value), Convert.ToString(mailbox.Properties["Identity"].Value) };
                    ListBoxItem item = new ListBoxItem { Content = string.Format("{0} <{1}>", details[0], address), Tag = new KeyValuePair<string, string[]>(address, details) };
                    lstRooms.Items.Add(item);
                    item.IsSelected = UserSelectionColl != null && UserSelectionColl.ContainsKey(address);
                }
                ps.Dispose();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadRooms", ex.Message);
            }
            finally
            {
                if (!Valuestore.UseMFA && runspace != null)
                    runspace.Dispose();
            }
        }

        /// <summary>
        /// Keeps the picked rooms, the meeting date and the date range, and closes.
        /// </summary>
        private void Finish()
        {
            if (lstRooms.SelectedItems.Count == 0)
            {
                MessageBox.Show("Select at least one resource mailbox to proceed", strReportName, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            string range = cmbDateRange.SelectedItem.ToString();
            string value;
            if (range == "Between")
            {
                if (dtpFrom.SelectedDate == null || dtpTo.SelectedDate == null)
                {
                    MessageBox.Show("Select a date range to proceed", "Select Date", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                value = string.Format("{0} to {1}", dtpFrom.SelectedDate.Value.ToString("MM/dd/yyyy"), dtpTo.SelectedDate.Value.ToString("MM/dd/yyyy"));
            }
            else if (range.StartsWith("On"))
            {
                if (dtpFrom.SelectedDate == null)
                {
                    MessageBox.Show("Select a date range to proceed", "Select Date", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                value = dtpFrom.SelectedDate.Value.ToString("MM/dd/yyyy");
            }
            else
            {
                value = AnalyticsDataCollection.GetDateRange(range);
            }
            Recipientcollection = lstRooms.SelectedItems.Cast<ListBoxItem>().Select(item => (KeyValuePair<string, string[]>)item.Tag).ToDictionary(pair => pair.Key, pair => pair.Value);
            Valuestore.SpecificMailbox = true;
            Valuestore.AllMailbox = false;
            Valuestore.RoomEventSelectedDate = cmbEvent.SelectedItem.ToString();
            Valuestore.strAnalyticsDateRange = range;
            Valuestore.strAnalyticsDateValue = value;
            DialogResult = true;
        }
    }
}
