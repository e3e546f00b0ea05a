/*
 * Plain data record pairing a notify flag with a display name and email address, filled by the
 * constructor or by setters.
 */
namespace IxneVio
{
    public class ListViewProperties
    {
        /// <summary>
        /// Leaves isNotify false and both strings null until set.
        /// </summary>
        public ListViewProperties()
        {
        }
        public ListViewProperties(bool isCheck, string UserName, string EMail)
        {
            isNotify = isCheck;
            DisplayName = UserName;
            EmailAddress = EMail;
        }
        public bool isNotify { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
    }
}
