/*
 * Runs one scheduled report task in a Windows Forms window. InitializeTask takes the task name
 * from the command line and picks a log folder, either a Common Documents default or a base folder
 * read from an XML settings file. It then sets up the shared error log writer and calls
 * ReadTaskDetails, which loads the task's XML definition and its optional side files into instance
 * fields and the shared Valuestore. LoadDatabaseSettings reads database settings and an accounts
 * XML file and copies the matching tenant's connection, identity and credential values into static
 * fields and Valuestore. Because it matches rows on taskDetails.TenantName, it only finds the
 * tenant after ReadTaskDetails has filled that value. Every method logs exceptions and swallows
 * them, returning whatever state it built before the failure.
 */
namespace SPTaskRunner
{
    using App.Strings;
    using Microsoft.Exchange.WebServices.Data;
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.UserProfiles;
    using Microsoft.VisualBasic;
    using MailSuite.Support;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.OleDb;
    using System.Data.SQLite;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Management.Automation;
    using System.Management.Automation.Host;
    using System.Management.Automation.Runspaces;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Security;
    using System.Threading;
    using System.Timers;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using Pelvera.Office.Application.Logging;

    public partial class SPTaskRunner : System.Windows.Forms.Form
    {
        private ClientContext sharePointContext = null;
        private string commandLine = string.Empty;
        /// <summary>
        /// Taken once, when the form instance is created, using a format pattern from StringTable.
        /// InitializeTask puts it into the log folder path, so the log folder name depends on when
        /// this runner was started.
        /// </summary>
        private string startTimestamp = DateTime.Now.ToString(StringTable.DecodeAt8968Len28());
        /// <summary>
        /// Uses the invariant culture, so the text does not depend on the regional settings of the
        /// machine running the task.
        /// </summary>
        private string invariantTimestamp = DateTime.Now.ToString(StringTable.LoadString021(), CultureInfo.InvariantCulture);
        private bool isWorking;
        private DateTime lastRunTime;
        /// <summary>
        /// Filled by ReadTaskDetails with one entry per readable element of the task's user list
        /// file. It stays empty when that file does not exist.
        /// </summary>
        private List<string> userNames = new List<string>();
        /// <summary>
        /// Filled by ReadTaskDetails from the task's mailbox list file. Elements that cannot be
        /// read are logged and skipped.
        /// </summary>
        private List<string> selectedMailboxes = new List<string>();
        public bool SpecificMailbox = false;
        public bool AllMailbox = false;
        public static short SqlAuthentication;
        public static string accessdblocation;
        public static bool AllMailboxes = false;
        public static bool SpecificMailboxes = false;
        /// <summary>
        /// Starts as a default instance, so InitializeTask and ReadTaskDetails return a non-null
        /// object even when reading the task fails early.
        /// </summary>
        private TaskXmlDetails taskDetails = new TaskXmlDetails();
        /// <summary>
        /// Stays null until ReadTaskDetails finds the fifth task file. That call replaces it with a
        /// new dictionary keyed by the guid element.
        /// </summary>
        private Dictionary<string, string> valueLookup;
        /// <summary>
        /// Holds the comma-separated custom field names from the task definition, each trimmed, in
        /// the order they appear.
        /// </summary>
        private List<string> SelectedColumns = new List<string>();
        /// <summary>
        /// 0x200 is 512.
        /// </summary>
        private const int DefaultBufferSize = 0x200;
        private bool isInitialized = true;
        public static string SqlServerName;
        public static string SqlUserName;
        public static string SqlPassword;
        public short SqlAthentication;
        public static short DBType;
        private Stopwatch stopwatch = new Stopwatch();
        public string strCheckSelection = string.Empty;
        private string lastError = string.Empty;
        private DataTable mailboxTable = new DataTable();
        private DataTable externalUsers = new DataTable();
        /// <summary>
        /// Keeps the lowercased form of each key added to valueLookup, in the same order. An entry
        /// is added only after the dictionary insert succeeds.
        /// </summary>
        private List<string> lowerCaseKeys = new List<string>();
        public static string TenantName = string.Empty;
        public static string UserName = string.Empty;
        public static string Password = string.Empty;
        /// <summary>
        /// Stays an empty array unless the task is the site-selection report. In that case
        /// ReadTaskDetails splits PublishUrl on '@' into it.
        /// </summary>
        private string[] publishParts = new string[0];
        /// <summary>
        /// Maps each recipient guid to a four-element array ordered as to-address, mailbox address,
        /// issue, status. ReadTaskDetails shares it with Valuestore.RecipientCollection.
        /// </summary>
        private Dictionary<string, string[]> recipientMap = new Dictionary<string, string[]>();
        /// <summary>
        /// Source name passed with every log entry written by LoadDatabaseSettings.
        /// </summary>
        private string logSource = StringTable.DecodeAt6724Len50();
        public static string ReportId;
        public static string ReportName;
        public static string ReportCategory;
        public SqlConnection connection;
        public OleDbConnection oledbconn;
        public SQLiteConnection sqliteCOnn;
        public static string ReportTypeValue;
        public static string ImportedCsvFileName;
        public static string ExportedCsvFileName;
        public static string LicensePlanName;
        public static string CurrentLocation;
        public static List<string> lstLicensePlans;
        public static Dictionary<int, string[]> dicLicenseplans;
        public static bool SendAsPermission;
        public static bool FullAccessPermission;
        private WSManConnectionInfo powerShellConnectionInfo;
        public static Dictionary<string, string[]> RecipientCollectionCancel;
        public static string Url;
        public static string Timestamp;
        private string statusText = string.Empty;
        /// <summary>
        /// Static, so it is shared by every form instance in the process. InitializeTask skips all
        /// of its setup while this is true.
        /// </summary>
        public static bool taskCancelled { get; set; }
        Runspace powerShellRunspace;
        public static SearchFilter.SearchFilterCollection ItemSearchFilterCollection;
        public static Dictionary<short, string[]> dicProxy;
        public static DateTime StartDate;
        public static DateTime EndDate;
        private DataTable historyTable = new DataTable();
        public static bool blnCancel;
        private string outputPath = string.Empty;
        /// <summary>
        /// Set by InitializeTask. Error log paths are built by appending the error log file name to
        /// it.
        /// </summary>
        public string logFolder { get; set; }
        /// <summary>
        /// Set by GetHistoryPath. Unlike logFolder, it has no start timestamp, so repeated runs of
        /// the same task get the same path.
        /// </summary>
        public string historyPath { get; set; }
        private IContainer components;
        private Panel commandPanel;
        private TextBox commandLineTextBox;
        private Label headerRightLabel;
        private Label headerLeftLabel;
        private Panel bodyPanel;
        private Panel footerPanel;
        private Label hintLabel;
        private Button cancelButton;
        internal Label statusLabel;
        internal Label statusValueLabel;
        private Button closeButton;
        private ProgressBar progressBar;
        private Label progressTitleLabel;
        private Label StatusLabel;
        private Label detailTitleLabel;
        private Label categoryValueLabel;
        private Label categoryTitleLabel;
        private Label destinationUrlLabel;
        private Label categoryLabel;
        private Label nameValueLabel;
        private Label nameLabel;
        private BackgroundWorker backgroundWorker;
        private System.Windows.Forms.Timer refreshTimer;

