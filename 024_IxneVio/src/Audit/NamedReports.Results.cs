/*
 * Builds the results of a named audit report for a user control. A click handler clears the
 * display filter and runs ShowResults, which reads SQL Server settings from an XML file, collects
 * the distinct categories of the selected events and passes them with the selected time range to
 * LoadFromDB. The other methods reshape a raw audit DataTable into summaries: per-user counts of
 * each selected operation, or per-user or per-site counts paired with the latest activity row.
 * Small helpers pull a labelled value out of a subscription text block, and getCSOM opens a
 * SharePoint Online ClientContext into the shared context field. Most methods catch exceptions,
 * write them to the error log and return whatever they have built so far.
 */
using MailSuite.Support;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.UI;
using PelveraTaskScheduler;
using System.Windows.Controls;
using System.Windows;
namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for NamedReports.xaml
    /// </summary>
    public partial class NamedReports : System.Windows.Controls.UserControl
    {          
        #region Events
        /// <summary>
        /// Runs when the status updater raises its cancel event. It only sets the shared
        /// isProcessEnded flag and stops no work itself.
        /// </summary>
        private void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            isProcessEnded = true;
        }  
        #endregion

        #region Subcriptionstring

        /// <summary>
        /// Returns the text between "SiteUrl:" and the next CRLF. For example,
        /// "Name:x\r\nSiteUrl:abc\r\nObjectId:1" gives "abc". The value is not trimmed, so
        /// "SiteUrl: abc\r\n" gives " abc". If the label is absent, the input comes back unchanged.
        /// A null input makes IndexOf throw; the exception is logged and null is returned.
        /// </summary>
        private string siteurlSubString(string siteurl)
        {
            try
            {
                string siteformat = "SiteUrl:";

                if (siteformat.Equals("SiteUrl:"))
                {
                    //to get Site url of each subscription
                    int startCharIndex = siteurl.IndexOf(siteformat);
                    if (startCharIndex != -1)
                    {
                        string rest = siteurl.Substring(startCharIndex + siteformat.Length);
                        // A CRLF must follow the value. A value at the very end of the text, with
                        // no line break after it, is not extracted, and the whole input is
                        // returned.
                        int endCharIndex = rest.IndexOf("\r\n");
                        if (endCharIndex >= 0)
                        {
                            siteurl = rest.Substring(0, endCharIndex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log label here is the same one that objectIdSubString and getCSOM use.
                ActiveErrorLogWriter.WriteToLog("NamedReports", "getclientcontext", ex.Message);

            }
            return siteurl;
        }

        /// <summary>
        /// Works the same way as siteurlSubString but for the "ObjectId:" label. For example,
        /// "ObjectId:42\r\n" gives "42", and text with no CRLF after the value is returned whole.
        /// </summary>
        private string objectIdSubString(string objectid)
        {
            try
            {
                string siteformat = "ObjectId:";
                if (siteformat.Equals("ObjectId:"))
                {
                    //to get Object id of each subscription
                    int startCharIndex = objectid.IndexOf(siteformat);
                    if (startCharIndex != -1)
                    {
                        string rest = objectid.Substring(startCharIndex + siteformat.Length);
                        int endCharIndex = rest.IndexOf("\r\n");
                        if (endCharIndex >= 0)
                        {
                            objectid = rest.Substring(0, endCharIndex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("NamedReports", "getclientcontext", ex.Message);

            }
            return objectid;
        }
 
        #endregion

        #region PnpClass

        //To get admin ClientContext by accepting url, username, password
        public ClientContext getCSOM(string weburl, string username, string password)
        {
            try
            {
                {
                    // context is a shared field, and it is assigned before credentials are set or
                    // any query runs. If a later step throws, the field still holds this new
                    // context, and that context is what gets returned.
                    context = new ClientContext(weburl);
                    // SharePointOnlineCredentials takes the password as a SecureString, so the
                    // plain string is copied into one character by character.
                    SecureString passWord = new SecureString();
                    foreach (char c in password)
                        passWord.AppendChar(c);

                    context.Credentials = new SharePointOnlineCredentials(username, passWord);
                    Web web = context.Web;
                    context.Load(web);
                    // ExecuteQuery is the first round trip to the server, and it is where a wrong
                    // URL or wrong credentials shows up. Such a failure is logged, and the
                    // unverified context is still returned.
                    context.ExecuteQuery();
                    weburl = web.Url;
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("NamedReports", "getclientcontext", ex.Message);
            }
            return context;
        }


        #endregion

        /// <summary>
        /// Clears FrmDisplay.AuditFilterQuery to an empty string before ShowResults runs.
        /// </summary>
        private void btnShowResults_Click()
        {
            try
            {
                FrmDisplay.AuditFilterQuery = string.Empty;
                ShowResults();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnShowResults_Click", ex.Message);
            }
        }

        //To display results from the database
        private void ShowResults()
        {
            try
            {
                short dbType = 0;
                #region  Connection Checking
                // Loading happens only when a profile exists for Valuestore.UserName. Otherwise
                // the method does nothing and logs nothing.
                if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                {

                    SPOnlineReporter.DatabaseSettings dbsettings = new SPOnlineReporter.DatabaseSettings();
                    string logFolder = MailSuite.Support.Common.getLogFOlder();

                    // The settings file path is the log folder, then a settings subfolder, then
                    // ServerSettings.XML.
                    string importstorepath = string.Format(@"{0}\{1}\{2}.XML", logFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
                    string uid = string.Empty;
                    string pwd = string.Empty;
                    string dbAuth = string.Empty;
                    short dbAuthtype = 0;
                    List<string> auditActions = new List<string>();
                    // Fills the ref locals from the XML for Valuestore.TenantName. dbType is the
                    // one value from these settings that is passed on to LoadFromDB.
                    dbsettings.GetSqlServerSettingsFromXML(importstorepath, ref dbAuthtype, ref uid, ref pwd, ref dbAuth, ref dbType, Valuestore.TenantName);

                    try
                    {
                        string _auditOperation = string.Empty;
                        // The category of each selected event is kept. With no selected
                        // events, a single empty string is passed as the action list.
                        foreach (var eventName in selectedEvents)
                        {
                            // Duplicate categories are dropped. For example, selected events with
                            // categories A, A and B give the list [A, B].
                            _auditOperation = eventName.Category;
                            if (!auditActions.Contains(_auditOperation))
                                auditActions.Add(_auditOperation);
                        }
                        if (auditActions.Count == 0)
                            auditActions.Add(_auditOperation);
                        // The selected start and end times are passed along unchanged with the
                        // category list and the database type.
                        LoadFromDB(auditActions, dbType, selectedStartTime, selectedEndDateTime);
                    }
                    catch (Exception ex)
                    {
                        // This inner catch logs under the same method name as the outer one, so
                        // both failure points appear as "ShowResults".
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "ShowResults", ex.Message);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "ShowResults", ex.Message);
            }

        }


        /// <summary>
        /// Builds one row per top user. Rows are grouped by lowercased "User Name", and TopFileUser
        /// sets how many users are kept. Each user's rows are then counted per lowercased
        /// "Operations" value. Columns are added as needed and named after the EventDisplayName of
        /// the matching selected event. A final "Total File Activity count" column holds the user's
        /// full row count.
        /// </summary>
        private DataTable GetAggregatedFileTable(DataTable originalTable)
        {
            string methodName = "GetAggregatedFileTable";
            DataTable dt = new DataTable();

            try
            {
                #region Column Binding

                // "User Name" is the only fixed column. The others appear in the order they are
                // first needed, so rows added earlier hold DBNull in columns added later.
                dt.Columns.Add("User Name");

                {
                    // The query runs lazily, when the foreach below first enumerates it. A null
                    // "User Name" makes ToLower throw at that point, which lands in the outer
                    // catch and returns dt as built so far. Users with equal counts keep their
                    // order of first appearance. A TopFileUser of zero or less yields no rows.
                    var updatedTopUsers = (from row in originalTable.AsEnumerable()
                                           group row by row.Field<string>("User Name").ToLower() into grp
                                           orderby grp.Count() descending
                                           select new { UserName = grp.Key, ActivityHits = grp.Count() })
                                      .Take(TopFileUser);

                    foreach (var accessedTime in updatedTopUsers)
                    {
                        try
                        {
                            DataRow rows = dt.NewRow();
                            rows["User Name"] = accessedTime.UserName;

                            //Get count of each action
                            var selectedData = from aggregatedRow in originalTable.AsEnumerable()
                                               where aggregatedRow.Field<string>("User Name").ToLower() == accessedTime.UserName
                                               group aggregatedRow by aggregatedRow.Field<string>("Operations").ToLower() into grouped
                                               orderby grouped.Count() descending
                                               select new { Operation = grouped.Key, topHits = grouped.Count() };

                            foreach (var topCount in selectedData)
                            {
                                // The category is compared case-sensitively against the lowercased
                                // operation key. A selected category matches only if it is stored
                                // in lower case.
                                var eventDisplayName = from category in selectedEvents.Cast<SelectedCategories>()
                                                       where category.Category == topCount.Operation
                                                       select category.EventDisplayName;

                                // get Display Name from Selected categories for each selected operation
                                if (eventDisplayName.ToList().Count > 0)
                                {
                                    if (!dt.Columns.Contains(eventDisplayName.ToList()[0]))
                                    {
                                        dt.Columns.Add(eventDisplayName.ToList()[0]);
                                    }

                                    // If several selected events share a category, the first
                                    // display name is used. Operations with no matching selected
                                    // event get no column but still count toward the total. For
                                    // example, 3 "fileaccessed" rows, 2 "filemodified" rows and 1
                                    // unmatched row give 3, 2 and a total of 6.
                                    rows[eventDisplayName.ToList()[0]] = topCount.topHits;

                                }
                            }

                            if (!dt.Columns.Contains("Total File Activity count"))
                            {
                                dt.Columns.Add("Total File Activity count");
                            }
                            rows["Total File Activity count"] = accessedTime.ActivityHits;

                            dt.Rows.Add(rows);
                            // AcceptChanges marks each added row as unchanged, so the returned
                            // table holds no pending row states.
                            dt.AcceptChanges();
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                        }
                    }
                }

                // AggregatedDate is read from "CurrentDate" in the last input row. On an empty
                // input, Rows[-1] throws; the exception is logged and dt is still returned with
                // its rows.
                AggregatedDate = originalTable.Rows[originalTable.Rows.Count-1]["CurrentDate"].ToString();

                #endregion

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
            return dt;
        }

        /// <summary>
        /// Produces one row per distinct "User Name", each holding the user's row count and the
        /// operation and date from that user's row with the latest "Last Accessed Date". Output
        /// values are read from the source row by position, so column 1 must hold the operation and
        /// column 2 the date.
        /// </summary>
        private DataTable Sortedoperation(DataTable orginalTable)
        {
            string methodName = "Sortedoperation";
            DataTable dt = new DataTable();
            try
            {
                #region Column Binding

                dt.Columns.Add("User Name", typeof(string));
                dt.Columns.Add("Activity Count", typeof(string));
                dt.Columns.Add("Last Activity Date", typeof(DateTime));
                dt.Columns.Add("Last Operation", typeof(string));

                // Counts rows per user, sorted by user name. The Count integer is stored as text
                // because "Activity Count" is a string column.
                var count = from rawdata in orginalTable.AsEnumerable()
                            group rawdata by rawdata.Field<string>("User Name") into grp
                            orderby grp.Key
                            select new
                            {
                                UserName = grp.Key,
                                Count = grp.Count(),
                            };
                // For each user, keeps the row with the greatest "Last Accessed Date". A DBNull
                // date makes Field<DateTime> throw; the exception is logged, and an empty or
                // partial dt is returned.
                var selectquery = from student in orginalTable.AsEnumerable()
                                  group student by student.Field<string>("User Name") into group1
                                  select new
                                  {
                                      Operation = group1.Key,
                                      fields = group1.OrderByDescending(x => x.Field<string>("Operations")).FirstOrDefault(),
                                      Students = group1.OrderByDescending(x => x.Field<DateTime>("Last Accessed Date")).FirstOrDefault()
                                  };
                // Rows are emitted in order of column 0 of each latest row. Each one is paired
                // with its count by comparing that column 0 to the grouped user name, so column 0
                // must be the "User Name" value or no row is added.
                foreach (var n in selectquery.OrderBy(group => group.Students[0]))

                {

                    {

                        foreach (var m in count)
                        {
                            if (Object.Equals(n.Students[0], m.UserName))
                            {
                                dt.Rows.Add(m.UserName, m.Count,
                                              n.Students[2], n.Students[1]
                                      );

                            }
                        }



                    }

                }
                #endregion
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
            return dt;
        }
        /// <summary>
        /// Builds a "last activity" summary. It is grouped by "SiteURL" for the two report names
        /// checked below, and by "Last Accessed User" otherwise. Values are copied from the source
        /// row by position, so the source column order decides which output column each value lands
        /// in. Failures are logged under the label "Sortedoperation".
        /// </summary>
        private DataTable SortedListvist(DataTable orginalTable)
        {
            string methodName = "Sortedoperation";
            DataTable dt = new DataTable();
            try
            {
                #region Column Binding

                if (SelectedNameReportName == "AuditsiteAdministrationSP6" || SelectedNameReportName == "AuditsiteAdministration7")
                {
                    dt.Columns.Add("Site URL", typeof(string));
                    dt.Columns.Add("Activity Count", typeof(string));
                    dt.Columns.Add("Last Visited File", typeof(string));
                    dt.Columns.Add("Last Operation", typeof(string));
                    dt.Columns.Add("Last Accessed User", typeof(string));
                    dt.Columns.Add("Last Activity Date", typeof(DateTime));

                    // Counts rows per site URL. The count is stored as text in the string
                    // "Activity Count" column.
                    var count = from rawdata in orginalTable.AsEnumerable()
                                group rawdata by rawdata.Field<string>("SiteURL") into grp
                                orderby grp.Key
                                select new
                                {
                                    UserName = grp.Key,
                                    Count = grp.Count(),
                                };
                    // Keeps each site's row with the latest "Last Activity Date". A DBNull date
                    // throws, and the exception is caught and logged.
                    var selectquery = from student in orginalTable.AsEnumerable()
                                      group student by student.Field<string>("SiteURL") into group1
                                      select new
                                      {
                                          Site = group1.Key,
                                          fields = group1.OrderByDescending(x => x.Field<string>("Last Accessed User")),
                                          field2 = group1.OrderByDescending(x => x.Field<string>("Operations")).FirstOrDefault(),
                                          Students = group1.OrderByDescending(x => x.Field<DateTime>("Last Activity Date")).FirstOrDefault()

                                      };
                    // A latest row matches its count only when its column 0 equals the SiteURL
                    // key. Columns 1 to 4 of that row then fill "Last Visited File", "Last
                    // Operation", "Last Accessed User" and "Last Activity Date", in that order.
                    foreach (var n in selectquery.OrderBy(group => group.Students[0]))

                    {

                        {

                            foreach (var m in count)
                            {
                                if (Object.Equals(n.Students[0], m.UserName))
                                {
                                    dt.Rows.Add(n.Students[0], m.Count, n.Students[1], n.Students[2],
                                  n.Students[3], n.Students[4]

                                   );

                                }
                            }




                        }

                    }

                }
                else
                {

                    dt.Columns.Add("Last Visited Site", typeof(string));
                    dt.Columns.Add("Last Visited File", typeof(string));
                    dt.Columns.Add("Last Operation", typeof(string));
                    dt.Columns.Add("Last Accessed User", typeof(string));
                    dt.Columns.Add("Activity Count", typeof(string));
                    dt.Columns.Add("Last Activity Date", typeof(DateTime));

                    // Counts rows per "Last Accessed User". A user with 3 rows gets "3" in
                    // "Activity Count".
                    var count = from rawdata in orginalTable.AsEnumerable()
                                group rawdata by rawdata.Field<string>("Last Accessed User") into grp
                                orderby grp.Key
                                select new
                                {
                                    UserName = grp.Key,
                                    Count = grp.Count(),
                                };
                    // For each user, picks the row with the latest "Last Activity Date". That row
                    // supplies the site, file, operation and date in the output.
                    var selectquery = from student in orginalTable.AsEnumerable()
                                      group student by student.Field<string>("Last Accessed User") into group1
                                      select new
                                      {
                                          User = group1.Key,
                                          fields = group1.OrderByDescending(x => x.Field<string>("Operations")).FirstOrDefault(),
                                          Students = group1.OrderByDescending(x => x.Field<DateTime>("Last Activity Date")).FirstOrDefault()

                                      };

                    // Output is ordered by column 0 of each latest row. The match with the count
                    // requires column 3 of that row to equal the user key. For example, user "u"
                    // with 3 rows, whose latest row is on site S, gives S, that row's file and
                    // operation, "u", "3" and its column-4 date.
                    foreach (var n in selectquery.OrderBy(group => group.Students[0]))

                    {

                        {

                            foreach (var m in count)
                            {
                                if (Object.Equals(n.Students[3], m.UserName))
                                {
                                    dt.Rows.Add(n.Students[0], n.Students[1], n.Students[2],
                                        m.UserName, m.Count,
                                    n.Students[4]

                                     );

                                }
                            }




                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
            return dt;
        }


    }
}
