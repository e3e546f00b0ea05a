/*
 * Sets up the task wizard form when it opens and restores a saved task when editing. On load it
 * first applies default selections, the schedule time, SMTP settings from XML and stored
 * connection values. In edit mode it then overwrites these from the saved task, either from task
 * XML (content location "SP") or through loadEditedTaskProperties. The XML path reads the task,
 * resolves stored credentials, opens a client context to list the site's visible lists, selects
 * the saved report node and copies each saved field into its control. Changing tabs re-checks the
 * client context before the heading and wizard buttons are updated.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;

using Microsoft.SharePoint.Client;
using MailArchiver;
using MailSuite.Support;
using Pelvera.ReportServices;
using PelveraTaskScheduler;
using Pelvera.Office.Application.Logging;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.SharePoint.Client.WorkflowServices;
using Pelvera.Office.Application.WindowsManagement;
using System.IO.Compression;
using System.Data;
using Pelvera.Office.Application.SystemInfo;

namespace SPOnlineReporter
{
	/// <summary>
	/// To add a new task.
	/// </summary>
	public partial class TaskScheduler : System.Windows.Forms.Form
	{
		#region Nested Types

		/// <summary>
		/// XML-serialized container whose list is written as a "Mappings" element holding one
		/// "User" element per RecipientDetails.
		/// </summary>
		public class RecipientMappingList
		{
			[XmlArray("Mappings")]
			[XmlArrayItem("User", typeof(RecipientDetails))]
			public List<RecipientDetails> mappingDetails;

			/// <summary>
			/// Starts with an empty list, so a new instance never holds a null list.
			/// </summary>
			public RecipientMappingList()
			{
				mappingDetails = new List<RecipientDetails>();
			}
		}

		public class RecipientDetails
		{
			public string smtpAddress { get; set; }
			public string displayName { get; set; }
			public string distinguishedname { get; set; }
			public string alias { get; set; }
			public string identity { get; set; }
		}

		public class SelectedCategories
		{
			public string Event { get; set; }

			public string Category { get; set; }

			public string EventDisplayName { get; set; }

		}

		public class ListBoxItems
		{
			public string EventDisplayName { get; set; }
			public string EventInternalName { get; set; }
		}


		#endregion
        /// <summary>
        /// These fields are static, so every TaskScheduler instance in the process shares their
        /// values.
        /// </summary>
        private static System.Net.CookieCollection cookieCollection = null;
        private static string accessToken = string.Empty;

		/// <summary>
		/// Set once when the class is first initialized, not each time a form loads.
		/// </summary>
		public static DateTime collectionTime = DateTime.Now;
		public static Dictionary<string, string[]> RecipientCollection = new Dictionary<string, string[]>();
		private static TabPage frmprop = new System.Windows.Forms.TabPage();
		private static TabPage frmperm = new System.Windows.Forms.TabPage();
		public static TaskXmlDetails xmlDetails = new TaskXmlDetails();
		public static List<string> selectedUsers = new List<string>();
		public static List<string> selectedUserOptions = new List<string>();
		public static Dictionary<string, string[]> OneDriveUserColl = new Dictionary<string, string[]>();
		/// <summary>
		/// Set only on the XML edit path, and only for the SPOD1 and MODF1 report nodes.
		/// </summary>
		public static bool IncludeODFiles = false;

		/// <summary>
		/// Order matters here: defaults are set first, then the stored connection fields replace
		/// them, and in edit mode the saved task replaces them again.
		/// </summary>
		private async void TaskScheduler_Load(object sender, EventArgs e)
		{
			txtTaskname.Enabled = true;
			GetTenantDetailsFromXml("");
			SetInfoHeading(tabCtrl.SelectedIndex);
			cboAuthenticationtype.SelectedIndex = 0;
			cboPublishFileFormat.SelectedIndex = 0;
			cboRun.SelectedIndex = 0;
			cboAuthenticationtypePublish.SelectedIndex = 0;
			// Default run time is five minutes ahead, so a form opened at 10:00 proposes 10:05.
			dtpDevelopTime.Value = DateTime.Now.AddMinutes(5);

            if (!isEditMode)
            {
                // A new task starts with the first report under the first category selected. In
                // edit mode the restore step picks the node instead.
                tvRepDet.SelectedNode = tvRepDet.Nodes[0].Nodes[0];
            }
            await ShowReportScopes();

			// On the last tab Finish is enabled, on the first tab Finish and column selection are
			// disabled, and on any middle tab column selection and the active-window button are
			// enabled. The first-tab branch leaves btnActivewindow unchanged.
			if (tabCtrl.SelectedIndex == tabCtrl.TabCount - 1)
			{
				btnActivewindow.Enabled = false;
				btnFinish.Enabled = true;
				btnSelectCols.Enabled = true;
			}
			else if (tabCtrl.SelectedIndex == 0)
			{
				btnFinish.Enabled = false;
				btnSelectCols.Enabled = false;
			}
			else
			{
				btnFinish.Enabled = false;
				btnSelectCols.Enabled = true;
				btnActivewindow.Enabled = true;
			}
			cboowattachformat.SelectedIndex = 0;
			cboAttachformat.SelectedIndex = 0;
            try
            {
                string smtpServer = string.Empty;
                string fromAddress = string.Empty;
                string emailPassword = string.Empty;
                // Any failure while reading SMTP settings is swallowed, so the form still opens
                // with the email fields untouched.
                if (Common.GetSMTPServerSettingsFromXML(string.Empty, ref smtpServer, ref fromAddress, ref emailPassword))
                {
                    if (!string.IsNullOrEmpty(fromAddress)) { txtEmailfrom.Text = fromAddress; } else { txtEmailfrom.Text = ""; }
                    txtsmtpServer.Text = smtpServer;
                }
            }
            catch (Exception) { }
			txtSiteurl.Text = strSiteUrl;
			txtUserName.Text = strUserName;
			txtPassword.Text = strPassword;

			// Replaces the index 0 set above with the stored authentication type.
			cboAuthenticationtype.SelectedIndex = intAuthenticationType;
			dtpDevelopdate.Value = DateTime.Now;

			if (isEditMode)
			{
				// The task name cannot be changed while editing. Restoring from XML is used only
				// when the content location is "SP".
				txtTaskname.Enabled = false;
				if (strContentLoc == "SP")
				{
					await loadEditPropertiesfromxml();
				}
				else
				{
					loadEditedTaskProperties();
				}
			}

			tvRepDet.Select();
		}

		/// <summary>
		/// Restores every wizard control from the task XML and runs the steps in order. Credentials
		/// are needed before the client context, and the context is needed before the list combo.
		/// </summary>
		private async Task loadEditPropertiesfromxml()
		{
			#region <<< To Render task edit properties from xml >>>
			try
			{
				xmlDetails = LoadFromXml();
				loadFilePath(xmlDetails);
				// All source controls are shown first. Certain report types hide them again below.
				grbSrcSP.Visible = true;
				tvScopeList.Visible = true;
				cboSites.Visible = true;
				grbSrcAD.Visible = true;
				txtSiteurl.Text = xmlDetails.DestinationUrl;
				cboAuthenticationtype.SelectedIndex = xmlDetails.DestSpAuthenticationType;
                ProfileManager pile = new ProfileManager();
                // Credentials are looked up by the stored user name. If none are found, the user
                // name and password keep the values set during load.
                NetworkCredential _cred = (NetworkCredential)pile.GetNetworkCredential(xmlDetails.DestWndUserName);
                if (_cred != null)
                {
                    txtUserName.Text = _cred.UserName;
                    txtPassword.Text = _cred.Password;
                }

				cltadmin = await Common.GetClientContext(cboAuthenticationtype.SelectedIndex, txtSiteurl.Text, txtUserName.Text, txtPassword.Text, 1);
				cboSites.Items.Clear();
				
				// Only lists that are not hidden are offered. An error on one list is logged and
				// skipped, so the other lists are still added.
				foreach (Microsoft.SharePoint.Client.List list in cltadmin.Web.Lists)
				{
					try
					{
						if (!list.Hidden)
						{
							cboSites.Items.Add(list.Title);
						}
					}
					catch (Exception exe)
					{
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "getclientcontext_loadlists", exe.Message);
					}
				}
				// With no visible lists this assignment throws, and the outer catch logs it,
				// leaving every later field unrestored.
				cboSites.SelectedIndex = 0;

				Cursor = Cursors.Default;

				// The category node comes from the saved category, then the child whose Name
				// equals the saved report name is selected. If none matches, the previous
				// selection stays.
				int _intCategoryIndex = GetReportMappingNode(xmlDetails.ReportCategory);

				var _categoryNodes = tvRepDet.Nodes[_intCategoryIndex].Nodes;
				foreach (TreeNode _currNode in _categoryNodes)
				{
					if (_currNode.Name == xmlDetails.ReportName)
					{
						tvRepDet.SelectedNode = _currNode; break;
					}
				}

				// For these five report titles the site and list scope controls are hidden. Only
				// SPOD1 and MODF1 also restore the OneDrive files flag.
				if (tvRepDet.SelectedNode.Text == "Effective Permissions of Users and Groups" || tvRepDet.SelectedNode.Text == "OneDrive User Permissions" || tvRepDet.SelectedNode.Text == "OneDrive Non-Owner Permissions" || tvRepDet.SelectedNode.Text == "Site Collection Administrator Access" || tvRepDet.SelectedNode.Text == "OneDrive Permissions")
				{
					grbSrcSP.Visible = false;
					tvScopeList.Visible = false;
					cboSites.Visible = false;
					grbSrcAD.Visible = false;
					if (tvRepDet.SelectedNode.Name == "SPOD1" || tvRepDet.SelectedNode.Name == "MODF1")
					{ IncludeODFiles = xmlDetails.IncludeODFilesChecked; }
				}

				reportScope = xmlDetails.ReportScope;
				tvScopeList.Text = xmlDetails.ReportScope;
				cboSites.Text = xmlDetails.ScopeList;

				chkExport.Checked = xmlDetails.ExportChecked;
				txtExportpath.Text = xmlDetails.ExportPath;
				txtTenantName.Text = xmlDetails.TenantName;

				chkpublish.Checked = xmlDetails.PublishChecked;
				chkpublishDiffsite.Checked = xmlDetails.PublishDifferentSite;
				chkpublishsamesite.Checked = xmlDetails.PublishSameSite;

				txttvsite.Text = xmlDetails.PublishUrl;
				cboAuthenticationtypePublish.SelectedIndex = xmlDetails.PublishSpAuthenticationType;

				ProfileManager _pileProfile = new ProfileManager();
				// Publishing credentials are resolved separately by their own stored user name,
				// and the fields are left as they are when none are found.
				NetworkCredential CredPs = (NetworkCredential)_pileProfile.GetNetworkCredential(xmlDetails.PublishWndUserName);
                if (CredPs != null)
                {
                    txtPublishUsername.Text = CredPs.UserName;
                    txtPublishPassword.Text = CredPs.Password;
                }

				await loadListsinSites();

				txtpublishlist.Text = xmlDetails.PublishLibraryName;
				txtPublishFileName.Text = xmlDetails.PublishFileName;
				cboPublishFileFormat.Text = xmlDetails.PublishFileFormat;
				// Matching is case-insensitive. Any value other than "overwrite" selects the
				// new-version option.
				if (xmlDetails.OverwriteConditions.ToLower() == "overwrite")
				{rdOverwrite.Checked = true;}
				else { rdNewvnpublish.Checked = true;}

				if (xmlDetails.ExportOverwrite.ToLower() == "overwrite")
				{rdOWexport.Checked = true;}
				else {rdNewvnoport.Checked = true;}

				cmdmail.Checked = xmlDetails.EmailChecked;

				chkOTEmail.Checked = xmlDetails.EmailtoOwnerChecked;
				cboowattachformat.Text = xmlDetails.EmailOwnerAttachmentFormat;
				chkowattachcompress.Checked = xmlDetails.EmailOwnerCompressChecked;

				chkmanMail.Checked = xmlDetails.EmailtoManualChecked;
				txtsmtpServer.Text = xmlDetails.SmtpServer;
				txtEmailfrom.Text = xmlDetails.EmailFrom;
				txtEmailto.Text = xmlDetails.EmailTo;
				txtEmailsub.Text = xmlDetails.EmailSubject;
				txtEmailBodyText.Text = xmlDetails.EmailBodyText;

				cboAttachformat.Text = xmlDetails.EmailAttachmentFormat;
				chkattachcompress.Checked = xmlDetails.EmailCompressChecked;

				txtTaskname.Text = editName;
				txtDescription.Text = xmlDetails.Description;
				// Custom fields are a comma-separated list, and each entry is trimmed. For
				// example, "Title, Url ,Size" becomes "Title", "Url" and "Size".
				if (!string.IsNullOrEmpty(xmlDetails.strCustomFields1))
				{
					List<string> _listCustomString = new List<string>();
					string[] _arrCustomString = xmlDetails.strCustomFields1.Split(new char[] { ',' });
					foreach (string _currString in _arrCustomString)
					{
						string _strItem = _currString.Trim();
						_strItem = _strItem.TrimStart(new char[] { });
						_strItem = _strItem.TrimEnd(new char[] { });
						_listCustomString.Add(_strItem);
					}
					int count = 0;
					// Column items are checked only on an exact, case-sensitive text match, and
					// all others are unchecked. The count records how many matched.
					foreach (ListViewItem item in lstColTask.Items)
					{
						if (_listCustomString.Contains(item.Text))
						{ item.Checked = true; count += 1; }
						else {item.Checked = false;}
					}
					// The handler is detached while Select All is set, so changing it does not
					// re-check or uncheck the items just restored. It is then re-attached.
					if (lstColTask.Items.Count == count)
					{
						cboSelectAll.CheckedChanged -= this.cboSelectAll_CheckedChanged; cboSelectAll.Checked = true; cboSelectAll.CheckedChanged += this.cboSelectAll_CheckedChanged;
					}
					else
					{
						cboSelectAll.CheckedChanged -= this.cboSelectAll_CheckedChanged; cboSelectAll.Checked = false; cboSelectAll.CheckedChanged += this.cboSelectAll_CheckedChanged;
					}
				}
				// Runs after all other fields are restored.
				LoadFromXmlNew();
			}
			catch (Exception exe)
			{
				// Any exception ends the restore at that point. Controls already set keep their
				// values and only the message is logged.
				ErrorLog.ActiveErrorLogWriter.WriteToLog("taskscheduler", "loadeditpropertiesfromxml", exe.Message);
			}
			#endregion
		}

		/// <summary>
		/// The heading and buttons change only when getClientcontext succeeds for the new tab
		/// index. The report tree regains focus either way.
		/// </summary>
		private async void tabCtrl_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (await getClientcontext(tabCtrl.SelectedIndex))
			{
				SetInfoHeading(tabCtrl.SelectedIndex);
				if (tabCtrl.SelectedIndex == tabCtrl.TabCount - 1)
				{
					btnActivewindow.Enabled = false;
					btnFinish.Enabled = true;
					btnSelectCols.Enabled = true;
				}
				else if (tabCtrl.SelectedIndex == 0)
				{
					btnFinish.Enabled = false;
					btnSelectCols.Enabled = false;
				}
				else
				{
					btnFinish.Enabled = false;
					btnSelectCols.Enabled = true;
					btnActivewindow.Enabled = true;
				}
			}
			tvRepDet.Select();
		}
	}
}
