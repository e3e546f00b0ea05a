/*
 * Selects a Teams report, rebuilds the report grid's columns from the user's column choices, and
 * opens PowerShell runspaces. TeamsReport maps a list-box key to a report id, category and display
 * name, and writes the same values to this control's fields and to Valuestore. It then copies the
 * SQL settings and calls GetInfoForTabs. btnRefreshColumns_Click first calls GetSelectedItems to
 * fill selectedColumns from grupCombo, then adds one styled column per chosen name. OpenRunspace
 * either opens a local runspace with the MSOnline module or opens a remote WSMan session to an
 * Exchange endpoint, and uses getproxy to decide whether to apply the system proxy settings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using static Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;
using Pelvera.Office.Application;
using O365Planning.Collection;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using System.Net;

namespace IxneVio.UserControls
{
    public partial class ExchgReportViewer : UserControl
    {
        /// <summary>
        /// Matches ReportValue exactly against each known key. An unknown key changes none of the
        /// report fields, so the previous report's id, category and name stay in place, yet the SQL
        /// settings are still refreshed and GetInfoForTabs still runs.
        /// </summary>
        private void TeamsReport(string ReportValue)
        {
            try
            {
                // Credentials are copied from Valuestore before the branch, so they are refreshed
                // for every call, including one with an unknown key.
                UserName = Valuestore.UserName;
                Password = Valuestore.Password;

                // Each branch sets the instance fields and the matching Valuestore fields to the
                // same three values, so both stay in step for whatever reads them next.
                if (ReportValue == "TeamsLstBoxItem")
                {
                    ReportId = "TeamsLstBoxItem";
                    ReportCategory = "lstteams";
                    ReportName = "List of Teams";
                    Valuestore.ReportId = "TeamsLstBoxItem";
                    Valuestore.ReportCategory = "lstteams";
                    Valuestore.ReportName = "List of Teams";
                }
                else if (ReportValue == "TeamsDeletedLstBoxItem")
                {
                    ReportId = "TeamsDeletedLstBoxItem";
                    ReportCategory = "lstteams";
                    ReportName = "List of Deleted Teams";
                    Valuestore.ReportId = "TeamsDeletedLstBoxItem";
                    Valuestore.ReportCategory = "lstteams";
                    Valuestore.ReportName = "List of Deleted Teams";
                }
                else if (ReportValue == "TeamsUserMembershipLstBoxItem")
                {
                    // ReportId comes from ReportValue, which equals the literal key here, so the
                    // result matches the other branches.
                    ReportId = ReportValue;
                    ReportCategory = "lstteams";
                    ReportName = "List of users and their membership Teams";
                    Valuestore.ReportId = ReportId;
                    Valuestore.ReportCategory = ReportCategory;
                    Valuestore.ReportName = ReportName;
                }
                else if (ReportValue == "TeamMembersLstBoxItem")
                {
                    ReportId = "TeamMembersLstBoxItem";
                    ReportCategory = "lstteams";
                    ReportName = "List of Teams and its members";
                    Valuestore.ReportId = "TeamMembersLstBoxItem";
                    Valuestore.ReportCategory = "lstteams";
                    Valuestore.ReportName = "List of Teams and its members";
                }
                else if (ReportValue == "TeamsOwnersLstBoxItem")
                {
                    ReportId = "TeamsOwnersLstBoxItem";
                    ReportCategory = "lstteams";
                    ReportName = "List of Teams and its owners";
                    Valuestore.ReportId = ReportId;
                    Valuestore.ReportCategory = ReportCategory;
                    Valuestore.ReportName = ReportName;
                }
                else if (ReportValue == "TeamsUsers")
                {
                    ReportId = "TeamsUsers";
                    ReportCategory = "lstteams";
                    ReportName = "List of Teams enabled users";
                    Valuestore.ReportId = ReportId;
                    Valuestore.ReportCategory = ReportCategory;
                    Valuestore.ReportName = ReportName;
                }
                else if (ReportValue == "TeamsChannelsLstBoxItem")
                {
                    ReportId = "TeamsChannelsLstBoxItem";
                    ReportCategory = "lstteams";
                    ReportName = "List of Teams and its Channels";
                    Valuestore.ReportId = "TeamsChannelsLstBoxItem";
                    Valuestore.ReportCategory = "lstteams";
                    Valuestore.ReportName = "List of Teams and its Channels";
                }
                else if (ReportValue == "TeamExternalOwnersLstBoxItem")
                {
                    // Reports on external owners or members, and on owners who are not members,
                    // use the "lstteamsSecurity" category instead of "lstteams"; for example
                    // "TeamsOwnersNotMembersLstBoxItem" gives that category with the name "List of
                    // Teams with owner who is not a member".
                    ReportId = "TeamExternalOwnersLstBoxItem";
                    ReportCategory = "lstteamsSecurity";
                    ReportName = "List of Teams with external users as Owners";
                    Valuestore.ReportId = ReportId;
                    Valuestore.ReportCategory = ReportCategory;
                    Valuestore.ReportName = ReportName;
                }
                else if (ReportValue == "TeamExternalMembersLstBoxItem")
                {
                    ReportId = "TeamExternalMembersLstBoxItem";
                    ReportCategory = "lstteamsSecurity";
                    ReportName = "List of Teams with external users as Members";
                    Valuestore.ReportId = ReportId;
                    Valuestore.ReportCategory = ReportCategory;
                    Valuestore.ReportName = ReportName;
                }
                else if (ReportValue == "TeamsOwnersNotMembersLstBoxItem")
                {
                    ReportId = "TeamsOwnersNotMembersLstBoxItem";
                    ReportCategory = "lstteamsSecurity";
                    ReportName = "List of Teams with owner who is not a member";
                    Valuestore.ReportId = ReportId;
                    Valuestore.ReportCategory = ReportCategory;
                    Valuestore.ReportName = ReportName;
                }
                else if (ReportValue == "TeamsMeetingsLstBoxItem")
                {
                    ReportId = "TeamsMeetingsLstBoxItem";
                    ReportCategory = "lstteams";
                    ReportName = "List of Meetings";
                    Valuestore.ReportId = ReportId;
                    Valuestore.ReportCategory = ReportCategory;
                    Valuestore.ReportName = ReportName;
                }
                else if (ReportValue == "TeamsMeetingsMessagesLstBoxItem")
                {
                    ReportId = "TeamsMeetingsMessagesLstBoxItem";
                    ReportCategory = "lstteams";
                    ReportName = "Teams Meetings Messages";
                    Valuestore.ReportId = ReportId;
                    Valuestore.ReportCategory = ReportCategory;
                    Valuestore.ReportName = ReportName;
                }
                else if (ReportValue == "TeamsApplicationsLstBoxItem")
                {
                    ReportId = "TeamsApplicationsLstBoxItem";
                    ReportCategory = "lstteams";
                    ReportName = "List of Teams and its applications";
                    Valuestore.ReportId = ReportId;
                    Valuestore.ReportCategory = ReportCategory;
                    Valuestore.ReportName = ReportName;
                }
                else if (ReportValue == "TeamsTabsLstBoxItem")
                {
                    ReportId = "TeamsTabsLstBoxItem";
                    ReportCategory = "lstteams";
                    ReportName = "List of tabs in all channels of a team";
                    Valuestore.ReportId = ReportId;
                    Valuestore.ReportCategory = ReportCategory;
                    Valuestore.ReportName = ReportName;
                }
                else if (ReportValue == "TeamsEventAnalyticsLstBoxItem")
                {
                    // Event analytics is the only report here with the "lstteamsanalytics"
                    // category.
                    ReportId = "TeamsEventAnalyticsLstBoxItem";
                    ReportCategory = "lstteamsanalytics";
                    ReportName = "Event Analytics";
                    Valuestore.ReportId = ReportId;
                    Valuestore.ReportCategory = ReportCategory;
                    Valuestore.ReportName = ReportName;
                }
                // The SQL connection settings are copied after the report fields are set and
                // before GetInfoForTabs, so that call sees both the chosen report and the current
                // database settings.
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                GetInfoForTabs();
            }
            catch (Exception ex)
            {
                // Any exception in the mapping or in GetInfoForTabs is logged and swallowed, so
                // the caller gets no signal that loading failed.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "licesereport", ex.Message);
            }
        }

        private void lvReports_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void lvReports_SourceUpdated(object sender, DataTransferEventArgs e)
        {

        }

        private void lvReports_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Clears every grid column and then adds one column per entry in selectedColumns, in the
        /// order the checked boxes appear in grupCombo.
        /// </summary>
        private void btnRefreshColumns_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                lvReports.Columns.Clear();
                GetSelectedItems();
                var dtb = (lvReports.ItemsSource as DataView).Table.Copy();
                foreach (string columnName in selectedColumns)
                {
                    // Each column is built inside its own try, so a failure on one name is logged
                    // and the loop goes on to the next column.
                    try
                    {

                        var dataGridTextBlockColumn = new DataGridTextColumn();
                        // Each column sizes to its cell content but stays between 100 and 300
                        // pixels wide.
                        dataGridTextBlockColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        dataGridTextBlockColumn.MaxWidth = 300;
                        dataGridTextBlockColumn.MinWidth = 100;
                        var Wrap_style = new Style(typeof(TextBlock));
                        Wrap_style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));



                        // Colours cell text by exact match: "Enabled" is green, "Disabled" is red
                        // and "Pending Input" is dark goldenrod. Any other text, including
                        // "enabled" in lower case, keeps the default colour.
                        var Traffic_style = new Style(typeof(TextBlock));
                        var enabledTrigger = new Trigger();
                        enabledTrigger.Property = TextBlock.TextProperty;
                        enabledTrigger.Value = "Enabled";
                        enabledTrigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Colors.Green)));
                        Traffic_style.Triggers.Add(enabledTrigger);
                        var disabledTrigger = new Trigger();
                        disabledTrigger.Property = TextBlock.TextProperty;
                        disabledTrigger.Value = "Disabled";
                        disabledTrigger.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(System.Windows.Media.Colors.Red)));
                        Traffic_style.Triggers.Add(disabledTrigger);
                        var Pending = new Trigger();
                        Pending.Property = TextBlock.TextProperty;
                        Pending.Value = "Pending Input";
                        Pending.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(Colors.DarkGoldenrod)));
                        Traffic_style.Triggers.Add(Pending);

                        // Names listed in existingFields get wrapping text with no colouring.
                        // Every other column gets the colour triggers, without wrapping.
                        if (existingFields.Contains(columnName))
                            dataGridTextBlockColumn.ElementStyle = Wrap_style;
                        else
                            dataGridTextBlockColumn.ElementStyle = Traffic_style;
                        // The editing TextBox also wraps, so long values stay readable while a
                        // cell is being edited.
                        var edittingStyle = new Style(typeof(TextBox));
                        edittingStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        dataGridTextBlockColumn.EditingElementStyle = edittingStyle;
                        // A column whose lower-cased name contains "sessionindex" gets no column
                        // at all; for example "SessionIndex_Id" is skipped even when it is
                        // checked.
                        if (!columnName.ToLower().Contains("sessionindex"))
                        {
                            // In normal reports the binding path keeps the raw name and only the
                            // header changes, so "Display_Name" binds to "Display_Name" but shows
                            // as "Display Name".
                            if (UIReportHeader != "License type by Users (Matrix Format)")
                            {
                                dataGridTextBlockColumn.Binding = new System.Windows.Data.Binding(columnName);
                                dataGridTextBlockColumn.Header = columnName.Replace('_', ' ');
                            }
                            else
                            {
                                // In the matrix report the binding turns each "-" into "||" and
                                // the header turns each "||" back into "-". For example, the name
                                // "E3-Plan" binds to "E3||Plan" and is shown as "E3-Plan".
                                dataGridTextBlockColumn.Binding = new System.Windows.Data.Binding(columnName.Replace("-", "||"));
                                dataGridTextBlockColumn.Header = columnName.Replace("||", "-");
                            }
                            lvReports.Columns.Add(dataGridTextBlockColumn);
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "btnRefreshColumns_Click", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "btnRefreshColumns_Click", ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds selectedColumns from scratch on each call. The result holds the text of every
        /// checked box in grupCombo, in item order, with each label listed once.
        /// </summary>
        private void GetSelectedItems()
        {
            try
            {
                selectedColumns.Clear();
                foreach (ComboBoxItem item in grupCombo.Items)
                {
                    try
                    {
                        // If an item's content is not a CheckBox, chkBox is null and the IsChecked
                        // access throws. The per-item catch logs this and moves on to the
                        // remaining items.
                        var chkBox = item.Content as CheckBox;
                        if (chkBox.IsChecked == true)
                        {
                            // Adds the label only when it is not already in selectedColumns. Two
                            // checked boxes with the same text therefore give one column.
                            if (selectedColumns.Cast<string>().Where(columnName =>
                             { return (columnName == chkBox.Content.ToString()); }).ToList().Count == 0)
                                selectedColumns.Add(chkBox.Content.ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "GetSelectedItems", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "GetSelectedItems", ex.Message);
            }
        }

        private void grupCombo_DropDownClosed(object sender, EventArgs e)
        {
            // Resets the combo text after each close, so the box shows its prompt and not the last
            // item picked.
            grupCombo.Text = "<-- Select columns -->";
        }
        /// <summary>
        /// Returns true only when runspace.Open completed. If creation or opening throws, the
        /// exception is logged by type and false is returned. In that case runspace may still hold
        /// a created runspace that was never opened. In the remote branch the connectionInfo
        /// parameter is replaced with a newly built object, so any value passed in is not used.
        /// </summary>
        public bool OpenRunspace(string UserName, SecureString Password, string Url, out Runspace runspace, WSManConnectionInfo connectionInfo, string ReportID = "")
        {
            bool status = false;
            runspace = null;
            try
            {
                PSCredential myCred = new PSCredential(UserName, Password);
                // These five report ids get a local runspace with the MSOnline module imported,
                // and the credential is not attached to it here. Every other id, including the
                // default empty string, takes the remote branch.
                if (ReportID == "L1" || ReportID == "L2" || ReportID == "BU1" || ReportID == "L3" || ReportID == "L4")
                {
                    var iss = InitialSessionState.CreateDefault();
                    iss.ImportPSModule(new[] { "MSOnline" });
                    runspace = RunspaceFactory.CreateRunspace(iss);
                    runspace.Open();
                    status = true;
                }
                else
                {
                    // Connects to the given Url with the Exchange PowerShell schema URI, sending
                    // the credential by Basic authentication.
                    connectionInfo = new WSManConnectionInfo(new Uri(Url), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", myCred);
                    connectionInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                    // Uses the Internet Explorer proxy settings only when getproxy reports a
                    // default proxy address. Otherwise the proxy access type keeps its default.
                    if (getproxy())
                        connectionInfo.ProxyAccessType = System.Management.Automation.Remoting.ProxyAccessType.IEConfig;
                    // Certificate authority and common-name checks stay on, while the certificate
                    // revocation check is skipped.
                    connectionInfo.SkipCACheck = false;
                    connectionInfo.SkipRevocationCheck = true;
                    connectionInfo.SkipCNCheck = false;
                    // Follows at most four redirections and allows 50000 milliseconds for both
                    // opening the connection and running each operation.
                    connectionInfo.MaximumConnectionRedirectionCount = 4;
                    connectionInfo.OpenTimeout = 50000;
                    connectionInfo.OperationTimeout = 50000;

                    runspace = RunspaceFactory.CreateRunspace(connectionInfo);
                    runspace.Open();
                    status = true;
                }
            }
            catch (PSSnapInException ex)
            {
                // Snap-in and remoting transport failures are logged under their own tags, and any
                // other exception under a general tag. In every case status stays false.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OpenRunspace-PSSnapInException", ex.Message);
            }
            catch (System.Management.Automation.Remoting.PSRemotingTransportException ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OpenRunspace-PSRemotingTransportException", ex.Message);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "OpenRunspace", ex.Message);
            }
            return status;
        }
        /// <summary>
        /// Returns true when the system default proxy has a non-empty absolute URI. If no address
        /// is set, Address is null and reading AbsoluteUri throws. That exception, like any other
        /// here, is caught and gives false.
        /// </summary>
        private bool getproxy()
        {
            bool gproxy = false;
            try
            {
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    gproxy = true;
                }
            }
            catch (Exception)
            {
                gproxy = false;
            }
            return gproxy;
        }
    }
}
