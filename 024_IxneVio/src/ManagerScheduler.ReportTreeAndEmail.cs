using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// The manager scheduler's schedule kinds in the order of the schedule list, the report tree's choice
    /// (its columns to customize), the select-all boxes, the e-mail options of the delivery page, the
    /// refresh worker and the group members' cache.
    /// </summary>
    public partial class ManagerScheduler : System.Windows.Forms.Form
    {
        /// <summary>The entries of drpScheduleType, in their order.</summary>
        private enum ScheduleTypes { Daily, Weekly, Monthly, Once, AtSystemStartup, AtLogon, AtIdle }

        /// <summary>A report chosen in the tree lists its columns to customize; a category chooses its first report.</summary>
        private void treeScheduleReports_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                if (treeScheduleReports.SelectedNode.Level == 0)
                {
                    treeScheduleReports.SelectedNode = treeScheduleReports.SelectedNode.Nodes[0];
                }
                if (treeScheduleReports.SelectedNode.Level == 1)
                {
                    GetCoumnsforSelectedReport(treeScheduleReports.SelectedNode.Name, treeScheduleReports.SelectedNode.Text, treeScheduleReports.SelectedNode.Parent.Name);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "treeScheduleReports_AfterSelect", ex.Message);
            }
        }

        private void ChkSelectAll1_CheckedChanged(object sender, EventArgs e)
        {
            foreach (ListViewItem item in lvwCustomize.Items)
            {
                item.Checked = ChkSelectAll1.Checked;
            }
        }

        private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            foreach (ListViewItem item in RecipientsListview.Items)
            {
                item.Checked = chkSelectAll.Checked;
            }
        }

        /// <summary>
        /// The delivery page of a newly chosen report: e-mailing each owner is offered only where the
        /// report has owners (SetEmailOwnerInputLocation), so it starts hidden and the manual e-mail on.
        /// </summary>
        private void LoadEmailOptions()
        {
            pnlEmailreport.Visible = false;
            rbtnSendEmailtoOwner.Checked = false;
            rbtnManualEmail.Top = pnlEmailreport.Top;
            pnlEmail.Top = rbtnManualEmail.Bottom + 3;
            if (!isEditMode)
                rbtnManualEmail.Checked = true;
        }

        /// <summary>Offers e-mailing each owner (the OneDrive and site reports), above the manual e-mail.</summary>
        private void SetEmailOwnerInputLocation()
        {
            pnlEmailreport.Visible = true;
            rbtnManualEmail.Top = pnlEmailreport.Bottom + 4;
            pnlEmail.Top = rbtnManualEmail.Bottom + 3;
        }

        /// <summary>Refresh: the recipients are read anew from the tenant (the list was emptied).</summary>
        private void backgroundWorker2_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            GenerateData();
        }

        private void backgroundWorker2_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            HideProgressEx();
        }

        /// <summary>
        /// The members of the tenant's groups (Graph) into Cache_GroupUsers, under the session of the
        /// group rows that the caller writes, as the pickers keep them.
        /// </summary>
        private void WriteGroupUserstoDB()
        {
            string groupsTable = tableName;
            int groupsSession = sessionIndex;
            try
            {
                CheckUsersinGroups();
                var graph = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId);
                var groups = graph.Groups.Request().GetAsync().Result;
                IDbConnection connection = (IDbConnection)Connection;
                foreach (Microsoft.Graph.Group group in groups.CurrentPage)
                {
                    foreach (Microsoft.Graph.DirectoryObject member in graph.Groups[group.Id].Members.Request().GetAsync().Result.CurrentPage)
                    {
                        Microsoft.Graph.User user = member as Microsoft.Graph.User;
                        if (user == null)
                            continue;
                        using (IDbCommand command = connection.CreateCommand())
                        {
                            command.CommandText = "INSERT INTO [Cache_GroupUsers] ([Display Name], [E-mail Address], [Identity], [ObjectType], [Recipient Type], [Session Index], [Current Date], [Context Login]) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)";
                            object[] values = { user.DisplayName, user.Mail ?? user.UserPrincipalName, user.Id, group.DisplayName, "MEMBER", groupsSession + 1, DateTime.Now, Environment.UserDomainName + "\\" + Environment.UserName };
                            for (int i = 0; i < values.Length; i++)
                            {
                                IDbDataParameter parameter = command.CreateParameter();
                                parameter.ParameterName = "@p" + i;
                                parameter.Value = values[i] ?? DBNull.Value;
                                command.Parameters.Add(parameter);
                            }
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "WriteGroupUserstoDB", ex.Message);
            }
            tableName = groupsTable;
            sessionIndex = groupsSession;
        }
    }
}
