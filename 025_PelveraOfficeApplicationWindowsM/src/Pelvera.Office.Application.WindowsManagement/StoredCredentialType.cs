namespace Pelvera.Office.Application.WindowsManagement
{
    /// <summary>The kind of a stored credential (the CRED_TYPE values of the Windows store).</summary>
    public enum StoredCredentialType
    {
        Generic = 1,
        DomainPassword = 2,
        Windows = DomainPassword,
        ActiveDirectory = DomainPassword
    }

    /// <summary>How long a stored credential lives (the CRED_PERSIST values of the Windows store).</summary>
    public enum StoredCredentialPersistence
    {
        Session = 1,
        LocalMachine = 2,
        Enterprise = 3
    }
}