        public SPTaskRunner()
        {
            // Exceptions from the designer setup are swallowed, so construction always completes.
            // Controls that were not created stay null, and later code that uses them throws
            // inside its own try block.
            try
            {                
                InitializeComponent();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns true when the accounts XML file exists and its named table has at least one row,
        /// even if no row matches the task's tenant. It returns false when the file or table is
        /// missing, or when any step before that throws.
        /// </summary>
        private bool LoadDatabaseSettings()
        {
            bool hasAccounts = false;
            try
            {
                SPOnlineReporter.DatabaseSettings dbSettings = new SPOnlineReporter.DatabaseSettings();
                string logFolder = this.getLogFOlder();
                // The settings file sits in the log folder returned by getLogFOlder, with its name
                // formed from two StringTable parts.
                string databaseSettingsFile = string.Format(StringTable.LoadString003(), logFolder, StringTable.LoadString004(), StringTable.LoadString005());
                string serverName = string.Empty;
                string userName = string.Empty;
                string password = string.Empty;
                short sqlauthen = 0;
                short sqltype = 0;
                // The ref locals receive the stored authentication mode, server, user name,
                // password and database type. The lookup is keyed by the tenant name already in
                // Valuestore, not by taskDetails.TenantName.
                dbSettings.GetSqlServerSettingsFromXML(databaseSettingsFile, ref sqlauthen, ref serverName, ref userName, ref password, ref sqltype, Valuestore.TenantName);
                // Copied first into this form's static fields, then into Valuestore, so code that
                // reads either place sees the same connection settings.
                this.SqlAthentication = sqlauthen;
                SqlServerName = serverName;
                SqlUserName = userName;
                SqlPassword = password;
                DBType = sqltype;
                Valuestore.SqlAuthentication = this.SqlAthentication;
                Valuestore.SqlServerName = SqlServerName;
                Valuestore.SqlUserName = SqlUserName;
                Valuestore.SqlPassword = SqlPassword;
                Valuestore.DBType = DBType;
                // The Access and SQLite file locations share the same log folder and middle part
                // and differ only in their format pattern. Both include the tenant name from
                // Valuestore.
                Valuestore.accessdblocation = string.Format(StringTable.LoadString006(), logFolder, StringTable.LoadString007(), Valuestore.TenantName);
                Valuestore.SqliteDbLocation = string.Format(StringTable.LoadString008(), logFolder, StringTable.LoadString007(), Valuestore.TenantName);
                string value = string.Empty;
                DataSet dataSet = new DataSet();
                // The columns defined here describe the account table. Once the XML file is read,
                // the table is replaced by the one from the DataSet.
                DataTable dataTable = new DataTable(StringTable.DecodeAt177046Len42());
                DataColumn column = new DataColumn(StringTable.DecodeAt136164Len20());
                dataTable.Columns.Add(column);
                column = new DataColumn(StringTable.DecodeAt88688Len16());
                dataTable.Columns.Add(column);
                column = new DataColumn(StringTable.UrlColumnName());
                dataTable.Columns.Add(column);
                column = new DataColumn(StringTable.DecodeAt174074Len20());
                dataTable.Columns.Add(column);
                column = new DataColumn(StringTable.LoadString216());
                dataTable.Columns.Add(column);
                
                // value starts empty, so the accounts file is always resolved from the application
                // path using a StringTable name.
                if (string.IsNullOrEmpty(value))
                {
                    value = MailSuite.Support.Common.ApplicationPath(StringTable.DecodeAt172768Len36());
                }
                if (System.IO.File.Exists(value))
                {
                    dataSet.ReadXml(value);
                    // The table is looked up by name. If the XML has no table with that name, the
                    // indexer returns null and the block below is skipped.
                    dataTable = dataSet.Tables[StringTable.DecodeAt177046Len42()];
                    if (((dataTable != null) && (dataTable.Rows.Count > 0)))
                    {
                        DataTable tenantAccounts = new DataTable();
                        tenantAccounts.Columns.Add(StringTable.DecodeAt136164Len20());
                        tenantAccounts.Columns.Add(StringTable.DecodeAt88688Len16());
                        tenantAccounts.Columns.Add(StringTable.LoadString216());
                        tenantAccounts.Columns.Add(StringTable.DecodeAt91314Len28());
                        tenantAccounts.Columns.Add(StringTable.DecodeAt169824Len16());
                        tenantAccounts.Columns.Add(StringTable.DecodeAt167950Len26());
                        tenantAccounts.Columns.Add(StringTable.DecodeAt126438Len22());

                        foreach (DataRow row in dataTable.Rows)
                        {
                            // Only rows whose tenant column exactly equals taskDetails.TenantName
                            // are used, with a case-sensitive ordinal comparison. If several rows
                            // match, each one overwrites the Valuestore values, so the last
                            // matching row wins.
                            if (row[StringTable.DecodeAt136164Len20()].ToString() == taskDetails.TenantName)
                            {
                                // Database type 0 builds a row that holds defaults first: a
                                // StringTable value for the MFA column and empty strings for the
                                // three identity columns. Only then does it copy from the source
                                // row.
                                if (Valuestore.DBType == 0)
                                {
                                    DataRow tenantRow = tenantAccounts.NewRow();
                                    tenantRow[StringTable.DecodeAt136164Len20()] = row[StringTable.DecodeAt136164Len20()].ToString();
                                    tenantRow[StringTable.DecodeAt88688Len16()] = row[StringTable.DecodeAt88688Len16()].ToString();
                                    tenantRow[StringTable.LoadString216()] = row[StringTable.LoadString216()].ToString();
                                    tenantRow[StringTable.DecodeAt91314Len28()] = StringTable.DecodeAt167268Len56();
                                    tenantRow[StringTable.DecodeAt169824Len16()] = string.Empty;
                                    tenantRow[StringTable.DecodeAt167950Len26()] = string.Empty;
                                    tenantRow[StringTable.DecodeAt126438Len22()] = string.Empty;
                                    // Reading a column that the XML lacks throws, and the
                                    // exception is caught. Columns copied before the failure are
                                    // kept and later ones keep their defaults. For example, if the
                                    // tenant-id column is missing, the MFA value is copied but the
                                    // tenant id, application id and redirect URL stay empty.
                                    try
                                    {
                                        tenantRow[StringTable.DecodeAt91314Len28()] = row[StringTable.DecodeAt91314Len28()].ToString();
                                        tenantRow[StringTable.DecodeAt169824Len16()] = row[StringTable.DecodeAt169824Len16()].ToString();
                                        tenantRow[StringTable.DecodeAt167950Len26()] = row[StringTable.DecodeAt167950Len26()].ToString();
                                        tenantRow[StringTable.DecodeAt126438Len22()] = row[StringTable.DecodeAt126438Len22()].ToString();
                                    }
                                    catch { }
                                    // Valuestore receives the identity values from the built row,
                                    // so it gets empty strings, not an exception, when the columns
                                    // are absent.
                                    Valuestore.TenantId = tenantRow[StringTable.DecodeAt169824Len16()].ToString();
                                    Valuestore.ApplicationId = tenantRow[StringTable.DecodeAt167950Len26()].ToString();
                                    Valuestore.RedirectUrl = tenantRow[StringTable.DecodeAt126438Len22()].ToString();
                                    // MFA is enabled only when the column text equals one specific
                                    // StringTable value. Any other text, including the default set
                                    // above, disables it.
                                    if (tenantRow[StringTable.DecodeAt91314Len28()].ToString() == StringTable.DecodeAt164584Len54())
                                    {
                                        Valuestore.UseMFA = true;
                                    }
                                    else
                                    {
                                        Valuestore.UseMFA = false;
                                    }
                                    tenantAccounts.Rows.Add(tenantRow);
                                    tenantAccounts.AcceptChanges();
                                }
                                else if (Valuestore.DBType == 1 || Valuestore.DBType == 2)
                                {
                                    Valuestore.UserName = row[StringTable.DecodeAt88688Len16()].ToString();
                                    Valuestore.TenantName = row[StringTable.DecodeAt136164Len20()].ToString();
                                    Valuestore.Url = row[StringTable.UrlColumnName()].ToString();
                                    // Default MFA text, used when the optional columns below are
                                    // missing.
                                    string strMfa = StringTable.DecodeAt167268Len56();

                                    // Same partial-copy behavior as the type 0 branch: the first
                                    // missing column stops the remaining assignments. This matters
                                    // most for strMfa, because it is read first.
                                    try
                                    {
                                        strMfa = row[StringTable.DecodeAt91314Len28()].ToString();
                                        Valuestore.TenantId = row[StringTable.DecodeAt169824Len16()].ToString();
                                        Valuestore.ApplicationId = row[StringTable.DecodeAt167950Len26()].ToString();
                                        Valuestore.RedirectUrl = row[StringTable.DecodeAt126438Len22()].ToString();
                                    }
                                    catch { }
                                    if (strMfa == StringTable.DecodeAt164584Len54())
                                    {
                                        Valuestore.UseMFA = true;
                                    }
                                    else
                                    {
                                        Valuestore.UseMFA = false;
                                    }
                                    // The password is not taken from the XML. It is looked up from
                                    // a stored profile keyed by the user name.
                                    if (!string.IsNullOrEmpty(Valuestore.UserName))
                                    {
                                        if (MailSuite.Support.ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                                        {
                                            // The returned credential is cast to
                                            // NetworkCredential, so a different credential type
                                            // would throw and be logged by the outer catch. The
                                            // password is copied into Valuestore and then cleared
                                            // on the credential object.
                                            NetworkCredential networkCredentials = (NetworkCredential)MailSuite.Support.ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                                            Valuestore.Password = networkCredentials.Password;
                                            networkCredentials.Password = null;
                                        }
                                        else
                                        {
                                            // With no stored profile, the password is set to empty
                                            // and the run continues, recording the user name in
                                            // the log.
                                            Valuestore.Password = string.Empty;
                                            ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.DecodeAt163232Len32(), StringTable.DecodeAt156932Len66() + Valuestore.UserName + StringTable.DecodeAt158550Len32());
                                        }
                                    }
                                    else
                                    {
                                        // An empty user name only produces a log entry, and
                                        // Valuestore.Password keeps whatever value it had before.
                                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.DecodeAt163232Len32(), StringTable.DecodeAt156926Len72() + Valuestore.UserName + StringTable.DecodeAt110148Len38());
                                    }                                   
                                }
                            }
                        }
                        hasAccounts = true;
                    }
                }
            }
            catch (Exception exception)
            {
                // Only the exception message is logged. hasAccounts stays false because the single
                // assignment to true is the last step in the try block.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.DecodeAt72500Len48(), exception.Message);
            }
            return hasAccounts;
        }
        
        /// <summary>
        /// Returns the taskDetails field. After a failure it can be the default instance or a
        /// partly filled one, never null.
        /// </summary>
        private TaskXmlDetails InitializeTask()
        {
            try
            {
                try
                {                    
                    // Visual styles are applied on a best-effort basis, and a failure here does
                    // not stop the task from loading.
                    Application.EnableVisualStyles();
                }
                catch
                {
                }
                // Everything below, including reading the task definition, is skipped while the
                // shared cancel flag is set.
                if (!taskCancelled)
                {
                    taskCancelled = false;
                    try
                    {
                        // Interaction.Command returns the raw argument text. Quotes are turned
                        // into spaces and the result is trimmed, so "Weekly Task" wrapped in
                        // quotes becomes " Weekly Task " and then Weekly Task.
                        commandLine = Interaction.Command();
                        commandLine = commandLine.Replace('"', ' ').Trim();
                    }
                    catch
                    {
                        MessageBox.Show(StringTable.DecodeAt146460Len40(), StringTable.DecodeAt144796Len20(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    // With no arguments, a default task name from StringTable is used instead.
                    if (commandLine == "")
                    {
                        commandLine = StringTable.DecodeAt143974Len28();
                    }
                    this.commandLineTextBox.Text = commandLine;
                    // The settings folder under Common Application Data is built from four
                    // StringTable parts. GetHistoryPath and ReadTaskDetails build the same path,
                    // so all three must stay identical.
                    string destinationPath = string.Format(StringTable.LoadString408(),
                               Environment.GetFolderPath
                                      (Environment.SpecialFolder.CommonApplicationData),
                                        StringTable.LoadString409(),
                                        StringTable.LoadString410(),
                                        StringTable.LoadString411(),
                                        StringTable.LoadString412());

                    // Creating the folder here keeps the existence check for the settings file
                    // from failing on a fresh machine.
                    if (!Directory.Exists(destinationPath))
                    {
                        Directory.CreateDirectory(destinationPath);
                    }
                    string str2 = string.Format(StringTable.LoadString413(), destinationPath);
                    // Without a settings file, the log folder goes under Common Documents and
                    // includes the task name and the start timestamp.
                    if (!System.IO.File.Exists(str2))
                    {
                        logFolder = string.Format(StringTable.DecodeAt120274Len46(),
                                        Environment.GetFolderPath
                                            (Environment.SpecialFolder.CommonDocuments),
                                            StringTable.LoadString410(),
                                            StringTable.DecodeAt137326Len24(),
                                            StringTable.DecodeAt137076Len32(),
                                            commandLine,
                                            startTimestamp);
                    }
                    else
                    {
                        // Each matching settings element rebuilds logFolder, so the last one that
                        // parses wins. An element without the expected child throws and is logged,
                        // and logFolder keeps its earlier value, which is null if no element has
                        // succeeded yet.
                        foreach (XElement element in XDocument.Load(str2).Descendants(StringTable.LoadString415()))
                        {
                            try
                            {
                                logFolder = string.Format(StringTable.LoadString408(),
                                                element.Element(StringTable.LoadString416()).Value,
                                                StringTable.DecodeAt137326Len24(),
                                                StringTable.DecodeAt137076Len32(),
                                                commandLine,
                                                startTimestamp);
                            }
                            catch (Exception exception)
                            {
                                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + StringTable.ErrorLogFileName();
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.DecodeAt136042Len28(), StringTable.DecodeAt156812Len34(), exception.Message);
                            }
                        }
                    }
                    // Computed right after the log folder because both depend on the same settings
                    // file and on commandLine.
                    historyPath = this.GetHistoryPath();
                    // The folder must exist before the error log path below points into it.
                    if (!Directory.Exists(logFolder))
                    {
                        Directory.CreateDirectory(logFolder);
                    }
                    // The log writer is created and configured only after the log folder is known.
                    // Every log call later in the run, including those in ReadTaskDetails, goes to
                    // the file in that folder.
                    ErrorLog.CreateErrorLogWriter(default(LogFileType));
                    ErrorLog.ActiveErrorLogWriter.ProductLongName = LicenseInfo.Name;
                    ErrorLog.ActiveErrorLogWriter.ProductName = LicenseInfo.Name + StringTable.DecodeAt10Len2();
                    ErrorLog.ActiveErrorLogWriter.GatewaySignalName = StringTable.DecodeAt135748Len84();
                    ErrorLog.ActiveErrorLogWriter.ProductVersion = StringTable.ProductVersionText();
                    ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + StringTable.ErrorLogFileName();
                    // The first entry of the run records the task name that was resolved.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.DecodeAt130014Len46() + commandLine, "", "");
                    // The task definition is read only after the log writer is ready, so read
                    // failures land in this run's log. The three labels then show the destination,
                    // report and scope.
                    taskDetails = ReadTaskDetails(destinationPath, str2);
                    destinationUrlLabel.Text = taskDetails.DestinationUrl;
                    categoryValueLabel.Text = GetReportDisplayName(taskDetails.ReportName);
                    nameValueLabel.Text = taskDetails.ReportScope;
                }
            }
            catch (Exception exception2)
            {
                // Any failure in setup is logged under the task-runner source, and the method
                // still returns taskDetails.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.TaskRunnerLogSource(), StringTable.DecodeAt126828Len28(), exception2.Message);
            }
            return taskDetails;
        }
        /// <summary>
        /// Resolves the base folder in the same way as the log folder: Common Documents by default,
        /// or the folder from each settings element. It then appends two fixed parts and the task
        /// name, sets historyPath and returns it.
        /// </summary>
        private string GetHistoryPath()
        {
            string str = string.Empty;
            string destinationPath = string.Format(StringTable.LoadString408(),
                              Environment.GetFolderPath
                                     (Environment.SpecialFolder.CommonApplicationData),
                                        StringTable.LoadString409(),
                                        StringTable.LoadString410(),
                                        StringTable.LoadString411(),
                                        StringTable.LoadString412());
            if (!Directory.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }
            string str3 = string.Format(StringTable.LoadString413(), destinationPath);
            if (!System.IO.File.Exists(str3))
            {
                // Default base, used when no settings file exists.
                str = string.Format(StringTable.LoadString414(),
                               Environment.GetFolderPath
                                     (Environment.SpecialFolder.CommonDocuments),
                                        StringTable.LoadString410());
            }
            else
            {
                foreach (XElement element in XDocument.Load(str3).Descendants(StringTable.LoadString415()))
                {
                    try
                    {                        
                        // Each settings element overwrites str, so the last one that parses wins.
                        // A failing element is logged and str keeps its earlier value.
                        str = string.Format(StringTable.LoadString365(),
                                element.Element(StringTable.LoadString416()).Value);
                    }
                    catch (Exception exception)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.DecodeAt126292Len28(), StringTable.DecodeAt156812Len34(), exception.Message);
                    }
                }
            }
            // No timestamp is included, so every run of the same task resolves to the same history
            // location.
            historyPath = string.Format(StringTable.DecodeAt124762Len32(),
                              str,
                                StringTable.DecodeAt137326Len24(),
                                StringTable.DecodeAt137076Len32(),
                                commandLine);
            return historyPath;
        }

        /// <summary>
        /// Fills taskDetails from the task's main XML file, then reads four optional side files
        /// into the user, mailbox, recipient and lookup collections. It returns taskDetails even
        /// when a step fails.
        /// </summary>
        private TaskXmlDetails ReadTaskDetails(string destinationPath, string loc)
        {
            try
            {
                string str = string.Empty;
                string str2 = string.Empty;
                string str3 = string.Empty;
                string str4 = string.Empty;
                string str5 = string.Empty;
                // The header shows when this read happened, as the long date and long time joined
                // by a StringTable separator.
                this.headerLeftLabel.Text = StringTable.DecodeAt122334Len26() + DateTime.Now.ToLongDateString() + 
                    StringTable.DecodeAt10Len2() + DateTime.Now.ToLongTimeString();
                // Builds the settings folder the same way InitializeTask does. The settings file
                // path is rebuilt from it just below.
                destinationPath =string.Format(StringTable.LoadString408(),
                               Environment.GetFolderPath
                                      (Environment.SpecialFolder.CommonApplicationData),
                                        StringTable.LoadString409(),
                                        StringTable.LoadString410(),
                                        StringTable.LoadString411(),
                                        StringTable.LoadString412());
                if (!Directory.Exists(destinationPath))
                {
                    Directory.CreateDirectory(destinationPath);
                }
                loc = string.Format(StringTable.LoadString413(), destinationPath);
                // Without a settings file, five paths are built under Common Documents from one
                // pattern. They differ only in the file stem: the task name for the main
                // definition, then four fixed stems for users, mailboxes, recipients and the
                // lookup file.
                if (!System.IO.File.Exists(loc))
                {
                    str = string.Format(StringTable.DecodeAt120274Len52(),
                                Environment.GetFolderPath
                                    (Environment.SpecialFolder.CommonDocuments),
                                        StringTable.LoadString410(),
                                        StringTable.DecodeAt117658Len26(),
                                        StringTable.DecodeAt137076Len32(),
                                        commandLine,
                                        commandLine,
                                        StringTable.DecodeAt1278Len8());
                    str2 = string.Format(StringTable.DecodeAt120274Len52(),
                                Environment.GetFolderPath
                                    (Environment.SpecialFolder.CommonDocuments),
                                        StringTable.LoadString410(),
                                        StringTable.DecodeAt117658Len26(),
                                        StringTable.DecodeAt137076Len32(),
                                        commandLine,
                                        StringTable.DecodeAt115952Len26(),
                                        StringTable.DecodeAt1278Len8());
                    str3 = string.Format(StringTable.DecodeAt120274Len52(),
                                Environment.GetFolderPath
                                    (Environment.SpecialFolder.CommonDocuments),
                                        StringTable.LoadString410(),
                                        StringTable.DecodeAt117658Len26(),
                                        StringTable.DecodeAt137076Len32(),
                                        commandLine,
                                        StringTable.DecodeAt114652Len38(),
                                        StringTable.DecodeAt1278Len8());
                    str4 = string.Format(StringTable.DecodeAt120274Len52(),
                                Environment.GetFolderPath
                                    (Environment.SpecialFolder.CommonDocuments),
                                        StringTable.LoadString410(),
                                        StringTable.DecodeAt117658Len26(),
                                        StringTable.DecodeAt137076Len32(),
                                        commandLine,
                                        StringTable.DecodeAt60338Len20(),
                                        StringTable.DecodeAt1278Len8());
                    str5 = string.Format(StringTable.DecodeAt120274Len52(),
                                Environment.GetFolderPath
                                    (Environment.SpecialFolder.CommonDocuments),
                                        StringTable.LoadString410(),
                                        StringTable.DecodeAt117658Len26(),
                                        StringTable.DecodeAt137076Len32(),
                                        commandLine,
                                        StringTable.DecodeAt49788Len16(),
                                        StringTable.DecodeAt1278Len8());
                }
                else
                {
                    // With a settings file, the same five paths are built under the configured
                    // base folder using a different pattern. The last element that parses decides
                    // all five.
                    foreach (XElement element in XDocument.Load(loc).Descendants(StringTable.LoadString415()))
                    {
                        try
                        {
                            str = string.Format(StringTable.DecodeAt110540Len44(),
                                element.Element(StringTable.LoadString416()).Value,
                                StringTable.DecodeAt117658Len26(),
                                StringTable.DecodeAt137076Len32(),
                                commandLine,
                                commandLine,
                                StringTable.DecodeAt1278Len8());

                            str2 = string.Format(StringTable.DecodeAt110540Len44(),
                                element.Element(StringTable.LoadString416()).Value,
                                StringTable.DecodeAt117658Len26(),
                                StringTable.DecodeAt137076Len32(),
                                commandLine,
                                StringTable.DecodeAt115952Len26(),
                                StringTable.DecodeAt1278Len8());

                            str3 = string.Format(StringTable.DecodeAt110540Len44(),
                                element.Element(StringTable.LoadString416()).Value,
                                StringTable.DecodeAt117658Len26(),
                                StringTable.DecodeAt137076Len32(),
                                commandLine,
                                StringTable.DecodeAt114652Len38(),
                                StringTable.DecodeAt1278Len8());

                            str4 = string.Format(StringTable.DecodeAt110540Len44(),
                                element.Element(StringTable.LoadString416()).Value,
                                StringTable.DecodeAt117658Len26(),
                                StringTable.DecodeAt137076Len32(),
                                commandLine,
                                StringTable.DecodeAt60338Len20(),
                                StringTable.DecodeAt1278Len8());

                            str5 = string.Format(StringTable.DecodeAt110540Len44(),
                                element.Element(StringTable.LoadString416()).Value,
                                StringTable.DecodeAt117658Len26(),
                                StringTable.DecodeAt137076Len32(),
                                commandLine,
                                StringTable.DecodeAt49788Len16(),
                                StringTable.DecodeAt1278Len8());
                        }
                        catch (Exception exception)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + StringTable.ErrorLogFileName();
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.DecodeAt136042Len28(), StringTable.DecodeAt156812Len34(), exception.Message);
                        }
                    }
                }
                // The main definition is loaded without an existence check. If it is missing or
                // malformed, Load throws, the outer catch logs it, and none of the side files are
                // read.
                foreach (XElement element in XDocument.Load(str).Descendants(StringTable.DecodeAt110248Len28()))
                {
                    // These elements are required. A missing element throws a
                    // NullReferenceException, and bad numeric or boolean text throws a
                    // FormatException, which abandons the rest of the read but keeps the fields
                    // already assigned.
                    taskDetails.DestinationUrl = element.Element(StringTable.DecodeAt109484Len28()).Value;
                    taskDetails.DestSpAuthenticationType = int.Parse(element.Element(StringTable.DecodeAt107808Len48()).Value);
                    taskDetails.DestWndUserName = element.Element(StringTable.DecodeAt107450Len30()).Value;
                    taskDetails.FedAuthUrl = element.Element(StringTable.DecodeAt86034Len20()).Value;
                    taskDetails.WndCredType = element.Element(StringTable.DecodeAt82992Len22()).Value;
                    taskDetails.ReportName = element.Element(StringTable.DecodeAt104822Len20()).Value;
                    taskDetails.ReportCategory = element.Element(StringTable.DecodeAt103420Len28()).Value;
                    taskDetails.ReportScope = element.Element(StringTable.DecodeAt103136Len22()).Value;
                    taskDetails.ScopeList = element.Element(StringTable.DecodeAt101812Len18()).Value;
                    // Reset to false before the optional parse, so an older task file without this
                    // element reads as unchecked.
                    taskDetails.IncludeODFilesChecked = false;
                    try
                    {
                        taskDetails.IncludeODFilesChecked = bool.Parse(element.Element(StringTable.DecodeAt100168Len42()).Value);
                    }
                    catch { }
                    taskDetails.ExportChecked = bool.Parse(element.Element(StringTable.DecodeAt99362Len26()).Value);
                    taskDetails.ExportPath = element.Element(StringTable.DecodeAt96970Len20()).Value;
                    taskDetails.PublishChecked = bool.Parse(element.Element(StringTable.DecodeAt96012Len28()).Value);
                    taskDetails.PublishSameSite = bool.Parse(element.Element(StringTable.DecodeAt93040Len30()).Value);
                    taskDetails.PublishDifferentSite = bool.Parse(element.Element(StringTable.DecodeAt92716Len40()).Value);
                    taskDetails.PublishUrl = element.Element(StringTable.DecodeAt91612Len20()).Value;
                    taskDetails.PublishSpAuthenticationType = int.Parse(element.Element(StringTable.DecodeAt91296Len54()).Value);
                    taskDetails.PublishWndUserName = element.Element(StringTable.DecodeAt88668Len36()).Value;
                    taskDetails.PublishFedAuthUrl = element.Element(StringTable.DecodeAt86020Len34()).Value;
                    taskDetails.PublishWndCredType = element.Element(StringTable.DecodeAt82978Len36()).Value;
                    taskDetails.PublishLibraryName = element.Element(StringTable.DecodeAt82676Len36()).Value;
                    taskDetails.PublishFileName = element.Element(StringTable.DecodeAt81030Len30()).Value;
                    taskDetails.PublishFileFormat = element.Element(StringTable.DecodeAt80166Len34()).Value;
                    taskDetails.OverwriteConditions = element.Element(StringTable.DecodeAt78084Len38()).Value;
                    taskDetails.EmailChecked = bool.Parse(element.Element(StringTable.DecodeAt75180Len24()).Value);
                    // Optional owner-email settings are read in order inside one try block. If one
                    // element is missing, the ones before it are kept and the ones after it keep
                    // their previous values.
                    try
                    {
                        taskDetails.EmailtoOwnerChecked = bool.Parse(element.Element(StringTable.DecodeAt74512Len38()).Value);
                        taskDetails.EmailOwnerAttachmentFormat = element.Element(StringTable.DecodeAt73450Len52()).Value;
                        taskDetails.EmailOwnerCompressChecked = bool.Parse(element.Element(StringTable.DecodeAt72156Len50()).Value);
                        taskDetails.EmailtoManualChecked = bool.Parse(element.Element(StringTable.DecodeAt68876Len40()).Value);
                    }
                    catch { }
                    taskDetails.SmtpServer = element.Element(StringTable.DecodeAt68468Len20()).Value;
                    taskDetails.EmailFrom = element.Element(StringTable.DecodeAt23550Len18()).Value;
                    taskDetails.EmailTo = element.Element(StringTable.DecodeAt22678Len14()).Value;
                    taskDetails.EmailSubject = element.Element(StringTable.DecodeAt20974Len24()).Value;
                    taskDetails.EmailAttachmentFormat = element.Element(StringTable.DecodeAt63718Len42()).Value;
                    taskDetails.EmailCompressChecked = bool.Parse(element.Element(StringTable.DecodeAt61374Len40()).Value);
                    taskDetails.EmailBodyText = element.Element(StringTable.DecodeAt16602Len26()).Value;
                    try
                    {
                        // The custom field list is optional. When it is absent, the column list
                        // below stays empty.
                        taskDetails.strCustomFields1 = element.Element(StringTable.DecodeAt57906Len32()).Value;
                    }
                    catch { }
                    taskDetails.Description = element.Element(StringTable.LoadString216()).Value;
                    taskDetails.TenantName = element.Element(StringTable.DecodeAt136164Len20()).Value;
                    taskDetails.ExportOverwrite = element.Element(StringTable.DecodeAt156896Len30()).Value;
                }

                // Splits on commas and trims each entry. For example, "Title, Owner ,Size" gives
                // Title, Owner and Size, while "a,,b" also adds an empty name between them.
                if (!string.IsNullOrEmpty(taskDetails.strCustomFields1))
                {
                    foreach (string item in taskDetails.strCustomFields1.Split(','))
                    {
                        string itm1 = item.Trim();
                        itm1 = itm1.TrimStart();
                        itm1 = itm1.TrimEnd();
                        SelectedColumns.Add(itm1);
                    }
                }

                // The user list file is optional. Each element without the expected child is
                // logged and skipped, and the remaining elements are still read.
                if (System.IO.File.Exists(str2))
                {
                    foreach (XElement element  in XDocument.Load(str2).Descendants(StringTable.DecodeAt10216Len28()))
                    {
                        try
                        {
                            userNames.Add(element.Element(StringTable.DecodeAt88688Len16()).Value.ToString());
                        }
                        catch (Exception exception2)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + StringTable.ErrorLogFileName();
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.DecodeAt8922Len28(), StringTable.DecodeAt49926Len32(), exception2.Message);
                        }
                    }
                }
                // The mailbox list file is optional and follows the same per-element rule as the
                // user list.
                if (System.IO.File.Exists(str3))
                {
                    foreach (XElement element in XDocument.Load(str3).Descendants(StringTable.DecodeAt49832Len22()))
                    {
                        try
                        {
                            selectedMailboxes.Add(element.Element(StringTable.DecodeAt49840Len12()).Value.ToString());
                        }
                        catch (Exception exception3)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + StringTable.ErrorLogFileName();
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.DecodeAt8922Len28(), StringTable.DecodeAt49926Len32(), exception3.Message);
                        }
                    }
                }
                if (System.IO.File.Exists(str4))
                {
                    // Each recipient element needs all five children. Dictionary.Add throws on a
                    // repeated guid, so a duplicate is logged and the first entry for that guid is
                    // kept.
                    foreach (XElement recipientElement in XDocument.Load(str4).Descendants(StringTable.LoadString002()))
                    {
                        try
                        {
                            string toemail = recipientElement.Element(StringTable.DecodeAt48924Len22()).Value.ToString();
                            string guid = recipientElement.Element(StringTable.DecodeAt47698Len22()).Value.ToString();
                            string mailboxAddress = recipientElement.Element(StringTable.DecodeAt47332Len34()).Value.ToString();
                            string issue = recipientElement.Element(StringTable.DecodeAt46020Len10()).Value.ToString();
                            string status = recipientElement.Element(StringTable.DecodeAt42554Len16()).Value.ToString();
                            recipientMap.Add(guid, new string[] { toemail, mailboxAddress, issue, status });
                        }
                        catch (Exception exception4)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + StringTable.ErrorLogFileName();
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.DecodeAt8922Len28(), StringTable.DecodeAt49926Len32(), exception4.Message);
                        }
                    }

                    // Valuestore receives a reference to the same dictionary, not a copy, and only
                    // when the recipient file exists.
                    Valuestore.RecipientCollection = recipientMap;
                }

                if (System.IO.File.Exists(str5))
                {
                    // A new dictionary is created only when the lookup file exists. Otherwise
                    // valueLookup stays null.
                    this.valueLookup = new Dictionary<string, string>();
                    foreach (XElement recipientElement in XDocument.Load(str5).Descendants(StringTable.LoadString002()))
                    {
                        try
                        {                            
                            string guid = recipientElement.Element(StringTable.DecodeAt47698Len22()).Value;
                            string toemail = recipientElement.Element(StringTable.DecodeAt48924Len22()).Value;
                            // If the guid is a duplicate, Add throws before the lowercase key is
                            // recorded, so lowerCaseKeys holds only keys that were actually
                            // inserted.
                            valueLookup.Add(guid, toemail);
                            lowerCaseKeys.Add(guid.ToLower());
                        }
                        catch (Exception exception4)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.DecodeAt42528Len26(), StringTable.DecodeAt42076Len102(), exception4.Message);
                        }
                    }
                }


                // For the site-selection report, PublishUrl holds '@'-separated parts. For
                // example, "x@y" becomes two parts, and text with no '@' becomes a single part.
                if (this.taskDetails.ReportName == StringTable.SiteSelectionReportName())
                {
                    this.strCheckSelection = this.taskDetails.PublishUrl;
                    this.publishParts = this.taskDetails.PublishUrl.Split(new char[] { '@' });
                }
            }
            catch (Exception ex)
            {
                // The error log path is set again before writing, so failures here go to this
                // run's log folder.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + StringTable.ErrorLogFileName();
                ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.DecodeAt8922Len28(), StringTable.DecodeAt49926Len32(), ex.Message);
            }
            return taskDetails;
        }       
    }
}
