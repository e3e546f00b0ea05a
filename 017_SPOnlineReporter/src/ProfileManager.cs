using System.Net;

namespace SPOnlineReporter
{
    /// <summary>
    /// The stored sign-in profiles as 017 and the task runners read them: the profiles of
    /// LicenseManager.ProfileManager, with the credential handed back as the NetworkCredential
    /// that the callers take the password from.
    /// </summary>
    public class ProfileManager : LicenseManager.ProfileManager
    {
        public new NetworkCredential GetNetworkCredential(string profileName)
        {
            return (NetworkCredential)base.GetNetworkCredential(profileName);
        }
    }
}
