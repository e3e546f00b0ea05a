// Stand-in for the Azure AD Graph client (Microsoft.Azure.ActiveDirectory.GraphClient): the client, its
// user and group sets, and the directory objects the project reads and changes. They work on the local
// tenant folder's users.json, groups.json and tenant.json (licence SKUs), keys named as the Exchange
// Online / MSOnline cmdlets name them (TenantStandIn, stubs/README.md): queries read the files, adds,
// updates and licence assignments write them. The token getter is not asked: the folder stands for the
// signed-in service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.ActiveDirectory.GraphClient.Extensions;
using Newtonsoft.Json.Linq;
using TenantStandIn;

namespace Microsoft.Azure.ActiveDirectory.GraphClient
{
    public class ActiveDirectoryClient
    {
        public ActiveDirectoryClient(Uri serviceRoot, Func<Task<string>> accessTokenGetter)
        {
        }

        public IUserCollection Users { get { return new UserCollection(); } }
        public IGroupCollection Groups { get { return new GroupCollection(); } }
    }

    public interface IUserCollection
    {
        Task<IPagedCollection<IUser>> ExecuteAsync();
        Task AddUserAsync(IUser user, bool deferSaveChanges = false);
    }

    public interface IGroupCollection
    {
        Task<IPagedCollection<IGroup>> ExecuteAsync();
        IGroupFetcher GetByObjectId(string objectId);
    }

    public interface IGroupFetcher
    {
        IDirectoryObjectCollection Members { get; }
    }

    public interface IDirectoryObjectCollection
    {
        Task<IPagedCollection<IDirectoryObject>> ExecuteAsync();
    }

    internal class UserCollection : IUserCollection
    {
        public Task<IPagedCollection<IUser>> ExecuteAsync()
        {
            return PagedCollection<IUser>.ExecuteAsync(() => TenantFolder.Load("users").Cast<JObject>().Select(u => (IUser)User.From(u)).ToList());
        }

        /// <summary>Creates the user in users.json; fails as the service does when its UserPrincipalName is taken or a required property is missing.</summary>
        public Task AddUserAsync(IUser user, bool deferSaveChanges = false)
        {
            return Task.Run(() =>
            {
                var added = (User)user;
                if (string.IsNullOrEmpty(user.UserPrincipalName) || string.IsNullOrEmpty(user.DisplayName) || string.IsNullOrEmpty(added.MailNickname)
                    || user.AccountEnabled == null || user.PasswordProfile == null || string.IsNullOrEmpty(user.PasswordProfile.Password))
                    throw new InvalidOperationException("Request_BadRequest: A value is required for userPrincipalName, displayName, mailNickname, accountEnabled and passwordProfile.");
                JArray users = TenantFolder.Load("users");
                if (TenantFolder.Find(users, user.UserPrincipalName, "UserPrincipalName") != null)
                    throw new InvalidOperationException("Request_BadRequest: Another object with the same value for property userPrincipalName already exists.");
                var item = new JObject
                {
                    ["ExternalDirectoryObjectId"] = Guid.NewGuid().ToString(),
                    ["Name"] = added.MailNickname,
                    ["RecipientTypeDetails"] = "User",
                    ["WhenCreated"] = DateTime.UtcNow.ToString("o"),
                };
                added.WriteTo(item);
                users.Add(item);
                TenantFolder.Save("users", users);
                added.ObjectId = (string)item["ExternalDirectoryObjectId"];
            });
        }
    }

    internal class GroupCollection : IGroupCollection
    {
        public Task<IPagedCollection<IGroup>> ExecuteAsync()
        {
            return PagedCollection<IGroup>.ExecuteAsync(() => TenantFolder.Load("groups").Cast<JObject>().Select(g => (IGroup)Group.From(g)).ToList());
        }

        public IGroupFetcher GetByObjectId(string objectId)
        {
            return new GroupFetcher(objectId);
        }
    }

    internal class GroupFetcher : IGroupFetcher
    {
        readonly string objectId;

        internal GroupFetcher(string objectId)
        {
            this.objectId = objectId;
        }

