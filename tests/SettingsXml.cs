using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Tests
{
    /// <summary>
    /// settings.xml, which names the data folder (AppdataFolder/Location): one a version of the suite
    /// ("6x" the programs' and wizards', "1x" the one the collectors read), machine-wide under
    /// CommonApplicationData. A test points the versions it names at a data folder of its own; the files
    /// as they were are put back on Dispose.
    /// </summary>
    public sealed class SettingsXml : IDisposable
    {
        readonly string[] versions;
        readonly string[] saved;

        public static string PathOf(string version)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", version, "Config", "settings.xml");
        }

        /// <summary>settings.xml of the versions given (else "6x") names the data folder.</summary>
        public SettingsXml(string dataFolder, params string[] versions)
        {
            this.versions = versions.Length == 0 ? new[] { "6x" } : versions;
            saved = this.versions.Select(v => File.Exists(PathOf(v)) ? File.ReadAllText(PathOf(v)) : null).ToArray();
            foreach (string version in this.versions)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PathOf(version)));
                new XDocument(new XElement("Settings", new XElement("AppdataFolder", new XElement("Location", dataFolder)))).Save(PathOf(version));
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < versions.Length; i++)
            {
                if (saved[i] == null) File.Delete(PathOf(versions[i])); else File.WriteAllText(PathOf(versions[i]), saved[i]);
            }
        }

        /// <summary>The report database that the data folder's ServerSettings.XML chooses: SQLite (DBType 2).</summary>
        public static void ChooseSQLite(string dataFolder)
        {
            string file = Path.Combine(dataFolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings.XML");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            new XDocument(new XElement("NewDataSet", new XElement("tblSQLServerSettings", new XElement("DBType", "2"), new XElement("SqlServerName", ""),
                new XElement("AuthenticationMode", "0"), new XElement("UserName", "")))).Save(file);
        }
    }
}
