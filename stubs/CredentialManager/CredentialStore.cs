// Stand-in for the Windows Credential Manager (the credential store of advapi32: CredRead,
// CredWrite, CredDelete, CredEnumerate), which these machines lack. It keeps the current user's
// entries in one file: credentials.xml in the folder that CREDENTIALMANAGER_DIR names, else in
// <application data>/CredentialManager. An entry is found by target name (case-insensitive) and
// type, as in the Windows store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace CredentialManager
{
    /// <summary>One stored entry.</summary>
    public class Credential
    {
        public string TargetName { get; set; }
        public int Type { get; set; }
        public string UserName { get; set; }
        /// <summary>The secret, as the caller gave it.</summary>
        public string CredentialBlob { get; set; }
        public int Persist { get; set; }
        public string Comment { get; set; }
        public DateTime LastWritten { get; set; }
    }

    /// <summary>The current user's credential store.</summary>
    public static class CredentialStore
    {
        private static readonly object sync = new object();

        private static string StoreFile
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("CREDENTIALMANAGER_DIR");
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CredentialManager");
                }
                return Path.Combine(folder, "credentials.xml");
            }
        }

        /// <summary>The entry of this target and type, or null.</summary>
        public static Credential Read(string targetName, int type)
        {
            lock (sync)
            {
                return Load().FirstOrDefault(c => Matches(c, targetName, type));
            }
        }

        /// <summary>Adds the entry, or replaces the one of the same target and type.</summary>
        public static void Write(Credential credential)
        {
            lock (sync)
            {
                List<Credential> all = Load();
                all.RemoveAll(c => Matches(c, credential.TargetName, credential.Type));
                credential.LastWritten = DateTime.Now;
                all.Add(credential);
                Save(all);
            }
        }

        /// <summary>Removes the entry; false when there is none.</summary>
        public static bool Delete(string targetName, int type)
        {
            lock (sync)
            {
                List<Credential> all = Load();
                if (all.RemoveAll(c => Matches(c, targetName, type)) == 0)
                {
                    return false;
                }
                Save(all);
                return true;
            }
        }

        /// <summary>
        /// The entries whose target name matches filter: null or "*" gives all, and a filter may end
        /// in '*' (a prefix).
        /// </summary>
        public static Credential[] Enumerate(string filter)
        {
            lock (sync)
            {
                IEnumerable<Credential> all = Load();
                if (!string.IsNullOrEmpty(filter) && filter != "*")
                {
                    Regex pattern = new Regex("^" + Regex.Escape(filter).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
                    all = all.Where(c => pattern.IsMatch(c.TargetName));
                }
                return all.ToArray();
            }
        }

        private static bool Matches(Credential c, string targetName, int type)
        {
            return c.Type == type && string.Equals(c.TargetName, targetName, StringComparison.OrdinalIgnoreCase);
        }

        private static List<Credential> Load()
        {
            string file = StoreFile;
            if (!File.Exists(file))
            {
                return new List<Credential>();
            }
            using (FileStream stream = File.OpenRead(file))
            {
                return (List<Credential>)new XmlSerializer(typeof(List<Credential>)).Deserialize(stream);
            }
        }

        private static void Save(List<Credential> all)
        {
            string file = StoreFile;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string temp = file + ".tmp";
            using (FileStream stream = File.Create(temp))
            {
                new XmlSerializer(typeof(List<Credential>)).Serialize(stream, all);
            }
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            File.Move(temp, file);
        }
    }
}
