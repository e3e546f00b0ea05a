// Stand-in for Graph REST (v1.0 and beta): the users, groups, licences, Teams, events, privileged roles
// and reports that the code requests, read from the tenant folder (keys as the Exchange Online / MSOnline
// cmdlets name them, stubs/README.md) and answered in Graph's JSON shape.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json.Linq;
using TenantStandIn;

namespace WebEndpoints
{
    static class Graph
    {
        static readonly string[] ManagerKeys = DirectoryData.UserKeys.Concat(new[] { "DisplayName", "Identity" }).ToArray();

        public static Reply Answer(HttpListenerRequest request)
        {
            string[] path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/').Split('/');
            if (request.HttpMethod != "GET")
                throw new ServiceError(405, "Request_BadRequest", "Only GET is served.");
            if (path.Length < 2 || (path[0] != "v1.0" && path[0] != "beta"))
                throw ServiceError.NotFound(request.Url.AbsolutePath);
            string[] s = path.Skip(1).ToArray();
            string[] low = s.Select(p => p.ToLowerInvariant()).ToArray();
            JArray users = TenantFolder.Load("users"), groups = TenantFolder.Load("groups");
            switch (low[0])
            {
                case "users":
                    if (s.Length == 1) return Page(request, users.Cast<JObject>().Select(User));
                    JObject user = Find(users, s[1], DirectoryData.UserKeys);
                    if (s.Length == 2) return new Reply(User(user));
                    if (s.Length == 3 && low[2] == "manager")
                    {
                        JObject manager = TenantFolder.Find(users, (string)user["Manager"], ManagerKeys);
                        if (manager == null) throw ServiceError.NotFound("manager");
                        return new Reply(User(manager));
                    }
                    if (s.Length == 3 && low[2] == "memberof")
                        return Page(request, groups.Cast<JObject>().Where(g => DirectoryData.HasMember(g, user, users, groups)).Select(g => Typed(Group(g), "group")));
                    break;
                case "groups":
                    if (s.Length == 1 || (s.Length == 2 && s[1] == ""))
                        return Page(request, groups.Cast<JObject>().Select(g => GroupWithMembers(request, g, users, groups)));
                    JObject group = Find(groups, s[1], DirectoryData.GroupKeys);
                    if (s.Length == 3 && (low[2] == "members" || low[2] == "owners"))
                        return Page(request, Linked(group, low[2] == "owners" ? "Owners" : "Members", users, groups));
                    if (s.Length == 3 && low[2] == "assignedlicenses")
                        return new Reply(new JObject { ["value"] = AssignedLicenses(group) });
                    if (s.Length == 3 && low[2] == "events")
                        return Page(request, Events(group));
                    if (s.Length == 4 && low[2] == "events")
                    {
                        JObject found = Events(group).FirstOrDefault(e => (string)e["id"] == s[3]);
                        if (found == null) throw ServiceError.NotFound(s[3]);
                        return new Reply(found);
                    }
                    break;
                case "directory":
                    if (s.Length == 3 && low[1] == "deleteditems" && low[2] == "microsoft.graph.group")
                        return Page(request, TenantFolder.Load("deletedgroups").Cast<JObject>().Select(g => Typed(Group(g), "group")));
                    break;
                case "subscribedskus":
                    if (s.Length == 1) return new Reply(new JObject { ["value"] = new JArray(DirectoryData.Skus().Cast<JObject>().Select(k => Sku(k, users))) });
                    break;
                case "teams":
                    if (s.Length >= 3) return Teams(request, Team(groups, s[1]), s, low, users);
                    break;
                case "privilegedroles":
                    JArray roles = TenantFolder.Load("roles");
                    if (s.Length == 1)
                        return Page(request, roles.Cast<JObject>().Select(r => new JObject { ["id"] = DirectoryData.RoleId(r), ["name"] = r["Name"] }));
                    if (s.Length == 3 && low[2] == "assignments")
                    {
                        JObject role = Find(roles, s[1], DirectoryData.RoleKeys);
                        string roleId = DirectoryData.RoleId(role);
                        return Page(request, DirectoryData.Members(role, users, groups).Where(m => DirectoryData.IsUser(m, users)).Select(m => new JObject
                        {
                            ["id"] = roleId + "_" + DirectoryData.UserId(m), ["roleId"] = roleId, ["userId"] = DirectoryData.UserId(m),
                            ["isElevated"] = !DirectoryData.HasMember(new JObject { ["Members"] = role["EligibleMembers"] }, m, users, groups), ["expirationDateTime"] = null, ["resultMessage"] = null,
                        }));
                    }
                    break;
                case "reports":
                    Match period = Regex.Match(s.Length == 2 ? s[1] : "", @"^getMailboxUsageDetail\(period='D(\d+)'\)$", RegexOptions.IgnoreCase);
                    if (period.Success) return new Reply("text/csv", MailboxUsageDetail(period.Groups[1].Value));
                    break;
            }
            throw ServiceError.NotFound(request.Url.AbsolutePath);
        }

