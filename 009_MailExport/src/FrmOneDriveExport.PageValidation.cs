/*
 * Runs a tabbed export wizard: the Next button asks FormValidation whether the current tab's input
 * is acceptable, moves to the following tab only when it is, then sets the Prev, Next and Export
 * buttons and the banner for whatever tab is shown. Tab 0 either needs at least one checked user
 * or opens a SharePoint client context on an entered personal site URL and seeds the folder tree.
 * Tab 1 defers to validatedocument, and tab 2 needs an export folder.
 * GetSelectedUsersPersonalSiteFromEnteredUrl writes the static context field and returns it, so
 * that field is shared by every instance of the form.
 */
using ExchangeMailExtractor;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;

namespace MailExport
{
    public partial class FrmOneDriveExport : System.Windows.Forms.Form
    {
        #region Private variables

        private static string userLocalPath = string.Empty;

        /// <summary>
        /// Static, so the list is shared by all instances of the form rather than held per window.
        /// </summary>
        public static List<string> checkedNodes = new List<string>();
        /// <summary>
        /// GetSelectedUsersPersonalSiteFromEnteredUrl sets this field and returns it, and it is
        /// left null whenever that method fails.
        /// </summary>
        public static ClientContext context = null;

        private static CookieCollection curcooks = null;
        private static string selectedUserName = string.Empty;
        public static List<string> doccheckedNodes = new List<string>();

        #endregion Private variables

        #region Form events

        private async void btnNextPage_Click(object sender, EventArgs e)
        {
            try
            {
                // The check runs against the tab being left, before the index changes, so a failed
                // check keeps the user on the same tab.
                bool isValidated = await FormValidation(tbcOneDriveExport.SelectedIndex);

                if (isValidated)
                    tbcOneDriveExport.SelectedIndex += 1;

                // The button states are recomputed even when validation failed, so they always
                // match the tab on screen. For example, with four tabs, going from index 2 to 3
                // disables Next and enables Export and Prev.
                if (tbcOneDriveExport.SelectedIndex == tbcOneDriveExport.TabCount - 1)
                {
                    btnNext.Enabled = false;
                    btnExport.Enabled = true;
                    btnPrev.Enabled = true;
                }
                else if (tbcOneDriveExport.SelectedIndex == 0)
                {
                    btnExport.Enabled = false;
                    btnPrev.Enabled = false;
                }
                else
                {
                    btnExport.Enabled = false;
                    btnPrev.Enabled = true;
                }

                SetBannerText(tbcOneDriveExport.SelectedIndex);
            }
            catch (Exception ex)
            {
                // Exceptions from validation or tab switching are only logged, under the name
                // btnNext_Click, and are not shown to the user.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logModuleName, "btnNext_Click", ex.Message);
            }
        }

        #endregion Form events

        #region Other methods

        /// <summary>
        /// Opens a client context on the entered URL, checks that it resolves to a site, and
        /// ensures the signed-in user there. It then hands back the context that GetSubSiteContext
        /// derives from that site's web.
        /// </summary>
        private async Task<ClientContext> GetSelectedUsersPersonalSiteFromEnteredUrl(string enteredUrl)
        {
            // Cleared first so that any early failure returns null rather than an older context.
            context = null;
            try
            {
                using (ClientContext adminContext = await Common.GetClientContext(authenticationType, enteredUrl, onlineUsername, onlinePassword, 5))
                {
                    try
                    {
                        string webURL = string.Empty;
                        // Any error while reading the URL is swallowed, which leaves webURL empty
                        // so the else branch below logs it.
                        try
                        {
                            webURL = adminContext.Web.Url;
                        }
                        catch { }

                        // The comparison is case-insensitive because the URL is lowered first, and
                        // URLs containing person.aspx are only logged.
                        if (!string.IsNullOrEmpty(webURL) && !webURL.ToLower().Contains("person.aspx"))
                        {

                            context = adminContext;
                            // The user is ensured and loaded in one batch, which runs through the
                            // retrying executor with the arguments 5 and 500.
                            User user = context.Web.EnsureUser(onlineUsername);
                            context.Load(user);
                            Common.ExecuteQueryWithIncrementalRetry(context, 5, 500, "MailExport-GetSelectedUsersPersonalSiteFromEnteredUrl");
                            Web web = context.Web;
                            // The context returned to callers is whatever GetSubSiteContext builds
                            // from this web, not the admin context itself.
                            context = GetSubSiteContext(web);
                            user = null;
                            web = null;
                        }
                        else
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logModuleName, "GetSelectedUsersPersonalSiteFromEnteredUrl", webURL);
                        }
                        webURL = null;
                    }
                    catch (Exception ex)
                    {
                        // An inner failure resets the shared context so callers see null.
                        context = null;
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logModuleName, "GetSelectedUsersPersonalSiteFromEnteredUrl", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(logModuleName, "GetSelectedUsersPersonalSiteFromEnteredUrl", ex.Message);
            }
            // Returns the shared static field, so the caller and any other code reading
            // FrmOneDriveExport.context see the same value.
            return FrmOneDriveExport.context;
        }

