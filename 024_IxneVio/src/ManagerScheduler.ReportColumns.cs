/*
 * Fills the report customization list with the column names of the selected report and checks them
 * all. Non-Dashboard reports get their fields by looking up the report's tables and then each
 * table's fields. Dashboard reports use a fixed bracketed column list chosen by report id. Either
 * way, the names are gathered as one comma-separated string in the shared CustomFields1 field.
 * That string is then split, unbracketed, copied into lstCustomFieldsTable1 and added to
 * lvwCustomize as checked items.
 */
#region importing_Supported_NameSpaces
using System;
using System.Management.Automation;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.WindowsManagement;
using System.Management;
using System.DirectoryServices.ActiveDirectory;

#endregion

namespace IxneVio
{
    public partial class ManagerScheduler : System.Windows.Forms.Form
    {
        


        private void GetCoumnsforSelectedReport(string ReportId, string ReportName, string ReportCategory)
        {
            try
            {
                // Initial field state is set up before any exit, so the reports excluded below
                // still leave the customization controls in a known state.
                SetCustomFieldPropertiesInitial();

                // The notice text is written unconditionally here, and nothing later in this
                // method replaces it.
                txtCustomization.Text = " Customization is not available for this report";
                lblCustomReport.Text = $"Custom Fields:";
                string[] TableNames = null;
                // These four report ids disable customization and return before any field names
                // are gathered or listed.
                if (ReportId == "LI9" || ReportId == "MUR1" || ReportId == "MOD1" || ReportId == "MODF1")
                {
                    SetCustomizeFieldsDiabled();
                    return;
                }
                // Any category other than "Dashboard" takes its columns from table metadata. A
                // Dashboard id not matched below leaves CustomFields1 as it was.
                if (ReportCategory != "Dashboard")
                {
                    List<string> MyListTableNAmes;
                    // The out list holds the report's table names, and each is queried for fields
                    // in turn.
                    FunctionsOfMA.GetTableNames(ReportId, ReportCategory, ReportName, out MyListTableNAmes);
                    TableNames = MyListTableNAmes.ToArray<string>();
                    for (int J = 0; J <= TableNames.Length - 1; J++)
                    {
                        string[] TblName = GetFieldsForRecipientTableName(TableNames[J], ReportId.ToString(), ReportCategory);

                        for (int K = 0; K <= TblName.Length - 1; K++)
                        {
                            // Empty or null field entries are skipped, so they never add a blank
                            // column or a stray comma.
                            if (!string.IsNullOrEmpty(TblName[K]))
                            {
                                // A comma is inserted only when text is already present, so the
                                // string never starts with a comma. For example, "A" followed by
                                // "B" gives "A,B".
                                if (!string.IsNullOrEmpty(CustomFields1))
                                {
                                    CustomFields1 += ",";
                                }
                                CustomFields1 += TblName[K];
                            }
                        }
                    }
                }

                else if (ReportId == "DS13")
                {
                    CustomFields1 = "[Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date]";
                }
                else if (ReportId == "DSMailbox")
                {
                    CustomFields1 = "[Display Name], [Mail Address], [First Name], [Last Name], [User Enabled], [User Type], [Office], [Department], [Designation], [Is Licensed], [Mobile], [City], [Country], [Usage Location], [Created Date]";
                }
                else if (ReportId == "DS16")
                {
                    CustomFields1 = "[User Name], [First Name], [Last Name], [Mobile], [Company], [Designation], [Department], [Reporting Manager], [Office], [City], [Country], [Account Disabled], [Created Date], [Modified Date]";
                }
                else if (ReportId == "DSRecentGroups")
                {
                    CustomFields1 = "[Display Name], [Mail Address], [Group Type], [Created Date], [Member Count]";
                }
                else if (ReportId == "DS17")
                {
                    CustomFields1 = "[User Name], [Deletion Datetime], [First Name], [Last Name], [Mobile], [Title], [Department], [Office], [City], [Location], [Address]";
                }

                else if (ReportId == "DS18")
                {
                    CustomFields1 = "[User Name], [Password Change Datetime], [First Name], [Last Name], [Mobile], [Title], [Department], [Office], [Address], [City], [Country]";
                }
                else if (ReportId == "DS14")
                {
                    CustomFields1 = "[User Name], [Alias], [Location], [Mail Address], [Account Disabled], [Created Date], [Modified Date]";
                }
                else if (ReportId == "DS12")
                {
                    CustomFields1 = "[User Name], [Mobile Name], [IMEI Number], [Device OS], [Mobile Operator], [OS Language], [Mobile Number], [Device Type], [DeviceUserAgent], [Device Model], [First Time Sync], [Device Access State], [Device Access State Reason], [client Version], [Client Type], [IsDisabled], [Identity], [Created Date], [Modified Date]";
                }
                else if (ReportId == "DS11")
                {
                    CustomFields1 = "[Display Name], [Mail Address], [Group Type], [Created Date], [Member Count]";
                }
                else if (ReportId == "DS10")
                {
                    CustomFields1 = "[User Name], [Mail Address], [Role Name]";
                }
                else if (ReportId == "DS19")
                {
                    CustomFields1 = "[Display Name], [Mail Address], [Group Type], [Managed By], [Created Date], [Description]";
                }

                // The list is cleared before refilling so repeated selections don't stack columns
                // from earlier reports.
                lstCustomFieldsTable1.Clear();
                if (!string.IsNullOrEmpty(CustomFields1))
                {
                    // Splitting on ',' leaves the space from ", [" on each piece, and Trim removes
                    // it. So " [Mail Address]" becomes "[Mail Address]".
                    string[] ss = CustomFields1.Split(',');
                    for (int Idx = 0; Idx <= ss.Length - 1; Idx++)
                    {
                        string fieldName = ss[Idx].Trim();
                        // Brackets are stripped from either end, so "[User Name]" becomes "User
                        // Name". A name with neither bracket passes through unchanged.
                        if (fieldName.StartsWith("[") || fieldName.EndsWith("]"))
                        {
                            fieldName = fieldName.TrimStart('[');
                            fieldName = fieldName.TrimEnd(']');
                        }
                        lstCustomFieldsTable1.Add(fieldName);
                    }
                    if (lstCustomFieldsTable1.Count > 0)
                    {
                        foreach (string fieldName1 in lstCustomFieldsTable1)
                        {
                            var item = lvwCustomize.Items.Add(fieldName1);
                        }
                        // Every item currently in the list view is checked, matching the
                        // select-all box set just after.
                        foreach (object item in lvwCustomize.Items)
                        {
                            ((System.Windows.Forms.ListViewItem)item).Checked = true;

                        }
                        ChkSelectAll1.Checked = true;
                    }
                }
            }
            catch (Exception Ex)
            {
                // Errors are logged under the module name and are not rethrown. The lists may then
                // hold only the fields added before the failure.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetColumnsforSelectedReport", Ex.Message);
            }
        }
    }
}
