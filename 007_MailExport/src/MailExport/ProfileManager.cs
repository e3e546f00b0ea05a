namespace MailExport
{
    using System;
    using System.Collections.Generic;
    using System.Management.Automation;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Security;
    using static Pelvera.Office.Application.Logging.ErrorLog;
    using Pelvera.Office.Application.WindowsManagement;
    using Pelvera.Office.Application.Text;

    /// <summary>
    /// Represents a class to manage secure credential profiles.
    /// </summary>
    public class ProfileManager
    {
        #region Constants

        /// <summary>
        /// Represents a constant string value to passPhrase.
        /// </summary>
        private const string c_passPhrase = "PASSPHRASE-PLACEHOLDER";

        /// <summary>
        /// InitVector for encryption.
        /// </summary>
        private const string c_initVector = "IV-PLACEHOLDER16";

        /// <summary>
        /// Number of iteration for password hash generation.
        /// </summary>
        private const int c_passwordIterations = 1000;

        /// <summary>
        /// Represents a constant string value for saltValue.
        /// </summary>
        private const string c_saltValue = "SALT-PLACEHOLDER";

        /// <summary>
        /// Represents the number of bits used for keySize.
        /// </summary>
        private const int c_keySize = 256;

        /// <summary>
        /// Represents a constant string for Credential Description.
        /// </summary>
        private const string c_CredentialDescription = "Pelvera Stored Profile";

        #endregion Constants

        #region Methods

        /// <summary>
        /// Get the NetworkCredential for a profile name.
        /// </summary>
        /// <param name="profileName">Profile name of credential to get.</param>
        /// <returns>Retruns the network credential, default credential if not found.</returns>
        public ICredentials GetNetworkCredential(string profileName)
        {
            // Declared outside the try so the finally block can dispose it.
            StoredCredential credential = null;
            // The default result. It is returned unchanged for the MFA marker name, for names that
            // are not profiles, and when loading or decrypting fails.
            ICredentials networkCredentials = CredentialCache.DefaultCredentials;
            // The same literal that AddProfile refuses to save, so this name never maps to a
            // stored profile.
            if (profileName != "Use Multi Factor Authentication")
            {
                string username = null;
                string password = null;
                // Starts as an empty string rather than null, so a user name without a backslash
                // yields a NetworkCredential with an empty domain.
                string domain = "";
                // IsProfileExists also checks the description, so an entry with this name but a
                // different description is ignored and the defaults are returned.
                if (this.IsProfileExists(profileName) == true)
                {
                    try
                    {
                        credential = new StoredCredential(profileName, StoredCredentialType.Generic);
                        credential.Load();
                        // Convert SecureString To string
                        password = Marshal.PtrToStringBSTR(Marshal.SecureStringToBSTR(credential.Password));
                        //Decrypting the password.
                        password = Cryptographer.RijndaelDecrypt(password, ProfileManager.c_passPhrase, ProfileManager.c_saltValue, ProfileManager.c_passwordIterations, ProfileManager.c_initVector, ProfileManager.c_keySize);

                        string userNameWithDomain = credential.UserName;

                        // Splits at the first backslash only. CORP\jsmith gives domain CORP and
                        // user jsmith, while a\b\c gives domain a and user b\c.
                        if (userNameWithDomain.Contains("\\") == true)
                        {
                            domain = userNameWithDomain.Substring(0, userNameWithDomain.IndexOf("\\"));
                            username = userNameWithDomain.Substring(userNameWithDomain.IndexOf("\\") + 1);
                        }
                        else
                        {
                            username = userNameWithDomain;
                        }

                        networkCredentials = new NetworkCredential(username, password, domain);
                    }
                    catch (Exception ex)
                    {
                        // Any failure in loading or decrypting leaves networkCredentials at the
                        // default credentials. The caller can only tell this apart from a missing
                        // profile through the log.
                        ActiveErrorLogWriter.WriteToLog("ProfileManagerBase", "GetNetworkCredential", profileName, ex.Message);
                    }
                    finally
                    {
                        // Disposed on every path, including after an exception.
                        if (credential != null)
                        {
                            credential.Dispose();
                            credential = null;
                        }
                    }
                }
            }
            return networkCredentials;
        }

        /// <summary>
        /// Check if a profile exists.
        /// </summary>
        /// <param name="profileName">Profile name to check.</param>
        /// <returns>Returns true if profile exists otherwise false.</returns>
        public bool IsProfileExists(string profileName)
        {
            // Stays false unless an entry exists and carries the profile description.
            bool result = false;
            // An existence check comes first; only then is the entry loaded so its description can
            // be compared.
            if (StoredCredential.Exists(profileName, StoredCredentialType.Generic) == true)
            {
                StoredCredential credential = null;
                try
                {
                    credential = new StoredCredential(profileName, StoredCredentialType.Generic);
                    credential.Load();

                    // Compared case-insensitively with the invariant culture, so a description
                    // that differs only in letter case still counts as a profile. GetProfiles uses
                    // the same test.
                    result = string.Equals(credential.Description, ProfileManager.c_CredentialDescription, StringComparison.InvariantCultureIgnoreCase);
                }
                catch (Exception ex)
                {
                    // A load failure is logged and reported as not existing.
                    ActiveErrorLogWriter.WriteToLog("ProfileManagerBase", "IsProfileExists", profileName, ex.Message);
                }
                finally
                {
                    if (credential != null)
                    {
                        credential.Dispose();
                        credential = null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get all security credential profile.
        /// </summary>
        /// <returns>Returns credential profile names.</returns>
        public string[] GetProfiles()
        {            
            List<string> profiles = new List<string>();
            try
            {
                // Opened with a "*" filter; each entry it yields is still tested below for generic
                // type and the profile description.
                using (StoredCredentialCache credentialCache = new StoredCredentialCache("*"))
                {
                    foreach (StoredCredential credential in credentialCache)
                    {
                        // Uses the non-short-circuit &, so the description is compared even for
                        // non-generic entries; the result is the same as it would be with &&.
                        if (credential.Type == StoredCredentialType.Generic & string.Equals(credential.Description, ProfileManager.c_CredentialDescription, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // TargetName is the name the entry was saved under, which AddProfile
                            // sets to the user name, so the returned names can be passed straight
                            // to the lookup methods.
                            profiles.Add(credential.TargetName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If enumeration fails partway, the names gathered so far are still returned.
                ActiveErrorLogWriter.WriteToLog("ProfileManagerBase", "GetProfiles", ex.Message);
            }
            // The result is an empty array, never null, when no profiles exist or enumeration
            // fails at once.
            profiles.TrimExcess();
            return profiles.ToArray();
        }

        /// <summary>
        /// Add a new profile.
        /// </summary>
        /// <param name="userName">UserName of the profile to add.</param>
        /// <param name="password">Password of the profile to add.</param>
        /// <returns>Returns true if added otherwise false.</returns>
        public bool AddProfile(string userName, string password)
        {
            SecureString credentialPassword = null;
            StoredCredential credential = null;
            bool result = false;
            // Refuses the MFA marker name and a null or empty user name, returning false without
            // touching the store.
            if ((userName != "Use Multi Factor Authentication") && (!string.IsNullOrEmpty(userName)))
            {
                try
                {
                    // Never overwrites. Any existing generic entry of this name, profile or not,
                    // makes the method return false; UpdateProfile is the path for changing a
                    // password.
                    if (StoredCredential.Exists(userName, StoredCredentialType.Generic) == false)
                    {
                        credentialPassword = new SecureString();
                        //Encrypt the Password before inserting into Secure Store
                        password = Cryptographer.RijndaelEncrypt(password, ProfileManager.c_passPhrase, ProfileManager.c_saltValue, ProfileManager.c_passwordIterations, ProfileManager.c_initVector, ProfileManager.c_keySize);
                        // Copied character by character because SecureString has no constructor
                        // that takes a string. The encrypted text, not the plain password, is what
                        // gets stored.
                        foreach (char c in password)
                        {
                            credentialPassword.AppendChar(c);
                        }
                        // The user name serves as both the entry name and the stored user name.
                        // The description constant is what later makes IsProfileExists and
                        // GetProfiles treat the entry as a profile.
                        credential = new StoredCredential(userName, StoredCredentialType.Generic, userName, credentialPassword, StoredCredentialPersistence.Enterprise, ProfileManager.c_CredentialDescription);
                        credential.Save();
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    result = false;
                    ActiveErrorLogWriter.WriteToLog("ProfileManager", "AddProfile()", ex.Message);
                }
                finally
                {
                    // Both objects are disposed whether saving succeeded or not.
                    if (credential != null)
                    {
                        credential.Dispose();
                        credential = null;
                    }
                    if (credentialPassword != null)
                    {
                        credentialPassword.Dispose();
                        credentialPassword = null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Update password for the profile.
        /// </summary>
        /// <param name="userName">UserName of the profile.</param>
        /// <param name="password">Password of the profile.</param>
        /// <returns>Returns true if password is updated otherwise false.</returns>
        public bool UpdateProfile(string userName, string password)
        {
            SecureString credentialPassword = null;
            StoredCredential credential = null;
            bool result = false;
            // Only entries that pass IsProfileExists, including its description test, can be
            // updated; for any other name the method returns false.
            if (this.IsProfileExists(userName) == true)
            {
                try
                {
                    credential = new StoredCredential(userName, StoredCredentialType.Generic);
                    // Loaded first, so the save carries the loaded user name and description along
                    // with the new password.
                    credential.Load();
                    credentialPassword = new SecureString();
                    //Encrypt the Password before inserting into Secure Store
                    password = Cryptographer.RijndaelEncrypt(password, ProfileManager.c_passPhrase, ProfileManager.c_saltValue, ProfileManager.c_passwordIterations, ProfileManager.c_initVector, ProfileManager.c_keySize);
                    foreach (char c in password)
                    {
                        credentialPassword.AppendChar(c);
                    }
                    credential.Password = credentialPassword;
                    credential.Save();
                    result = true;
                }
                catch (Exception ex)
                {
                    // On failure the error is logged and result stays false.
                    ActiveErrorLogWriter.WriteToLog("ProfileManager", "UpdateProfile()", ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Remove the credential profile.
        /// </summary>
        /// <param name="profileName">Profile name of the credential.</param>
        /// <returns>Returns true if removed otherwise false.</returns>
        public bool Remove(string profileName)
        {
            // True unless Delete throws. No existence or description check is made, so this
            // removes any generic entry of this name, whether it is a profile or not.
            bool result = true;
            try
            {
                StoredCredential.Delete(profileName, StoredCredentialType.Generic);
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ProfileManagerDialog", "Remove", ex.Message);
                result = false;
            }
            return result;
        }

        #endregion Methods
    }
}
