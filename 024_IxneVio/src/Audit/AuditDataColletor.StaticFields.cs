/*
 * Holds static state shared by every AuditDataColletor window: a list of list box items, a
 * report-selected flag that starts true, a public list of selected mailbox users and a window
 * reference that starts null.
 */
using MailSuite.Support;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace IxneVio.Audit
{
    public partial class AuditDataColletor : Window
    {
        #region "Variable Declaration"
        static List<ListBoxItem> lstItemCollection = new List<ListBoxItem>();
        private static bool ReportSelected = true;
        public static List<SelectedUser> MailboxUsers = new List<SelectedUser>();
        public static Window windowtoClose = null;
        #endregion
    }
}
