using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace IxneVio.UserControls
{
    /// <summary>
    /// MainUI's licence Log History tab: the licence changes that the licence manager and the licence
    /// task runner append to LicenseChanges_&lt;tenant&gt;.csv in the data folder, for the current tenant.
    /// </summary>
    public class ShowLicenseChanges : UserControl
    {
        private readonly DataGrid grdChanges = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true, CanUserAddRows = false };
        private readonly TextBlock lblStatus = new TextBlock { Margin = new Thickness(4) };

        public ShowLicenseChanges()
        {
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(lblStatus, Dock.Top);
            panel.Children.Add(lblStatus);
            panel.Children.Add(grdChanges);
            Content = panel;
            try
            {
                string file = string.Format("{0}\\LicenseChanges_{1}.csv", Common.getLogFOlder(), Valuestore.TenantName);
                DataTable changes = File.Exists(file) ? ReadChanges(file) : new DataTable();
                grdChanges.ItemsSource = changes.DefaultView;
                lblStatus.Text = changes.Rows.Count == 0 ? "No licence changes have been recorded for this tenant." : changes.Rows.Count + " licence changes";
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ShowLicenseChanges", "ShowLicenseChanges", ex.Message);
            }
        }

        /// <summary>
        /// The rows of the file as ModifiedCSVExport writes it: a product line and report headers,
        /// then the quoted column names (starting with "User Name") and one quoted line a change.
        /// </summary>
        private static DataTable ReadChanges(string file)
        {
            DataTable table = new DataTable();
            foreach (string line in File.ReadAllLines(file))
            {
                List<string> values = Split(line);
                if (table.Columns.Count == 0)
                {
                    if (values.Count > 1 && values[0] == "User Name")
                    {
                        values.ForEach(name => table.Columns.Add(name));
                    }
                }
                else if (values.Count == table.Columns.Count && values[0] != "User Name")
                {
                    table.Rows.Add(values.ToArray());
                }
            }
            return table;
        }

        private static List<string> Split(string line)
        {
            List<string> values = new List<string>();
            StringBuilder value = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                {
                    value.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ',' && !quoted)
                {
                    values.Add(value.ToString());
                    value.Clear();
                }
                else
                {
                    value.Append(c);
                }
            }
            values.Add(value.ToString());
            return values;
        }
    }
}
