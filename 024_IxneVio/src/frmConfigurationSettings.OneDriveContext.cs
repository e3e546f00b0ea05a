using System;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Management.Automation;
using System.Collections.ObjectModel;
using System.Net;
using System.Management.Automation.Runspaces;
using Microsoft.SharePoint.Client;
using System.Security;
using Microsoft.Graph;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace IxneVio
{
    public partial class frmConfigurationSettings : System.Windows.Forms.Form
    {
        #region Global_Variable

        /// <summary>
        /// Static, so the value is shared by every instance of this form for the life of the
        /// process.
        /// </summary>
        public static Boolean Loaded = false;

        /// <summary>
        /// Each flag starts true and stays true until a connection check marks it false, so an
        /// untested connection counts as valid.
        /// </summary>
        private static bool SPValid = true, ODValid = true, SQLValid = true;

        /// <summary>
        /// Cookie Collection
        /// </summary>
        private static CookieCollection _authCookie = null;

        /// <summary>
        /// Cookie string
        /// </summary>
        private static string _cookieString = string.Empty;

        #endregion

        /// <summary>
        /// Runs the step that the status dialog was started with, on its worker: connecting the
        /// Exchange user picked in the connections grid, or reloading or removing the stored
        /// profiles (the profile list is the form's, so those run on its thread).
        /// </summary>
        private void ProcessStatus_ProcessStart(object sender, Pelvera.Office.Application.UI.ProcessStartEventArgs e)
        {
            try
            {
                switch (e.ProcessName)
                {
                    case "Connect":
                        dicError = new System.Collections.Generic.Dictionary<int, string[]>();
                        if (ConnectToExchServerPS(UserName, Password, ref Error))
                        {
                            ConStatus = "Connected";
                            MailSuite.Support.Valuestore.diccredvalues = new System.Collections.Generic.Dictionary<string, string> { { UserName, Password } };
                            MailSuite.Support.Valuestore.UserName = UserName;
                            MailSuite.Support.Valuestore.Password = Password;
                        }
                        break;
                    case "Load Profiles":
                        this.Invoke(new MethodInvoker(LoadProfiles));
                        break;
                    case "Remove Profiles":
                        this.Invoke(new MethodInvoker(() => RemoveProfiles()));
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ProcessStatus_ProcessStart", ex.Message);
            }
        }

        /// <summary>
        /// The OneDrive admin site's context for the authentication picked (0 the user name and
        /// password, else the signed-in user's token), as the suite's sign-ins make it.
        /// </summary>
        private ClientContext GetOneDriveClientContext(int authentication, string url, string userName, string password)
        {
            return MailSuite.Support.Common.GetClientContext(authentication, url, userName, password, 1).Result;
        }

        /// <summary>
        /// One tenant entry; Authentication holds the method as text.
        /// </summary>
        class TenantCollection
        {
            public string TenantName { get; set; }
            public string UserName { get; set; }
            public string Authentication { get; set; }
        }
    }
}