        public IDirectoryObjectCollection Members { get { return new DirectoryObjectCollection(objectId); } }
    }

    /// <summary>The members of one group: users and groups of its Members list.</summary>
    internal class DirectoryObjectCollection : IDirectoryObjectCollection
    {
        readonly string groupId;

        internal DirectoryObjectCollection(string groupId)
        {
            this.groupId = groupId;
        }

        public Task<IPagedCollection<IDirectoryObject>> ExecuteAsync()
        {
            return PagedCollection<IDirectoryObject>.ExecuteAsync(() =>
            {
                JArray users = TenantFolder.Load("users"), groups = TenantFolder.Load("groups");
                JObject group = TenantFolder.Find(groups, groupId, DirectoryData.GroupKeys);
                if (group == null) throw User.NotFound(groupId);
                return DirectoryData.Members(group, users, groups)
                    .Select(m => DirectoryData.IsUser(m, users) ? (IDirectoryObject)User.From(m) : Group.From(m)).ToList();
            });
        }
    }

    public interface IDirectoryObject
    {
        string ObjectId { get; }
    }

    public class DirectoryObject : IDirectoryObject
    {
        public string ObjectId { get; set; }
    }

    public class AssignedLicense
    {
        public AssignedLicense()
        {
            DisabledPlans = new List<Guid>();
        }

        public IList<Guid> DisabledPlans { get; set; }
        public Guid? SkuId { get; set; }
    }

    public class PasswordProfile
    {
        public bool? ForceChangePasswordNextLogin { get; set; }
        public string Password { get; set; }
    }

    public interface IUser : IDirectoryObject
    {
        bool? AccountEnabled { get; set; }
        IList<AssignedLicense> AssignedLicenses { get; }
        string City { get; set; }
        string Country { get; set; }
        string Department { get; set; }
        string DisplayName { get; set; }
        string GivenName { get; set; }
        string JobTitle { get; set; }
        string Mail { get; set; }
        PasswordProfile PasswordProfile { get; set; }
        string State { get; set; }
        string Surname { get; set; }
        string UsageLocation { get; set; }
        string UserPrincipalName { get; set; }
        string UserType { get; set; }
        Task UpdateAsync(bool deferSaveChanges = false);
        Task<IUser> AssignLicenseAsync(IList<AssignedLicense> addLicenses, IList<Guid> removeLicenses);
    }

    public class User : DirectoryObject, IUser
    {
        /// <summary>User property → users.json key, for the plain text properties.</summary>
        static readonly Dictionary<string, string> Keys = new Dictionary<string, string>
        {
            { "City", "City" }, { "Country", "CountryOrRegion" }, { "Department", "Department" },
            { "DisplayName", "DisplayName" }, { "GivenName", "FirstName" }, { "JobTitle", "Title" },
            { "MailNickname", "Alias" }, { "Mobile", "MobilePhone" }, { "PhysicalDeliveryOfficeName", "Office" },
            { "PostalCode", "PostalCode" }, { "State", "StateOrProvince" }, { "StreetAddress", "StreetAddress" },
            { "Surname", "LastName" }, { "TelephoneNumber", "Phone" }, { "UsageLocation", "UsageLocation" },
            { "UserPrincipalName", "UserPrincipalName" }, { "UserType", "UserType" },
        };

        public User()
        {
            AssignedLicenses = new List<AssignedLicense>();
        }

