/*
 * Carries a notify flag, a display name and an email address as plain settable properties.
 */
namespace MailSuite.Support
{
    public class ListViewProperties
    {
        public ListViewProperties()
        {
        }

        /// <summary>
        /// Sets all three values in one call; the parameterless constructor leaves them at their
        /// defaults.
        /// </summary>
        public ListViewProperties(bool isCheck, string UserName, string EMail)
        {
            isNotify = isCheck;
            DisplayName = UserName;
            EmailAddress = EMail;
        }

        public bool isNotify
        {
            get;

            set;
        }

        public string DisplayName
        {
            get;

            set;
        }

        public string EmailAddress
        {
            get;

            set;
        }
    }
}
