/*
 * Handles the group-membership-by-attributes choice in the group picker. It resets the panel and
 * makes sure license and user data exist, using modal dialogs when both collections are empty. It
 * then runs the attribute-filter dialog, copies its AND/OR choice into this window, and loads user
 * attribute records into the shared recordsTable before passing them to GetUsersForAttributes.
 * backgroundAttributes and the BackgroundWorker handlers both run GenerateUserAttributeData and
 * then GetUsersForAttributes. The worker path also shows an indeterminate progress bar and hides
 * it when the work completes. Any exception in the mouse-up handler is written to the error log
 * and not rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using System.Windows.Controls.Primitives;
using System.Data.SQLite;
using Pelvera.Office.Application.WindowsManagement;
using System.Threading.Tasks;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for GroupPickerDialogMain.xaml
    /// </summary>
    public partial class GroupPickerDialogMain : Window
    {
        /// <summary>
        /// An async void event handler, so the try/catch below is the only place its exceptions are
        /// handled.
        /// </summary>
        private async void lstGroupMemberAttributes_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                this.lvwSelectedGroups.Height = 325;
                this.ExcludeGroups.Visibility = Visibility.Collapsed;
                SetUIProperties();
                this.lblDataColl.Visibility = Visibility.Hidden;
                this.lblDataCollectionTime.Visibility = Visibility.Hidden;
                this.lblstatus.Visibility = Visibility.Collapsed;
                this.btnRefreshUser.IsEnabled = true;


                SelectedListBoxItem = "Group Membership";
                UserAttributeMain user = new UserAttributeMain();
                FetchUsers fetchusers = new FetchUsers();

                // The fetch dialogs run only when both the license and user collections are empty,
                // so the combo filled next has data on a first use.
                if (FetchLicense.orgInfoColl.Count == 0 && FetchUsers.userInfoColl.Count == 0)
                {
                    fetchLic.featurename = "Fetch License";
                    fetchusers.ShowDialog();
                    fetchLic.ShowDialog();
                }
                user.LoadOrgLicenseInCombo(FetchLicense.orgInfoColl);

                System.Windows.Forms.Application.EnableVisualStyles();
                user.Owner = System.Windows.Application.Current.MainWindow;
                user.IncludeGroups = true;
                // ShowDialog blocks until the attribute dialog closes, so the static results read
                // below reflect the user's choices in it.
                user.ShowDialog();

                // If neither static flag is set, this window's ANDCondition and ORCondition keep
                // their previous values.
                if (UserAttributeMain.ANDCondition)
                {
                    ANDCondition = true;
                    ORCondition = false;
                }
                else
                    if (UserAttributeMain.ORCondition)
                {
                    ANDCondition = false;
                    ORCondition = true;
                }
                IncludeGroupAttributes = true;
                ExcludeGroupAttributes = false;

                // The list is cleared before any reload, so stale groups are not shown when no
                // mapping is chosen.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    lvwSelectedGroups.ItemsSource = null;
                }));

                if (UserAttributeMain.itemmappingList != null && UserAttributeMain.itemmappingList.mappingDetails.Count > 0)
                {
                    bool LoadUsersAttributes = false; 
                    lblNoobject.Visibility = Visibility.Collapsed; 
                    tableName = "Cache_UserAttributeMailbox";
                    EnumerateUsersfromDB();
                    lblDataColl.Visibility = Visibility.Visible;
                    lblDataCollectionTime.Visibility = Visibility.Visible;

                    // While the refresh flag is false, existing rows are discarded to force
                    // regeneration below. Setting the flag to true afterwards lets a later click
                    // keep rows that are already present.
                    if (recordsTable.Rows.Count > 0 && !Valuestore.RefreshUserAttributes)
                    {
                        recordsTable.Rows.Clear();
                    }

                    Valuestore.RefreshUserAttributes = true;
                    if (recordsTable.Rows.Count == 0)
                    {
                        // backgroundAttributes contains no await, so awaiting it runs the
                        // generation synchronously on the UI thread.
                        await backgroundAttributes();
                    }

                    // LoadUsersAttributes is always false here, so this branch runs whenever rows
                    // exist.
                    if (LoadUsersAttributes == false && recordsTable.Rows.Count > 0)
                    {
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                        GetUsersForAttributes(recordsTable);
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                        HideProgressEx();
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblNoobject.Visibility = Visibility.Visible;
                    }));
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstGroupMemberAttributes_MouseUp", ex.Message);
            }
        }
        /// <summary>
        /// DoWork runs off the UI thread, which is why the progress controls are changed through
        /// Dispatcher.Invoke.
        /// </summary>
        private void backgroundworkerAttributes_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Groupprogressbar.Visibility = System.Windows.Visibility.Visible;
                Groupprogressbar.IsIndeterminate = true;
                lblLoadingText.Visibility = System.Windows.Visibility.Visible;
                lblLoadingText.Content = "Loading user attributes...";

            }));

            GenerateUserAttributeData();
            if (recordsTable.Rows.Count > 0)
            {
                GetUsersForAttributes(recordsTable);
            }
        }
        /// <summary>
        /// The body contains no await, so the returned task is already complete when control goes
        /// back to the caller.
        /// </summary>
        private async Task backgroundAttributes()
        {

            GenerateUserAttributeData();
            if (recordsTable.Rows.Count > 0)
            {
                GetUsersForAttributes(recordsTable);


            }

        }
        private void backgroundworkerAttributes_ProcessChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Hides the progress bar and loading text that DoWork made visible.
        /// </summary>
        private void backgroundworkerAttributes_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            HideProgressEx();
        }

    }
}
