/*
 * Shows a report view that picks recipients, collects report data into a local or server database
 * and displays it as a grouped list, with export, e-mail and refresh actions. ExchgLoadContent is
 * the entry point: it checks tenant and database settings through CheckCredValues, opens the
 * recipient picker once per control, and then either reloads stored results through
 * CheckExistingData or collects new ones through ManagerUserReport and GetInfoForTabs. Both paths
 * copy settings from the shared MailSuite.Support.Valuestore into instance fields and hand the
 * list view to a FrmDisplay dialog that fills MainTable. The grid columns and the Header1/Header2
 * grouping are then rebuilt from that table. The permission combo box reruns FrmDisplay with an
 * internal or external user filter, and export refreshes the license state through CheckEval
 * before writing the file. Static fields such as LoadRecPicker, context and the date range are
 * shared by every instance of the control.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using System.Data.OleDb;
using WF = System.Windows.Forms;
using System.Data.SqlClient;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Net;
using System.Windows.Media.Animation;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Data.SQLite;
using ExportFileDlg = O365Planning.Common.ExportFileDlg;


namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ManagerUsersReport.xaml
    /// </summary>
    public partial class ManagerUsersReport : UserControl
    {     

        public short Report = 0;        

        /// <summary>
        /// SQL connection settings copied from Valuestore by CheckExistingData and
        /// ManagerUserReport, then passed to OpenSQLConnection and GetData in GetInfoForTabs.
        /// </summary>
        public string SqlServerName = string.Empty;
        public string SqlUserName = string.Empty;
        public string SqlPassword = string.Empty;
        public short SqlAthentication = 0;
        /// <summary>
        /// Chooses the report store, as CheckCredValues shows: 0 checks the Access file at
        /// accessdblocation, 2 the SQLite file at SqliteDbLocation, and 1 a SQL Server database
        /// named after the tenant.
        /// </summary>
        public short DBType = 0;
        public string TenantName = string.Empty;
        public string UserName = string.Empty;
        public string Password = string.Empty;
        public string ReportId = string.Empty;        
        public string ReportName = string.Empty;        
        public string ReportCategory = string.Empty;   
        /// <summary>
        /// Both mailbox scope flags are read from Valuestore just before loading and are forwarded
        /// to GetData unchanged.
        /// </summary>
        public bool SpecificMailbox;
        public bool AllMailbox;
        /// <summary>
        /// Static, so one date range and report type value is shared by all instances; this class
        /// only reads them and passes them to GetData.
        /// </summary>
        public static string ReportTypeValue = string.Empty;
        public static DateTime StartDate;
        public static DateTime EndDate;
        /// <summary>
        /// Recipients chosen in the picker, keyed by string; CheckExistingData builds the grid only
        /// when this is non-null.
        /// </summary>
        public Dictionary<string, string[]> RecipientCollection = null;
        /// <summary>
        /// Passed to GetData as it stands; nothing in this class assigns it.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.SearchFilter.SearchFilterCollection ItemSearchFilterCollection = null;        
        Dictionary<string, string[]> dicProxy = null;
        /// <summary>
        /// The three connection kinds are filled together as out parameters of OpenSQLConnection
        /// and are all handed to CheckAndCreateTable together with DBType.
        /// </summary>
        public SqlConnection connection = null;
        public OleDbConnection oledbconn = null;
        public SQLiteConnection sqliteConn = null;



        /// <summary>
        /// Static gate for the picker in ExchgLoadContent: true shows the picker, and it turns
        /// false once a pick has been made. Because it is static, one instance clearing it also
        /// suppresses the picker in other instances until a constructor with arguments resets it.
        /// </summary>
        private static bool LoadRecPicker = true;
        /// <summary>
        /// Records the report type of the last pick; it is written after each picker round.
        /// </summary>
        public static string PreviousReportType = string.Empty;

        /// <summary>
        /// Static OneDrive settings shared across instances; ODAuthenticationComboBox is copied to
        /// Valuestore.ODAuthindex when stored OneDrive results are reloaded.
        /// </summary>
        public static string UsernameTextBox = string.Empty;
        public static string SiteUrlTextBox = string.Empty;
        public static string PasswordTextBox = string.Empty;
        public static string ODTenantName = string.Empty;
        public static int ODAuthenticationComboBox = 0;
        /// <summary>
        /// Its Url becomes Valuestore.PersonalURL for the report ids MOD1, MODF1, SPOD1 and SPODP1,
        /// so it has to be set before one of those reports is loaded.
        /// </summary>
        public static Microsoft.SharePoint.Client.ClientContext context = null;
        public static Microsoft.SharePoint.Client.Web web = null;        
        public bool tabdisplay = false;
        /// <summary>
        /// File names, license plan data and permission flags are not changed here; they are only
        /// forwarded to GetData.
        /// </summary>
        public string ImportedCsvFileName = string.Empty;
        public string ExportedCsvFileName = string.Empty;
        public string LicensePlanName = string.Empty;
        public string CurrentLocation = string.Empty;
        public List<string> lstLicensePlans = new List<string>();
        public Dictionary<int, string[]> dicLicenseplans = null;
        public bool SendAsPermission = false;
        public bool FullAccessPermission = false;

        /// <summary>
        /// Set by the three-argument constructor: UIReportType is the category, UIReportName the
        /// report id tested against codes such as MUR1 and MOD1, and UIReportHeader the display
        /// name, which has its underscores removed before use.
        /// </summary>
        private string UIReportType = string.Empty;
        private string UIReportName = string.Empty;
        private string UIReportHeader = string.Empty;
        /// <summary>
        /// Leaves the UI report fields empty and does not reset the static LoadRecPicker flag.
        /// </summary>
        public ManagerUsersReport()
        {
            InitializeComponent();
        }
        public ManagerUsersReport(string ReportType, string ReportName, string txtBlock)
        {
            InitializeComponent();
            // Re-arms the shared picker gate so that a newly created report view opens the
            // recipient picker on its first load.
            LoadRecPicker = true;
            UIReportType = ReportType;
            UIReportName = ReportName;
            UIReportHeader = txtBlock;
        }
        /// <summary>
        /// Module name that CheckCredValues, the e-mail action, export and the permission filter
        /// use when logging.
        /// </summary>
        string ModuleName = "ManagerUserReport";

        /// <summary>
        /// Loads the report on first display. Credentials and database must pass CheckCredValues,
        /// and the picker opens only while LoadRecPicker is true and the list is empty. A cancelled
        /// or empty pick still clears LoadRecPicker, so later calls do nothing until a constructor
        /// with arguments re-arms it. Exceptions are logged.
        /// </summary>
        public void ExchgLoadContent()
        {
            try
            {

                if (CheckCredValues())
                {
                    // Refreshes the shared password from the stored network credential for the
                    // current user name, so the picker and GetData receive the stored value rather
                    // than whatever Valuestore held before.
                    MailSuite.Support.Valuestore.Password = ((NetworkCredential)new SPOnlineReporter.ProfileManager().GetNetworkCredential(MailSuite.Support.Valuestore.UserName)).Password;

                    if (LoadRecPicker == true)
                    {
                        // Only an empty list triggers a load, so a report that is already
                        // displayed is not collected again by a repeated load call.
                        if (lstUserImpactReport.Items.Count == 0)
                        {
                            NormeBex.Sample.sessionIndex = 0;
                            // Clears the shared recipient collection before the picker opens, so
                            // the load below sees only what this pick produces.
                            MailSuite.Support.Valuestore.RecipientCollection = null;
                            UserPickerMain frmres = new UserPickerMain(true);
                            frmres.Reports = 5;
                            // The picker is a Windows Forms dialog, so visual styles are enabled
                            // before it is shown inside this WPF application.
                            WF.Application.EnableVisualStyles();
                            // Owning the dialog with the main window keeps it in front of the main
                            // window while it is open.
                            frmres.Owner = Application.Current.MainWindow;
                            frmres.UserName = MailSuite.Support.Valuestore.UserName;
                            frmres.Password = MailSuite.Support.Valuestore.Password;
                            // The header is later stored as the report name, for example
                            // "User_Report" becomes "UserReport".
                            if (UIReportHeader.Contains('_'))
                            {
                                UIReportHeader = UIReportHeader.Replace("_", "");
                            }
                            // The OneDrive report ids switch the picker into file mode; the
                            // external option is set only for MOD1 and SPOD1, and it is false for
                            // MODF1 and SPODP1.
                            if (UIReportName == "MOD1" || UIReportName == "MODF1" || UIReportName == "SPOD1" || UIReportName == "SPODP1")
                            {
                                frmres.ODFiles = true;
                                if (UIReportName == "MOD1" || UIReportName == "SPOD1")
                                    frmres.blnExternal = true;
                                else
                                    frmres.blnExternal = false;
                            }
                            else
                            {
                                frmres.ODFiles = false;
                                frmres.blnExternal = false;
                            }

                            frmres.ShowDialog();
                            // A null or empty selection skips loading but still falls through to
                            // clear LoadRecPicker below.
                            if (frmres.Recipientcollection != null && frmres.Recipientcollection.Count > 0)
                            {
                                MailSuite.Support.Valuestore.RecipientCollection = frmres.Recipientcollection;
                                // For MUR1, once IsLoadSecurityReports has been set by an earlier
                                // load, previously stored results are shown first instead of being
                                // collected again.
                                if (UIReportName == "MUR1" && MailSuite.Support.Valuestore.IsLoadSecurityReports)
                                {
                                    CheckExistingData();
                                }
                                // Checked again because CheckExistingData may already have filled
                                // the list; a fresh collection runs only when it did not.
                                if (lstUserImpactReport.Items.Count == 0)
                                {
                                    LoadRecPicker = false;
                                    ManagerUserReport();
                                    if (UIReportName == "MUR1")
                                    {
                                        // Marks MUR1 results as stored, so the next MUR1 pick goes
                                        // through CheckExistingData first.
                                        MailSuite.Support.Valuestore.IsLoadSecurityReports = true;
                                    }
                                }
                            }
                            PreviousReportType = UIReportType;
                            LoadRecPicker = false;
                            // Shows the collection time kept in NormeBex.Sample.dateCollectionTime
                            // next to the report.
                            timeValue.Text = NormeBex.Sample.dateCollectionTime.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "ExchgReportViewer_Loaded", ex.Message);
            }
        }
        /// <summary>
        /// This method display existing datas into UI
        /// </summary>
        private void CheckExistingData()
        {
            try
            {
                // Shows stored report data without collecting it again. It publishes this report's
                // id, category and name to Valuestore, copies the settings back into fields, and
                // runs FrmDisplay with LoadExisting set, then rebuilds columns and grouping from
                // its MainTable. It must run after the picker has set
                // Valuestore.RecipientCollection.
                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                ReportId = UIReportName;
                ReportCategory = UIReportType;
                ReportName = UIReportHeader;
                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;
                // OneDrive reports also need the site URL and the authentication index, both taken
                // from the static fields; a null context makes the access to context.Url throw,
                // and the catch below logs it.
                if (ReportId == "MOD1" || ReportId == "MODF1" || ReportId == "SPOD1" || ReportId == "SPODP1")
                {
                    MailSuite.Support.Valuestore.PersonalURL = context.Url;
                    MailSuite.Support.Valuestore.ODAuthindex = ODAuthenticationComboBox;
                }
                AllMailbox = MailSuite.Support.Valuestore.AllMailbox;
                SpecificMailbox = MailSuite.Support.Valuestore.SpecificMailbox;
                RecipientCollection = MailSuite.Support.Valuestore.RecipientCollection;
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;
                FrmDisplay frmDis = new FrmDisplay(true);
                // LoadExisting is a static flag on FrmDisplay, set before ShowDialog so the dialog
                // reads stored rows; it stays set for later FrmDisplay instances.
                FrmDisplay.LoadExisting = true;
                // The dialog fills this list view directly and exposes the same data as MainTable,
                // which is used below to define the columns.
                frmDis.dgvGroupMembersReports = this.lstUserImpactReport;
                frmDis.ShowDialog();
                // Columns are rebuilt only when recipients are known and the dialog produced at
                // least one column; otherwise the previous columns stay in place.
                if (RecipientCollection != null && frmDis.MainTable.Columns.Count > 0)
                {
                    // Each table column becomes a GridViewColumn bound by its caption, so the grid
                    // always mirrors the table schema that FrmDisplay returns.
                    ObjGrd.Columns.Clear();
                    foreach (DataColumn item in frmDis.MainTable.Columns)
                    {
                        try
                        {
                            GridViewColumn gridcolumn = new GridViewColumn();
                            gridcolumn.Header = item.Caption;
                            // NaN lets WPF size the column to its content; Header1 and Header2 get
                            // width 0, which hides them while keeping their values bound for
                            // grouping.
                            gridcolumn.Width = Double.NaN;
                            if (item.Caption == "Header1" || item.Caption == "Header2")
                            {
                                gridcolumn.Width = 0;
                            }
                            // Binding by Caption assumes that caption and column name match,
                            // because DataRowView exposes values under the column name.
                            gridcolumn.DisplayMemberBinding = new Binding(item.Caption);
                            ObjGrd.Columns.Add(gridcolumn);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmDisplay", "BuildManagerUserReportQuery", ex.Message);
                        }
                    }

                    // The table's default view becomes the item source, so the sort and filter of
                    // that view also apply to the grid, e-mail and export.
                    lstUserImpactReport.ItemsSource = frmDis.MainTable.DefaultView;

                    // Groups rows under Header1 values; MUR1 adds a nested Header2 level, so each
                    // Header1 group is split again by Header2.
                    CollectionView view = CollectionViewSource.GetDefaultView(lstUserImpactReport.ItemsSource) as CollectionView;
                    view.GroupDescriptions.Clear();
                    PropertyGroupDescription groupDescription = new PropertyGroupDescription("Header1");
                    view.GroupDescriptions.Add(groupDescription);
                    if (UIReportName == "MUR1")
                    {
                        var groupDescription1 = new PropertyGroupDescription("Header2");
                        view.GroupDescriptions.Add(groupDescription1);
                    }
                }
                // Detaching the handler before setting SelectedIndex stops the reset to index 0
                // from firing CboExternalPermissions_SelectionChanged and reloading the data a
                // second time.
                if (ReportId == "MOD1" || ReportId == "SPOD1")
                {
                    CboExternalPermissions.SelectionChanged -= new SelectionChangedEventHandler(CboExternalPermissions_SelectionChanged);
                    CboExternalPermissions.SelectedIndex = 0;
                    CboExternalPermissions.SelectionChanged += new SelectionChangedEventHandler(CboExternalPermissions_SelectionChanged);
                    // The permission selector appears here only for MOD1 and SPOD1; other report
                    // ids hide it.
                    lblShowPermissions.Visibility = Visibility.Visible;
                    CboExternalPermissions.Visibility = Visibility.Visible;
                }
                else
                {
                    lblShowPermissions.Visibility = Visibility.Collapsed;
                    CboExternalPermissions.Visibility = Visibility.Collapsed;
                }
                othercontentgrid.Visibility = Visibility.Visible;

                // A non-empty FilterQuery from the dialog means the rows are filtered, which shows
                // filteredPanel; an empty one hides it.
                if (!string.IsNullOrEmpty(frmDis.FilterQuery))
                {
                    filteredPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    filteredPanel.Visibility = Visibility.Collapsed;
                }
                // FrmDisplay is disposed only on success; an exception skips this call and goes
                // straight to the log.
                frmDis.Dispose();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchgReportViewer", "checkexistingdate", ex.Message);
            }
        }

        /// <summary>
        /// Returns true only when tenant settings are present and the chosen database can be
        /// reached. Tenant and password must be non-empty, and the user name may be empty only when
        /// UseMFA is set. A server name is required only for DBType 1. Each failure shows a message
        /// and most are logged; exceptions are logged and give false.
        /// </summary>
        private bool CheckCredValues()
        {
            bool blnValue = false;
            try
            {
                // Example: with DBType 0 and an empty SqlServerName this condition still passes,
                // and the Access file check below decides the result.
                if (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.TenantName)
                    && (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.UserName) || MailSuite.Support.Valuestore.UseMFA)
                    && !string.IsNullOrEmpty(MailSuite.Support.Valuestore.Password)
                    && (!string.IsNullOrEmpty(MailSuite.Support.Valuestore.SqlServerName) || MailSuite.Support.Valuestore.DBType == 0 || MailSuite.Support.Valuestore.DBType == 2))
                {
                    // Access (0) and SQLite (2) are both checked as files through DoesMDBExist,
                    // each with its own stored path.
                    if (MailSuite.Support.Valuestore.DBType == 0)
                    {
                        if (MailSuite.Support.Common.DoesMDBExist(MailSuite.Support.Valuestore.accessdblocation))
                        {
                            blnValue = true;
                        }
                        else
                        {
                            MessageBox.Show("This Module requires MS Access database to proceed. Click Configuration module and Click Configuration settings to provide MS Access settings.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "MDB-Database does not exist");
                        }
                    }
                    else if (MailSuite.Support.Valuestore.DBType == 2)
                    {
                        if (MailSuite.Support.Common.DoesMDBExist(MailSuite.Support.Valuestore.SqliteDbLocation))
                        {
                            blnValue = true;
                        }
                        else
                        {
                            MessageBox.Show("SQLite database doesn't exist", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "SQLite database does not exist");
                        }
                    }
                    else if (MailSuite.Support.Valuestore.DBType == 1)
                    {
                        string dbErrorMessage = string.Empty;
                        // For SQL Server the database name is derived from the tenant, and
                        // dbErrorMessage receives the failure details, which are appended to the
                        // log entry.
                        if (MailSuite.Support.Common.DoesDatabaseExist(MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName), MailSuite.Support.Valuestore.SqlServerName, MailSuite.Support.Valuestore.SqlUserName, MailSuite.Support.Valuestore.SqlPassword, MailSuite.Support.Valuestore.SqlAuthentication, ref dbErrorMessage))
                        {
                            blnValue = true;
                        }
                        else
                        {
                            MessageBox.Show("This Module requires SQL database to proceed. Click Configuration module and Click Configuration settings to provide SQL Server settings. ", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckCredValues()", "SQl-Database does not exist" + dbErrorMessage);
                        }
                    }
                }
                else
                {
                    // When the settings are missing only a message is shown; no log entry is
                    // written for this branch.
                    MessageBox.Show("This Module requires Tenant settings to proceed. Click Configuration module and Click Configuration settings to provide Tenant settings, Database settings and Exchange settings. ", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Information);
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "checkcredvalues", ex.Message);
            }
            return blnValue;
        }

        /// <summary>
        /// Starts a fresh collection: it publishes the report id, category and name to Valuestore,
        /// copies database and scope settings into fields, and calls GetInfoForTabs. Any exception
        /// is discarded by the empty catch.
        /// </summary>
        private void ManagerUserReport()
        {
            try
            {
                UserName = MailSuite.Support.Valuestore.UserName;
                Password = MailSuite.Support.Valuestore.Password;
                ReportId = UIReportName;
                ReportCategory = UIReportType;
                ReportName = UIReportHeader;
                MailSuite.Support.Valuestore.ReportId = ReportId;
                MailSuite.Support.Valuestore.ReportCategory = ReportCategory;
                MailSuite.Support.Valuestore.ReportName = ReportName;
                // Only OneDrive report ids need the personal site URL; unlike CheckExistingData,
                // the authentication index is not copied here.
                if (ReportId == "MOD1" || ReportId == "MODF1" || ReportId == "SPOD1" || ReportId == "SPODP1")
                {
                    MailSuite.Support.Valuestore.PersonalURL = context.Url;
                }
                AllMailbox = MailSuite.Support.Valuestore.AllMailbox;
                SpecificMailbox = MailSuite.Support.Valuestore.SpecificMailbox;
                RecipientCollection = MailSuite.Support.Valuestore.RecipientCollection;
                SqlAthentication = MailSuite.Support.Valuestore.SqlAuthentication;
                SqlServerName = MailSuite.Support.Valuestore.SqlServerName;
                SqlUserName = MailSuite.Support.Valuestore.SqlUserName;
                SqlPassword = MailSuite.Support.Valuestore.SqlPassword;
                DBType = MailSuite.Support.Valuestore.DBType;
                // The fields set above are the inputs that GetInfoForTabs reads.
                GetInfoForTabs();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// This method is used to check whether reporting database and tables are created in target sql server, if not created will create the database and tables and get the data
        /// </summary>
        public void GetInfoForTabs()
        {
            try
            {
                // Collects and displays the report. It opens the store selected by DBType, makes
                // sure every table for this report exists, has GetData fill them, then runs
                // FrmDisplay and rebuilds the grid columns and grouping. If the connection cannot
                // be opened nothing is shown, and exceptions are discarded.
                FunctionsOfMA objFom = new FunctionsOfMA();
                string reportdatabaseName = MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName);
                // Opens the connection for the tenant's report database; depending on DBType the
                // SQL, OleDb or SQLite connection is returned through the out parameters.
                if (MailSuite.Support.Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, reportdatabaseName, out connection, out oledbconn, out sqliteConn, DBType, "", MailSuite.Support.Valuestore.accessdblocation))
                {
                    // One timestamp string taken before collection is stored in Valuestore and
                    // passed to GetData, so a single run carries a single time value.
                    MailSuite.Support.Valuestore.Timestamp = DateTime.Now.ToString();
                    //Take the table names for this report (usercentric, report category, report name)
                    List<string> tableNames;
                    FunctionsOfMA.GetTableNames(ReportId, ReportCategory, ReportName, out tableNames);
                    // The shared grid table is added to every report's list, so it is checked and
                    // created as well.
                    tableNames.Add("CommonGridForSecurityReport");

                    //Check for all the tables and create if not exists
                    foreach (string tableName in tableNames)
                    {
                        // Each table is checked and created before GetData writes to it; a missing
                        // table would otherwise make the inserts fail.
                        objFom.CheckAndCreateTable(tableName, connection, oledbconn, sqliteConn, DBType, "GetInfoForTabs");
                    }



                    //Execute the respective method to get the data based on the report and insert into the report tables
                    objFom.GetData(MailSuite.Support.Valuestore.TenantName, MailSuite.Support.Valuestore.Url, UserName, Password, SqlServerName, SqlUserName, SqlPassword, SqlAthentication, DBType, ReportId, ReportCategory, ReportName, AllMailbox, SpecificMailbox, RecipientCollection, ItemSearchFilterCollection, MailSuite.Support.Valuestore.dicProxy, ReportTypeValue, StartDate, EndDate, MailSuite.Support.Valuestore.Timestamp, ImportedCsvFileName, ExportedCsvFileName, LicensePlanName, CurrentLocation, lstLicensePlans, dicLicenseplans, SendAsPermission, FullAccessPermission, false, null, "", null, false, false, null, "", null);


                    // Unlike CheckExistingData, LoadExisting is not changed here, so the dialog
                    // uses whatever value the static flag currently holds.
                    FrmDisplay frmDis = new FrmDisplay(true);
                    // Valuestore.RecipientCollection is updated from the field before the dialog
                    // runs, because FrmDisplay reads it from there.
                    MailSuite.Support.Valuestore.RecipientCollection = RecipientCollection;
                    frmDis.dgvGroupMembersReports = this.lstUserImpactReport;
                    frmDis.ShowDialog();
                    if (frmDis.MainTable.Columns.Count > 0)
                    {
                        ObjGrd.Columns.Clear();
                        foreach (DataColumn item in frmDis.MainTable.Columns)
                        {
                            try
                            {
                                GridViewColumn gridcolumn = new GridViewColumn();
                                gridcolumn.Header = item.Caption;
                                gridcolumn.Width = Double.NaN;
                                if (item.Caption == "Header1" || item.Caption == "Header2")
                                {
                                    gridcolumn.Width = 0;
                                }
                                gridcolumn.DisplayMemberBinding = new Binding(item.Caption);
                                ObjGrd.Columns.Add(gridcolumn);
                            }
                            catch (Exception ex)
                            {
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("FrmDisplay", "BuildManagerUserReportQuery", ex.Message);
                            }
                        }

                        lstUserImpactReport.ItemsSource = frmDis.MainTable.DefaultView;

                        CollectionView view = CollectionViewSource.GetDefaultView(lstUserImpactReport.ItemsSource) as CollectionView;
                        view.GroupDescriptions.Clear();
                        PropertyGroupDescription groupDescription = new PropertyGroupDescription("Header1");
                        view.GroupDescriptions.Add(groupDescription);
                        // The nested Header2 grouping applies only to MUR1, as in the other
                        // column-building paths.
                        if (ReportId == "MUR1")
                        {
                            var groupDescription1 = new PropertyGroupDescription("Header2");
                            view.GroupDescriptions.Add(groupDescription1);
                        }
                    }
                    othercontentgrid.Visibility = Visibility.Visible;
                    // Here the permission selector appears for MODF1 and SPODP1; all other report
                    // ids hide it.
                    if (ReportId == "MODF1" || ReportId == "SPODP1")
                    {
                        lblShowPermissions.Visibility = Visibility.Visible;
                        CboExternalPermissions.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        lblShowPermissions.Visibility = Visibility.Collapsed;
                        CboExternalPermissions.Visibility = Visibility.Collapsed;
                    }
                    objFom = null;

                    if (!string.IsNullOrEmpty(frmDis.FilterQuery))
                    {
                        filteredPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        filteredPanel.Visibility = Visibility.Collapsed;
                    }
                    // The selection is reset to its first entry with the handler detached, so the
                    // reset does not trigger a second load through
                    // CboExternalPermissions_SelectionChanged.
                    CboExternalPermissions.SelectionChanged -= new SelectionChangedEventHandler(CboExternalPermissions_SelectionChanged);
                    CboExternalPermissions.SelectedIndex = 0;
                    CboExternalPermissions.SelectionChanged += new SelectionChangedEventHandler(CboExternalPermissions_SelectionChanged);
                    frmDis.Dispose();
                }
            }
            catch (Exception)
            {

            }
        }


        #region"Load Mailbox"

        /// <summary>
        /// Passed by btnExport_Click to ExportReport; nothing in this class assigns it.
        /// </summary>
        public string ExportQuery = string.Empty;
        string userNameIndex = string.Empty;
        /// <summary>
        /// Sets a Windows Forms grid to read-only, full-row selection, with no row headers, no
        /// automatic column or row sizing, and header height fitted to its content.
        /// </summary>
        private void InitializeDataGridView(WF.DataGridView dgvExchange)
        {
            dgvExchange.AllowUserToAddRows = false;
            dgvExchange.AllowUserToDeleteRows = false;
            dgvExchange.AllowUserToResizeRows = true;
            dgvExchange.AutoSizeColumnsMode = WF.DataGridViewAutoSizeColumnsMode.None;
            dgvExchange.AutoSizeRowsMode = WF.DataGridViewAutoSizeRowsMode.None;
            dgvExchange.ReadOnly = true;
            dgvExchange.RowHeadersVisible = false;
            dgvExchange.ColumnHeadersHeightSizeMode = WF.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvExchange.SelectionMode = WF.DataGridViewSelectionMode.FullRowSelect;
        }

        #endregion

        #region｡EVENTS｡
        #region Group membership Panel Events

        /// <summary>
        /// These panel handlers have empty bodies, so the events they receive cause no action.
        /// </summary>
        private void grdManagerGroupMembership_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        private void grdManagerGroupMembership_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }
        private void grdManagerGroupMembership_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Distribution Group Membership Panel Events
        private void grdManagerDistGroupMembership_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        private void grdManagerDistGroupMembership_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }
        private void grdManagerDistGroupMembership_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Admin Roles Panel Event
        private void Border_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void grdManagerAdminRoles_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        private void grdManagerAdminRoles_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }
        private void grdManagerAdminRoles_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region UserMailBox Panel Event
        private void grdManagerOtherUserMailbox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        private void grdManagerOtherUserMailbox_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }
        private void grdManagerOtherUserMailbox_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Shared Mailbox Panel Event
        private void grdManagerSharedMailbox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        private void grdManagerSharedMailbox_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }
        private void grdManagerSharedMailbox_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Shared Public Folder Event
        private void grdManagerPublicFolder_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void grdManagerPublicFolder_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }
        private void grdManagerPublicFolder_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region License Panel Event
        private void grdManagerLicense_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        private void grdManagerLicense_SourceUpdated(object sender, DataTransferEventArgs e)
        {
        }
        private void grdManagerLicense_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Export
        /// <summary>
        /// Export works on the rows currently bound to the list, through ExportReport.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            ExportReport(ExportQuery);
        }
        #endregion

        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The current view is copied into a new DataTable and given to the e-mail dialog
                // with the report header; a null item source throws, and the exception is logged.
                FrmE_Mail frmE_Mail = new FrmE_Mail((this.lstUserImpactReport.ItemsSource as DataView).ToTable(), UIReportHeader, "User Report");
                frmE_Mail.ShowDialog();
                frmE_Mail.Dispose();
            }
            catch (Exception ex)
            {

                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "tsEmail_Click()", ex.Message);
            }
        }

        /// <summary>
        /// Re-runs the recipient picker whatever LoadRecPicker holds, and then always collects
        /// fresh data through ManagerUserReport instead of reloading stored results.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The picker is set up the same way as in ExchgLoadContent, but the shared
                // collection is not cleared and visual styles are not enabled here.
                UserPickerMain frmres = new UserPickerMain(true);
                if (UIReportHeader.Contains('_'))
                {
                    UIReportHeader = UIReportHeader.Replace("_", "");
                }
                frmres.Reports = 5;
                frmres.Owner = Application.Current.MainWindow;
                frmres.UserName = MailSuite.Support.Valuestore.UserName;
                frmres.Password = MailSuite.Support.Valuestore.Password;
                if (UIReportName == "MOD1" || UIReportName == "MODF1" || UIReportName == "SPOD1" || UIReportName == "SPODP1")
                {
                    frmres.ODFiles = true;
                    if (UIReportName == "MOD1" || UIReportName == "SPOD1")
                        frmres.blnExternal = true;
                    else
                        frmres.blnExternal = false;
                }
                else
                {
                    frmres.ODFiles = false;
                    frmres.blnExternal = false;
                }
                frmres.ShowDialog();
                // The picker result replaces the shared recipients, including when it is empty,
                // and its OneDrive files choice is stored for the later data collection.
                MailSuite.Support.Valuestore.RecipientCollection = frmres.Recipientcollection;
                MailSuite.Support.Valuestore.Onedrivefiles = frmres.IncludeOneDriveFiles;
                // A picker that returns null makes this throw; the catch logs it and the rest of
                // the refresh is skipped.
                if (frmres.Recipientcollection.Count > 0)
                {
                    LoadRecPicker = false;
                    ManagerUserReport();
                    if (UIReportName == "MUR1")
                    {
                        // Marks MUR1 results as stored, as in ExchgLoadContent, so later loads of
                        // this report go through CheckExistingData first.
                        MailSuite.Support.Valuestore.IsLoadSecurityReports = true;
                    }
                }
                PreviousReportType = UIReportType;
                LoadRecPicker = false;
                timeValue.Text = NormeBex.Sample.dateCollectionTime.ToString();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "btnConfigurationSettings_Click", ex.Message);
            }
        }


        /// <summary>
        /// Asks for a target through the export dialog and writes the currently displayed rows to
        /// that file. A cancelled dialog does nothing, and exceptions are logged. The result stays
        /// false on every path.
        /// </summary>
        public bool ExportReport(string ExportQuery)
        {
            bool blnValue = false;
            string filePath = string.Empty;
            string ErrorFilePath = string.Empty;
            string impersonateMailbox = string.Empty;
            string errorlogfile = "Log\\Pelvera Office 365 Management Suite ErrorLog.txt";
            try
            {
                string strreportname = MailSuite.Support.Valuestore.ReportName;
                // The wait cursor is set on the Windows Forms cursor.
                WF.Cursor.Current = WF.Cursors.WaitCursor;
                strreportname = strreportname.Replace(":", "-");
                strreportname = strreportname.Replace("/", "-");
                strreportname = strreportname.Replace("=", "-");
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("Tenant Name", MailSuite.Support.Valuestore.TenantName);
                parameters.Add("Report Name", strreportname);
                parameters.Add("Source", UserName);

                filePath = MailSuite.Support.Product.CurrentPath(ref filePath);
                // The relative error log path is resolved by CurrentPath and handed to the export
                // dialog together with the report header.
                errorlogfile = MailSuite.Support.Product.CurrentPath(ref errorlogfile);

                ExportFileDlg objexport = new ExportFileDlg(UIReportHeader, errorlogfile);

                if (objexport.ShowDialog() == WF.DialogResult.OK)
                {
                    // ToTable copies the rows of the bound DataView, so the export contains only
                    // the rows that the current view shows.
                    DataTable table = (this.lstUserImpactReport.ItemsSource as DataView).ToTable();
                    string exportPath = objexport.filePath;
                    try
                    {

                        // An existing file is deleted before writing; if the delete fails the
                        // error is ignored and the export still runs.
                        if (File.Exists(exportPath))
                            File.Delete(exportPath);
                    }
                    catch
                    {
                    }
                    ExportTableToFile(table, exportPath);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ExportReport()", ex.Message);
                blnValue = false;
            }
            return blnValue;
        }
        /// <summary>
        /// This method is used to export the datatable to the respective export process option which was provided by the user 
        /// </summary>
        /// <param name="dbTable">Datatable which is exported</param>
        /// <param name="exportPath">exporting filepath</param>
        private void ExportTableToFile(DataTable dbTable, string exportPath)
        {
            try
            {
                // Exports the table through ExportExchg. It first refreshes the license state with
                // CheckEval, and evaluation mode sets the trial flag passed to the exporter. A
                // success message appears only if the file exists afterwards, and exceptions are
                // logged.
                ExportExchg objExport = new ExportExchg();
                OverwriteCondition objOverWrite = OverwriteCondition.overwrite;
                // The rename option replaces the overwrite value assigned on the line before; it
                // is the one passed to ExporttoLocal.
                objOverWrite = OverwriteCondition.rename;
                bool trialmessage = false;
                // Only the side effect on gVssEvalType is used; the boolean result of CheckEval is
                // not read here.
                if (MailSuite.Support.Valuestore.CurrentModuleName == "SharePoint Reports")
                { CheckEval(false, MailSuite.Support.Valuestore.CurrentModuleName, "6.3"); }
                else CheckEval(false, MailSuite.Support.Valuestore.CurrentModuleName, "6.2");
                // Only the evaluation type sets the trial flag; every other license type,
                // including an expired one, exports without it.
                if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.VSS_EVAL_TYPE_EVAL)
                    trialmessage = true;
                else trialmessage = false;

                string filterquery = "User Report";
              
                objExport.ExporttoLocal(dbTable, exportPath, objOverWrite, UIReportHeader, trialmessage, null, filterquery);

                // The success message depends only on the file existing afterwards; the exporter's
                // own outcome is not checked.
                if (File.Exists(exportPath))
                    MessageBox.Show("Exported successfully", "Report Export", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", ex.Message);
            }
        }


        private void GroupMembership_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application, so the leave handler below
            // has to clear it again.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void GroupMembership_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        private void GroupMembership_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // A click toggles IsExpanded; senders that are not an Expander are ignored.
                var expander = sender as Expander;
                if (expander != null)
                {
                    if (expander.IsExpanded)
                    {
                        expander.IsExpanded = false;
                    }
                    else
                    {
                        expander.IsExpanded = true;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void Expander_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Sets the margin and expands the section when the Expander loads, choosing by its Tag
            // text: "Group Membership" gets top and bottom margins of 5, and the other listed
            // sections get top 0 and bottom 5. Any other tag is left unchanged. A null
            // OriginalSource or Tag makes this throw.
            Expander test = e.OriginalSource as Expander;
            if (test.Tag.ToString() == "Group Membership")
            {
                test.Margin = new Thickness(15, 5, 0, 5);
                test.IsExpanded = true;
            }
            else if (test.Tag.ToString() == "Distribution Group Membership" || test.Tag.ToString() == "Administration Roles" || test.Tag.ToString() == "Other User Mailbox Access" || test.Tag.ToString() == "Shared Mailbox Access" || test.Tag.ToString() == "Public Folder Access" || test.Tag.ToString() == "License Granted for the User" || test.Tag.ToString() == "OneDrive Access")
            {
                test.Margin = new Thickness(15, 0, 0, 5);
                test.IsExpanded = true;
            }
        }

        /// <summary>
        /// Empty body; the initial load is started through ExchgLoadContent.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Expander_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }
        private void Expander_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Clearing the override with null gives back the normal cursor when the pointer
            // leaves.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Same toggle as the group membership handler: the sender's expanded state is flipped.
        /// </summary>
        private void Expander_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var expander = sender as Expander;
                if (expander != null)
                {
                    if (expander.IsExpanded)
                    {
                        expander.IsExpanded = false;
                    }
                    else
                    {
                        expander.IsExpanded = true;
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Refreshes the shared license state in Valuestore and returns false when the evaluation
        /// has expired or an error occurs. It registers the product or runs the evaluation, stores
        /// the module-specific record limits, copies the license details, and derives the
        /// full-version flag. Any exception shows a message and returns false.
        /// </summary>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            ZalvaVik.Vss_LicEvaluation objLicEval = new ZalvaVik.Vss_LicEvaluation();
            // The licensing data path lies under the common application data folder, so it is
            // shared by all users of the machine.
            string strAppPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\" + @"Pelvera\Pelvera Office 365 Management Suite\6x";
            short RegisterCode, EvalCode;
            bool retVal = true;

            try
            {
                if (objLicEval != null)
                {
                    // The app path and product identity have to be set before RegisterProduct or
                    // Evaluation runs, because those calls work with them.
                    objLicEval.SetAppPath(strAppPath);

                    objLicEval.ProductLongName = "Pelvera Office 365 Management Suite";
                    objLicEval.ProductShortName = "Office 365 Suite";
                    objLicEval.ProductVersion = "6.3";
                    objLicEval.ModuleName = strModuleName;
                    objLicEval.ModuleVersion = strModuleVersion;

                    objLicEval.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool blnval = false;
                    objLicEval.SetProductTitle("Pelvera Office 365 Management Suite", ref blnval);

                    //only if object states to register it will call Register to Register the product, else it will continue to call Evaluation for getting information
                    if (blnRegisterProduct)
                    {
                        //Register the product
                        RegisterCode = (short)objLicEval.RegisterProduct();
                        // A zero registration code leaves gVssEvalType as it was; any other code
                        // replaces it.
                        if (RegisterCode != 0)
                            MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)RegisterCode;
                    }
                    else
                    {
                        //Evaluation
                        EvalCode = 1;
                        // Evaluation is called with fixed product arguments and code 1; its result
                        // becomes the shared license type used by the switch below.
                        MailSuite.Support.Valuestore.gVssEvalType = (MailSuite.Support.Valuestore.VSSEvalType)objLicEval.Evaluation("Office 365 Suite", "6.3", EvalCode);
                    }
                    {
                        try
                        {
                            // The module name picks which limits are read from LicenseLimit; a
                            // name that matches no branch sets no limits.
                            if (strModuleName == "Exchange Reports")
                            {
                                try
                                {
                                    // A missing "records" key or a value that is not a number sets
                                    // the limit to 0.
                                    MailSuite.Support.Valuestore.ExchgEvalLimit = int.Parse(objLicEval.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.ExchgEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "SharePoint Reports")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.SPEvalLimit = int.Parse(objLicEval.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.SPEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "Audit and Compliance Reports")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.AuditEvalLimit = int.Parse(objLicEval.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.AuditEvalLimit = 0;
                                }
                            }
                            else if (strModuleName == "Microsoft Teams Reports")
                            {
                                try
                                {
                                    MailSuite.Support.Valuestore.TeamsRecordsLimit = int.Parse(objLicEval.LicenseLimit["records"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.TeamsRecordsLimit = 0;
                                }
                            }
                            else if (strModuleName == "Office 365 Export")
                            {
                                try
                                {
                                    // The three keys are parsed in one block, so a failure on any
                                    // one of them sets all three limits to 0, including the ones
                                    // already parsed.
                                    MailSuite.Support.Valuestore.ExportMailBoxLimit = int.Parse(objLicEval.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.ExportPublicFolderLimit = int.Parse(objLicEval.LicenseLimit["public folders"]);
                                    MailSuite.Support.Valuestore.ExportSubFolderLimit = int.Parse(objLicEval.LicenseLimit["subfolders"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.ExportMailBoxLimit = 0;
                                    MailSuite.Support.Valuestore.ExportPublicFolderLimit = 0;
                                    MailSuite.Support.Valuestore.ExportSubFolderLimit = 0;
                                }
                            }
                            else if (strModuleName == "Office 365 Manager")
                            {
                                try
                                {
                                    // All five manager limits fall back to 0 together when any key
                                    // is missing or is not a number.
                                    MailSuite.Support.Valuestore.MgrMailboxLimit = int.Parse(objLicEval.LicenseLimit["mailboxes"]);
                                    MailSuite.Support.Valuestore.MgrAdminRolesLimit = int.Parse(objLicEval.LicenseLimit["admin roles"]);
                                    MailSuite.Support.Valuestore.MgrGroupLimit = int.Parse(objLicEval.LicenseLimit["groups"]);
                                    MailSuite.Support.Valuestore.MgrRecordsLimit = int.Parse(objLicEval.LicenseLimit["records"]);
                                    MailSuite.Support.Valuestore.MgrUserAccountLimit = int.Parse(objLicEval.LicenseLimit["user accounts"]);
                                }
                                catch
                                {
                                    MailSuite.Support.Valuestore.MgrMailboxLimit = 0;
                                    MailSuite.Support.Valuestore.MgrAdminRolesLimit = 0;
                                    MailSuite.Support.Valuestore.MgrGroupLimit = 0;
                                    MailSuite.Support.Valuestore.MgrRecordsLimit = 0;
                                    MailSuite.Support.Valuestore.MgrUserAccountLimit = 0;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    {
                        // License type, display name, description and customer name are copied as
                        // they are, even when the license has expired.
                        MailSuite.Support.Valuestore.gstrLicenseType = objLicEval.LicenseType;
                        MailSuite.Support.Valuestore.gstrLicenseDisplayName = objLicEval.LicenseDisplayName;
                        MailSuite.Support.Valuestore.gstrLicenseDescription = objLicEval.LicenseDescription;
                        MailSuite.Support.Valuestore.gstrCustomerName = objLicEval.CustomerName;
                        MailSuite.Support.Valuestore.gblnEvalExpired = objLicEval.IsEvalPeriodExpired;
                        if ((MailSuite.Support.Valuestore.gblnEvalExpired == true))
                        {
                            // An expired evaluation makes the result false, whatever license type
                            // the switch below handles.
                            retVal = false;
                        }

                        // The EXPIRED case also sets the total period and the expired flag; the
                        // EVAL case records the day count and sets the message shown to the user.
                        switch (MailSuite.Support.Valuestore.gVssEvalType)
                        {
                            case MailSuite.Support.Valuestore.VSSEvalType.VSS_EVAL_TYPE_EXPIRED:
                                MailSuite.Support.Valuestore.giMaxEvalDays = objLicEval.GetTotalPeriod();
                                MailSuite.Support.Valuestore.gblnEvalExpired = true;
                                retVal = false; break;
                            case MailSuite.Support.Valuestore.VSSEvalType.VSS_EVAL_TYPE_EVAL:

                                MailSuite.Support.Valuestore.giMaxEvalDays = objLicEval.GetTotalPeriod();
                                if (!MailSuite.Support.Valuestore.gblnEvalExpired)
                                    MailSuite.Support.Valuestore.giNthEvalDay = objLicEval.GetNthDay();
                                // Example: a total period of 30 gives "This is a 30-day evaluation
                                // version of ..."; the expiry message is the same text with a
                                // trailing space.
                                MailSuite.Support.Valuestore.gStr_EvalMesg = "This is a " + MailSuite.Support.Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                MailSuite.Support.Valuestore.GStr_EvalExpMesg = MailSuite.Support.Valuestore.gStr_EvalMesg + " ";
                                break;
                            case MailSuite.Support.Valuestore.VSSEvalType.VSS_EVAL_TYPE_LICENSE_EVAL:
                                MailSuite.Support.Valuestore.giMaxEvalDays = objLicEval.GetTotalPeriod();
                                if (!MailSuite.Support.Valuestore.gblnEvalExpired)
                                    MailSuite.Support.Valuestore.giNthEvalDay = objLicEval.GetNthDay();
                                break;
                            case MailSuite.Support.Valuestore.VSSEvalType.VSS_EVAL_TYPE_CORPORATE:
                                MailSuite.Support.Valuestore.GB_IsCorporate = true;
                                break;
                            case MailSuite.Support.Valuestore.VSSEvalType.VSS_EVAL_TYPE_FULL:
                                MailSuite.Support.Valuestore.GB_FullVersion = true;
                                break;
                        }
                    }
                    objLicEval = null;

                    // This check runs after the switch and decides GB_FullVersion in the end:
                    // corporate, license evaluation, full and full version types give true, and
                    // all others give false.
                    if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.VSS_EVAL_TYPE_CORPORATE ||
                        MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.VSS_EVAL_TYPE_LICENSE_EVAL ||
                        MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.VSS_EVAL_TYPE_FULL ||
                        MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.VSS_EVAL_TYPE_FULLVERSION)
                    {
                        MailSuite.Support.Valuestore.GB_FullVersion = true;
                    }
                    else
                        MailSuite.Support.Valuestore.GB_FullVersion = false;
                }
            }
            catch (Exception)
            {
                // Any failure in setting up or querying the license object shows this message and
                // makes the method return false.
                MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                if (objLicEval != null)
                    objLicEval = null;
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// It is used to show the report according to the selected permissions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CboExternalPermissions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clears the item source first, so the old rows are not shown while the dialog
                // reloads with the new filter.
                lstUserImpactReport.ItemsSource = null;
                // The selected item is assumed to be a ComboBoxItem with text content; anything
                // else throws, and the exception is logged.
                string sName = ((ComboBoxItem)CboExternalPermissions.SelectedItem).Content.ToString();

                FrmDisplay frmDis = new FrmDisplay(true);
                // Lowercase comparison makes the match ignore case. The three choices map to the
                // filters "", "External" and "Internal"; any other text leaves the dialog unshown.
                if (sName.ToLower() == "internal and external users")
                {
                    MailSuite.Support.Valuestore.RecipientCollection = RecipientCollection;
                    frmDis.dgvGroupMembersReports = this.lstUserImpactReport;
                    frmDis.ODexternaluserfilter = "";
                    frmDis.ShowDialog();
                }
                else if (sName.ToLower() == "external users only")
                {
                    MailSuite.Support.Valuestore.RecipientCollection = RecipientCollection;
                    frmDis.dgvGroupMembersReports = this.lstUserImpactReport;
                    frmDis.ODexternaluserfilter = "External";
                    frmDis.ShowDialog();
                }
                else if (sName.ToLower() == "internal users only")
                {
                    MailSuite.Support.Valuestore.RecipientCollection = RecipientCollection;
                    frmDis.dgvGroupMembersReports = this.lstUserImpactReport;
                    frmDis.ODexternaluserfilter = "Internal";
                    frmDis.ShowDialog();
                }
                // The columns are rebuilt as in the load paths: Header1 and Header2 are hidden,
                // values are bound by caption, and the rows are grouped by Header1.
                if (frmDis.MainTable.Columns.Count > 0)
                {
                    ObjGrd.Columns.Clear();
                    foreach (DataColumn item in frmDis.MainTable.Columns)
                    {
                        try
                        {
                            GridViewColumn gridcolumn = new GridViewColumn();
                            gridcolumn.Header = item.Caption;
                            gridcolumn.Width = Double.NaN;
                            if (item.Caption == "Header1" || item.Caption == "Header2")
                            {
                                gridcolumn.Width = 0;
                            }
                            gridcolumn.DisplayMemberBinding = new Binding(item.Caption);
                            ObjGrd.Columns.Add(gridcolumn);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CboExternalPermissions_SelectionChanged", ex.Message);
                        }
                    }

                    lstUserImpactReport.ItemsSource = frmDis.MainTable.DefaultView;

                    CollectionView view = CollectionViewSource.GetDefaultView(lstUserImpactReport.ItemsSource) as CollectionView;
                    view.GroupDescriptions.Clear();
                    PropertyGroupDescription groupDescription = new PropertyGroupDescription("Header1");
                    view.GroupDescriptions.Add(groupDescription);
                    // Uses the ReportId field set by the last load or reload, not UIReportName, to
                    // decide whether Header2 grouping is added.
                    if (ReportId == "MUR1")
                    {
                        var groupDescription1 = new PropertyGroupDescription("Header2");
                        view.GroupDescriptions.Add(groupDescription1);
                    }
                }
                // The filter panel follows the dialog's FilterQuery, as in the load paths.
                if (!string.IsNullOrEmpty(frmDis.FilterQuery))
                {
                    filteredPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    filteredPanel.Visibility = Visibility.Collapsed;
                }
                frmDis.Dispose();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CboExternalPermissions_SelectionChanged", ex.Message);
            }
        }

    }
}
