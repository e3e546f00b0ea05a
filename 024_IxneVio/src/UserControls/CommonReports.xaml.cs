/*
 * Shows one named report for a selected server in a WPF user control, building grid columns from
 * whatever columns the query returns. CollectReport derives the database name from the server
 * name. CheckDatabase creates that database if needed and collects the report into it, then
 * DisplayReport reads the report table back into lvAdminReports or, for AD_Summary, into a summary
 * list grouped by Type with a drill-down grid. Export and email rebuild the query the screen is
 * showing. The shared fields SavedQuery, selectedreportValuetoRefresh, SummaryInfoValue,
 * IsFiltered and FilteredQuery carry state between the drill-down, filter, day-count and export
 * handlers, so they must be set before export or email reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;
using static Pelvera.Office.Application.Logging.ErrorLog;
using O365Planning.Collection;
using System.Data;
using System.Runtime.CompilerServices;
using O365Planning.Common;
using System.Collections.ObjectModel;
using System.ComponentModel;
using IxneVio.Migration_Planning_Utlities;
using System.DirectoryServices;
using System.Text.RegularExpressions;

namespace IxneVio.UserControls
{
    using ExportExchg = O365Planning.Common.ExportExchg;
    /// <summary>
    /// Interaction logic for CommonReports.xaml
    /// </summary>
    public partial class CommonReports : UserControl
    {
        #region  Global Variables...
        /// <summary>
        /// Server whose settings CollectReport reads; with its dots removed it also becomes the
        /// database name, so "a.b.c" gives "abc".
        /// </summary>
        public string SelectedServerFQDN { get; set; }
        /// <summary>
        /// Used both as the table name in "Select * from [ReportName]" and as the switch for
        /// special handling of AD_Summary, Outlook_Usage, GrouppolicyPermission, ListofGroupPolicy
        /// and Unused_PublicFolders.
        /// </summary>
        public string ReportName { get; set; }
        /// <summary>
        /// Title text passed to the export and email dialogs and shown in the warning message
        /// boxes; the AD_Summary drill-down title replaces it only on export.
        /// </summary>
        public string ReportText { get; set; }
        public string CategoryName { get; set; }
        /// <summary>
        /// Sent as the only "Category Name" entry in the dictionary given to the exporter and the
        /// email form.
        /// </summary>
        public string CategoryText { get; set; }
        /// <summary>
        /// Stays unset until CollectReport runs, so CollectReport must come before DisplayReport,
        /// filtering or export.
        /// </summary>
        public string DBName { get; set; }
        /// <summary>
        /// Day window for time-based reports, where 0 means no window. ShowOptions turns 0 into the
        /// default 7, resets it to 0 for reports without a day panel, and
        /// TxtNumberofDays_TextChanged overwrites it with the parsed text.
        /// </summary>
        int SummaryInfoValue = 0;
        private string Module_Name = "Common Report";
        /// <summary>
        /// Last query built by the AD summary drill-down. While it is non-empty and the report is
        /// AD_Summary, export and email use it in place of the whole table.
        /// </summary>
        string SavedQuery = string.Empty;
        /// <summary>
        /// Text of the chosen summary row up to its first ':'. It drives titles, the export title
        /// and the re-run in Image_MouseDown, and it is empty while the top-level summary shows.
        /// </summary>
        string selectedreportValuetoRefresh = string.Empty;
        /// <summary>
        /// Category column of the chosen summary row, passed again to GetSelectedSummaryResult when
        /// the day count is re-applied.
        /// </summary>
        string SelectedCategorytoRefresh = string.Empty;
        /// <summary>
        /// Full SQL built by the filter toolbar. It is used only while IsFiltered is true. In
        /// DisplayReport a parameter of the same name hides it, so that method reaches the field
        /// only through this.FilteredQuery.
        /// </summary>
        public string FilteredQuery = string.Empty;
        /// <summary>
        /// Filled from the PolicyCategory dialog. DisplayReport reads only the first value it
        /// enumerates to choose the GrouppolicyPermission columns.
        /// </summary>
        public Dictionary<string, string> getpolicytype = new Dictionary<string, string>();
        /// <summary>
        /// Policies picked in the PolicyCategory dialog and handed to CollectResultantData.
        /// </summary>
        public List<string> PolicyList = new List<string>();

        /// <summary>
        /// Set to true only after the filter toolbar applies a non-empty expression. It decides
        /// whether DisplayReport, export and email use the filter query instead of the whole table.
        /// </summary>
        public bool IsFiltered = false;

        #endregion

        #region Constructor...
        /// <summary>
        /// Only stores the values. No data is read and DBName stays unset, so the owner must call
        /// CollectReport before the control shows anything.
        /// </summary>
        public CommonReports(string ReportNames, string ReportTexts, string CategoryNames, string CategoryTexts, string SelectedserverValue)
        {
            // Runs first so that the named controls used by every other method exist.
            InitializeComponent();
            this.ReportName = ReportNames;
            this.ReportText = ReportTexts;
            this.CategoryName = CategoryNames;
            this.CategoryText = CategoryTexts;
            this.SelectedServerFQDN = SelectedserverValue;
        }
        #endregion

        #region Export Event

        /// <summary>
        /// Exports the Particular report to excel.
        /// This method will be called when you click on the export button at the Top.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            
              // Chooses the dialog title. On AD_Summary with an open drill-down it uses the row
              // text, adding the day window when SummaryInfoValue is non-zero, so "Number of
              // recently created users" with 30 becomes "Number of recently created users in the
              // last 30 days". Every other case uses ReportText.
              ExportFileDlg fileexport;
                if (ReportName == "AD_Summary" && this.selectedreportValuetoRefresh != string.Empty)
                {
                    if (SummaryInfoValue == 0)
                        fileexport = new ExportFileDlg(selectedreportValuetoRefresh, ActiveErrorLogWriter.ErrorLogFile);
                    else
                        fileexport = new ExportFileDlg(selectedreportValuetoRefresh + " in the last " + SummaryInfoValue + " days", ActiveErrorLogWriter.ErrorLogFile);
                }
                else
                    fileexport = new ExportFileDlg(ReportText, ActiveErrorLogWriter.ErrorLogFile);
                // Modal. The chosen path and the result are read from the dialog after it closes.
                fileexport.ShowDialog();
                // Only OK continues; any other result exports nothing.
                if (fileexport.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    DataTable dtReport = new DataTable();                   

                    dtReport = new DataTable();
                    DataBaseTables getData = new DataBaseTables();
                    // For Outlook_Usage no query runs, and the empty table created above is what
                    // gets exported.
                    if (ReportName != "Outlook_Usage")
                    {
                        string Query = string.Empty;
                        // Same priority as the screen and as btnEmail_Click: an AD summary
                        // drill-down query first, then the filter toolbar query, then the whole
                        // report table.
                        if (ReportName == "AD_Summary" && this.SavedQuery != string.Empty)
                            Query = this.SavedQuery;
                        else if (IsFiltered)
                        {
                            Query = this.FilteredQuery;
                        }
                        else
                            Query = "Select * from [" + ReportName + "]";
                        // Fills dtReport through the ref parameter from the database set by
                        // CollectReport.
                        getData.GetResultedTable(DBName, Query, ref dtReport);
                    }

                    // Writes the rows to the path chosen in the dialog; ExportTableToFile rebuilds
                    // the same title for the file.
                    ExportTableToFile(dtReport, fileexport.filePath);
                }

        }
        /// <summary>
        /// Export the particular table to excel,csv or html format.
        /// This method will be called when user clicks on export button.
        /// </summary>
        /// <param name="dbTable"></param>
        /// <param name="exportPath"></param>
        private void ExportTableToFile(DataTable dbTable, string exportPath)
        {
            try
            {
                // Builds the same title rule as btnExport_Click, so the file title matches the
                // dialog title.
                ExportExchg obj = new ExportExchg();
                if (ReportName == "AD_Summary" && this.selectedreportValuetoRefresh != string.Empty)
                {
                    if (SummaryInfoValue == 0)
                        obj.ReportText = selectedreportValuetoRefresh;
                    else
                        obj.ReportText = selectedreportValuetoRefresh + " in the last " + SummaryInfoValue + " days";
                }
                else
                    obj.ReportText = ReportText;
                // The starting value from IsEvalVersion is overwritten by the branch below, so
                // only the ModuleExpired check decides the flag passed to the exporter.
                bool IsEval = MailSuite.Support.Valuestore.IsEvalVersion;
                if (MailSuite.Support.Valuestore.gVssEvalType == MailSuite.Support.Valuestore.VSSEvalType.ModuleExpired)
                {
                    IsEval = true;
                }
                else
                    IsEval = false;
                // The category text is the only extra key/value pair sent with the export.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("Category Name", this.CategoryText);
                bool ContainsExpander = false;
                // These four reports pass the marker "ContainsExpander" as the last argument;
                // every other report passes an empty string.
                if (ReportName == "Desktop_Inventory" || ReportName == "DNS_Settings_Report" || ReportName == "Lst_Client_Summary" || ReportName == "Permission_Summary")
                    ContainsExpander = true;
                if (ContainsExpander)
                {
                    obj.ExporttoLocal(dbTable, exportPath, obj.ReportText, ReportName, IsEval, dict, "ContainsExpander");
                }
                else
                {
                    obj.ExporttoLocal(dbTable, exportPath, obj.ReportText, ReportName, IsEval, dict, "");
                }
                // The success message appears only if a file exists at the path afterwards. When
                // it does not, the user sees nothing, and exceptions go only to the log.
                if (System.IO.File.Exists(exportPath))
                {
                    MessageBox.Show("Exported successfully", "Report Export", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // Entries from this catch appear under the labels "ExportFile" and "btnOk_Click",
                // so search the log by those names.
                ActiveErrorLogWriter.WriteToLog("ExportFile", "btnOk_Click", ex.Message);
            }
        }
        
        #endregion

        /// <summary>
        /// This method will be called when user clicks on the filter button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// This method will be calld when user clicks on the email button.
        /// You can export particular to the excel and et send it to via email.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            // Builds the same query as export but always uses ReportText as the title, even during
            // an AD summary drill-down.
            DataTable dtReport = new DataTable();
            
                #region NonGetObjectInformation
                dtReport = new DataTable();
                DataBaseTables getData = new DataBaseTables();
                // Outlook_Usage again skips the query and sends an empty table.
                if (ReportName != "Outlook_Usage")
                {
                    string Query = string.Empty;
                    // Same order as export: the AD summary drill-down query, then the filter
                    // query, then the whole table.
                    if (ReportName == "AD_Summary" && this.SavedQuery != string.Empty)
                        Query = this.SavedQuery;
                    else if (IsFiltered)
                    {
                        Query = this.FilteredQuery;
                    }
                    else
                        Query = "Select * from [" + ReportName + "]";
                    getData.GetResultedTable(DBName, Query, ref dtReport);
                }

                // The same single "Category Name" entry that export sends.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("Category Name", this.CategoryText);
                // The email form receives the table, title, category dictionary and an empty final
                // argument, and runs modally below.
                System.Windows.Forms.Form fileexport = new FrmEmailFileDlg(dtReport, ReportText, dict, "");
                // Keeps the modal email form from adding its own taskbar entry.
                fileexport.ShowInTaskbar = false;
                fileexport.ShowDialog();
                #endregion
           
        }
        #region Refreshing starts
        /// <summary>
        /// Re-collects and redisplays the report. AD_Summary first returns to the top-level
        /// summary, and ListofGroupPolicy first drops any active filter.
        /// </summary>
        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (ReportName == "AD_Summary")
            {
                // DisplayReport adds GridViewColumns to ObjGrdValue again on the top-level
                // AD_Summary path without clearing them, so they are cleared here to keep them
                // from being added twice.
                ObjGrdValue.Columns.Clear();
                selectedreportValuetoRefresh = string.Empty;
                SavedQuery = string.Empty;
                SummaryInfoValue = 0;
                // Changing the text raises TxtNumberofDays_TextChanged, which parses it into
                // SummaryInfoValue; if the text is already "7", no change event fires.
                TxtNumberofDays.Text = "7";
                // An empty name matches no option, so ShowOptions first turns 0 into 7, then takes
                // its else branch, hides the day panel and leaves SummaryInfoValue at 0.
                ShowOptions(string.Empty);
                btnDetail.Visibility = Visibility.Visible;
                this.BtnBack.Visibility = Visibility.Collapsed;
                this.TxtBlock.Text = "AD Summary";
                this.lstSummaryreport.Visibility = Visibility.Visible;
                this.lvSummaryInfoReports.Visibility = Visibility.Collapsed;
            }
            else if (this.ReportName == "ListofGroupPolicy")
            {
                // Reads the whole table, creates a FilterDiag over it, clears that dialog's text
                // and resets IsFiltered, so the DisplayReport below queries the whole table; the
                // FilteredQuery field is kept but ignored while IsFiltered is false.
                DataTable dtValue = new DataTable();
                DataBaseTables DB = new DataBaseTables();
                DB.GetResultedTable(this.DBName, "Select * from " + this.ReportName, ref dtValue);
                FilterDiag fl = new FilterDiag(dtValue);
                fl.txtFilterText.Clear();
                IsFiltered = false;



            }
            // Collection must come before display so that the table DisplayReport queries exists
            // and holds fresh rows.
            CheckDatabase(this.DBName);
            DisplayReport();
        }

        private void CboExternalPermissions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }


        private void grupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
        public void SelectedReport()
        {

        }

        private void btnRefreshColumns_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }



        /// <summary>
        /// This method collects the particular report as per user selection.
        /// </summary>
        public void CollectReport()
        {
            // Reads the "Exchange Server Settings" rows for the selected server.
            DataTable dtExchservValue = new DataTable();

            dtExchservValue = Common.GetServerSettingsFromXML("Exchange Server Settings", SelectedServerFQDN);



            string DirectoryServer = string.Empty;
            string DirectoryUaseared = string.Empty;
            // Each pass overwrites both strings, so they end with the last row's values; an empty
            // table leaves them empty.
            for (int y = 0; y < dtExchservValue.Rows.Count; y++)
            {
                DirectoryServer = dtExchservValue.Rows[y]["Directory Server"].ToString();
                DirectoryUaseared = dtExchservValue.Rows[y]["Directory Username"].ToString();
            }
            // Strips every dot from the server name to form the database name, so "a.b.c" becomes
            // "abc".
            string DatabaseName = this.SelectedServerFQDN.Replace(".", "");
            // Both branches assign the same name, so every report for one server shares one
            // database.
            if (this.ReportName == "AD_Summary")
            {
                this.DBName = DatabaseName;
            }
            else
                this.DBName = DatabaseName;

            // Must run before DisplayReport so the report table exists and has been collected.
            CheckDatabase(DBName);
            DisplayReport();
        }

        /// <summary>
        /// Creates the database when it does not exist and collects the report data into it.
        /// </summary>
        public void CheckDatabase(string DBName)
        {
            // Creates the database when it is missing and then collects in either case. Any
            // exception is only logged, and the DisplayReport that follows may then find no rows
            // and show EmptyGrid.
            try
            {

                DataBaseTables DBTables = new DataBaseTables();
                // Collects into the existing database.
                if (DBTables.CheckDBExists(DBName))
                {
                    CollectData();
                }
                else
                {
                    // CreateDB must succeed before CollectData writes into the new database; a
                    // failure here jumps to the catch and no collection happens.
                    DBTables.CreateDB(DBName);
                    CollectData();
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(Module_Name, "CheckDatabase", ex.Message);
            }
        }
        #region Datagrid Display Methods...
        /// <summary>
        /// Querytype is a complete SQL statement and wins over everything else; the AD summary
        /// drill-down passes it. The FilteredQuery parameter is a complete query while IsFiltered
        /// is true and otherwise a where-clause fragment.
        /// </summary>
        public void DisplayReport(string Querytype = null, string FilteredQuery = null)
        {
            try
            {
                // Both column sets are rebuilt from the result's columns on every call, so they
                // are cleared first.
                lvAdminReports.Columns.Clear();
                lvSummaryInfoReports.Columns.Clear();
                DataTable ResultedTable = new DataTable();
                DataBaseTables getData = new DataBaseTables();

                string Query = string.Empty;
                // Chooses the query: an explicit Querytype first, then the filter (the parameter,
                // else the field), then a default query on the report table.
                if (Querytype != null)
                    Query = Querytype;
                else if (IsFiltered)
                {
                    if (!string.IsNullOrEmpty(FilteredQuery))
                    {
                        Query = FilteredQuery;
                        // This empties only the local parameter; the field this.FilteredQuery
                        // keeps its value for later calls.
                        FilteredQuery = string.Empty;
                    }
                    else
                        Query = this.FilteredQuery;

                }
                else
                {
                    if (string.IsNullOrEmpty(FilteredQuery))
                    {
                        string domainType = string.Empty;
                        // For GrouppolicyPermission only the first value from getpolicytype
                        // counts. "User" selects five named columns, while any other value or an
                        // empty dictionary selects all columns.
                        if (ReportName == "GrouppolicyPermission")
                        {
                            foreach (string dType in getpolicytype.Values)
                            {
                                domainType = dType;
                                break;
                            }
                            if (domainType == "User")
                            {
                                Query = "Select PolicyName,Name,Permission,Type,IsInherited from [" + ReportName + "]";
                            }
                            else
                            {
                                Query = "Select * from [" + ReportName + "]";
                            }
                        }
                        else
                        {
                            Query = "Select * from [" + ReportName + "]";
                        }
                    }
                    else
                        Query = "Select * from [" + ReportName + "] where " + FilteredQuery;
                }

                // Fills ResultedTable through the ref parameter.
                getData.GetResultedTable(DBName, Query, ref ResultedTable);
                // A null table and a table with zero rows both take the empty branch at the end.
                if (ResultedTable != null && ResultedTable.Rows.Count > 0)
                {
                    this.EmptyGrid.Visibility = Visibility.Collapsed;
                    foreach (DataColumn column in ResultedTable.Columns)
                    {
                        DataGridTextColumn newColumn = new DataGridTextColumn();
                        // A two-column table gets automatic widths. Wider tables size to their
                        // cells, clamped between 200 and 900.
                        if (ResultedTable.Columns.Count == 2)
                            newColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                        else
                        {
                            newColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                            newColumn.MaxWidth = 900;
                            newColumn.MinWidth = 200;
                        }
                        // Text wraps in both the display and the editing element of each column.
                        Style columnStyle = new Style(typeof(TextBlock));
                        columnStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        newColumn.ElementStyle = columnStyle;
                        Style textstyle = new Style(typeof(TextBox));
                        textstyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        newColumn.EditingElementStyle = textstyle;
                        string coloumnName = column.ColumnName;
                        newColumn.Binding = new Binding(coloumnName);
                        // The binding keeps the raw column name while the header swaps underscores
                        // for spaces, so "Last_Logon" is shown as "Last Logon".
                        newColumn.Header = coloumnName.Replace('_', ' ');
                        // For AD_Summary, drill-down columns (Querytype given) go to
                        // lvSummaryInfoReports. Top-level columns become 600-wide GridViewColumns
                        // in ObjGrdValue, and the Type column gets width 0 because it is used only
                        // for grouping below.
                        if (ReportName == "AD_Summary")
                        {
                            if (Querytype != null)
                            { lvSummaryInfoReports.Columns.Add(newColumn); }
                            else
                            {
                                GridViewColumn newColumns = new GridViewColumn();
                                newColumns.Header = column.ColumnName;
                                newColumns.Width = 600;
                                if (column.ColumnName == "Type")
                                {
                                    newColumns.Width = 0;
                                }
                                newColumns.DisplayMemberBinding = new Binding(column.ColumnName);
                                ObjGrdValue.Columns.Add(newColumns);
                            }
                        }
                        else
                            lvAdminReports.Columns.Add(newColumn);
                    }
                    // A two-column result takes this branch before the AD_Summary check. It binds
                    // lvAdminReports and applies the BoldHeaderStyle resource to the first
                    // column's cells.
                    if (ResultedTable.Columns.Count == 2)
                    {
                        lvAdminReports.ItemsSource = ResultedTable.DefaultView;
                        this.lvAdminReports.Columns[0].CellStyle = this.Resources["BoldHeaderStyle"] as Style;
                        otherContentGrid.Visibility = Visibility.Visible;
                        lvAdminReports.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        if (ReportName == "AD_Summary")
                        {
                            otherContentGrid.Visibility = Visibility.Visible;
                            this.ADInfoStack.Visibility = Visibility.Visible;
                            // A drill-down hides the summary list and shows the detail grid bound
                            // to the result.
                            if (Querytype != null)
                            {
                                this.lstSummaryreport.Visibility = Visibility.Collapsed;
                                this.lvSummaryInfoReports.Visibility = Visibility.Visible;
                                lvSummaryInfoReports.ItemsSource = ResultedTable.DefaultView;
                            }
                            else
                            {
                                // At the top level the Detail button shows and Back hides, because
                                // no drill-down is open.
                                btnDetail.Visibility = Visibility.Visible;
                                this.BtnBack.Visibility = Visibility.Collapsed;
                                this.TxtBlock.Text = ReportText;
                                this.lvSummaryInfoReports.Visibility = Visibility.Collapsed;
                                // Binds the top-level summary and groups it by the Type column
                                // through its default collection view. The old group descriptions
                                // are cleared first so that repeated displays do not stack
                                // groupings.
                                this.lstSummaryreport.ItemsSource = ResultedTable.DefaultView;
                                this.lstSummaryreport.Visibility = Visibility.Visible;
                                this.ObjGrdValue.ColumnHeaderContainerStyle = this.FindResource("ListViewHeaderStyle") as Style;
                                CollectionView view = CollectionViewSource.GetDefaultView(this.lstSummaryreport.ItemsSource) as CollectionView;
                                view.GroupDescriptions.Clear();
                                PropertyGroupDescription groupDescription = new
                                PropertyGroupDescription("Type");
                                view.GroupDescriptions.Add(groupDescription);
                            }
                        }
                        else
                        {
                            lvAdminReports.ItemsSource = ResultedTable.DefaultView;
                            lvAdminReports.Visibility = Visibility.Visible;
                            otherContentGrid.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // For AD_Summary an empty result keeps the AD panel and binds the empty view
                    // to the detail grid. Other reports hide the content and show EmptyGrid
                    // instead.
                    if (ReportName == "AD_Summary")
                    {
                        otherContentGrid.Visibility = Visibility.Visible;
                        lstSummaryreport.Visibility = Visibility.Collapsed;
                        this.ADInfoStack.Visibility = Visibility.Visible;
                        lvSummaryInfoReports.ItemsSource = ResultedTable.DefaultView;
                    }
                    else
                    {
                        otherContentGrid.Visibility = Visibility.Collapsed;
                        this.ADInfoStack.Visibility = Visibility.Collapsed;
                        this.EmptyGrid.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the controls keep whatever state they had reached.
                ActiveErrorLogWriter.WriteToLog(Module_Name, "DisplayReport", ex.Message);
            }
        }
        /// <summary>
        /// Shows a table the caller already holds, without querying; the filter toolbar uses it.
        /// Rows always go to lvAdminReports, with none of the AD_Summary handling or the bold first
        /// column.
        /// </summary>
        public void DisplayReport(DataTable ResultedTable)
        {
            try
            {
                lvAdminReports.Columns.Clear();
                lvSummaryInfoReports.Columns.Clear();
                // An empty or null table shows EmptyGrid, the same as the query overload.
                if (ResultedTable != null && ResultedTable.Rows.Count > 0)
                {
                    this.EmptyGrid.Visibility = Visibility.Collapsed;
                    foreach (DataColumn column in ResultedTable.Columns)
                    {
                        DataGridTextColumn newColumn = new DataGridTextColumn();
                        // Same width rule as the query overload: automatic for two columns,
                        // otherwise 200 to 900.
                        if (ResultedTable.Columns.Count == 2)
                            newColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                        else
                        {
                            newColumn.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                            newColumn.MaxWidth = 900;
                            newColumn.MinWidth = 200;
                        }
                        Style columnStyle = new Style(typeof(TextBlock));
                        columnStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        newColumn.ElementStyle = columnStyle;
                        Style textstyle = new Style(typeof(TextBox));
                        textstyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                        newColumn.EditingElementStyle = textstyle;
                        string coloumnName = column.ColumnName;
                        newColumn.Binding = new Binding(coloumnName);
                        newColumn.Header = coloumnName.Replace('_', ' ');

                        lvAdminReports.Columns.Add(newColumn);

                    }
                    lvAdminReports.ItemsSource = ResultedTable.DefaultView;
                    lvAdminReports.Visibility = Visibility.Visible;
                    otherContentGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    otherContentGrid.Visibility = Visibility.Collapsed;
                    this.ADInfoStack.Visibility = Visibility.Collapsed;
                    this.EmptyGrid.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(Module_Name, "DisplayReport", ex.Message);
            }
        }
        /// <summary>
        /// Maps a summary row's category and text to a query on the ADInformation table. The query
        /// is stored in SavedQuery so export and email reuse it, then shown through
        /// DisplayReport(SavedQuery), which routes it to the drill-down grid.
        /// </summary>
        public void GetSelectedSummaryResult(string SelectedCategory, string SelectedString)
        {
            try
            {
                // Runs first so that time-based rows show the day panel, and a SummaryInfoValue of
                // 0 becomes 7 before the cutoff date below is computed.
                ShowOptions(SelectedString);
                string Sourcedata = "ADInformation";
                // Row text is matched exactly. Text in the User or Group category that matches
                // none of the branches sets no query and displays nothing, so SavedQuery keeps its
                // previous value.
                if (SelectedCategory == "User")
                {
                    if (SelectedString == "Total number of users")
                    {
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADSPath,[description] as Description,[displayname] as [Display Name],[mobile] as Mobile,[homephone] as [Home Phone],[memberof] as [Member Of],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[accountexpires] as [Account Expires],[streetaddress] as [Street Address] from [" + Sourcedata + "] where [objectclass] = 'user'";
                        DisplayReport(SavedQuery);

                    }
                    else if (SelectedString == "Number of recently created users")
                    {
                        // The cutoff is midnight today minus SummaryInfoValue days, written as
                        // "yyyy-MM-dd HH:mm:ss"; with 7 it is midnight seven days ago. The query
                        // compares it as text with whencreated, so stored values must use the same
                        // format to order correctly.
                        object recencyDate = new object();
                        DateTime dtdays = DateTime.Now.Date;
                        DateTime dtFiltered = dtdays.AddDays(-SummaryInfoValue);
                        recencyDate = dtFiltered.ToString("yyyy-MM-dd HH:mm:ss");
                        // Formatting with "{0}" returns the same text, so recencyDate is
                        // unchanged.
                        recencyDate = string.Format("{0}", recencyDate);
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADSPath,[description] as Description,[displayname] as [Display Name],[mobile] as Mobile,[homephone] as [Home Phone],[memberof] as [Member Of],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[accountexpires] as [Account Expires],[streetaddress] as [Street Address] from [" + Sourcedata + "] where [whencreated] > '" + recencyDate + "'and [objectclass] = 'user'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of recently modified users")
                    {
                        // Same cutoff as above, compared with whenchanged to find users modified
                        // after it.
                        object recencyDate = new object();
                        DateTime dtdays = DateTime.Now.Date;
                        DateTime dtFiltered = dtdays.AddDays(-SummaryInfoValue);
                        recencyDate = dtFiltered.ToString("yyyy-MM-dd HH:mm:ss");
                        recencyDate = string.Format("{0}", recencyDate);
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADSPath,[description] as Description,[displayname] as [Display Name],[mobile] as Mobile,[homephone] as [Home Phone],[memberof] as [Member Of],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[accountexpires] as [Account Expires],[streetaddress] as [Street Address] from [" + Sourcedata + "] where [whenchanged] > '" + recencyDate + "'and [objectclass] = 'user'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of users whose password never expires")
                    {
                        // The flag columns are compared with the literal text 'True' or 'False',
                        // so they must be stored in exactly that form.
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADSPath,[description] as Description,[displayname] as [Display Name],[mobile] as Mobile,[homephone] as [Home Phone],[memberof] as [Member Of],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[accountexpires] as [Account Expires],[streetaddress] as [Street Address] from [" + Sourcedata + "] where [PasswordExpires] = 'False' and [objectclass] = 'user'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of disabled user accounts")
                    {
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADSPath,[description] as Description,[displayname] as [Display Name],[mobile] as Mobile,[homephone] as [Home Phone],[memberof] as [Member Of],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[accountexpires] as [Account Expires],[streetaddress] as [Street Address] from [" + Sourcedata + "] where [AccountDisabled] = 'True' and [objectclass] = 'user'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of locked-out user accounts")
                    {
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADSPath,[description] as Description,[displayname] as [Display Name],[mobile] as Mobile,[homephone] as [Home Phone],[memberof] as [Member Of],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[accountexpires] as [Account Expires],[streetaddress] as [Street Address] from [" + Sourcedata + "] where [LockedAccount] = 'True' and [objectclass] = 'user'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of user accounts that expires")
                    {
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADSPath,[description] as Description,[displayname] as [Display Name],[mobile] as Mobile,[homephone] as [Home Phone],[memberof] as [Member Of],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[accountexpires] as [Account Expires],[streetaddress] as [Street Address] from [" + Sourcedata + "] where [accountexpires] = 'True' and [objectclass] = 'user'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of users who have not logged on recently")
                    {
                        // Same cutoff, but this one keeps users whose lastlogon falls before it,
                        // meaning no logon inside the window.
                        object recencyDate = new object();
                        DateTime dtdays = DateTime.Now.Date;
                        DateTime dtFiltered = dtdays.AddDays(-SummaryInfoValue);
                        recencyDate = dtFiltered.ToString("yyyy-MM-dd HH:mm:ss");
                        recencyDate = string.Format("{0}", recencyDate);
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADSPath,[description] as Description,[displayname] as [Display Name],[mobile] as Mobile,[homephone] as [Home Phone],[memberof] as [Member Of],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[accountexpires] as [Account Expires],[streetaddress] as [Street Address] from [" + Sourcedata + "] where [lastlogon] < '" + recencyDate + "' and [objectclass] = 'user'";
                        DisplayReport(SavedQuery);
                    }
                }
                else if (SelectedCategory == "Group")
                {
                    // The group queries reuse the same column list and cutoff rule, filtered on
                    // objectclass 'group'.
                    if (SelectedString == "Total number of groups")
                    {
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[grouptype] as [Group Type],[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [objectclass] = 'group'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of recently created Groups")
                    {
                        object recencyDate = new object();
                        DateTime dtdays = DateTime.Now.Date;
                        DateTime dtFiltered = dtdays.AddDays(-SummaryInfoValue);
                        recencyDate = dtFiltered.ToString("yyyy-MM-dd HH:mm:ss");
                        recencyDate = string.Format("{0}", recencyDate);

                        SavedQuery = "Select [name] as Name,[mail] as Mail,[grouptype] as [Group Type],[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [whencreated] > '" + recencyDate + "'and [objectclass] = 'group'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of recently modified Groups")
                    {
                        object recencyDate = new object();
                        DateTime dtdays = DateTime.Now.Date;
                        DateTime dtFiltered = dtdays.AddDays(-SummaryInfoValue);
                        recencyDate = dtFiltered.ToString("yyyy-MM-dd HH:mm:ss");
                        recencyDate = string.Format("{0}", recencyDate);
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[grouptype] as [Group Type],[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [whenchanged] > '" + recencyDate + "'and [objectclass] = 'group'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of universal distribution groups")
                    {
                        // The group type is matched by its exact label text, such as 'Universal
                        // Distribution Group'.
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [grouptype]='Universal Distribution Group' and [objectclass] = 'group'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of global distribution groups")
                    {
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [grouptype]='Global Distribution Group' and [objectclass] = 'group'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of domain-local distribution groups")
                    {
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [grouptype]='Domain Local Distribution Group' and [objectclass] = 'group'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of domain-local security groups")
                    {
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [grouptype]='Domain Local Security Group' and [objectclass] = 'group'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of universal security groups")
                    {
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [grouptype]='Universal Security Group' and [objectclass] = 'group'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of global security groups")
                    {
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [grouptype]='Global Security Group' and [objectclass] = 'group'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of built-in groups")
                    {
                        SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [grouptype]='Built-in Group' and [objectclass] = 'group'";
                        DisplayReport(SavedQuery);
                    }
                }
                else if (SelectedCategory == "Computer")
                {
                    // The computer queries use their own column list, filtered on objectclass
                    // 'computer'.
                    if (SelectedString == "Total number of computer accounts")
                    {
                        SavedQuery = "Select [name] as Name,[description] as Description,[admincount] as [admin count],[memberof] as [Member of],[logoncount] as [Logon Count],[operatingsystem] as [Operating System],[operatingsystemversion] as [Operating System Version],[dnshostname] as [Host Name],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [objectclass] = 'computer'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of recently created computer accounts")
                    {
                        object recencyDate = new object();
                        DateTime dtdays = DateTime.Now.Date;
                        DateTime dtFiltered = dtdays.AddDays(-SummaryInfoValue);
                        recencyDate = dtFiltered.ToString("yyyy-MM-dd HH:mm:ss");
                        recencyDate = string.Format("{0}", recencyDate);
                        SavedQuery = "Select [name] as Name,[description] as Description,[admincount] as [admin count],[memberof] as [Member of],[logoncount] as [Logon Count],[operatingsystem] as [Operating System],[operatingsystemversion] as [Operating System Version],[dnshostname] as [Host Name],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [whencreated] > '" + recencyDate + "'and [objectclass] = 'computer'";
                        DisplayReport(SavedQuery);
                    }
                    else if (SelectedString == "Number of recently modified computer accounts")
                    {
                        object recencyDate = new object();
                        DateTime dtdays = DateTime.Now.Date;
                        DateTime dtFiltered = dtdays.AddDays(-SummaryInfoValue);
                        recencyDate = dtFiltered.ToString("yyyy-MM-dd HH:mm:ss");
                        recencyDate = string.Format("{0}", recencyDate);
                        SavedQuery = "Select [name] as Name,[description] as Description,[admincount] as [admin count],[memberof] as [Member of],[logoncount] as [Logon Count],[operatingsystem] as [Operating System],[operatingsystemversion] as [Operating System Version],[dnshostname] as [Host Name],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [whenchanged] > '" + recencyDate + "'and [objectclass] = 'computer'";
                        DisplayReport(SavedQuery);
                    }
                    else
                    {
                        // Any other computer row names an operating system. The text is taken
                        // before the first ':' and then after "running ", so "Computers running
                        // OS-A" gives "OS-A". If "running " is absent, index 1 throws and the
                        // catch logs it.
                        string Query = SelectedString.Split(':')[0].ToString().Split(new string[] { "running " }, StringSplitOptions.RemoveEmptyEntries)[1];
                        // Single quotes are doubled so that a name such as O'S stays inside the
                        // SQL literal.
                        SavedQuery = "Select [name] as Name,[description] as Description,[admincount] as [admin count],[memberof] as [Member of],[logoncount] as [Logon Count],[operatingsystem] as [Operating System],[operatingsystemversion] as [Operating System Version],[dnshostname] as [Host Name],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [operatingsystem] = '" + Query.Replace("'", "''") + "'and [objectclass] = 'computer'";
                        DisplayReport(SavedQuery);
                    }
                }
                else
                {
                    // Every category other than User, Group and Computer is treated as an
                    // organizational-unit row.
                    if (SelectedString == "Total number of Organizational Units")
                    {
                        string Query = "Select [name] as Name,[description] as Description,[distinguishedname] as [Distinguished Name],[gplink] as [GP link],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + Sourcedata + "] where [objectclass] = 'organizationalUnit'";
                        SavedQuery = Query;
                        DisplayReport(Query);

                    }
                    else
                    {
                        // The row text is split on single quotes and must have at least three
                        // parts. For "user(s) in 'Sales' (OU=Sales,DC=x)" this gives "user(s) in
                        // ", "Sales" and " (OU=Sales,DC=x)"; fewer parts throw and are logged.
                        string[] Splitted = SelectedString.Split(new Char[] { '\'' });
                        if (Splitted[0] != null)
                        {
                            if (Splitted[2].Contains("("))
                            {
                                // Takes the text between the first '(' and the next ')' as the OU
                                // name, so " (OU=Sales,DC=x)" gives "OU=Sales,DC=x".
                                string Value = Splitted[2].Split(new Char[] { '(' }, 2)[1].Split(new Char[] { ')' }, 2)[0];
                                GetQueryUsingType(Sourcedata, Splitted, Value);
                            }
                            else
                                GetQueryUsingType(Sourcedata, Splitted);
                            // GetQueryUsingType has set SavedQuery by this point; if it failed,
                            // the previous SavedQuery is displayed.
                            DisplayReport(SavedQuery);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(Module_Name, "GetSelectedSummaryResult", ex.Message);
            }
        }

        private void GetQueryUsingType(string SourceData, string[] splittedvalue, string OUName = null)
        {
            // The database type picks the SQL form: "Application_Database" joins strings with ||,
            // while any other type uses + and compares ou case-sensitively.
            string type = new DataBaseTables().CheckDBType();
            try
            {
                if (type == "Application_Database")
                {
                    string ObjClass;
                    // The quoted OU name taken from the row text.
                    string Value = splittedvalue[1];
                    // The first text part decides the object class: "user(s)" gives users,
                    // "group(s)" gives groups, and anything else gives computers.
                    if (splittedvalue[0].Contains("user(s)"))
                    {
                        ObjClass = "user";
                        // Without an OU path, a subquery finds the largest distinguishedname among
                        // rows whose ou equals Value, and the outer query keeps objects whose
                        // distinguishedname ends with it. When several OUs share the name, max
                        // keeps only the lexically largest one.
                        if (OUName == null)
                            SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADSPath,[description] as Description,[displayname] as [Display Name],[mobile] as Mobile,[homephone] as [Home Phone],[memberof] as [Member Of],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[accountexpires] as [Account Expires],[streetaddress] as [Street Address] from [" + SourceData + "] where [objectclass] = '" + ObjClass + "' and [distinguishedname] like ('%'||(select max([distinguishedname]) from [" + SourceData + "] where ou ='" + Value + "'))";
                        else
                            SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADSPath,[description] as Description,[displayname] as [Display Name],[mobile] as Mobile,[homephone] as [Home Phone],[memberof] as [Member Of],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[accountexpires] as [Account Expires],[streetaddress] as [Street Address] from [" + SourceData + "] where [objectclass] = 'user' and [distinguishedname] like '%" + OUName + "'";
                    }
                    else if (splittedvalue[0].Contains("group(s)"))
                    {
                        ObjClass = "group";
                        // Same subquery rule as for users, limited to groups.
                        if (OUName == null)
                            SavedQuery = "Select [name] as Name,[mail] as Mail,[grouptype] as [Group Type],[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + SourceData + "] where [objectclass] = '" + ObjClass + "' and [distinguishedname] like ('%'||(select max([distinguishedname]) from [" + SourceData + "] where ou ='" + Value + "'))";
                        else
                            SavedQuery = "Select [name] as Name,[mail] as Mail,[grouptype] as [Group Type],[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + SourceData + "] where [objectclass] = 'group' and [distinguishedname] like '%" + OUName + "'";
                    }
                    else
                    {
                        ObjClass = "computer";
                        // Same subquery rule, limited to computers.
                        if (OUName == null)
                            SavedQuery = "select [name] as Name,[description] as Description,[admincount] as [admin count],[memberof] as [Member of],[logoncount] as [Logon Count],[operatingsystem] as [Operating System],[operatingsystemversion] as [Operating System Version],[dnshostname] as [Host Name],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + SourceData + "] where [objectclass] = '" + ObjClass + "' and [distinguishedname] like ('%'||(select max([distinguishedname]) from [" + SourceData + "] where ou ='" + Value + "'))";
                        else
                            SavedQuery = "Select [name] as Name,[description] as Description,[admincount] as [admin count],[memberof] as [Member of],[logoncount] as [Logon Count],[operatingsystem] as [Operating System],[operatingsystemversion] as [Operating System Version],[dnshostname] as [Host Name],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + SourceData + "] where [objectclass] = 'computer' and [distinguishedname] like '%" + OUName + "'";
                    }
                }
                else
                {
                    string ObjClass;
                    string Value = splittedvalue[1];
                    if (splittedvalue[0].Contains("user(s)"))
                    {
                        ObjClass = "user";
                        // Same queries as above, but joined with + and with the ou comparison
                        // under a case-sensitive collation, so 'sales' does not match 'Sales'.
                        if (OUName == null)
                            SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADSPath,[description] as Description,[displayname] as [Display Name],[mobile] as Mobile,[homephone] as [Home Phone],[memberof] as [Member Of],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[accountexpires] as [Account Expires],[streetaddress] as [Street Address] from [" + SourceData + "] where [objectclass] = '" + ObjClass + "' and [distinguishedname] like ('%'+(select max([distinguishedname]) from [" + SourceData + "] where ou ='" + Value + "' COLLATE SQL_Latin1_General_CP1_CS_AS))";
                        else
                            SavedQuery = "Select [name] as Name,[mail] as Mail,[adspath] as ADSPath,[description] as Description,[displayname] as [Display Name],[mobile] as Mobile,[homephone] as [Home Phone],[memberof] as [Member Of],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[accountexpires] as [Account Expires],[streetaddress] as [Street Address] from [" + SourceData + "] where [objectclass] = 'user' and [distinguishedname] like '%" + OUName + "'";
                    }
                    else if (splittedvalue[0].Contains("group(s)"))
                    {
                        ObjClass = "group";
                        if (OUName == null)
                            SavedQuery = "Select [name] as Name,[mail] as Mail,[grouptype] as [Group Type],[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + SourceData + "] where [objectclass] = '" + ObjClass + "' and [distinguishedname] like ('%'+(select max([distinguishedname]) from [" + SourceData + "] where ou ='" + Value + "' COLLATE SQL_Latin1_General_CP1_CS_AS))";
                        else
                            SavedQuery = "Select [name] as Name,[mail] as Mail,[grouptype] as [Group Type],[adspath] as ADsPath,[description] as Description,[samaccountname] as [Logon Name],[member] as [Members],[memberof] as [Member of],[proxyaddresses] as [Proxy Address],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + SourceData + "] where [objectclass] = 'group' and [distinguishedname] like '%" + OUName + "'";
                    }
                    else
                    {
                        ObjClass = "computer";
                        if (OUName == null)
                            SavedQuery = "select [name] as Name,[description] as Description,[admincount] as [admin count],[memberof] as [Member of],[logoncount] as [Logon Count],[operatingsystem] as [Operating System],[operatingsystemversion] as [Operating System Version],[dnshostname] as [Host Name],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + SourceData + "] where [objectclass] = '" + ObjClass + "' and [distinguishedname] like ('%'+(select max([distinguishedname]) from [" + SourceData + "] where ou ='" + Value + "' COLLATE SQL_Latin1_General_CP1_CS_AS))";
                        else
                            SavedQuery = "Select [name] as Name,[description] as Description,[admincount] as [admin count],[memberof] as [Member of],[logoncount] as [Logon Count],[operatingsystem] as [Operating System],[operatingsystemversion] as [Operating System Version],[dnshostname] as [Host Name],[lastlogon] as [Last Logon],[lastlogoff] as [Last Logoff],[whenchanged] as [When Changed],[whencreated] as [When Created] from [" + SourceData + "] where [objectclass] = 'computer' and [distinguishedname] like '%" + OUName + "'";
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and SavedQuery keeps its earlier value.
                ActiveErrorLogWriter.WriteToLog(Module_Name, "GetQueryUsingType", ex.Message);
            }
        }
        #region Data Collection...
        public void CollectData()
        {
            try
            {
                // The filter toolbar button is collapsed every time data is collected.
                btnFilterToolbar.Visibility = Visibility.Collapsed;
                // Copies the control's report and server details into the collector before any
                // collection call.
                DelegateReportCollection DelReports = new DelegateReportCollection();
                DelReports.DBName = this.DBName;
                DelReports.ReportName = this.ReportName;
                DelReports.ReportText = this.ReportText;
                DelReports.SelectedServerFQDN = this.SelectedServerFQDN;
                DelReports.CategoryName = this.CategoryName;
                DelReports.CategoryText = this.CategoryText;
                if (this.ReportName == "Unused_PublicFolders")
                {
                    // The day count comes from the text box. int.Parse throws on empty or
                    // too-large text, which is logged, and then no collection runs.
                    DelReports.TotalNumberofDays = int.Parse(TxtNumberofDays.Text);
                    DelReports.CollectResultantData(null, null);
                }
                else if (this.ReportName == "GrouppolicyPermission")
                {
                    // GrouppolicyPermission first asks for policies in a modal dialog owned by the
                    // main window.
                    PolicyCategory policyCategory = new PolicyCategory();
                    policyCategory.SelectedServerFQDN = SelectedServerFQDN;
                    policyCategory.Owner = Application.Current.MainWindow;
                    Nullable<bool> status = policyCategory.ShowDialog();
                    // Only OK stores the selection and the type dictionary, which DisplayReport
                    // later reads, and then collects.
                    if (status == true)
                    {
                        PolicyList = policyCategory.policyselection;
                        getpolicytype = policyCategory.getdvalues;
                        DelReports.CollectResultantData(PolicyList, getpolicytype);
                    }
                    else
                    {
                        // On cancel a frmstatusUpdater is created and closed, and no collection
                        // runs.
                        frmstatusUpdater stsupd = new frmstatusUpdater();
                        stsupd.Close();
                    }
                }
                else
                {
                    // Every other report is collected with no policy arguments.
                    DelReports.CollectResultantData(null, null);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(Module_Name, "CollectData", ex.Message);
            }
        }
        #endregion
        private void btnFilterToolbar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Loads the whole report table so that the filter runs in memory on the rows now
                // stored.
                DataTable dtValue = new DataTable();
                DataBaseTables DB = new DataBaseTables();
                DB.GetResultedTable(this.DBName, "Select * from " + this.ReportName, ref dtValue);
                FilterDiag fl = new FilterDiag(dtValue);
                fl.ShowInTaskbar = false;
                fl.Owner = Application.Current.MainWindow;
                fl.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // Modal. The filter expression is read from the dialog's text box after it closes.
                fl.ShowDialog();
                String Query = fl.txtFilterText.Text;
                if (!string.IsNullOrEmpty(Query))
                {
                    // DataTable.Select evaluates the expression. No match yields an empty table,
                    // because CopyToDataTable throws on an empty row sequence.
                    if (dtValue.Select(Query).Length == 0)
                        dtValue = new DataTable();
                    else
                        dtValue = DataTableExtensions.CopyToDataTable(dtValue.Select(Query));
                    // Shows the filtered rows, then stores the same expression as a SQL where
                    // clause for DisplayReport, export and email, so the expression must be valid
                    // both as a DataTable filter and as SQL.
                    DisplayReport(dtValue);
                    IsFiltered = true;
                    FilteredQuery = "Select * from " + this.ReportName + " where " + Query;
                }
                else
                {
                    // Empty text clears the filter and shows the whole table again.
                    FilteredQuery = null;
                    IsFiltered = false;
                    DisplayReport();
                }
            }
            catch (Exception ex)
            {
                // A bad filter expression makes Select throw; it is logged here and the grid keeps
                // its previous contents.
                ActiveErrorLogWriter.WriteToLog(Module_Name, "Filter", ex.Message);
            }
        }


        #endregion

        #region SummaryReport Loaded Event...
        private void lstSummaryreport_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Every selected row is processed in turn, and each pass overwrites the shared
                // drill-down state, so the last selected row decides what is shown.
                ListView lb = sender as ListView;
                foreach (DataRowView SelectedRow in lb.SelectedItems)
                {

                    lvSummaryInfoReports.ItemsSource = null;
                    lvSummaryInfoReports.Columns.Clear();
                    // Row[1] is cut at its first ':', so "Total number of users: 42" gives "Total
                    // number of users"; Row[0] is the category.
                    selectedreportValuetoRefresh = SelectedRow.Row[1].ToString().Split(':')[0].ToString();
                    SelectedCategorytoRefresh = SelectedRow.Row[0].ToString();
                    // Swaps Detail for Back while a drill-down is open.
                    btnDetail.Visibility = Visibility.Collapsed;
                    this.BtnBack.Visibility = Visibility.Visible;
                    GetSelectedSummaryResult(SelectedCategorytoRefresh, selectedreportValuetoRefresh);
                    // The day count is added only when non-zero. For a row without a day panel,
                    // ShowOptions inside GetSelectedSummaryResult has already reset it to 0, so
                    // "Total number of users" has no suffix.
                    if (SummaryInfoValue != 0)
                    this.TxtBlock.Text = selectedreportValuetoRefresh.Trim() + " in the last " + SummaryInfoValue + " days.";
                    else
                        this.TxtBlock.Text = selectedreportValuetoRefresh.Trim();
                }
            }


            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(Module_Name, "lvSummaryReports_MouseDoubleClick", ex.Message);
            }
        }

        private void TxtDetail_Click(object sender, RoutedEventArgs e)
        {
            // Detail and Back share this handler: a visible btnDetail means the top-level summary
            // is showing, while a collapsed one means a drill-down is open and this acts as Back.
            if (btnDetail.Visibility == Visibility.Visible)
            {
                var lb = lstSummaryreport;
                 

                if ((lb as ListView).SelectedItems.Count > 0)
                {                    
                    // Casting e to MouseButtonEventArgs gives null for a plain routed event, and
                    // the double-click handler never reads e.
                    lstSummaryreport_MouseDoubleClick(lb, e as MouseButtonEventArgs);
                }
                else
                    System.Windows.MessageBox.Show("Select any row from the summary report and click details, to view the detailed information about the selected row. You can also double click the row to get detailed information about the selected row.", "Summary Details", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // Back clears the drill-down state and sets the day count to 7.
                // ShowOptions("AD_Summary") matches no option, hides the day panel and sets
                // SummaryInfoValue to 0; the summary list already bound is shown again without a
                // new query.
                selectedreportValuetoRefresh = string.Empty;
                SavedQuery = string.Empty;
                SummaryInfoValue = 0;
                TxtNumberofDays.Text = "7";
                ShowOptions(this.ReportName);
                btnDetail.Visibility = Visibility.Visible;
                this.BtnBack.Visibility = Visibility.Collapsed;
                this.TxtBlock.Text = "AD Summary";
                this.lstSummaryreport.Visibility = Visibility.Visible;
                this.lvSummaryInfoReports.Visibility = Visibility.Collapsed;
            }
        }
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text that contains a non-digit, so "12a" is refused; deleting
            // characters can still leave the box empty.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // At load AD_Summary passes the drill-down text, which starts empty, so the day panel
            // is hidden; the filter button is hidden as well.
            if (ReportName == "AD_Summary")
            {
                ShowOptions(this.selectedreportValuetoRefresh);
                this.btnFilterToolbar.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Other reports pass their own name, so only Unused_PublicFolders shows the day
                // panel.
                ShowOptions(ReportName);
            }

        }
        private void ShowOptions(string ReportNameValue)
        {
            // A null name changes nothing. Any other name first turns a SummaryInfoValue of 0 into
            // the default 7.
            if (ReportNameValue != null)
            {
                if (SummaryInfoValue == 0)
                    SummaryInfoValue = 7;
                // Names with a day panel show it with their own label. For example,
                // "Unused_PublicFolders" with 0 shows the panel and leaves SummaryInfoValue at 7.
                if (ReportNameValue.Equals("Unused_PublicFolders"))
                {
                    OptionStckPnl.Visibility = Visibility.Visible;
                    OptionLblTxt.Content = "Unused public Folder for the past";
                    OptionLblPastTxt.Content = "days";
                }
                else if (ReportNameValue.Equals("Number of recently created users"))
                {
                    OptionStckPnl.Visibility = Visibility.Visible;
                    OptionLblTxt.Content = "Recently created Users in the last";
                    OptionLblPastTxt.Content = "days";
                }
                else if (ReportNameValue.Equals("Number of recently modified users"))
                {
                    OptionStckPnl.Visibility = Visibility.Visible;
                    OptionLblTxt.Content = "Recently modified Users in the last";
                    OptionLblPastTxt.Content = "days";
                }
                else if (ReportNameValue.Equals("Number of users who have not logged on recently"))
                {
                    OptionStckPnl.Visibility = Visibility.Visible;
                    OptionLblTxt.Content = "Users who have not Logged on Recently in the last";
                    OptionLblPastTxt.Content = "days";
                }
                else if (ReportNameValue.Equals("Number of recently created Groups"))
                {
                    OptionStckPnl.Visibility = Visibility.Visible;
                    OptionLblTxt.Content = "Recently created Groups in the last";
                    OptionLblPastTxt.Content = "days";
                }
                else if (ReportNameValue.Equals("Number of recently modified Groups"))
                {
                    OptionStckPnl.Visibility = Visibility.Visible;
                    OptionLblTxt.Content = "Recently  modified Groups in the last";
                    OptionLblPastTxt.Content = "days";
                }
                else if (ReportNameValue.Equals("Number of recently created computer accounts"))
                {
                    OptionStckPnl.Visibility = Visibility.Visible;
                    OptionLblTxt.Content = "Recently created Computer Account in the last";
                    OptionLblPastTxt.Content = "days";
                }
                else if (ReportNameValue.Equals("Number of recently modified computer accounts"))
                {
                    OptionStckPnl.Visibility = Visibility.Visible;
                    OptionLblTxt.Content = "Recently modified Computer Account in the last";
                    OptionLblPastTxt.Content = "days";

                }
                else
                {
                    // Any other name hides the panel and sets SummaryInfoValue back to 0, so
                    // titles and exports add no day suffix.
                    OptionStckPnl.Visibility = Visibility.Collapsed;
                    SummaryInfoValue = 0;
                }
            }
        }


        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Applies the typed day count, which TxtNumberofDays_TextChanged has already
                // parsed into SummaryInfoValue.
                if (!string.IsNullOrEmpty(TxtNumberofDays.Text))
                {
                    if (ReportName == "AD_Summary")
                    {
                        // AD_Summary updates the title and re-runs the current drill-down with the
                        // new window. When no drill-down is open, the empty row text matches no
                        // branch and nothing is queried.
                        if (SummaryInfoValue != 0)
                            this.TxtBlock.Text = selectedreportValuetoRefresh.Trim() + " in the last " + SummaryInfoValue + " days.";
                        else
                            this.TxtBlock.Text = selectedreportValuetoRefresh.Trim();
                        GetSelectedSummaryResult(SelectedCategorytoRefresh, selectedreportValuetoRefresh);
                    }
                    else if (ReportName == "Unused_PublicFolders")
                    {
                        // Unused_PublicFolders collects again with the new day count and then
                        // redisplays; other reports do nothing here.
                        CollectData();
                        DisplayReport();
                    }
                }
                else
                {
                    // Empty text only shows a warning and runs nothing.
                    MessageBox.Show("Enter a vaild value, in number of days field to view the " + this.ReportText + " report.", this.ReportText, MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(Module_Name, "Image_MouseDown", ex.Message);
            }
        }

        private void TxtNumberofDays_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(TxtNumberofDays.Text))
                {
                    // Parses every non-empty change. Text that is not a number or is too large
                    // throws and is logged, and SummaryInfoValue keeps its old value.
                    SummaryInfoValue = int.Parse(TxtNumberofDays.Text.ToString());
                    // A value of 0 triggers a warning naming the open drill-down on AD_Summary, or
                    // ReportText otherwise.
                    if (SummaryInfoValue == 0)
                    {
                        if (ReportName == "AD_Summary")
                            MessageBox.Show("Enter a vaild value, in number of days field to view the " + selectedreportValuetoRefresh + " report.", selectedreportValuetoRefresh, MessageBoxButton.OK, MessageBoxImage.Warning);
                        else
                            MessageBox.Show("Enter a vaild value, in number of days field to view the " + this.ReportText + " report.", this.ReportText, MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Resetting the text to "7" raises this handler again, which sets
                        // SummaryInfoValue to 7.
                        TxtNumberofDays.Text = "7";
                    }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(Module_Name, "TxtNumberofDays_TextChanged", ex.Message);
            }
        }
    }
}
