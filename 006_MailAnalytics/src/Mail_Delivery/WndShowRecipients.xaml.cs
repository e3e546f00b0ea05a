/*
 * Shows a mail's To and Cc recipients, which arrive as two semicolon-separated strings, in a small
 * window with a two-entry selector. The constructor fills the selector with "To Recipients" and
 * "Cc Recipients", stores both strings and then selects the first entry. That selection raises the
 * selection handler, which splits the matching string into trimmed, name-sorted rows for the list
 * view. When there is nothing to show, the handler swaps the list for a "no recipient" label
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics.Mail_Delivery
{
    /// <summary>
    /// Holds one mail item's identifiers, sender and recipient strings, subject, sent and received
    /// times, folder path and link text as settable properties.
    /// </summary>
    public class MailItemProperties
    {
        public string ItemId { get; set; }
        public string ConversationId { get; set; }
        public string ReplyToId { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Subject { get; set; }
        public DateTime Received { get; set; }
        public DateTime Sent { get; set; }
        public string FolderPath { get; set; }
        public string Hyperlinktext { get; set; }
    }
    /// <summary>
    /// Interaction logic for WndShowRecipients.xaml
    /// </summary>
    public partial class WndShowRecipients : Window
    {
        /// <summary>
        /// Replaced by the constructor arguments, which may be null; the handler treats null the
        /// same as a string with no entries.
        /// </summary>
        private string ToRecipients = string.Empty;
        private string CcRecipients = string.Empty;
        public WndShowRecipients(string ToRecipientsFromUI, string CcRecipientsFromUI)
        {
            InitializeComponent();
            this.lstToAndCc.Items.Add(new ListBoxItem {Content="To Recipients"});
            this.lstToAndCc.Items.Add(new ListBoxItem {Content="Cc Recipients"});
            this.ToRecipients = ToRecipientsFromUI;
            this.CcRecipients = CcRecipientsFromUI;
            // Set last on purpose: moving the selection from none to index 0 raises
            // SelectionChanged, so the To list is already shown when the window opens, and the
            // handler can read the fields only because they were assigned above.
            this.lstToAndCc.SelectedIndex = 0;
            
        }

        /// <summary>
        /// Index 0 builds rows from the To string and any other index from the Cc string; both
        /// branches run the same steps on their own field.
        /// </summary>
        private void lstToAndCc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (this.lstToAndCc.SelectedIndex == 0)
                {
                    if (ToRecipients != null)
                    {
                        List<GroupsOfSelectedUsers> lstGroupUsers = new List<GroupsOfSelectedUsers>();
                        // For example, "b@x; a@x;;" splits into "b@x" and " a@x"; the empty pieces
                        // are dropped, while a whitespace-only piece survives and becomes an empty
                        // name after Trim.
                        string[] strTo = ToRecipients.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        // Covers input such as "" or ";;", which leave no entries and show the
                        // label instead of the list.
                        if (strTo.Length != 0)
                        {
                            this.lvwToOrCc.Visibility = System.Windows.Visibility.Visible;
                            foreach (string user in strTo)
                            {
                                GroupsOfSelectedUsers groupSelectedUser = new GroupsOfSelectedUsers
                                {
                                    MBName = user.Trim()
                                };
                                lstGroupUsers.Add(groupSelectedUser);
                            }
                            this.lblNoRecipientFound.Visibility = System.Windows.Visibility.Hidden;
                            // The sorted rows replace whatever the other selector entry showed
                            // before.
                            this.lvwToOrCc.ItemsSource = lstGroupUsers.OrderBy(a => a.MBName);
                        }
                        else
                        {
                            this.lvwToOrCc.Visibility = System.Windows.Visibility.Hidden;
                            this.lblNoRecipientFound.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        this.lvwToOrCc.Visibility = System.Windows.Visibility.Hidden;
                        this.lblNoRecipientFound.Visibility = System.Windows.Visibility.Visible;
                    }
                }
                else
                {
                    // The Cc branch mirrors the To branch.
                    if (CcRecipients != null)
                    {
                        List<GroupsOfSelectedUsers> lstGroupUsers = new List<GroupsOfSelectedUsers>();
                        string[] strCc = CcRecipients.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        if (strCc.Length != 0)
                        {
                            this.lvwToOrCc.Visibility = System.Windows.Visibility.Visible;
                            foreach (string user in strCc)
                            {
                                GroupsOfSelectedUsers groupSelectedUser = new GroupsOfSelectedUsers
                                {
                                    MBName = user.Trim()
                                };
                                lstGroupUsers.Add(groupSelectedUser);
                            }
                            this.lblNoRecipientFound.Visibility = System.Windows.Visibility.Hidden;
                            this.lvwToOrCc.ItemsSource = lstGroupUsers.OrderBy(a => a.MBName);
                        }
                        else
                        {
                            this.lvwToOrCc.Visibility = System.Windows.Visibility.Hidden;
                            this.lblNoRecipientFound.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                    else
                    {
                        this.lvwToOrCc.Visibility = System.Windows.Visibility.Hidden;
                        this.lblNoRecipientFound.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, so the list and label keep whatever visibility they
                // had before the failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Mail_Analytics.Mail_Delivery_WndShowRecipients", ex.Message);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
    /// <summary>
    /// Row object for the recipient list view; each instance carries one trimmed recipient string
    /// in MBName.
    /// </summary>
    public class GroupsOfSelectedUsers
    {
        public GroupsOfSelectedUsers()
        {
        }

        public GroupsOfSelectedUsers(string lstName)
        {
            this.MBName = lstName;
        }

        public string MBName { get; set; }
    }
}
