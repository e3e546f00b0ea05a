using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    /// <summary>
    /// The runs of a scheduled task, newest first: each run's TaskHistory.xml that the task's runner
    /// wrote under "Task History\&lt;module&gt;\&lt;task&gt;\&lt;run&gt;" of the data folder. The module comes
    /// from the caller's kind of task; a mail export's runs are in its task folder,
    /// "Task Settings\Mail Export\&lt;task&gt;\Task History\&lt;run&gt;".
    /// </summary>
    public class TaskHistory : Form
    {
        private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public TaskHistory(string taskName, string taskType)
        {
            Text = "Task History - " + taskName;
            Size = new System.Drawing.Size(640, 360);
            Controls.Add(grid);
            grid.DataSource = Runs(taskName, taskType);
        }

        /// <summary>The history rows of the task, one table; empty when it never ran.</summary>
        public static DataTable Runs(string taskName, string taskType)
        {
            DataTable runs = new DataTable("TaskHistory");
            string module = taskType == "license" ? "License Manager" : taskType == "exchg" ? "ExchgOnlineReporter" : taskType == "teams" ? "TeamsReports" : taskType == "audit" ? "AuditReports" : "SPOnlineReporter";
            string folder = taskType == "export" ? Path.Combine(GetInventory.getLogFOlder(), "Task Settings", "Mail Export", taskName, "Task History") : Path.Combine(GetInventory.getLogFOlder(), "Task History", module, taskName);
            if (!Directory.Exists(folder))
                return runs;
            foreach (string run in Directory.GetDirectories(folder).OrderByDescending(d => d, StringComparer.Ordinal))
            {
                string file = Path.Combine(run, "TaskHistory.xml");
                if (!File.Exists(file))
                    continue;
                try
                {
                    DataSet read = new DataSet();
                    read.ReadXml(file);
                    foreach (DataTable table in read.Tables)
                        runs.Merge(table, false, MissingSchemaAction.Add);
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog("TaskHistory", "Runs", ex.Message);
                }
            }
            return runs;
        }
    }
}
