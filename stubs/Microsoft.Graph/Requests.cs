// Stand-in for the Microsoft Graph SDK (v4 style): GraphServiceClient with the request builders, requests
// and collection pages the project calls. Gets read the tenant folder's users.json, groups.json and
// roles.json; adds, updates and deletes write them back (TenantStandIn, stubs/README.md). Collections come
// in pages of 100, linked by NextPageRequest, as the service pages them; an unknown id fails with a
// ServiceException (Request_ResourceNotFound).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TenantStandIn;

namespace Microsoft.Graph
{
    public class GraphServiceClient
    {
        public GraphServiceClient(IAuthenticationProvider authenticationProvider)
            : this("https://graph.microsoft.com/v1.0", authenticationProvider)
        {
        }

        public GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider)
        {
        }

        public GraphServiceUsersCollectionRequestBuilder Users { get { return new GraphServiceUsersCollectionRequestBuilder(); } }
        public GraphServiceGroupsCollectionRequestBuilder Groups { get { return new GraphServiceGroupsCollectionRequestBuilder(); } }
        public GraphServiceDirectoryRolesCollectionRequestBuilder DirectoryRoles { get { return new GraphServiceDirectoryRolesCollectionRequestBuilder(); } }
    }

    #region pages

    public interface ICollectionPage<T> : IList<T>
    {
        IList<T> CurrentPage { get; }
    }

    public class CollectionPage<T> : List<T>, ICollectionPage<T>
    {
        public IList<T> CurrentPage { get { return this; } }
    }

    /// <summary>A collection read page by page: each request holds the source and the place of its page.</summary>
    public abstract class CollectionRequest<T>
    {
        internal const int PageSize = 100;
        internal Func<List<T>> Source;
        internal int Skip;

        /// <summary>Reads one page into a new page object; the next request, if any items are left, is given to link.</summary>
        internal Task<TPage> Fetch<TPage, TRequest>(Action<TPage, TRequest> link)
            where TPage : CollectionPage<T>, new()
            where TRequest : CollectionRequest<T>, new()
        {
            return Task.Run(() =>
            {
                List<T> all = Source();
                var page = new TPage();
                page.AddRange(all.Skip(Skip).Take(PageSize));
                if (Skip + PageSize < all.Count)
                    link(page, new TRequest { Source = Source, Skip = Skip + PageSize });
                return page;
            });
        }
    }

    public interface IGraphServiceUsersCollectionPage : ICollectionPage<User>
    {
        GraphServiceUsersCollectionRequest NextPageRequest { get; }
    }

    public class GraphServiceUsersCollectionPage : CollectionPage<User>, IGraphServiceUsersCollectionPage
    {
        public GraphServiceUsersCollectionRequest NextPageRequest { get; set; }
    }

    public class GraphServiceUsersCollectionRequest : CollectionRequest<User>
    {
        public async Task<IGraphServiceUsersCollectionPage> GetAsync()
        {
            return await Fetch<GraphServiceUsersCollectionPage, GraphServiceUsersCollectionRequest>((p, r) => p.NextPageRequest = r).ConfigureAwait(false);
        }
    }

    public interface IGraphServiceGroupsCollectionPage : ICollectionPage<Group>
    {
        GraphServiceGroupsCollectionRequest NextPageRequest { get; }
    }

    public class GraphServiceGroupsCollectionPage : CollectionPage<Group>, IGraphServiceGroupsCollectionPage
    {
        public GraphServiceGroupsCollectionRequest NextPageRequest { get; set; }
    }

    public class GraphServiceGroupsCollectionRequest : CollectionRequest<Group>
    {
        public async Task<IGraphServiceGroupsCollectionPage> GetAsync()
        {
            return await Fetch<GraphServiceGroupsCollectionPage, GraphServiceGroupsCollectionRequest>((p, r) => p.NextPageRequest = r).ConfigureAwait(false);
        }
    }

    public interface IGraphServiceDirectoryRolesCollectionPage : ICollectionPage<DirectoryRole>
    {
        GraphServiceDirectoryRolesCollectionRequest NextPageRequest { get; }
    }

    public class GraphServiceDirectoryRolesCollectionPage : CollectionPage<DirectoryRole>, IGraphServiceDirectoryRolesCollectionPage
    {
        public GraphServiceDirectoryRolesCollectionRequest NextPageRequest { get; set; }
    }

    public class GraphServiceDirectoryRolesCollectionRequest : CollectionRequest<DirectoryRole>
    {
        public async Task<IGraphServiceDirectoryRolesCollectionPage> GetAsync()
        {
            return await Fetch<GraphServiceDirectoryRolesCollectionPage, GraphServiceDirectoryRolesCollectionRequest>((p, r) => p.NextPageRequest = r).ConfigureAwait(false);
        }
    }

    public interface IGroupMembersCollectionWithReferencesPage : ICollectionPage<DirectoryObject>
    {
        GroupMembersCollectionWithReferencesRequest NextPageRequest { get; }
    }

    public class GroupMembersCollectionWithReferencesPage : CollectionPage<DirectoryObject>, IGroupMembersCollectionWithReferencesPage
    {
        public GroupMembersCollectionWithReferencesRequest NextPageRequest { get; set; }
    }

    public class GroupMembersCollectionWithReferencesRequest : CollectionRequest<DirectoryObject>
    {
        public async Task<IGroupMembersCollectionWithReferencesPage> GetAsync()
        {
            return await Fetch<GroupMembersCollectionWithReferencesPage, GroupMembersCollectionWithReferencesRequest>((p, r) => p.NextPageRequest = r).ConfigureAwait(false);
        }
    }

    public interface IDirectoryRoleMembersCollectionWithReferencesPage : ICollectionPage<DirectoryObject>
    {
        DirectoryRoleMembersCollectionWithReferencesRequest NextPageRequest { get; }
    }

    public class DirectoryRoleMembersCollectionWithReferencesPage : CollectionPage<DirectoryObject>, IDirectoryRoleMembersCollectionWithReferencesPage
    {
        public DirectoryRoleMembersCollectionWithReferencesRequest NextPageRequest { get; set; }
    }

    public class DirectoryRoleMembersCollectionWithReferencesRequest : CollectionRequest<DirectoryObject>
    {
        public async Task<IDirectoryRoleMembersCollectionWithReferencesPage> GetAsync()
        {
            return await Fetch<DirectoryRoleMembersCollectionWithReferencesPage, DirectoryRoleMembersCollectionWithReferencesRequest>((p, r) => p.NextPageRequest = r).ConfigureAwait(false);
        }
    }

    /// <summary>The ids of the groups an object is a member of (getMemberGroups).</summary>
    public interface IDirectoryObjectGetMemberGroupsCollectionPage : ICollectionPage<string>
    {
        DirectoryObjectGetMemberGroupsRequest NextPageRequest { get; }
    }

    public class DirectoryObjectGetMemberGroupsCollectionPage : CollectionPage<string>, IDirectoryObjectGetMemberGroupsCollectionPage
    {
        public DirectoryObjectGetMemberGroupsRequest NextPageRequest { get; set; }
    }

    #endregion

    #region users

    public class GraphServiceUsersCollectionRequestBuilder
    {
        public UserRequestBuilder this[string id] { get { return new UserRequestBuilder(id); } }

        public GraphServiceUsersCollectionRequest Request()
        {
            return new GraphServiceUsersCollectionRequest { Source = () => TenantFolder.Load("users").Cast<JObject>().Select(TenantDirectory.ToUser).ToList() };
        }
    }

    public class UserRequestBuilder
    {
        readonly string id;

        internal UserRequestBuilder(string id)
        {
            this.id = id;
        }

        public UserRequest Request()
        {
            return new UserRequest(id);
        }

        public DirectoryObjectGetMemberGroupsRequestBuilder GetMemberGroups(bool securityEnabledOnly)
        {
            return new DirectoryObjectGetMemberGroupsRequestBuilder(id, securityEnabledOnly);
        }
    }

    public class UserRequest
    {
        readonly string id;

        internal UserRequest(string id)
        {
            this.id = id;
        }

        public Task<User> GetAsync()
        {
            return Task.Run(() => TenantDirectory.ToUser(TenantDirectory.FindUser(TenantFolder.Load("users"), id)));
        }

        /// <summary>Writes the properties set on user (those not null) to the user this request names.</summary>
        public Task<User> UpdateAsync(User user)
        {
            return Task.Run(() =>
            {
                JArray users = TenantFolder.Load("users");
                JObject item = TenantDirectory.FindUser(users, id);
                TenantDirectory.Patch(item, user);
                TenantFolder.Save("users", users);
                return TenantDirectory.ToUser(item);
            });
        }

        /// <summary>Deletes the user, and takes it out of the groups and roles it was a member of.</summary>
        public Task DeleteAsync()
        {
            return Task.Run(() =>
            {
                JArray users = TenantFolder.Load("users");
                JObject item = TenantDirectory.FindUser(users, id);
                foreach (string kind in new[] { "groups", "roles" })
                {
                    JArray containers = TenantFolder.Load(kind);
                    bool changed = false;
                    foreach (JObject container in containers)
                        while (DirectoryData.RemoveMember(container, item, DirectoryData.UserKeys)) changed = true;
                    if (changed) TenantFolder.Save(kind, containers);
                }
                item.Remove();
                TenantFolder.Save("users", users);
            });
        }
    }

    public class DirectoryObjectGetMemberGroupsRequestBuilder
    {
        readonly string id;
        readonly bool securityEnabledOnly;

        internal DirectoryObjectGetMemberGroupsRequestBuilder(string id, bool securityEnabledOnly)
        {
            this.id = id;
            this.securityEnabledOnly = securityEnabledOnly;
        }

        public DirectoryObjectGetMemberGroupsRequest Request()
        {
            return new DirectoryObjectGetMemberGroupsRequest
            {
                Source = () =>
                {
                    JArray users = TenantFolder.Load("users"), groups = TenantFolder.Load("groups");
                    JObject item = TenantDirectory.FindUser(users, id);
                    return DirectoryData.MemberGroups(item, users, groups)
                        .Select(TenantDirectory.ToGroup)
                        .Where(g => !securityEnabledOnly || g.SecurityEnabled == true)
                        .Select(g => g.Id).ToList();
                }
            };
        }
    }

    public class DirectoryObjectGetMemberGroupsRequest : CollectionRequest<string>
    {
        public async Task<IDirectoryObjectGetMemberGroupsCollectionPage> PostAsync()
        {
            return await Fetch<DirectoryObjectGetMemberGroupsCollectionPage, DirectoryObjectGetMemberGroupsRequest>((p, r) => p.NextPageRequest = r).ConfigureAwait(false);
        }
    }

    #endregion

    #region groups and roles

    public class GraphServiceGroupsCollectionRequestBuilder
    {
        public GroupRequestBuilder this[string id] { get { return new GroupRequestBuilder(id); } }

        public GraphServiceGroupsCollectionRequest Request()
        {
            return new GraphServiceGroupsCollectionRequest { Source = () => TenantFolder.Load("groups").Cast<JObject>().Select(TenantDirectory.ToGroup).ToList() };
        }
    }

    public class GroupRequestBuilder
    {
        readonly string id;

        internal GroupRequestBuilder(string id)
        {
            this.id = id;
        }

        public GroupMembersCollectionWithReferencesRequestBuilder Members { get { return new GroupMembersCollectionWithReferencesRequestBuilder(new Members("groups", id)); } }
    }

    public class GraphServiceDirectoryRolesCollectionRequestBuilder
    {
        public DirectoryRoleRequestBuilder this[string id] { get { return new DirectoryRoleRequestBuilder(id); } }

        public GraphServiceDirectoryRolesCollectionRequest Request()
        {
            return new GraphServiceDirectoryRolesCollectionRequest { Source = () => TenantFolder.Load("roles").Cast<JObject>().Select(TenantDirectory.ToRole).ToList() };
        }
    }

    public class DirectoryRoleRequestBuilder
    {
        readonly string id;

        internal DirectoryRoleRequestBuilder(string id)
        {
            this.id = id;
        }

        public DirectoryRoleMembersCollectionWithReferencesRequestBuilder Members { get { return new DirectoryRoleMembersCollectionWithReferencesRequestBuilder(new Members("roles", id)); } }
    }

    /// <summary>The Members list of one group (groups.json) or role (roles.json).</summary>
    internal class Members
    {
        readonly string kind, id;

        internal Members(string kind, string id)
        {
            this.kind = kind;
            this.id = id;
        }

        JObject Find(JArray containers)
        {
            return kind == "groups" ? TenantDirectory.FindGroup(containers, id) : TenantDirectory.FindRole(containers, id);
        }

        internal List<DirectoryObject> Read()
        {
            JArray users = TenantFolder.Load("users"), groups = TenantFolder.Load("groups");
            JObject container = Find(kind == "groups" ? groups : TenantFolder.Load(kind));
            return DirectoryData.Members(container, users, groups).Select(m => TenantDirectory.ToDirectoryObject(m, users)).ToList();
        }

        JObject Object(string memberId, JArray users, JArray groups)
        {
            JObject item = TenantFolder.Find(users, memberId, DirectoryData.UserKeys) ?? TenantFolder.Find(groups, memberId, DirectoryData.GroupKeys);
            if (item == null) throw TenantDirectory.NotFound(memberId);
            return item;
        }

        internal Task Add(DirectoryObject member)
        {
            return Task.Run(() =>
            {
                JArray users = TenantFolder.Load("users"), groups = TenantFolder.Load("groups");
                JArray containers = kind == "groups" ? groups : TenantFolder.Load(kind);
                JObject container = Find(containers);
                JObject item = Object(member.Id, users, groups);
                if (DirectoryData.HasMember(container, item, users, groups))
                    throw TenantDirectory.BadRequest("One or more added object references already exist for the following modified properties: 'members'.");
                DirectoryData.AddMember(container, item);
                TenantFolder.Save(kind, containers);
            });
        }

        internal Task Remove(string memberId)
        {
            return Task.Run(() =>
            {
                JArray users = TenantFolder.Load("users"), groups = TenantFolder.Load("groups");
                JArray containers = kind == "groups" ? groups : TenantFolder.Load(kind);
                JObject container = Find(containers);
                JObject item = Object(memberId, users, groups);
                if (!DirectoryData.RemoveMember(container, item, DirectoryData.IsUser(item, users) ? DirectoryData.UserKeys : DirectoryData.GroupKeys))
                    throw TenantDirectory.NotFound(memberId);
                TenantFolder.Save(kind, containers);
            });
        }
    }

    public class GroupMembersCollectionWithReferencesRequestBuilder
    {
        readonly Members members;

        internal GroupMembersCollectionWithReferencesRequestBuilder(Members members)
        {
            this.members = members;
        }

        public DirectoryObjectWithReferenceRequestBuilder this[string id] { get { return new DirectoryObjectWithReferenceRequestBuilder(members, id); } }

        public GroupMembersCollectionReferencesRequestBuilder References { get { return new GroupMembersCollectionReferencesRequestBuilder(members); } }

        public GroupMembersCollectionWithReferencesRequest Request()
        {
            return new GroupMembersCollectionWithReferencesRequest { Source = members.Read };
        }
    }

    public class DirectoryRoleMembersCollectionWithReferencesRequestBuilder
    {
        readonly Members members;

        internal DirectoryRoleMembersCollectionWithReferencesRequestBuilder(Members members)
        {
            this.members = members;
        }

        public DirectoryObjectWithReferenceRequestBuilder this[string id] { get { return new DirectoryObjectWithReferenceRequestBuilder(members, id); } }

        public GroupMembersCollectionReferencesRequestBuilder References { get { return new GroupMembersCollectionReferencesRequestBuilder(members); } }

        public DirectoryRoleMembersCollectionWithReferencesRequest Request()
        {
            return new DirectoryRoleMembersCollectionWithReferencesRequest { Source = members.Read };
        }
    }

    public class GroupMembersCollectionReferencesRequestBuilder
    {
        readonly Members members;

        internal GroupMembersCollectionReferencesRequestBuilder(Members members)
        {
            this.members = members;
        }

        public GroupMembersCollectionReferencesRequest Request()
        {
            return new GroupMembersCollectionReferencesRequest(members);
        }
    }

    public class GroupMembersCollectionReferencesRequest
    {
        readonly Members members;

        internal GroupMembersCollectionReferencesRequest(Members members)
        {
            this.members = members;
        }

        /// <summary>Adds the object (found by its Id) to the members; fails when it is one already.</summary>
        public Task AddAsync(DirectoryObject directoryObject)
        {
            return members.Add(directoryObject);
        }
    }

    public class DirectoryObjectWithReferenceRequestBuilder
    {
        readonly Members members;
        readonly string id;

        internal DirectoryObjectWithReferenceRequestBuilder(Members members, string id)
        {
            this.members = members;
            this.id = id;
        }

        public DirectoryObjectReferenceRequestBuilder Reference { get { return new DirectoryObjectReferenceRequestBuilder(members, id); } }
    }

    public class DirectoryObjectReferenceRequestBuilder
    {
        readonly Members members;
        readonly string id;

        internal DirectoryObjectReferenceRequestBuilder(Members members, string id)
        {
            this.members = members;
            this.id = id;
        }

        public DirectoryObjectReferenceRequest Request()
        {
            return new DirectoryObjectReferenceRequest(members, id);
        }
    }

    public class DirectoryObjectReferenceRequest
    {
        readonly Members members;
        readonly string id;

        internal DirectoryObjectReferenceRequest(Members members, string id)
        {
            this.members = members;
            this.id = id;
        }

        /// <summary>Takes the object out of the members; fails when it isn't a direct member.</summary>
        public Task DeleteAsync()
        {
            return members.Remove(id);
        }
    }

    #endregion
}
