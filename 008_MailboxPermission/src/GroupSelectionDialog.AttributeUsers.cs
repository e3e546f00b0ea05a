/*
 * Handles the user-attribute option of the group selection dialog. It first makes sure the
 * organisation licence and user collections are loaded, calling a dialog for each one that is
 * empty. It then shows the attribute dialog with groups excluded and copies that dialog's AND/OR
 * choice into this one. When mappings come back, users are resolved from a cache table: cached
 * rows are reused on the UI thread, or a rebuild runs on a BackgroundWorker whose completion
 * validates the results.
 */
#region namespace
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using MSDATA = System.Data.SQLite;
using UserAttributesDialog = IxneVio.UserAttributeMain;
#endregion

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for GroupSelectionDialog.xaml
    /// </summary>
    public partial class GroupSelectionDialog
    {
        #region UserAttributes Events
        /// <summary>
        /// fetching user attribute details
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AttributeUsers_MouseUp(object sender, RoutedEventArgs e)
        {
            users.Visibility = Visibility.Collapsed;
            
            UserAttributesDialog lstBox = new UserAttributesDialog();
            // When no licence info is loaded, jk is given a feature name and shown first, so the
            // combo below is filled from whatever the collection holds afterwards.
            if (MailSuite.Support.FetchLicense.orgInfoColl.Count == 0)
            {
                jk.featurename = "Fetch License";
                jk.ShowDialog();
            }

            lstBox.LoadOrgLicenseInCombo(MailSuite.Support.FetchLicense.orgInfoColl);
            // A failure while fetching users is only logged, so the attribute dialog still opens.
            try
            {
                MailSuite.Support.FetchUsers fetchUsers = new MailSuite.Support.FetchUsers();
                if (MailSuite.Support.FetchUsers.userInfoColl.Count == 0)
                {
                    fetchUsers.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "AttributeUsers_MouseUp", ex.Message);
            }
            System.Windows.Forms.Application.EnableVisualStyles();

            lstBox.Owner = System.Windows.Application.Current.MainWindow;
            lstBox.ExcludeGroups = true;

            // ShowDialog blocks until the dialog closes, so the static results read below are the
            // user's final choices.
            lstBox.ShowDialog();

            // 13-12-2019 MX2041 - Checking the AND, OR condition selected 
            if (UserAttributesDialog.ANDCondition == true)
            {
                // If neither flag is set on the attribute dialog, this dialog keeps its previous
                // AND/OR values.
                ANDCondition = true;
                ORCondition = false;
            }
            else if (UserAttributesDialog.ORCondition == true)
            {
                ANDCondition = false;
                ORCondition = true;
            }

            IncludeGroupAttributes = false;
            ExcludeGroupAttributes = true;
            this.Dispatcher.Invoke(new Action(() =>
            lstGrps.ItemsSource = null));
            if (UserAttributesDialog.itemmappingList != null && 
                UserAttributesDialog.itemmappingList.mappingDetails.Count > 0)
            {
                bool refreshView = false;
                cacheTableName = "Cache_UserAttributeMailbox";
                CreateDataTable();

                // Existing rows are dropped only while RefreshUserAttributes is false, and the
                // flag is set true right after. For example, a first call with leftover rows
                // clears and rebuilds them, while a later call with rows present reuses them
                // directly.
                if (attributeUsersTable.Rows.Count > 0 && 
                    !MailSuite.Support.Valuestore.RefreshUserAttributes)
                {
                    attributeUsersTable.Rows.Clear();
                }

                MailSuite.Support.Valuestore.RefreshUserAttributes = true;
                if (attributeUsersTable.Rows.Count == 0)
                {
                    GenerateDataTable();
                    users.Visibility = Visibility.Collapsed;
                    // refreshView stops the synchronous branch below from processing rows that the
                    // worker is still filling.
                    refreshView = true;
                    // A new worker is created for each rebuild, and its completion runs
                    // ValidateViewRecipientsResults.
                    attributeUsersWorker = new System.ComponentModel.BackgroundWorker();
                    attributeUsersWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(bwGetUserAttributes_DoWork);
                    attributeUsersWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bwGetUserAttributes_RunWorkerCompleted);
                    attributeUsersWorker.RunWorkerAsync();
                }
                if (!refreshView && attributeUsersTable.Rows.Count > 0)
                {
                    // The wait cursor covers the synchronous lookup on the UI thread.
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    GetuserForAttributes(attributeUsersTable);
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => { }));
            }
        }
        /// <summary>
        /// Runs on the worker thread. It builds the attribute list, then resolves users only if
        /// rows were produced.
        /// </summary>
        private void bwGetUserAttributes_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            GetUsersAttributeList();
            if (attributeUsersTable.Rows.Count > 0)
            {
                GetuserForAttributes(attributeUsersTable);
            }
        }
        private void bwGetUserAttributes_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {

        }
        private void bwGetUserAttributes_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            ValidateViewRecipientsResults();
        }
        #endregion
    }
}