        static Reply Page(HttpListenerRequest request, IEnumerable<JObject> items)
        {
            return new Reply(OData.Page(request, items));
        }

        static JObject Find(JArray items, string id, string[] keys)
        {
            JObject item = TenantFolder.Find(items, id, keys);
            if (item == null) throw ServiceError.NotFound(id);
            return item;
        }

        /// <summary>A date of the folder (a JSON date, or text read as UTC) in Graph's form.</summary>
        static JToken Iso(JToken value)
        {
            if (value == null || value.Type == JTokenType.Null) return null;
            DateTime d = value.Type == JTokenType.Date ? (DateTime)value
                : DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            if (d.Kind == DateTimeKind.Local) d = d.ToUniversalTime();
            return d.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }

        static JObject Typed(JObject item, string type)
        {
            item.AddFirst(new JProperty("@odata.type", "#microsoft.graph." + type));
            return item;
        }

        /// <summary>Folder objects in Graph's case: every property name starts in lower case.</summary>
        static JToken Camel(JToken token)
        {
            var o = token as JObject;
            if (o != null) return new JObject(o.Properties().Select(p => new JProperty(char.ToLowerInvariant(p.Name[0]) + p.Name.Substring(1), Camel(p.Value))));
            var a = token as JArray;
            return a != null ? new JArray(a.Select(Camel)) : token.DeepClone();
        }

        static JObject User(JObject u)
        {
            return new JObject
            {
                ["id"] = DirectoryData.UserId(u),
                ["accountEnabled"] = !((bool?)u["AccountDisabled"] ?? false),
                ["assignedLicenses"] = AssignedLicenses(u),
                ["assignedPlans"] = new JArray(AssignedPlans(u)),
                ["city"] = u["City"], ["country"] = u["CountryOrRegion"],
                ["createdDateTime"] = Iso(u["WhenCreated"]), ["deletedDateTime"] = Iso(u["WhenSoftDeleted"]),
                ["department"] = u["Department"], ["displayName"] = u["DisplayName"],
                ["givenName"] = u["FirstName"], ["jobTitle"] = u["Title"],
                ["mail"] = u["WindowsEmailAddress"] ?? u["PrimarySmtpAddress"], ["mobilePhone"] = u["MobilePhone"],
                ["officeLocation"] = u["Office"], ["postalCode"] = u["PostalCode"],
                ["state"] = u["StateOrProvince"], ["streetAddress"] = u["StreetAddress"],
                ["surname"] = u["LastName"], ["usageLocation"] = u["UsageLocation"],
                ["userPrincipalName"] = u["UserPrincipalName"], ["userType"] = u["UserType"] ?? "Member",
            };
        }

        /// <summary>The licences of a user or group (its Licenses list) as {skuId, disabledPlans}.</summary>
        static JArray AssignedLicenses(JObject item)
        {
            return new JArray(DirectoryData.Licenses(item).Select(l => new JObject { ["skuId"] = l.Key.ToString(), ["disabledPlans"] = new JArray(l.Value.Select(p => p.ToString())) }));
        }

