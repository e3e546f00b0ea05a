namespace IxneVio.UserControls
{
    /// <summary>
    /// One user and the permission level chosen for a mailbox folder; Tag is "name | level".
    /// </summary>
    public class ListViewPermission
    {
        public string Tag { get; set; }
        public string MBName { get; set; }
        public string MBPermissionLevel { get; set; }
        /// <summary>
        /// The rights chosen one by one for a None or Custom level ("ReadItems", "CreateItems", ...).
        /// </summary>
        public System.Collections.Generic.List<string> SelectedPermissions { get; set; }
    }

    /// <summary>
    /// One mailbox folder: its path, display name and folder id.
    /// </summary>
    public class collectionofolderandid
    {
        public string Folderpath { get; set; }
        public string Folder { get; set; }
        public string Folderid { get; set; }
    }
}
