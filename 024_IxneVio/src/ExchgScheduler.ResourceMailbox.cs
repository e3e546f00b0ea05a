/*
 * Declares plain data holders with no behavior of their own: two static fields shared by every
 * ExchgScheduler instance, a nested ResourceMailbox record of date-range and calendar-event
 * settings, and a UsersToAdd record of user directory details. Every member is an auto-property or
 * a field with a default value, so callers fill and read them directly.
 */
#region"NameSpaces" //created

using System;
using System.ComponentModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Windows.Forms;

using Microsoft.VisualBasic;

using Pelvera.Office.Application;
using Pelvera.Office.Application.Validation;
using Pelvera.Office.Application.Gdi;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.UI;
using Pelvera.Office.Application.Event;
using Pelvera.Office.Application.IO;

using System.Net.Mail;
using MailSuite.Support;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.Data.Common;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;


using System.Windows.Automation;
using System.Windows.Media.Animation;
using Microsoft.Exchange.WebServices.Data;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using ToolTip = System.Windows.Controls.ToolTip;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.SharePoint.Client;
using SP = Microsoft.SharePoint.Client;
#endregion
namespace IxneVio
{
    public partial class ExchgScheduler
    {
        # region"Local variable"
        /// <summary>
        /// Static, so one value is shared across all ExchgScheduler instances; it starts as an
        /// empty string until something assigns it.
        /// </summary>
        static string tableName = string.Empty;
        static bool isEditMode = false;
        /// <summary>
        /// Frompicker and Topicker are non-nullable DateTime, so an instance that was never filled
        /// in holds DateTime.MinValue rather than null.
        /// </summary>
        public class ResourceMailbox
        {
            public string Daterange { get; set; }
            public string summarizetime { get; set; }
            public DateTime Frompicker { get; set; }
            public DateTime Topicker { get; set; }
            public string CalEventType { get; set; }
        }

        #endregion
    }
    public class UsersToAdd
    {
        public string DisplayName { get; set; }
        public string MailAddress { get; set; }
        public string Department { get; set; }
        public string Manager { get; set; }
    }

}
