/*
 * Handles the selection and click events of a user-deprovisioning control, and keeps per-user
 * entries alive while the operator moves between items in several list boxes. Each list handler
 * first saves what the text boxes hold for the item being left, then clears the boxes and refills
 * them from a dictionary or collection for the newly selected item. Those stores, along with the
 * shared SelectedUser and SelectedForwardIndex fields, are what later code reads to act on each
 * user. Other handlers open modal dialogs for forwarding targets and for group or role details,
 * apply saved XML templates to the option check boxes, and start an HTML summary in a shared
 * StringBuilder.
 */
#region Namespace Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using MailSuite.Support;
#endregion Namespace Directives

namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// Interaction logic for ManageDeprovisionUsers.xaml
    /// </summary>
    public partial class ManageDeprovisionUsers : UserControl
    {
        #region Write options table
        /// <summary>
        /// Appends a one-row, borderless table to the summary builder, showing the title as a bold
        /// list item. It writes into whatever builder OnBeginLoad last created, so OnBeginLoad has
        /// to run before it.
        /// </summary>
        private void WriteOptionsTableTitle(string title)
        {
            // The table opens and closes within this one call, so each title is a self-contained
            // block in the generated HTML.
            _documentTextBuilder.AppendLine("<TABLE BORDER=0 BORDERCOLOR=\"#000000\" CELLPADDING=5 CELLSPACING=0 >");
            _documentTextBuilder.AppendLine("<TR><TD><LI><B>" + title + "</B></LI></TD></TR>");
            _documentTextBuilder.AppendLine("</TABLE>");
        }
        #endregion Write options table

        #region StartParagraph
        /// <summary>
        /// Appends an opening paragraph tag to the summary builder and writes no closing tag,
        /// leaving the next content to follow inside it.
        /// </summary>
        private void StartParagraph()
        {
            _documentTextBuilder.AppendLine("<P>");
        }
        #endregion //StartParagraph
      

        /// <summary>
        /// To start the HTML document of the inputs
        /// </summary>
        public void OnBeginLoad()
        {
            // Replaces the builder outright, so any summary text from an earlier run is discarded
            // and every new summary starts from an empty document.
            _documentTextBuilder = new StringBuilder();
            // Only the HTML, HEAD and STYLE parts are written here; the body is left for later
            // appends such as WriteOptionsTableTitle and StartParagraph.
            _documentTextBuilder.AppendLine("<HTML>");
            _documentTextBuilder.AppendLine("<HEAD>");
            _documentTextBuilder.AppendLine("<STYLE>");
            _documentTextBuilder.AppendLine("BODY   {FONT-FAMILY:Tahoma;FONT-SIZE:10PT}");
            _documentTextBuilder.AppendLine("TABLE  {Border-Collapse:Collapse;Border:1Px Raised;}");
            _documentTextBuilder.AppendLine("TR     {Vertical-Align:Top}");
            _documentTextBuilder.AppendLine("TD     {FONT-FAMILY:Tahoma;FONT-SIZE:10PT}");
            _documentTextBuilder.AppendLine("TH     {Font-Size:10pt;background-color:buttonface;Color:buttontext;Border:1Px Solid #a9a9a9;Text-Align:Left}");
            _documentTextBuilder.AppendLine("HR     {Height:1Px;Color:Black}");
            // The Error, Info and Done classes set red, blue and black text; content appended
            // later can use them to mark the status of each line.
            _documentTextBuilder.AppendLine(".Error {Color:Red}");
            _documentTextBuilder.AppendLine(".Info  {Color:Blue}");
            _documentTextBuilder.AppendLine(".Done  {Color:Black}");
            _documentTextBuilder.AppendLine("</STYLE>");
            _documentTextBuilder.AppendLine("</HEAD>");
        }

        #region Button Events

        private void lvwMailboxtoAttachEmailId_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

        }

        /// <summary>
        /// To select the users to forward incoming emails to
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddForward_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog collects the users whose incoming mail should be forwarded; it is
                // given the current collection before it is shown.
                var childControl = new WndForwardIncomingEmails();
                childControl.Owner = System.Windows.Application.Current.MainWindow;
                childControl.ForwardEmailUserCollection = ForwardEmailUserCollection;
                // ShowDialog blocks until the dialog closes, so the code below runs only after the
                // operator has finished choosing.
                childControl.ShowDialog();
                // A null or empty result leaves ForwardEmailUserCollection and
                // dctForwardEmailAddrCol as they were, so cancelling or choosing nobody keeps the
                // earlier picks.
                if (childControl.ForwardUserCollection != null)
                {
                    if (childControl.ForwardUserCollection.Count > 0)
                    {
                        // The address dictionary is rebuilt from scratch, which drops any
                        // addresses typed through lbxForwardMailbox_SelectionChanged for users
                        // chosen earlier.
                        dctForwardEmailAddrCol = new Dictionary<string, string[]>();
                        List<ForwardEmailListviewCol> forwardlist = new List<ForwardEmailListviewCol>();
                        ForwardEmailUserCollection = childControl.ForwardUserCollection;
                        foreach (KeyValuePair<string, string[]> kvp in childControl.ForwardUserCollection)
                        {
                            string name = kvp.Key;
                            // Joins the first two array values as "first (second)"; for example,
                            // values "A" and "B" give "A (B)".
                            string details = string.Format("{0} ({1})", kvp.Value[0], kvp.Value[1]);
                            ForwardEmailListviewCol objcol = new ForwardEmailListviewCol() { MBForwardName = name, MBForwardAddress = details };
                            forwardlist.Add(objcol);
                            // Keeps array positions 0, 1 and 5, so every value array must hold at
                            // least six items. A shorter one throws, the outer catch logs it, and
                            // the loop stops with the dictionary only partly filled, even though
                            // ForwardEmailUserCollection has already been replaced.
                            dctForwardEmailAddrCol.Add(name, new string[] { kvp.Value[0], kvp.Value[1], kvp.Value[5] });
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including one raised in the dialog, is only logged, and the
                // control stays as it was at that point.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAddForward_Click", ex.Message);
            }
        }

        #endregion

        #region Lbx events

        /// <summary>
        /// To load the replacement details of the selected user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lbxSelectedUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string SelectedUserName = string.Empty;
                // If nothing is selected, the as-cast gives null and reading Content throws; the
                // outer catch logs that and no boxes are cleared.
                SelectedUserName = (lbxSelectedUsers.SelectedItem as ListBoxItem).Content.ToString();
                // RemovedItems holds the item that lost selection in this list, so previousUser is
                // null on the first selection and the save step is skipped.
                string previousUser = (e.RemovedItems.Count > 0 && e.RemovedItems[0] is ListBoxItem) ? ((ListBoxItem)e.RemovedItems[0]).Content.ToString() : null;
                // The order matters here. The text boxes still hold the previously selected user's
                // entries, so they must be saved under this list's previous item before SelectedUser
                // is replaced and the boxes are cleared. If every box is blank, nothing is saved and
                // any stored record for that user is kept.
                if (previousUser != null && (!string.IsNullOrEmpty(txtDisplayName.Text.Trim()) || !string.IsNullOrEmpty(txtUserName.Text.Trim())
                    || !string.IsNullOrEmpty(txtFirstName.Text.Trim()) || !string.IsNullOrEmpty(txtLastName.Text.Trim())))
                {
                    SaveReplaceDetails(previousUser);
                }
                // SelectedUser is shared with the other list handlers, so it reflects whichever
                // list changed selection most recently.
                SelectedUser = SelectedUserName;
                txtFirstName.Clear();
                txtLastName.Clear();
                txtDisplayName.Clear();
                txtUserName.Clear();
                // A fresh dictionary is made for each selection, so additional fields from the
                // previous user never carry over to the new one.
                dctReplaceadditional = new Dictionary<string, string[]>();
                // Matching is case-insensitive. If more than one stored record matches, a later
                // record overwrites the text boxes, and its first Add of an additional field
                // throws on the duplicate key. The inner catch logs that and moves on.
                foreach (UserDeprovisionReplaceDetails obj in UserReplaceAdditionalDetailsClass)
                {
                    try
                    {
                        if (string.Equals(SelectedUserName, obj.SelectedUserName.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {

                            // ToString on a null name field throws, and the inner catch logs it;
                            // any boxes filled before the failure keep their values.
                            txtFirstName.Text = obj.FirstName.ToString();
                            txtLastName.Text = obj.LastName.ToString();
                            txtDisplayName.Text = obj.DisplayName.ToString();
                            txtUserName.Text = obj.AliasUser.ToString();

                            // These label strings are the keys SaveReplaceDetails looks for when
                            // copying fields back, so a key renamed in one method must be renamed
                            // in the other. Null fields get no key at all.
                            if (obj.JobTitle != null)
                            {
                                dctReplaceadditional.Add("Job title", new string[] { obj.JobTitle.ToString() });
                            }


                            if (obj.Department != null)
                            {
                                dctReplaceadditional.Add("Department", new string[] { obj.Department.ToString() });
                            }

                            if (obj.Office != null)
                            {
                                dctReplaceadditional.Add("Office", new string[] { obj.Office.ToString() });
                            }
                            if (obj.OfficePhone != null)
                            {
                                dctReplaceadditional.Add("Office phone", new string[] { obj.OfficePhone.ToString() });
                            }
                            if (obj.MobilePhone != null)
                            {
                                dctReplaceadditional.Add("Mobile phone", new string[] { obj.MobilePhone.ToString() });
                            }
                            if (obj.FaxNumber != null)
                            {
                                dctReplaceadditional.Add("Fax number", new string[] { obj.FaxNumber.ToString() });
                            }

                            if (obj.StreetAddress != null)
                            {
                                dctReplaceadditional.Add("Street address", new string[] { obj.StreetAddress.ToString() });
                            }

                            if (obj.City != null)
                            {
                                dctReplaceadditional.Add("City", new string[] { obj.City.ToString() });
                            }

                            if (obj.State != null)
                            {
                                dctReplaceadditional.Add("State or province", new string[] { obj.State.ToString() });
                            }
                            if (obj.ZipCode != null)
                            {
                                dctReplaceadditional.Add("ZIP or postal", new string[] { obj.ZipCode.ToString() });
                            }
                            if (obj.Country != null)
                            {
                                dctReplaceadditional.Add("Country or region", new string[] { obj.Country.ToString() });
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // Catching inside the loop means one faulty record does not stop the
                        // remaining records from being checked.
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "drpSelectedUserReplace_SelectionChanged", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "drpSelectedUserReplace_SelectionChanged", ex.Message);
            }

        }


        /// <summary>
        /// To Save Replace Details
        /// </summary>
        /// <param name="SelectedUser"></param>
        private void SaveReplaceDetails(string SelectedUser)
        {
            // Builds a new replacement-details record for the given user from the four name boxes
            // and the dctReplaceadditional dictionary. It removes the user's existing record and
            // adds the new one, so the collection holds at most one record per exact name added
            // through here.
            try
            {

                bool IsvalidSave = true;

                // The record starts empty, and every field is set below before it is added.
                UserDeprovisionReplaceDetails userreplacedetails = new UserDeprovisionReplaceDetails();

                userreplacedetails.SelectedUserName = SelectedUser;
                userreplacedetails.FirstName = txtFirstName.Text.Trim();
                userreplacedetails.LastName = txtLastName.Text.Trim();
                userreplacedetails.DisplayName = txtDisplayName.Text.Trim();
                userreplacedetails.AliasUser = txtUserName.Text.Trim();
                userreplacedetails.UserName = txtUserName.Text.Trim() + lblEmaildomainformat.Content + CboDomainName.Text;

                // This lookup uses exact, case-sensitive equality, unlike the case-insensitive
                // match used when records are loaded back into the boxes.
                var result = from User in UserReplaceAdditionalDetailsClass.Cast<UserDeprovisionReplaceDetails>()
                             where User.SelectedUserName == SelectedUser
                             select User;



                // Only the first match is removed before the new record is added.
                if (result.ToList().Count > 0)
                {
                    UserReplaceAdditionalDetailsClass.Remove(result.ToList()[0]);
                }


                // dctReplaceadditional still holds the additional fields loaded for the user being
                // saved, because the selection handler rebuilds it only after this method returns.
                // Those values are carried into the new record.
                if (dctReplaceadditional.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> kvp in dctReplaceadditional)
                    {
                        try
                        {

                            // Each key is matched case-insensitively against the labels the
                            // selection handler writes; keys matching no label are ignored.
                            if (string.Equals("Job title", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                userreplacedetails.JobTitle = kvp.Value[0].ToString();
                            }
                            else if (string.Equals("Department", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                            {

                                userreplacedetails.Department = kvp.Value[0].ToString();
                            }
                            else if (string.Equals("Office", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                userreplacedetails.Office = kvp.Value[0].ToString();
                            }
                            else if (string.Equals("Office phone", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                userreplacedetails.OfficePhone = kvp.Value[0].ToString();
                            }
                            else if (string.Equals("Mobile phone", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                userreplacedetails.MobilePhone = kvp.Value[0].ToString();
                            }
                            else if (string.Equals("Fax number", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                userreplacedetails.FaxNumber = kvp.Value[0].ToString();
                            }
                            else if (string.Equals("Street address", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                userreplacedetails.StreetAddress = kvp.Value[0].ToString();
                            }
                            else if (string.Equals("City", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                userreplacedetails.City = kvp.Value[0].ToString();
                            }
                            else if (string.Equals("State or province", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                userreplacedetails.State = kvp.Value[0].ToString();
                            }
                            else if (string.Equals("ZIP or postal", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                userreplacedetails.ZipCode = kvp.Value[0].ToString();
                            }
                            else if (string.Equals("Country or region", kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                            {
                                userreplacedetails.Country = kvp.Value[0].ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, "btnReplaceSaveDetails_Click", ex.Message);
                        }
                    }

                }
                else
                {
                    // With no additional fields stored, each one is set to an empty string rather
                    // than left null, so later reads of these properties do not meet null.
                    userreplacedetails.JobTitle = "";
                    userreplacedetails.Department = "";
                    userreplacedetails.Office = "";
                    userreplacedetails.OfficePhone = "";
                    userreplacedetails.MobilePhone = "";
                    userreplacedetails.FaxNumber = "";
                    userreplacedetails.StreetAddress = "";
                    userreplacedetails.City = "";
                    userreplacedetails.State = "";
                    userreplacedetails.ZipCode = "";
                    userreplacedetails.Country = "";
                }
                if (IsvalidSave)
                {
                    // The new record is appended at the end, so a user's record changes position
                    // in the collection each time it is saved.
                    UserReplaceAdditionalDetailsClass.Add(userreplacedetails);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnReplaceSaveDetails_Click", ex.Message);
            }
        }

        /// <summary>
        /// Show the Input Values passed from the UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnViewInputs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Builds and shows the summary of the current inputs; any exception it raises is
                // logged here and not passed on.
                LoadInputContents();

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnViewInputs_Click", ex.Message);
            }
        }

        /// <summary>
        /// To load the selected user to forward
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lbxForwardMailbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string Selectedname = string.Empty;
                // As with the users list, a null selection throws here and is only logged, with
                // the address box left unchanged.
                Selectedname = (lbxForwardMailbox.SelectedItem as ListBoxItem).Content.ToString();
                int indexs = lbxForwardMailbox.SelectedIndex;
                string previousUser = (e.RemovedItems.Count > 0 && e.RemovedItems[0] is ListBoxItem) ? ((ListBoxItem)e.RemovedItems[0]).Content.ToString() : null;

                // The address box still shows the entry for the item being left, so it is stored
                // under previousUser before being replaced.
                if (previousUser != null && !string.IsNullOrEmpty(txtForwardAddress.Text.Trim()))
                {
                    string forwardAddress = txtForwardAddress.Text.Trim();
                    // An address that fails ValidInputs is not stored, and any earlier entry for
                    // that user stays as it was.
                    if (ValidInputs(forwardAddress))
                    {
                        // The old entry is removed before Add because Dictionary.Add throws on an
                        // existing key.
                        if (dctForwardEmailAddrCol.Keys.Contains(previousUser))
                        {
                            dctForwardEmailAddrCol.Remove(previousUser);
                        }
                        // The stored value is the box's raw text, untrimmed, even though
                        // validation ran on the trimmed copy; it is stored as a one-item array.
                        dctForwardEmailAddrCol.Add(previousUser, new string[] { txtForwardAddress.Text });
                    }
                }
                else
                {
                    // A blank box means the operator cleared the address, so the leaving user's
                    // entry is deleted.
                    if (previousUser != null && dctForwardEmailAddrCol.Keys.Contains(previousUser))
                    {
                        dctForwardEmailAddrCol.Remove(previousUser);
                    }
                }
                // SelectedForwardIndex takes this list's index; the copy-role, admin-role and
                // group handlers also write it.
                SelectedUser = Selectedname;
                SelectedForwardIndex = indexs;
                txtForwardAddress.Text = "";
                // Every entry is scanned case-insensitively, and if several keys match, the last
                // one seen fills the box.
                foreach (KeyValuePair<string, string[]> kvp in dctForwardEmailAddrCol)
                {
                    if (string.Equals(Selectedname, kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Position 0 exists both in the three-item arrays from btnAddForward_Click
                        // and in the one-item arrays stored above, so either kind can be shown.
                        txtForwardAddress.Text = kvp.Value[0].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "lbxForwardMailbox_SelectionChanged", ex.Message);
            }
        }




        /// <summary>
        /// To show the distribution group details of the selected users
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HyperRemoveGroups_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the details dialog with the stored credentials and the deprovision-user
                // dictionary; Selectedlink chooses which details it shows.
                var childControl = new WndDeprovisionDetails();
                childControl.Owner = System.Windows.Application.Current.MainWindow;
                childControl.UserName = Valuestore.UserName;
                childControl.Password = Valuestore.Password;
                // This label string is what picks the distribution-group view in the dialog, so it
                // must match the text the dialog expects.
                childControl.Selectedlink = "Distribution Groups";
                childControl.dctSelectedDeprovisionUser = dctDeprovisionUsersColl;
                // The handler does not read anything back from the dialog after it closes.
                childControl.ShowDialog();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "HyperRemoveGroups_Click", ex.Message);
            }
        }

        /// <summary>
        /// To show the Exchange admin role details of the selected users
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HyperRemoveRoles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var childControl = new WndDeprovisionDetails();
                childControl.Owner = System.Windows.Application.Current.MainWindow;
                childControl.UserName = Valuestore.UserName;
                childControl.Password = Valuestore.Password;
                // Same flow as the distribution-group link, but this label selects the Exchange
                // admin role view.
                childControl.Selectedlink = "Exchange Admin Roles";
                childControl.dctSelectedDeprovisionUser = dctDeprovisionUsersColl;
                childControl.ShowDialog();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "HyperRemoveRoles_Click", ex.Message);
            }
        }

        private void ConnectSite_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Mouse Events

        private void ExpResetuserpassword_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Setting OverrideCursor changes the cursor for the whole application, not just this
            // element, until it is set back to null.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void ExpResetuserpassword_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Null removes the override, so the cursor returns to what each element under the
            // mouse specifies.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }


        private void Border_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Both border handlers clear the override, which undoes a hand cursor left over from
            // the expander.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        private void Border_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        private void lvwSelectedEmailAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void lblCopyRolePerm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string Selectedname = string.Empty;
                // A null selection throws here, and the catch at the end logs it.
                Selectedname = (lblCopyRolePerm.SelectedItem as ListBoxItem).Content.ToString();
                int indexs = lblCopyRolePerm.SelectedIndex;
                string previousUser = (e.RemovedItems.Count > 0 && e.RemovedItems[0] is ListBoxItem) ? ((ListBoxItem)e.RemovedItems[0]).Content.ToString() : null;

                // Follows the same save-then-load steps as the forward list, but with the
                // copy-role address box and its own dictionary.
                if (previousUser != null && !string.IsNullOrEmpty(txtCopyRoleEmailAddress.Text.Trim()))
                {
                    string copyRoleAddress = txtCopyRoleEmailAddress.Text.Trim();
                    // An invalid address is skipped silently, and any earlier stored value for
                    // that user is kept.
                    if (ValidInputs(copyRoleAddress))
                    {
                        if (dctCopyPermEmailAddrCol.Keys.Contains(previousUser))
                        {
                            dctCopyPermEmailAddrCol.Remove(previousUser);
                        }
                        // The untrimmed text is stored as a one-item array under the name of the
                        // item being left.
                        dctCopyPermEmailAddrCol.Add(previousUser, new string[] { txtCopyRoleEmailAddress.Text });
                    }
                }
                else
                {
                    // Clearing the box and moving away deletes the stored address for the leaving
                    // item.
                    if (previousUser != null && dctCopyPermEmailAddrCol.Keys.Contains(previousUser))
                    {
                        dctCopyPermEmailAddrCol.Remove(previousUser);
                    }
                }
                SelectedUser = Selectedname;
                // This handler shares SelectedUser and SelectedForwardIndex with the forward and
                // group lists, so the save above uses this list's own previously selected item.
                SelectedForwardIndex = indexs;
                // The box is emptied first, so a user with no stored address shows blank instead
                // of the previous user's text.
                txtCopyRoleEmailAddress.Text = "";
                foreach (KeyValuePair<string, string[]> kvp in dctCopyPermEmailAddrCol)
                {
                    if (string.Equals(Selectedname, kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                    {
                        txtCopyRoleEmailAddress.Text = kvp.Value[0].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "lblCopyRolePerm_SelectionChanged", ex.Message);
            }
        }

        private void HyperRemoveADRoles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same dialog flow as the other links; this label selects the administration roles
                // view.
                var childControl = new WndDeprovisionDetails();
                childControl.Owner = System.Windows.Application.Current.MainWindow;
                childControl.UserName = Valuestore.UserName;
                childControl.Password = Valuestore.Password;
                childControl.Selectedlink = "Administration Roles";
                childControl.dctSelectedDeprovisionUser = dctDeprovisionUsersColl;
                childControl.ShowDialog();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "HyperRemoveRoles_Click", ex.Message);
            }
        }

        private void lblCopyAdminRolePerm_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string Selectedname = string.Empty;
                Selectedname = (lblCopyAdminRolePerm.SelectedItem as ListBoxItem).Content.ToString();
                int indexs = lblCopyAdminRolePerm.SelectedIndex;
                // Same save-then-load steps, here for the admin-role copy address and
                // dctCopyAdminPermEmailAddrCol.
                string previousUser = (e.RemovedItems.Count > 0 && e.RemovedItems[0] is ListBoxItem) ? ((ListBoxItem)e.RemovedItems[0]).Content.ToString() : null;

                if (previousUser != null && !string.IsNullOrEmpty(txtCopyAdminRoleEmailAddress.Text.Trim()))
                {
                    string copyAdminRoleAddress = txtCopyAdminRoleEmailAddress.Text.Trim();
                    if (ValidInputs(copyAdminRoleAddress))
                    {
                        if (dctCopyAdminPermEmailAddrCol.Keys.Contains(previousUser))
                        {
                            dctCopyAdminPermEmailAddrCol.Remove(previousUser);
                        }
                        // Replaces any earlier entry, keyed on the exact name of the item being
                        // left.
                        dctCopyAdminPermEmailAddrCol.Add(previousUser, new string[] { txtCopyAdminRoleEmailAddress.Text });
                    }
                }
                else
                {
                    // A blank box deletes the stored admin-role address for the leaving user.
                    if (previousUser != null && dctCopyAdminPermEmailAddrCol.Keys.Contains(previousUser))
                    {
                        dctCopyAdminPermEmailAddrCol.Remove(previousUser);
                    }
                }
                SelectedUser = Selectedname;
                SelectedForwardIndex = indexs;
                txtCopyAdminRoleEmailAddress.Text = "";
                // Fills the box from the last case-insensitive key match, or leaves it blank if
                // nothing matches.
                foreach (KeyValuePair<string, string[]> kvp in dctCopyAdminPermEmailAddrCol)
                {
                    if (string.Equals(Selectedname, kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                    {
                        txtCopyAdminRoleEmailAddress.Text = kvp.Value[0].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "lblCopyAdminRolePerm_SelectionChanged", ex.Message);
            }
        }

        private void lblCopyGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The method name is held in a variable, so the log entry always names this handler.
            string methodName = "lblCopyGroup_SelectionChanged";
            try
            {
                string Selectedname = string.Empty;
                Selectedname = (lblCopyGroup.SelectedItem as ListBoxItem).Content.ToString();
                int indexs = lblCopyGroup.SelectedIndex;
                string previousUser = (e.RemovedItems.Count > 0 && e.RemovedItems[0] is ListBoxItem) ? ((ListBoxItem)e.RemovedItems[0]).Content.ToString() : null;

                // Same save-then-load steps, here for the group-membership copy address and
                // dctCopyGroupMembershipAddrCol.
                if (previousUser != null && !string.IsNullOrEmpty(txtCopyGroupEmailAddress.Text.Trim()))
                {
                    string copyGroupAddress = txtCopyGroupEmailAddress.Text.Trim();
                    if (ValidInputs(copyGroupAddress))
                    {
                        if (dctCopyGroupMembershipAddrCol.Keys.Contains(previousUser))
                        {
                            dctCopyGroupMembershipAddrCol.Remove(previousUser);
                        }
                        // Stored as a one-item array, matching what the loading loop below reads
                        // at position 0.
                        dctCopyGroupMembershipAddrCol.Add(previousUser, new string[] { txtCopyGroupEmailAddress.Text });
                    }
                }
                else
                {
                    // A blank box deletes the stored group address for the leaving user.
                    if (previousUser != null && dctCopyGroupMembershipAddrCol.Keys.Contains(previousUser))
                    {
                        dctCopyGroupMembershipAddrCol.Remove(previousUser);
                    }
                }
                SelectedUser = Selectedname;
                SelectedForwardIndex = indexs;
                txtCopyGroupEmailAddress.Text = "";
                // Loads the new item's stored group address, with later matching keys overriding
                // earlier ones.
                foreach (KeyValuePair<string, string[]> kvp in dctCopyGroupMembershipAddrCol)
                {
                    if (string.Equals(Selectedname, kvp.Key, StringComparison.InvariantCultureIgnoreCase))
                    {
                        txtCopyGroupEmailAddress.Text = kvp.Value[0].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
        }
        #endregion

        private void chkSaveTemplate_checked(object sender, RoutedEventArgs e)
        {
            // The box is disabled first and re-enabled only when IsChecked is exactly true, so
            // both unchecked and indeterminate leave it disabled.
            txtTemplateName.IsEnabled = false;
            if (chkSaveTemplate.IsChecked == true)
            {
                txtTemplateName.IsEnabled = true;
            }
        }

        private void drpSelectTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string methodName = "drpSelectTemplate_SelectionChanged";
            try
            {
                // Index 0 resets every option check box to unchecked; any other index tries to
                // load that template's file.
                if (drpSelectTemplate.SelectedIndex != 0)
                {
                    if (drpSelectTemplate.SelectedItem != null)
                    {
                        // The file name is the selected item's text plus .xml, inside a
                        // DeprovisionTemplates folder under the folder Common.getLogFOlder
                        // returns.
                        string _xmlTemplateName = string.Format("{0}\\{1}\\{2}.xml", Common.getLogFOlder(), "DeprovisionTemplates", drpSelectTemplate.SelectedItem);
                        // If the template file is missing, nothing happens and the check boxes
                        // keep their current state.
                        if (File.Exists(_xmlTemplateName))
                        {
                            XDocument myDoc = XDocument.Load(_xmlTemplateName);
                            IEnumerable<XElement> templateprop = myDoc.Descendants("TemplateProperties");
                            TemplateProperties Template = new TemplateProperties();
                            // Each TemplateProperties element overwrites the previous one, so the
                            // last one in the file wins. A missing child element throws on .Value
                            // before any check box changes, and the catch logs it.
                            foreach (XElement result in templateprop)
                            {
                                Template.ArchiveOneDriveChecked = result.Element("ArchiveOneDriveChecked").Value;
                                Template.ConvertSharedChecked = result.Element("ConvertSharedChecked").Value;
                                Template.CopyAdminChecked = result.Element("CopyAdminChecked").Value;
                                Template.CopyExchangeChecked = result.Element("CopyExchangeChecked").Value;
                                Template.CopyGroupChecked = result.Element("CopyGroupChecked").Value;
                                Template.DeleteUserChecked = result.Element("DeleteUserChecked").Value;
                                Template.ForwardMailsChecked = result.Element("ForwardMailsChecked").Value;
                                Template.RemoveFromAdminRolesChecked = result.Element("RemoveFromAdminRolesChecked").Value;
                                Template.RemoveFromExchangeRolesChecked = result.Element("RemoveFromExchangeRolesChecked").Value;
                                Template.RemoveFromGroupsChecked = result.Element("RemoveFromGroupsChecked").Value;
                                Template.RemoveLicenseChecked = result.Element("RemoveLicenseChecked").Value;
                                Template.RemoveMailForwardingChecked = result.Element("RemoveMailForwardingChecked").Value;
                                Template.RemoveMobileChecked = result.Element("RemoveMobileChecked").Value;
                                Template.ReplaceUserChecked = result.Element("ReplaceUserChecked").Value;
                                Template.ResetPasswordChecked = result.Element("ResetPasswordChecked").Value;
                                Template.RestrictLoginChecked = result.Element("RestrictLoginChecked").Value;
                            }
                            // bool.Parse accepts "True" or "False" in any case. With no
                            // TemplateProperties element the values stay null and the first Parse
                            // throws. Text that is not a boolean stops the run midway, leaving the
                            // boxes set before it changed.
                            ChkArchiveOneDriveContent.IsChecked = bool.Parse(Template.ArchiveOneDriveChecked);
                            ChkConvertUsertoSharedMailbox.IsChecked = bool.Parse(Template.ConvertSharedChecked);
                            // The Exchange copy flag drives the copy-role box and the admin copy
                            // flag drives the copy-admin-role box; this is the reverse of the
                            // order in which they are read above.
                            ChkCopyRolePermissions.IsChecked = bool.Parse(Template.CopyExchangeChecked);
                            ChkCopyAdminRolePermissions.IsChecked = bool.Parse(Template.CopyAdminChecked);
                            ChkCopyGroups.IsChecked = bool.Parse(Template.CopyGroupChecked);
                            ChkDeleteuser.IsChecked = bool.Parse(Template.DeleteUserChecked);
                            ChkForwardingEmailAddress.IsChecked = bool.Parse(Template.ForwardMailsChecked);
                            ChkRemoveADAdministrationRoles.IsChecked = bool.Parse(Template.RemoveFromAdminRolesChecked);
                            ChkRemoveAdministrationRoles.IsChecked = bool.Parse(Template.RemoveFromExchangeRolesChecked);
                            ChkRemoveDistributionGroups.IsChecked = bool.Parse(Template.RemoveFromGroupsChecked);
                            ChkRemoveLicenses.IsChecked = bool.Parse(Template.RemoveLicenseChecked);
                            ChkStopEmailForward.IsChecked = bool.Parse(Template.RemoveMailForwardingChecked);
                            ChkRemovemobiledevices.IsChecked = bool.Parse(Template.RemoveMobileChecked);
                            ChkReplacementAccount.IsChecked = bool.Parse(Template.ReplaceUserChecked);
                            ChkResetuserpassword.IsChecked = bool.Parse(Template.ResetPasswordChecked);
                            ChkRestrictuser.IsChecked = bool.Parse(Template.RestrictLoginChecked);
                        }
                    }
                }
                else
                {
                    // These are the same sixteen boxes the template sets, so choosing the first
                    // entry returns every option to unchecked.
                    ChkArchiveOneDriveContent.IsChecked = false;
                    ChkConvertUsertoSharedMailbox.IsChecked = false;
                    ChkCopyRolePermissions.IsChecked = false;
                    ChkCopyAdminRolePermissions.IsChecked = false;
                    ChkCopyGroups.IsChecked = false;
                    ChkDeleteuser.IsChecked = false;
                    ChkForwardingEmailAddress.IsChecked = false;
                    ChkRemoveADAdministrationRoles.IsChecked = false;
                    ChkRemoveAdministrationRoles.IsChecked = false;
                    ChkRemoveDistributionGroups.IsChecked = false;
                    ChkRemoveLicenses.IsChecked = false;
                    ChkStopEmailForward.IsChecked = false;
                    ChkRemovemobiledevices.IsChecked = false;
                    ChkReplacementAccount.IsChecked = false;
                    ChkResetuserpassword.IsChecked = false;
                    ChkRestrictuser.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
        }
    }
}
