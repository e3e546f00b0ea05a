using System;
using System.IO;
using Pelvera.Office.Application.Text;
using System.Xml.Serialization;
using Pelvera.Office.Application.WindowsManagement;
using Pelvera.Office.Application.Logging;
namespace MailSuite.Support
{
    #region ProductInformation

    /// <summary>
    /// This class holds the necessary Information 
    /// for the Product Recognition (Such as Product,Module Name,Version etc)
    /// and EVAL installer data
    /// Also contains the Folder and File Names
    /// </summary>
    public class Product
    {
        #region EvalType Enumeration Definition

        /// <summary>
        /// Enumeration for License Type
        /// </summary>
        public enum EvalTypeEnum
        {
            /// <summary>
            /// License Expired
            /// </summary>
            Expired = 0,
            /// <summary>
            /// License Type Eval
            /// </summary>
            Eval,
            /// <summary>
            /// License Type Full License
            /// </summary>
            Full,
            /// <summary>
            /// License Type NFR License
            /// </summary>
            NFRLicense,
            /// <summary>
            /// License Type MultiSever
            /// </summary>
            MultiServer,
            /// <summary>
            /// License Type Consulting
            /// </summary>
            Consulting
        }

        #endregion


        #region Product Informations

        /// <summary>
        /// Holds the ModuleName
        /// </summary>
        public const string ModuleName = "MailSuiteSupport-Product";

        /// <summary>
        /// Holds the ProductShortName
        /// </summary>
        public const string ProductShortName = "Office 365 Suite";

        /// <summary>
        /// Holds the ProductLongName
        /// </summary>
        public const string ProductLongName = "Fabrikam Office 365 Management Suite";

        /// <summary>
        /// Product short version used for eval key validation
        /// </summary>
        public const string ProductShortVersion = "v6.3";

        /// <summary>
        /// Holds the Error Log FileName
        /// </summary>
        public const string ErrorLogFileName = "Fabrikam Office 365 Management Suite ErrorLog.txt";

        /// <summary>
        /// Holds the XmlSettingsFolderName
        /// </summary>
        public const string XmlSettingsFolderName = "Fabrikam Office 365 Management Suite Settings";

        /// <summary>
        /// Holds the ServerSetting FileName
        /// </summary>
        public const string ServerSettingsFileName = "ServerSettings.XML";

        /// <summary>
        /// Holds the ProfileDescription FileName
        /// </summary>
        public const string ProfileDescriptionFileName = "ProfileDescription.XML";

        /// <summary>
        /// Holds the Copyright.
        /// </summary>
        public const string CopyRight = "Copyright © 2015-2021 Fabrikam Inc. All Rights Reserved.";

        /// <summary>
        /// Contact E-mail.
        /// </summary>
        public const string Contact = "Email: support@fabrikam.example   Web: www.fabrikam.example";

        /// <summary>
        /// Holds the Module Name. (It is only used to verify the credential profile product - Change only during the product integration)
        /// </summary>
        public const string ReporterModuleName = "Exchange Reports";

        /// <summary>
        /// Holds the Product name with Version. (full name)
        /// </summary>
        public const string ProductNameWithVersion = "Fabrikam Office 365 Management Suite v6.3";

        /// <summary>
        /// Holds the Exchange Reporter Module Version.
        /// </summary>
        public const string ExchgReporterModuleVersion = "6.3";

        /// <summary>
        /// Holds the SharePoint Reporter Module Version.
        /// </summary>
        public const string SPReporterModuleVersion = "6.3";

        /// <summary>
        /// Holds the Export Module Version.
        /// </summary>
        public const string ExportModuleVersion = "6.0";

        /// <summary>
        /// Holds the Manager Module Version.
        /// </summary>
        public const string ManagerModuleVersion = "6.2";

        /// <summary>
        /// Holds the Audit Module Version
        /// </summary>
        public const string AuditModuleVersion = "3.2";

        /// <summary>
        /// Holds the Main product version - to Mitigate with MEXSuit (Common Download repository)
        /// </summary>
        public const string MainProductVersion = "6.3";

        /// <summary>
        /// Migration Planning version
        /// </summary>
        public const string MigrationPlanningVersion = "1.2";

        /// <summary>
        /// Teams version
        /// </summary>
        public const string TeamsVersion = "1.1";

        /// <summary>
        /// Holds the  <code>ModulesCount</code> Integrated with the product.(Change only during the product Integration)
        /// </summary>
        public const int ModulesCount = 6;

        #endregion
        #region Product Eval Informations

        #region PublicVariables

        /// <summary>
        /// Public <code>EvalTypeEnum</code> Instance holds the License Status
        /// </summary>
        public static EvalTypeEnum EvalType;

        /// <summary>
        /// Public <code>bool</code> Instance holds the EvalPeriod Status
        /// </summary>
        public static bool isEvalPeriodStarted;

