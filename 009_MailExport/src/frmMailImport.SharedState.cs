/*
 * Static fields and a small nested type shared by every instance of the import form, plus a
 * parameterless callback delegate type.
 */
#region Header Imports
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SQLite;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime;
using System.Windows.Forms;
using System.Security.Cryptography;
using MailArchiver;
using System.Management;
using SPOnlineReporter;
#endregion
namespace MailExport
{
    public partial class frmMailImport : Form
    {
        static String tempTestMode = String.Empty;
        /// <summary>
        /// A literal copy of the class name, so renaming the class leaves this value unchanged.
        /// </summary>
        static string currentClassName = "frmMailImport";
        public class SelectedUsers
        {
            public string name { get; set; }
            public string email { get; set; }
        }
        /// <summary>
        /// Static, so all form instances share one list, and it keeps its contents after a form
        /// closes.
        /// </summary>
        public static List<string> checkedNodes = new List<string>();
        public static String returnNameMask = String.Empty;
        static bool loadNodesFromUserManagementMenu = false;

        #region Update Callback Progress Value
        public delegate void UpdateCallback();
        #endregion
    }
}
