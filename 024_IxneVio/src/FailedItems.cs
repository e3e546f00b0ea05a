/*
 * Holds six independently settable string values describing one item, with no validation or
 * behavior.
 */
namespace IxneVio
{
    public class FailedItems
    {
        public string FolderName
        {
            get; set;
        }

        public string FolderPath
        {
            get; set;
        }

        /// <summary>
        /// Nothing enforces uniqueness or format here, and unassigned properties stay null.
        /// </summary>
        public string ItemId
        {
            get; set;
        }

        public string Subject
        {
            get; set;
        }

        public string ItemClass
        {
            get; set;
        }

        public string MailboxName
        {
            get; set;
        }
    }
}