        /// <summary>The service plans of a user's licences: Enabled, or Deleted where the licence disables them.</summary>
        static IEnumerable<JObject> AssignedPlans(JObject user)
        {
            foreach (JObject license in (user["Licenses"] as JArray) ?? new JArray())
            {
                JObject sku = DirectoryData.SkuOf(license);
                if (sku == null) continue;
                foreach (JToken plan in (sku["ServiceStatus"] as JArray) ?? new JArray())
                {
                    string name = (string)plan.SelectToken("ServicePlan.ServiceName");
                    JToken own = ((license["ServiceStatus"] as JArray) ?? new JArray()).FirstOrDefault(p => (string)p.SelectToken("ServicePlan.ServiceName") == name);
                    string status = own == null ? "Success" : (string)own["ProvisioningStatus"];
                    yield return new JObject
                    {
                        ["capabilityStatus"] = status == "Success" ? "Enabled" : status == "Disabled" ? "Deleted" : status,
                        ["service"] = plan.SelectToken("ServicePlan.ServiceType"),
                        ["servicePlanId"] = plan.SelectToken("ServicePlan.ServicePlanId"),
                    };
                }
            }
        }

        static JObject Group(JObject g)
        {
            return new JObject
            {
                ["id"] = DirectoryData.GroupId(g),
                ["deletedDateTime"] = Iso(g["WhenSoftDeleted"]),
                ["classification"] = g["Classification"],
                ["createdDateTime"] = Iso(g["WhenCreated"]),
                ["description"] = g["Description"] ?? g["Notes"],
                ["displayName"] = g["DisplayName"] ?? g["Name"],
                ["groupTypes"] = new JArray(DirectoryData.IsUnified(g) ? new[] { "Unified" } : new string[0]),
                ["mail"] = g["PrimarySmtpAddress"],
                ["mailEnabled"] = DirectoryData.IsMailEnabled(g),
                ["mailNickname"] = g["Alias"],
                ["renewedDateTime"] = Iso(g["RenewedDateTime"] ?? g["WhenCreated"]),
                ["resourceProvisioningOptions"] = g["ResourceProvisioningOptions"] ?? new JArray(),
                ["securityEnabled"] = DirectoryData.IsSecurityEnabled(g),
                ["visibility"] = g["AccessType"],
            };
        }

        static JObject GroupWithMembers(HttpListenerRequest request, JObject g, JArray users, JArray groups)
        {
            JObject group = Group(g);
            if (OData.Expands(request, "members")) group["members"] = new JArray(Linked(g, "Members", users, groups));
            return group;
        }

        /// <summary>The users and groups that a group's Members or Owners list names, each as its Graph object.</summary>
        static IEnumerable<JObject> Linked(JObject group, string key, JArray users, JArray groups)
        {
            return DirectoryData.Members(new JObject { ["Members"] = group[key] ?? new JArray() }, users, groups)
                .Select(m => DirectoryData.IsUser(m, users) ? Typed(User(m), "user") : Typed(Group(m), "group"));
        }

