using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// MainUI's OneDrive tabs "Site Collection Administrator Access" (SPSAP1: the administrators of
    /// each picked user's OneDrive) and "OneDrive Permissions" (SPODAP1: the users and groups with
    /// permissions on it), in the columns the reports' tables take, read through the OneDrive admin
    /// site of the settings (ManagerUsersReport's context).
    /// </summary>
    public class OneDriveAdminPermissions : UserControl
    {
        private readonly string reportName;
        public Grid totalGrid = new Grid { Visibility = Visibility.Collapsed };
        private readonly DataGrid grdReport = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true, CanUserAddRows = false };
        private readonly TextBlock lblStatus = new TextBlock { Margin = new Thickness(4) };

        public OneDriveAdminPermissions(string Category, string ReportId, string ReportHeader)
        {
            reportName = ReportHeader;
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(lblStatus, Dock.Top);
            panel.Children.Add(lblStatus);
            panel.Children.Add(grdReport);
            totalGrid.Children.Add(panel);
            Content = totalGrid;
        }

        /// <summary>Asks for the users whose OneDrive to report, then reads their OneDrives.</summary>
        public void ExchgLoadContent()
        {
            UserPickerMain picker = new UserPickerMain(true) { Reports = 5, Owner = Application.Current.MainWindow, UserName = ManagerUsersReport.UsernameTextBox, Password = ManagerUsersReport.PasswordTextBox };
            picker.ShowDialog();
            Dictionary<string, string[]> users = picker.Recipientcollection ?? new Dictionary<string, string[]>();
            lblStatus.Text = "Loading...";
            Task.Run(() => Collect(users)).ContinueWith(done =>
            {
                grdReport.ItemsSource = done.Result.DefaultView;
                lblStatus.Text = done.Result.Rows.Count == 0 ? "No records to display" : done.Result.Rows.Count + " records";
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private DataTable Collect(Dictionary<string, string[]> users)
        {
            bool admins = reportName == "Site Collection Administrator Access";
            DataTable rows = new DataTable();
            foreach (string column in admins ? new[] { "Personal Site Of (User)", "Personal Site Email", "Personal Site URL", "Site Admin Access" }
                : new[] { "Personal Site Of (User)", "Personal Site Email", "Personal Site URL", "User or Group Name", "Email Address", "Type", "Permission Levels" })
            {
                rows.Columns.Add(column);
            }
            ClientContext admin = ManagerUsersReport.context;
            foreach (KeyValuePair<string, string[]> user in users)
            {
                try
                {
                    PersonProperties profile = new PeopleManager(admin).GetPropertiesFor("i:0#.f|membership|" + user.Key);
                    admin.Load(profile, p => p.PersonalUrl);
                    admin.ExecuteQuery();
                    if (string.IsNullOrEmpty(profile.PersonalUrl))
                        continue;
                    string owner = user.Value.Length > 0 ? user.Value[0] : user.Key;
                    using (ClientContext oneDrive = Common.GetClientContext(ManagerUsersReport.ODAuthenticationComboBox, profile.PersonalUrl, ManagerUsersReport.UsernameTextBox, ManagerUsersReport.PasswordTextBox).Result)
                    {
                        if (admins)
                        {
                            UserCollection siteUsers = oneDrive.Web.SiteUsers;
                            oneDrive.Load(siteUsers);
                            oneDrive.ExecuteQuery();
                            foreach (User siteAdmin in siteUsers.Where(u => u.IsSiteAdmin))
                                rows.Rows.Add(owner, user.Key, profile.PersonalUrl, siteAdmin.Title);
                            continue;
                        }
                        RoleAssignmentCollection assignments = oneDrive.Web.RoleAssignments;
                        oneDrive.Load(assignments);
                        oneDrive.ExecuteQuery();
                        foreach (RoleAssignment assignment in assignments)
                        {
                            Principal member = assignment.Member;
                            rows.Rows.Add(owner, user.Key, profile.PersonalUrl, member.Title, member is User ? ((User)member).Email : string.Empty,
                                member is User ? "User" : "Group", string.Join(", ", assignment.RoleDefinitionBindings.Select(d => d.Name)));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("OneDriveAdminPermissions", "Collect", ex.Message);
                }
            }
            return rows;
        }
    }
}
