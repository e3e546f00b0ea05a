// Stand-in for the Office 365 Management Activity API (/api/v1.0/{tenant}/activity/feed/…): starting and
// stopping a subscription of a content type (auditsubscriptions.json), listing the content blobs of a
// time window, and reading a blob: the records of auditrecords.json of that content type and hour.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using TenantStandIn;

namespace WebEndpoints
{
    static class ActivityFeed
    {
        static readonly string[] ContentTypes = { "Audit.AzureActiveDirectory", "Audit.Exchange", "Audit.SharePoint", "Audit.General", "DLP.All" };
        static readonly object Gate = new object();

        public static Reply Answer(HttpListenerRequest request)
        {
            Match m = Regex.Match(request.Url.AbsolutePath, "^/api/v1\\.0/([^/]*)/activity/feed/(.+)$", RegexOptions.IgnoreCase);
            if (!m.Success) throw ServiceError.NotFound(request.Url.AbsolutePath);
            string tenant = m.Groups[1].Value, operation = m.Groups[2].Value.ToLowerInvariant();
            bool post = request.HttpMethod == "POST";
            if (post && (operation == "subscriptions/start" || operation == "subscriptions/stop"))
            {
                string type = ContentType(request.QueryString["contentType"]);
                bool start = operation.EndsWith("start");
                lock (Gate)
                {
                    JArray subscriptions = TenantFolder.Load("auditsubscriptions");
                    JObject subscription = TenantFolder.Find(subscriptions, type, "ContentType");
                    if (subscription == null) subscriptions.Add(subscription = new JObject { ["ContentType"] = type });
                    subscription["Status"] = start ? "enabled" : "disabled";
                    TenantFolder.Save("auditsubscriptions", subscriptions);
                }
                return start ? new Reply(new JObject { ["contentType"] = type, ["status"] = "enabled", ["webhook"] = null }) : new Reply("application/json", "");
            }
            if (!post && operation == "subscriptions/content")
                return new Reply(Content(request, tenant, ContentType(request.QueryString["contentType"])));
            if (!post && operation.StartsWith("audit/"))
                return new Reply(Blob(m.Groups[2].Value.Substring("audit/".Length)));
            throw ServiceError.NotFound(request.Url.AbsolutePath);
        }

        static string ContentType(string name)
        {
            string type = ContentTypes.FirstOrDefault(t => string.Equals(t, name, StringComparison.OrdinalIgnoreCase));
            if (type == null) throw ServiceError.BadRequest("Invalid content type: " + name);
            return type;
        }

        /// <summary>The content type of a record: DLP record types, else by its Workload.</summary>
        static string ContentTypeOf(JObject record)
        {
            int recordType = (int?)record["RecordType"] ?? 0;
            if (recordType == 11 || recordType == 13 || recordType == 33) return "DLP.All";
            switch ((string)record["Workload"])
            {
                case "AzureActiveDirectory": return "Audit.AzureActiveDirectory";
                case "Exchange": return "Audit.Exchange";
                case "SharePoint":
                case "OneDrive": return "Audit.SharePoint";
                default: return "Audit.General";
            }
        }

        /// <summary>A time of a record or of the query, in UTC.</summary>
        static DateTime Utc(JToken value)
        {
            DateTime d = value.Type == JTokenType.Date ? (DateTime)value
                : DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            return d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : DateTime.SpecifyKind(d, DateTimeKind.Utc);
        }

        static IEnumerable<JObject> Records(string type)
        {
            return TenantFolder.Load("auditrecords").Cast<JObject>().Where(r => ContentTypeOf(r) == type);
        }

        /// <summary>One blob per hour that holds records of the type within the window (the last 24 hours when none is given).</summary>
        static JArray Content(HttpListenerRequest request, string tenant, string type)
        {
            if ((string)TenantFolder.Find(TenantFolder.Load("auditsubscriptions"), type, "ContentType")?["Status"] != "enabled")
                throw ServiceError.BadRequest("No subscription found for the specified content type: " + type);
            string from = request.QueryString["startTime"], to = request.QueryString["endTime"];
            if ((from == null) != (to == null)) throw ServiceError.BadRequest("Either both start time and end time must be specified, or both omitted.");
            DateTime end = to == null ? DateTime.UtcNow : Utc(to), start = from == null ? end.AddDays(-1) : Utc(from);
            string root = request.Url.GetLeftPart(UriPartial.Authority) + "/api/v1.0/" + tenant + "/activity/feed/audit/";
            var hours = Records(type).Select(r => Utc(r["CreationTime"])).Where(t => t >= start && t <= end)
                .Select(t => new DateTime(t.Year, t.Month, t.Day, t.Hour, 0, 0, DateTimeKind.Utc)).Distinct().OrderBy(h => h);
            return new JArray(hours.Select(h =>
            {
                string id = type + "_" + h.ToString("yyyyMMddHH", CultureInfo.InvariantCulture);
                return new JObject
                {
                    ["contentType"] = type, ["contentId"] = id, ["contentUri"] = root + id,
                    ["contentCreated"] = h.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
                    ["contentExpiration"] = h.AddDays(7).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
                };
            }));
        }

        /// <summary>The records of one blob: its content type and hour, as auditrecords.json holds them.</summary>
        static JArray Blob(string contentId)
        {
            int split = contentId.LastIndexOf('_');
            DateTime hour;
            if (split < 0 || !DateTime.TryParseExact(contentId.Substring(split + 1), "yyyyMMddHH", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out hour))
                throw ServiceError.NotFound(contentId);
            string type = ContentType(contentId.Substring(0, split));
            return new JArray(Records(type).Where(r => Utc(r["CreationTime"]) >= hour && Utc(r["CreationTime"]) < hour.AddHours(1)));
        }
    }
}
