/*
 * Filters a report table for each recipient and e-mails the result. GetUserProfiles works out the
 * evaluation flag, updates the status display and sets the sender. It then either loops over
 * Valuestore.RecipientCollection or hands the whole table to ZipAndSendReportAsync. In the loop,
 * it filters rows for each recipient and awaits SendEmailReportAsync. That method resolves the
 * recipient's login name, reads their profile's PersonalUrl, collects the site administrators'
 * e-mails from that site and passes the rows and addresses to ManagerEmailFile.ExportOwnertoLocal.
 * Errors are logged and not rethrown.
 */
using SPOnlineReporter;
using System;
using System.Data;
using System.Net;
using System.Security;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using System.Collections.Generic;
using Microsoft.SharePoint.Client.UserProfiles;
using System.Windows.Forms;
using System.Threading.Tasks;
using App.Strings;

namespace SPTaskRunner
{
    public partial class SPTaskRunner : Form
    {
        /// <summary>
        /// Filter the report data for each recipient and send it by e-mail
        /// </summary>
        /// <param name="datatable">Data Table</param>
        /// <returns>void when execute is done</returns>
        private async Task GetUserProfiles(DataTable datatable)
        {
            try
            {
                bool ZipNeeded = taskDetails.EmailOwnerCompressChecked;
                bool evalVersion = false;
                // gVssEvalType is read only after CheckEval has run; evalVersion is true just for
                // the EVAL type.
                CheckEval(false, StringTable.EvalCheckTitle(), StringTable.EvalCheckMessage());
                if (Valuestore.gVssEvalType == Valuestore.VSSEvalType.EVAL)
                {
                    evalVersion = true;
                }
                else
                {
                    evalVersion = false;
                }
                // Off the UI thread the status change goes through ShowRetryStatus; on it, the
                // label and marquee bar are set directly.
                if (InvokeRequired)
                {
                    Invoke(new MethodInvoker(ShowRetryStatus));
                }
                else
                {
                    this.StatusLabel.Text = StringTable.ProcessingStatusText();
                    this.progressBar.Style = ProgressBarStyle.Marquee;
                }
                // With authentication type 0, the stored credential for DestWndUserName is fetched
                // and that account becomes the sender.
                if (taskDetails.DestSpAuthenticationType == 0)
                {
                    SPOnlineReporter.ProfileManager pfm = new SPOnlineReporter.ProfileManager();
                    NetworkCredential objCredential;
                    objCredential = (NetworkCredential)pfm.GetNetworkCredential(taskDetails.DestWndUserName);
                    taskDetails.EmailFrom = taskDetails.DestWndUserName;
                    Valuestore.UserName = objCredential.UserName;
                    Valuestore.Password = objCredential.Password;
                }
                else
                {
                    taskDetails.EmailFrom = Valuestore.UserName;
                }
                // Only this report category sends per-recipient mail; any other category sends the
                // unfiltered table once.
                if (taskDetails.ReportCategory.ToLower() == StringTable.LoadString133())
                {
                    // Each key is the recipient's e-mail address, and its value array must hold at
                    // least one element, the site URL at index 0.
                    foreach (KeyValuePair<string, string[]> eachItem in Valuestore.RecipientCollection)
                    {
                        string UserEmailAddr = eachItem.Key;
                        this.Invoke((MethodInvoker)(() => { this.StatusLabel.Text = StringTable.GetText086() + UserEmailAddr + StringTable.GetText087(); }));
                        string siteUrl = eachItem.Value[0];
                        // The shared taskDetails.EmailSubject is overwritten for each recipient
                        // before the send, because SendEmailReportAsync reads it from there.
                        taskDetails.EmailSubject = string.Format(StringTable.GetText082(), SPTaskRunner.ReportName, siteUrl);
                        // These two report ids filter by both site URL and e-mail; all others
                        // filter by e-mail only.
                        if (SPTaskRunner.ReportId == StringTable.LoadString014() || SPTaskRunner.ReportId == StringTable.LoadString011())
                        {
                            datatable.DefaultView.RowFilter = string.Format(StringTable.GetText083(), siteUrl, UserEmailAddr);
                        }
                        else
                        {
                            datatable.DefaultView.RowFilter = string.Format(StringTable.GetText084(), UserEmailAddr);
                        }
                        // ToTable copies just the rows passing the current RowFilter into a new
                        // table. Each recipient therefore gets its own table, though the last
                        // filter stays on datatable.DefaultView.
                        DataTable datafilterdata = datatable.DefaultView.ToTable();
                        // Sends are awaited one at a time, so the shared subject is not changed
                        // while a send is in progress.
                        await SendEmailReportAsync(datafilterdata, UserEmailAddr, ZipNeeded, evalVersion);
                    }
                }
                else
                {
                    this.Invoke(new MethodInvoker(ShowCompletedStatus));
                    await ZipAndSendReportAsync(datatable, string.Empty, ZipNeeded, evalVersion);
                }
            }
            catch (Exception ex)
            {
                // An exception here stops the remaining recipients. Failures inside
                // SendEmailReportAsync are mostly caught there, so the loop usually goes on.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.GetText085(), ex.Message);
            }
        }

