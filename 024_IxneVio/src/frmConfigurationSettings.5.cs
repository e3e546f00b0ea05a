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

        public delegate void UpdateCallback();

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
