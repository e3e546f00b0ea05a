/*
 * Runs one scheduled report task, described by taskDetails, from inside the SPTaskRunner form.
 * PublishReport picks a collector by report category and fills a DataTable. It trims that table to
 * the selected columns and passes the same trimmed copy to up to three outputs: a local export, a
 * SharePoint library publish and email, each switched on by its own task flag. InitReportTabs and
 * InitReport copy task settings and stored credentials into form members and the shared
 * Valuestore, update the status labels, and then start the report run. Each of the three methods
 * catches every exception and writes it to the error log instead of rethrowing.
 */
using System;
using System.Data;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using App.Strings;
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using SPOnlineReporter;
using Pelvera.Office.Application.Logging;
using Task = System.Threading.Tasks.Task;

namespace SPTaskRunner
{
    public partial class SPTaskRunner : System.Windows.Forms.Form
    {
        // Summary:
        //     Exports the acquired items to the local folder or specific destination server.
        private async void PublishReport()
        {
            // PublishReport is async void, so no caller can await it or see its exceptions, and
            // this catch is the only place failures are reported, including failures after an
            // await.
            try
            {
                // The taskCancelled flags are static on the collector classes, so clearing them
                // affects every instance and lets this run start uncancelled.
                SPOnlineReporter.GetSecurity.taskCancelled = false;
                SPOnlineReporter.GetInventory.taskCancelled = false;
                SPOnlineReporter.GetConfiguration.taskCancelled = false;
                GetInventory getInventory = new GetInventory();
                GetConfiguration getConfiguration = new GetConfiguration();
                GetSecurity getSecurity = new GetSecurity();
                // Starts as an empty table so the later steps still have a non-null table when no
                // collector case fills it.
                DataTable dataTable = new DataTable();
                MainWindow.ReportScope reportScope = GetReportScope();
                // Trimmed and lowercased for matching, so " Inventory " becomes "inventory" and
                // takes the first case.
                string reportCategory = taskDetails.ReportCategory.Trim().ToLower();
                switch (reportCategory)
                {
                    case "inventory":
                    case "pnp report":
                        // Enum.Parse is case-sensitive and throws if ReportName is not a member
                        // name; the catch below then logs the error and nothing is exported.
                        dataTable = getInventory.GetInventoryCollection(sharePointContext, (InventoryEnum)Enum.Parse(typeof(InventoryEnum), taskDetails.ReportName), reportScope, taskDetails.ScopeList, taskDetails.DestinationUrl, taskDetails.DestWndUserName, true, "", taskDetails.TenantName, true);
                        break;
                    case "configuration":
                    case "pnp configuration":
                        dataTable = getConfiguration.GetConfigCollection(sharePointContext, (ConfigurationEnum)Enum.Parse(typeof(ConfigurationEnum), taskDetails.ReportName), reportScope, taskDetails.ScopeList, taskDetails.DestinationUrl, taskDetails.DestWndUserName, true, "", taskDetails.TenantName, true);
                        break;
                    case "security reports":
                    case "pnp security":
                        // Security collection also takes the form's userNames and
                        // selectedMailboxes members, unlike the other two collectors.
                        dataTable = getSecurity.GetSecurityCollection(sharePointContext, (SecurityEnum)Enum.Parse(typeof(SecurityEnum), taskDetails.ReportName), reportScope, taskDetails.ScopeList, taskDetails.DestinationUrl, taskDetails.DestWndUserName, true, userNames, "", selectedMailboxes, taskDetails.TenantName, true);
                        break;
                    // OneDrive, audit and message trace categories produce their own output here.
                    // Any other unknown category does nothing and leaves dataTable empty.
                    default:
                        if (reportCategory == "onedrive reports")
                        {
                            await GetOneDriveFiles();
                        }
                        else if (reportCategory == "audit reports" || reportCategory == "message trace")
                        {
                            await GetAuditInfo();
                        }

                        break;
                }
                // Skips the shared export path for the three categories handled above. An
                // unrecognized category still reaches this block with the empty table.
                if (taskDetails.ReportCategory.ToLower() != "onedrive reports" && taskDetails.ReportCategory.ToLower() != "audit reports" && taskDetails.ReportCategory.ToLower() != "message trace")
                {
                    DataView dataView = dataTable.AsDataView();
                    // dataTableCopy is a separate table. Columns are removed from it while a
                    // different ToTable result is enumerated, so the column collection being
                    // looped over is never changed mid-loop.
                    DataTable dataTableCopy = dataView.ToTable().Copy();
                    // An empty SelectedColumns list keeps every column.
                    if (SelectedColumns.Count > 0)
                    {
                        foreach (DataColumn dataColumn in dataView.ToTable().Columns)
                        {
                            // Each column name is passed through a StringTable replacement before
                            // lookup, so selected names must be stored in that replaced form to be
                            // kept.
                            if (!SelectedColumns.Contains(dataColumn.ColumnName.Replace(StringTable.LoadString017(), StringTable.LoadString018())))
                            {
                                dataTableCopy.Columns.Remove(dataColumn.ColumnName);
                            }
                        }
                    }
                    if (taskDetails.ExportChecked)
                    {
                        // Exporting to local/ share
                        PublishFile publishFile = new PublishFile();
                        OverwriteCondition exportOverwrite = OverwriteCondition.DONT_OVERWRITE;
                        // Only "dont_overwrite", in any letter case, yields DONT_OVERWRITE. Any
                        // other text, including an empty string, yields OVERWRITE.
                        exportOverwrite = ((!(taskDetails.ExportOverwrite.ToLower() == "dont_overwrite")) ? OverwriteCondition.OVERWRITE : OverwriteCondition.DONT_OVERWRITE);
                        bool isEvalVer = false;
                        // Evaluation status is read from the product-wide setting and forwarded to
                        // the exporter. The same check is repeated for the publish and email
                        // outputs.
                        if (SPProduct.gVssEvalType == SPProduct.VSSEvalType.EVALUATION)
                        {
                            isEvalVer = true;
                        }
                        else
                        {
                            isEvalVer = false;
                        }

                        // The local export passes empty strings for file name and format, unlike
                        // the server publish below.
                        publishFile.ExporttoLocal(dataTableCopy, taskDetails.ExportPath, sharePointContext, taskDetails.PublishLibraryName, PublishCondition.EXPORT_LOCALLY, exportOverwrite, "", "", taskDetails.DestinationUrl, taskDetails.ReportName, taskDetails.ReportScope, isEvalVer);
                    }
                    if (taskDetails.PublishChecked)
                    {
                        // Publishing to SharePoint Site
                        PublishFile publishFile2 = new PublishFile();
                        // If neither site flag is set, clientContext stays null when it is passed
                        // on. If both are set, the different-site context replaces the same-site
                        // one because it is assigned later.
                        ClientContext clientContext = null;
                        if (taskDetails.PublishSameSite)
                        {
                            clientContext = sharePointContext;
                        }

                        if (taskDetails.PublishDifferentSite)
                        {
                            // The stored credential for the publish user is looked up by name and
                            // cast to NetworkCredential to get the user name and password.
                            NetworkCredential networkCredential = (NetworkCredential)new ProfileManager()
                                .GetNetworkCredential(taskDetails.PublishWndUserName);
                            // Builds a context for the publish URL using the task's authentication
                            // type, awaiting the connection before publishing.
                            ClientContext result = await MailSuite.Support.Common.GetClientContext(taskDetails.PublishSpAuthenticationType, taskDetails.PublishUrl, networkCredential.UserName, networkCredential.Password, 0);
                            clientContext = result;
                        }

                        OverwriteCondition overwriteCondition = OverwriteCondition.DONT_OVERWRITE;
                        if (taskDetails.OverwriteConditions.ToLower() == "dont_overwrite")
                        {
                            overwriteCondition = OverwriteCondition.DONT_OVERWRITE;
                        }
                        else
                        {
                            overwriteCondition = OverwriteCondition.OVERWRITE;
                        }
                        
                        bool isEvalVer2 = false;
                        if (SPProduct.gVssEvalType == SPProduct.VSSEvalType.EVALUATION)
                        {
                            isEvalVer2 = true;
                        }
                        else
                        {
                            isEvalVer2 = false;
                        }
                        
                        // The publish uses the same trimmed table as the local export, so both
                        // outputs carry identical columns and rows.
                        publishFile2.ExporttoLocal(dataTableCopy, taskDetails.ExportPath, clientContext, taskDetails.PublishLibraryName, 
                            PublishCondition.EXPORT_TO_SERVER, overwriteCondition, taskDetails.PublishFileName, 
                            taskDetails.PublishFileFormat, taskDetails.DestinationUrl, taskDetails.ReportName, taskDetails.ReportScope, isEvalVer2);
                        publishFile2 = null;
                    }

                    // Email file
                    if (taskDetails.EmailChecked)
                    {
                        EmailFile emailFile = new EmailFile();
                        bool zipchk = taskDetails.EmailCompressChecked;
                        bool isEvalVer3 = false;
                        if (SPProduct.gVssEvalType == SPProduct.VSSEvalType.EVALUATION)
                        {
                            isEvalVer3 = true;
                        }
                        else
                        {
                            isEvalVer3 = false;
                        }

                        // The manual and owner options are independent, so both sends happen when
                        // both are checked. When neither is checked, the manual-style send runs as
                        // the default.
                        if (taskDetails.EmailtoManualChecked || taskDetails.EmailtoOwnerChecked)
                        {
                            if (taskDetails.EmailtoManualChecked)
                            {
                                // Send an email of the report using provided email IDs
                                emailFile.ExporttoLocal(dataTableCopy, taskDetails.EmailAttachmentFormat, taskDetails.EmailFrom, taskDetails.EmailTo, taskDetails.EmailSubject, taskDetails.EmailBodyText, taskDetails.EmailAttachmentFormat, taskDetails.SmtpServer, zipchk, taskDetails.ReportName, taskDetails.DestinationUrl, taskDetails.ReportScope, isEvalVer3, true);
                                
                            }

                            if (taskDetails.EmailtoOwnerChecked)
                            {
                                // Send an email to account owner
                                await ProcessDataTableAsync(dataTableCopy);
                            }
                        }
                        else
                        {
                            // Default - Send an email to the provided email IDs
                            emailFile.ExporttoLocal(dataTableCopy, taskDetails.EmailAttachmentFormat, taskDetails.EmailFrom, taskDetails.EmailTo, taskDetails.EmailSubject, taskDetails.EmailBodyText, taskDetails.EmailAttachmentFormat, taskDetails.SmtpServer, zipchk, taskDetails.ReportName, taskDetails.DestinationUrl, taskDetails.ReportScope, isEvalVer3, true);
                            
                        }
                        
                        emailFile = null;
                    }

                    dataTableCopy = null;
                }
                dataTable = null;
            }
            catch (Exception ex)
            {
                // The log path is set to the task run log inside logFolder before writing, so
                // export errors go to that file.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + StringTable.LoadTaskRunLogName();
                ErrorLog.ActiveErrorLogWriter.WriteToLog("FUNC: ", "EXPORT DATA", ex.Message);
            }
        }

