using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using ErrorLog = Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// The documents of the selected users' OneDrives (their Documents library), as the archive
    /// would take them: each user's personal site is found through parentContext's user profiles.
    /// </summary>
    public class WndArchiveOneDriveContent : Window
    {
        public string Username = string.Empty;
        public string Password = string.Empty;
        public string personalurl = string.Empty;
        public ClientContext parentContext;
        public Dictionary<string, string[]> dctSelectedUsers = new Dictionary<string, string[]>();

        private readonly ListBox lstDocuments = new ListBox();

        public WndArchiveOneDriveContent()
        {
            Title = "OneDrive Documents";
            Width = 500;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = lstDocuments;
            Loaded += (sender, e) => LoadDocuments();
        }

        private void LoadDocuments()
        {
            foreach (KeyValuePair<string, string[]> user in dctSelectedUsers)
            {
                try
                {
                    PersonProperties properties = new PeopleManager(parentContext).GetPropertiesFor("i:0#.f|membership|" + user.Value[0]);
                    parentContext.Load(properties, p => p.PersonalUrl);
                    parentContext.ExecuteQuery();
                    using (ClientContext oneDrive = new ClientContext(properties.PersonalUrl))
                    {
                        oneDrive.Credentials = parentContext.Credentials;
                        FileCollection files = oneDrive.Web.Lists.GetByTitle("Documents").RootFolder.Files;
                        oneDrive.Load(files);
                        oneDrive.ExecuteQuery();
                        foreach (File file in files)
                        {
                            lstDocuments.Items.Add(user.Key + ": " + file.Name);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("WndArchiveOneDriveContent", "LoadDocuments", ex.Message);
                }
            }
        }
    }
}