        /// <summary>
        /// Public <code>bool</code> Instance holds the EvalPeriodExpired Status
        /// </summary>
        public static bool isEvalPeriodExpired;

        /// <summary>
        /// Public <code>string</code> Instance holds the License Type
        /// </summary>
        public static string LicenseType;

        /// <summary>
        /// Public <code>string</code> Instance holds the License Description
        /// </summary>
        public static string LicenseDescription;

        /// <summary>
        /// Public <code>string</code> Instance holds the License DisplayName
        /// </summary>
        public static string LicenseDisplayName;

        /// <summary>
        /// Public <code>string</code> Instance holds the License Edition(PS | MS)
        /// </summary>
        public static string LicenseEdition;

        /// <summary>
        /// Public <code>string</code> Instance holds the Customer Name of the License
        /// </summary>
        public static string CustomerName;

        /// <summary>
        /// Public <code>string</code> Instance holds the ValidFrom DisplayName
        /// </summary>
        public static string ValidFromDisplayName;

        /// <summary>
        /// Public <code>string</code> Instance holds the ValidFromDate
        /// </summary>
        public static string ValidFromDate;

        /// <summary>
        /// Public <code>string</code> Instance holds the ValidUntilDate
        /// </summary>
        public static string ValidUntilDate;

        /// <summary>
        /// Public <code>string</code> Instance holds the ValidUntil DisplayName
        /// </summary>
        public static string ValidUntilDisplayName;

        /// <summary>
        /// Public <code>string</code> Instance holds the EvalNthDay
        /// </summary>
        public static string EvalNthDay;

        /// <summary>
        /// Public <code>string</code> Instance holds the EvalTotalPeriod
        /// </summary>
        public static string EvalTotalPeriod;

        /// <summary>
        /// Public <code>string</code> Instance holds the DayOn Message
        /// </summary>
        public static string EvalMessage;

        /// <summary>
        /// Public <code>string</code> Instance holds the DayOn Message
        /// </summary>
        public static string EvalDayOnMessage;

        /// <summary>
        /// Public <code>string</code> Instance holds the EvalURL
        /// </summary>
        public static string EvalUrl;

        /// <summary>
        /// Public <code>string</code> Instance holds the EvalURL after converting into DecryptedURL
        /// </summary>
        public static string DecryptedEvalUrl;

        #endregion
        #endregion

        #region Local Variables

        /// <summary>
        /// holds the HiddenAppdata Path i.e.Common Application Data
        /// </summary>
        public static string hiddenAppDataPath;

        /// <summary>
        /// holds the settings Path
        /// </summary>
        static string settingsFilePath;

        /// <summary>
        /// holds the Current Configuration Data
        /// </summary>
        static string currentConfigData;

        /// <summary>
        /// holds the application data folder name
        /// </summary>
        public static string appDataFolderName = "Fabrikam Office 365 Management Suite";

