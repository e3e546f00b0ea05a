/*
 * Turns one menu choice in the main window into a new report tab, a modal tool window or a warning
 * message. AddNewTabItem gets the target TabControl from GetTabControl and branches first on
 * FeatureType, then on the visible title (txtBlockText) or on reportName. Most branches build a
 * TabItem around a report control and insert it at the front of that control. Audit and compliance
 * requests first read the stored database settings and list the audit tables for the tenant, and
 * they open a report only when data exists or the user is setting up collection. Many branches
 * first pass a gate: CheckCredValues, stored SharePoint settings, or a picker dialog. Many also
 * write shared state into Valuestore or into static fields of other windows before the report
 * loads, and the whole body sits in one try whose catch logs and returns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Input;
using System.Windows.Threading;
using System.Net.Mail;
using System.Runtime.InteropServices;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;
using MailSuite.Support;
using Mail_Analytics;
using Mail_Analytics.User_Control;
using LicenseManager;
using SPOnlineReporter;
using MailboxPermission;
using ManagerbyRules;
using MigratePermission;
using IxneVio.UserControls;
using IxneVio.Provision_Users;
using IxneVio.Deprovision_Users;
using IxneVio.Teams;
using Pelvera.Office.Application;
using Pelvera.Office.Application.WindowsManagement;
using IxneVio.Audit;



namespace IxneVio
{
    /// <summary>
    ///  Logic Behind Pelvera Office 365 Management Suite.
    /// </summary>
    public partial class MainUI : System.Windows.Window, IActions
    {    
        /// <summary>
        /// strReportHeader supplies the tab's Name once its spaces are removed, and it is also
        /// handed on to the migration planning helpers. txtBlockText is the visible title and the
        /// key that most branches test. reportName and category are passed to the report controls,
        /// and FeatureType picks the branch. Nothing is returned. The result is a new selected tab
        /// at the front of the target control, a modal dialog or a message box. All string tests
        /// are exact and case-sensitive, except the 'new task' and 'compare report snapshots'
        /// checks, which use ToLower.
        /// </summary>
        private void AddNewTabItem(string strReportHeader, string category, string reportName, string txtBlockText,string FeatureType)
        {

            // One try covers the whole dispatch, so an exception that no inner handler catches
            // ends in the catch at the bottom, is logged under 'mainui', and the method returns
            // normally. Examples are a null target or a failing dialog constructor. The caller
            // never sees these exceptions.
            try
            {
                // GetTabControl chooses the tab control from the feature type and category. Its
                // result is used without a null check, so a null return throws on the next line.
                // That exception goes to the outer catch, and nothing is shown.
                System.Windows.Controls.TabControl target = GetTabControl(FeatureType, category);

                // The target and both grids are made visible before any branch runs. Paths that
                // later end in a cancelled dialog or a warning still leave them visible.
                target.Visibility = Visibility.Visible;
               
                grdListReports.Visibility = Visibility.Visible;
                grdHide.Visibility = Visibility.Visible;
                // Export gets its own task-manager tab and hides the report list grids. The export
                // branch further down collapses them again after its credential check.
                if (FeatureType == "export")
                {

                    grdListReports.Visibility = Visibility.Collapsed;
                    grdHide.Visibility = Visibility.Collapsed;

                }

                // Every audit and compliance feature type, in both the Exchange and the SharePoint
                // form, follows one path: check credentials, find the audit tables, then open a
                // viewer, a named report or the audit schedule manager. A new audit feature type
                // needs its exact string added here, because the test is case-sensitive. For
                // example, 'Compliance user' with a capital C would fall through to the later
                // branches.
                if (FeatureType == "event query"|| FeatureType == "compliance folder"|| FeatureType == "compliance administration"|| FeatureType == "compliance application" || FeatureType == "foldersin activity" || FeatureType == "sharing access request" || FeatureType == "compliance Synchronization folder" || FeatureType == "compliance site" || FeatureType =="compliance mailbox" || FeatureType == "compliance user" || FeatureType == "compliance group" || FeatureType == "compliance role" || FeatureType == "AuditScheduleType" || FeatureType == "compliance folder sp" || FeatureType == "compliance site sp" || FeatureType =="compliance microsoft teams" || FeatureType == "compliance edisovery activity" || FeatureType == "sharing access request sp" || FeatureType == "folders activity SP" || FeatureType == "compliance administration SP" || FeatureType == "event querySP")
                {
                    // When CheckCredValues returns false, this path does nothing more here. No tab
                    // is created and this method shows no message.
                    if (CheckCredValues())
                    {
                        // Valuestore.ReportName is set for every audit request before the table
                        // lookup. It changes even when the request later stops at the 'no data'
                        // warning.
                        Valuestore.ReportName = "Audit and Compliance Reports";
                        // TabContent holds whichever control the audit branches below build. It
                        // stays null until one of them assigns it.
                        object TabContent = null;

                        // rdr is filled only in the SQL Server branch. It is declared at this
                        // level so it stays in scope for that branch's read loop.
                        SqlDataReader rdr = null;
                        // This DatabaseSettings instance is used only to read the stored server
                        // settings from the XML file whose path is built below.
                        SPOnlineReporter.DatabaseSettings DatabaseSettings = new SPOnlineReporter.DatabaseSettings();

                        // The settings file is found under the folder returned by
                        // Common.getLogFOlder, in a fixed subfolder, with a fixed file name.
                        string exportFolder = Common.getLogFOlder();
                        // With a log folder of C:\Logs this gives C:\Logs\Pelvera Office 365
                        // Management Suite Settings\ServerSettings.xml.
                        string settingsFile = string.Format("{0}\\{1}\\{2}.XML", exportFolder, @"Pelvera Office 365 Management Suite Settings", "ServerSettings");

                        string sqlServerSettingsFile = settingsFile;
                        string dbName = String.Empty;
                        string sqlUserName = String.Empty;
                        string sqlPassword = String.Empty;
                        short sqlAuthentication = 0;
                        // The locals dbName, sqlUserName, sqlPassword and sqlAuthentication start
                        // empty or zero and are filled by reference for the current tenant. dbType
                        // is a field of the window, not a local, so the value read here stays on
                        // the window and picks the storage branch below. The SQL Server branch
                        // connects with the Valuestore Sql* values, not with these locals.
                        DatabaseSettings.GetSqlServerSettingsFromXML(sqlServerSettingsFile, ref sqlAuthentication, ref dbName, ref sqlUserName, ref sqlPassword, ref dbType, Valuestore.TenantName);

                        // Collected audit data can live in one of three stores, and only the store
                        // that matches dbType is opened. Each branch builds sqlTableList again
                        // from scratch. If that branch's connection does not open, the field keeps
                        // whatever list an earlier call left, and the count test further down sees
                        // that list.
                        if (dbType == (short)DBType.MDB)
                        {
                            SqlConnection conn = null;
                            OleDbConnection accessconn = null;
                            SQLiteConnection sqliteConn = null;
                            // Only the directory part of Valuestore.accessdblocation is kept. The
                            // audit database sits in an AuditDB subfolder of that directory.
                            string accessfilename = Path.GetDirectoryName(Valuestore.accessdblocation);
                            string dbtype = "GetAllValues2";
                            // The file name is built per tenant. With accessdblocation
                            // C:\Data\Suite.mdb and tenant name tenant1, the path is
                            // C:\Data\AuditDB\GetAllValues2_tenant1.mdb.
                            string dbpath = accessfilename + @"\" + "AuditDB" + @"\" + dbtype + "_" + Valuestore.TenantName + ".mdb";
                            // For a file store, the server, user, password and database arguments
                            // are empty. The connection comes back through one of three out
                            // parameters, so the code below checks the one that matches the
                            // requested store type.
                            if (Common.OpenSQLConnection(String.Empty, String.Empty, String.Empty, 0, String.Empty, out conn, out accessconn, out sqliteConn, (short)DBType.MDB, "CreateAuditReportTables", dbpath))
                            {
                                // The Access connection is checked for null and for the Open state
                                // before use, even after OpenSQLConnection returns true.
                                if (accessconn != null && accessconn.State == ConnectionState.Open)
                                {
                                    // Every table name in the Access file counts here. Unlike the
                                    // SQL Server query below, there is no filter on a Workload
                                    // column.
                                    List<String> alltablelist = Common.GetAllTableNamesinDB(conn, accessconn, sqliteConn, 0);
                                    // A new list is created on each call and filled one name at a
                                    // time. The field therefore never shares storage with the list
                                    // returned by the helper.
                                    sqlTableList = new List<string>();
                                    foreach (string s in alltablelist)
                                    {
                                        sqlTableList.Add(s);
                                    }
                                    
                                }
                            }
                        }

                        else if (dbType == (short)DBType.MSSQL)
                        {
                            // The three connection variables exist only as targets for the out
                            // parameters. Only conn is used in this branch.
                            SqlConnection conn = null;
                            OleDbConnection accessconn = null;
                            SQLiteConnection sqliteConn = null;
                            // The SQL Server database name is derived from the tenant name by
                            // Common.GetReportDataBaseName. The credentials come from Valuestore,
                            // not from the XML locals read above.
                            string database = Common.GetReportDataBaseName(Valuestore.TenantName, string.Empty);
                            // The two trailing empty strings take the place of the file name and
                            // path that the file-based stores pass. The requested type is MSSQL.
                            if (Common.OpenSQLConnection(Valuestore.SqlServerName, Valuestore.SqlUserName, Valuestore.SqlPassword, Valuestore.SqlAuthentication, database, out conn, out accessconn, out sqliteConn, (short)DBType.MSSQL, String.Empty, String.Empty))
                            {
                                // Rows are read only when a SqlConnection came back and is open.
                                // Otherwise sqlTableList is not touched in this branch.
                                if (conn != null && conn.State == ConnectionState.Open)
                                {
                                    // Only tables that have a column named Workload count as audit
                                    // tables here. INFORMATION_SCHEMA.COLUMNS has one row per
                                    // column, so each such table appears once per schema, sorted
                                    // by name.
                                    SqlCommand cmd = new SqlCommand("select TABLE_NAME from INFORMATION_SCHEMA.COLUMNS where COLUMN_NAME = 'Workload' order by TABLE_NAME", conn);
                                    rdr = cmd.ExecuteReader();
                                    // Disposing the command does not close the reader it returned.
                                    // The rows below are still read over the open connection.
                                    cmd.Dispose();
                                    sqlTableList = new List<String>();

                                    // rdr[0] is TABLE_NAME, the only column selected. For example,
                                    // if two tables, AuditExchange and AuditSharePoint, have a
                                    // Workload column, the list holds those two names and the
                                    // count test below passes.
                                    while (rdr.Read())
                                    {
                                        sqlTableList.Add(rdr[0].ToString());
                                    }
                                }
                            }

                        }
                        else
                        {
                            // Any dbType other than MDB or MSSQL is treated as SQLite, so an
                            // unrecognised stored value also reaches this branch.
                            SqlConnection conn = null;
                            OleDbConnection accessconn = null;
                            SQLiteConnection sqliteConn = null;

                            string accessfilename = Path.GetDirectoryName(Valuestore.accessdblocation);
                            string dbtype = "GetAllValues2";
                            // The folder and name follow the same rule as the Access store, with a
                            // .sqlite extension. For example:
                            // C:\Data\AuditDB\GetAllValues2_tenant1.sqlite.
                            string dbpath = accessfilename + @"\" + "AuditDB" + @"\" + dbtype + "_" + Valuestore.TenantName + ".sqlite";
                            // As with the Access store, the connection is requested with empty
                            // server values and comes back through sqliteConn.
                            if (Common.OpenSQLConnection(String.Empty, String.Empty, String.Empty, 0, String.Empty, out conn, out accessconn, out sqliteConn, (short)DBType.SQLITE, "CreateAuditReportTables", dbpath))
                            {
                                if (sqliteConn != null && sqliteConn.State == ConnectionState.Open)
                                {
                                    // Here the helper is told the store type explicitly, while the
                                    // Access branch passes 0.
                                    List<String> alltablelist = Common.GetAllTableNamesinDB(conn, accessconn, sqliteConn, (short)DBType.SQLITE);
                                    // ToList makes a copy, so the field does not share storage
                                    // with the helper's list.
                                    sqlTableList = alltablelist.ToList();

                                }
                            }
                        }


                        // Audit reports open only when at least one audit table was found.
                        // 'Configure Data Collector' and the AuditScheduleType feature go ahead
                        // even with zero tables, because they are how collection is set up and
                        // scheduled. Every other request with zero tables gets the warning in the
                        // else branch at the end.
                        if (sqlTableList.Count > 0 || txtBlockText == "Configure Data Collector" || FeatureType == "AuditScheduleType")
                        {
                            // If no network credential is stored for Valuestore.UserName, a login
                            // dialog titled with the report name is shown modally. Its outcome is
                            // not checked, so the flow continues after it closes either way.
                            if (!Common.CheckNetworkCredential(Valuestore.UserName))
                            {
                                ExchgSchedulerLogin exchgLogin = new ExchgSchedulerLogin(txtBlockText);
                                exchgLogin.Owner = this;
                                exchgLogin.ShowDialog();
                            }
                            // Two log lines record the chosen title and the number of audit tables
                            // found. The count is logged after any login dialog has closed.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MainUI-Cofigure Data-Collector", txtBlockText);
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MainUI-TableCount", new object[] { sqlTableList.Count });

                            // AuditSchedule1 opens the audit task manager in its own branch below.
                            // Every other audit report gets its TabContent built inside this
                            // block.
                            if (reportName != "AuditSchedule1")
                            {

                                // The two saved-query reports open AuditViewer with the flag set
                                // to true and their own name as the query name. The event query
                                // feature types open it with false and an empty name.
                                if (reportName == "AuditQuery2")
                                {
                                    string queryname = "AuditQuery2";
                                    TabContent = new Audit.AuditViewer(this, true, queryname);
                                }
                                else if (reportName == "AuditQuery2SP")
                                {
                                    string queryname = "AuditQuery2SP";
                                    TabContent = new Audit.AuditViewer(this, true, queryname);
                                }
                                else if(FeatureType== "event query" || FeatureType== "event querySP")
                                {
                                    TabContent = new Audit.AuditViewer(this, false,string.Empty);
                                }
                                else
                                {
                                   
                                    // result stays true unless a selection dialog reports
                                    // otherwise, and it decides whether a NamedReports control is
                                    // built. Every branch of the chain below sets popUp to true,
                                    // so NamedReports always gets true from this path.
                                    bool result = true;
                                    bool popUp = false;
                                    // Each 'top activities' style report first asks for a
                                    // selection in its own modal dialog. The dialog's dialogResult
                                    // field, read after ShowDialog returns, becomes result. The
                                    // events the user picked are left in a static
                                    // lstSelectedEvents list on the dialog class and are read
                                    // further down.
                                    if (reportName == "AuditFolder8" || reportName== "AuditFolder8SP")
                                    {
                                        popUp = true;
                                        Audit.EventUserSelection EventUserSelection = new Audit.EventUserSelection();
                                        EventUserSelection.Owner = this;
                                         EventUserSelection.ShowDialog();
                                        // dialogResult is a field of the dialog class, not WPF's
                                        // Window.DialogResult. It is read only after ShowDialog
                                        // has returned.
                                        result = EventUserSelection.dialogResult;
                                        
                                    }
                                    else if (reportName == "AuditFolder9" || reportName == "AuditFolder9SP")
                                    {

                                        popUp = true;
                                        Audit.TopFileActivities TopFileActivities = new Audit.TopFileActivities();
                                        TopFileActivities.Owner = this;
                                        TopFileActivities.ShowDialog();
                                        result = TopFileActivities.dialogResult;
                                    }
                                    else if (reportName == "AuditSite6"||reportName== "AuditSite6SP")
                                    {
                                        popUp = true; 
                                        Audit.TopSiteActivities TopSiteActivities = new Audit.TopSiteActivities();
                                        TopSiteActivities.Owner = this;
                                        TopSiteActivities.ShowDialog();
                                        result = TopSiteActivities.dialogResult;
                                    }
                                    else if (reportName == "Auditmailbox6")
                                    {
                                        popUp = true;
                                        Audit.TopMailboxActivities TopMailboxActivities = new Audit.TopMailboxActivities();
                                        TopMailboxActivities.Owner = this;
                                        TopMailboxActivities.ShowDialog();
                                        result = TopMailboxActivities.dialogResult;
                                    }
                                    else if (reportName == "AuditUser5")
                                    {
                                        popUp = true;
                                        Audit.TopUserActivities TopUserActivities = new Audit.TopUserActivities();
                                        TopUserActivities.Owner = this;
                                        TopUserActivities.ShowDialog();
                                        result = TopUserActivities.dialogResult;

                                    }

                                    else if (reportName == "AuditGroup3")
                                    {
                                        popUp = true;
                                        Audit.TopGroupActivities TopGroupActivities = new Audit.TopGroupActivities();
                                        TopGroupActivities.Owner = this;
                                        TopGroupActivities.ShowDialog();
                                        result = TopGroupActivities.dialogResult;

                                    }
                                    else if (reportName == "AuditRole3")
                                    {
                                        popUp = true;
                                        Audit.TopRoleActivities TopRoleActivities = new Audit.TopRoleActivities();
                                        TopRoleActivities.Owner = this;
                                        TopRoleActivities.ShowDialog();
                                        result = TopRoleActivities.dialogResult;
                                    }
                                    else if (reportName == "AuditUser6"|| reportName=="AuditUser8"|| reportName == "AuditUser9" || reportName== "AuditsiteAdministrationSP5" || reportName=="AuditsiteAdministration5" || reportName == "AuditsiteAdministrationSP6" || reportName=="AuditsiteAdministration7")
                                    {
                                        popUp = true;
                                        Audit.UserDateSelection UserDateSelection = new Audit.UserDateSelection(reportName);
                                        UserDateSelection.Owner = this;
                                        UserDateSelection.ShowDialog();
                                        result = UserDateSelection.dialogResult;
                                    }
                                    else if (reportName == "AuditUser7" || reportName == "AuditUser10")
                                    {
                                        popUp = true;
                                        result = true;
                                    }
                                    else if (reportName == "AuditSharing6" || reportName == "AuditSharing6SP")
                                    {
                                        popUp = true;
                                        Audit.SharingAccessActivities SharingAccessActivities = new Audit.SharingAccessActivities();
                                        SharingAccessActivities.Owner = this;
                                        SharingAccessActivities.ShowDialog();
                                        result = SharingAccessActivities.dialogResult;
                                    }
                                    else if (reportName == "AuditsiteAdministrationSP4" || reportName == "AuditsiteAdministration4")
                                    {
                                        popUp = true;
                                        result = true;
                                    }
                                    else
                                    {
                                        // Any other audit report name falls through to a generic
                                        // UserSelection dialog built with reportName. A new audit
                                        // report gets this dialog unless a branch is added above.
                                        popUp = true;
                                        Audit.UserSelection UserSelection = new Audit.UserSelection(reportName);
                                        UserSelection.Owner = this;
                                        UserSelection.ShowDialog();
                                        result = UserSelection.dialogResult;
                                    }
                                    // If the user cancels a selection dialog, result is false and
                                    // no NamedReports control is built or loaded.
                                    if (result)
                                    {
                                        // NamedReports is set up through properties before it
                                        // loads. The category comes from FeatureType and the
                                        // report name from reportName.
                                        Audit.NamedReports TabControl = new Audit.NamedReports(popUp);
                                        TabControl.SelectedNamedReportCategory = FeatureType;

                                        TabControl.SelectedNameReportName = reportName;
                                        // The selected events are read from the same dialog class
                                        // that was shown above for this report. Because
                                        // lstSelectedEvents is static, the read must follow
                                        // ShowDialog. Reports with no branch here, such as the
                                        // UserSelection and UserDateSelection ones, leave
                                        // FileSelectedEvents unset.
                                        if (reportName == "AuditFolder8" || reportName == "AuditFolder8SP")
                                        {
                                            TabControl.FileSelectedEvents = Audit.EventUserSelection.lstSelectedEvents;

                                        }
                                        else if (reportName == "AuditFolder9" || reportName == "AuditFolder9SP")
                                        {
                                            TabControl.FileSelectedEvents = Audit.TopFileActivities.lstSelectedEvents;
                                        }
                                        else if (reportName == "AuditSite6" || reportName == "AuditSite6SP")
                                        {
                                            TabControl.FileSelectedEvents = Audit.TopSiteActivities.lstSelectedEvents;
                                        }
                                        else if (reportName == "Auditmailbox6")
                                        {
                                            TabControl.FileSelectedEvents = Audit.TopMailboxActivities.lstSelectedEvents;
                                        }
                                        else if (reportName == "AuditUser5")
                                        {
                                            TabControl.FileSelectedEvents = Audit.TopUserActivities.lstSelectedEvents;
                                        }

                                        else if (reportName == "AuditGroup3")
                                        {
                                            TabControl.FileSelectedEvents = Audit.TopGroupActivities.lstSelectedEvents;
                                        }

                                        else if (reportName == "AuditRole3")
                                        {
                                            TabControl.FileSelectedEvents = Audit.TopRoleActivities.lstSelectedEvents;
                                        }
                                        else if (reportName == "AuditSharing6" || reportName == "AuditSharing6SP")
                                        {
                                            TabControl.FileSelectedEvents = Audit.SharingAccessActivities.lstSelectedEvents;                                            
                                        }

                                        TabContent = TabControl;
                                        // LoadContent is called last, after the category, the name
                                        // and any selected events are set. Calling it earlier
                                        // would load without them.
                                        TabControl.LoadContent();

                                    }
                                }


                                // Configure Data Collector never gets a tab in the audit path.
                                // Every other audit title gets one built from TabContent.
                                if (txtBlockText != "Configure Data Collector")
                                {
                                    TabItem tbitem = new TabItem();
                                    // Tag keeps the title as passed in, before underscores are
                                    // removed below, because strings are immutable. Code that
                                    // reads Tag sees the original text.
                                    tbitem.Tag = txtBlockText;
                                    StackPanel st_panel = new StackPanel();

                                    st_panel.Background = Brushes.Transparent;
                                    // The panel and the close button are both wired to the
                                    // window's MouseEnter and MouseLeave handlers. The button
                                    // starts hidden.
                                    st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    TextBlock txtblock = new TextBlock();
                                    // closebutton is handed this window through its constructor.
                                    UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                    clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    clsbtn.Visibility = Visibility.Hidden;
                                    try
                                    {
                                        // Underscores are removed from the title, so
                                        // 'Audit_Report' becomes 'AuditReport'. A null title
                                        // throws here, and the catch below logs it without adding
                                        // a tab.
                                        if (txtBlockText.Contains("_"))
                                        {
                                            txtBlockText = txtBlockText.Replace("_", "");
                                        }
                                        // The text block gets two trailing spaces and the header,
                                        // set further down, gets eight. For example, 'Top Users'
                                        // gives a header of 'Top Users' followed by eight spaces.
                                        txtblock.Text = txtBlockText + "  ";
                                        // TextBlockTitle is looked up in this window's own
                                        // Resources. The cast throws if that key holds something
                                        // other than a Style.
                                        txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                        st_panel.Orientation = Orientation.Horizontal;
                                        st_panel.Children.Add(txtblock);
                                        st_panel.Children.Add(clsbtn);

                                        // Name is the header with its spaces removed, so 'Mailbox
                                        // Size Report' becomes 'MailboxSizeReport'. WPF accepts
                                        // only valid identifier names, so a header with characters
                                        // such as '-' or '(' makes this setter throw. The catch
                                        // then logs it and no tab is added.
                                        tbitem.Name = strReportHeader.Replace(" ", "");
                                        tbitem.Visibility = System.Windows.Visibility.Visible;
                                        // IsSelected is set before insertion, so the new tab is
                                        // the selected one as soon as it is in the control.
                                        tbitem.IsSelected = true;
                                        tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                        tbitem.Header = txtBlockText + "        ";
                                        // TabContent is whichever control the branches above
                                        // assigned, which can be an AuditViewer or a loaded
                                        // NamedReports.
                                        tbitem.Content = TabContent;
                                        tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                        tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                        tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                        tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                        // Inserting at index 0 puts the newest tab first. Opening
                                        // the same report twice gives two tabs, because nothing
                                        // here looks for an existing one.
                                        target.Items.Insert(0, tbitem);
                                    }
                                    catch (Exception err)
                                    {
                                        // Errors while building the tab are logged with the
                                        // message only and swallowed. The target simply gets no
                                        // new tab.
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "addnewtabitem", err.Message);
                                    }
                                }
                            }
                            else if (reportName == "AuditSchedule1")
                            {
                                // The schedule manager asks for stored network credentials in the
                                // same way, with a fixed dialog title.
                                if (!Common.CheckNetworkCredential(Valuestore.UserName))
                                {
                                    ExchgSchedulerLogin exchgLogin = new ExchgSchedulerLogin("Audit Schedule Login");
                                    exchgLogin.Owner = this;
                                    exchgLogin.ShowDialog();
                                }
                                // AuditTaskManager is created outside the inner try, so a failure
                                // in its constructor reaches only the outer handler at the end of
                                // the method.
                                Audit.AuditTaskManager objAuditTaskManager = new Audit.AuditTaskManager();
                                TabItem tbitem = new TabItem();
                                tbitem.Tag = txtBlockText;
                                StackPanel st_panel = new StackPanel();

                                st_panel.Background = Brushes.Transparent;
                                st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                TextBlock txtblock = new TextBlock();
                                UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                clsbtn.Visibility = Visibility.Hidden;
                                try
                                {
                                    if (txtBlockText.Contains("_"))
                                    {
                                        txtBlockText = txtBlockText.Replace("_", "");
                                    }
                                    txtblock.Text = txtBlockText + "  ";
                                    txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                    st_panel.Orientation = Orientation.Horizontal;
                                    st_panel.Children.Add(txtblock);
                                    st_panel.Children.Add(clsbtn);

                                    // The schedule tab follows the same naming rule as the report
                                    // tabs, so its header also needs to be a valid element name
                                    // once its spaces are removed.
                                    tbitem.Name = strReportHeader.Replace(" ", "");
                                    tbitem.Visibility = System.Windows.Visibility.Visible;
                                    tbitem.IsSelected = true;
                                    tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                    tbitem.Header = txtBlockText + "        ";
                                    // The task manager is the tab's content directly, and no load
                                    // call follows.
                                    tbitem.Content = objAuditTaskManager;
                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    target.Items.Insert(0, tbitem);
                                }
                                catch (Exception err)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "addnewtabitem", err.Message);
                                }
                            }
                        }
                        else
                        {
                            // This is reached when no audit table exists and the request is
                            // neither the collector nor the schedule. The user is pointed to
                            // Configure Data Collector, and nothing else happens.
                            MessageBox.Show("Data collection has not been performed yet. Click 'Configure Data Collector' to collect audit data for your tenant. Launch the report again after data collection is complete.", "Configure Data Collector", MessageBoxButton.OK, MessageBoxImage.Warning);

                        }
                    }
                }
                else
                {
                    // Mail traffic log reports have their own gate. 'Configure Data Collector'
                    // opens the collector form. Any other title first checks that collection has
                    // run, then asks for mailboxes or groups.
                    if (FeatureType == "trafficlogs")
                    {

                        if (txtBlockText == "Configure Data Collector")
                        {
                            // The collector needs a stored network credential too, and the login
                            // dialog's outcome is not checked.
                            if (!Common.CheckNetworkCredential(Valuestore.UserName))
                            {
                                ExchgSchedulerLogin exchgLogin = new ExchgSchedulerLogin(txtBlockText);
                                exchgLogin.Owner = this;
                                exchgLogin.ShowDialog();
                            }
                            // FrmDataCollector is shown modally with no owner set. ClearSelection
                            // runs once it closes.
                            Mail_Analytics.Traffic_Logs.FrmDataCollector frmCollector = new Mail_Analytics.Traffic_Logs.FrmDataCollector();
                            frmCollector.ShowDialog();

                            ClearSelection();
                        }
                        else
                        {
                            // CheckCollectorConfigured plays the role that the audit table count
                            // plays above. Without collected traffic data, the user gets an
                            // information message and the selection is cleared.
                            if (CheckCollectorConfigured())
                            {


                                // The selection dialog gets the title, reportName and category,
                                // and the three trailing nulls are passed as they are. Its owner
                                // is the window that hosts this control.
                                MailboxAndGroupSelection Dlg = new MailboxAndGroupSelection(txtBlockText, reportName, category, null, null, null);
                                Dlg.Owner = Window.GetWindow(this);
                                Dlg.ShowDialog();
                                // A tab is built only when at least one user or group was chosen
                                // and the dialog returned true. Failing either test clears the
                                // selection. The count is read first, so TrafficUserCollection has
                                // to be non-null after the dialog closes.
                                if (Dlg.TrafficUserCollection.Count > 0)
                                {
                                    if (Dlg.DialogResult == true)
                                    {
                                        // The tab shell is built only after the dialog has been
                                        // accepted, so a cancelled selection creates no TabItem at
                                        // all.
                                        TabItem tbitem = new TabItem();
                                        tbitem.Tag = txtBlockText;
                                        StackPanel st_panel = new StackPanel();

                                        st_panel.Background = Brushes.Transparent;
                                        st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                        st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                        TextBlock txtblock = new TextBlock();
                                        UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                        clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                        clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                        clsbtn.Visibility = Visibility.Hidden;
                                        try
                                        {
                                            if (txtBlockText.Contains("_"))
                                            {
                                                txtBlockText = txtBlockText.Replace("_", "");
                                            }
                                            txtblock.Text = txtBlockText + "  ";
                                            txtblock.Style = (Style)Resources["TextBlockTitle"];
                                            st_panel.Orientation = Orientation.Horizontal;
                                            st_panel.Children.Add(txtblock);
                                            st_panel.Children.Add(clsbtn);
                                            tbitem.Name = strReportHeader.Replace(" ", "");
                                            tbitem.Visibility = System.Windows.Visibility.Visible;
                                            tbitem.IsSelected = true;
                                            tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                            tbitem.Header = txtBlockText + "        ";
                                            // The two trailing spaces on the text block are
                                            // dropped again here, while the header keeps its
                                            // eight.
                                            txtblock.Text = txtBlockText;
                                            // TrafficlogReportDisplay takes the selection, the
                                            // summarize flag and the summarize option straight
                                            // from the dialog, so it must be built after
                                            // ShowDialog has returned.
                                            TrafficlogReportDisplay TrafficlogReports = new TrafficlogReportDisplay(reportName, txtBlockText, Dlg.TrafficUserCollection, Dlg.SummarizeChecked, Dlg.SummarizeOption);
                                            tbitem.Content = TrafficlogReports;
                                            tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                            tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                            tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                            tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                            target.Items.Insert(0, tbitem);
                                        }
                                        catch (Exception err)
                                        {
                                            // Errors here are logged under ModuleName rather than
                                            // a fixed module string.
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AddNewTabItem", err.Message);
                                        }
                                    }
                                    else
                                    {
                                        ClearSelection();
                                    }
                                }
                                else
                                {
                                    ClearSelection();
                                }
                            }
                            else
                            {
                                // Without collected traffic data, no selection dialog is shown.
                                // The message is informational, and the selection is cleared.
                                MessageBox.Show("Data collection has not been performed yet. Click 'Configure Data Collector' to collect mail traffic data for your tenant. Launch the report again after data collection is complete.", "Traffic Reports", MessageBoxButton.OK, MessageBoxImage.Information);
                                ClearSelection();
                            }

                        }
                    }
                    else if (FeatureType == "sharepoint schedule" && txtBlockText == "New Task")
                    {
                        //new taks only
                        TaskScheduler TScheduler = new TaskScheduler(SPOnlineReporter.UserControls.ReportViewer.SiteUrlTextBox, SPOnlineReporter.UserControls.ReportViewer.UsernameTextBox, SPOnlineReporter.UserControls.ReportViewer.PasswordTextBox, SPOnlineReporter.UserControls.ReportViewer.AuthenticationComboBox, false, "", "");
                        // TaskScheduler is built from the static site URL, user name, password and
                        // authentication fields of SPOnlineReporter's ReportViewer, so it sees
                        // whatever SharePoint settings were last stored there. The false flag and
                        // the two empty strings are passed as they are. Only New Task is handled
                        // in this branch. Manage Tasks under the same feature type falls through
                        // to the credential-checked default branch at the end.
                        TScheduler.ShowDialog();
                        ClearSelection();
                    }
                    else if (FeatureType == "manager" || FeatureType == "Exchangemanager"||FeatureType == "sharepointonedrive"|| FeatureType == "extsharingsite" || FeatureType == "SharepointOneDriveReport"
                        || FeatureType == "SharepointExternalSharing")
                    {
                        #region License Management Logic

                        // This group is dispatched on the visible title alone, so a title listed
                        // here behaves the same under any of the six feature types. Errors that no
                        // inner catch handles are logged under btnManageLicenses_Click. That
                        // includes controls constructed before an inner try.
                        try
                        {
                            if (txtBlockText == "Manage Licenses")
                            {
                                if (CheckCredValues())
                                {
                                    // The license manager is a Windows Forms dialog, shown modally
                                    // and centred on the screen, with no WPF owner.
                                    System.Windows.Forms.Form frmLicensemanager = new LicenseManager.frmLicenses();
                                    frmLicensemanager.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                                    frmLicensemanager.ShowDialog();
                                    ClearSelection();
                                }

                            }
                            else if (txtBlockText == "Manage Licenses using Rules")
                            {
                                if (CheckCredValues())
                                {
                                    // The rule-based manager opens with false as its first
                                    // argument here and true for the Advanced entry below. The
                                    // second argument is false in both.
                                    Window mainwindow_ = new ManagerbyRules.MainWindow(false, false);
                                    mainwindow_.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    mainwindow_.Owner = this;
                                    // isEditMode and scheduleTaskName are static, so they are
                                    // reset before each showing. Otherwise values left by another
                                    // use of that window would carry over into this one.
                                    ManagerbyRules.MainWindow.isEditMode = false;
                                    ManagerbyRules.MainWindow.scheduleTaskName = "";
                                    mainwindow_.ShowDialog();
                                    ClearSelection();
                                }

                            }
                            else if (txtBlockText == "Manage Licenses using Rules - Advanced")
                            {
                                if (CheckCredValues())
                                {
                                    // The Advanced entry differs only in the first constructor
                                    // argument. The static reset and the ClearSelection call after
                                    // closing are the same.
                                    Window mainwindow_ = new ManagerbyRules.MainWindow(true, false);
                                    mainwindow_.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                    mainwindow_.Owner = this;
                                    ManagerbyRules.MainWindow.isEditMode = false;
                                    ManagerbyRules.MainWindow.scheduleTaskName = "";
                                    mainwindow_.ShowDialog();
                                    ClearSelection();
                                }

                            }
                            #endregion

                            #region Other Report Dlg logics
                            else
                            {
                                // These nine reports each get a tab around a report control that
                                // is loaded with ExchgLoadContent. Each report is gated either on
                                // the general credentials or on the OneDrive context.
                                if (txtBlockText == "Security Impact Report for Users" || txtBlockText == "OneDrive User Permissions" || txtBlockText == "OneDrive Non-Owner Permissions" || txtBlockText == "Site Collection Administrator Access" || txtBlockText == "OneDrive Permissions" || txtBlockText == "Non-Owner Mailbox Access"
                                    || txtBlockText == "Shared Mailbox Access" || txtBlockText == "OneDrive Provisioned Users" || txtBlockText == "OneDrive Non-provisioned Users")
                                {
                                    // The tab shell and its title text are prepared before the
                                    // gate for the chosen report is tested.
                                    TabItem tbitem = new TabItem();
                                    tbitem.Tag = txtBlockText;
                                    StackPanel st_panel = new StackPanel();

                                    st_panel.Background = Brushes.Transparent;
                                    st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    TextBlock txtblock = new TextBlock();
                                    UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                    clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    clsbtn.Visibility = Visibility.Hidden;
                                    try
                                    {
                                        if (txtBlockText.Contains("_"))
                                        {
                                            txtBlockText = txtBlockText.Replace("_", "");
                                        }
                                        txtblock.Text = txtBlockText + "  ";
                                        txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                        st_panel.Orientation = Orientation.Horizontal;
                                        st_panel.Children.Add(txtblock);
                                        st_panel.Children.Add(clsbtn);
                                        tbitem.Name = strReportHeader.Replace(" ", "");
                                        tbitem.Visibility = System.Windows.Visibility.Visible;
                                        tbitem.IsSelected = true;
                                        tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                        tbitem.Header = txtBlockText + "        ";
                                        txtblock.Text = txtBlockText;
                                        // Security Impact needs only the general credentials.
                                        // ExchgLoadContent runs after the control has become the
                                        // tab's content, and totalGrid is shown after loading.
                                        if (txtBlockText == "Security Impact Report for Users")
                                        {
                                            if (CheckCredValues())
                                            {
                                                ManagerUsersReport oManage = new ManagerUsersReport(category, reportName, txtBlockText);
                                                tbitem.Content = oManage;
                                                oManage.ExchgLoadContent();
                                                oManage.totalGrid.Visibility = Visibility.Visible;
                                            }
                                        }
                                        else if (txtBlockText == "OneDrive User Permissions" || txtBlockText == "OneDrive Non-Owner Permissions")
                                        {
                                            // The OneDrive permission reports need the static
                                            // SharePoint context on ManagerUsersReport. When it
                                            // exists, the OneDrive tenant name and admin user name
                                            // are copied into Valuestore before loading. Those
                                            // values replace the tenant and user that the rest of
                                            // the application reads on later requests.
                                            if (ManagerUsersReport.context!= null)
                                            {
                                                ManagerUsersReport oManage = new ManagerUsersReport(category, reportName, txtBlockText);
                                                Valuestore.TenantName = ManagerUsersReport.ODTenantName;
                                                Valuestore.UserName = ManagerUsersReport.UsernameTextBox;
                                                tbitem.Content = oManage;
                                                oManage.ExchgLoadContent();
                                                oManage.totalGrid.Visibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                // Without a context, only this warning is shown.
                                                MessageBox.Show("This feature requires OneDrive Settings to proceed. Click Settings and SharePoint Settings to provide admin URL and credentials to view the report.", "SharePoint Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }
                                        else if (txtBlockText == "Site Collection Administrator Access" || txtBlockText == "OneDrive Permissions")
                                        {
                                            if (ManagerUsersReport.context != null)
                                            {
                                                // Site collection administrator access and OneDrive
                                                // permissions use OneDriveAdminPermissions. They
                                                // have the same context gate and the same overwrite
                                                // of Valuestore.TenantName and UserName.
                                                OneDriveAdminPermissions oManage = new OneDriveAdminPermissions(category, reportName, txtBlockText);
                                                Valuestore.TenantName = ManagerUsersReport.ODTenantName;
                                                Valuestore.UserName = ManagerUsersReport.UsernameTextBox;
                                                tbitem.Content = oManage;
                                                oManage.ExchgLoadContent();
                                                oManage.totalGrid.Visibility = Visibility.Visible;
                                            }
                                            else
                                            {
                                                MessageBox.Show("This feature requires OneDrive Settings to proceed. Click Settings and SharePoint Settings to provide admin URL and credentials to view the report.", "SharePoint Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }
                                        else if (txtBlockText == "Non-Owner Mailbox Access" || txtBlockText == "Shared Mailbox Access")
                                        {
                                            // Non-owner and shared mailbox access share the
                                            // NonOwnerAccess control, and the title passed in
                                            // tells them apart.
                                            if (CheckCredValues())
                                            {
                                                NonOwnerAccess oManage = new NonOwnerAccess(category, reportName, txtBlockText);
                                                tbitem.Content = oManage;
                                                oManage.ExchgLoadContent();
                                                oManage.totalGrid.Visibility = Visibility.Visible;
                                            }
                                        }
                                       else if (txtBlockText == "OneDrive Provisioned Users" || txtBlockText == "OneDrive Non-provisioned Users")
                                        {
                                            // The OneDrive provisioned and non-provisioned lists
                                            // use the same NonOwnerAccess control, told apart by
                                            // their titles. They are gated on the general
                                            // credentials, not on the SharePoint context.
                                            if (CheckCredValues())
                                            {
                                                NonOwnerAccess oManage = new NonOwnerAccess(category, reportName, txtBlockText);
                                                tbitem.Content = oManage;
                                                oManage.ExchgLoadContent();
                                                oManage.totalGrid.Visibility = Visibility.Visible;
                                            }
                                        }
                                        tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                        tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                        tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                        tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                        // The tab is added at the front after the alignment is
                                        // set, for whichever of the nine reports was chosen.
                                        target.Items.Insert(0, tbitem);
                                    }
                                    catch (Exception err)
                                    {
                                        // Errors in this group are logged under the
                                        // 'connectionitems' label.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindowxaml", "connectionitems", err.Message);
                                    }
                                }
                                #region grdOnedriveBreakDown
                                else if (txtBlockText == "Top OneDrive Users" || txtBlockText == "OneDrive Storage" || txtBlockText == "Inactive OneDrive Users")
                                {
                                   

                                    // OneDrive breakdown charts are gated on a non-empty
                                    // ManagerUsersReport.SiteUrlTextBox. Unlike the group above,
                                    // each branch inserts its own tab, so a failed gate adds none.
                                    TabItem tbitem = new TabItem();
                                    tbitem.Tag = txtBlockText;

                                    StackPanel st_panel = new StackPanel();



                                    TextBlock txtblock = new TextBlock();
                                    UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                    clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    clsbtn.Visibility = Visibility.Hidden;
                                    try
                                    {
                                        if (txtBlockText.Contains("_"))
                                        {
                                            txtBlockText = txtBlockText.Replace("_", "");
                                        }
                                        txtblock.Text = txtBlockText + "  ";
                                        txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                        st_panel.Orientation = Orientation.Horizontal;
                                        st_panel.Children.Add(txtblock);
                                        st_panel.Children.Add(clsbtn);
                                        tbitem.Name = strReportHeader.Replace(" ", "");
                                        tbitem.Visibility = System.Windows.Visibility.Visible;
                                        tbitem.IsSelected = true;
                                        tbitem.Header = txtBlockText + "        ";
                                        // Top OneDrive Users needs no selection step, and the
                                        // chart is added as soon as the site URL check passes.
                                        if (txtBlockText == "Top OneDrive Users")
                                        {
                                            if (!string.IsNullOrEmpty(ManagerUsersReport.SiteUrlTextBox))
                                            {
                                                // ChartingReportOne is built with a fixed chart key.
                                                // The other charts in this method use
                                                // ChartingReportFour with keys of their own.
                                                ChartingReportOne oCharting = new ChartingReportOne("TopOneDriveUsers");
                                                tbitem.Content = oCharting;
                                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                target.Items.Insert(0, tbitem);
                                            }
                                            else
                                            {
                                                MessageBox.Show("This feature requires OneDrive Settings to proceed. Click Settings and SharePoint Settings to provide admin URL and credentials to view the report.", "SharePoint Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }
                                        else if (txtBlockText == "OneDrive Storage")
                                        {
                                            if (!string.IsNullOrEmpty(ManagerUsersReport.SiteUrlTextBox))
                                            {
                                                // OneDrive Storage first asks for users in a
                                                // UserPickerMain with Reports set to 5. The picker
                                                // is owned by the application's main window and
                                                // given the stored user name and password. The chart
                                                // tab is added only if at least one recipient was
                                                // picked, so cancelling adds nothing.
                                                UserPickerMain userPicker = new UserPickerMain(true);
                                                userPicker.Reports = 5;
                                                // EnableVisualStyles is called each time, before the
                                                // picker is shown.
                                                System.Windows.Forms.Application.EnableVisualStyles();
                                                userPicker.Owner = System.Windows.Application.Current.MainWindow;
                                                userPicker.UserName = Valuestore.UserName;
                                                userPicker.Password = Valuestore.Password;
                                                userPicker.ShowDialog();
                                                if (userPicker.Recipientcollection != null && userPicker.Recipientcollection.Count > 0)
                                                {

                                                    ChartingReportFour oCharting = new ChartingReportFour("OneDriveStorage");
                                                    tbitem.Content = oCharting;
                                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    target.Items.Insert(0, tbitem);
                                                }
                                            }
                                            else
                                            {
                                                MessageBox.Show("This feature requires OneDrive Settings to proceed. Click Settings and SharePoint Settings to provide admin URL and credentials to view the report.", "SharePoint Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }
                                        else if (txtBlockText == "Inactive OneDrive Users")
                                        {
                                            if (!string.IsNullOrEmpty(ManagerUsersReport.SiteUrlTextBox))
                                            {
                                                // The inactive users chart uses ChartingReportFour
                                                // with its own key and no selection step.
                                                ChartingReportFour oCharting = new ChartingReportFour("InactiveOneDrive");
                                                tbitem.Content = oCharting;
                                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                target.Items.Insert(0, tbitem);
                                            }
                                            else 
                                            {
                                                MessageBox.Show("This feature requires OneDrive Settings to proceed. Click Settings and SharePoint Settings to provide admin URL and credentials to view the report.", "SharePoint Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }

                                    }
                                    catch (Exception err)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindowxaml", "connectionitems", err.Message);
                                    }
                                }
                                #endregion
                                #region grdExternalSharing
                                else if (txtBlockText == "Sites Configured for External Sharing" || txtBlockText == "List of Externally Shared Sites" || txtBlockText == "List of Externally Shared Lists" ||
                                    txtBlockText == "External Users having access for Specific Sites" || txtBlockText == "External Users having access for Specific Lists" ||
                                txtBlockText == "List of Externally Shared List Items" || txtBlockText == "List of External Users" || txtBlockText == "Externally Shared Sites and Lists for Specific Users")
                                {
                                    // External sharing reports: all except List of External Users
                                    // require a non-empty Valuestore.PersonalURL. Each one passes
                                    // a numeric first argument to SitePermissionUsrCtrl, along
                                    // with a selection dictionary and an option string.
                                    TabItem tbitem = new TabItem();
                                    tbitem.Tag = txtBlockText;

                                    StackPanel st_panel = new StackPanel();



                                    TextBlock txtblock = new TextBlock();
                                    UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                    clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    clsbtn.Visibility = Visibility.Hidden;
                                    try
                                    {
                                        if (txtBlockText.Contains("_"))
                                        {
                                            txtBlockText = txtBlockText.Replace("_", "");
                                        }
                                        txtblock.Text = txtBlockText + "  ";
                                        txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                        st_panel.Orientation = Orientation.Horizontal;
                                        st_panel.Children.Add(txtblock);
                                        st_panel.Children.Add(clsbtn);
                                        tbitem.Name = strReportHeader.Replace(" ", "");
                                        tbitem.Visibility = System.Windows.Visibility.Visible;
                                        tbitem.IsSelected = true;
                                        tbitem.Header = txtBlockText + "        ";
                                        // Sites Configured for External Sharing is a chart with
                                        // the key SiteCollSettings and no selection step.
                                        if (txtBlockText == "Sites Configured for External Sharing")
                                        {
                                            if (!string.IsNullOrEmpty(Valuestore.PersonalURL))
                                            {

                                                ChartingReportFour oCharting = new ChartingReportFour("SiteCollSettings");
                                                tbitem.Content = oCharting;
                                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                target.Items.Insert(0, tbitem);
                                            }
                                            else
                                            {
                                                MessageBox.Show("This module requires SharePoint Settings to proceed. Click Settings and click SharePoint Online Settings to provide SharePoint admin center URL and credentials to view the report.", "SharePoint Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }
                                        else if (txtBlockText == "External Users having access for Specific Sites")
                                        {
                                            if (!string.IsNullOrEmpty(Valuestore.PersonalURL))
                                            {

                                                // The site picker opens in Sites mode, with its
                                                // labels set before it is shown. Its bool? result
                                                // picks the outcome. True builds the report with
                                                // argument 1 and the chosen sites. Otherwise, if
                                                // strDlgReslt is empty, the report is built with
                                                // argument 7 and an empty dictionary. Any other case
                                                // adds no tab.
                                                SiteListPicker userlistPicker = new SiteListPicker("Sites");
                                                userlistPicker.lblHeader.Content = "Select Site";
                                                userlistPicker.lblHeaderMessage.Content = "Select site(s) to check permissions assigned for the external users";
                                                userlistPicker.Owner = Application.Current.MainWindow;
                                                // The picker is owned by the application's main
                                                // window rather than by this window.
                                                bool? userlistResult = userlistPicker.ShowDialog();

                                                if (userlistResult == true)
                                                {
                                                    // call report

                                                    SitePermissionUsrCtrl oSitePermissionReport = new SitePermissionUsrCtrl(1, userlistPicker.dicUserSelection, string.Empty);
                                                    tbitem.Content = oSitePermissionReport;
                                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    target.Items.Insert(0, tbitem);
                                                }
                                                else if (string.IsNullOrEmpty(userlistPicker.strDlgReslt))
                                                {
                                                    SitePermissionUsrCtrl oSitePermissionReport = new SitePermissionUsrCtrl(7, new Dictionary<string, string>(), string.Empty);
                                                    tbitem.Content = oSitePermissionReport;
                                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    target.Items.Insert(0, tbitem);
                                                }
                                            }
                                            else
                                            {
                                                MessageBox.Show("This module requires SharePoint Settings to proceed. Click Settings and click SharePoint Online Settings to provide SharePoint admin center URL and credentials to view the report.", "SharePoint Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }
                                        else if (txtBlockText == "External Users having access for Specific Lists")
                                        {
                                            if (!string.IsNullOrEmpty(Valuestore.PersonalURL))
                                            {
                                                // Lists mode works like the site picker, but it
                                                // passes argument 2 with the chosen lists. The
                                                // fallback is again argument 7 with an empty
                                                // dictionary when strDlgReslt is empty.
                                                SiteListPicker listPicker = new SiteListPicker("Lists");
                                                listPicker.lblHeader.Content = "Select List";
                                                listPicker.lblHeaderMessage.Content = "Select List(s) to check permissions assigned for the external users";
                                                listPicker.Owner = Application.Current.MainWindow;
                                                bool? listResult = listPicker.ShowDialog();

                                                if (listResult == true)
                                                {

                                                    // call report

                                                    SitePermissionUsrCtrl oSitePermissionReport = new SitePermissionUsrCtrl(2, listPicker.dicUserSelection, string.Empty);
                                                    tbitem.Content = oSitePermissionReport;
                                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    target.Items.Insert(0, tbitem);
                                                }

                                                else if (string.IsNullOrEmpty(listPicker.strDlgReslt))
                                                {
                                                    SitePermissionUsrCtrl oSitePermissionReport = new SitePermissionUsrCtrl(7, new Dictionary<string, string>(), string.Empty);
                                                    tbitem.Content = oSitePermissionReport;
                                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    target.Items.Insert(0, tbitem);
                                                }
                                            }
                                            else
                                            {
                                                MessageBox.Show("This module requires SharePoint Settings to proceed. Click Settings and click SharePoint Online Settings to provide SharePoint admin center URL, and credentials to view the report.", "SharePoint Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }
                                        else if (txtBlockText == "Externally Shared Sites and Lists for Specific Users")
                                        {
                                            if (!string.IsNullOrEmpty(Valuestore.PersonalURL))
                                            {
                                                // The user-and-site picker supplies a dictionary of
                                                // choices and an option string. Only a true result
                                                // adds a tab, with argument 6. False or null adds
                                                // nothing.
                                                UserSitePicker usersitePicker = new UserSitePicker();
                                                usersitePicker.Owner = Application.Current.MainWindow;
                                                bool? Result = usersitePicker.ShowDialog();
                                                if (Result == true)
                                                {
                                                   // call report

                                                    SitePermissionUsrCtrl oSitePermissionReport = new SitePermissionUsrCtrl(6, usersitePicker.dicUserChoices, usersitePicker.strOption);
                                                    tbitem.Content = oSitePermissionReport;
                                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    target.Items.Insert(0, tbitem);
                                                }
                                            }
                                            else
                                            {
                                                MessageBox.Show("This module requires SharePoint Settings to proceed. Click Settings and click SharePoint Online Settings to provide SharePoint admin center URL and credentials to view the report.", "SharePoint Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }
                                        else if (txtBlockText == "List of Externally Shared Sites")
                                        {
                                            if (!string.IsNullOrEmpty(Valuestore.PersonalURL))
                                            {
                                                // Externally shared sites need no selection, so they
                                                // pass argument 3 with an empty dictionary.
                                                Dictionary<string, string> sitelstSelection = new Dictionary<string, string>();
                                                SitePermissionUsrCtrl oSitePermissionReport = new SitePermissionUsrCtrl(3, sitelstSelection, string.Empty);
                                                tbitem.Content = oSitePermissionReport;
                                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                target.Items.Insert(0, tbitem);
                                            }
                                            else
                                            {
                                                MessageBox.Show("This module requires SharePoint Settings to proceed. Click Settings and click SharePoint Online Settings to provide SharePoint admin center URL and credentials to view the report.", "SharePoint Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }
                                        else if (txtBlockText == "List of Externally Shared Lists")
                                        {
                                            if (!string.IsNullOrEmpty(Valuestore.PersonalURL))
                                            {
                                                // Externally shared lists likewise pass argument 4
                                                // with an empty dictionary.
                                                Dictionary<string, string> listSelection = new Dictionary<string, string>();
                                                SitePermissionUsrCtrl oSitePermissionReport = new SitePermissionUsrCtrl(4, listSelection, string.Empty);
                                                tbitem.Content = oSitePermissionReport;
                                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                target.Items.Insert(0, tbitem);
                                            }
                                            else
                                            {
                                                MessageBox.Show("This module requires SharePoint Settings to proceed. Click Settings and click SharePoint Online Settings to provide SharePoint admin center URL and credentials to view the report.", "SharePoint Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }
                                        else if (txtBlockText == "List of Externally Shared List Items")
                                        {
                                            if (!string.IsNullOrEmpty(Valuestore.PersonalURL))
                                            {
                                                // List items mode leaves the picker's labels at
                                                // their defaults. Here the fallback depends on a
                                                // null result, not on strDlgReslt. True gives
                                                // argument 5 with the selection, null gives argument
                                                // 7 with an empty dictionary, and false adds no tab.
                                                SiteListPicker listPicker = new SiteListPicker("ListItems");
                                                listPicker.Owner = Application.Current.MainWindow;
                                                bool? listItemResult = listPicker.ShowDialog();

                                                if (listItemResult == true)
                                                {
                                                    
                                                    // call report

                                                    SitePermissionUsrCtrl oSitePermissionReport = new SitePermissionUsrCtrl(5, listPicker.dicUserSelection, string.Empty);
                                                    tbitem.Content = oSitePermissionReport;
                                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    target.Items.Insert(0, tbitem);
                                                }

                                                else if (listItemResult==null)
                                                {
                                                    SitePermissionUsrCtrl listItemSP = new SitePermissionUsrCtrl(7, new Dictionary<string, string>(),string.Empty);
                                                    tbitem.Content = listItemSP;
                                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    target.Items.Insert(0, tbitem);
                                                }
                                            }

                                            else
                                            {
                                                MessageBox.Show("This module requires SharePoint Settings to proceed. Click Settings and click SharePoint Online Settings to provide SharePoint admin center URL and credentials to view the report.", "SharePoint Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            }
                                        }
                                        else if (txtBlockText == "List of External Users")
                                        {
                                            // List of External Users has no PersonalURL gate and
                                            // no picker. It passes argument 5 with an empty
                                            // dictionary.
                                            Dictionary<string, string> usersSelection = new Dictionary<string, string>();
                                            SitePermissionUsrCtrl oSitePermissionReport = new SitePermissionUsrCtrl(5, usersSelection, string.Empty);
                                            tbitem.Content = oSitePermissionReport;
                                            tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                            tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                            tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                            tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                            target.Items.Insert(0, tbitem);
                                        }

                                    }

                                    catch (Exception err)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindowxaml", "connectionitems", err.Message);
                                    }
                                }
                                #endregion
                                #region grdMobileandOneNoteStorageLimit
                                else if (txtBlockText == "Mailbox Audit" || txtBlockText == "User Retention Policy" || txtBlockText == "User Password Settings")
                                {

                                    // In this group, only User Password Settings builds content
                                    // and inserts a tab: a chart with the key PasswordSettings.
                                    // The other two titles get a tab shell that is never inserted.
                                    TabItem tbitem = new TabItem();
                                    tbitem.Tag = txtBlockText;

                                    StackPanel st_panel = new StackPanel();

                                    TextBlock txtblock = new TextBlock();
                                    UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                    clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    clsbtn.Visibility = Visibility.Hidden;
                                    try
                                    {
                                        if (txtBlockText.Contains("_"))
                                        {
                                            txtBlockText = txtBlockText.Replace("_", "");
                                        }
                                        txtblock.Text = txtBlockText + "  ";
                                        txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                        st_panel.Orientation = Orientation.Horizontal;
                                        st_panel.Children.Add(txtblock);
                                        st_panel.Children.Add(clsbtn);
                                        tbitem.Name = strReportHeader.Replace(" ", "");
                                        tbitem.Visibility = System.Windows.Visibility.Visible;
                                        tbitem.IsSelected = true;
                                        tbitem.Header = txtBlockText + "        ";
                                        if (txtBlockText == "User Password Settings")
                                        {
                                                ChartingReportFour oCharting = new ChartingReportFour("PasswordSettings");
                                            
                                                tbitem.Content = oCharting;
                                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                target.Items.Insert(0, tbitem);
                                        }
                                    }
                                    catch (Exception err)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindowxaml", "connectionitems", err.Message);
                                    }
                                }
                                #endregion
                                #region grdMicrosoftAccess
                                else if (txtBlockText == "Mailbox Delegation" || txtBlockText == "Manage Group Members" || txtBlockText == "Manage Admin Role Members" || txtBlockText == "Reset Mailbox Permissions"|| txtBlockText == "Copy Role Permissions")
                                {
                                    // These tools open the MailboxPermission window modally
                                    // instead of a tab. The window's static ReportHeader and
                                    // ReportHeaderName are set from the title after the window is
                                    // constructed and before ShowDialog. For example, Mailbox
                                    // Delegation sets both to 'Mailbox Permissions', while the
                                    // other titles are copied unchanged.
                                    if (CheckCredValues())
                                    {
                                        Window mailboxWindow = new MailboxPermission.MainWindow();

                                        // The window is owned by this window, so it stays on top
                                        // of it while open.
                                        mailboxWindow.Owner = this;
                                        if (txtBlockText == "Mailbox Delegation")
                                        {
                                            MailboxPermission.MainWindow.ReportHeader = "Mailbox Permissions";
                                            MailboxPermission.MainWindow.ReportHeaderName = "Mailbox Permissions";
                                        }
                                        else if (txtBlockText == "Manage Mailbox Folder Permissions")
                                        {
                                            MailboxPermission.MainWindow.ReportHeader = "Mailbox Folder Permissions";
                                            MailboxPermission.MainWindow.ReportHeaderName = "Mailbox Folder Permissions";
                                        }
                                        else if (txtBlockText == "Manage Group Members")
                                        {
                                            MailboxPermission.MainWindow.ReportHeader = "Manage Group Members";
                                            MailboxPermission.MainWindow.ReportHeaderName = "Manage Group Members";
                                        }
                                        else if (txtBlockText == "Manage Admin Role Members")
                                        {
                                            MailboxPermission.MainWindow.ReportHeader = "Manage Admin Role Members";
                                            MailboxPermission.MainWindow.ReportHeaderName = "Manage Admin Role Members";
                                        }
                                        else if (txtBlockText == "Reset Mailbox Permissions")
                                        {
                                            MailboxPermission.MainWindow.ReportHeader = "Reset Mailbox Permissions";
                                            MailboxPermission.MainWindow.ReportHeaderName = "Reset Mailbox Permissions";
                                        }
                                        else if (txtBlockText == "Copy Role Permissions")
                                        {
                                            MailboxPermission.MainWindow.ReportHeader = "Copy Role Permissions";
                                            MailboxPermission.MainWindow.ReportHeaderName = "Copy Role Permissions";
                                        }
                                        else if (txtBlockText == "Public folder Permissions")
                                        {
                                            MailboxPermission.MainWindow.ReportHeader = "Public Folder Permissions";
                                            MailboxPermission.MainWindow.ReportHeaderName = "Public Folder Permissions";
                                        }
                                        // ClearSelection runs after the window closes, whatever
                                        // was done in it.
                                        mailboxWindow.ShowDialog();
                                        ClearSelection();
                                    }
                                }

                                #endregion
                                #region grdFolderBrowser
                                else if (txtBlockText == "De-provision Users"||txtBlockText== "Mailbox Folder Permissions" || txtBlockText == "Public Folder Permissions" ||txtBlockText== "Provision Users")
                                {
                                    // For the folder browser group, the tab shell is prepared
                                    // first and then CheckCredValues decides. A false result
                                    // clears the selection without adding the tab.
                                    TabItem tbitem = new TabItem();
                                    tbitem.Tag = txtBlockText;

                                    StackPanel st_panel = new StackPanel();

                                    st_panel.Background = Brushes.Transparent;
                                    st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    TextBlock txtblock = new TextBlock();
                                    UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                    clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    clsbtn.Visibility = Visibility.Hidden;
                                    try
                                    {
                                        if (txtBlockText.Contains("_"))
                                        {
                                            txtBlockText = txtBlockText.Replace("_", "");
                                        }
                                        txtblock.Text = txtBlockText + "  ";
                                        txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                        st_panel.Orientation = Orientation.Horizontal;
                                        st_panel.Children.Add(txtblock);
                                        st_panel.Children.Add(clsbtn);
                                        tbitem.Name = strReportHeader.Replace(" ", "");
                                        tbitem.Visibility = System.Windows.Visibility.Visible;
                                        tbitem.IsSelected = true;
                                        tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                        tbitem.Header = txtBlockText + "        ";
                                        txtblock.Text = txtBlockText;
                                        if (CheckCredValues())
                                        {
                                            if (txtBlockText == "De-provision Users")
                                            {
                                                // De-provisioning first collects users with
                                                // UserPickerMain, here with featurename set to true.
                                                // If no users are picked, there is no tab and the
                                                // selection is cleared.
                                                UserPickerMain userPicker = new UserPickerMain(true);
                                                userPicker.Reports = 5;
                                                System.Windows.Forms.Application.EnableVisualStyles();
                                                userPicker.Owner = System.Windows.Application.Current.MainWindow;
                                                userPicker.UserName = Valuestore.UserName;
                                                userPicker.Password = Valuestore.Password;
                                                userPicker.featurename = true;
                                                userPicker.ShowDialog();
                                                if (userPicker.Recipientcollection != null && userPicker.Recipientcollection.Count > 0)
                                                {
                                                    ManageDeprovisionUsers deprovisionUserView = new ManageDeprovisionUsers();
                                                    // The de-provision view is given ManagerTabControl,
                                                    // a field of this window, rather than the target
                                                    // returned by GetTabControl.
                                                    deprovisionUserView.tabcontrol = ManagerTabControl;
                                                    tbitem.Content = deprovisionUserView;
                                                    // UserLoadContent receives the picked recipients
                                                    // after the view has become the tab's content.
                                                    deprovisionUserView.UserLoadContent(userPicker.Recipientcollection);
                                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                    target.Items.Insert(0, tbitem);
                                                }
                                                else
                                                {
                                                    ClearSelection();
                                                }


                                            }
                                            else if(txtBlockText == "Provision Users")
                                            {

                                                // Provision Users has no picker, and its view is
                                                // added without a load call.
                                                ManageProvision ProvisionUserView = new ManageProvision();
                                                tbitem.Content = ProvisionUserView;
                                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                target.Items.Insert(0, tbitem);
                                            }
                                            else if (txtBlockText == "Mailbox Folder Permissions" || txtBlockText == "Public Folder Permissions")
                                            {
                                                // Folder permission views are loaded with
                                                // LoadUserContent before insertion. This branch also
                                                // collapses grdHide, undoing the visibility set at
                                                // the top of the method, and sets both txtLeadingG
                                                // and txtTrailingG to '>'.
                                                ManageMailboxFolderPermissions oMailboxFolderPerms = new ManageMailboxFolderPermissions(txtBlockText);
                                                tbitem.Content = oMailboxFolderPerms;
                                                oMailboxFolderPerms.LoadUserContent();
                                                grdHide.Visibility = Visibility.Collapsed;
                                                txtLeadingG.Text= ">";
                                                txtTrailingG.Text = ">";
                                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                                target.Items.Insert(0, tbitem);

                                            }
                                        }
                                        else
                                        {
                                            ClearSelection();
                                        }
                                    }
                                    catch (Exception err)
                                    {
                                        // Errors in this group are logged under the
                                        // 'addnewtabitem' label.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindowxaml", "addnewtabitem", err.Message);
                                    }
                                }

                                #endregion
                                #region Mailbox Migration
                                else if (txtBlockText == "Migrate Permissions")
                                {
                                    if (CheckCredValues())
                                    {

                                        // Migrate Permissions opens MigratePermission.MainWindow
                                        // modally. Its static header fields are set after
                                        // construction and before ShowDialog, and the selection is
                                        // cleared once the window closes.
                                        Window objWindow = new MigratePermission.MainWindow();
                                        MigratePermission.MainWindow.ReportHeader = "Migrate Permissions";
                                        MigratePermission.MainWindow.ReportHeaderName = "Migrate Permissions";

                                        objWindow.Owner = this;
                                        objWindow.ShowDialog();
                                        ClearSelection();
                                    }


                                }
                                #endregion
                                #region License Management
                                else if (txtBlockText == "Manage Tasks")
                                {
                                    // Manage Tasks in this group opens the license task manager in
                                    // a tab. The manager is constructed before the inner try, so a
                                    // constructor error is logged by the group's outer catch
                                    // instead.
                                    TabItem tbitem = new TabItem();
                                    tbitem.Tag = txtBlockText;

                                    StackPanel st_panel = new StackPanel();

                                    st_panel.Background = Brushes.Transparent;
                                    st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    // LicenseTaskManager has no load call here. It is simply set
                                    // as the tab's content.
                                    LicenseTaskManager myLicenseManager = new LicenseTaskManager();

                                    TextBlock txtblock = new TextBlock();
                                    UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                    clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    clsbtn.Visibility = Visibility.Hidden;
                                    try
                                    {
                                        if (txtBlockText.Contains("_"))
                                        {
                                            txtBlockText = txtBlockText.Replace("_", "");
                                        }
                                        txtblock.Text = txtBlockText + "  ";
                                        txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                        st_panel.Orientation = Orientation.Horizontal;
                                        st_panel.Children.Add(txtblock);
                                        st_panel.Children.Add(clsbtn);
                                        tbitem.Name = strReportHeader.Replace(" ", "");
                                        tbitem.Visibility = System.Windows.Visibility.Visible;
                                        tbitem.IsSelected = true;
                                        tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                        tbitem.Header = txtBlockText + "        ";
                                        txtblock.Text = txtBlockText;

                                        tbitem.Content = myLicenseManager;
                                        tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                        tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                        tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                        tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                        target.Items.Insert(0, tbitem);
                                    }
                                    catch (Exception err)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "connectionitems", err.Message);
                                    }
                                }
                                else if (txtBlockText == "Log History")
                                {
                                    // Log History shows ShowLicenseChanges from this project's
                                    // UserControls. It is also constructed before the inner try
                                    // and needs no credential check.
                                    TabItem tbitem = new TabItem();
                                    tbitem.Tag = txtBlockText;

                                    StackPanel st_panel = new StackPanel();
                                    st_panel.Background = Brushes.Transparent;
                                    st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    UserControls.ShowLicenseChanges LogHistory = new UserControls.ShowLicenseChanges();

                                    TextBlock txtblock = new TextBlock();
                                    UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                    clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    clsbtn.Visibility = Visibility.Hidden;
                                    try
                                    {
                                        if (txtBlockText.Contains("_"))
                                        {
                                            txtBlockText = txtBlockText.Replace("_", "");
                                        }
                                        txtblock.Text = txtBlockText + "  ";
                                        txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                        st_panel.Orientation = Orientation.Horizontal;
                                        st_panel.Children.Add(txtblock);
                                        st_panel.Children.Add(clsbtn);
                                        tbitem.Name = strReportHeader.Replace(" ", "");
                                        tbitem.Visibility = System.Windows.Visibility.Visible;
                                        tbitem.IsSelected = true;
                                        tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                        tbitem.Header = txtBlockText + "        ";
                                        txtblock.Text = txtBlockText;

                                        tbitem.Content = LogHistory;
                                        tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                        tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                        tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                        tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                        target.Items.Insert(0, tbitem);

                                    }
                                    catch (Exception err)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "connectionitems", err.Message);
                                    }

                                }

                                else if (txtBlockText == "Manage Users" || txtBlockText == "Manage Groups" || txtBlockText == "Exchange Admin Roles")
                                {

                                    // User, group and Exchange admin role management share this
                                    // block. Groups and users both use EditUserTenant(0) and
                                    // differ only in the picker kind passed to GetDialogPicker,
                                    // which is called after the view has become the tab's content.
                                    // Admin roles use ExchangeAdminUsers(1) with no picker.
                                    TabItem tbitem = new TabItem();
                                    tbitem.Tag = txtBlockText;

                                    StackPanel st_panel = new StackPanel();



                                    TextBlock txtblock = new TextBlock();
                                    UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                    clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                    clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                    clsbtn.Visibility = Visibility.Hidden;
                                    try
                                    {
                                        if (txtBlockText.Contains("_"))
                                        {
                                            txtBlockText = txtBlockText.Replace("_", "");
                                        }
                                        txtblock.Text = txtBlockText + "  ";
                                        txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                        st_panel.Orientation = Orientation.Horizontal;
                                        st_panel.Children.Add(txtblock);
                                        st_panel.Children.Add(clsbtn);
                                        tbitem.Name = strReportHeader.Replace(" ", "");
                                        tbitem.Visibility = System.Windows.Visibility.Visible;
                                        tbitem.IsSelected = true;
                                   
                                        tbitem.Header = txtBlockText + "        ";

                                        if (txtBlockText == "Manage Groups")
                                        {
                                            EditUserTenant editTenantUserView = new EditUserTenant(0);
                                            tbitem.Content = editTenantUserView;
                                            editTenantUserView.GetDialogPicker("Group");
                                            tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                            tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                            tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                            tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                            target.Items.Insert(0, tbitem);
                                        }
                                        else if (txtBlockText == "Manage Users")
                                        {

                                            EditUserTenant editTenantUserView = new EditUserTenant(0);
                                            tbitem.Content = editTenantUserView;
                                            editTenantUserView.GetDialogPicker("User");
                                            tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                            tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                            tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                            tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                            target.Items.Insert(0, tbitem);
                                        }
                                        else if (txtBlockText == "Exchange Admin Roles")
                                        {

                                            ExchangeAdminUsers exchgAdmin = new ExchangeAdminUsers(1);
                                            tbitem.Content = exchgAdmin;
                                            tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                            tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                            tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                            tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                            target.Items.Insert(0, tbitem);
                                        }
                                    }
                                    catch (Exception err)
                                    {
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindowxaml", "connectionitems - EditUserandGroup", err.Message);
                                    }
                                }
                                #endregion
                            }
                            #endregion
                        }
                        catch (Exception err)
                        {
                            // This catch receives any error from the six feature types above that
                            // an inner try did not already log.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "btnManageLicenses_Click", err.Message);
                        }
                    }
                    else if (FeatureType == "DLPTrace")
                    {
                        // DLP reports build DistributionGrpActivity with a query type chosen per
                        // report. Two of them also take a date choice from DlpDialogSource. This
                        // branch has no credential check of its own.
                        TabItem tbitem = new TabItem();
                        tbitem.Tag = txtBlockText;

                        StackPanel st_panel = new StackPanel();
                

                        TextBlock txtblock = new TextBlock();
                        UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                        clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                        clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                        clsbtn.Visibility = Visibility.Hidden;
                        try
                        {
                            if (txtBlockText.Contains("_"))
                            {
                                txtBlockText = txtBlockText.Replace("_", "");
                            }
                            txtblock.Text = txtBlockText + "  ";
                            txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                            st_panel.Orientation = Orientation.Horizontal;
                            st_panel.Children.Add(txtblock);
                            st_panel.Children.Add(clsbtn);
                            tbitem.IsSelected = true;
                            tbitem.Header = txtBlockText + "        ";
                            tbitem.Name = strReportHeader.Replace(" ", "");
                            tbitem.Visibility = System.Windows.Visibility.Visible;
                            if (txtBlockText == "DLP Policies")
                            {
                                // DLP Policies needs no dialog. It passes an empty dictionary, an
                                // empty filter list and query type 4.
                                DistributionGrpActivity DistributionGrpActivity = new DistributionGrpActivity(new Dictionary<string, string>(), new List<ConversationFilterValue>(), 4);
                                tbitem.Content = DistributionGrpActivity;
                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                target.Items.Insert(0, tbitem);
                            }
                            else if (txtBlockText == "DLP policy matches")
                            {
                                // The dialog is owned by this window and kept off the taskbar.
                                DlpDialogSource DlpActivityPrvw = new DlpDialogSource();
                                DlpActivityPrvw.Owner = this;
                                DlpActivityPrvw.ShowInTaskbar = false;

                                // queryType starts at 5 and becomes 7 when the dialog returns
                                // false. False gives type 7 with the single entry DLP2 mapped to
                                // 'DLP policy matches'. True or null gives type 5 with one entry
                                // keyed by strPersonalDate, whose value is chkContent.
                                int queryType = 5;
                                bool? dlgRslt = DlpActivityPrvw.ShowDialog();

                                Dictionary<string, string> dicSelectedTenants = new Dictionary<string, string>();
                                if (dlgRslt == false)
                                {
                                    queryType = 7;
                                    dicSelectedTenants.Add("DLP2", "DLP policy matches");
                                }
                                else
                                {
                                    // Dictionary.Add throws on a null key, so a null
                                    // strPersonalDate ends in the catch below and no tab is added.
                                    dicSelectedTenants.Add(DlpActivityPrvw.strPersonalDate, DlpActivityPrvw.chkContent);
                                }
                                DistributionGrpActivity DistributionGrpActivity = new DistributionGrpActivity(dicSelectedTenants, new List<ConversationFilterValue>(), queryType);
                                tbitem.Content = DistributionGrpActivity;
                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                target.Items.Insert(0, tbitem);
                            }
                            else if (txtBlockText == "False positive and override")
                            {
                                // False positive and override follows the same flow. The default
                                // type is 6, and the fixed entry DLP3 is used when the dialog
                                // returns false.
                                DlpDialogSource DlpActivityPrvw = new DlpDialogSource();
                                DlpActivityPrvw.Owner = this;
                                DlpActivityPrvw.ShowInTaskbar = false;

                                int queryType = 6;
                                bool? dlgRslt = DlpActivityPrvw.ShowDialog();

                                Dictionary<string, string> dicSelectedTenants = new Dictionary<string, string>();
                                if (dlgRslt == false)
                                {
                                    queryType = 7;
                                    dicSelectedTenants.Add("DLP3", "False positive and override");
                                }
                                else
                                {
                                    dicSelectedTenants.Add(DlpActivityPrvw.strPersonalDate, DlpActivityPrvw.chkContent);
                                }
                                DistributionGrpActivity DistributionGrpActivity = new DistributionGrpActivity(dicSelectedTenants, new List<ConversationFilterValue>(), queryType);
                                tbitem.Content = DistributionGrpActivity;
                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                target.Items.Insert(0, tbitem);
                            }
                        }
                        catch (Exception err)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindowxaml", "connectionitems", err.Message);
                        }
                    }
                    else if (txtBlockText == "Top OneDrive Users" || txtBlockText == "OneDrive Storage" || txtBlockText == "Inactive OneDrive Users")
                    {
                        // These OneDrive charts are reached here when the feature type is not one
                        // of the manager group above. They use the same SiteUrlTextBox gate and
                        // picker rule as that group, with a different message text.
                        TabItem tbitem = new TabItem();
                        tbitem.Tag = txtBlockText;

                        StackPanel st_panel = new StackPanel();

                        TextBlock txtblock = new TextBlock();
                        UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                        clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                        clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                        clsbtn.Visibility = Visibility.Hidden;
                        try
                        {
                            if (txtBlockText.Contains("_"))
                            {
                                txtBlockText = txtBlockText.Replace("_", "");
                            }
                            txtblock.Text = txtBlockText + "  ";
                            txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                            st_panel.Orientation = Orientation.Horizontal;
                            st_panel.Children.Add(txtblock);
                            st_panel.Children.Add(clsbtn);
                            tbitem.Name = strReportHeader.Replace(" ", "");
                            tbitem.Visibility = System.Windows.Visibility.Visible;
                            tbitem.IsSelected = true;
                            tbitem.Header = txtBlockText + "        ";
                            if (txtBlockText == "Top OneDrive Users")
                            {
                                if (!string.IsNullOrEmpty(ManagerUsersReport.SiteUrlTextBox))
                                {
                                    ChartingReportOne oCharting = new ChartingReportOne("TopOneDriveUsers");
                                    tbitem.Content = oCharting;
                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    target.Items.Insert(0, tbitem);
                                }
                                else
                                {
                                    MessageBox.Show("This module requires SharePoint Settings to proceed. Click Settings and click SharePoint Online Settings to provide SharePoint Site URL and credentials to view the report.", "SharePoint Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                            }
                            else if (txtBlockText == "OneDrive Storage")
                            {
                                if (!string.IsNullOrEmpty(ManagerUsersReport.SiteUrlTextBox))
                                {
                                    // As in the manager group, the storage chart requires at least
                                    // one picked recipient. Cancelling the picker adds no tab and
                                    // shows no message.
                                    UserPickerMain userPicker = new UserPickerMain(true);
                                    userPicker.Reports = 5;
                                    System.Windows.Forms.Application.EnableVisualStyles();
                                    userPicker.Owner = System.Windows.Application.Current.MainWindow;
                                    userPicker.UserName = Valuestore.UserName;
                                    userPicker.Password = Valuestore.Password;
                                    userPicker.ShowDialog();
                                    if (userPicker.Recipientcollection != null && userPicker.Recipientcollection.Count > 0)
                                    {

                                        ChartingReportFour oCharting = new ChartingReportFour("OneDriveStorage");
                                        tbitem.Content = oCharting;
                                        tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                        tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                        tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                        tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                        target.Items.Insert(0, tbitem);
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("This module requires SharePoint Settings to proceed. Click Settings and click SharePoint Online Settings to provide SharePoint Site URL and credentials to view the report.", "SharePoint Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                            }
                            else if (txtBlockText == "Inactive OneDrive Users")
                            {
                                if (!string.IsNullOrEmpty(ManagerUsersReport.SiteUrlTextBox))
                                {
                                    ChartingReportFour oCharting = new ChartingReportFour("InactiveOneDrive");
                                    tbitem.Content = oCharting;
                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    target.Items.Insert(0, tbitem);
                                }
                                else
                                {
                                    MessageBox.Show("This module requires SharePoint Settings to proceed. Click Settings and click SharePoint Online Settings to provide SharePoint Site URL and credentials to view the report.", "SharePoint Login", MessageBoxButton.OK, MessageBoxImage.Warning);

                                }


                            }


                        }
                        catch (Exception err)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindowxaml", "connectionitems", err.Message);
                        }

                    }
                    else if (FeatureType == "exchange schedule")
                    {
                        // Exchange schedules: 'new task', in any letter case, opens ExchgScheduler
                        // modally and clears the selection. Any other title opens the Exchange
                        // task manager in a tab after the network credential check.
                        if (CheckCredValues())
                        {
                            if (txtBlockText.ToLower() == "new task")
                            {
                                ExchgScheduler ExchgScheduler = new ExchgScheduler(false, null, "");
                                ExchgScheduler.ShowDialog();
                                ClearSelection();
                            }
                            else
                            {
                                if (!Common.CheckNetworkCredential(Valuestore.UserName))
                                {
                                    ExchgSchedulerLogin exchgLogin = new ExchgSchedulerLogin("Exchange Schedule Login");
                                    exchgLogin.Owner = this;
                                    exchgLogin.ShowDialog();
                                }
                                // ExchgTaskManager is constructed before the inner try, so its
                                // constructor errors reach the outer catch.
                                ExchgTaskManager myExchgManager = new ExchgTaskManager();
                                TabItem tbitem = new TabItem();
                                tbitem.Tag = txtBlockText;

                                StackPanel st_panel = new StackPanel();

                                st_panel.Background = Brushes.Transparent;
                                st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                TextBlock txtblock = new TextBlock();
                                UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                clsbtn.Visibility = Visibility.Hidden;
                                try
                                {
                                    if (txtBlockText.Contains("_"))
                                    {
                                        txtBlockText = txtBlockText.Replace("_", "");
                                    }
                                    txtblock.Text = txtBlockText + "  ";
                                    txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                    st_panel.Orientation = Orientation.Horizontal;
                                    st_panel.Children.Add(txtblock);
                                    st_panel.Children.Add(clsbtn);
                                    tbitem.Name = strReportHeader.Replace(" ", "");
                                    tbitem.Visibility = System.Windows.Visibility.Visible;
                                    tbitem.IsSelected = true;
                                    tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                    tbitem.Header = txtBlockText + "        ";
                                    tbitem.Content = myExchgManager;
                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    target.Items.Insert(0, tbitem);
                                }
                                catch (Exception err)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "addnewtabitem", err.Message);
                                }
                            }
                        }
                    }
                    else if (FeatureType == "teams schedule")
                    {
                        // Teams schedules use the same ExchgScheduler dialog for a new task, and
                        // TeamsTaskManager for the task list tab.
                        if (CheckCredValues())
                        {
                            if (txtBlockText.ToLower() == "new task")
                            {
                                ExchgScheduler ExchgScheduler = new ExchgScheduler(false, null, "");
                                ExchgScheduler.ShowDialog();
                                ClearSelection();
                            }
                            else
                            {
                                if (!Common.CheckNetworkCredential(Valuestore.UserName))
                                {
                                    ExchgSchedulerLogin exchgLogin = new ExchgSchedulerLogin("Teams Schedule Login");
                                    exchgLogin.Owner = this;
                                    exchgLogin.ShowDialog();
                                }
                                TeamsTaskManager myExchgManager = new TeamsTaskManager();
                                TabItem tbitem = new TabItem();
                                tbitem.Tag = txtBlockText;

                                StackPanel st_panel = new StackPanel();

                                st_panel.Background = Brushes.Transparent;
                                st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                TextBlock txtblock = new TextBlock();
                                UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                clsbtn.Visibility = Visibility.Hidden;
                                try
                                {
                                    if (txtBlockText.Contains("_"))
                                    {
                                        txtBlockText = txtBlockText.Replace("_", "");
                                    }
                                    txtblock.Text = txtBlockText + "  ";
                                    txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                    st_panel.Orientation = Orientation.Horizontal;
                                    st_panel.Children.Add(txtblock);
                                    st_panel.Children.Add(clsbtn);
                                    tbitem.Name = strReportHeader.Replace(" ", "");
                                    tbitem.Visibility = System.Windows.Visibility.Visible;
                                    tbitem.IsSelected = true;
                                    tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                    tbitem.Header = txtBlockText + "        ";
                                    tbitem.Content = myExchgManager;
                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    target.Items.Insert(0, tbitem);
                                }
                                catch (Exception err)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "addnewtabitem", err.Message);
                                }
                            }
                        }
                    }
                    else if (FeatureType == "manager schedule")
                    {
                        if (CheckCredValues())
                        {
                            if (txtBlockText.ToLower() == "new task")
                            {
                                // ManagerScheduler is given seven arguments here: false, null,
                                // four empty strings and 1, passed as they are.
                                ManagerScheduler ManagerScheduler = new ManagerScheduler(false, null, "", "", "", "",1);
                                ManagerScheduler.ShowDialog();
                                ClearSelection();
                            }
                            else
                            {
                                if (!Common.CheckNetworkCredential(Valuestore.UserName))
                                {
                                    ExchgSchedulerLogin exchgLogin = new ExchgSchedulerLogin("Manager Schedule Login");
                                    exchgLogin.Owner = this;
                                    exchgLogin.ShowDialog();
                                }
                                // The manager task list follows the same login-then-tab pattern as
                                // the Exchange and Teams schedules.
                                ManageTaskManager myExchgManager = new ManageTaskManager();
                                TabItem tbitem = new TabItem();
                                tbitem.Tag = txtBlockText;

                                StackPanel st_panel = new StackPanel();

                                st_panel.Background = Brushes.Transparent;
                                st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                TextBlock txtblock = new TextBlock();
                                UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                                clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                                clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                                clsbtn.Visibility = Visibility.Hidden;
                                try
                                {
                                    if (txtBlockText.Contains("_"))
                                    {
                                        txtBlockText = txtBlockText.Replace("_", "");
                                    }
                                    txtblock.Text = txtBlockText + "  ";
                                    txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                    st_panel.Orientation = Orientation.Horizontal;
                                    st_panel.Children.Add(txtblock);
                                    st_panel.Children.Add(clsbtn);
                                    tbitem.Name = strReportHeader.Replace(" ", "");
                                    tbitem.Visibility = System.Windows.Visibility.Visible;
                                    tbitem.IsSelected = true;
                                    tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                    tbitem.Header = txtBlockText + "        ";
                                    tbitem.Content = myExchgManager;
                                    tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                    tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                    tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                    target.Items.Insert(0, tbitem);
                                }
                                catch (Exception err)
                                {
                                    ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "addnewtabitem", err.Message);
                                }
                            }
                        }
                    }
                    else if (FeatureType == "export")
                    {
                        if (CheckCredValues())
                        {
                            // Export opens ExportTaskManager in a tab once the credentials pass,
                            // and the two grids are collapsed again here.
                            grdListReports.Visibility = Visibility.Collapsed;
                            grdHide.Visibility = Visibility.Collapsed;
                            // The exportManager field is replaced on each call, so it refers to
                            // the manager of the most recently opened export tab.
                            exportManager = new ExportTaskManager();
                            TabItem tbitem = new TabItem();
                            tbitem.Tag = txtBlockText;

                            StackPanel st_panel = new StackPanel();

                            st_panel.Background = Brushes.Transparent;
                            st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                            st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                            TextBlock txtblock = new TextBlock();
                            UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                            clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                            clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                            clsbtn.Visibility = Visibility.Hidden;
                            try
                            {
                                if (txtBlockText.Contains("_"))
                                {
                                    txtBlockText = txtBlockText.Replace("_", "");
                                }
                                txtblock.Text = txtBlockText + "  ";
                                txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                st_panel.Orientation = Orientation.Horizontal;
                                st_panel.Children.Add(txtblock);
                                st_panel.Children.Add(clsbtn);
                                // Visibility is set to Collapsed and then to Visible before
                                // insertion, so the tab ends up visible.
                                tbitem.Visibility = Visibility.Collapsed;
                                tbitem.Name = strReportHeader.Replace(" ", "");
                                tbitem.Visibility = System.Windows.Visibility.Visible;
                                tbitem.IsSelected = true;
                                tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                tbitem.Header = txtBlockText + "        ";
                                tbitem.Content = exportManager;
                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                target.Items.Insert(0, tbitem);
                            }
                            catch (Exception err)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "addnewtabitem", err.Message);
                            }
                        }
                    }
                    else if (FeatureType == "grouptrafficlogs")
                    {

                        if (CheckCredValues())
                        {
                            // Group traffic titles are renamed before use, so 'Inbound Mails'
                            // becomes 'Group Mail Traffic - Inbound Mails' and the total becomes
                            // 'Group Total (Inbound and Outbound)'. Other titles keep their text.
                            // The renamed title feeds the Tag, the header, the Name check and the
                            // report control.
                            if (txtBlockText == "Inbound Mails")
                            {
                                txtBlockText = "Group Mail Traffic - Inbound Mails";
                            }
                            else if (txtBlockText == "Outbound Mails")
                            {
                                txtBlockText = "Group Mail Traffic - Outbound Mails";
                            }
                            else if (txtBlockText == "Total (Inbound and Outbound)")
                            {
                                txtBlockText = "Group Total (Inbound and Outbound)";
                            }
                            TabItem tbitem = new TabItem();
                            tbitem.Tag = txtBlockText;

                            StackPanel st_panel = new StackPanel();

                            st_panel.Background = Brushes.Transparent;
                            st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                            st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                            TextBlock txtblock = new TextBlock();
                            UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                            clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                            clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                            clsbtn.Visibility = Visibility.Hidden;
                            try
                            {
                                if (txtBlockText.Contains("_"))
                                {
                                    txtBlockText = txtBlockText.Replace("_", "");
                                }
                                txtblock.Text = txtBlockText + "  ";
                                txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                st_panel.Orientation = Orientation.Horizontal;
                                st_panel.Children.Add(txtblock);
                                st_panel.Children.Add(clsbtn);
                                tbitem.Name = strReportHeader.Replace(" ", "");
                                tbitem.Visibility = System.Windows.Visibility.Visible;
                                tbitem.IsSelected = true;
                                tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                tbitem.Header = txtBlockText + "        ";
                                txtblock.Text = txtBlockText;
                                // Valuestore.ReportCategory and ReportId are set after the
                                // ReportDisplay is built and before MailAnalyticsLoadContet, so
                                // loading sees this report's category and id.
                                ReportDisplay GroupTrafficLog = new ReportDisplay(txtBlockText, reportName, category);
                                tbitem.Content = GroupTrafficLog;
                                Valuestore.ReportCategory = category;
                                Valuestore.ReportId = reportName;
                                GroupTrafficLog.MailAnalyticsLoadContet();
                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                target.Items.Insert(0, tbitem);
                            }
                            catch (Exception err)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindowxaml", "addnewtabitem", err.Message);
                            }
                        }
                    }
                    else if (FeatureType == "mailanalytics" || FeatureType == "teams analytics")
                    {
                        if (CheckCredValues())
                        {
                            // Only mailanalytics renames the inbound and outbound titles. The
                            // report control is then chosen by category first and by title second.
                            if (FeatureType == "mailanalytics")
                            {
                                if (txtBlockText == "Inbound Mails")
                                {
                                    txtBlockText = "Mail Traffic - Inbound Mails";
                                }
                                else if (txtBlockText == "Outbound Mails")
                                {
                                    txtBlockText = "Mail Traffic - Outbound Mails";
                                }
                            }
                            
                            TabItem tbitem = new TabItem();
                            tbitem.Tag = txtBlockText;

                            StackPanel st_panel = new StackPanel();

                            st_panel.Background = Brushes.Transparent;
                            st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                            st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                            TextBlock txtblock = new TextBlock();
                            UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                            clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                            clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                            clsbtn.Visibility = Visibility.Hidden;
                            try
                            {
                                if (txtBlockText.Contains("_"))
                                {
                                    txtBlockText = txtBlockText.Replace("_", "");
                                }
                                txtblock.Text = txtBlockText + "  ";
                                txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                                st_panel.Orientation = Orientation.Horizontal;
                                st_panel.Children.Add(txtblock);
                                st_panel.Children.Add(clsbtn);
                                tbitem.Name = strReportHeader.Replace(" ", "");
                                tbitem.Visibility = System.Windows.Visibility.Visible;
                                tbitem.IsSelected = true;
                                tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                                tbitem.Header = txtBlockText + "        ";
                                txtblock.Text = txtBlockText;
                                // Growth reports are picked by category before any title test, so
                                // any title under lstMailGrowthReport gets GrowthChartDisplay.
                                if (category == "lstMailGrowthReport")
                                {
                                    GrowthChartDisplay objGrowthChartDisplay = new GrowthChartDisplay(txtBlockText, reportName, category);
                                    tbitem.Content = objGrowthChartDisplay;
                                    objGrowthChartDisplay.GrowthReportsLoadContent();
                                }

                                else if (txtBlockText == "Bounced Mails")
                                {
                                    // Bounced Mails asks for mailboxes in
                                    // Mail_Analytics.MainWindow, with mailbox reports and users
                                    // enabled and the stored credentials passed in. If at least
                                    // one recipient is picked, the collection is stored in
                                    // Valuestore.RecipientCollection before
                                    // DistributionGrpActivity is built with type 8 and a null
                                    // dictionary.
                                    Mail_Analytics.MainWindow UserSelection = new Mail_Analytics.MainWindow(txtBlockText, reportName, category);
                                    UserSelection.Reports = 0;
                                    UserSelection.MailboxReport = true;
                                    UserSelection.UseUsers = true;
                                    UserSelection.Owner = System.Windows.Application.Current.MainWindow;
                                    UserSelection.UserName = Valuestore.UserName;
                                    UserSelection.Password = Valuestore.Password;
                                    UserSelection.ShowDialog();
                                    if (UserSelection.Recipientcollection != null && UserSelection.Recipientcollection.Count > 0)
                                    {
                                        Valuestore.RecipientCollection = UserSelection.Recipientcollection;
                                        DistributionGrpActivity oDGA = new DistributionGrpActivity(null, new List<ConversationFilterValue>(), 8);
                                        tbitem.Content = oDGA;
                                    
                                    }
    
                                }

                                else if (txtBlockText == "Response Time Summary")
                                {
                                    // Response Time Summary sets Valuestore.ReportName before it
                                    // builds its ReportDisplay, but it does not set ReportCategory
                                    // or ReportId.
                                    Valuestore.ReportName = "Response Time Summary";
                                 
                                    ReportDisplay Responcetime_ResponceTimeSummary = new ReportDisplay(txtBlockText, reportName, category);
                                    tbitem.Content = Responcetime_ResponceTimeSummary;
                                    Responcetime_ResponceTimeSummary.MailAnalyticsLoadContet();
                                }

                                else if (txtBlockText == "Recipient Mail Status")
                                {
                                    // Recipient Mail Status uses the mail delivery display, loaded
                                    // after it has become the tab's content.
                                    Mail_Analytics.Mail_Delivery.MailDeliveryReportDisplay objMailDelevery = new Mail_Analytics.Mail_Delivery.MailDeliveryReportDisplay();
                                    Valuestore.ReportName = "Recipient Mail Status";
                                    tbitem.Content = objMailDelevery;
                                    objMailDelevery.MailDeliveryLoadContent();
                                }
                                else if(FeatureType == "teams analytics")
                                {
                                    // Teams analytics titles that match nothing above use
                                    // TeamsReportDisplay, with the Valuestore category and id set
                                    // before loading.
                                    TeamsReportDisplay TeamsAnaysisReport = new TeamsReportDisplay(txtBlockText, reportName, category);
                                    tbitem.Content = TeamsAnaysisReport;
                                    Valuestore.ReportCategory = category;
                                    Valuestore.ReportId = reportName;
                                    TeamsAnaysisReport.TeamsAnalyticsLoadContet();
                                }
                                else
                                {
                                    // Any other mail analytics title uses ReportDisplay, set up
                                    // the same way as in the group traffic branch.
                                    ReportDisplay Responcetime_ResponceTimeSummary = new ReportDisplay(txtBlockText, reportName, category);
                                    tbitem.Content = Responcetime_ResponceTimeSummary;
                                    Valuestore.ReportCategory = category;
                                    Valuestore.ReportId = reportName;
                                    Responcetime_ResponceTimeSummary.MailAnalyticsLoadContet();
                                }
                                tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                                tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                                tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                                tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                                // Whichever control was chosen, the tab is inserted at the front
                                // once alignment is set.
                                target.Items.Insert(0, tbitem);
                            }
                            catch (Exception err)
                            {
                                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindowxaml", "addnewtabitem", err.Message);
                            }
                        }
                    }
                    else if (FeatureType == "Migration_Planning")
                    {
                        // Migration planning needs an Exchange server FQDN and user name, kept in
                        // two fields of this window. When either one is empty, both are read from
                        // the Exchange Server Settings XML. Once both are set, later calls skip
                        // the read and go straight to CreateNewTabforSelectedReport.
                        if (string.IsNullOrEmpty(MigrationPlanningSelectedExchangeServerFQDN) || string.IsNullOrEmpty(MigrationPlanningSelectedExhcangeUsername))
                        {
                            DataTable serversettings = O365Planning.Common.Common.GetServerSettingsFromXML("Exchange Server Settings", "");

                            if (serversettings != null)
                            {
                                // The two conditions together mean exactly one stored server. One
                                // row fills both fields and the tab opens directly. Zero rows, two
                                // or more rows, or a null table go to Validate_and_CreateTabItem
                                // instead.
                                if (serversettings.Rows.Count > 0 && serversettings.Rows.Count == 1)
                                {
                                    // With exactly one row, the loop body runs once and takes the
                                    // FQDN and user name from that row. Convert.ToString turns a
                                    // DBNull cell into an empty string.
                                    for (int rw = 0; serversettings.Rows.Count > rw; rw++)
                                    {
                                        MigrationPlanningSelectedExchangeServerFQDN = Convert.ToString(serversettings.Rows[rw]["Exchange Server FQDN"]);
                                        MigrationPlanningSelectedExhcangeUsername = Convert.ToString(serversettings.Rows[rw]["Exchange Username"]);
                                    }
                                    CreateNewTabforSelectedReport(strReportHeader, category, reportName, txtBlockText, target);
                                }
                                else
                                   Validate_and_CreateTabItem(strReportHeader, category, reportName, txtBlockText, target);                               
                            }
                            else
                                Validate_and_CreateTabItem(strReportHeader, category, reportName, txtBlockText, target);                            
                        }
                        else
                        {
                            CreateNewTabforSelectedReport(strReportHeader, category, reportName, txtBlockText, target);
                        }
                    }
                    else if (CheckCredValues())
                    {
                        // Every remaining feature type ends up here, but only after
                        // CheckCredValues succeeds. Otherwise nothing happens.
                        TabItem tbitem = new TabItem();
                        tbitem.Tag = txtBlockText;

                        StackPanel st_panel = new StackPanel();

                        st_panel.Background = Brushes.Transparent;
                        st_panel.MouseEnter += new MouseEventHandler(this.MouseEnter);
                        st_panel.MouseLeave += new MouseEventHandler(this.MouseLeave);
                        TextBlock txtblock = new TextBlock();
                        UserControls.closebutton clsbtn = new UserControls.closebutton(this);
                        clsbtn.MouseEnter += new MouseEventHandler(this.MouseEnter);
                        clsbtn.MouseLeave += new MouseEventHandler(this.MouseLeave);
                        clsbtn.Visibility = Visibility.Hidden;
                        try
                        {

                            // Unlike the other branches, the text block and header are filled in
                            // only after the content is chosen, because the comparison report
                            // builds its title from the wizard's choice.
                            if (txtBlockText.Contains("_"))
                            {
                                txtBlockText = txtBlockText.Replace("_", "");
                            }
                            tbitem.Name = strReportHeader.Replace(" ", "");
                            tbitem.Visibility = System.Windows.Visibility.Visible;
                            tbitem.IsSelected = true;

                            // isReportTemplate is true only for the four Effective Permissions
                            // titles, and it is passed to the SharePoint report viewer.
                            bool isReportTemplate = false;
                            if (txtBlockText == "Effective Permissions of Sites" || txtBlockText == "Effective Permissions of Lists" || txtBlockText == "Effective Permissions of Folders" || txtBlockText == "Effective Permissions of List Items")
                            {
                                isReportTemplate = true;
                            }


                            tbitem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                            if (FeatureType == "sharepoint")
                            {
                                // SharePoint reports need the static ReportViewer.SiteUrlTextBox
                                // to differ from the empty string. The test compares against the
                                // empty string and nothing else.
                                if (SPOnlineReporter.UserControls.ReportViewer.SiteUrlTextBox != "")
                                {

                                    // ReportViewer takes the template flag, the category and
                                    // reportName, and it has no separate load call here.
                                    SPOnlineReporter.UserControls.ReportViewer ReportView = new SPOnlineReporter.UserControls.ReportViewer(isReportTemplate, category, reportName);
                                    tbitem.Content = ReportView;
                                }
                                else
                                {
                                    MessageBox.Show("This module requires SharePoint Settings to proceed. Click Settings and click SharePoint Online Settings to provide SharePoint Site URL and credentials to view the report.", "SharePoint Login", MessageBoxButton.OK, MessageBoxImage.Warning);
                                }
                            }
                            else if (FeatureType == "exchange" || FeatureType == "manager license" || FeatureType == "Teams" || FeatureType == "teams analytics")
                            {
                                // Compare report snapshots runs the comparison wizard. A table
                                // with rows gives a ComparisonViewer over that data, the selected
                                // combo values, the end object and the first side value. An empty
                                // table gives a viewer built from nulls and empty strings.
                                if (txtBlockText.ToLower() == "compare report snapshots")
                                {
                                    DisplayComparisonWizard comparisonWizard = new DisplayComparisonWizard();
                                    DataTable dtComparisionStatus = comparisonWizard.ShowWizard();
                                    if (dtComparisionStatus.Rows.Count != 0)
                                    {
                                        // strFirstValue is a static on DisplayComparisonWizard,
                                        // read after ShowWizard has returned.
                                        string firstSideValue = DisplayComparisonWizard.strFirstValue;
                                        ComparisonViewer comparisonViewer = new ComparisonViewer(dtComparisionStatus, comparisonWizard.lstComboSelected,comparisonWizard.strEndObj, firstSideValue);
                                        tbitem.Content = comparisonViewer;
                                    }

                                    else
                                    {
                                        ComparisonViewer comparisonViewer = new ComparisonViewer(null, null, "","");
                                        tbitem.Content = comparisonViewer;
                                    }
                                }
                                else
                                {
                                    // Every other report of these feature types uses
                                    // ExchgReportViewer. It is loaded after it becomes the tab's
                                    // content, and totalGrid is shown after that.
                                    ExchgReportViewer oManage = new ExchgReportViewer(category, reportName, txtBlockText);
                                    tbitem.Content = oManage;
                                    oManage.ExchgLoadContent();

                                    oManage.totalGrid.Visibility = Visibility.Visible;
                                }
                            }
                            else if (FeatureType == "sharepoint schedule" && txtBlockText == "Manage Tasks")
                            {
                                // SharePoint Manage Tasks checks the network credential like the
                                // other schedule managers, then shows TaskManager.
                                if (!Common.CheckNetworkCredential(Valuestore.UserName))
                                {
                                    ExchgSchedulerLogin exchgLogin = new ExchgSchedulerLogin("SharePoint Schedule Login");
                                    exchgLogin.Owner = this;
                                    exchgLogin.ShowDialog();
                                }
                                TaskManager spManager = new TaskManager();
                                tbitem.Content = spManager;
                            }
                            // The comparison test here is the same case-insensitive one used
                            // above, so the header rule always matches the content chosen.
                            if (txtBlockText.ToLower() != "compare report snapshots")
                            {
                                txtblock.Text = txtBlockText + " ";
                                tbitem.Header = txtBlockText + "        ";
                            }
                            else
                            {
                                string firstSideValue = DisplayComparisonWizard.strFirstValue;
                                // The comparison header uses the text after the first '&' in the
                                // static first side value, trimmed. For example, 'Sites & Mailbox
                                // Usage' gives 'Comparison for Mailbox Usage'. A value without '&'
                                // makes index 1 out of range, and the catch below logs it without
                                // adding the tab.
                                string headerName = "Comparison for " + firstSideValue.Split('&')[1].Trim();
                                txtblock.Text = headerName + "  ";
                                tbitem.Header = headerName + "        ";
                            }

                            // The style and panel set-up come after the header here, while the
                            // other branches set them before. Either way, the tab is inserted only
                            // at the end.
                            txtblock.Style = (Style)this.Resources["TextBlockTitle"];
                            st_panel.Orientation = Orientation.Horizontal;
                            st_panel.Children.Add(txtblock);
                            st_panel.Children.Add(clsbtn);
                            tbitem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                            tbitem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                            tbitem.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
                            tbitem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                            // As in every other branch, the new tab goes to the front of the
                            // target.
                            target.Items.Insert(0, tbitem);
                        }
                        catch (Exception err)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindowxaml", "addnewtabitem", err.Message);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // This is the final catch for anything raised outside the inner handlers. Only the
                // message is logged, without a stack trace, and the method returns normally.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "addnewtabitem", err.Message);
            }
        }

    }
}
