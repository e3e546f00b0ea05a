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
    /// The report dialog's shared members: the cache table of the recipients listed and its rows,
    /// the wizard page, the workers, and the steps of the recipient pickers (the picker list, the
    /// saved conditions, the cache cleared before a refresh, the rows of a cache table listed).
    /// </summary>
    public partial class MailboxAndGroupSelection
    {
        private const string ModuleName = "MailboxAndGroupSelection";

        // The cache table of the recipients listed (and of the users by attributes), its rows.
        private string cacheTableName = string.Empty;
        private string tableName = string.Empty;
        private DataTable GlobalDataSource = new DataTable();
        private DataTable UserAttributeMailboxReport = new DataTable();

        // The wizard page (0 recipients, 1 criteria), the object type of the picks, the workers.
        private int CurrentPage;
        private string UserObjectType = string.Empty;
        private bool IsSelectedMailboxesOnly;
        private object xz;
        private BackgroundWorker backgroundWorker = new BackgroundWorker();
        private List<ListBoxItem> lstItemUserCollection = new List<ListBoxItem>();

        /// <summary>
        /// The recipient pickers (all mailboxes, shared mailboxes, groups) are the items of
        /// lstLocationType.
        /// </summary>
        private void BindUserPickersLst()
        {
            lstItemUserCollection = lstLocationType.Items.OfType<ListBoxItem>().ToList();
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
        /// The options kept off while the first list loads are enabled once it has.
        /// </summary>
        private void userpickerchk()
        {
            chkincludearchive.IsEnabled = true;
            btnMailboxperfromance.IsEnabled = true;
        }

        /// <summary>
        /// Empties a cache table, so that the list is loaded from the tenant again.
        /// </summary>
        private void ClearTemporaryCache(string table)
        {
            try
            {
                if (cacheConnection == null)
                    EnumerateRecipients();
                DbConnection connection = (DbConnection)cacheConnection;
                if (connection.State != ConnectionState.Open) connection.Open();
                IxneVio.DashboardCollector.Execute(connection, string.Format("DELETE FROM [{0}]", table));
                dtgetcache.Clear();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ClearTemporaryCache", ex.Message);
            }
        }

        /// <summary>
        /// Lists the rows of a cache table (display name, address), one row an address.
        /// </summary>
        private void Statistics_addingData(DataTable rows)
        {
            try
            {
                Listviewcollection = new List<ListviewCol>();
                foreach (DataRow row in rows.Rows)
                {
                    string address = row[1].ToString();
                    if (Listviewcollection.Any(item => item.MBEmailAddress == address))
                        continue;
                    Listviewcollection.Add(new ListviewCol { Tag = address, MBItem = TrafficUserCollection.Any(user => user.EmailAddress == address), MBName = row[0].ToString(), MBEmailAddress = address, MBColor = "No" });
                }
                Dispatcher.Invoke(new Action(() => { lvwSelectedUsers.ItemsSource = Listviewcollection; }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Statistics_addingData", ex.Message);
            }
        }
    }
}