        /// <summary>
        /// holds the path to the Document folder.
        /// </summary>
        public static string DocumentPathFolder = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), appDataFolderName);

        /// <summary>
        /// holds the settingsFolderPath
        /// </summary>
        public static string settingsFolderPath = DocumentPathFolder + "\\" + XmlSettingsFolderName;

        /// <summary>
        /// holds the TasksettingsFolderPath (Used in Task Manager only)
        /// </summary>
        public static string TasksettingsFolderPath = DocumentPathFolder + "\\" + XmlTaskSettingsFolderName;

        /// <summary>
        /// holds the TasksExportFolderPath (Used in Task Manager only)
        /// </summary>
        public static string TasksExportFolderPath = DocumentPathFolder + "\\" + XmlExportFolderName;

        /// <summary>
        /// Holds the Table Name - SMTP Server Settings
        /// </summary>
        public static string SMTPServerSettingsTableName = "tblSMTPServerSettings";

        /// <summary>
        /// Holds the Table Name - Directory Server Settings
        /// </summary>
        public static string DirectoryServerSettingsTableName = "tblConnServerSettings";

        /// <summary>
        /// Holds the Table Name - Tenant Settings
        /// </summary>
        public static string TenantSettingsTableName = "tblExchServerSettings";

        /// <summary>
        /// Holds the Table Name - Database Settings
        /// </summary>
        public static string DatabaseSettingsTableName = "tblSQLServerSettings";
        #endregion

        #region Migration Planning Variables
        /// <summary>
        /// Holds the product name - Migration Planning Error Log
        /// </summary>
        public const string ProductErrorLongName = "Office 365 Migration Planning";

        /// <summary>
        /// Holds the Migration_Planning ErrorLogFileName
        /// </summary>
        public const string Migration_Planning_ErrorLogFileName = "Migration Planning ErrorLog.txt";

        /// <summary>
        /// Holds the Task Settings Folder Name
        /// </summary>
        public const string XmlTaskSettingsFolderName = "Task Settings";

        /// <summary>
        /// Holds the Database Folder Name
        /// </summary>
        public const string XmlDBFolderName = "DB";

        /// <summary>
        /// Holds the Export Folder Name
        /// </summary>
        public const string XmlExportFolderName = "Export";

        /// <summary>
        /// Holds the Default Database
        /// </summary>
        public const string ApplicationDatabase = "Application_Database";

        /// <summary>
        /// Holds the SQL Database
        /// </summary>
        public const string SQLDatabase = "SQL";

        /// <summary>
        /// Holds the Windows_Authentication code
        /// </summary>
        public const string Windows_Authentication = "Windows_Authentication";

        /// <summary>
        /// Holds the SQL_Authentication code
        /// </summary>
        public const string SQL_Authentication = "SQL_Authentication";

        /// <summary>
        /// Holds the Task Settings file name
        /// </summary>
        public const string MigrationPlanningTASK_SETTINGS = "TaskSettings.XML";

        /// <summary>
        /// Holds the Migration Planning ServerSetting FileName
        /// </summary>
        public const string MigrationPlanningServerSettingsFileName = "MigrationPlanningServerSettings.XML";

        /// <summary>
        /// Holds the Migration Planning ProfileDescription FileName
        /// </summary>
        public const string MigrationPlanningProfileDescriptionFileName = "MigrationPlanningProfileDescription.XML";

        /// <summary>
        /// Holds the SQL database name
        /// </summary>
        public const string SQlDatabaseName = "Migration_Planning-";

        /// <summary>
        /// Holds the version of log file to be used in resource kit map.
        /// </summary>
        public const string logFileVersion = "6x";
        #endregion

        #region Public Methods

        /// <summary>
        /// Holds the Data From Configuration File
        /// </summary>
        /// <returns>Returns the Data <code>string</code></returns>
        public static string RetrieveDataFromConfiguration()
        {
            string currentPath = string.Empty;
            string dataFromApplication = string.Empty;
            try
            {
                //Step2: To retrieve data from xml file
                if (File.Exists(settingsFilePath))
                {
                    ProductConfiguration.ConfigurationManager.DeSerialize();
                    // The path found here is kept as it is when it already ends with
                    // appDataFolderName; otherwise that folder name is appended to it.
                    if (string.IsNullOrEmpty(ProductConfiguration.ConfigurationManager.ProductConfig.CommonAppDataPath))
                        ProductConfiguration.ConfigurationManager.ProductConfig.CommonAppDataPath = @"C:\ProgramData\Fabrikam\Fabrikam Office 365 Management Suite";
                    // The check ignores case, so a path ending in the folder name in another case
                    // is not given a second copy of the folder.
                    if (ProductConfiguration.ConfigurationManager.ProductConfig.CommonAppDataPath.EndsWith(appDataFolderName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        currentPath = ProductConfiguration.ConfigurationManager.ProductConfig.CommonAppDataPath;
                    }
                    else
                    {
                        // For example, the base "D:\Data" becomes "D:\Data\" followed by
                        // appDataFolderName.
                        currentPath = Path.Combine(ProductConfiguration.ConfigurationManager.ProductConfig.CommonAppDataPath, appDataFolderName);
                    }
                }
                else
                {
                    // With no settings file, data goes under the shared public Documents folder,
                    // the same base as DocumentPathFolder.
                    currentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), appDataFolderName);
                }
            }
            catch (System.Exception ex)
            {
                string message = ex.Message;
                // Any failure falls back to the current user's Documents folder, so this method
                // always returns a path and never throws.
                currentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), appDataFolderName);
            }
            return currentPath;
        }

        /// <summary>
        /// Refresh the Configuration Data
        /// </summary>
        public static void RefreshConfigurationData()
        {
            // The log-file version is part of the config path, so a change to logFileVersion moves
            // where settings.xml is looked for.
            hiddenAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Fabrikam\Fabrikam Office 365 Management Suite\" + logFileVersion + @"\Config");
            settingsFilePath = Path.Combine(hiddenAppDataPath, "settings.xml");
            // settingsFilePath has to be set before this call, because
            // RetrieveDataFromConfiguration tests it.
            currentConfigData = RetrieveDataFromConfiguration();
        }

        /// <summary>
        /// (Used By PSAuditTrail Script only) - Combine the Current Path with the FileName
        /// </summary>
        /// <param name="FileName">FileName</param>
        /// <returns>Returns the Combined CurrentPath <code>string</code></returns>
        public static string CurrentPath(ref string FileName)
        {
            // The configuration is read again on every call, so the result reflects any change to
            // the settings file since the last call; FileName is only read, never changed.
            RefreshConfigurationData();
            return Path.Combine(currentConfigData, FileName);
        }

        #endregion

    }
    #endregion
}
