/*
 * Provides the page where a user builds a list of mailboxes and opens a role viewer for one
 * address. UserCollection maps each email address to a string array whose first element is the
 * display name. The picker window fills this map, and the list view and the remove button are
 * rebuilt from it. Page_Loaded must run first, because it creates the empty map that the remove
 * handler edits.
 */
#pragma warning disable CS8602, CS8604
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Graph;

namespace MailboxPermission
{
    /// <summary>
    /// Interaction logic for PgCopyRolePermissions.xaml
    /// </summary>
    public partial class PgCopyRolePermissions : System.Windows.Controls.Page
    {
        private const string ModuleName = "CopyRolePermissions";
        private System.Data.DataTable permissionTable = new System.Data.DataTable();

        public PgCopyRolePermissions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keyed by email address, with Value[0] holding the display name. It is handed to the
        /// picker as the current selection and replaced by the picker's result.
        /// </summary>
        public Dictionary<string, string[]> UserCollection
        {
            get;
            set;
        }

        public static Dictionary<string, string[]> MailboxUsers = new Dictionary<string, string[]>();
        private void btnAddUsers_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UserPickerWindow userPickerWindow = new UserPickerWindow();
                userPickerWindow.Reports = 5;
                System.Windows.Forms.Application.EnableVisualStyles();
                userPickerWindow.Owner = System.Windows.Application.Current.MainWindow;
                userPickerWindow.UserName = MailSuite.Support.Valuestore.UserName;
                userPickerWindow.Password = MailSuite.Support.Valuestore.Password;
                userPickerWindow.UserSelectionColl = UserCollection;
                userPickerWindow.ShowDialog();

