/*
 * Builds a tree of a user's SharePoint document libraries and opens a client context on a chosen
 * user's personal site. GetSelectedUsersPersonalSiteUrl stores the personal-site context in the
 * shared context field, and AddfolerstoTreenode reads that field when tagging and expanding nodes.
 * Both methods log exceptions instead of throwing, so a failure leaves a null context or a partly
 * built tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using MailArchiver;
using ExchangeMailExtractor.Util.Common;
using Pelvera.Office.Application.Logging;
using MailExport;
using PelveraTaskScheduler;
using System.Data.SQLite;
using Microsoft.SharePoint.Client;
using System.Threading.Tasks;
using MailSuite.Support;

namespace MailExport
{
    public partial class FrmOneDriveExport : Form
    {
        #region Declaration
        public delegate void UpdateCallback();
        #endregion

        #region Methods
        /// <summary>
        /// Adds a child node only for lists whose BaseType is a document library and whose
        /// BaseTemplate is not 111, 112, 113 or 114, then expands each node through gettreeview.
        /// </summary>
        async Task AddfolerstoTreenode(IQueryable<List> ListCollection, TreeNode treenode, string lstNametag)
        {
            try
            {
                if (ListCollection.ToList().Count > 0)
                {
                    foreach (List Folder in ListCollection.ToList())
                    {
                        try
                        {
                            if (Folder.BaseType.ToString().ToLower() == "documentlibrary" && (Folder.BaseTemplate != 113 && Folder.BaseTemplate != 111 && Folder.BaseTemplate != 114 && Folder.BaseTemplate != 112))
                            {
                                TreeNode childnode = treenode.Nodes.Add(Folder.Title);

                                childnode.ImageIndex = 1;
                                childnode.SelectedImageIndex = 1;
                                SetDefaultCheckState(childnode, Folder.Title);

                                // A placeholder child lets the TreeView show the node as
                                // expandable.
                                childnode.Nodes.Add("emptynode");
                                // Joins four fields with " | ", so a tag of "Docs" and a title of
                                // "Shared" give "Docs | Shared | <view url> | <site url>".
                                childnode.Tag = String.Format("{0} | {1} | {2} | {3}", lstNametag, Folder.Title, Folder.DefaultViewUrl, context.Url);

                                // The cancel flag is checked before each expansion, so nodes
                                // already added stay in the tree but are not expanded.
                                if (!blnCancel)
                                    await gettreeview(Folder, context, childnode, lstNametag, false, null);
                                childnode = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only this list is skipped, and the loop goes on to the next one.
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(CurrentLogFile, "AddfolerstoTreenode - for_each", ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CurrentLogFile, "AddfolerstoTreenode", ex.Message);
            }
        }

        async Task<ClientContext> GetSelectedUsersPersonalSiteUrl(string selectedusername, string SiteUrl)
        {
            // Clearing the shared field first means a failed lookup returns null rather than an
            // earlier context.
            context = null;

            try
            {
                // The owner context is disposed when this block ends, but the personal-site
                // context opened below stays in use.
                using (ClientContext ctxowner = await Common.GetClientContext(OfficeVersion, SiteUrl, onlineUsername, onlinePassword, 5))
                {
                    try
                    {
                        string strSiteUrl = GetPersonalSiteUrlforUsers(ctxowner, selectedusername, "");
                        // A URL containing "person.aspx" counts as having no personal site, and it
                        // is logged below.
                        if (!String.IsNullOrEmpty(strSiteUrl) && !strSiteUrl.ToLower().Contains("person.aspx"))
                        {
                            context = await Common.GetClientContext(OfficeVersion, strSiteUrl, onlineUsername, onlinePassword, 5);

                            // If this query fails, the inner catch leaves context on the personal
                            // site without the subsite lookup.
                            User spUser = context.Web.EnsureUser(onlineUsername);
                            context.Load(spUser);
                            Common.ExecuteQueryWithIncrementalRetry(context, 5, 500, "MailExport-GetSelectedUsersPersonalSiteUrl");
                            Web userWeb = context.Web;
                            context = GetSubSiteContext(userWeb);

                            spUser = null;
                            userWeb = null;
                        }
                        else
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog(CurrentLogFile, "GetSelectedUsersPersonalSiteUrl", strSiteUrl);
                        }
                        strSiteUrl = null;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(CurrentLogFile, "GetSelectedUsersPersonalSiteUrl", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CurrentLogFile, "GetSelectedUsersPersonalSiteUrl", ex.Message);
            }

            // This may be null, so callers must check it before use.
            return context;
        }
        #endregion
    }
}
