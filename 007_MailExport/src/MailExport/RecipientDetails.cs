/*
 * Holds one recipient's SMTP address, display name, distinguished name, alias and identity as
 * plain strings, all null until set.
 */
namespace MailExport
{
    /// <summary>
    /// Store the details of the recipients.
    /// </summary>
    public class RecipientDetails
    {
        public string smtpAddress { get; set; }
        public string displayName { get; set; }
        public string distinguishedname { get; set; }
        public string alias { get; set; }
        public string identity { get; set; }
    }
}
