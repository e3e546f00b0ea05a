namespace DirectoryModels
{
    /// <summary>
    /// One row of group-membership data, combining a group, one of its members and a member to be
    /// added.
    /// </summary>
    internal class GroupRecord
    {
        /// <summary>
        /// Contains Attributes of Group
        /// </summary>
        public string GroupObjectId { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// Typed as object, unlike the other fields, so the mail value may be any type.
        /// </summary>
        public object GroupMail { get; set; }

        /// <summary>
        /// Contains Attributes of Group Member
        /// </summary>
        public string GroupMemberId { get; set; }
        public string GroupMemberName { get; set; }

        /// <summary>
        /// Contains Attributes of Member need to be added in the Group.
        /// </summary>
        public string MemberIdToAdd { get; set; }
        public string EmailIdToAdd { get; set; }

    }
}
