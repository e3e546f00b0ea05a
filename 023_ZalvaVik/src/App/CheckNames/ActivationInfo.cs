// The licence-store members here (GetORPutLicenseInfo, GetORPutModuleLicenseInfo,
// GetProductCommonInfo) are part of the licence evaluator's STAND-IN (ZalvaVik/Vss_LicEvaluation.cs):
// they read and write no licence file and report no licence.
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using ZalvaVik;

namespace App.CheckNames
{
    /// <summary>
    /// The product and module details the licence evaluator was given, shared with the licensing
    /// and name-picking dialogs, and the directory, log and date helpers they use.
    /// </summary>
    internal static class ActivationInfo
    {
        /// <summary>Win32 computer name formats (the numbers are those of GetComputerNameEx).</summary>
        public enum COMPUTER_NAME_FORMAT
        {
            ComputerNameNetBIOS = 0,
            ComputerNameDnsFullyQualified = 3
        }

        public static string gstrProductLongName;
        public static string gstrProductShortName;
        public static string gstrProductVersion;
        public static string gstrModuleName;
        public static string gstrModuleVersion;
        public static string gstrProductLogFilePath;
        public static string gstrCopyright;
        public static string gstrConfigFileName;
        public static bool blnInPriorActivationDate;
        public static List<string> lstModules = new List<string>();
        public static Vss_LicEvaluation.LicenseActivatedCallback gobjLicenseActivationHandler;

        /// <summary>Appends one error line to the log file; without a path nothing is written.</summary>
        public static void WriteToLogFile(string logFilePath, int errNumber, string message, string source, string procedure)
        {
            if (string.IsNullOrEmpty(logFilePath))
            {
                return;
            }

            string folder = Path.GetDirectoryName(logFilePath);
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            File.AppendAllText(logFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}\t{4}{5}", DateTime.Now, source, procedure, errNumber, message, Environment.NewLine));
        }

        public static bool IsValidMailID(string mailId)
        {
            return Regex.IsMatch(mailId ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        public static object GetDiffNameFormatForComputer(COMPUTER_NAME_FORMAT format)
        {
            if (format == COMPUTER_NAME_FORMAT.ComputerNameDnsFullyQualified)
            {
                return Dns.GetHostEntry(Dns.GetHostName()).HostName;
            }

            return Environment.MachineName;
        }

        /// <summary>The default naming context of the domain (or of the given server).</summary>
        public static string GetDefalutNamingContext(string serverName)
        {
            string rootPath = string.IsNullOrEmpty(serverName) ? "LDAP://RootDSE" : "LDAP://" + serverName + "/RootDSE";
            using (DirectoryEntry rootDse = new DirectoryEntry(rootPath))
            {
                return Convert.ToString(rootDse.Properties["defaultNamingContext"].Value);
            }
        }

        public static bool OpenDirectoryEntryObject(string path, string userName, string password, AuthenticationTypes authentication, ref DirectoryEntry entry)
        {
            string ldapPath = path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path : "LDAP://" + path;
            entry = new DirectoryEntry(ldapPath, string.IsNullOrEmpty(userName) ? null : userName, string.IsNullOrEmpty(password) ? null : password, authentication);
            return entry != null;
        }

        public static bool OpenDirectorySearcher(DirectoryEntry root, SearchScope scope, string[] properties, string filter, ref DirectorySearcher searcher)
        {
            searcher = new DirectorySearcher(root, filter, properties, scope);
            return searcher != null;
        }

        /// <summary>The LDAP filter for the directory objects of one class, e.g. "(&(objectClass=user))".</summary>
        public static string GetLDAPFilterString(string objectClassName)
        {
            return "(&(objectClass=" + objectClassName + "))";
        }

        /// <summary>A stored date in the current culture's short date format; "" when it is no date.</summary>
        public static string GetDateinCurrentCultureFormat(string storedDate)
        {
            DateTime date;
            return DateTime.TryParse(storedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date.ToString("d", CultureInfo.CurrentCulture) : "";
        }

        /// <summary>A stored date written out in the current culture's long date format.</summary>
        public static string GetDateToDisplay(string storedDate)
        {
            DateTime date;
            return DateTime.TryParse(storedDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date.ToString("D", CultureInfo.CurrentCulture) : "";
        }

        /// <summary>The product's name with its version; the stand-in holds no other component.</summary>
        public static void GetProductCommonInfo(string productName, string param1, string param2, string param3, string param4, short option, ref string otherComponent, ref string longNameWithVersion, ref string privateText)
        {
            longNameWithVersion = gstrProductLongName + " v" + gstrProductVersion;
        }

        /// <summary>The licence store: no licence file is read or written, so no licence is reported.</summary>
        public static bool GetORPutLicenseInfo(string source, string operation, string configFileName, string productName, string productVersion, ref string value1, ref string value2, ref string licenseStatus, ref string licenseFileInfo, ref string licenseOwner, ref string licenseKey, ref string licenseType, ref string productDisplayName, ref string description, ref short evalDays, ref string value3, ref string licensedTo, ref string value4, ref string value5, ref string value6, ref string validToDate, ref string value7, ref string activationDate, ref string licenseStartDate, ref string licenseEndDate, ref List<string> moduleNames, ref List<string> moduleVersions, ref string licenseEdition)
        {
            return false;
        }

        /// <summary>The module licence store: as GetORPutLicenseInfo, nothing is read or written.</summary>
        public static bool GetORPutModuleLicenseInfo(string source, string operation, string configFileName, string moduleName, string moduleVersion, ref string value1, ref string value2, ref string licenseStatus, ref string licenseFileInfo, ref string licenseOwner, ref string licenseKey, ref string licenseType, ref string productDisplayName, ref string description, ref short evalDays, ref string value3, ref string licensedTo, ref string value4, ref string value5, ref string value6, ref string validToDate, ref string value7, ref string activationDate, ref string licenseStartDate, ref string licenseEndDate, ref List<string> moduleNames, ref List<string> moduleVersions, ref string licenseEdition)
        {
            return false;
        }
    }
}