                // If the picker returns nothing, for example when it is closed without a choice,
                // both the list and UserCollection stay as they were.
                if (userPickerWindow.Recipientcollection != null && userPickerWindow.Recipientcollection.Count > 0)
                {
                    // ItemsSource is cleared before Items.Clear(), because WPF throws when Items
                    // is changed while an ItemsSource is bound.
                    lstMailboxes.ItemsSource = null;
                    List<ListviewCol> lstMailCol = new List<ListviewCol>();
                    lstMailboxes.Items.Clear();
                    UserCollection = userPickerWindow.Recipientcollection;
                    foreach (KeyValuePair<string, string[]> content in userPickerWindow.Recipientcollection)
                    {
                        // The display name comes from the first element of the value array, and
                        // the dictionary key becomes both Tag and the shown address.
                        string mbName = content.Value[0];
                        string emlAddr = content.Key;

                        ListviewCol mbCol = new ListviewCol
                        {
                            Tag = emlAddr,
                            MBName = mbName,
                            MBEmailAddress = emlAddr
                        };

                        lstMailCol.Add(mbCol);
                    }
                    lstMailboxes.ItemsSource = lstMailCol;
                    // Enables the remove button once the list has at least one entry.
                    btnMailboxRemove.IsEnabled = true;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyRolePermissions", "btnAddUsers_Click", ex.Message);
            }
        }
        public bool ValidInputs(string EmailAddress)
        {
            bool isValid = true;

            try
            {
                if (string.IsNullOrEmpty(EmailAddress))
                {
                    System.Windows.MessageBox.Show("Enter User Email Address to Copy permissions From.", "Email Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    isValid = false;

                    return isValid;
                }

                if (!EmailAddress.Contains(@"."))
                {
                    System.Windows.MessageBox.Show("Enter Email Address in Username@domain.onmicrosoft.com format.", "Email Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    isValid = false;

                    return isValid;
                }

                string[] user = EmailAddress.Split('.');
                bool isEmptyString = false;
                foreach (string item in user)
                {
                    if (string.IsNullOrEmpty(item))
                    {
                        isEmptyString = true;
                        break;
                    }
                }

                if (isEmptyString)
                {
                    System.Windows.MessageBox.Show("Enter Email Address in Username@domain.onmicrosoft.com format.", "Email Address", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    isValid = false;

                    return isValid;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyRolePermissions", "ValidInputs()", ex.Message);
            }

            return isValid;
        }
        /// <summary>
        /// Removes the selected addresses from UserCollection, then rebuilds the list from what
        /// remains in the dictionary.
        /// </summary>
        private void btnMailboxRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lstMailboxes.Items.Count > 0 && lstMailboxes.SelectedItems.Count > 0)
                {
                    int itemCount = 0;
                    if (lstMailboxes.SelectedItems.Count > 0)
                    {
                        int selectedItemCount = lstMailboxes.SelectedItems.Count;
                        for (int i = 0; i < selectedItemCount; i++)
                        {
                            // Each selected row is taken from SelectedItems, so a scattered
                            // multi-selection removes exactly the chosen entries.
                            itemCount = lstMailboxes.SelectedIndex + i;
                            ListviewCol MBox = lstMailboxes.SelectedItems[i] as ListviewCol;
                            UserCollection.Remove(MBox.MBEmailAddress.ToString());
                        }
                    }
                    else
                    {
                        // With nothing selected, SelectedIndex is -1, so index 0 (the first row)
                        // would be removed; the outer check keeps that case from reaching here.
                        itemCount = lstMailboxes.SelectedIndex + 1;
                        lstMailboxes.SelectedItem = lstMailboxes.SelectedIndex.ToString();
                        ListviewCol MBox = lstMailboxes.Items[itemCount] as ListviewCol;
                        UserCollection.Remove(MBox.MBEmailAddress.ToString());
                    }

                    // Items.Count still holds the old count here, because ItemsSource is replaced
                    // only afterwards. For example, with 5 rows, SelectedIndex 1 and two rows
                    // selected, itemCount ends at 2; since 5 > 2, SelectedIndex becomes 2.
                    if (lstMailboxes.Items.Count > itemCount)
                    {
                        lstMailboxes.SelectedIndex = itemCount;
                    }
                    else
                    {
                        lstMailboxes.SelectedIndex = itemCount - 1;
                    }
                    // Rebuilt rows follow the dictionary's enumeration order and are given no Tag,
                    // unlike the rows built in btnAddUsers_Click.
                    List<ListviewCol> lstMailCol = new List<ListviewCol>();
                    foreach (KeyValuePair<string, string[]> content in UserCollection)
                    {
                        string mbName = content.Value[0];
                        string emlAddr = content.Key;

                        ListviewCol mbCol = new ListviewCol
                        {
                            MBName = mbName,
                            MBEmailAddress = emlAddr
                        };

                        lstMailCol.Add(mbCol);
                    }
                    lstMailboxes.ItemsSource = lstMailCol;
                }
                // Keeps the remove button enabled only while rows remain.
                if (lstMailboxes.Items.Count > 0)
                {
                    btnMailboxRemove.IsEnabled = true;
                }
                else
                {
                    btnMailboxRemove.IsEnabled = false;
                }

            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("CopyRolePermissions", "RemoveUsers_Click", ex.Message);
            }
        }
        /// <summary>
        /// Opens the role viewer modally for the trimmed address, passing the stored credentials,
        /// but only when ValidInputs accepts the address.
        /// </summary>
        private void btnUserSelected_Click(object sender, RoutedEventArgs e)
        {
            if (ValidInputs(tbxMailbox.Text.Trim()))
            {
                WndViewUserRoles viewUserRoles = new WndViewUserRoles();
#pragma warning disable CS8625
                viewUserRoles.Owner = System.Windows.Application.Current.MainWindow;
                viewUserRoles.SelectedUserName = tbxMailbox.Text.Trim();
                viewUserRoles.UserName = MailSuite.Support.Valuestore.UserName;
                viewUserRoles.Password = MailSuite.Support.Valuestore.Password;
#pragma warning restore CS8625
                viewUserRoles.ShowDialog();
            }
        }
        private void tbxMailbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The button is enabled only while the trimmed text is not empty.
            btnUserSelected.IsEnabled = Microsoft.VisualBasic.Strings.Len(Microsoft.VisualBasic.Strings.Trim(tbxMailbox.Text)) != 0;
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            btnUserSelected.IsEnabled = Microsoft.VisualBasic.Strings.Len(Microsoft.VisualBasic.Strings.Trim(tbxMailbox.Text)) != 0;
            // Creates the empty map that the picker and the remove handler depend on. Reloading
            // the page discards any earlier selection.
            UserCollection = new Dictionary<string, string[]>();
        }
        /// <summary>
        /// Row model for lstMailboxes. MBName and MBEmailAddress are shown, and Tag carries the
        /// address for rows added from the picker.
        /// </summary>
        public class ListviewCol
        {
            public ListviewCol()
            {

            }
            public ListviewCol(string lstName, string lstEmailAddress)
            {
                MBName = lstName;
                MBEmailAddress = lstEmailAddress;
            }

            public string Tag
            {
                get;
                set;
            }

            public string MBName
            {
                get;
                set;
            }
            public string MBEmailAddress
            {
                get;
                set;
            }
        }

    }
}
