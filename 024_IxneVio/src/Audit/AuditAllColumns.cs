/*
 * Flattens one audit record, given as a JSON object, into a RowData row and adds it to a shared
 * concurrent bag. Fetch copies a few fixed fields (Id, UserId, Operation, Workload, CreationTime)
 * straight into RowData. It stamps the row with today's date, the caller's date range and a result
 * index. Every other recognised key is folded into one multi-line EventDetails text of "Key:value"
 * lines in a fixed order, and two numeric codes, LogonType and UserType, are turned into phrases
 * on the way. Any exception drops the row and logs the partial text and the error messages
 * instead, so the bag can end up with fewer rows than records passed in.
 */
#region Using
using MailSuite.Support;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using static Pelvera.Office.Application.Logging.ErrorLog;
#endregion

namespace IxneVio.Audit
{
    /// <summary>
    /// One instance can be reused for many records, because Fetch keeps no per-record state in
    /// fields apart from overwriting Workload.
    /// </summary>
    public class AuditAllColumns
    {
        #region Properties

        /// <summary>
        /// Among these auto-properties, Fetch writes only Workload; it fills RowData rather than
        /// these members.
        /// </summary>
        public string Id { get; set; }

        public string UserId { get; set; }

        public string Operation { get; set; }

        public string Workload { get; set; }

        public string CreationTime { get; set; }

        public string ResultStatus { get; set; }

        public string SiteUrl { get; set; }

        public string SourceFileName { get; set; }

        public bool ExternalAccess { get; set; }

        public string DestinationRelativeUrl { get; set; }

        public string SourceFileExtension { get; set; }

        public string DestinationFileExtension { get; set; }

        public string TargetUserOrGroupType { get; set; }

        public ICollection ModifiedPropertiesSharepoint { get; set; }

        public ICollection ModifiedPropertiesExchange { get; set; }

        public string LogonUserDisplayName { get; set; }

        public ICollection ExtendedProperties { get; set; }

        public JValue Actor { get; set; }

        public string ApplicationId { get; set; }

        #endregion

        DataTable virtualData = new DataTable();

