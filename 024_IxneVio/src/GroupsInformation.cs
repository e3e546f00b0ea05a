using System;

namespace IxneVio
{
    /// <summary>
    /// One group of a group picker's list, read from the columns of the groups table.
    /// </summary>
    public class GroupsInformation
    {
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
        public string Alias { get; set; }
        public string Identity { get; set; }
        public string GroupsType { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
