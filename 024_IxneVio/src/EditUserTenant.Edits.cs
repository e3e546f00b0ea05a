using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    // The bulk edit view's shared steps: the picker that starts it,
    // the loading panel, the edits recorded from its grid cells and group pickers, and the users'
    // edits applied in Office 365 (Set-MsolUser) and in the stored users table.
    public partial class EditUserTenant : UserControl
    {
        /// <summary>The English names of the countries (the Country column's values).</summary>
        public static List<string> CountryNames = new List<string>();

        /// <summary>The tenant's users as the licence location check reads them.</summary>
        private List<UsersInformation> userInfoColl = new List<UsersInformation>();

        /// <summary>
        /// Asks for the users ("User") or distribution groups ("Group") to edit, then loads the
        /// stored rows of those picked into the grid (E1 or E3).
        /// </summary>
        public void GetDialogPicker(string PickerType)
        {
            try
            {
                objStatusUpdater.ProcessStart -= objStatusUpdater_ProcessStart;
                objStatusUpdater.ProcessStart += objStatusUpdater_ProcessStart;
                objStatusUpdater.ProcessCancel -= objStatusUpdater_ProcessCancel;
                objStatusUpdater.ProcessCancel += objStatusUpdater_ProcessCancel;
                lstGetIT.Clear();
                if (PickerType == "User")
                {
                    UserPickerMain picker = new UserPickerMain(false) { Reports = 5, Owner = Application.Current.MainWindow, UserName = Valuestore.UserName, Password = Valuestore.Password };
                    if (picker.ShowDialog() == true && picker.Recipientcollection != null)
                    {
                        lstGetIT.AddRange(picker.Recipientcollection.Keys);
                    }
                }
                else
                {
                    GroupPickerDialogMain picker = new GroupPickerDialogMain { Reports = 0, Owner = Application.Current.MainWindow, UserName = Valuestore.UserName, Password = Valuestore.Password };
                    if (picker.ShowDialog() == true)
                    {
                        lstGetIT.AddRange(picker.GroupSelectionCollection.Keys);
                    }
                }
                if (lstGetIT.Count > 0)
                {
                    objStatusUpdater.StartProcess(null, PickerType == "User" ? "E1" : "E3", null);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDialogPicker", ex.Message);
            }
        }

        /// <summary>Collects the tenant's users again from Office 365 (E5 users, E6 groups).</summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            objStatusUpdater.StartProcess(null, refshText == "User" ? "E5" : "E6", null);
        }

        /// <summary>Applies the recorded edits (E4 users, E7 groups), then shows the rows as stored.</summary>
        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            bool users = refshText == "User";
            if ((users ? dtDisplayTable : dtGrpDisplay).Rows.Count == 0)
            {
                MessageBox.Show("There are no changes to apply.", "Apply Changes", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            strErrorMsg = string.Empty;
            objStatusUpdater.StartProcess(null, users ? "E4" : "E7", null);
            (users ? dtDisplayTable : dtGrpDisplay).Rows.Clear();
            isTextChanged = false;
            if (!string.IsNullOrEmpty(strErrorMsg))
            {
                MessageBox.Show("Some changes could not be applied: " + strErrorMsg.Trim(), "Apply Changes", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            objStatusUpdater.StartProcess(null, users ? "E1" : "E3", null);
        }

        private void GetCountryFullName()
        {
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    string name = new RegionInfo(culture.Name).EnglishName;
                    if (!CountryNames.Contains(name))
                    {
                        CountryNames.Add(name);
                    }
                }
                catch (ArgumentException)
                {
                }
            }
            CountryNames.Sort();
        }

        private void LoadingPanelStart()
        {
            Dispatcher.Invoke(() => loadingPanel.Visibility = Visibility.Visible);
        }

        /// <summary>Hides the loading panel; showGrid brings the grid back into view.</summary>
        private void LoadingPanelStop(bool showGrid)
        {
            Dispatcher.Invoke(() =>
            {
                loadingPanel.Visibility = Visibility.Collapsed;
                if (showGrid)
                {
                    grdUser.Visibility = Visibility.Visible;
                }
            });
        }

        /// <summary>A value typed into an editable user cell (the combo box of an edited column).</summary>
        private void ComboBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            RecordUserChange(sender as FrameworkElement, ((ComboBox)sender).Text);
        }

        /// <summary>A value typed into a user text cell; the read-only cells only show their value.</summary>
        private void GridColumn_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox cell = sender as TextBox;
            if (cell != null && !cell.IsReadOnly)
            {
                RecordUserChange(cell, cell.Text);
            }
        }

        /// <summary>
        /// Keeps the user's new value of the cell's column (one row a user and column, the last
        /// value typed) while the user edits it.
        /// </summary>
        private void RecordUserChange(FrameworkElement cell, string value)
        {
            DataRowValues user = cell == null ? null : cell.DataContext as DataRowValues;
            if (user == null || !cell.IsKeyboardFocusWithin)
            {
                return;
            }
            DependencyObject parent = cell;
            while (parent != null && !(parent is DataGridCell))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            string column = parent == null ? null : Convert.ToString(((DataGridCell)parent).Column.Header);
            if (string.IsNullOrEmpty(column))
            {
                return;
            }
            foreach (DataRow old in dtDisplayTable.Select("[Guid] = '" + (user.Guid ?? string.Empty).Replace("'", "''") + "' and [Column Changed] = '" + column.Replace("'", "''") + "'"))
            {
                dtDisplayTable.Rows.Remove(old);
            }
            dtDisplayTable.Rows.Add(user.Guid, user.DisplayName, user.EmailID, column, value, Valuestore.UserName, Environment.MachineName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            isTextChanged = true;
        }

        private void btnOwners_Click(object sender, RoutedEventArgs e)
        {
            PickGroupMembers(sender, "Owners");
        }

        private void btnMembers_Click(object sender, RoutedEventArgs e)
        {
            PickGroupMembers(sender, "Members");
        }

        /// <summary>
        /// Picks the owners or members of the group of the clicked row; those picked are kept as the
        /// group's new value of that column, which ApplyGroupOffice365 sets.
        /// </summary>
        private void PickGroupMembers(object sender, string property)
        {
            try
            {
                DataRowView group = ((FrameworkElement)sender).DataContext as DataRowView;
                if (group == null)
                {
                    return;
                }
                MemberPicker picker = new MemberPicker(group.Row, property) { Owner = Window.GetWindow(this) };
                if (picker.ShowDialog() == true)
                {
                    string objectId = group.Row["ObjectID"].ToString();
                    foreach (DataRow old in dtGrpDisplay.Select("[ObjID] = '" + objectId.Replace("'", "''") + "' and [Column Changed] = '" + property + "'"))
                    {
                        dtGrpDisplay.Rows.Remove(old);
                    }
                    dtGrpDisplay.Rows.Add(objectId, group.Row["Identity"].ToString(), property, string.Join(",", picker.lstAddedValues), Valuestore.UserName, Environment.MachineName, DateTime.Now.ToString(CultureInfo.InvariantCulture));
                    isTextChanged = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "PickGroupMembers", ex.Message);
            }
        }

        /// <summary>
        /// Sets each edited user's new values in Office 365 (Set-MsolUser, in a session of the
        /// tenant's account), then in the stored users table, and records the edits in the edit
        /// history table.
        /// </summary>
        private void ApplyDirectOffice365()
        {
            const string usersTable = "GetTenantUserV12_tbl_2", historyTable = "GetUserEditDetails12_tbl_1";
            Runspace runspace = null;
            try
            {
                InitialSessionState session = InitialSessionState.CreateDefault();
                session.ImportPSModule(new[] { "MSOnline" });
                runspace = RunspaceFactory.CreateRunspace(session);
                runspace.Open();
                using (PowerShell connect = PowerShell.Create())
                {
                    connect.Runspace = runspace;
                    connect.AddCommand("Connect-MsolService").AddParameter("Credential", new PSCredential(Valuestore.UserName, Common.ToSecureString(Valuestore.Password))).Invoke();
                    if (connect.HadErrors)
                    {
                        strErrorMsg += " connecting to Office 365";
                        return;
                    }
                }

                short dbType;
                IDbConnection connection = DashboardCollector.OpenReportDatabase(out dbType) as IDbConnection;

                foreach (IGrouping<string, DataRow> user in dtDisplayTable.AsEnumerable().GroupBy(r => r.Field<string>("Guid")))
                {
                    string userName = user.First().Field<string>("User Name");
                    Dispatcher.BeginInvoke(new Action(() => objStatusUpdater.OnProcessStatusUpdate("Processing for  " + userName)));
                    List<KeyValuePair<string, string>> changes = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("GUID", user.Key) };
                    changes.AddRange(user.Select(r => new KeyValuePair<string, string>(r.Field<string>("Column Changed"), r.Field<string>("After Change"))));
                    Pipeline pipeline = runspace.CreatePipeline();
                    pipeline.Commands.Add(SetCommandParameter(ConvertToDataTable(changes)));
                    pipeline.Invoke();
                    if (pipeline.Error != null && pipeline.Error.Count > 0)
                    {
                        strErrorMsg += " " + userName;
                        foreach (object error in pipeline.Error.ReadToEnd())
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ApplyDirectOffice365", error.ToString());
                        }
                        continue;
                    }
                    if (connection == null)
                    {
                        continue;
                    }
                    string upn = user.First().Field<string>("UserPrincipalName");
                    foreach (DataRow change in user)
                    {
                        Store(connection, dbType, "UPDATE " + usersTable + " SET [" + change.Field<string>("Column Changed") + "] = {0} WHERE [EmailID] = {1}", change.Field<string>("After Change"), upn);
                        Store(connection, dbType, "INSERT INTO " + historyTable + " ([Guid], [User Name], [Column Changed], [After Change], [Applied By], [Applied From], [Applied On]) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6})",
                            user.Key, userName, change.Field<string>("Column Changed"), change.Field<string>("After Change"), change.Field<string>("Applied By"), change.Field<string>("Applied From"), DateTime.Parse(change.Field<string>("Applied On"), CultureInfo.InvariantCulture));
                    }
                }
            }
            catch (Exception ex)
            {
                strErrorMsg = "RunspaceError";
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ApplyDirectOffice365", ex.Message);
            }
            finally
            {
                if (runspace != null)
                {
                    runspace.Dispose();
                }
            }
        }

        /// <summary>Runs one statement on the report database with its values as parameters ({0}, {1}, ...).</summary>
        private void Store(IDbConnection connection, short dbType, string sql, params object[] values)
        {
            try
            {
                using (IDbCommand command = connection.CreateCommand())
                {
                    string[] names = new string[values.Length];
                    for (int i = 0; i < values.Length; i++)
                    {
                        IDbDataParameter parameter = command.CreateParameter();
                        parameter.ParameterName = "@p" + i;
                        parameter.Value = values[i] ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                        // Access takes its parameters by position.
                        names[i] = dbType == 0 ? "?" : parameter.ParameterName;
                    }
                    command.CommandText = string.Format(sql, names);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Store", ex.Message);
            }
        }
    }
}
