using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Exchange.WebServices.Data;

namespace Mail_Analytics
{
    public partial class AnalyticsDataCollection
    {
        private void GetdisGroupSendAsUserSentMails(ExchangeService service, SearchFilter filter, Dictionary<string, string> orgUsers, string email, SQLiteConnection sql_lite_con, SqlConnection sql_con, OleDbConnection oledb_con)
        {
            try
            {
                DataTable dataTable_Items = new DataTable();
                dataTable_Items.Columns.Add("Shared Mailbox Name");
                dataTable_Items.Columns.Add("Mail Type");
                dataTable_Items.Columns.Add("From Address");
                dataTable_Items.Columns.Add("To Address");
                dataTable_Items.Columns.Add("CC");
                dataTable_Items.Columns.Add("Sent Time");
                dataTable_Items.Columns.Add("Subject");
                dataTable_Items.Columns.Add("In Reply To");

                foreach (KeyValuePair<string, string> row in orgUsers)
                {
                    try
                    {
                        var impersonate = CheckImpersonation(service, row.Key);

                        if (impersonate)
                        {
                            service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, row.Key);
                            try
                            {
                                service.HttpHeaders.Remove("X-AnchorMailbox");
                                service.HttpHeaders.Add("X-AnchorMailbox", row.Key);
                            }
                            catch
                            {
                                //ignored
                            }
                        }
                        else
                        {
                            service.ImpersonatedUserId = null;
                            if (!string.Equals(row.Key, MailSuite.Support.Valuestore.UserName, StringComparison.OrdinalIgnoreCase))
                                continue;
                        }

                        Folder rootFolder = Folder.Bind(service, WellKnownFolderName.SentItems);
                        var itemList = new List<Item>();
                        FindItemsResults<Item> findResults = null;
                        var offset = 0;
                        var pageSize = 100;
                        var moreItems = true;
                        var folderlist = new Collection<Folder>();
                        folderlist.Add(rootFolder);
                        try
                        {
                            if (MailSuite.Support.Valuestore.IsSubfoldersIncluded)
                            {
                                var folderView = new FolderView(Int32.MaxValue);
                                folderView.Traversal = FolderTraversal.Deep;
                                foreach (var folderlist1 in service.FindFolders(WellKnownFolderName.SentItems, folderView).Folders.AsEnumerable().Where(rf => ((Folder)rf).FolderClass == "IPF.Note").Select(fromRF => (Folder)fromRF))
                                {
                                    try
                                    {
                                        if (folderlist.Cast<Folder>().Where(cr => ((Folder)cr).DisplayName == folderlist1.DisplayName).ToList().Count == 0)
                                        {
                                            folderlist.Add(folderlist1);
                                        }
                                        if (folderlist1.FindFolders(folderView).TotalCount > 0)
                                        {
                                            GetSubFOlders(folderlist1, ref folderlist);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getsendasmailsitemcollection - subfolder", ex.Message);
                                    }
                                }
                            }
                            if (MailSuite.Support.Valuestore.IsCustomfoldersIncluded)
                            {
                                var exc_mailBoxfolder = new List<string>();
                                exc_mailBoxfolder.AddRange(new string[] { "inbox", "drafts", "sent items", "calendar", "contacts", "journal", "junk e-mail", "junk mail", "notes", "junk email", "outbox", "rss feeds", "sync issues", "conflicts", "local failures", "server failures", "tasks", "search folders", "unread mail", "top of information store", "quick step settings", "junk email", "conversation action settings" });

                                var folderView = new FolderView(Int32.MaxValue);
                                folderView.Traversal = FolderTraversal.Deep;
                                foreach (var folderlist2 in service.FindFolders(WellKnownFolderName.MsgFolderRoot, folderView).Folders.AsEnumerable().Where(rf => ((Folder)rf).FolderClass == "IPF.Note").Select(fromRF => (Folder)fromRF))
                                {
                                    try
                                    {
                                        if (!(exc_mailBoxfolder.Contains(folderlist2.DisplayName.ToLower())) && folderlist.Cast<Folder>().Where(cr => ((Folder)cr).DisplayName == folderlist2.DisplayName).ToList().Count == 0)
                                        {
                                            folderlist.Add(folderlist2);
                                        }
                                        if (folderlist2.FindFolders(folderView).TotalCount > 0 && MailSuite.Support.Valuestore.IsSubfoldersIncluded)
                                        {
                                            GetSubFOlders(folderlist2, ref folderlist);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getsendasmailsitemcollection - subfolder", ex.Message);
                                    }
                                }
                            }
                            foreach (var folder in folderlist)
                            {
                                try
                                {
                                    moreItems = true;
                                    offset = 0;
                                    while (moreItems)
                                    {
                                        ItemView view = new ItemView(pageSize, offset);

                                        findResults = folder.FindItems(filter, view);
                                        itemList.Clear();
                                        itemList.AddRange(findResults.Items);
                                        if (itemList.Count > 0)
                                        {
                                            StoreSendItemsRecords(itemList, dataTable_Items, service, row.Key, row.Value, email, sql_lite_con, sql_con, oledb_con, folder, "");
                                        }
                                        if (!findResults.MoreAvailable)
                                            moreItems = false;
                                        if (moreItems) offset += pageSize;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getsendasmailsitemcollection", ex.Message);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getsendasmailsitemcollection", ex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getsendasmailsitemcollection() - Sent Mails(Send as Mails Reply)", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "getsendasmailsitemcollection() - Itemscollection(Inbox Mails)", ex.Message);
            }
        }

        private void StoreSendItemsRecords(List<Item> items, DataTable dataTable_Items, ExchangeService service, string sharedMailbox, string targetMailbox, string sendAsUser
            , SQLiteConnection sql_lite_con, SqlConnection sql_con, OleDbConnection oledb_con, Folder folderlist, string folderpath)
        {
            reportTableName = sendAsUser;
            foreach (Item item in items)
            {
                try
                {
                    EmailMessage message = EmailMessage.Bind(service, item.Id);
                    var check_flag = false;
                    if (MailSuite.Support.Valuestore.ReportName == "ResponseTimeformailsfromExternalusers" | MailSuite.Support.Valuestore.ReportName == "Response Time for mails from External users")
                    {
                        var domain_name = MailSuite.Support.Valuestore.UserName.Split('@')[1].ToLower().Trim();
                        foreach (EmailAddress toReceipients in message.ToRecipients)
                        {
                            var toreceipt_domn = toReceipients.Address.ToString().Split('@')[1].ToLower().Trim();
                            if (toreceipt_domn != domain_name)
                            {
                                check_flag = true;
                                break;
                            }
                        }
                        if (check_flag == false)
                        {
                            if (MailSuite.Support.Valuestore.ExcludeCcRecipient == false)
                            {
                                var domain_name1 = MailSuite.Support.Valuestore.UserName.Split('@')[1].ToLower().Trim();
                                foreach (EmailAddress toReceipients in message.CcRecipients)
                                {
                                    var toreceipt_domn = toReceipients.Address.ToString().Split('@')[1].ToLower().Trim();
                                    if (toreceipt_domn != domain_name1)
                                    {
                                        check_flag = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        check_flag = true;
                    }
                    if (check_flag == true)
                    {
                        if (folderpath == message.From.Address && MailSuite.Support.Valuestore.ReportName != "Response_Time_Shared_Mailbox_Summary")
                        {
                            DataRow dataRow_Items = dataTable_Items.NewRow();
                            if (MailSuite.Support.Valuestore.ReportName == "Resp_Time_Summary" | MailSuite.Support.Valuestore.ReportName == "Response Time Summary for Mailbox" | MailSuite.Support.Valuestore.ReportName == "ResponseTimeformailsfromExternalusers" | MailSuite.Support.Valuestore.ReportName == "Response Time for mails from External users")
                            {
                                dataRow_Items["Mailbox Name"] = targetMailbox;
                            }
                            else
                            {
                                dataRow_Items["Shared Mailbox Name"] = targetMailbox;
                            }
                            dataRow_Items["Mail Type"] = "Sent Mail";
                            dataRow_Items["From Address"] = message.From.Address;
                            dataRow_Items["Actual Sender Address"] = sharedMailbox;
                            EmailAddressCollection toCollection = message.ToRecipients;
                            StringBuilder toRecipients = new StringBuilder();
                            foreach (EmailAddress toAddress in toCollection)
                            {
                                toRecipients.Append(toAddress.Address).Append(",");
                            }
                            EmailAddressCollection ccCollection = message.CcRecipients;
                            StringBuilder ccRecipients = new StringBuilder();
                            foreach (EmailAddress ccAddress in ccCollection)
                            {
                                ccRecipients.Append(ccAddress.Address).Append(",");
                            }
                            dataRow_Items["To Address"] = toRecipients.ToString().TrimEnd(new char[] { ',' });
                            dataRow_Items["CC"] = ccRecipients.ToString().TrimEnd(new char[] { ',' });
                            dataRow_Items["Sent Time"] = ConvertValueToDbtype(message.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            dataRow_Items["Subject"] = message.Subject;
                            dataRow_Items["In Reply To"] = message.InReplyTo;
                            dataTable_Items.Rows.Add(dataRow_Items);
                            WritetoDatabase(dataRow_Items, sql_con, oledb_con, sql_lite_con, dataTable_Items);
                        }
                        else
                        {
                            DataRow dataRow_Items = dataTable_Items.NewRow();
                            if ((MailSuite.Support.Valuestore.ReportName == "Resp_Time_Summary" || MailSuite.Support.Valuestore.ReportName == "Response Time Summary for Mailbox" | MailSuite.Support.Valuestore.ReportName == "ResponseTimeformailsfromExternalusers" | MailSuite.Support.Valuestore.ReportName == "Response Time for mails from External users") && dataTable_Items.Columns.Contains("Mailbox Name"))
                            {
                                dataRow_Items["Mailbox Name"] = targetMailbox;
                            }
                            else
                            {
                                dataRow_Items["Shared Mailbox Name"] = targetMailbox;
                            }
                            dataRow_Items["Mail Type"] = "Sent Mail";
                            dataRow_Items["From Address"] = message.From.Address;
                            EmailAddressCollection toCollection = message.ToRecipients;
                            StringBuilder toRecipients = new StringBuilder();
                            foreach (EmailAddress toAddress in toCollection)
                            {
                                toRecipients.Append(toAddress.Address).Append(",");
                            }
                            EmailAddressCollection ccCollection = message.CcRecipients;
                            StringBuilder ccRecipients = new StringBuilder();
                            foreach (EmailAddress ccAddress in ccCollection)
                            {
                                ccRecipients.Append(ccAddress.Address).Append(",");
                            }
                            dataRow_Items["To Address"] = toRecipients.ToString().TrimEnd(new char[] { ',' });
                            dataRow_Items["CC"] = ccRecipients.ToString().TrimEnd(new char[] { ',' });
                            dataRow_Items["Sent Time"] = ConvertValueToDbtype(message.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                            dataRow_Items["Subject"] = message.Subject;
                            dataRow_Items["In Reply To"] = message.InReplyTo;
                            dataTable_Items.Rows.Add(dataRow_Items);
                            WritetoDatabase(dataRow_Items, sql_con, oledb_con, sql_lite_con, dataTable_Items);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "StoreSendItemsRecords", ex.Message);
                }
            }
        }

        internal void CollectDistributionGroupMembersInboxMails(List<Item> items, string targetmailbox, string mailbox, ExchangeService service
                                                                , string groupname, string groupEmail, Boolean IsIncludeSub, Boolean IsIncludeCustomFolder, Folder folderlist, string folderpath)
        {
            string methodName = "CollectDistributionGroupMembersInboxMails()";
            reportTableName = "TBL_DistributionMemberInboxMails_1";
            string targetDatabase = MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, string.Empty);
            SqlConnection sql_con = null;
            SQLiteConnection sql_lite_con = null;
            OleDbConnection oledb_con = null;

            #region Datables

            if (MailSuite.Support.Common.OpenSQLConnection(MailSuite.Support.Valuestore.SqlServerName, MailSuite.Support.Valuestore.SqlUserName, MailSuite.Support.Valuestore.SqlPassword, MailSuite.Support.Valuestore.SqlAuthentication, targetDatabase, out sql_con, out oledb_con, out sql_lite_con, MailSuite.Support.Valuestore.DBType, "", MailSuite.Support.Valuestore.accessdblocation))
            {
                try
                {
                    DataTable dataTable_Items = new DataTable();
                    dataTable_Items.Columns.Add("Group Name");
                    dataTable_Items.Columns.Add("Group Email Address");
                    dataTable_Items.Columns.Add("Mailbox Name");
                    dataTable_Items.Columns.Add("Email Address");
                    dataTable_Items.Columns.Add("Folder Name");
                    dataTable_Items.Columns.Add("Folder Path");
                    dataTable_Items.Columns.Add("Internet Message Id");
                    dataTable_Items.Columns.Add("Mail Received Time");
                    dataTable_Items.Columns.Add("From");
                    dataTable_Items.Columns.Add("To");
                    dataTable_Items.Columns.Add("Cc");
                    dataTable_Items.Columns.Add("Subject");
                    dataTable_Items.Columns.Add("CurrecntDate");
                    dataTable_Items.Columns.Add("SessionIndex");
                    foreach (Item item in items)
                    {
                        Boolean check_condition = false;
                        try
                        {
                            Boolean externalMailItem = true;
                            EmailMessage message = EmailMessage.Bind(service, item.Id);
                            if (MailSuite.Support.Valuestore.ExcludeInternalConversations)
                            {
                                string fromaddress = string.Empty;
                                if(message.Sender.Address.Trim() == message.From.Address.Trim())
                                    fromaddress = message.Sender.Address.Trim();
                                else
                                    fromaddress = message.From.Address.Trim();
                                var externalMail = false;
                                var recipientsDomian = message.Sender.Address.Split('@')[1].Trim();
                                var user_domain = MailSuite.Support.Valuestore.UserName.Split('@')[1].Trim();
                                if (recipientsDomian.ToLower() != user_domain.ToLower())
                                {
                                    externalMail = true;
                                }
                                if (service.ResolveName(fromaddress).Count == 0 & externalMail)
                                {
                                    externalMailItem = true;
                                }
                                else
                                {
                                    externalMailItem = false;
                                }

                            }

                            if (MailSuite.Support.Valuestore.ExcludeCcRecipient)
                            {
                                check_condition = false;
                            }
                            else
                            {
                                check_condition = true;
                            }
                            if (externalMailItem)
                            {

                                DataRow dataRow_Items = dataTable_Items.NewRow();
                                EmailAddressCollection toCollection = message.ToRecipients;

                                StringBuilder toRecipients = new StringBuilder();
                                foreach (EmailAddress toAddress in toCollection)
                                {
                                    if (groupEmail == toAddress.Address)
                                    {
                                        check_condition = true;
                                    }
                                    toRecipients.Append(toAddress.Address).Append(",");
                                }
                                if (check_condition)
                                {
                                    dataRow_Items["Group Name"] = groupname;
                                    dataRow_Items["Group Email Address"] = groupEmail;
                                    dataRow_Items["Mailbox Name"] = targetmailbox;
                                    dataRow_Items["Email Address"] = mailbox;
                                    dataRow_Items["Folder Name"] = folderlist.DisplayName;
                                    dataRow_Items["Folder Path"] = string.Format(@"\{0}\{1}", mailbox, folderpath);
                                    dataRow_Items["Internet Message Id"] = message.InternetMessageId;
                                    dataRow_Items["Mail Received Time"] = ConvertValueToDbtype(message.DateTimeReceived.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    dataRow_Items["From"] = message.From.Address;
                                    dataRow_Items["To"] = toRecipients.ToString().TrimEnd(new Char[] { ',' });

                                    EmailAddressCollection ccCollection = message.CcRecipients;
                                    StringBuilder ccRecipients = new StringBuilder();
                                    foreach (EmailAddress ccAddress in ccCollection)
                                    {
                                        ccRecipients.Append(ccAddress.Address).Append(",");
                                    }
                                    dataRow_Items["Cc"] = ccRecipients.ToString().TrimEnd(new Char[] { ',' });
                                    dataRow_Items["Subject"] = message.Subject;
                                    dataRow_Items["CurrecntDate"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                                    dataRow_Items["SessionIndex"] = sessionIndex;
                                    dataTable_Items.Rows.Add(dataRow_Items);
                                    if (!CheckWhetherItemExists(message.InternetMessageId, reportTableName, oledb_con, sql_con, sql_lite_con, groupname))
                                        WritetoDatabase(dataRow_Items, sql_con, oledb_con, sql_lite_con, dataTable_Items);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                }
                if (MailSuite.Support.Valuestore.DBType == Database_Type.Microsoft_SQL)
                {
                    if (sql_con != null && sql_con.State == System.Data.ConnectionState.Open)
                        sql_con.Close();
                }
                else if (MailSuite.Support.Valuestore.DBType == Database_Type.SQLite)
                {
                    if (sql_lite_con != null && sql_lite_con.State == System.Data.ConnectionState.Open)
                        sql_lite_con.Close();
                }
            }
            #endregion
        }

        internal void GetDisGroupSendAsUserSentMails(List<Item> items, string groupname, string groupEmail, string mailbox
                                                                , ExchangeService service, Boolean IsIncludeSub, Boolean IsIncludeCustomFolder, Folder folderlist)
        {
            try
            {
                reportTableName = "TBL_DisGroupSendAsUserSentMailsTable";
                DataTable dataTable_Items = new DataTable();
                dataTable_Items.Columns.Add("Group Name");
                dataTable_Items.Columns.Add("Group Email Address");
                dataTable_Items.Columns.Add("User Email Address");
                dataTable_Items.Columns.Add("Folder Name");
                dataTable_Items.Columns.Add("In Reply To");
                dataTable_Items.Columns.Add("Mail Sent Time");
                dataTable_Items.Columns.Add("From");
                dataTable_Items.Columns.Add("To");
                dataTable_Items.Columns.Add("Cc");
                dataTable_Items.Columns.Add("Subject");
                dataTable_Items.Columns.Add("CurrecntDate");
                dataTable_Items.Columns.Add("SessionIndex");
                foreach (Item item in items)
                {
                    EmailMessage message = EmailMessage.Bind(service, item.Id);
                    DataRow dataRow_Items = dataTable_Items.NewRow();
                    dataRow_Items["Group Name"] = groupname;
                    dataRow_Items["Group Email Address"] = groupEmail;
                    dataRow_Items["User Email Address"] = mailbox;
                    dataRow_Items["Folder Name"] = folderlist.DisplayName;
                    dataRow_Items["In Reply To"] = message.InReplyTo;
                    dataRow_Items["Mail Sent Time"] = ConvertValueToDbtype(message.DateTimeSent.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    dataRow_Items["From"] = message.From.Address;
                    EmailAddressCollection toCollection = message.ToRecipients;
                    StringBuilder toRecipients = new StringBuilder();
                    foreach (EmailAddress toAddress in toCollection)
                    {
                        toRecipients.Append(toAddress.Address).Append(",");
                    }
                    dataRow_Items["To"] = toRecipients.ToString().TrimEnd(new Char[] { ',' });
                    EmailAddressCollection ccCollection = message.CcRecipients;
                    StringBuilder ccRecipients = new StringBuilder();
                    foreach (EmailAddress ccAddress in ccCollection)
                    {
                        ccRecipients.Append(ccAddress.Address).Append(",");
                    }
                    dataRow_Items["Cc"] = ccRecipients.ToString().TrimEnd(new Char[] { ',' });
                    dataRow_Items["Subject"] = message.Subject;
                    dataRow_Items["CurrecntDate"] = ConvertValueToDbtype(DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture), "System.DateTime");
                    dataRow_Items["SessionIndex"] = sessionIndex;
                    dataTable_Items.Rows.Add(dataRow_Items);
                    WritetoDatabase(dataRow_Items, reportSqlConnection, reportOleDbConnection, reportSqliteConnection, dataTable_Items);
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetDisGroupSendAsUserSentMails", ex.Message);
            }
        }
    }
}