        static JObject Sku(JObject sku, JArray users)
        {
            Guid id;
            Guid.TryParse((string)sku["SkuId"], out id);
            string accountSkuId = (string)sku["AccountSkuId"] ?? "";
            return new JObject
            {
                ["id"] = (string)sku["SkuId"],
                ["skuId"] = (string)sku["SkuId"],
                ["skuPartNumber"] = (string)sku["SkuPartNumber"] ?? accountSkuId.Substring(accountSkuId.IndexOf(':') + 1),
                ["appliesTo"] = sku["TargetClass"] ?? "User",
                ["capabilityStatus"] = sku["CapabilityStatus"] ?? "Enabled",
                ["consumedUnits"] = users.Count(u => DirectoryData.Licenses((JObject)u).Any(l => l.Key == id)),
                ["prepaidUnits"] = new JObject { ["enabled"] = sku["ActiveUnits"] ?? 0, ["suspended"] = sku["SuspendedUnits"] ?? 0, ["warning"] = sku["WarningUnits"] ?? 0 },
                ["servicePlans"] = new JArray(((sku["ServiceStatus"] as JArray) ?? new JArray()).Select(p => new JObject
                {
                    ["servicePlanId"] = p.SelectToken("ServicePlan.ServicePlanId"),
                    ["servicePlanName"] = p.SelectToken("ServicePlan.ServiceName"),
                    ["provisioningStatus"] = p["ProvisioningStatus"] ?? "Success",
                    ["appliesTo"] = p.SelectToken("ServicePlan.TargetClass") ?? "User",
                })),
            };
        }

        /// <summary>A group whose ResourceProvisioningOptions hold "Team".</summary>
        static JObject Team(JArray groups, string id)
        {
            JObject group = TenantFolder.Find(groups, id, DirectoryData.GroupKeys);
            if (group == null || !((group["ResourceProvisioningOptions"] as JArray) ?? new JArray()).Any(o => (string)o == "Team"))
                throw ServiceError.NotFound(id);
            return group;
        }

        static Reply Teams(HttpListenerRequest request, JObject team, string[] s, string[] low, JArray users)
        {
            if (s.Length == 3 && low[2] == "installedapps")
                return Page(request, Items(team, "InstalledApps").Select(a => Navigation(request, a, "teamsAppDefinition")));
            if (low[2] != "channels") throw ServiceError.NotFound(request.Url.AbsolutePath);
            if (s.Length == 3) return Page(request, Items(team, "Channels").Select(Channel));
            JObject channel = Items(team, "Channels").FirstOrDefault(c => (string)c["Id"] == s[3]);
            if (channel == null) throw ServiceError.NotFound(s[3]);
            if (s.Length == 5 && low[4] == "tabs")
                return Page(request, Items(channel, "Tabs").Select(t => Navigation(request, t, "teamsApp")));
            if (s.Length == 5 && low[4] == "messages")
                return Page(request, Items(channel, "Messages").Select(m => Message(m, null, users)));
            if (s.Length == 7 && low[4] == "messages" && low[6] == "replies")
            {
                JObject message = Items(channel, "Messages").FirstOrDefault(m => (string)m["Id"] == s[5]);
                if (message == null) throw ServiceError.NotFound(s[5]);
                return Page(request, Items(message, "Replies").Select(r => Message(r, s[5], users)));
            }
            throw ServiceError.NotFound(request.Url.AbsolutePath);
        }

        static IEnumerable<JObject> Items(JObject owner, string key)
        {
            return ((owner[key] as JArray) ?? new JArray()).Cast<JObject>();
        }

        /// <summary>A folder object in Graph's case, its navigation property kept only where $expand names it.</summary>
        static JObject Navigation(HttpListenerRequest request, JObject item, string navigation)
        {
            var o = (JObject)Camel(item);
            if (!OData.Expands(request, navigation)) o.Remove(navigation);
            return o;
        }

        static JObject Channel(JObject c)
        {
            return new JObject
            {
                ["id"] = c["Id"], ["displayName"] = c["DisplayName"], ["description"] = c["Description"],
                ["email"] = c["Email"], ["webUrl"] = c["WebUrl"], ["membershipType"] = c["MembershipType"] ?? "standard",
            };
        }