        /// <summary>
        /// Prepares form members and Valuestore for the OneDrive report tabs, shows the report on
        /// the status labels, then dispatches by ReportId to either GetInfoForTabs or RunReportIds.
        /// </summary>
        private async Task InitReportTabs()
        {
            try
            {
                // Setting up object members
                UserName = taskDetails.DestWndUserName;
                TenantName = taskDetails.TenantName;
                // The password comes from the stored profile of the destination user, not from
                // taskDetails.
                Password = ((NetworkCredential)new ProfileManager().GetNetworkCredential(UserName)).Password;
                Valuestore.UserName = UserName;
                Valuestore.Password = Password;
                Valuestore.TenantName = TenantName;
                ReportId = taskDetails.ReportName;
                ReportCategory = taskDetails.ReportCategory;
                // Maps known OneDrive report ids to display names; three ids get a spaced label
                // and the rest keep the id text. An unlisted id leaves ReportName at whatever
                // value it already held.
                if (ReportId == "ONEDRIVE_USERFILES_DOWNLOAD")
                {
                    ReportName = "ONEDRIVE USER FILE DOWNLOAD";
                }
                else if (ReportId == "ONEDRIVE_USERFILES_REPORT")
                {
                    ReportName = "ONEDRIVE_USERFILES_REPORT";
                }
                else if (ReportId == "ONEDRIVE_FILESFOLDERS_DOWNLOAD")
                {
                    ReportName = "ONEDRIVE FILE AND FOLDER DOWNLOAD";
                }
                else if (ReportId == "ONEDRIVE_FILESFOLDERS_REPORT")
                {
                    ReportName = "ONEDRIVE_FILESFOLDERS_REPORT";
                }
                else if (ReportId == "ONEDRIVE_LASTACCESSED_REPORT")
                {
                    ReportName = "ONEDRIVE_LASTACCESSED_REPORT";
                }
                else if (ReportId == "ONEDRIVE_SHARING_REPORT")
                {
                    ReportName = "ONEDRIVE_SHARING_REPORT";
                }
                else if (ReportId == "ONEDRIVE_UNIQUE_PERMISSIONS_REPORT")
                {
                    ReportName = "ONEDRIVE_UNIQUE_PERMISSIONS_REPORT";
                }

                // Labels may only be changed on the UI thread. Off that thread, ShowReportDetails
                // is run there through the blocking Invoke instead of the inline assignments.
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(ShowReportDetails));
                }
                else
                {
                    categoryTitleLabel.Text = "ONLINE";
                    nameLabel.Text = "Ready";
                    categoryValueLabel.Text = ReportCategory;
                    nameValueLabel.Text = ReportName;
                }

