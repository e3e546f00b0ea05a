/*
 * A page for the migrate-permission step that holds state but does not yet react to anything: its
 * four button handlers have no body, so clicking them does nothing. MailboxUsers, Name,
 * EmailAddress and OnlineMailboxCollection are public for other code to set and read.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Windows.Threading;
using System.Data.SQLite;
using SPOnlineReporter;
using System.Windows.Media.Effects;
using MailboxPermission;
using Microsoft.Exchange.WebServices.Data;
using MigratePermission.Properties;
using System.Net.NetworkInformation;
using System.Windows.Automation;
using System.Windows.Forms;
using MailSuite.Support;
using System.Security.Policy;

namespace MigratePermission
{
    /// <summary>
    /// Interaction logic for PgMigratePermission.xaml
    /// </summary>
    public partial class PgMigratePermission : Page
    {
        public List<string> MailboxUsers = new List<string>();

        public PgMigratePermission()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Declared on this class, it hides the inherited FrameworkElement.Name when used through
        /// this type, so it does not read or set the element's XAML name.
        /// </summary>
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public Dictionary<string, string[]> OnlineMailboxCollection { get; set; }

        private void btnMigratePmsn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