        /// <summary>A channel message: its sender (From, a user) as Graph's identity set, its attachments as they stand.</summary>
        static JObject Message(JObject m, string replyToId, JArray users)
        {
            JObject from = TenantFolder.Find(users, (string)m["From"], DirectoryData.UserKeys);
            return new JObject
            {
                ["id"] = m["Id"], ["replyToId"] = replyToId, ["messageType"] = "message",
                ["createdDateTime"] = Iso(m["CreatedDateTime"]), ["subject"] = m["Subject"],
                ["body"] = new JObject { ["contentType"] = "html", ["content"] = m["Body"] },
                ["from"] = new JObject
                {
                    ["user"] = new JObject
                    {
                        ["id"] = from == null ? m["From"] : DirectoryData.UserId(from),
                        ["displayName"] = from == null ? m["From"] : from["DisplayName"],
                        ["userIdentityType"] = "aadUser",
                    },
                },
                ["attachments"] = Camel(m["Attachments"] ?? new JArray()),
            };
        }

        /// <summary>The events of a group's calendar: the appointments in its mailbox (mail/&lt;group address&gt;/Calendar), read through the EWS stand-in.</summary>
        static IEnumerable<JObject> Events(JObject group)
        {
            var service = new ExchangeService { Credentials = new WebCredentials((string)group["PrimarySmtpAddress"], "") };
            List<Item> items;
            try
            {
                items = service.FindItems(WellKnownFolderName.Calendar, new ItemView(int.MaxValue)).Items.ToList();
            }
            catch (ServiceResponseException)
            {
                return new JObject[0];
            }
            return items.OfType<Appointment>().OrderBy(a => a.Start).Select(Event).ToList();
        }

        static JObject Event(Appointment a)
        {
            Func<DateTime, JObject> time = d => new JObject { ["dateTime"] = d.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture), ["timeZone"] = "UTC" };
            Func<EmailAddress, JObject> address = e => new JObject { ["name"] = e.Name, ["address"] = e.Address };
            var attendees = new JArray(a.RequiredAttendees.Select(e => new JObject { ["type"] = "required", ["emailAddress"] = address(e) })
                .Concat(a.OptionalAttendees.Select(e => new JObject { ["type"] = "optional", ["emailAddress"] = address(e) })));
            string id = a.Id.UniqueId;
            return new JObject
            {
                ["id"] = id.Substring(id.LastIndexOf('/') + 1).Replace(".eml", ""),
                ["createdDateTime"] = a.DateTimeCreated.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                ["lastModifiedDateTime"] = a.LastModifiedTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                ["categories"] = new JArray(),
                ["reminderMinutesBeforeStart"] = a.ReminderMinutesBeforeStart,
                ["isReminderOn"] = a.IsReminderSet,
                ["subject"] = a.Subject,
                ["importance"] = a.Importance.ToString().ToLowerInvariant(),
                ["sensitivity"] = a.Sensitivity.ToString().ToLowerInvariant(),
                ["isAllDay"] = a.IsAllDayEvent,
                ["start"] = time(a.Start),
                ["end"] = time(a.End),
                ["location"] = new JObject { ["displayName"] = a.Location ?? "" },
                ["recurrence"] = Recurrence(a.Recurrence),
                ["attendees"] = attendees,
                ["organizer"] = new JObject { ["emailAddress"] = a.Organizer == null ? null : address(a.Organizer) },
            };
        }

