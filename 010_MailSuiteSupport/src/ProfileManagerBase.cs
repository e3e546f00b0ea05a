/*
 * Keeps named credential profiles as generic StoredCredential entries, marked with a fixed
 * description so other entries of that type are ignored. Passwords are encrypted with
 * Cryptographer.RijndaelEncrypt before they are stored. On read they are decrypted with
 * RijndaelDecrypt, using the same constants. IsProfileExist guards GetNetworkCredentials and
 * UpdateProfile, while AddProfile deletes any entry of the same name before it saves. Failures in
 * the main work are logged and become a fallback result: false, an empty list or the default
 * credentials.
 */
using System;
using System.Net;
using System.Security;
using System.Collections.Generic;

using Pelvera.Office.Application.WindowsManagement;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.Text;

namespace MailSuite.Support
{
    /// <summary>
    /// Represents the Windows Credential CRUD operations.
    /// </summary>
    public class ProfileManagerBase
    {
        #region Private Fields
        /// <summary>
        /// Component name given as the first argument to each log entry this class writes.
        /// </summary>
        private const string ProfileManagerName = "ProfileManagerBase";

        /// <summary>
        /// These five values go, in this order, to both the encrypt and the decrypt calls. They
        /// must stay identical on both sides, or passwords saved earlier will not read back.
        /// </summary>
        private const string ProfileSecureEntropy = "PASSPHRASE-PLACEHOLDER";
        private const string ProfileStoredCredentialSalting = "SALT-PLACEHOLDER";
        private const int RijndaelPasswordIterations = 1000;
        private const string RijndaelInitialVector = "IV-PLACEHOLDER16";
        private const int Rijndael256Secure = 256;

        /// <summary>
        /// Description marker written on profiles this class creates. IsProfileExist and GetProfile
        /// compare against it case-insensitively, so changing it hides profiles saved before.
        /// </summary>
        private const string ProfileStoredDescription = "Pelvera Stored Profile";
        #endregion Private Fields

        #region Public Methods
        /// <summary>
        /// Returns whether the Profile is exists or not.
        /// </summary>
        /// <param name="ProfileName">Profile name to be checked as exists or not</param>
        /// <returns><c>true</c> if profile is exists; otherwise returns <c>false</c>.</returns>
        public static bool IsProfileExist(string ProfileName)
        {
            bool Result = false;
            // An entry counts only if it exists and carries the marker. A generic entry with the
            // same name but another description gives false, as does a load failure, which is
            // logged.
            if (StoredCredential.Exists(ProfileName, StoredCredentialType.Generic))
            {
                try
                {
                    StoredCredential Profile = new StoredCredential(ProfileName, StoredCredentialType.Generic);
                    Profile.Load();
                    Result = string.Equals(Profile.Description, ProfileStoredDescription, StringComparison.InvariantCultureIgnoreCase);
                }
                catch (Exception Exp)
                {
                    ActiveErrorLogWriter.WriteToLog(ProfileManagerName, "IsProfileExist", Exp.Message);
                }
            }
            return Result;
        }

        /// <summary>
        /// Returns the Network credential based on profile Name.
        /// </summary>
        /// <param name="ProfileName">Profile name for retrieve</param>
        /// <returns>
        /// if Profile is exist then returns Username - Domain \ User &amp; Password - Converted to SecureString; 
        /// otherwise returns default Credentials.
        /// </returns>
        public static ICredentials GetNetworkCredentials(string ProfileName)
        {
            string Password = null;
            StoredCredential Profile = null;
            // The process default credentials are returned unchanged when the profile is missing
            // or any step below fails.
            ICredentials NetworkCredential = CredentialCache.DefaultCredentials;
            if (IsProfileExist(ProfileName))
            {
                try
                {
                    Profile = new StoredCredential(ProfileName, StoredCredentialType.Generic);
                    Profile.Load();
                    // The stored SecureString is copied into an unmanaged BSTR so it can be read
                    // as a string. The finally block frees that BSTR even when decryption throws.
                    IntPtr UnSecurePassword = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(Profile.Password);
                    try
                    {
                        Password = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(UnSecurePassword);
                        // The stored text is the ciphertext written by AddProfile or
                        // UpdateProfile, so it is decrypted here with the same constants.
                        Password = Cryptographer.RijndaelDecrypt(Password, ProfileSecureEntropy, ProfileStoredCredentialSalting, RijndaelPasswordIterations, RijndaelInitialVector, Rijndael256Secure);

                    }
                    finally
                    {
                        System.Runtime.InteropServices.Marshal.FreeBSTR(UnSecurePassword);
                    }
                    // Reached only when load and decryption succeed; any exception above leaves
                    // the default credentials in place.
                    NetworkCredential = new NetworkCredential(Profile.UserName, Password);
                }
                catch (Exception Exp)
                {
                    ActiveErrorLogWriter.WriteToLog(ProfileManagerName, "GetNetworkCredentials", Exp.Message);
                }
                finally
                {
                    // The loaded profile is disposed on success and on failure alike.
                    if (Profile != null)
                    {
                        Profile.Dispose();
                        Profile = null;
                    }
                }
            }
            return NetworkCredential;
        }

