// Stand-in for the Microsoft Graph SDK (v4 style): maps the tenant folder's users.json, groups.json and
// roles.json (keys named as the Exchange Online / MSOnline cmdlets name them, stubs/README.md) to the
// Graph objects and back.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TenantStandIn;

namespace Microsoft.Graph
{
    internal static class TenantDirectory
    {
        /// <summary>Graph user property → users.json key, for the plain text properties.</summary>
        static readonly Dictionary<string, string> UserKeys = new Dictionary<string, string>
        {
            { "DisplayName", "DisplayName" }, { "GivenName", "FirstName" }, { "Surname", "LastName" },
            { "UserPrincipalName", "UserPrincipalName" }, { "JobTitle", "Title" },
            { "Department", "Department" }, { "OfficeLocation", "Office" }, { "City", "City" },
            { "State", "StateOrProvince" }, { "Country", "CountryOrRegion" }, { "MobilePhone", "MobilePhone" },
            { "UsageLocation", "UsageLocation" }, { "StreetAddress", "StreetAddress" }, { "PostalCode", "PostalCode" },
        };

        internal static ServiceException NotFound(string id)
        {
            return new ServiceException(new Error { Code = "Request_ResourceNotFound", Message = "Resource '" + id + "' does not exist or one of its queried reference-property objects are not present." });
        }

        internal static ServiceException BadRequest(string message)
        {
            return new ServiceException(new Error { Code = "Request_BadRequest", Message = message });
        }

        static DateTimeOffset? Date(JToken value)
        {
            return value == null || value.Type == JTokenType.Null ? (DateTimeOffset?)null : DateTimeOffset.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static User ToUser(JObject item)
        {
            var user = new User
            {
                Id = DirectoryData.UserId(item),
                Mail = (string)item["WindowsEmailAddress"] ?? (string)item["PrimarySmtpAddress"],
                AccountEnabled = !((bool?)item["AccountDisabled"] ?? false),
                AssignedLicenses = DirectoryData.Licenses(item).Select(l => new AssignedLicense { SkuId = l.Key }).ToList(),
            };
            foreach (var pair in UserKeys)
                typeof(User).GetProperty(pair.Key).SetValue(user, (string)item[pair.Value]);
            return user;
        }

        /// <summary>Writes the properties a caller set on a user (the ones not null) into its users.json entry.</summary>
        internal static void Patch(JObject item, User user)
        {
            foreach (var pair in UserKeys)
            {
                object value = typeof(User).GetProperty(pair.Key).GetValue(user);
                if (value != null) item[pair.Value] = (string)value;
            }
            if (user.Mail != null) item["WindowsEmailAddress"] = user.Mail;
            if (user.AccountEnabled != null) item["AccountDisabled"] = !user.AccountEnabled.Value;
        }

        internal static Group ToGroup(JObject item)
        {
            return new Group
            {
                Id = DirectoryData.GroupId(item),
                DisplayName = (string)item["DisplayName"] ?? (string)item["Name"],
                Mail = (string)item["PrimarySmtpAddress"],
                MailNickname = (string)item["Alias"],
                MailEnabled = DirectoryData.IsMailEnabled(item),
                SecurityEnabled = DirectoryData.IsSecurityEnabled(item),
                GroupTypes = DirectoryData.IsUnified(item) ? new List<string> { "Unified" } : new List<string>(),
                Visibility = (string)item["AccessType"],
                CreatedDateTime = Date(item["WhenCreated"]),
                // A group never renewed carries its creation time, as in the service.
                RenewedDateTime = Date(item["RenewedDateTime"] ?? item["WhenCreated"]),
            };
        }

        internal static DirectoryRole ToRole(JObject item)
        {
            return new DirectoryRole
            {
                Id = DirectoryData.RoleId(item),
                DisplayName = (string)item["Name"],
            };
        }

        /// <summary>A member (user or group) as the Graph object of its kind.</summary>
        internal static DirectoryObject ToDirectoryObject(JObject item, JArray users)
        {
            return DirectoryData.IsUser(item, users) ? (DirectoryObject)ToUser(item) : ToGroup(item);
        }

        internal static JObject FindUser(JArray users, string id)
        {
            JObject item = TenantFolder.Find(users, id, DirectoryData.UserKeys);
            if (item == null) throw NotFound(id);
            return item;
        }

        internal static JObject FindGroup(JArray groups, string id)
        {
            JObject item = TenantFolder.Find(groups, id, DirectoryData.GroupKeys);
            if (item == null) throw NotFound(id);
            return item;
        }

        internal static JObject FindRole(JArray roles, string id)
        {
            JObject item = TenantFolder.Find(roles, id, DirectoryData.RoleKeys);
            if (item == null) throw NotFound(id);
            return item;
        }
    }
}
