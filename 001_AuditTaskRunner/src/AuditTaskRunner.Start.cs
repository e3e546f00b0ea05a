global using ColumnsToCreate = IxneVio.Audit.ColumnsToCreate;
global using SelectedCategories = IxneVio.Audit.SelectedCategories;
global using RecipientDetails = MailExport.RecipientDetails;
using System;
using System.Windows.Forms;

namespace AuditTaskRunner
{
    /// <summary>The report databases, by the numbers that Common.OpenSQLConnection takes.</summary>
    public enum DataSource : short
    {
        Access = 0,
        SqlServer = 1,
        Sqlite = 2
    }

    /// <summary>The start of the runner and its event query run.</summary>
    public partial class AuditTaskRunner : Form
    {
        /// <summary>
        /// The task name is the command line, as the main program and the task scheduler pass it; the
        /// form's load reads it.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new AuditTaskRunner());
        }

        /// <summary>An event query report collects the audit log into the audit database, then the run ends as a report run does.</summary>
        private async void RunEventQueryReportAsync()
        {
            await CollectAuditData();
            FinishAuditRun();
        }
    }
}
