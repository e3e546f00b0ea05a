/*
 * Sends a finished report by email to the site administrators of the task's destination site. It
 * loads the site's users through a SharePoint client context. It keeps the lowercased email of
 * each site admin whose principal type is a user and who has a non-empty address, and joins these
 * into a semicolon-separated recipient string. That string, the data table and the task's email
 * settings go to the owner export-and-mail routine. Errors are written to the error log and not
 * rethrown.
 */
using Microsoft.SharePoint.Client;
using MSTaskScheduler;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.XPath;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;

namespace SPTaskRunner
{
    /// <summary>
    /// communicator.
    /// </summary>
    public partial class SPTaskRunner : System.Windows.Forms.Form
    {
        private async Task ExportAndNotify(
                    DataTable datatable, 
                    bool ZipNeeded, 
                    bool evalVersion)
        {
            List<string> slist;
            string emailtoowners;
            ClientContext context;
            UserCollection userCollection;

            try
            {
                slist = new List<string>();

                // Get all SharePoint site admins from source
                context = await Common.GetClientContext(taskDetails.DestSpAuthenticationType, taskDetails.DestinationUrl, Valuestore.UserName, Valuestore.Password);
                userCollection = context.Web.SiteUsers;
                context.Load(userCollection);
                // Loading only queues the request, so the user collection stays unfilled until
                // this query runs, and the loop below must follow it.
                Common.ExecuteQueryWithIncrementalRetry(context, 5, 500, App.Strings.StringTable.GetText073());

                emailtoowners = string.Empty;

                foreach (User user in userCollection)
                {
                    if (user.Email != null && user.Email != "")
                    {
                        if (user.IsSiteAdmin == true)
                        {
                            // Compares the enum name in lowercase so that only individual users
                            // qualify, leaving out groups and other principal types.
                            if (user.PrincipalType.ToString().ToLower() == "user")
                            {
                                if (!slist.Contains(user.Email))
                                {
                                    slist.Add(user.Email.ToLower());
                                }
                            }
                        }
                    }
                }

                if (slist.Count > 0)
                {
                    foreach (string s in slist)
                    {
                        // Each address is appended after a separator, for example "" becomes
                        // ";a@x" and then ";a@x;b@y".
                        emailtoowners = string.Format("{0};{1}", emailtoowners, s);
                    }
                }

                // Removes the leading separator, giving "a@x;b@y". When no admin qualified, the
                // string stays empty.
                emailtoowners = emailtoowners.TrimStart(';');

                // The inner handler logs a mailing failure under its own message, apart from
                // failures in the user lookup.
                try
                {
                    new SPOnlineReporter.EmailFile().ExporttoLocaltoOwner(datatable, taskDetails.EmailOwnerAttachmentFormat, taskDetails.EmailFrom, emailtoowners, taskDetails.EmailSubject, taskDetails.EmailBodyText, taskDetails.EmailOwnerAttachmentFormat, CommonConstants.Reqired_URL_Text_For_Teamsite, ZipNeeded, taskDetails.ReportName, taskDetails.DestinationUrl, taskDetails.ReportScope, evalVersion, true);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(CommonConstants.Error_Log_No_Category_Exists, "builded report sends email 3.", ex.Message);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the task finishes normally, so the
                // caller gets no sign that mailing failed.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(CommonConstants.Error_Log_No_Category_Exists, "execute report runquery: ", ex.Message);
            }
        }
    }
}