                // Valuestore
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                Valuestore.PersonalURL = taskDetails.DestinationUrl;
                Valuestore.Onedrivefiles = taskDetails.IncludeODFilesChecked;
                Valuestore.Password = ((NetworkCredential)new ProfileManager().GetNetworkCredential(UserName)).Password;
                Valuestore.TenantName = taskDetails.TenantName;
                // Forces all-mailbox scope and clears any recipient list left from an earlier run.
                AllMailbox = true;
                SpecificMailbox = false;
                Valuestore.AllMailbox = AllMailbox;
                Valuestore.SpecificMailbox = SpecificMailbox;
                RecipientCollection = null;
                // The SQL settings flow the other way, from Valuestore into the form members.
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                // Only the four user-file and file-folder ids use GetInfoForTabs. The
                // last-accessed, sharing and unique-permissions ids, like any other id, go to
                // RunReportIds.
                if (ReportId == "ONEDRIVE_USERFILES_DOWNLOAD" || ReportId == "ONEDRIVE_USERFILES_REPORT" ||
                    ReportId == "ONEDRIVE_FILESFOLDERS_DOWNLOAD" || ReportId == "ONEDRIVE_FILESFOLDERS_REPORT")
                {
                    await GetInfoForTabs();
                }
                else
                {
                    await RunReportIds(ReportId);
                }
            }
            catch (Exception ex)
            {
                // No log path is set here, so the message goes to whatever path
                // ActiveErrorLogWriter already holds, under logSource.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadInitReportTabsError(), ex.Message);
            }
        }

        /// <summary>
        /// Same setup as InitReportTabs but for overview reports. The category label is fixed to
        /// "OVERVIEW", and the run always goes through RunReportIds.
        /// </summary>
        private async Task InitReport()
        {
            try
            {
                // Setting up object members
                UserName = taskDetails.DestWndUserName;
                TenantName = taskDetails.TenantName;
                Password = ((NetworkCredential)new ProfileManager().GetNetworkCredential(UserName)).Password;
                Valuestore.UserName = UserName;
                Valuestore.Password = Password;
                Valuestore.TenantName = TenantName;
                ReportId = taskDetails.ReportName;
                ReportCategory = taskDetails.ReportCategory;
                // Each listed id sets ReportName to the same text as the id. An unlisted id keeps
                // the previous ReportName.
                if (ReportId == "ONLINE_OVERVIEW_FAILLED_DASHBOARD")
                {
                    ReportName = "ONLINE_OVERVIEW_FAILLED_DASHBOARD";
                }
                else if (ReportId == "ONLINE_OVERVIEW_PRIVATEOWNERGROUP")
                {
                    ReportName = "ONLINE_OVERVIEW_PRIVATEOWNERGROUP";
                }
                else if (ReportId == "ONLINE_OVERVIEW_PRIVATEUSERGROUP")
                {
                    ReportName = "ONLINE_OVERVIEW_PRIVATEUSERGROUP";
                }
                else if (ReportId == "ONLINE_OVERVIEW_OWNERGROUP")
                {
                    ReportName = "ONLINE_OVERVIEW_OWNERGROUP";
                }
                else if (ReportId == "ONLINE_OVERVIEW_USERGROUP")
                {
                    ReportName = "ONLINE_OVERVIEW_USERGROUP";
                }
                else if (ReportId == "ONLINE_OVERVIEW_MEMBERS")
                {
                    ReportName = "ONLINE_OVERVIEW_MEMBERS";
                }

                if (InvokeRequired)
                {
                    // Off the UI thread, ShowDefaultDetails is invoked on the UI thread instead of
                    // the inline label assignments.
                    Invoke(new MethodInvoker(ShowDefaultDetails));
                }
                else
                {
                    categoryTitleLabel.Text = "ONLINE";
                    nameLabel.Text = "Ready";
                    categoryValueLabel.Text = "OVERVIEW";
                    nameValueLabel.Text = ReportName;
                }

                // Valuestore
                Valuestore.ReportId = ReportId;
                Valuestore.ReportCategory = ReportCategory;
                Valuestore.ReportName = ReportName;
                Valuestore.PersonalURL = taskDetails.DestinationUrl;
                Valuestore.Onedrivefiles = taskDetails.IncludeODFilesChecked;
                Valuestore.Password = ((NetworkCredential)new ProfileManager().GetNetworkCredential(UserName)).Password;
                Valuestore.TenantName = taskDetails.TenantName;
                AllMailbox = true;
                SpecificMailbox = false;
                Valuestore.AllMailbox = AllMailbox;
                Valuestore.SpecificMailbox = SpecificMailbox;
                RecipientCollection = null;
                SqlAthentication = Valuestore.SqlAuthentication;
                SqlServerName = Valuestore.SqlServerName;
                SqlUserName = Valuestore.SqlUserName;
                SqlPassword = Valuestore.SqlPassword;
                DBType = Valuestore.DBType;
                // Awaited inside the try, so errors from the report run are logged with the
                // InitReport message.
                await RunReportIds(ReportId);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.LoadInitReportError(), ex.Message);
            }
        }
    }
}