        /// <summary>
        /// Reads auditValues, builds a RowData and adds it to temptable only if every step
        /// succeeds. count is stored as the row's ResultIndex so rows can be matched to their
        /// record even though the bag is unordered. fromdate and todate are only joined into a
        /// label, not parsed.
        /// </summary>
        public void Fetch(JObject auditValues, ref ConcurrentBag<RowData> temptable, int count, string fromdate, string todate)
        {
            // Declared outside the try so the catch block can log whatever text had been built
            // before the failure.
            String extendedPropertiesData = string.Empty;
            try
            {
                RowData rowdata = new RowData();
                // SelectToken returns null for a missing key, so a record without Id, UserId,
                // Operation or Workload throws here; the catch then logs it and no row is added.
                rowdata.Identity = auditValues.SelectToken("Id").ToString();
                rowdata.UserId = auditValues.SelectToken("UserId").ToString();
                // TrimEnd removes every trailing dot, so "FileAccessed.." becomes "FileAccessed";
                // dots inside the name are kept.
                rowdata.Operations = auditValues.SelectToken("Operation").ToString().TrimEnd('.');
                rowdata.Workload = auditValues.SelectToken("Workload").ToString();
                // Uses the local machine clock and the current culture's short date format, so the
                // text differs between machines with different regional settings.
                var currentdate = DateTime.Now.Date.ToShortDateString();
                rowdata.CurrentDate = currentdate;
                // The two bounds are joined with "To" and no spaces, so fromdate "A" and todate
                // "B" give "AToB".
                rowdata.CollectedDate = fromdate + "To" + todate;
                // The explicit JToken-to-DateTime conversion throws if CreationTime is missing or
                // cannot be read as a date, which sends the record to the catch block.
                var datedetails = (DateTime)auditValues.SelectToken("CreationTime");
                rowdata.CreationDate = datedetails;
                rowdata.ResultIndex = count;
                // Records the last processed record's workload on this instance, separate from the
                // value placed in the row.
                Workload = auditValues.SelectToken("Workload").ToString();
                // Runs first and assigns rather than appends, so its lines always open
                // EventDetails. Each element contributes "Name:Value" plus a newline;
                // [{"Name":"A","Value":"1"}] yields "A:1" and a line break, and a missing Name or
                // Value leaves that side empty.
                if (auditValues.SelectToken("ExtendedProperties") is JArray)
                {
                    var eventsarray = (JArray)auditValues.SelectToken("ExtendedProperties");
                    string tempextendedPropertiesData = string.Empty;
                    foreach (var e in eventsarray)
                    {
                        var userid = e["Name"];
                        var objectid = e["Value"];
                        tempextendedPropertiesData = tempextendedPropertiesData + userid + ":" + objectid + System.Environment.NewLine;
                    }
                    extendedPropertiesData = tempextendedPropertiesData;
                }

                // Same Name/Value shape as ExtendedProperties, appended after it; iterating the
                // token directly works because a JArray enumerates its elements.
                if (auditValues.SelectToken("Parameters") is JArray)
                {
                    var eventsarray = auditValues.SelectToken("Parameters");
                    string tempextendedPropertiesData = string.Empty;
                    foreach (var e in eventsarray)
                    {
                        var userid = e["Name"];
                        var objectid = e["Value"];
                        tempextendedPropertiesData = tempextendedPropertiesData + userid + ":" + objectid + System.Environment.NewLine;
                    }
                    extendedPropertiesData = extendedPropertiesData + tempextendedPropertiesData;
                }

                // Actor entries use the keys "ID" and "Type" instead of Name and Value, so an
                // element {"ID":"x","Type":0} becomes "x:0". The lookup is case-sensitive.
                if (auditValues.SelectToken("Actor") is JArray)
                {
                    var eventsarray = (JArray)auditValues.SelectToken("Actor");
                    string tempextendedPropertiesData = string.Empty;
                    foreach (var e in eventsarray)
                    {
                        var userid = e["ID"];
                        var objectid = e["Type"];
                        tempextendedPropertiesData = tempextendedPropertiesData + userid + ":" + objectid + System.Environment.NewLine;
                    }
                    extendedPropertiesData = extendedPropertiesData + tempextendedPropertiesData;
                }

                // From here on, each section ends its line with an explicit "\r\n", whereas the
                // array sections above use Environment.NewLine. A key whose JSON value is null
                // still passes the check, because SelectToken then returns a null-typed token
                // rather than C# null, and the line is written with an empty value.
                if (auditValues.SelectToken("ClientInfoString") != null)
                {
                    var withssolinmass = auditValues.SelectToken("ClientInfoString").ToString();
                    extendedPropertiesData = extendedPropertiesData + "CleientInfo:" + withssolinmass + "\r\n";
                }

                // Written as the token's text, so a JSON boolean appears as "True" or "False"
                // here.
                if (auditValues.SelectToken("ExternalAccess") != null)
                {
                    var witassolin = auditValues.SelectToken("ExternalAccess").ToString();
                    extendedPropertiesData = extendedPropertiesData + "ExternalAccess:" + witassolin + "\r\n";
                }

                // Maps the codes 0 to 4 and 6 to phrases; any other value, such as "5", is written
                // unchanged. For example "2" produces "LogonType:a delegate".
                if (auditValues.SelectToken("LogonType") != null)
                {
                    var logtype = auditValues.SelectToken("LogonType").ToString();
                    // Compares the token's string form, so the mapping matches whether the code
                    // arrives as a JSON number or a numeric string.
                    if (logtype == "0")
                    {
                        logtype = "a mailbox owner";
                    }
                    else if (logtype == "1")
                    {
                        logtype = "an administrator";
                    }
                    else if (logtype == "2")
                    {
                        logtype = "a delegate";
                    }
                    else if (logtype == "3")
                    {
                        logtype = "the transport service in the Microsoft datacenter";
                    }
                    else if (logtype == "4")
                    {
                        // This phrase ends with ". ", so the written line carries a trailing dot
                        // and space before the line break.
                        logtype = "a service account in the Microsoft datacenter. ";
                    }
                    else if (logtype == "6")
                    {
                        logtype = "a delegated administrator";
                    }
                    // Appended for every present LogonType, whether or not it was mapped.
                    extendedPropertiesData = extendedPropertiesData + "LogonType:" + logtype + "\r\n";
                }

                // The three identifier sections below copy their values verbatim with their own
                // labels.
                if (auditValues.SelectToken("LogonUserSid") != null)
                {
                    var logonusersid = auditValues.SelectToken("LogonUserSid").ToString();
                    extendedPropertiesData = extendedPropertiesData + "LogonUserSid:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("MailboxGuid") != null)
                {
                    var logonusersid = auditValues.SelectToken("MailboxGuid").ToString();
                    extendedPropertiesData = extendedPropertiesData + "MailboxGuid:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("MailboxOwnerSid") != null)
                {
                    var logonusersid = auditValues.SelectToken("MailboxOwnerSid").ToString();
                    extendedPropertiesData = extendedPropertiesData + "MailboxOwnerSid:" + logonusersid + "\r\n";
                }

                // The "is JObject" test adds nothing to the presence test, so the line is written
                // whenever UserKey exists. An object value is rendered by ToString as indented
                // JSON, which puts extra line breaks inside EventDetails. The same holds for every
                // section written in this form below.
                if (auditValues.SelectToken("UserKey") is JObject || auditValues.SelectToken("UserKey") != null)
                {
                    var logonusersid = auditValues.SelectToken("UserKey").ToString();
                    extendedPropertiesData = extendedPropertiesData + "UserKey:" + logonusersid + "\r\n";
                }

                // ResultStatus reaches the row only as a line of EventDetails; RowData gets no
                // separate field for it here.
                if (auditValues.SelectToken("ResultStatus") is JObject || auditValues.SelectToken("ResultStatus") != null)
                {
                    var logonusersid = auditValues.SelectToken("ResultStatus").ToString();
                    extendedPropertiesData = extendedPropertiesData + "ResultStatus:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("ApplicationId") is JObject || auditValues.SelectToken("ApplicationId") != null)
                {
                    var logonusersid = auditValues.SelectToken("ApplicationId").ToString();
                    extendedPropertiesData = extendedPropertiesData + "ApplicationId:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("ObjectId") is JObject || auditValues.SelectToken("ObjectId") != null)
                {
                    var logonusersid = auditValues.SelectToken("ObjectId").ToString();
                    extendedPropertiesData = extendedPropertiesData + "ObjectId:" + logonusersid + "\r\n";
                }

                // The order of these sections fixes the order of lines in EventDetails, so
                // inserting a new key changes the text layout that readers of the row see.
                if (auditValues.SelectToken("CorrelationId") != null)
                {
                    var logonusersid = auditValues.SelectToken("CorrelationId").ToString();
                    extendedPropertiesData = extendedPropertiesData + "CorrelationId:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("CustomUniqueId") is JObject || auditValues.SelectToken("CustomUniqueId") != null)
                {
                    var logonusersid = auditValues.SelectToken("CustomUniqueId").ToString();
                    extendedPropertiesData = extendedPropertiesData + "CustomUniqueId:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("ItemType") is JObject || auditValues.SelectToken("ItemType") != null)
                {
                    var logonusersid = auditValues.SelectToken("ItemType").ToString();
                    extendedPropertiesData = extendedPropertiesData + "ItemType:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("ListItemId") is JObject || auditValues.SelectToken("ListItemId") != null)
                {
                    var logonusersid = auditValues.SelectToken("ListItemId").ToString();
                    extendedPropertiesData = extendedPropertiesData + "ListItemId:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("Site") is JObject || auditValues.SelectToken("Site") != null)
                {
                    var logonusersid = auditValues.SelectToken("Site").ToString();
                    extendedPropertiesData = extendedPropertiesData + "Site:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("UserAgent") is JObject || auditValues.SelectToken("UserAgent") != null)
                {
                    var logonusersid = auditValues.SelectToken("UserAgent").ToString();
                    extendedPropertiesData = extendedPropertiesData + "UserAgent:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("WebId") is JObject || auditValues.SelectToken("WebId") != null)
                {
                    var logonusersid = auditValues.SelectToken("WebId").ToString();
                    extendedPropertiesData = extendedPropertiesData + "WebId:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("SiteUrl") is JObject || auditValues.SelectToken("SiteUrl") != null)
                {
                    var logonusersid = auditValues.SelectToken("SiteUrl").ToString();
                    extendedPropertiesData = extendedPropertiesData + "SiteUrl:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("TargetUserOrGroupName") is JObject || auditValues.SelectToken("TargetUserOrGroupName") != null)
                {
                    var logonusersid = auditValues.SelectToken("TargetUserOrGroupName").ToString();
                    extendedPropertiesData = extendedPropertiesData + "TargetUserOrGroupName:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("ListId") is JObject || auditValues.SelectToken("ListId") != null)
                {
                    var logonusersid = auditValues.SelectToken("ListId").ToString();
                    extendedPropertiesData = extendedPropertiesData + "ListId:" + logonusersid + "\r\n";
                }

                // Plain presence checks like this one behave the same as the combined checks
                // above, because both reduce to the key being present.
                if (auditValues.SelectToken("ListItemUniqueId") != null)
                {
                    var logonusersid = auditValues.SelectToken("ListItemUniqueId").ToString();
                    extendedPropertiesData = extendedPropertiesData + "ListItemUniqueId:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("ClientIp") != null)
                {
                    var logonusersid = auditValues.SelectToken("ClientIp").ToString();
                    extendedPropertiesData = extendedPropertiesData + "ClientIp:" + logonusersid + "\r\n";
                }

                // The operands are swapped compared with the sections above, but the result is the
                // same presence test.
                if (auditValues.SelectToken("ApplicationDisplayName") != null || auditValues.SelectToken("ApplicationDisplayName") is JObject)
                {
                    var logonusersid = auditValues.SelectToken("ApplicationDisplayName").ToString();
                    extendedPropertiesData = extendedPropertiesData + "ApplicationDisplayName:" + logonusersid + "\r\n";
                }

                // ModifiedProperties is usually structured, so ToString puts its whole JSON text
                // after the label, over several lines if it is an object or array.
                if (auditValues.SelectToken("ModifiedProperties") != null || auditValues.SelectToken("ModifiedProperties") is JObject)
                {
                    var logonusersid = auditValues.SelectToken("ModifiedProperties").ToString();
                    extendedPropertiesData = extendedPropertiesData + "ModifiedProperties:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("UniqueSharingId") != null)
                {
                    var logonusersid = auditValues.SelectToken("UniqueSharingId").ToString();
                    extendedPropertiesData = extendedPropertiesData + "UniqueSharingId:" + logonusersid + "\r\n";
                }

                // The local variable below is named UserId and shadows the property of that name,
                // so this section changes neither the UserId property nor rowdata.UserId.
                if (auditValues.SelectToken("UserType") is JObject || auditValues.SelectToken("UserType") != null)
                {
                    // Codes 0 and 2 to 6 become descriptions; "1" and any other value stay as the
                    // raw code. For example "5" gives "UserType:An application".
                    var UserId = auditValues.SelectToken("UserType").ToString();
                    if (UserId == "0")
                    {
                        UserId = "A regular user";
                    }
                    else if (UserId == "2")
                    {
                        UserId = "An administrator in your Office 365 organization";
                    }
                    else if (UserId == "3")
                    {
                        UserId = "A Microsoft datacenter administrator or datacenter system account";
                    }
                    else if (UserId == "4")
                    {
                        UserId = "A system account";
                    }
                    else if (UserId == "5")
                    {
                        UserId = "An application";
                    }
                    else if (UserId == "6")
                    {
                        UserId = "A service principal";
                    }
                    // Appended for any present UserType, mapped or not.
                    extendedPropertiesData = extendedPropertiesData + "UserType:" + UserId + "\r\n";
                }

                // The alert-related sections that follow (EventSource through Status) each copy a
                // single value under its own label.
                if (auditValues.SelectToken("EventSource") is JObject || auditValues.SelectToken("EventSource") != null)
                {
                    var logonusersid = auditValues.SelectToken("EventSource").ToString();
                    extendedPropertiesData = extendedPropertiesData + "EventSource:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("AlertEntityId") is JObject || auditValues.SelectToken("AlertEntityId") != null)
                {
                    var logonusersid = auditValues.SelectToken("AlertEntityId").ToString();
                    extendedPropertiesData = extendedPropertiesData + "AlertEntityId:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("AlertId") is JObject || auditValues.SelectToken("AlertId") != null)
                {
                    var logonusersid = auditValues.SelectToken("AlertId").ToString();
                    extendedPropertiesData = extendedPropertiesData + "AlertId:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("Category") is JObject || auditValues.SelectToken("Category") != null)
                {
                    var logonusersid = auditValues.SelectToken("Category").ToString();
                    extendedPropertiesData = extendedPropertiesData + "Category:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("Comments") is JObject || auditValues.SelectToken("Comments") != null)
                {
                    var logonusersid = auditValues.SelectToken("Comments").ToString();
                    extendedPropertiesData = extendedPropertiesData + "Comments:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("EntityType") is JObject || auditValues.SelectToken("EntityType") != null)
                {
                    var logonusersid = auditValues.SelectToken("EntityType").ToString();
                    extendedPropertiesData = extendedPropertiesData + "EntityType:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("Name") is JObject || auditValues.SelectToken("Name") != null)
                {
                    var logonusersid = auditValues.SelectToken("Name").ToString();
                    extendedPropertiesData = extendedPropertiesData + "Name:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("PolicyId") is JObject || auditValues.SelectToken("PolicyId") != null)
                {
                    var logonusersid = auditValues.SelectToken("PolicyId").ToString();
                    extendedPropertiesData = extendedPropertiesData + "PolicyId:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("Severity") is JObject || auditValues.SelectToken("Severity") != null)
                {
                    var logonusersid = auditValues.SelectToken("Severity").ToString();
                    extendedPropertiesData = extendedPropertiesData + "Severity:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("Source") is JObject || auditValues.SelectToken("Source") != null)
                {
                    var logonusersid = auditValues.SelectToken("Source").ToString();
                    extendedPropertiesData = extendedPropertiesData + "Source:" + logonusersid + "\r\n";
                }

                if (auditValues.SelectToken("Status") is JObject || auditValues.SelectToken("Status") != null)
                {
                    var logonusersid = auditValues.SelectToken("Status").ToString();
                    extendedPropertiesData = extendedPropertiesData + "Status:" + logonusersid + "\r\n";
                }

                // The children of Data are read with the same Name/Value pattern as the arrays
                // above and appended in order, each followed by Environment.NewLine.
                if (auditValues.SelectToken("Data") is JObject || auditValues.SelectToken("Data") != null)
                {
                    var eventsarray = auditValues.SelectToken("Data");
                    string tempextendedPropertiesData = string.Empty;
                    foreach (var e in eventsarray)
                    {
                        var userid = e["Name"];
                        var objectid = e["Value"];
                        tempextendedPropertiesData = tempextendedPropertiesData + userid + ":" + objectid + System.Environment.NewLine;
                    }
                    extendedPropertiesData = extendedPropertiesData + tempextendedPropertiesData;
                }

                // Last section, so ObjectType always closes EventDetails when present.
                if (auditValues.SelectToken("ObjectType") != null)
                {
                    var witassolin = auditValues.SelectToken("ObjectType").ToString();
                    extendedPropertiesData = extendedPropertiesData + "ObjectType:" + witassolin + "\r\n";
                }

                // Once all sections are done, EventDetails may still be empty if the record
                // carries none of the recognised keys.
                rowdata.EventDetails = extendedPropertiesData;
                // The row becomes visible to other threads only here, after every field is set;
                // ConcurrentBag permits concurrent Add calls from parallel callers.
                temptable.Add(rowdata);
            }
            catch (Exception ex)
            {
                // Logs the EventDetails text built so far, which shows how far the record got
                // before the failure.
                ActiveErrorLogWriter.WriteToLog("AuditAllColumns", "Fetch", extendedPropertiesData);
                ActiveErrorLogWriter.WriteToLog("AuditAllColumns", "Fetch", ex.Message);
                // Adds the inner exception's message when there is one and an empty string
                // otherwise, so callers get three log entries for each failed record.
                ActiveErrorLogWriter.WriteToLog("AuditAllColumns", "Fetch", ex.Message, ex.InnerException != null ? ex.InnerException.Message : "");
            }
        }
    }
}