        /// <summary>An appointment's recurrence as Graph's pattern and range; null when it doesn't recur.</summary>
        static JObject Recurrence(Recurrence r)
        {
            if (r == null) return null;
            var pattern = new JObject { ["type"] = "daily", ["interval"] = 1, ["month"] = 0, ["dayOfMonth"] = 0, ["daysOfWeek"] = new JArray(), ["firstDayOfWeek"] = "sunday", ["index"] = "first" };
            var interval = r as Recurrence.IntervalPattern;
            if (interval != null) pattern["interval"] = interval.Interval;
            var weekly = r as Recurrence.WeeklyPattern;
            var monthly = r as Recurrence.MonthlyPattern;
            var relativeMonthly = r as Recurrence.RelativeMonthlyPattern;
            var yearly = r as Recurrence.YearlyPattern;
            var relativeYearly = r as Recurrence.RelativeYearlyPattern;
            Func<object, string> low = v => v.ToString().ToLowerInvariant();
            if (weekly != null) { pattern["type"] = "weekly"; pattern["daysOfWeek"] = new JArray(weekly.DaysOfTheWeek.Select(d => low(d))); }
            if (monthly != null) { pattern["type"] = "absoluteMonthly"; pattern["dayOfMonth"] = monthly.DayOfMonth; }
            if (relativeMonthly != null)
            {
                pattern["type"] = "relativeMonthly";
                pattern["daysOfWeek"] = new JArray(low(relativeMonthly.DayOfTheWeek));
                pattern["index"] = low(relativeMonthly.DayOfTheWeekIndex);
            }
            if (yearly != null) { pattern["type"] = "absoluteYearly"; pattern["month"] = (int)yearly.Month; pattern["dayOfMonth"] = yearly.DayOfMonth; }
            if (relativeYearly != null)
            {
                pattern["type"] = "relativeYearly";
                pattern["month"] = (int)relativeYearly.Month;
                pattern["daysOfWeek"] = new JArray(low(relativeYearly.DayOfTheWeek));
                pattern["index"] = low(relativeYearly.DayOfTheWeekIndex);
            }
            return new JObject
            {
                ["pattern"] = pattern,
                ["range"] = new JObject
                {
                    ["type"] = r.EndDate.HasValue ? "endDate" : r.NumberOfOccurrences.HasValue ? "numbered" : "noEnd",
                    ["startDate"] = r.StartDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    ["endDate"] = (r.EndDate ?? DateTime.MinValue).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    ["recurrenceTimeZone"] = "UTC",
                    ["numberOfOccurrences"] = r.NumberOfOccurrences ?? 0,
                },
            };
        }

        /// <summary>
        /// The mailbox usage report as the service sends it: CSV, a header line, then one line per mailbox of
        /// mailboxes.json, with its Statistics (ItemCount, TotalItemSize, LastLogonTime) and quotas.
        /// </summary>
        static string MailboxUsageDetail(string days)
        {
            var csv = new StringBuilder("Report Refresh Date,User Principal Name,Display Name,Is Deleted,Deleted Date,Created Date,Last Activity Date,Item Count,"
                + "Storage Used (Byte),Issue Warning Quota (Byte),Prohibit Send Quota (Byte),Prohibit Send/Receive Quota (Byte),Report Period\r\n");
            Func<JToken, string> date = v => v == null || v.Type == JTokenType.Null ? "" : ((string)Iso(v)).Substring(0, 10);
            foreach (JObject m in TenantFolder.Load("mailboxes"))
            {
                JToken stats = m["Statistics"] ?? new JObject();
                string[] fields =
                {
                    DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    (string)m["UserPrincipalName"] ?? (string)m["PrimarySmtpAddress"], (string)m["DisplayName"],
                    ((bool?)m["IsInactiveMailbox"] ?? false) ? "True" : "False", "",
                    date(m["WhenCreated"]), date(stats["LastLogonTime"]), ((long?)stats["ItemCount"] ?? 0).ToString(CultureInfo.InvariantCulture),
                    Bytes(stats["TotalItemSize"]) ?? "0", Bytes(m["IssueWarningQuota"]), Bytes(m["ProhibitSendQuota"]), Bytes(m["ProhibitSendReceiveQuota"]), days,
                };
                csv.Append(string.Join(",", fields.Select(f => f != null && f.Contains(",") ? "\"" + f + "\"" : f))).Append("\r\n");
            }
            return csv.ToString();
        }

        /// <summary>A size as Exchange shows it ("1.5 MB (1,572,864 bytes)") or a number, in bytes; null when unlimited or absent.</summary>
        static string Bytes(JToken size)
        {
            if (size == null || size.Type == JTokenType.Null) return null;
            if (size.Type == JTokenType.Integer) return size.ToString();
            Match m = Regex.Match((string)size, @"\(([\d,]+) bytes\)|^(\d+)$");
            return m.Success ? (m.Groups[1].Value + m.Groups[2].Value).Replace(",", "") : null;
        }
    }
}