        public bool? AccountEnabled { get; set; }
        public IList<AssignedLicense> AssignedLicenses { get; private set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Department { get; set; }
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string JobTitle { get; set; }
        public string Mail { get; set; }
        public string MailNickname { get; set; }
        public string Mobile { get; set; }
        public PasswordProfile PasswordProfile { get; set; }
        public string PhysicalDeliveryOfficeName { get; set; }
        public string PostalCode { get; set; }
        public string State { get; set; }
        public string StreetAddress { get; set; }
        public string Surname { get; set; }
        public string TelephoneNumber { get; set; }
        public string UsageLocation { get; set; }
        public string UserPrincipalName { get; set; }
        public string UserType { get; set; }

        internal static InvalidOperationException NotFound(string id)
        {
            return new InvalidOperationException("Request_ResourceNotFound: Resource '" + id + "' does not exist or one of its queried reference-property objects are not present.");
        }

        internal static User From(JObject item)
        {
            var user = new User
            {
                ObjectId = DirectoryData.UserId(item),
                Mail = (string)item["WindowsEmailAddress"] ?? (string)item["PrimarySmtpAddress"],
                AccountEnabled = !((bool?)item["AccountDisabled"] ?? false),
            };
            foreach (var pair in Keys)
                typeof(User).GetProperty(pair.Key).SetValue(user, (string)item[pair.Value]);
            foreach (var license in DirectoryData.Licenses(item))
                user.AssignedLicenses.Add(new AssignedLicense { SkuId = license.Key, DisabledPlans = license.Value });
            return user;
        }

        /// <summary>Writes the properties that are set (not null) into a users.json entry.</summary>
        internal void WriteTo(JObject item)
        {
            foreach (var pair in Keys)
            {
                object value = typeof(User).GetProperty(pair.Key).GetValue(this);
                if (value != null) item[pair.Value] = (string)value;
            }
            if (Mail != null) item["WindowsEmailAddress"] = Mail;
            if (AccountEnabled != null) item["AccountDisabled"] = !AccountEnabled.Value;
            if (PasswordProfile != null && PasswordProfile.Password != null)
                item["LastPasswordChangeTimestamp"] = DateTime.UtcNow.ToString("o");
        }

        /// <summary>The users.json entry of this user; a user not read from the directory (no ObjectId) or no longer there fails.</summary>
        JObject Entry(JArray users)
        {
            if (ObjectId == null)
                throw new InvalidOperationException("The context is not currently tracking the entity.");
            JObject item = TenantFolder.Find(users, ObjectId, "ExternalDirectoryObjectId", "UserPrincipalName");
            if (item == null) throw NotFound(ObjectId);
            return item;
        }

        public Task UpdateAsync(bool deferSaveChanges = false)
        {
            return Task.Run(() =>
            {
                JArray users = TenantFolder.Load("users");
                WriteTo(Entry(users));
                TenantFolder.Save("users", users);
            });
        }

        /// <summary>Adds the licences (SKU and disabled plans) and removes the SKUs given, in one change; the user's AssignedLicenses then shows the result.</summary>
        public Task<IUser> AssignLicenseAsync(IList<AssignedLicense> addLicenses, IList<Guid> removeLicenses)
        {
            return Task.Run(() =>
            {
                JArray users = TenantFolder.Load("users");
                JObject item = Entry(users);
                var add = (addLicenses ?? new List<AssignedLicense>()).Select(l =>
                {
                    if (l.SkuId == null) throw new InvalidOperationException("Request_BadRequest: Invalid value specified for property 'skuId' of resource 'AssignedLicense'.");
                    return new KeyValuePair<Guid, IEnumerable<Guid>>(l.SkuId.Value, l.DisabledPlans);
                }).ToList();
                try
                {
                    DirectoryData.AssignLicenses(item, users, add, removeLicenses);
                }
                catch (InvalidOperationException ex)
                {
                    throw new InvalidOperationException("Request_BadRequest: " + ex.Message, ex);
                }
                TenantFolder.Save("users", users);
                AssignedLicenses.Clear();
                foreach (var license in DirectoryData.Licenses(item))
                    AssignedLicenses.Add(new AssignedLicense { SkuId = license.Key, DisabledPlans = license.Value });
                return (IUser)this;
            });
        }
    }

    public interface IGroup : IDirectoryObject
    {
        string DisplayName { get; set; }
        string Mail { get; set; }
    }

    public class Group : DirectoryObject, IGroup
    {
        public string DisplayName { get; set; }
        public string Mail { get; set; }

        internal static Group From(JObject item)
        {
            return new Group
            {
                ObjectId = DirectoryData.GroupId(item),
                DisplayName = (string)item["DisplayName"] ?? (string)item["Name"],
                Mail = (string)item["PrimarySmtpAddress"],
            };
        }
    }
}
