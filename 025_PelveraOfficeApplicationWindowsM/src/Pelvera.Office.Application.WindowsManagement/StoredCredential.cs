using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using CredentialManager;

namespace Pelvera.Office.Application.WindowsManagement
{
    /// <summary>
    /// One entry of the user's credential store (stubs/CredentialManager stands in for the Windows
    /// Credential Manager): target name, type, user name, secret, persistence and description.
    /// </summary>
    public class StoredCredential : IDisposable
    {
        private const int ErrorNotFound = 1168;
        private const int ErrorAlreadyExists = 183;

        private bool loaded;

        /// <summary>An entry to Load from the store.</summary>
        public StoredCredential(string targetName, StoredCredentialType type)
        {
            TargetName = targetName;
            Type = type;
            Persistence = StoredCredentialPersistence.LocalMachine;
        }

        /// <summary>A new entry to Save to the store.</summary>
        public StoredCredential(string targetName, StoredCredentialType type, string userName, SecureString password, StoredCredentialPersistence persistence, string description)
        {
            TargetName = targetName;
            Type = type;
            UserName = userName;
            Password = password == null ? null : password.Copy();
            Persistence = persistence;
            Description = description;
        }

        public string TargetName { get; private set; }

        public StoredCredentialType Type { get; private set; }

        public string UserName { get; set; }

        public SecureString Password { get; set; }

        public StoredCredentialPersistence Persistence { get; set; }

        public string Description { get; set; }

        public static bool Exists(string targetName, StoredCredentialType type)
        {
            return CredentialStore.Read(targetName, (int)type) != null;
        }

        public static void Delete(string targetName, StoredCredentialType type)
        {
            if (!CredentialStore.Delete(targetName, (int)type))
            {
                throw new Win32Exception(ErrorNotFound);
            }
        }

        /// <summary>Reads the entry of TargetName and Type; throws when there is none.</summary>
        public void Load()
        {
            Credential credential = CredentialStore.Read(TargetName, (int)Type);
            if (credential == null)
            {
                throw new Win32Exception(ErrorNotFound);
            }
            TargetName = credential.TargetName;
            UserName = credential.UserName;
            Persistence = (StoredCredentialPersistence)credential.Persist;
            Description = credential.Comment;
            Password = ToSecureString(credential.CredentialBlob);
            loaded = true;
        }

        /// <summary>
        /// Writes the entry. A loaded entry is updated; a new one must not exist yet
        /// (DuplicateTargetNameException).
        /// </summary>
        public void Save()
        {
            if (!loaded && Exists(TargetName, Type))
            {
                throw new DuplicateTargetNameException(new Win32Exception(ErrorAlreadyExists));
            }
            CredentialStore.Write(new Credential
            {
                TargetName = TargetName,
                Type = (int)Type,
                UserName = UserName,
                CredentialBlob = ToUnsecureString(Password),
                Persist = (int)Persistence,
                Comment = Description
            });
            loaded = true;
        }

        public void Dispose()
        {
            if (Password != null)
            {
                Password.Dispose();
                Password = null;
            }
        }

        internal static StoredCredential FromStore(Credential credential)
        {
            StoredCredential stored = new StoredCredential(credential.TargetName, (StoredCredentialType)credential.Type);
            stored.UserName = credential.UserName;
            stored.Persistence = (StoredCredentialPersistence)credential.Persist;
            stored.Description = credential.Comment;
            stored.Password = ToSecureString(credential.CredentialBlob);
            stored.loaded = true;
            return stored;
        }

        private static SecureString ToSecureString(string text)
        {
            SecureString secure = new SecureString();
            foreach (char c in text ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        private static string ToUnsecureString(SecureString secure)
        {
            if (secure == null)
            {
                return string.Empty;
            }
            IntPtr bstr = Marshal.SecureStringToBSTR(secure);
            try
            {
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(bstr);
            }
        }
    }
}
