/*
 * Holds one recipient's SMTP address, display name, distinguished name, alias and identity as
 * strings.
 */
namespace AuditTaskRunner
{
    public class RecipientDetails
    {
        public string smtpAddress { get; set; }
        public string displayName { get; set; }
        public string distinguishedname { get; set; }
        public string alias { get; set; }
        public string identity { get; set; }
    }
}
