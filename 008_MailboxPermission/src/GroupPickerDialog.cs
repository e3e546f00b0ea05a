/*
 * Handles a click on the group member attributes list by resetting the results view and then
 * running an attribute search over mailbox users. License data and user data are each loaded
 * first, through their own modal fetch dialogs, whenever the shared collections holding them are
 * empty. The user then picks criteria in a modal attribute dialog, and its static AND/OR choice is
 * copied into this window's fields. If any attribute mappings were chosen, mailbox rows are loaded
 * into MbCollection and mapped to group members; otherwise the view returns to the search results.
 * A separate refresh method reloads mailboxes and reruns the same mapping.
 */
using MailSuite.Support.GraphProperties;
using System.Net.NetworkInformation;

namespace MailboxPermission
{
    using System;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows;
    using Microsoft.Exchange.WebServices.Data;
    using MailSuite.Support;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Data.SQLite;
    using Pelvera.Office.Application.Logging;
    using GaltelorITSolutionPvtLtd;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Application = System.Windows.Application;
    using ComboBox = System.Windows.Controls.ComboBox;
    using DataGridCell = System.Windows.Controls.DataGridCell;
    using MessageBox = System.Windows.Forms.MessageBox;
    using System.Web;
    using Microsoft.Graph;
    using Newtonsoft.Json;

    /// <summary>
    /// Interaction logic for GroupPickerDialog.xaml
    /// </summary>
    public partial class GroupPickerDialog : Window
    {

        private async void lstGroupMemberAttributes_MouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Shrinks the groups grid and hides the group-selection buttons so the results
                // area can take over for this mode.
                dgGroups.Height = 325;
                btnDummyscan.Visibility = System.Windows.Visibility.Collapsed;
                btnSelectMemberofGroup.Visibility = System.Windows.Visibility.Collapsed;
                ClearData();
                datagridResults.Visibility = System.Windows.Visibility.Visible;
                datagridResults.Visibility = System.Windows.Visibility.Visible;
                dgShareddetail.Visibility = System.Windows.Visibility.Collapsed;
                btnFilter.IsEnabled = false;
                SelectedListBoxItem = "Group Membership";
                UserAttributesDialog searchAttributesDialog = new UserAttributesDialog();

                // The license fetch dialog opens only when no organisation info has been loaded
                // yet; otherwise the cached collection is reused.
                if (FetchLicense.orgInfoColl.Count == 0)
                {
                    fLicense.featurename = "Fetch License";
                    fLicense.ShowDialog();
                }
                searchAttributesDialog.LoadOrgLicenseInCombo(FetchLicense.orgInfoColl);
                FetchUsers fetchUsers = new FetchUsers();
                if (FetchUsers.userInfoColl.Count == 0)
                {
                    fetchUsers.ShowDialog();
                }

                System.Windows.Forms.Application.EnableVisualStyles();
                searchAttributesDialog.Owner = Application.Current.MainWindow;
                searchAttributesDialog.IncludeGroups = true;
                searchAttributesDialog.ShowDialog();

                // If the dialog set neither flag, this window keeps whatever AND/OR values it
                // already had.
                if (UserAttributesDialog.ANDCondition == true)
                {
                    ANDCondition = true;
                    ORCondition = false;
                }
                else if (UserAttributesDialog.ORCondition == true)
                {
                    ANDCondition = false;
                    ORCondition = true;
                }
                IncludeGroupAttributes = true;
                ExcludeGroupAttributes = false;
                this.Dispatcher.Invoke((() => ExcludeAttributesfn()));

                // The null check comes first, so a dialog that produced no mapping list never
                // reaches the Count access.
                if (UserAttributesDialog.itemmappingList != null && UserAttributesDialog.itemmappingList.mappingDetails.Count > 0)
                {
                    bool FromImport = false;
                    btnBackGroup.Visibility = System.Windows.Visibility.Collapsed;
                    tableName = "Cache_UserAttributeMailbox";
                    this.SearchAttributeSelection();
                    datagridResults.Visibility = System.Windows.Visibility.Visible;
                    dgMailboxes.Visibility = System.Windows.Visibility.Visible;
                    // Cached rows are cleared only while the refresh flag is false; the flag is
                    // then set true, so a later click keeps the loaded rows unless something
                    // resets it.
                    if (MbCollection.Rows.Count > 0 && !MailSuite.Support.Valuestore.RefreshUserAttributes)
                    {
                        MbCollection.Rows.Clear();
                    }
                    MailSuite.Support.Valuestore.RefreshUserAttributes = true;
                    // The awaited fetch fills MbCollection before the mapping step below reads it,
                    // and it runs only when no rows are present.
                    if (MbCollection.Rows.Count == 0)
                    {
                        await processXRMFetchandExportMBUsed();
                    }
                    if (FromImport == false)
                    {
                        if (MbCollection.Rows.Count > 0)
                        {
                            // The wait cursor is shown while the rows are mapped and restored
                            // afterwards, before the member view is reset.
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                            this.GroupMemberAttributeMapping(this.MbCollection);
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                            MakeResetGroupMemberview();
                        }
                    }
                }
                else
                {
                    this.Dispatcher.Invoke((() => BackSearchResultsfn()));
                }
            }
            catch (Exception exp)
            {
                // Because the handler is async void, any failure, including one from the awaited
                // fetch, is logged here with the method name and not rethrown.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "lstGroupMemberAttributes_MouseUp", exp.Message);
            }
        }

        /// <summary>
        /// Nothing in the body is awaited, so the refresh runs to completion synchronously on the
        /// calling thread.
        /// </summary>
        private async System.Threading.Tasks.Task RefreshGroupMemberCacheData()
        {
            // Mailboxes are reloaded first, and the mapping runs only when that reload produced
            // rows.
            getUserMailboxes();
            if (MbCollection.Rows.Count > 0)
                GroupMemberAttributeMapping(MbCollection);
        }
    }
}
