/*
 * Loads the results of a named audit report into this control and lets the user sort the resulting
 * list. LoadFromDB branches on SelectedNameReportName. Most reports build a bracketed filter
 * string from AuditViewer.filterConditions, open a modal FrmDisplay for each list box name, and
 * then take the table left in virtualOutput. From that table they rebuild the grid columns, draw a
 * stacked bar chart for the top-user reports, and update the count and date labels. The four site
 * administration reports instead reorder virtualOutput and regroup its columns through
 * setsortingcolumn. Sorting_Click keeps the current sort column and adorner in fields between
 * clicks. The helpers map list box names, category captions and table names to each other, and
 * turn filter labels into SQL operators.
 */
namespace IxneVio.Audit
{
    using MailSuite.Support;
    using BarSeriesAxis = Mail_Analytics.User_Control.BarSeriesAxis;
    using System.Windows.Controls.DataVisualization.Charting;
    using System.Data.SQLite;
    using System.Collections.Generic;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Linq;
    using System.Windows.Input;
    using System.Data;
    using System.Windows.Data;
    using System.ComponentModel;
    using System.Windows.Documents;

    /// <summary>
    /// Interaction logic for NamedReports.xaml.
    /// </summary>
    public partial class NamedReports : UserControl
    {
        /// <summary>
        /// Returns nothing; every result is written into this control's fields and child controls.
        /// startDate and endDate must be text that DateTime.Parse accepts, and allListBoxes is
        /// passed whole to each dialog as well as driving the outer loop.
        /// </summary>
        private void LoadFromDB(List<string> allListBoxes, short dbType, string startDate, string endDate)
        {
            // Any exception that escapes the inner handlers is logged under "LoadFromDB()" and
            // swallowed. The control then stays in whatever partly updated state it had reached.
            try
            {
                string methodName = "LoadFromDB";
                string whereCondition = string.Empty;
                List<string> filterOptions = new List<string>();
                // Only the four site administration report names skip this branch; every other
                // name, including unknown ones, goes through the per-list-box path.
                if (SelectedNameReportName != "AuditsiteAdministrationSP5" && SelectedNameReportName != "AuditsiteAdministration5" && SelectedNameReportName != "AuditsiteAdministrationSP6" && SelectedNameReportName != "AuditsiteAdministration7")
                {
                    // Matching is against the lowercased ColumnName and must be exact. A column
                    // named "ClientIP" is hidden, but a column whose name merely contains one of
                    // these words is still shown.
                    string[] lstForRemove = new string[] {
                    "category", "tenantname", "operationsarray", "result index", "result count", "identity", "sessionindex", "current date", "creationtime", "id", "operation", "organizationid", "recordtype", "userkey", "usertype", "version", "workload", "clientip", "userid", "eventsource", "listitemuniqueid", "site", "useragent", "webid", "azureactivedirectoryeventtype",
                    "actorcontextid", "intersystemsid", "intrasystemid", "targetcontextid", "currentdate", "collecteddate", "creations date","userarray","useragent"};

                    // Each list box name runs a complete pass: a new dialog, a fresh filter, a
                    // rebuilt grid and chart. The controls therefore end up showing the last pass.
                    // A failure inside one pass is logged and the loop moves on to the next name.
                    foreach (string item1 in allListBoxes)
                    {
                        try
                        {
                            // Reset at the start of every pass so that clauses from an earlier
                            // list box do not carry over into this one.
                            whereCondition = string.Empty;
                            filterOptions.Clear();
                            FrmDisplay frmDisplay = new FrmDisplay(true);
                            frmDisplay.AuditReportId = SelectedNameReportName;

                            // The filter string is rebuilt only when the shared list has entries.
                            // When it is empty, the static FrmDisplay.AuditFilterQuery keeps
                            // whatever value an earlier call left in it.
                            if (AuditViewer.filterConditions.Count > 0)
                            {
                                try
                                {
                                    foreach (ListViewItemSource item in AuditViewer.filterConditions)
                                    {
                                        try
                                        {
                                            // Entries saved for other reports are skipped. If none
                                            // match, whereCondition stays empty and an empty query
                                            // is stored below.
                                            if (item.ReportName == SelectedNameReportName)
                                            {
                                                // The label becomes an operator such as "=" or
                                                // "like", and the value has its single quotes
                                                // doubled so it stays inside the quoted literal.
                                                string @operator = GetCondition(item.Condition);
                                                string filterValue = EscapeFilterValue(item.Value);
                                                switch (item.DataType)
                                                {
                                                    case "System.String":
                                                        // Only string fields get wildcards for "contains".
                                                        // For example, Field "User", label "contains", value
                                                        // "ann" and operand "and" append "[User] like
                                                        // '%ann%' and".
                                                        if (@operator == "like")
                                                        {
                                                            whereCondition += string.Format("[{0}] {1} '%{2}%' {3}", item.Field, @operator, filterValue, AuditFilter.FilterOperand);
                                                        }
                                                        else
                                                        {
                                                            whereCondition += string.Format("[{0}] {1} '{2}' {3}", item.Field, @operator, filterValue, AuditFilter.FilterOperand);
                                                        }
                                                        break;
                                                    case "System.DateTime":
                                                        // The check reads Valuestore.DBType rather than the
                                                        // dbType argument. Access SQL delimits date literals
                                                        // with #, so the value is written as #value#; other
                                                        // sources get a quoted literal.
                                                        if (Valuestore.DBType == (short)DBSource.Access)
                                                        {
                                                            whereCondition += string.Format("[{0}] {1} #{2}# {3}", item.Field, @operator, filterValue, AuditFilter.FilterOperand);
                                                        }
                                                        else
                                                        {
                                                            whereCondition += string.Format("[{0}] {1} '{2}' {3}", item.Field, @operator, filterValue, AuditFilter.FilterOperand);
                                                        }
                                                        break;
                                                    // Any other type is quoted as text as well. A "like"
                                                    // operator reaching this case gets no % wildcards,
                                                    // so it matches only the whole value.
                                                    default:
                                                        whereCondition += string.Format("[{0}] {1} '{2}' {3}", item.Field, @operator, filterValue, AuditFilter.FilterOperand);
                                                        break;
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure on one entry is logged, and the loop
                                            // continues with the next entry; the clauses already
                                            // appended stay in place.
                                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                                }
                                if (whereCondition.Length > 0 && AuditFilter.FilterOperand == "and")
                                {
                                    // The filter loop appends the operand after every clause with
                                    // no trailing space, so the string ends in " and" or " or".
                                    // For "and", dropping 3 characters leaves a trailing space,
                                    // which the Trim below removes. For example, "[User] = 'a'
                                    // and" becomes "[User] = 'a'". This runs only when at
                                    // least one entry matched this
                                    // report.
                                    whereCondition = whereCondition.Substring(0, whereCondition.Length - 3);
                                }
                                else if (whereCondition.Length > 0)
                                {
                                    // Any operand other than "and" loses two characters here,
                                    // which suits "or". For example, "[A] = 'x' or" becomes "[A] =
                                    // 'x' ", and the Trim below removes the space.
                                    whereCondition = whereCondition.Substring(0, whereCondition.Length - 2);
                                }
                                whereCondition = whereCondition.Trim();
                                // The query is held in a static property shared by every
                                // FrmDisplay instance, and it is in place before ShowDialog runs
                                // further down.
                                FrmDisplay.AuditFilterQuery = whereCondition;
                            }

                            // Hidden first; the top-user branches below make it visible again for
                            // their reports.
                            chartNamedReports.Visibility = Visibility.Hidden;
                            FrmDisplay.LoadExisting = true;
                            frmDisplay.AuditLstBoxNames = allListBoxes;
                            // DateTime.Parse follows the current culture. Text it cannot read
                            // throws, and the per-pass catch logs it and ends this pass before the
                            // dialog opens.
                            frmDisplay.AuditStartDate = DateTime.Parse(startDate);
                            frmDisplay.AuditEndDate = DateTime.Parse(endDate);
                            frmDisplay.selectedEventsFromUI = selectedEvents;

                            // These hold the names of the user and total columns and double as
                            // axis titles. They stay empty for reports outside the listed
                            // branches, and those reports never reach the chart section.
                            string username = string.Empty;
                            string totalcount = string.Empty;

                            // Collapsed by default, then shown again by the last two branches.
                            pnlSummarizeOption.Visibility = Visibility.Collapsed;
                            // The top-N count comes from txtTopUsersCount. Non-numeric text makes
                            // int.Parse throw, which ends this pass before the dialog is shown.
                            if (SelectedNameReportName == "AuditFolder9" || SelectedNameReportName == "AuditFolder9SP")
                            {
                                frmDisplay.TopFileUser = int.Parse(txtTopUsersCount.Text.Trim());
                                username = "User Name";
                                totalcount = "Total File Activity count";
                                eventPanel.Visibility = Visibility.Collapsed;
                                charttopuserReport.Visibility = Visibility.Visible;
                                chartNamedReports.Visibility = Visibility.Visible;
                            }
                            else if (SelectedNameReportName == "AuditSite6" || SelectedNameReportName == "AuditSite6SP")
                            {
                                frmDisplay.TopSiteUser = int.Parse(txtTopUsersCount.Text.Trim());
                                username = "User Name";
                                totalcount = "Total Site Admin Activity count";
                                chartNamedReports.Visibility = Visibility.Visible;
                            }
                            else if (SelectedNameReportName == "Auditmailbox6")
                            {
                                frmDisplay.TopMailboxUser = int.Parse(txtTopUsersCount.Text.Trim());
                                username = "User Name";
                                totalcount = "Total Exchange mailbox Activity count";
                                chartNamedReports.Visibility = Visibility.Visible;
                            }
                            else if (SelectedNameReportName == "AuditUser5")
                            {
                                frmDisplay.TopUserActivities = int.Parse(txtTopUsersCount.Text.Trim());
                                username = "User Name";
                                totalcount = "Total User admin Activity count";
                                eventPanel.Visibility = Visibility.Collapsed;
                                charttopuserReport.Visibility = Visibility.Visible;
                                chartNamedReports.Visibility = Visibility.Visible;
                            }
                            else if (SelectedNameReportName == "AuditGroup3")
                            {
                                frmDisplay.TopGroupActivities = int.Parse(txtTopUsersCount.Text.Trim());
                                username = "User Name";
                                totalcount = "Total Group admin Activity count";
                                eventPanel.Visibility = Visibility.Collapsed;
                                charttopuserReport.Visibility = Visibility.Visible;
                                chartNamedReports.Visibility = Visibility.Visible;
                            }
                            else if (SelectedNameReportName == "AuditRole3")
                            {
                                frmDisplay.TopRoleActivities = int.Parse(txtTopUsersCount.Text.Trim());
                                username = "User Name";
                                totalcount = "Total Role admin Activity count";
                                eventPanel.Visibility = Visibility.Collapsed;
                                charttopuserReport.Visibility = Visibility.Visible;
                                chartNamedReports.Visibility = Visibility.Visible;
                            }
                            else if (SelectedNameReportName == "AuditFolder8" || SelectedNameReportName == "AuditUser6" || SelectedNameReportName == "AuditUser8" || SelectedNameReportName == "AuditUser9" || SelectedNameReportName == "AuditFolder8SP" || SelectedNameReportName == "AuditSharing6" || SelectedNameReportName == "AuditSharing6SP")
                            {
                                username = "User Name";
                                totalcount = "Total Role admin Activity count";
                                eventPanel.Visibility = Visibility.Collapsed;
                                pnlSummarizeOption.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                pnlSummarizeOption.Visibility = Visibility.Visible;
                                grdSummary.Visibility = Visibility.Visible;
                            }
                            // ShowDialog blocks until the dialog closes. Only after that is
                            // virtualOutput read as the table for this pass.
                            frmDisplay.ShowDialog();
                            frmDisplay.mainDatatable = virtualOutput;


                            // Five of the charted reports replace the table with the result of
                            // GetAggregatedFileTable, built from a copy of virtualOutput's default
                            // view. AuditSite6, AuditSite6SP and Auditmailbox6 are charted from
                            // virtualOutput as it stands.
                            if (SelectedNameReportName == "AuditFolder9" || SelectedNameReportName == "AuditGroup3" || SelectedNameReportName == "AuditRole3" || SelectedNameReportName == "AuditUser5" || SelectedNameReportName == "AuditFolder9SP")
                            {
                                DataTable aggregatedTable = new DataTable();
                                aggregatedTable = GetAggregatedFileTable(virtualOutput.DefaultView.ToTable());
                                frmDisplay.mainDatatable = aggregatedTable;
                            }

                            var objListBox = lstFileActivities;
                            var objGridView = objFileGrid;


                            // A table with no columns leaves the existing grid columns in place.
                            if (frmDisplay.mainDatatable.Columns.Count > 0)
                            {
                                objGridView.Columns.Clear();
                                foreach (DataColumn objColumn in frmDisplay.mainDatatable.Columns)
                                {
                                    try
                                    {
                                        if (!lstForRemove.Contains(objColumn.ColumnName.ToLower()))
                                        {
                                            GridViewColumn gcol = new GridViewColumn();
                                            GridViewColumnHeader header = new GridViewColumnHeader();
                                            // The Caption serves as header text, Tag and binding
                                            // path. Sorting_Click later reads the Tag as the
                                            // property name to sort by.
                                            header.Content = objColumn.Caption;
                                            header.Tag = objColumn.Caption;
                                            header.Click += Sorting_Click;
                                            gcol.Header = header;
                                            // NaN lets the column size itself to its content.
                                            gcol.Width = double.NaN;
                                            // DataRowView exposes each field by column name.
                                            // Caption defaults to ColumnName, so the binding finds
                                            // the field unless a different caption was set.
                                            gcol.DisplayMemberBinding = new Binding(objColumn.Caption);
                                            objGridView.Columns.Add(gcol);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                                    }
                                }

                            }
                            // Every report listed here set username to "User Name" above, so
                            // dr[username] looks up that column for each row.
                            if (SelectedNameReportName == "AuditFolder9" || SelectedNameReportName == "AuditSite6" || SelectedNameReportName == "AuditFolder9SP" || SelectedNameReportName == "AuditSite6SP" || SelectedNameReportName == "Auditmailbox6" || SelectedNameReportName == "AuditUser5" || SelectedNameReportName == "AuditGroup3" || SelectedNameReportName == "AuditRole3")
                            {
                                List<ChartData> chartData = new List<ChartData>();
                                // One stacked series holds a SeriesDefinition per value column.
                                // The segments for the same user stack into a single bar.
                                var bsr = new StackedBarSeries();
                                foreach (DataColumn dc in frmDisplay.mainDatatable.Columns)
                                {
                                    try
                                    {
                                        chartData = new List<ChartData>();
                                        // Every column other than the user and total columns
                                        // becomes one stacked segment. For example, columns "User
                                        // Name", "Upload", "Download" and the total column give
                                        // two series, Upload and Download, each keyed by user
                                        // name.
                                        if (dc.ColumnName != username && dc.ColumnName != totalcount)
                                        {
                                            foreach (DataRow dr in frmDisplay.mainDatatable.DefaultView.ToTable().Rows)
                                            {
                                                try
                                                {
                                                    // A value that double.Parse rejects is logged, and
                                                    // only that row's point for this series is dropped.
                                                    chartData.Add(new ChartData { Key = dr[username].ToString(), Value = double.Parse(dr[dc.ColumnName].ToString()) });
                                                }
                                                catch (Exception e)
                                                {
                                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadFromDB()", e.Message);
                                                }
                                            }
                                            var _seriesdefinition = new SeriesDefinition();
                                            _seriesdefinition.Title = dc.ColumnName;
                                            _seriesdefinition.IndependentValueBinding = new Binding("Key");
                                            _seriesdefinition.DependentValueBinding = new Binding("Value");
                                            _seriesdefinition.ItemsSource = chartData;
                                            bsr.SeriesDefinitions.Add(_seriesdefinition);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadFromDB()", e.Message);
                                    }
                                }
                                // chartData is recreated for every column, so this tests the list
                                // from the last column visited. If that column was the user or
                                // total column, the list is empty and the chart is shown.
                                if (chartData.Count > 20)
                                {
                                    chartNamedReports.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    chartNamedReports.Visibility = Visibility.Visible;
                                }
                                // Series and axes from the previous pass are removed before the
                                // new ones are added.
                                chartNamedReports.Series.Clear();
                                chartNamedReports.Axes.Clear();
                                chartNamedReports.Series.Add(bsr);
                                chartNamedReports.Title = "";                              
                                // The bottom value axis is titled with the total-count label; the
                                // leading newline pushes the title text down one line.
                                chartNamedReports.Axes.Add(new BarSeriesAxis
                                {
                                    Orientation = AxisOrientation.X,
                                    Location = AxisLocation.Bottom,
                                    Title = System.Environment.NewLine + totalcount,
                                    TitleStyle = (Style)this.Resources["LinearAxisXStyle"],
                                    ShowGridLines = true,
                                });

                                // The left category axis lists the user names and takes its title
                                // from username.
                                chartNamedReports.Axes.Add(new CategoryAxis
                                {
                                    Orientation = AxisOrientation.Y,
                                    Location = AxisLocation.Left,
                                    Title = username + "  \n",
                                    TitleStyle = (Style)this.Resources["LinearAxisXStyle"],
                                });
                                
                            }


                            DataView dv = frmDisplay.mainDatatable.DefaultView; ;
                            objListBox.ItemsSource = dv;
                            // dv.Count counts the rows visible through the view, so it reflects
                            // any RowFilter the view carries.
                            if (dv != null && dv.Count > 0)
                            {
                                eventCount.Visibility = Visibility.Visible;
                                eventTitle.Visibility = Visibility.Visible;
                                dateValue.Visibility = Visibility.Visible;
                                collectionTimeTitle.Visibility = Visibility.Visible;
                                eventCount.Text = dv.Count.ToString();
                                objListBox.Visibility = Visibility.Visible;

                                lstFileActivities.Visibility = Visibility.Visible;
                                emptyTextBlock.Visibility = Visibility.Hidden;
                                eventCount.Text = dv.Count.ToString();
                            }
                            else
                            {                         
                                // On an empty result the placeholder text shows, the chart and
                                // list collapse, and the count reads 0.
                                emptyTextBlock.Visibility = Visibility.Visible;
                                chartNamedReports.Visibility = Visibility.Collapsed;
                                lstFileActivities.Visibility = Visibility.Collapsed;
                                eventCount.Text = "0";
                            }

                            // The range is read from the "Creation Date" column of dtdateValue,
                            // not from mainDatatable. Max and Min compare the boxed values, and
                            // the results are parsed and rewritten as yyyy/MM/dd. Both branches
                            // produce the same " (min to max)" text.
                            if (frmDisplay.mainDatatable.Rows.Count > 0)
                            {
                                var maxDate = dtdateValue.AsEnumerable().Max(row => row["Creation Date"]).ToString();
                                var minDate = dtdateValue.AsEnumerable().Min(row => row["Creation Date"]).ToString();
                                maxDate = DateTime.Parse(maxDate).ToString("yyyy/MM/dd");
                                minDate = DateTime.Parse(minDate).ToString("yyyy/MM/dd");
                                if (frmDisplay.mainDatatable.Columns.Contains("CurrentDate"))
                                {
                                    dateValue.Text = " (" + minDate + " to " + maxDate + ")";
                                }
                                else
                                {
                                    dateValue.Text = " (" + minDate + " to " + maxDate + ")";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures in one pass, including parse errors above, are logged here
                            // so the remaining list boxes still load.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadFromDB()", ex.Message);
                        }
                    }
                    // Shown once after all passes have finished, whether or not any of them
                    // succeeded.
                    totalGrid.Visibility = System.Windows.Visibility.Visible;
                }


                else if (SelectedNameReportName == "AuditsiteAdministrationSP5" || SelectedNameReportName == "AuditsiteAdministration5")
                {
                    // These two site administration reports hide the summary, event and chart-type
                    // panels and show only the table view and export button.
                    lstFileActivities.ItemsSource = null;
                    grdSummary.Visibility = Visibility.Collapsed;
                    pnlSummarySettings.Visibility = Visibility.Collapsed;
                    eventPanel.Visibility = Visibility.Collapsed;
                    pnlChartType.Visibility = Visibility.Collapsed;
                    grid.Visibility = Visibility.Visible;
                    grdTableDetails.Visibility = Visibility.Visible;
                    btnExport.Visibility = Visibility.Visible;
                    // The reordered table is kept in tblsorted and also assigned to
                    // objfrmdis.mainDatatable. virtualOutput receives a separate copy, so changes
                    // to virtualOutput leave tblsorted as it is.
                    tblsorted = Sortedoperation(virtualOutput.DefaultView.ToTable());
                    var objListBox = lstFileActivities;
                    objListBox.ItemsSource = null;
                    objfrmdis.mainDatatable = tblsorted;
                    virtualOutput = tblsorted.Copy();
                    // The loop stops after its first iteration, so only the first column's name
                    // reaches setsortingcolumn, which puts it first in the grid. A table with no
                    // columns skips the call.
                    foreach (var col in virtualOutput.Columns)
                    {
                        setsortingcolumn(col.ToString());
                        break;
                    }
                    DataView dv = objfrmdis.mainDatatable.DefaultView;
                    // AcceptChanges marks every row of the copy as unchanged.
                    virtualOutput.AcceptChanges();
                    // This rebinding replaces the virtualOutput view that setsortingcolumn
                    // attached, so the list shows tblsorted's rows under columns built from the
                    // copy's schema.
                    objListBox.ItemsSource = dv;

                }
                else if (SelectedNameReportName == "AuditsiteAdministrationSP6" || SelectedNameReportName == "AuditsiteAdministration7")
                {
                    // Same steps as the branch above, except that the table is reordered by
                    // SortedListvist.
                    lstFileActivities.ItemsSource = null;
                    grdSummary.Visibility = Visibility.Collapsed;
                    pnlSummarySettings.Visibility = Visibility.Collapsed;
                    eventPanel.Visibility = Visibility.Collapsed;
                    pnlChartType.Visibility = Visibility.Collapsed;
                    grid.Visibility = Visibility.Visible;
                    grdTableDetails.Visibility = Visibility.Visible;
                    btnExport.Visibility = Visibility.Visible;
                    tblsorted = SortedListvist(virtualOutput.DefaultView.ToTable());

                    var objListBox = lstFileActivities;
                    objListBox.ItemsSource = null;
                    objfrmdis.mainDatatable = tblsorted;
                    virtualOutput = tblsorted.Copy();
                    foreach (var col in virtualOutput.Columns)
                    {
                        setsortingcolumn(col.ToString());
                        break;
                    }
                    DataView dv = objfrmdis.mainDatatable.DefaultView;
                    virtualOutput.AcceptChanges();
                    objListBox.ItemsSource = dv;
                }

                // For reports outside this list, the event panel is shown unless the summary radio
                // button is checked. IsChecked is nullable, so "!= true" treats both null and
                // false as not checked.
                if (SelectedNameReportName != "AuditFolder8" && SelectedNameReportName != "AuditFolder9" && SelectedNameReportName != "AuditSite6" && SelectedNameReportName != "AuditFolder8SP" && SelectedNameReportName != "AuditFolder9SP" && SelectedNameReportName != "AuditSite6SP" && SelectedNameReportName != "Auditmailbox6" && SelectedNameReportName != "AuditUser5" && SelectedNameReportName != "AuditGroup3" && SelectedNameReportName != "AuditRole3" && SelectedNameReportName != "AuditUser6" && SelectedNameReportName != "AuditUser8" && SelectedNameReportName != "AuditUser9" && SelectedNameReportName != "AuditSharing6" && SelectedNameReportName != "AuditSharing6SP")
                {
                    if (rdbSummaryView.IsChecked != true)
                    {
                        eventPanel.Visibility = Visibility.Visible;
                    }
                }
                else if (SelectedNameReportName == "AuditUser7" || SelectedNameReportName == "AuditsiteAdministrationSP5" || SelectedNameReportName == "AuditsiteAdministrationSP6" || SelectedNameReportName == "AuditsiteAdministration5" || SelectedNameReportName == "AuditsiteAdministration7")
                {
                    eventPanel.Visibility = Visibility.Collapsed;
                }
                // The event combo and summarise content are reloaded for every report except the
                // four site administration ones.
                if (SelectedNameReportName != "AuditsiteAdministrationSP5" && SelectedNameReportName != "AuditsiteAdministration5" && SelectedNameReportName != "AuditsiteAdministrationSP6" && SelectedNameReportName != "AuditsiteAdministration7")
                {
                    LoadEventsInCombo(selectedEvents);
                    LoadSummariseContent();
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadFromDB()", ex.Message);
            }
        }


        /// <summary>
        /// Rebuilds objFileGrid from virtualOutput with columnName first. Three names add a fixed
        /// companion column, and then the remaining visible columns follow. Headers here are plain
        /// strings with no Click handler, so these columns do not trigger Sorting_Click.
        /// </summary>
        private void setsortingcolumn(String columnName)
        {
            // Errors from this method are logged under the name "SetGroupingColumn".
            string methodName = "SetGroupingColumn";
            try
            {
                string[] lstForRemove = new string[] {
                "category", "tenantname", "operationsarray", "result index", "result count", "identity", "sessionindex", "current date", "creationtime", "id", "operation", "organizationid", "recordtype", "userkey", "usertype", "version", "workload", "clientip", "userid", "eventsource", "listitemuniqueid", "site", "useragent", "webid", "azureactivedirectoryeventtype",
                "actorcontextid", "intersystemsid", "intrasystemid", "targetcontextid", "currentdate", "collecteddate", "creations date","userarray","useragent"};

                // If virtualOutput has no columns, the grid is left untouched and the list is not
                // rebound.
                if (virtualOutput.Columns.Count > 0)
                {
                    objFileGrid.Columns.Clear();
                    GridViewColumn fgcol = new GridViewColumn();
                    fgcol.Header = columnName;
                    fgcol.Width = double.NaN;
                    fgcol.DisplayMemberBinding = new Binding(columnName);
                    objFileGrid.Columns.Add(fgcol);
                    // For example, columnName "Operations" gives the columns Operations, Activity
                    // Count, and then the remaining visible ones.
                    if (columnName == "Operations")
                    {
                        GridViewColumn gcol = new GridViewColumn();
                        gcol.Header = "Activity Count";
                        gcol.Width = double.NaN;
                        gcol.DisplayMemberBinding = new Binding("Activity Count");
                        objFileGrid.Columns.Add(gcol);
                    }
                    if (columnName == "Creation Date")
                    {
                        GridViewColumn gcol = new GridViewColumn();
                        gcol.Header = "Last Activity Date";
                        gcol.Width = double.NaN;
                        gcol.DisplayMemberBinding = new Binding("Last Activity Date");
                        objFileGrid.Columns.Add(gcol);
                    }
                    if (columnName == "EventDetails")
                    {
                        GridViewColumn gcol = new GridViewColumn();
                        gcol.Header = "Last Operation";
                        gcol.Width = double.NaN;
                        gcol.DisplayMemberBinding = new Binding("Last Operation");
                        objFileGrid.Columns.Add(gcol);
                    }
                    foreach (DataColumn objColumn in virtualOutput.Columns)
                    {
                        try
                        {
                            // When the leading column is "Event Date", "Event Time" is also left
                            // out of the remaining columns.
                            if (columnName != "Event Date")
                            {
                                // The leading column is excluded here because it was already added
                                // first.
                                if (!lstForRemove.Contains(objColumn.ColumnName.ToLower()) && objColumn.ColumnName != columnName)
                                {
                                    GridViewColumn gcol = new GridViewColumn();
                                    gcol.Header = objColumn.Caption;
                                    gcol.Width = double.NaN;
                                    gcol.DisplayMemberBinding = new Binding(objColumn.Caption);
                                    objFileGrid.Columns.Add(gcol);
                                }
                            }
                            else
                            {
                                if (!lstForRemove.Contains(objColumn.ColumnName.ToLower()) && objColumn.ColumnName != columnName && objColumn.ColumnName != "Event Time")
                                {
                                    GridViewColumn gcol = new GridViewColumn();
                                    gcol.Header = objColumn.Caption;
                                    gcol.Width = double.NaN;
                                    gcol.DisplayMemberBinding = new Binding(objColumn.Caption);
                                    objFileGrid.Columns.Add(gcol);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                        }
                    }


                    // Binds the list to virtualOutput's default view. LoadFromDB replaces this
                    // binding right after the call.
                    lstFileActivities.ItemsSource = virtualOutput.DefaultView;

                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
        }


        /// <summary>
        /// Sorts lstFileActivities by the clicked header, one key at a time. The header's Tag, set
        /// from the column Caption in LoadFromDB, is the property name to sort on. A sender that is
        /// not a GridViewColumnHeader leaves column null, and the resulting exception is logged.
        /// </summary>
        private void Sorting_Click(object sender, RoutedEventArgs e)
        {

            string methodName = "Sorting_Click";
            try
            {
                GridViewColumnHeader column = (sender as GridViewColumnHeader);
                string sortBy = column.Tag.ToString();
                // The previous arrow adorner and sort key are removed first, so only one column is
                // ever sorted and marked.
                if (listViewSortCol != null)
                {
                    try
                    {
                        AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                        lstFileActivities.Items.SortDescriptions.Clear();
                    }
                    catch (Exception ex)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
                    }

                }
                ListSortDirection dir = ListSortDirection.Ascending;
                // Clicking the same column while it is ascending switches it to descending; any
                // other click sorts ascending. For example, clicks on A, A, A, then B give
                // ascending, descending, ascending, ascending.
                if (listViewSortCol == column && listViewSortAdorner.Direction == dir)
                {
                    dir = ListSortDirection.Descending;
                }
                listViewSortCol = column;
                // The new column and adorner are stored so the next click can compare against
                // them.
                listViewSortAdorner = new SortAdorner(listViewSortCol, dir);
                AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);
                lstFileActivities.Items.SortDescriptions.Add(new SortDescription(sortBy, dir));
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, ex.Message);
            }
        }

        #region HelperMethods
        /// <summary>
        /// Doubles single quotes so a value stays inside a SQL string literal, turning "it's" into
        /// "it''s". A null value becomes an empty string. The characters %, _ and # pass through
        /// unchanged.
        /// </summary>
        private string EscapeFilterValue(object value)
        {
            string text = value == null ? string.Empty : value.ToString();
            return text.Replace("'", "''");
        }

        /// <summary>
        /// Maps a list box name to its category caption. The SP variants share the caption of their
        /// base name, and any unknown name yields the directory caption.
        /// </summary>
        private string GetCategoryName(string lstBoxName)
        {
            switch (lstBoxName)
            {
                case "lstAuditFile":
                case "lstAuditFileSP":
                    return "File and Page activities";
                case "lstAuditSharing":
                    return "Sharing and access request activities";
                case "lstAuditSync":
                    return "Synchronization activities";
                case "lstAuditSPAdmin":
                case "lstAuditSPAdminSP":
                    return "Site Administration activities";
                case "lstAuditMailbox":
                    return "Exchange mailbox activities";
                case "lstAuditUser":
                    return "User administration activities";
                case "lstAuditGroup":
                    return "Group administration activities";
                case "lstAuditApplication":
                    return "Application administration activities";
                case "lstAuditRole":
                    return "Role administration activities";
                case "lstAuditMicrosoftTeam":
                    return "Microsoft Teams activities";
                case "lstAuditeDiscovery":
                    return "eDiscovery activity";
                case "lstAuditFolder":
                    return "Folder activities";
                case "lstAuditSitePermission":
                    return "Site Permission activities";
                default:
                    return "Directory administration activities";
            }
        }

        /// <summary>
        /// Matches the label without regard to case, so "Greater Than" gives "&gt;". Any
        /// unrecognized label yields "=", and a null label throws on ToLower.
        /// </summary>
        private string GetCondition(string operatorValue)
        {
            switch (operatorValue.ToLower())
            {
                case "equals":
                    return "=";
                case "not equals":
                    return "<>";
                case "greater than":
                    return ">";
                case "greater than or equals":
                    return ">=";
                case "lesser than":
                    return "<";
                case "lesser than or equals":
                    return "<=";
                case "contains":
                    return "like";
                default:
                    return "=";
            }
        }

        /// <summary>
        /// Maps a category caption back to a list box name. Only base names are returned, so
        /// "lstAuditFileSP" sent through GetCategoryName comes back as "lstAuditFile". Unknown
        /// captions give "lstAuditDirectory".
        /// </summary>
        private string GetListViewNameInString(string categoryName)
        {
            switch (categoryName)
            {
                case "File and Page activities":
                    return "lstAuditFile";
                case "Sharing and access request activities":
                    return "lstAuditSharing";
                case "Synchronization activities":
                    return "lstAuditSync";
                case "Site Administration activities":
                    return "lstAuditSPAdmin";
                case "Exchange mailbox activities":
                    return "lstAuditMailbox";
                case "User administration activities":
                    return "lstAuditUser";
                case "Group administration activities":
                    return "lstAuditGroup";
                case "Application administration activities":
                    return "lstAuditApplication";
                case "Role administration activities":
                    return "lstAuditRole";
                case "Microsoft Teams activities":
                    return "lstAuditMicrosoftTeam";
                case "eDiscovery activity":
                    return "lstAuditeDiscovery";
                case "Folder activities":
                    return "lstAuditFolder";
                case "Site Permission activities":
                    return "lstAuditSitePermission";
                default:
                    return "lstAuditDirectory";
            }
        }

        /// <summary>
        /// Maps a base list box name to its table name. SP variants such as "lstAuditFileSP" have
        /// no case and fall through to "AuditDirectory", like any other unknown name.
        /// </summary>
        private string GetTableName(string lstBoxName)
        {
            switch (lstBoxName)
            {
                case "lstAuditFile":
                    return "AuditFile";
                case "lstAuditSharing":
                    return "AuditSharing";
                case "lstAuditSync":
                    return "AuditSync";
                case "lstAuditSPAdmin":
                    return "AuditSiteAdmin";
                case "lstAuditMailbox":
                    return "AuditMailbox";
                case "lstAuditUser":
                    return "AuditUser";
                case "lstAuditGroup":
                    return "AuditGroup";
                case "lstAuditApplication":
                    return "AuditAppAdmin";
                case "lstAuditRole":
                    return "AuditRole";
                case "lstAuditMicrosoftTeam":
                    return "AuditMicrosoft";
                case "lstAuditeDiscovery":
                    return "AuditeDiscovery";
                case "lstAuditFolder":
                    return "AuditFolder";
                case "lstAuditSitePermission":
                    return "AuditSitePermission";
                default:
                    return "AuditDirectory";
            }
        }


        #endregion
    }
}
