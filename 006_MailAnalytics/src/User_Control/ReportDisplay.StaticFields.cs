/*
 * Declares the ReportDisplay user control's static state: a module name, a flag that starts as
 * true, and three lists created empty when the type is initialized, all shared by every instance
 * of the control rather than held per instance.
 */
using System.Collections.Generic;
using System.Data;
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Forms;
using MailArchiver;
using System.Net.Mail;
using System.Net.Mime;
using Microsoft.Graph;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.Http;
using DataTable = System.Data.DataTable;
using DataColumn = System.Data.DataColumn;
using System.Dynamic;
using Mail_Analytics.User_Control;
using System.Security.Policy;
namespace Mail_Analytics.User_Control
{
    /// <summary>
    /// Interaction logic for ReportDisplay.xaml
    /// </summary>
    public partial class ReportDisplay : System.Windows.Controls.UserControl
    {
        public static string ModuleName = "ReportDisplay";
        private static bool onload = true;
        /// <summary>
        /// Public and static, so any code can add to, clear or replace these lists, and entries
        /// stay across control instances until removed.
        /// </summary>
        public static List<RecipientsName> lstRecipientsCollDetails = new List<RecipientsName>();
        public static List<MailSuite.Support.AttachmentFileName> lstAttachmentfileDetails = new List<MailSuite.Support.AttachmentFileName>();
        /// <summary>
        /// A second list of the same element type as the one above, so the two collections can be
        /// filled and cleared independently.
        /// </summary>
        public static List<MailSuite.Support.AttachmentFileName> lstAttachmentfileDetailsForMailsOnNonWorkingHours = new List<MailSuite.Support.AttachmentFileName>();
    }
}