        /// <summary>
        /// Send the report data to the site administrators of the user's personal site
        /// </summary>
        /// <param name="datatable">Data Table</param>
        /// <param name="emailAddress">E-Mail Address</param>
        /// <param name="ZipNeeded">Compress result file</param>
        /// <param name="EvalVersion">Evaluation version</param>
        /// <returns>void when execute is done</returns>
        private async Task SendEmailReportAsync(DataTable datatable, string emailAddress, bool ZipNeeded, bool EvalVersion)
        {

            // This context targets the destination site and authenticates with the stored user
            // name and password.
            ClientContext clientContext = new ClientContext(taskDetails.DestinationUrl);
            SecureString userPassword = new SecureString();
            foreach (char ch in MailSuite.Support.Valuestore.Password) userPassword.AppendChar(ch);
            clientContext.Credentials = new SharePointOnlineCredentials(MailSuite.Support.Valuestore.UserName, userPassword);
            try
            {
                string LoginName = string.Empty;
                try
                {
                    // LoginName is still empty at this point, so the user lookup is always
                    // attempted.
                    if (string.IsNullOrEmpty(LoginName))
                    {
                        // EnsureUser resolves the e-mail address to a site user. If it fails, the
                        // error is logged and LoginName stays empty for the fallback below.
                        User user = clientContext.Web.EnsureUser(emailAddress);
                        clientContext.Load(user);
                        clientContext.ExecuteQuery();
                        LoginName = user.LoginName;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.GetText077(), ex.Message);
                }

                try
                {
                    if (string.IsNullOrEmpty(LoginName))
                    {
                        // The fallback builds a login name from the e-mail address with a fixed
                        // format and logs it.
                        LoginName = string.Format(StringTable.LoginNameFormat(), emailAddress);
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.GetText078(), LoginName);
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, StringTable.GetText078(), ex.Message);
                }

                //Load The User Profile Information Like EmailAddress, DisplayName For the Corresponding Login Name

                PersonProperties personProperties = new PeopleManager(clientContext).GetPropertiesFor(LoginName);
                // Only Email, DisplayName and PersonalUrl are loaded, and only PersonalUrl is used
                // afterwards.
                clientContext.Load(personProperties, p => p.Email, p => p.DisplayName, p => p.PersonalUrl);
                MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(clientContext, 5, 500, StringTable.GetText079());
                string strPersonalUrl = personProperties.PersonalUrl;

                // A second context is opened on the recipient's personal site, using the same
                // stored credentials.
                ClientContext newClientContext = await Common.GetClientContext(taskDetails.DestSpAuthenticationType, strPersonalUrl, MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, 0);

                UserCollection ucSiteUsers = newClientContext.Web.SiteUsers;
                newClientContext.Load(ucSiteUsers);
                MailSuite.Support.Common.ExecuteQueryWithIncrementalRetry(newClientContext, 5, 500, StringTable.GetText079());
                string Addresses = string.Empty;
                foreach (User us in ucSiteUsers)
                {
                    // Only site administrators are added to the recipient list.
                    if (us.IsSiteAdmin)
                    {
                        Addresses = string.Format(StringTable.GetText074(), Addresses, us.Email);
                    }
                }
                // Leading semicolons are removed so the list begins with an address. If no
                // administrator is found, Addresses stays empty.
                Addresses = Addresses.TrimStart(';');

                //Export To Local Email Attachment
                try
                {
                    string oldURLForMail = string.Empty;
                    // For the same two report ids, an extra URL value is passed to the export;
                    // otherwise it is empty.
                    if (MailSuite.Support.Valuestore.ReportId == StringTable.LoadString014() || MailSuite.Support.Valuestore.ReportId == StringTable.LoadString011())
                    {
                        oldURLForMail = StringTable.LoadString345();
                    }
                    ManagerEmailFile objEmailFile = new ManagerEmailFile();
                    // The filtered rows are exported and mailed from EmailFrom to the
                    // administrator addresses with the current subject and body. The attachment
                    // format appears as two arguments.
                    objEmailFile.ExportOwnertoLocal(datatable, taskDetails.EmailOwnerAttachmentFormat, taskDetails.EmailFrom, Addresses, taskDetails.EmailSubject, taskDetails.EmailBodyText, taskDetails.EmailOwnerAttachmentFormat, StringTable.TextSegment164(), ZipNeeded, SPTaskRunner.ReportName, EvalVersion, oldURLForMail);
                }
                catch (Exception ex)
                {
                    // Export failures are logged here, separately from failures in the lookups
                    // above.
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.LoadString343(), StringTable.GetText080(), ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Failures in the profile or site-user lookups end up here. They are not rethrown,
                // so the caller moves on to the next recipient.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(StringTable.LoadString343(), StringTable.GetText081(), ex.Message);
            }
        }
    }
}
