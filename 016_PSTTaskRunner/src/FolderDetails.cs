/*
 * Plain data holders with settable properties and no logic: one describes a mailbox folder and its
 * item counts, and the other two each pair a mailbox name with a user name.
 */
using System.Windows.Forms;

namespace PSTTaskRunner
{
    public class FolderDetails
    {
        public string FolderId { get; set; }
        public string MailBox { get; set; }
        // an exported folder (StatsFolderDetails.xml)
        public string FolderName { get; set; }
        public string MailboxName { get; set; }
        public string FolderPath { get; set; }
        public int NumberOfItems { get; set; }
        public int NumberOfItemsinFolder { get; set; }
    }

    public class PermissionsAdded
    {
        public string MailBoxName { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// Same two properties as PermissionsAdded, so only the type tells the two apart.
    /// </summary>
    public class FolderMissing
    {
        public string MailBoxName { get; set; }
        public string UserName { get; set; }
    }
}
