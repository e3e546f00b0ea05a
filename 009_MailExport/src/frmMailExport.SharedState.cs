/*
 * Declares static state that every instance of the export form shares, along with a delegate type
 * that takes and returns nothing and a nested class that pairs a name string with an email string.
 */
using MailArchiver;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.SharePoint.Client.Portability;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Management.Automation;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Timers;
using System.Web;
using System.Windows.Forms;
using ZalvaVik;
using PelveraTaskScheduler;
using MailSuite.Support;

namespace MailExport
{
    public partial class frmMailExport : Form
    {
        /// <summary>
        /// This list is static, so every form instance reads and changes the same list, and it
        /// starts out empty.
        /// </summary>
        public static List<string> checkedNodes = new List<string>();
        public delegate void UpdateCallback();
        public static String returnNameMask = String.Empty;
        static bool bExportScope = false;
        public class SelectedUsers
        {
            public string name { set; get; }
            public string email { set; get; }
        }
    }
}
