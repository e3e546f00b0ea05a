/*
 * Searches the directory for mail recipients and feeds the names the user picks into To, Cc and
 * Bcc rich text boxes supplied by the caller. The Find button builds an LDAP filter from two
 * parts: the scope chosen in the combo box, plus a prefix clause for each filled search box.
 * FindRecipients runs that filter as a subtree search from the default naming context and lists
 * each hit. The To, Cc and Bcc buttons then append the selected row's name to the matching box.
 * The three boxes are assigned through write-only properties, and this must happen before the form
 * loads for the Cc and Bcc buttons to be enabled.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using App.CheckNames;

namespace ZalvaVik
{
	public partial class FindNamesDialog
	{
		/// <summary>
		/// Target boxes assigned by the owner through the write-only properties below; each stays
		/// null until assigned.
		/// </summary>
		private RichTextBox ToAddress;
		private RichTextBox CCAddress;
		private RichTextBox BCCAddress;
		/// <summary>
		/// Scope names shown in the combo box. cmdFind_Click matches the selected item against
		/// these exact strings to pick a base filter, so renaming one here without changing it
		/// there leaves the base filter as an empty string.
		/// </summary>
		private string[] _arrItemsInCombo;

		public FindNamesDialog()
		{
			// The handler is hooked before InitializeComponent, but the combo box is filled only
			// when Load fires, after the controls exist.
			this.Load += FindNamesDialog_Load;
			this._arrItemsInCombo = new string[] {
				"All Global Address List",
				"All Users",
				"All Groups",
				"All Contacts"
			};
			this.InitializeComponent();
		}

		/// <summary>
		/// Resets the list view, fills the scope list and picks the first scope. The combo box is a
		/// drop-down list, so SelectedIndex starts at 0 for cmdFind_Click.
		/// </summary>
		private void FindNamesDialog_Load(object sender, global::System.EventArgs e)
		{
			this.InitializeListView();
			this.cboFindNamesin.Items.AddRange(this._arrItemsInCombo);
			if (this.cboFindNamesin.Items.Count > 0) {
				this.cboFindNamesin.SelectedIndex = 0;
			}
		}

		internal RichTextBox ToAddressBox {
			set { this.ToAddress = value; }
		}
		
		internal RichTextBox CCAddressBox {
			set { this.CCAddress = value; }
		}
		
		internal RichTextBox BCCAddressBox {
			set
			{
				this.BCCAddress = value;
			}
		}
		
		/// <summary>
		/// Clears the results and rebuilds the six columns from scratch, so it can run before every
		/// search without stacking duplicate columns. It also hides the no-entries label and
		/// enables Cc and Bcc only when their target boxes were assigned.
		/// </summary>
		private void InitializeListView()
		{
			this.lblNoentries.Visible = false;
			this.lvwRecipients.Items.Clear();
			this.lvwRecipients.Columns.Clear();
			this.lvwRecipients.View = View.Details;
			this.lvwRecipients.LabelEdit = false;
			this.lvwRecipients.HideSelection = false;
			this.lvwRecipients.FullRowSelect = true;
			this.lvwRecipients.MultiSelect = true;
			// Rows get their icon through the image key "user", "group" or "contact" that
			// FindRecipients passes, which must match the key names set on ImageList1.
			this.lvwRecipients.SmallImageList = this.ImageList1;
			this.lvwRecipients.Columns.Add("", "Name", 75);
			this.lvwRecipients.Columns.Add("", "Phone", 75);
			this.lvwRecipients.Columns.Add("", "Alias", 75);
			this.lvwRecipients.Columns.Add("", "Office", 75);
			this.lvwRecipients.Columns.Add("", "Job Title", 75);
			this.lvwRecipients.Columns.Add("", "Company", 75);

			if (CCAddress == null) {
				cmdCC.Enabled = false;
			} else {
				cmdCC.Enabled = true;
			}

			if (BCCAddress == null) {
				cmdBCC.Enabled = false;
			} else {
				cmdBCC.Enabled = true;
			}
		}
		
		/// <summary>
		/// The final filter is the scope filter, wrapped in an AND with the extra clauses when any
		/// exist. For example, All Contacts with City set to Paris gives
		/// "(&amp;(&amp;(objectCategory=person)(objectClass=contact))(l=Paris*))".
		/// </summary>
		private void cmdFind_Click(object eventSender, EventArgs eventArgs)
		{
			string strADSearchString = string.Empty;
			string strAdditionalFilterString = "";
			
			// Clearing the list first means a failed or empty search never leaves rows from the
			// previous one on screen.
			this.InitializeListView();
			if (Operators.ConditionalCompareObjectEqual(this.cboFindNamesin.Items[this.cboFindNamesin.SelectedIndex], "All Global Address List", false)) {
				// The address-list filter is the OR of the clauses used separately by All Users,
				// All Groups and All Contacts below.
				strADSearchString = "(|(&(objectCategory=person)(objectClass=user)(|(homeMDB=*)(msExchHomeServerName=*)))(&(mailnickname=*)(|(&(objectCategory=person)(objectClass=user)(!(homeMDB=*))(!(msExchHomeServerName=*)))))(&(mailnickname=*)(|(&(objectCategory=group)(!(homeMDB=*))(!(msExchHomeServerName=*)))))(&(objectCategory=person)(objectClass=contact)))";
			} else if (Operators.ConditionalCompareObjectEqual(this.cboFindNamesin.Items[this.cboFindNamesin.SelectedIndex], "All Users", false)) {
				strADSearchString = "(|(&(objectCategory=person)(objectClass=user)(|(homeMDB=*)(msExchHomeServerName=*)))(&(mailnickname=*)(|(&(objectCategory=person)(objectClass=user)(!(homeMDB=*))(!(msExchHomeServerName=*))))))";
			} else if (Operators.ConditionalCompareObjectEqual(this.cboFindNamesin.Items[this.cboFindNamesin.SelectedIndex], "All Groups", false)) {
				strADSearchString = "(&(mailnickname=*)(|(&(objectCategory=group)(!(homeMDB=*))(!(msExchHomeServerName=*)))))";
			} else if (Operators.ConditionalCompareObjectEqual(this.cboFindNamesin.Items[this.cboFindNamesin.SelectedIndex], "All Contacts", false)) {
				strADSearchString = "(&(objectCategory=person)(objectClass=contact))";
			}
			strAdditionalFilterString = this.GetAdditionalFilterString();
			if (!string.IsNullOrEmpty(strAdditionalFilterString)) {
				strADSearchString = "(&" + strADSearchString + strAdditionalFilterString + ")";
			}
			this.FindRecipients(strADSearchString);
			// Selecting the first row lets To, Cc, Bcc and Properties act without a click.
			if (this.lvwRecipients.Items.Count > 0) {
				this.lvwRecipients.Items[0].Selected = true;
			}
		}

		/// <summary>
		/// Replaces each character that would end or nest a filter clause with a backslash and its
		/// two-digit hex code, so "A(B)" becomes "A\28B\29". Null and empty input are returned
		/// unchanged. An asterisk passes through as is, so it still acts as a wildcard inside the
		/// value.
		/// </summary>
		private static string EscapeLdapFilterValue(string strValue)
		{
			if (string.IsNullOrEmpty(strValue)) {
				return strValue;
			}
			System.Text.StringBuilder sbEscaped = new System.Text.StringBuilder();
			foreach (char chValue in strValue) {
				switch (chValue) {
					// The backslash itself is escaped so that one typed by the user is not read as
					// the start of an escape sequence.
					case '\\':
						sbEscaped.Append(@"\5c");
						break;
					case '(':
						sbEscaped.Append(@"\28");
						break;
					case ')':
						sbEscaped.Append(@"\29");
						break;
					case '\0':
						sbEscaped.Append(@"\00");
						break;
					default:
						sbEscaped.Append(chValue);
						break;
				}
			}
			return sbEscaped.ToString();
		}

		/// <summary>
		/// Builds one prefix-match clause per non-empty search box and concatenates them with no
		/// operator, so the caller's "(&amp;" wrapper ANDs them. Text is trimmed before escaping,
		/// but the emptiness test uses the untrimmed text, so a box holding only spaces yields a
		/// presence clause such as "(sn=*)". Example: Last Name " Sm(i " gives "(sn=Sm\28i*)". Any
		/// exception is logged and shown, and an empty string is returned, so the search runs with
		/// the scope filter alone.
		/// </summary>
		private string GetAdditionalFilterString()
		{
			string strRetVal = "";
			try {
				if (!string.IsNullOrEmpty(this.txtDisplayName.Text)) {
					strRetVal = strRetVal + "(displayname=" + EscapeLdapFilterValue(Strings.Trim(this.txtDisplayName.Text)) + "*)";
				}
				if (!string.IsNullOrEmpty(this.txtLastName.Text)) {
					strRetVal = strRetVal + "(sn=" + EscapeLdapFilterValue(Strings.Trim(this.txtLastName.Text)) + "*)";
				}
				if (!string.IsNullOrEmpty(this.txtTitle.Text)) {
					strRetVal = strRetVal + "(title=" + EscapeLdapFilterValue(Strings.Trim(this.txtTitle.Text)) + "*)";
				}
				if (!string.IsNullOrEmpty(this.txtCompany.Text)) {
					strRetVal = strRetVal + "(company=" + EscapeLdapFilterValue(Strings.Trim(this.txtCompany.Text)) + "*)";
				}
				if (!string.IsNullOrEmpty(this.txtOffice.Text)) {
					// Office maps to physicalDeliveryOfficeName; further down, Alias maps to
					// mailNickName and City to the l attribute.
					strRetVal = strRetVal + "(physicalDeliveryOfficeName=" + EscapeLdapFilterValue(Strings.Trim(this.txtOffice.Text)) + "*)";
				}
				if (!string.IsNullOrEmpty(this.txtFirstName.Text)) {
					strRetVal = strRetVal + "(givenname=" + EscapeLdapFilterValue(Strings.Trim(this.txtFirstName.Text)) + "*)";
				}
				if (!string.IsNullOrEmpty(this.txtAlias.Text)) {
					strRetVal = strRetVal + "(mailNickName=" + EscapeLdapFilterValue(Strings.Trim(this.txtAlias.Text)) + "*)";
				}
				if (!string.IsNullOrEmpty(this.txtDepartment.Text)) {
					strRetVal = strRetVal + "(department=" + EscapeLdapFilterValue(Strings.Trim(this.txtDepartment.Text)) + "*)";
				}
				if (!string.IsNullOrEmpty(this.txtCity.Text)) {
					strRetVal = strRetVal + "(l=" + EscapeLdapFilterValue(Strings.Trim(this.txtCity.Text)) + "*)";
				}
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				ActivationInfo.WriteToLogFile(ActivationInfo.gstrProductLogFilePath, Information.Err().Number, ex.Message, "FindNameDialog", "GetAdditionalFilterString");
				Interaction.MsgBox(ex.Message, MsgBoxStyle.OkOnly | MsgBoxStyle.Information, ActivationInfo.gstrProductLongName + " - GAFS");
				strRetVal = "";
				ProjectData.ClearProjectError();
			}
			return strRetVal;
		}
		
		/// <summary>
		/// Runs the filter as a subtree search with secure authentication, rooted at the default
		/// naming context, loading only the listed attributes, and adds one list row per result.
		/// Any exception is logged to the product log file and shown in a message box, and the
		/// method returns without rethrowing.
		/// </summary>
		private void FindRecipients(string strADSearchString)
		{
			SearchResultCollection objSearchResults = default(SearchResultCollection);
			string strRecipientType = string.Empty;
			string strNamingContext = string.Empty;
			bool blnReturnResult = false;
			DirectoryEntry objRootDSEEntry = null;
			DirectorySearcher objDirectorySearcher = null;
			ListViewItem objListViewItem = null;

			try {
				strNamingContext = ActivationInfo.GetDefalutNamingContext("");
				blnReturnResult = ActivationInfo.OpenDirectoryEntryObject(strNamingContext, string.Empty, string.Empty, AuthenticationTypes.Secure, ref objRootDSEEntry);
				if (blnReturnResult) {
					// Only attributes in this list come back in Properties, so a new column needs
					// its attribute added here too.
					blnReturnResult = ActivationInfo.OpenDirectorySearcher(objRootDSEEntry, SearchScope.Subtree, new string[] { "cn", "mail", "telephoneNumber", "mailNickName", "physicalDeliveryOfficeName", "title", "company" }, strADSearchString, ref objDirectorySearcher);
					if (blnReturnResult) {
						objSearchResults = objDirectorySearcher.FindAll();
						if (objSearchResults.Count > 0) {
							this.lblNoentries.Visible = false;
							int loopTo = objSearchResults.Count - 1;
							for (int i = 0; i <= loopTo; i++) {
								SearchResult objRecipient = objSearchResults[i];
								// The schema class picks the row's icon key; any class other than
								// user or group is shown as a contact.
								if (objRecipient.GetDirectoryEntry().SchemaClassName.ToLower() == "user") {
									strRecipientType = "user";
								} else if (objRecipient.GetDirectoryEntry().SchemaClassName.ToLower() == "group") {
									strRecipientType = "group";
								} else {
									strRecipientType = "contact";
								}
								// The key (the item's Name) holds the mail address or an empty
								// string, the visible text is cn, and the image key is the
								// recipient type. cmdProperties_Click reads the key back as the
								// e-mail address.
								objListViewItem = this.lvwRecipients.Items.Add(objRecipient.Properties.Contains("mail") ? objRecipient.Properties["mail"][0].ToString() : "", objRecipient.Properties["cn"][0].ToString(), strRecipientType);
								// Each optional attribute adds a sub-item, empty when missing, so
								// the values stay aligned under Phone, Alias, Office, Job Title
								// and Company in that order.
								if (objRecipient.Properties.Contains("telephoneNumber")) {
									objListViewItem.SubItems.Add(objRecipient.Properties["telephoneNumber"][0].ToString());
								} else {
									objListViewItem.SubItems.Add("");
								}
								if (objRecipient.Properties.Contains("mailNickName")) {
									objListViewItem.SubItems.Add(objRecipient.Properties["mailNickName"][0].ToString());
								} else {
									objListViewItem.SubItems.Add("");
								}
								if (objRecipient.Properties.Contains("physicalDeliveryOfficeName")) {
									objListViewItem.SubItems.Add(objRecipient.Properties["physicalDeliveryOfficeName"][0].ToString());
								} else {
									objListViewItem.SubItems.Add("");
								}
								if (objRecipient.Properties.Contains("title")) {
									objListViewItem.SubItems.Add(objRecipient.Properties["title"][0].ToString());
								} else {
									objListViewItem.SubItems.Add("");
								}
								if (objRecipient.Properties.Contains("company")) {
									objListViewItem.SubItems.Add(objRecipient.Properties["company"][0].ToString());
								} else {
									objListViewItem.SubItems.Add("");
								}
								objRecipient = null;
							}
						} else if (objSearchResults.Count == 0) {
							// Shows the label that sits over the empty list area.
							this.lblNoentries.Visible = true;
						}
					}
					objDirectorySearcher.Dispose();
				}
				objRootDSEEntry.Close();
				
				objRootDSEEntry = null;
				objDirectorySearcher = null;
				objListViewItem = null;
				
				return;
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				ActivationInfo.WriteToLogFile(ActivationInfo.gstrProductLogFilePath, Information.Err().Number, ex.Message, "FindNameDialog", "FindRecipients");
				Interaction.MsgBox(ex.Message, MsgBoxStyle.OkOnly | MsgBoxStyle.Information, ActivationInfo.gstrProductLongName + " - FR");
				ProjectData.ClearProjectError();
			}
		}
		
		/// <summary>
		/// Appends text to the end of the box as an underlined entry, preceded by "; " when the box
		/// already has content: "Ann Lee" followed by "Bob Ray" gives "Ann Lee; Bob Ray" with each
		/// name underlined. The caret then moves to the end with a regular font, so text typed
		/// afterwards is not underlined.
		/// </summary>
		private void CopyStringToRichTextbox(string strText, ref RichTextBox objRichTextbox)
		{
			Font NewFont = default(Font);
			if (objRichTextbox.Text.Length > 0) {
				objRichTextbox.AppendText("; ");
			}
			NewFont = new Font(DefaultFont, FontStyle.Underline);
			objRichTextbox.SelectionStart = objRichTextbox.Text.Length;
			objRichTextbox.SelectionColor = SystemColors.WindowText;
			objRichTextbox.SelectionFont = NewFont;
			objRichTextbox.SelectedText = strText;
			NewFont.Dispose();
			NewFont = new Font(DefaultFont, FontStyle.Regular);
			objRichTextbox.SelectionStart = objRichTextbox.Text.Length;
			objRichTextbox.SelectionFont = NewFont;
			NewFont.Dispose();
		}
		
		private void cmdTo_Click(object eventSender, EventArgs eventArgs)
		{
			if (this.lvwRecipients.SelectedItems.Count > 0) {
				// Copies the visible text, which is the cn rather than the mail address; only the
				// first selected row is used even when several are selected.
				this.CopyStringToRichTextbox(this.lvwRecipients.SelectedItems[0].Text, ref this.ToAddress);
			}
		}
		
		private void cmdCC_Click(object eventSender, EventArgs eventArgs)
		{
			if (this.lvwRecipients.SelectedItems.Count > 0) {
				this.CopyStringToRichTextbox(this.lvwRecipients.SelectedItems[0].Text, ref this.CCAddress);
			}
		}
		
		private void cmdBCC_Click(object eventSender, EventArgs eventArgs)
		{
			if (this.lvwRecipients.SelectedItems.Count > 0) {
				this.CopyStringToRichTextbox(this.lvwRecipients.SelectedItems[0].Text, ref this.BCCAddress);
			}
		}
		
		private void cmdProperties_Click(object eventSender, EventArgs eventArgs)
		{
			try {
				if (this.lvwRecipients.SelectedItems.Count > 0) {
					RecipientPropertiesDialog objClass = new RecipientPropertiesDialog();
					objClass.DisplayName = this.lvwRecipients.SelectedItems[0].Text;

					// Name holds the mail address that FindRecipients stored as the item key.
					objClass.EMail = this.lvwRecipients.SelectedItems[0].Name;
					objClass.ShowDialog();
					objClass = null;
				}
			} catch (Exception ex) {
				ProjectData.SetProjectError(ex);
				ActivationInfo.WriteToLogFile(ActivationInfo.gstrProductLogFilePath, Information.Err().Number, ex.Message, "FindNamesDialog", "cmdProperties_Click");
				Interaction.MsgBox(ex.Message, MsgBoxStyle.OkOnly | MsgBoxStyle.Information, ActivationInfo.gstrProductLongName + " - PB");
				ProjectData.ClearProjectError();
			}
		}
		
		private void cmdClose_Click(object eventSender, EventArgs eventArgs)
		{
			this.Close();
		}
		
		/// <summary>
		/// Re-selects the first selected row on a key press; the mouse-down handler does the same,
		/// while MouseUp marks the focused row as selected.
		/// </summary>
		private void lvwRecipients_KeyDown(object eventSender, KeyEventArgs eventArgs)
		{
			if (this.lvwRecipients.SelectedItems.Count > 0) {
				this.lvwRecipients.SelectedItems[0].Selected = true;
			}
		}
		
		private void lvwRecipients_MouseDown(object eventSender, MouseEventArgs eventArgs)
		{
			if (this.lvwRecipients.SelectedItems.Count > 0) {
				this.lvwRecipients.SelectedItems[0].Selected = true;
			}
		}
		
		private void lvwRecipients_MouseUp(object eventSender, MouseEventArgs eventArgs)
		{
			if (this.lvwRecipients.FocusedItem != null) {
				this.lvwRecipients.FocusedItem.Selected = true;
			}
		}
		/// <summary>
		/// Backing fields for the control properties of the designer part, which assigns them in
		/// InitializeComponent.
		/// </summary>
		private Button _Button3;
		private Button _Button4;
		private Label _lblFindNames;
		private Label _lblDisplayName;
		private Label _lblLastName;
		private Label _lblTitle;
		private Label _Label7;
		private Label _Label8;
		private Label _Label9;
		private Label _Label10;
		private Label _Label11;
		private Label _Label12;
		private TextBox _txtDisplayName;
		private TextBox _txtLastName;
		private TextBox _txtTitle;
		private TextBox _txtCompany;
		private TextBox _txtOffice;
		private TextBox _txtFirstName;
		private TextBox _txtAlias;
		private TextBox _txtDepartment;
		private TextBox _txtCity;
		private ComboBox _cboFindNamesin;
		private ListView _lvwRecipients;
		private Label _Label3;
		private Button _cmdFind;
		private Button _cmdClose;
		private Button _cmdProperties;
		private Button _cmdTo;
		private Button _cmdCC;
		private Button _cmdBCC;
		private ImageList _ImageList1;
		private Label _lblNoentries;
	}
}
