namespace MailboxPermission
{
    /// <summary>
    /// An entry of the user and role lists that PgMBUserMailbox, PgManageGroupMembers and
    /// PgManageAdminRoleMembers keep; those lists are only created, never filled.
    /// </summary>
    public class listItem
    {
    }
}
