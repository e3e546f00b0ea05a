// Stand-in for the SharePoint user profile service client (namespace UserProfileService) that 019's OneDrive
// export calls: the profiles are the tenant's users, as PeopleManager (beside this file) reads them.
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;

namespace UserProfileService
{
    public class PeopleManager
    {
        private readonly ClientRuntimeContext context;

        public PeopleManager(ClientRuntimeContext context) { this.context = context; }

        public UserProfile GetMyProperties()
        {
            SharePointOnlineCredentials credentials = context.Credentials as SharePointOnlineCredentials;
            return GetPropertiesFor(credentials == null ? null : credentials.UserName);
        }

        public UserProfile GetPropertiesFor(string accountName)
        {
            return new UserProfile(context, accountName);
        }

        public UserProfile GetPropertiesFor(User user)
        {
            return GetPropertiesFor(user.LoginName);
        }

        public PropertyData GetUserProfilePropertyFor(string accountName, string propertyName)
        {
            JToken value = Microsoft.SharePoint.Client.UserProfiles.PeopleManager.Profile(context, accountName)[propertyName];
            return new PropertyData { Name = propertyName, Value = value == null ? null : value.ToString() };
        }
    }

    public class UserProfile : ClientObject
    {
        internal UserProfile(ClientRuntimeContext context, string accountName)
            : base(context, () => Microsoft.SharePoint.Client.UserProfiles.PeopleManager.Profile(context, accountName)) { }

        public void Load() { Context.Load(this); }

        public string AccountName { get { return Str("AccountName"); } }
        public string DisplayName { get { return Str("DisplayName"); } }
        public string Email { get { return Str("Email"); } }
    }

    public class PropertyData
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
