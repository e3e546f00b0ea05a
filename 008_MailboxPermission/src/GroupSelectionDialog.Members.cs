using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using UsersInformation = MailboxPermission.UserPickerWindow.UsersInformation;
using ListviewCol = IxneVio.ListviewCol;

namespace MailboxPermission
{
    /// <summary>
    /// The group selection dialog's shared state and the steps its pieces call: the groups of the
    /// report database's group cache are listed (by kind where one is chosen); the groups ticked are
    /// handed back in SelectedGroupColl (e-mail address → name) on OK.
    /// </summary>
    public partial class GroupSelectionDialog
    {
        public static string ModuleName = "GroupSelectionDialog";
        /// <summary>The cache table being read or written.</summary>
        string cacheTableName = string.Empty;
        DateTime lastFetchTime = DateTime.Now;
        int sessionIndex;
        /// <summary>The attribute cache's users, and the users read from it.</summary>
        DataTable attributeUsersTable = new DataTable();
        List<UsersInformation> attributeUsers = new List<UsersInformation>();
        BackgroundWorker attributeUsersWorker;
        FetchLicense jk = new FetchLicense();

        /// <summary>Lists the cached groups of one kind (RecipientTypeDetails), all of them for none.</summary>
        private void fGrpMgmt(string recipientType)
        {
            try
            {
                List<ListviewCol> groups = new List<ListviewCol>();
                foreach (DataRow row in dtALLGroupsadditional.Rows)
                {
                    if (string.IsNullOrEmpty(recipientType) || string.Equals(row["Recipient Type"].ToString(), recipientType, StringComparison.OrdinalIgnoreCase))
                    {
                        groups.Add(new ListviewCol { Names = row["Display Name"].ToString(), EmailAddress = row["E-mail Address"].ToString(), AccessRight = "", IsInherited = "NO", lstItem = UserCollection.ContainsKey(row["E-mail Address"].ToString()) });
                    }
                }
                lstGrps.ItemsSource = groups.OrderBy(g => g.Names).ToList();
                users.Content = lstGrps.Items.Count + " group(s) found";
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "fGrpMgmt", ex.Message);
            }
        }

        /// <summary>The latest cached members of one group.</summary>
        private DataTable SelectDataTable(string tableName, SqlConnection connection, string group)
        {
            return GetRecordsFromSql(tableName, connection, GroupFilter(group));
        }

        private DataTable SelectDataTable(string tableName, OleDbConnection connection, string group)
        {
            return GetRecordsFromMdb(tableName, connection, GroupFilter(group));
        }

        private DataTable SelectDataTable(string tableName, SQLiteConnection connection, string group)
        {
            return GetRecordsFromSLQ(tableName, connection, GroupFilter(group));
        }

        private static string GroupFilter(string group)
        {
            return string.Format("[ObjectType] = '{0}'", (group ?? string.Empty).Replace("'", "''"));
        }

        /// <summary>The report database connection and the attribute cache table.</summary>
        private void CreateDataTable()
        {
            if (_objConn == null)
            {
                short dbType;
                _objConn = IxneVio.DashboardCollector.OpenReportDatabase(out dbType);
            }
            InitializeTable(cacheTableName);
            GetUsersAttributeList();
        }

        private void GenerateDataTable()
        {
            pg1.Visibility = Visibility.Visible;
            pg1.IsIndeterminate = true;
            pglabel1.Content = "Loading user attributes...";
            pglabel1.Visibility = Visibility.Visible;
        }

        /// <summary>The users of the attribute cache (its latest session), as the user picker keeps them.</summary>
        private void GetUsersAttributeList()
        {
            try
            {
                if (_objConn is SqlConnection)
                    attributeUsersTable = GetRecordsFromSql(string.Format("[dbo].[{0}]", cacheTableName), (SqlConnection)_objConn, "");
                else if (_objConn is OleDbConnection)
                    attributeUsersTable = GetRecordsFromMdb(string.Format("[{0}]", cacheTableName), (OleDbConnection)_objConn, "");
                else if (_objConn is SQLiteConnection)
                    attributeUsersTable = GetRecordsFromSLQ(string.Format("[{0}]", cacheTableName), (SQLiteConnection)_objConn, "");
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetUsersAttributeList", ex.Message);
            }
        }
    }
}
