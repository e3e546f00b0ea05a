using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using ListviewCol = IxneVio.ListviewCol;

namespace Mail_Analytics
{
    /// <summary>
    /// The report window's shared members: the cache tables and their rows, the session indexes,
    /// the pickers' workers, and the steps of the user pickers (the picker list, the saved
    /// conditions, the cache cleared before a refresh, the admin role members listed).
    /// </summary>
    public partial class MainWindow
    {
        private const string ModuleName = "MainWindow";

        // The cache tables of the pickers, and the rows read from them.
        private string cacheTableName = string.Empty;
        private string StrCacheTable = string.Empty;
        private string DestinationTableName = string.Empty;
        private string TblAdName = string.Empty;
        private DataTable dt_GetAdminRoleMem = new DataTable();
        private DataTable dtGetAttribute = new DataTable();
        private DataTable dtLicenseUsers = new DataTable();
        private DataTable MDevices = new DataTable();
        private object ConnObj;

        // The session indexes of the cache tables, and the times their rows are stamped with.
        private int SessionIndex;
        private int i_sessionKeyAdminRoleMem;
        private DateTime dt_time = DateTime.Now;
        private DateTime ServerTime = DateTime.Now;
        private DateTime lastUpdatedTime = DateTime.Now;
        private object StartDate;

        // The pickers' workers and state.
        private BackgroundWorker adminRoleWorker = new BackgroundWorker();
        private BackgroundWorker mobileDevicesWorker = new BackgroundWorker();
        private BackgroundWorker attributesWorker = new BackgroundWorker();
        private object amu;
        private bool amr;
        private int clntcnt;
        private List<ListBoxItem> lstItemUserCollection = new List<ListBoxItem>();

        /// <summary>
        /// The pickers of the first page (all mailboxes, mailboxes, shared mailboxes, groups,
        /// public folders, admin role users, group users, mobile device users, users by
        /// attributes) are the items of userpikers.
        /// </summary>
        private void BindUserPickersLst()
        {
            lstItemUserCollection = userpikers.Items.OfType<ListBoxItem>().ToList();
        }

        /// <summary>
        /// The recipient and attachment conditions kept from the last run are listed again.
        /// </summary>
        private void LoadSavedObjects()
        {
            foreach (RecipientsName recipient in User_Control.ReportDisplay.lstRecipientsCollDetails)
            {
                if (!lstSelectedAttchFiles.Contains(recipient.Tag))
                {
                    lstRecipients.Items.Add(recipient);
                    lstSelectedAttchFiles.Add(recipient.Tag);
                }
            }
            foreach (MailSuite.Support.AttachmentFileName attachment in User_Control.ReportDisplay.lstAttachmentfileDetails)
            {
                if (!lstSelectedAttchFiles.Contains(attachment.Tag))
                {
                    lstAttachmentFiles.Items.Add(attachment);
                    lstSelectedAttchFiles.Add(attachment.Tag);
                }
            }
        }

        /// <summary>
        /// The pickers are enabled once the first list has loaded.
        /// </summary>
        private void userpickerchk()
        {
            chkadminrole.IsEnabled = true;
            attachuser.IsEnabled = true;
        }

        /// <summary>
        /// The status of a picker's load is hidden once it ends.
        /// </summary>
        private void DisableFeatures()
        {
            pbStatus.Visibility = Visibility.Hidden;
            pbStatus.IsIndeterminate = false;
            lblStatus.Visibility = Visibility.Hidden;
            ResetListBoxItems();
        }

        /// <summary>
        /// The session index of the current cache table (CreateACCMailboxDT reads its highest).
        /// </summary>
        private void GenerateSessionIndex()
        {
            CreateACCMailboxDT(cacheTableName);
            SessionIndex = icount;
        }

        /// <summary>
        /// Empties a cache table, so that the list is loaded from the tenant again.
        /// </summary>
        private void ClearTemporaryCache(string tableName)
        {
            try
            {
                if (_connectionstring == null)
                    GenerateReport();
                DbConnection connection = (DbConnection)_connectionstring;
                if (connection.State != ConnectionState.Open) connection.Open();
                IxneVio.DashboardCollector.Execute(connection, string.Format("DELETE FROM [{0}]", tableName));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearTemporaryCache", ex.Message);
            }
        }

        /// <summary>
        /// Lists the rows of a picker's cache table (display name, address, distinguished name,
        /// alias, identity, object type), one row an address.
        /// </summary>
        private void FetchMobileDevices(DataTable rows)
        {
            try
            {
                Listviewcollection = new List<ListviewCol>();
                foreach (DataRow row in rows.Rows)
                {
                    string address = row[1].ToString();
                    if (Listviewcollection.Any(item => item.MBEmailAddress == address))
                        continue;
                    Listviewcollection.Add(new ListviewCol
                    {
                        Tag = address,
                        MBItem = UserCollection.ContainsKey(address),
                        MBName = row[0].ToString(),
                        MBEmailAddress = address,
                        MBDistingName = row[2].ToString(),
                        MBAlias = row[3].ToString(),
                        MBIdentity = row[4].ToString(),
                        MBType = row[5].ToString(),
                        MBColor = "No"
                    });
                }
                Dispatcher.Invoke(new Action(() => { lvwSelectedUsers.ItemsSource = Listviewcollection; }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FetchMobileDevices", ex.Message);
            }
        }

        private void GetUsersByAttributes(object sender, DoWorkEventArgs e)
        {
            GetLicenseInfoUsers();
        }

        private void attributesworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            GetuserForAttributes(dtGetAttribute);
            ResetListBoxItems();
        }
    }
}
