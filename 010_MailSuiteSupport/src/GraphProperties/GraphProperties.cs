/*
 * These types are the shapes that Newtonsoft.Json fills from Microsoft Graph JSON replies. Each
 * RootObject type holds one page: the value list of item bags, plus nextPage, which carries the
 * link to the next page. Most fields are strings, so numbers and booleans arrive as text. Fields
 * that may hold nested JSON objects or arrays are typed as Object or List<Object>, and they keep
 * the JObject, JArray or JValue that Newtonsoft builds for them.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MailSuite.Support.GraphProperties
{
    public class GroupPropertyBag
    {
        /// <summary>
        /// Graph ids are GUID-like text, so they stay as strings and are compared as text.
        /// </summary>
        public string id { get; set; }

        public string deletedDateTime { get; set; }
        public string classification { get; set; }
        public string createdDateTime { get; set; }
        public string description { get; set; }
        public string displayName { get; set; }
        /// <summary>
        /// Each element is a JValue wrapping a string such as a group type name. An empty JSON
        /// array gives an empty list, and an absent key leaves the property null.
        /// </summary>
        public List<Object> groupTypes { get; set; }
        public List<Object> resourceProvisioningOptions { get; set; }
        public string mail { get; set; }
        public string mailEnabled { get; set; }
        public string mailNickname { get; set; }
        public string renewedDateTime { get; set; }
        public string securityEnabled { get; set; }
        public string visibility { get; set; }
    }

    public class GroupRootObject
    {
        public List<GroupPropertyBag> value { get; set; }

        [JsonProperty("@odata.nextLink")]
        public string nextPage { get; set; }
    }
    public class ChannelPropertyBag
    {
        public string displayName { get; set; }
        public string email { get; set; }
        public string membershipType { get; set; }
    }
    public class ChannelRootObject
    {
        public List<ChannelPropertyBag> value { get; set; }

        [JsonProperty("@odata.nextLink")]
        public string nextPage { get; set; }
    }

    public class EventPropertyBag
    {
        /// <summary>
        /// Unlike the other bags, the event id is typed Object, so it binds whatever JSON form
        /// arrives. Readers should convert it rather than cast it to string.
        /// </summary>
        public Object id { get; set; }
        public string createdDateTime { get; set; }
        public string lastModifiedDateTime { get; set; }
        public List<Object> categories { get; set; }
        /// <summary>
        /// A JSON number is turned into its text here, so a reply holding 15 yields "15". Callers
        /// must parse it back before doing arithmetic.
        /// </summary>
        public string reminderMinutesBeforeStart { get; set; }
        public string isReminderOn { get; set; }
        public string subject { get; set; }
        public string importance { get; set; }
        public string sensitivity { get; set; }
        /// <summary>
        /// List fields bind only when the JSON holds an array; single JSON objects are typed as object.
        /// </summary>
        public Object start { get; set; }
        public Object end { get; set; }
        public Object location { get; set; }
        public List<Object> recurrence { get; set; }
        public List<Object> attendees { get; set; }
        public Object organizer { get; set; }
    }
    public class EventRootObject
    {
        public List<EventPropertyBag> value { get; set; }

        [JsonProperty("@odata.nextLink")]
        public string nextPage { get; set; }
    }

    public class RootObject
    {
        /// <summary>
        /// This is the page type for user lists; its items are the PropertyBag user records.
        /// </summary>
        public List<PropertyBag> value { get; set; }

        [JsonProperty("@odata.nextLink")]
        public string nextPage { get; set; }
    }

    /// <summary>
    /// Graph user fields kept as text, as the other bags keep theirs; the licence and plan arrays
    /// are untyped objects, so callers cast each element.
    /// </summary>
    public class PropertyBag
    {
        public string id { get; set; }
        /// <summary>
        /// A JSON boolean becomes text through the string conversion, so true reads as "True", not
        /// "true". Compare it case-insensitively.
        /// </summary>
        public string accountEnabled { get; set; }
        /// <summary>
        /// Each element is a JObject, so fields such as skuId are read by indexer from that object.
        /// </summary>
        public List<Object> assignedLicenses { get; set; }
        public List<Object> assignedPlans { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string createdDateTime { get; set; }
        public string deletedDateTime { get; set; }
        public string department { get; set; }
        public string displayName { get; set; }
        public string givenName { get; set; }
        public string jobTitle { get; set; }
        public string mail { get; set; }
        public string mobilePhone { get; set; }
        public string officeLocation { get; set; }
        public string postalCode { get; set; }
        public string state { get; set; }
        public string streetAddress { get; set; }
        public string surname { get; set; }
        public string usageLocation { get; set; }
        public string userPrincipalName { get; set; }
        public string userType { get; set; }
    }

    public class RolePropertyBag
    {
        public string id { get; set; }
        public string name { get; set; }
    }


    public class RoleRootObject
    {
        public List<RolePropertyBag> value { get; set; }

        [JsonProperty("@odata.nextLink")]
        public string nextPage { get; set; }
    }

    /// <summary>
    /// One assignment of a privileged role; the user is named by id only.
    /// </summary>
    public class RoleMemberPropertyBag
    {
        /// <summary>
        /// Only the user's id is kept. Showing a name means a separate lookup against the user bags
        /// by id.
        /// </summary>
        public string userId { get; set; }
    }

    public class RoleMemberRootObject
    {
        public List<RoleMemberPropertyBag> value { get; set; }

        [JsonProperty("@odata.nextLink")]
        public string nextPage { get; set; }
    }


    /// <summary>
    /// One flat row mixes SKU-level fields with the fields of one service plan. A SKU with three
    /// plans therefore fills three rows that share the same skuId.
    /// </summary>
    public class LicensePropertyBag
    {
        public string capabilityStatus { get; set; }
        public string consumedUnits { get; set; }
        public string id { get; set; }
        public string skuId { get; set; }
        public string skuPartNumber { get; set; }
        public string appliesTo { get; set; }
        /// <summary>
        /// No JsonProperty attributes appear here, so Newtonsoft matches JSON keys to these names.
        /// When there is no exact match, it falls back to a case-insensitive match.
        /// </summary>
        public string PrepaidUnitsEnabled { get; set; }
        public string PrepaidUnitsSuspended { get; set; }
        public string PrepaidUnitsWarning { get; set; }
        public string servicePlanId { get; set; }
        public string servicePlanName { get; set; }
        public string provisioningStatus { get; set; }
        public string serviceappliesTo { get; set; }
    }
    /// <summary>
    /// One subscribed licence pack (subscribedSkus of Graph), without its service plans; the
    /// plans are listed as LicensePropertyBag entries.
    /// </summary>
    public class SubscribedSkus
    {
        public string capabilityStatus { get; set; }
        public string consumedUnits { get; set; }
        public string id { get; set; }
        public string skuId { get; set; }
        public string skuPartNumber { get; set; }
        public string appliesTo { get; set; }
        public string PrepaidUnitsEnabled { get; set; }
        public string PrepaidUnitsSuspended { get; set; }
        public string PrepaidUnitsWarning { get; set; }
    }
    public class MailboxProperties
    {
        /// <summary>
        /// This nested class is reached as MailboxProperties.MailboxUsagePropertyBag. Every field
        /// is Object, so counts and sizes keep whatever JSON type the source gives them.
        /// </summary>
        public class MailboxUsagePropertyBag
        {
            public Object DisplayName { get; set; }
            public Object UserPrincipalName { get; set; }
            public Object CreatedDate { get; set; }
            public Object LastActivityDate { get; set; }
            public Object ItemCount { get; set; }
            public Object StorageUsed { get; set; }
            public Object SessionIndex { get; set; }
            public Object CurrentDate { get; set; }
        }

    }
}