        /// <summary>
        /// Starts from true, so a tab index other than 0, 1 or 2 always passes.
        /// </summary>
        public async Task<bool> FormValidation(int tabIndex)
        {
            bool isNext = true;
            if (tabIndex == 0)
            {
                try
                {
                    if (radUsers.Checked == true)
                    {
                        #region Select users in account
                        if (lstUsers.CheckedItems.Count == 0)
                        {
                            MessageBox.Show("Select atleast one user to continue", "Users", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            isNext = false;
                        }
                        else
                        {
                            tvRootFolders.Nodes.Clear();
                            lblLoaded.Visible = false;
                            lblNofolder.Visible = false;
                            // An empty title is passed when users are picked from the list instead
                            // of an entered URL.
                            AddSelectedUserstoTreeview("");
                        }
                        #endregion
                    }
                    else
                    {
                        #region Enter personal site URL
                        if (txtAccessPersonalUrl.Text.Trim() == "")
                        {
                            MessageBox.Show("Enter a personal site URL to continue", "Users", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            isNext = false;
                        }
                        else if (!txtAccessPersonalUrl.Text.ToLower().Contains("/personal/"))
                        {
                            MessageBox.Show("Enter a valid personal site URL to continue", "Users", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            isNext = false;
                        }
                        else
                        {
                            lblLoaded.Visible = false;
                            lblNofolder.Visible = false;
                            string userPersonalSiteURL = string.Empty;
                            Cursor = Cursors.WaitCursor;
                            ClientContext personalContext = null;

                            // A new context is opened on the trimmed URL. If its Url cannot be
                            // read, the string stays empty, and that is how bad URLs or bad
                            // credentials are detected below.
                            personalContext = await MailSuite.Support.Common.GetClientContext(authenticationType, txtAccessPersonalUrl.Text.Trim(), onlineUsername, onlinePassword, 5);
                            try
                            {
                                userPersonalSiteURL = personalContext.Web.Url;
                            }
                            catch { }

                            if (userPersonalSiteURL == string.Empty)
                            {
                                MessageBox.Show("Personal Site URL / Credentials is not valid. Check error log for more information.", "Users", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                isNext = false;
                            }
                            else
                            {
                                tvRootFolders.Nodes.Clear();
                                // The folder tree is seeded with the personal site's title.
                                AddSelectedUserstoTreeview(personalContext.Web.Title);
                            }

                            Cursor = Cursors.Default;
                            userPersonalSiteURL = null;
                            personalContext = null;
                        }
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // Any failure on this tab blocks the move and is shown in a box captioned
                    // "Exchange login".
                    isNext = false;
                    MessageBox.Show(ex.Message, "Exchange login", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else if (tabIndex == 1)
            {
                try
                {
					// In edit mode, the selected documents are loaded as well, even when the check
					// returns false.
					isNext = validatedocument();
					if(isEditMode)
						Edittaskloadproperties_GetSelectedDocuments();
                }
                catch (Exception ex)
                {
					// If validatedocument throws, isNext keeps its initial true and the wizard
					// still advances.
					Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("onedriveexport", "foldvalidation_tabindex=1", ex.Message);
                }
            }
            else if (tabIndex == 2)
            {
				// Trimming first means a folder path made only of spaces counts as empty.
				if(txtExportFolder.Text.Trim() == "")
				{
					isNext = false;
					MessageBox.Show("Export location cannot be empty", "Report Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
            }
            return isNext;
        }

        #endregion Other methods
    }
}
