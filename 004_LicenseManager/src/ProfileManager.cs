/*
 * Keeps named login profiles as generic entries in the credential store through StoredCredential,
 * tagging each with a fixed description so that only its own entries count as profiles. Passwords
 * are encrypted with Cryptographer.RijndaelEncrypt, copied into a SecureString and saved;
 * GetNetworkCredential reads them back, decrypts them and builds a NetworkCredential.
 * IsProfileExists is the shared gate for reading and updating. Most failures are logged through
 * ErrorLog and reported by the return value instead of being thrown.
 */
using System;
using System.Linq;
using System.Net;
using System.Security;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.Text;
using Pelvera.Office.Application.WindowsManagement;
using System.Collections.Concurrent;
using System.Windows.Forms;

namespace LicenseManager
{
    public class ProfileManager
    {
        /// <summary>
        /// The encryption and decryption calls share these settings, so changing any of them breaks
        /// every stored password. GetNetworkCredential would then fail to decrypt it, log the error
        /// and return default credentials.
        /// </summary>
        private const string PassPhrase = "PASSPHRASE-PLACEHOLDER";
        private const string SaltValue = "SALT-PLACEHOLDER";
        private const int PasswordIterations = 1000;
        private const string InitVector = "IV-PLACEHOLDER16";
        private const int KeySize = 256;
        /// <summary>
        /// IsProfileExists and GetProfiles compare this marker without regard to case to tell
        /// profiles apart from other generic entries.
        /// </summary>
        private const string ProfileDescription = "Pelvera Stored Profile";

        /// <summary>
        /// Returns CredentialCache.DefaultCredentials if the name is the multi-factor sentinel, if
        /// it is not a profile, or if loading or decryption throws; iccred is only replaced after
        /// every step succeeds.
        /// </summary>
        public ICredentials GetNetworkCredential(string profileName)
        {
            StoredCredential sm = null;
            ICredentials iccred = CredentialCache.DefaultCredentials;

            if (profileName != "Use Multi Factor Authentication")
            {
                string userName = null;
                string domain = "";
                string password = null;
                if (IsProfileExists(profileName))
                {
                    try
                    {
                        sm = new StoredCredential(profileName, StoredCredentialType.Generic);
                        sm.Load();

                        // The stored secret is encrypted text, so it is turned back into a plain
                        // string before decryption.
                        password = Marshal.PtrToStringBSTR(Marshal.SecureStringToBSTR(sm.Password));
                        password = Cryptographer.RijndaelDecrypt(password, PassPhrase, SaltValue, PasswordIterations, InitVector, KeySize);

                        string userstring = sm.UserName;
                        if (userstring.Contains(@"\"))
                        {
                            domain = userstring.Substring(0, userstring.IndexOf(@"\"));
                            userName = userstring.Substring(userstring.IndexOf(@"\") + 1);
                        }
                        else
                        {
                            userName = userstring;
                        }
                        iccred = new NetworkCredential(userName, password, domain);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("ProfileManagerBase", "GetNetworkCredential", profileName, ex.Message);
                    }
                    finally
                    {
                        if (sm != null)
                        {
                            sm.Dispose();
                            sm = null;
                        }
                    }
                }
            }

            return iccred;
        }

        /// <summary>
        /// Returns true only if a generic entry exists and its description matches the profile
        /// marker, so a foreign entry with the same name gives false. A load failure is logged and
        /// also gives false.
        /// </summary>
        public bool IsProfileExists(string profileName)
        {
            bool isExist = false;
            if (StoredCredential.Exists(profileName, StoredCredentialType.Generic))
            {
                StoredCredential credential = null;
                try
                {
                    credential = new StoredCredential(profileName, StoredCredentialType.Generic);
                    credential.Load();

                    isExist = string.Equals(credential.Description, ProfileDescription, StringComparison.InvariantCultureIgnoreCase);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ProfileManagerBase", "IsProfileExists", profileName, ex.Message);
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
            return isExist;
        }

        /// <summary>
        /// Enumerates every stored entry with the "*" filter and returns the target names of
        /// generic entries that carry the profile marker. If enumeration throws, it returns the
        /// names collected so far, which may be none.
        /// </summary>
        public string[] GetProfiles()
        {
            List<string> profiles = new List<string>();
            try
            {
                using (StoredCredentialCache cc = new StoredCredentialCache("*"))
                {
                    foreach (StoredCredential credential in cc)
                    {
                        if (credential.Type == StoredCredentialType.Generic &
                            string.Equals(credential.Description, ProfileDescription, StringComparison.InvariantCultureIgnoreCase))
                        {
                            profiles.Add(credential.TargetName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ProfileManagerBase", "GetProfiles", ex.Message);
            }

            profiles.TrimExcess();

            return profiles.ToArray();
        }

        public bool AddProfile(string userName, string password)
        {
            SecureString securePwd = null;
            StoredCredential credential = null;
            bool bSaved = false;

            if (userName != "Use Multi Factor Authentication" && !string.IsNullOrEmpty(userName))
            {
                try
                {
                    if (!StoredCredential.Exists(userName, StoredCredentialType.Generic))
                    {
                        securePwd = new SecureString();
                        password = Cryptographer.RijndaelEncrypt(password, PassPhrase, SaltValue, PasswordIterations, InitVector, KeySize);
                        // The encrypted text, not the plain password, goes into the SecureString.
                        foreach (char c in password)
                        {
                            securePwd.AppendChar(c);
                        }
                        credential = new StoredCredential(userName, StoredCredentialType.Generic, userName, securePwd, StoredCredentialPersistence.Enterprise, ProfileDescription);
                        credential.Save();
                        bSaved = true;
                    }
                }
                catch (Exception ex)
                {
                    bSaved = false;
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ProfileManager", "AddProfile()", ex.Message);
                }
                finally
                {
                    if (credential != null)
                    {
                        credential.Dispose();
                        credential = null;
                    }

                    if (securePwd != null)
                    {
                        securePwd.Dispose();
                        securePwd = null;
                    }
                }
            }
            return bSaved;
        }

        /// <summary>
        /// Replaces only the password of an entry that passes IsProfileExists, keeping the user
        /// name and description it was loaded with. It returns false when the profile is missing or
        /// saving throws.
        /// </summary>
        public bool UpdateProfile(string userName, string password)
        {
            SecureString securePwd = null;
            StoredCredential credential = null;
            bool bSaved = false;

            if (IsProfileExists(userName))
            {
                try
                {
                    credential = new StoredCredential(userName, StoredCredentialType.Generic);
                    credential.Load();

                    securePwd = new SecureString();
                    password = Cryptographer.RijndaelEncrypt(password, PassPhrase, SaltValue, PasswordIterations, InitVector, KeySize);
                    foreach (char c in password)
                    {
                        securePwd.AppendChar(c);
                    }
                    credential.Password = securePwd;
                    credential.Save();
                    bSaved = true;
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("ProfileManager", "UpdateProfile()", ex.Message);
                }
            }
            return bSaved;
        }

        /// <summary>
        /// Returns true unless Delete throws. No description check is made here, so the name alone
        /// picks the generic entry to delete.
        /// </summary>
        public bool Remove(string profileName)
        {
            bool deleted = true;
            try
            {
                StoredCredential.Delete(profileName, StoredCredentialType.Generic);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ProfileManagerDialog", "Remove", ex.Message);
                deleted = false;
            }
            return deleted;
        }
    }
}