        /// <summary>
        /// Returns the Profiles available in the system.
        /// </summary>
        /// <returns><c>string[]</c> with found profile names.</returns>
        public static string[] GetProfile()
        {
            List<string> ProfileCollection = new List<string>();
            try
            {
                // Every entry returned for "*" is checked. Only generic ones carrying this class's
                // marker contribute their TargetName.
                foreach (StoredCredential Profile in new StoredCredentialCache("*"))
                {
                    if (Profile.Type == StoredCredentialType.Generic && string.Compare(Profile.Description, ProfileStoredDescription, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        ProfileCollection.Add(Profile.TargetName);
                    }
                }
            }
            catch (Exception Exp)
            {
                ActiveErrorLogWriter.WriteToLog(ProfileManagerName, "GetProfile", Exp.Message);
            }
            // If enumeration throws partway, the names gathered so far are still returned. When
            // nothing matches, the result is an empty array.
            ProfileCollection.TrimExcess();
            return ProfileCollection.ToArray();
        }

        /// <summary>
        /// Add the profile into the Windows Stored Profile System.
        /// </summary>
        /// <param name="UserName">Stored Profile name.</param>
        /// <param name="Password">Computer Specific Password.</param>
        /// <returns><c>true</c> if add profile success; otherwise returns <c>false</c>.</returns>
        public static bool AddProfile(string UserName, string Password)
        {
            SecureString SecurePassword = null;
            StoredCredential Profile = null;
            bool Result = false;
            try
            {
                //Avoid erroring out when auto create profile is true and tries to create profile for 
                //same login name and password
                if (StoredCredential.Exists(UserName, StoredCredentialType.Generic))
                {
                    // Any generic entry with this name is removed, even one without the marker, so
                    // AddProfile acts as an overwrite.
                    StoredCredential.Delete(UserName, StoredCredentialType.Generic);
                }
                // Checks again after the delete: if the entry still exists, nothing is saved and
                // the method returns false.
                if (!StoredCredential.Exists(UserName, StoredCredentialType.Generic))
                {

                    SecurePassword = new SecureString();
                    // The parameter is reused to hold the ciphertext, so the characters copied
                    // into the SecureString are the encrypted text, not the original password.
                    Password = Cryptographer.RijndaelEncrypt(Password, ProfileSecureEntropy, ProfileStoredCredentialSalting, RijndaelPasswordIterations, RijndaelInitialVector, Rijndael256Secure);
                    foreach (char PasswordChar in Password)
                    {
                        SecurePassword.AppendChar(PasswordChar);
                    }
                    // The description marker set here is what later lets IsProfileExist,
                    // GetProfile and GetNetworkCredentials recognize this entry.
                    Profile = new StoredCredential(UserName, StoredCredentialType.Generic, UserName, SecurePassword, StoredCredentialPersistence.Enterprise, ProfileStoredDescription);
                    Profile.Save();
                    // Result becomes true only after Save returns without throwing.
                    Result = true;
                }
            }
            catch (Exception Exp)
            {
                ActiveErrorLogWriter.WriteToLog(ProfileManagerName, "AddProfile", Exp.Message);
            }
            finally
            {
                // Both the profile and the SecureString are disposed whatever the outcome,
                // including after a logged exception.
                if (Profile != null)
                {
                    Profile.Dispose();
                    Profile = null;
                }
                if (SecurePassword != null)
                {
                    SecurePassword.Dispose();
                    SecurePassword = null;
                }
            }
            return Result;
        }

        /// <summary>
        /// Update the profile in the Windows Stored Profile System.
        /// </summary>
        /// <param name="UserName">Stored Profile name.</param>
        /// <param name="Password">Computer Specific Password.</param>
        /// <returns><c>true</c> if update profile success; otherwise returns <c>false</c>.</returns>
        public static bool UpdateProfile(string UserName, string Password)
        {
            SecureString SecurePassword = null;
            StoredCredential Profile = null;
            bool Result = false;
            // Unlike AddProfile, an update needs an existing entry carrying the marker; otherwise
            // nothing is written and false is returned.
            if (IsProfileExist(UserName))
            {
                try
                {
                    Profile = new StoredCredential(UserName, StoredCredentialType.Generic);
                    Profile.Load();
                    SecurePassword = new SecureString();
                    // Encrypted with the same constants as AddProfile so GetNetworkCredentials can
                    // decrypt the new value.
                    Password = Cryptographer.RijndaelEncrypt(Password, ProfileSecureEntropy, ProfileStoredCredentialSalting, RijndaelPasswordIterations, RijndaelInitialVector, Rijndael256Secure);
                    foreach (char PasswordChar in Password)
                    {
                        SecurePassword.AppendChar(PasswordChar);
                    }
                    // Only the password property of the loaded profile is changed before Save.
                    Profile.Password = SecurePassword;
                    Profile.Save();
                    Result = true;
                }
                catch (Exception Exp)
                {
                    ActiveErrorLogWriter.WriteToLog(ProfileManagerName, "UpdateProfile", Exp.Message);
                }
                finally
                {
                    if (Profile != null)
                    {
                        Profile.Dispose();
                        Profile = null;
                    }
                    if (SecurePassword != null)
                    {
                        SecurePassword.Dispose();
                        SecurePassword = null;
                    }
                }
            }
            return Result;
        }

        #endregion Public Methods
    }
}
