/*
 * Checks the product license and fills the report view of this user control. CheckEval builds an
 * evaluation object, either registers or evaluates, and copies the license type, per-module
 * limits, expiry state and display strings into static Valuestore fields, then returns whether the
 * caller may go on; getLogFOlder supplies the folder its log file lives in. LoadEmptyPanel
 * switches between the results grid and the no-records panel based on row counts and the
 * saved-filter flag. A column chooser fills checkboxes from a DataTable, and the refresh button
 * rebuilds the grid columns from the ticked ones through the shared selectedColumns list. Chart
 * loading runs LoadAnalyticsChartData, which fills the mailbox and folder combos from
 * dtChartTable, then clears the chart and lets GetReportSeriesValues pick a chart method by
 * strReportId.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Security.Principal;
using MailSuite.Support;
using MailboxPermission;
using static Pelvera.Office.Application.Logging.ErrorLog;
using System.Data.SQLite;
using System.Dynamic;


namespace Mail_Analytics.User_Control
{
    /// <summary>
    /// Interaction logic for ReportDisplay.xaml
    /// </summary>

    public partial class ReportDisplay : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Configures a new evaluation object with the app data path, product strings and log file,
        /// then registers the product when blnRegisterProduct is true or runs an evaluation
        /// otherwise. It writes the outcome into static Valuestore fields. Returns false when the
        /// evaluation period has expired, when the type is an invalid key, or when any exception
        /// reaches the outer catch, and true otherwise. strModuleName only chooses which limit
        /// fields are read; a name matching none of the five modules reads no limits.
        /// </summary>
        public  bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            ZalvaVik.Fennodex_LicEvaluation Fennodex_EvalObj = new ZalvaVik.Fennodex_LicEvaluation();
            // The evaluation path is built under CommonApplicationData with backslash separators
            // and is passed to SetAppPath below.
            string strAppDataFolder = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x");
            short result;
            bool blnProceed = true;
            try
            {
                if (Fennodex_EvalObj != null)
                {
                    string strLogFolder = Mail_Analytics.User_Control.ReportDisplay.getLogFOlder();
                    Fennodex_EvalObj.SetAppPath(strAppDataFolder);
                    Fennodex_EvalObj.ProductLongName = "Pelvera Office 365 Management Suite";
                    Fennodex_EvalObj.ProductShortName = "Office 365 Suite";
                    Fennodex_EvalObj.ProductVersion = "6.3";
                    Fennodex_EvalObj.ModuleName = strModuleName;
                    string strLogFile = Mail_Analytics.User_Control.ReportDisplay.getLogFOlder();
                    Fennodex_EvalObj.ModuleVersion = strModuleVersion;
                    // The log file goes in a Log subfolder of the folder returned by getLogFOlder;
                    // getLogFOlder creates that folder but not the Log subfolder beneath it.
                    Fennodex_EvalObj.ProductLogFilePath = string.Format(@"{0}\Log\{1}", strLogFile, @"Pelvera Office 365 Management Suite ErrorLog.txt");
                    Fennodex_EvalObj.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                    bool bflag = false;
                    Fennodex_EvalObj.SetProductTitle("Pelvera Office 365 Management Suite", ref bflag);

                    if (blnRegisterProduct)
                    {
                        result = (short)Fennodex_EvalObj.RegisterProduct();

                        // A Corporate result from RegisterProduct is not stored. gFennodexEvalType
                        // keeps whatever value it held before this call. Every other result,
                        // including an invalid key, replaces it.
                        if (result != (short)MailSuite.Support.Valuestore.FENNODEXEvalType.Fennodex_Corporate)
                        {
                            Valuestore.gFennodexEvalType = (MailSuite.Support.Valuestore.FENNODEXEvalType)result;
                        }
                    }
                    else
                    {
                        // Unlike the register branch, the value returned by Evaluation is stored
                        // as the evaluation type without any check, so a Corporate result is kept
                        // here.
                        short s_inflag = 1;
                        Valuestore.gFennodexEvalType = Fennodex_EvalObj.Evaluation("Office 365 Suite", "6.3",s_inflag);
                    }

                    // Each module's limits are parsed as integers from LicenseLimit. If any read
                    // or parse throws, every limit of that module is set to 0, including ones
                    // already parsed. For example, with "Office 365 Export", mailboxes "50" and a
                    // failing public folders entry, ExportMailBoxLimit is first set to 50 and then
                    // reset to 0. Anything thrown outside the inner catches is swallowed by the
                    // outer empty catch, so limit problems never stop CheckEval.
                    try
                    {
                        if (strModuleName == "Exchange Reports")
                        {
                            try
                            {
                                Valuestore.ExchgEvalLimit = int.Parse(Fennodex_EvalObj.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.ExchgEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "SharePoint Reports")
                        {
                            try
                            {
                                Valuestore.SPEvalLimit = int.Parse(Fennodex_EvalObj.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.SPEvalLimit = 0;
                            }
                        }
                        else if (strModuleName == "Microsoft Teams Reports")
                        {
                            try
                            {
                                Valuestore.TeamsRecordsLimit = int.Parse(Fennodex_EvalObj.LicenseLimit["records"]);
                            }
                            catch
                            {
                                Valuestore.TeamsRecordsLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Export")
                        {
                            try
                            {
                                Valuestore.ExportMailBoxLimit = int.Parse(Fennodex_EvalObj.LicenseLimit["mailboxes"]);
                                Valuestore.ExportPublicFolderLimit = int.Parse(Fennodex_EvalObj.LicenseLimit["public folders"]);
                                Valuestore.ExportSubFolderLimit = int.Parse(Fennodex_EvalObj.LicenseLimit["subfolders"]);
                            }
                            catch
                            {
                                Valuestore.ExportMailBoxLimit = 0;
                                Valuestore.ExportPublicFolderLimit = 0;
                                Valuestore.ExportSubFolderLimit = 0;
                            }
                        }
                        else if (strModuleName == "Office 365 Manager")
                        {
                            try
                            {
                                Valuestore.MgrMailboxLimit = int.Parse(Fennodex_EvalObj.LicenseLimit["mailboxes"]);
                                Valuestore.MgrAdminRolesLimit = int.Parse(Fennodex_EvalObj.LicenseLimit["admin roles"]);
                                Valuestore.MgrGroupLimit = int.Parse(Fennodex_EvalObj.LicenseLimit["groups"]);
                                Valuestore.MgrRecordsLimit = int.Parse(Fennodex_EvalObj.LicenseLimit["records"]);
                                Valuestore.MgrUserAccountLimit = int.Parse(Fennodex_EvalObj.LicenseLimit["user accounts"]);
                            }
                            catch
                            {
                                Valuestore.MgrMailboxLimit = 0;
                                Valuestore.MgrAdminRolesLimit = 0;
                                Valuestore.MgrGroupLimit = 0;
                                Valuestore.MgrRecordsLimit = 0;
                                Valuestore.MgrUserAccountLimit = 0;
                            }
                        }
                    }
                    catch
                    {

                    }

                    //Quit if it is eval version and already expired -- Begin
                    Valuestore.gstrLicenseType = Fennodex_EvalObj.LicenseType;
                    Valuestore.gstrLicenseDisplayName = Fennodex_EvalObj.LicenseDisplayName;
                    Valuestore.gstrLicenseDescription = Fennodex_EvalObj.LicenseDescription;
                    Valuestore.gstrCustomerName = Fennodex_EvalObj.CustomerName;
                    // The expiry flag is copied for every license type and checked before the
                    // switch, so an expired period stops the caller even for corporate or
                    // full-version types.
                    Valuestore.gblnEvalExpired = Fennodex_EvalObj.IsEvalPeriodExpired;

                    if (Valuestore.gblnEvalExpired == true)
                    {
                        blnProceed = false;
                    }
                    //Quit if it is eval version and already expired -- End

                    switch (Valuestore.gFennodexEvalType)
                    {
                        // An invalid key forces the expired flag to true and stops the caller,
                        // even when the evaluation object reported the period as not expired.
                        case Valuestore.FENNODEXEvalType.Fennodex_InValidkey: //-Invalid key  
                            Valuestore.giMaxEvalDays = Fennodex_EvalObj.GetTotalPeriod();
                            Valuestore.gblnEvalExpired = true;
                            blnProceed = false;
                            break;
                        // giNthEvalDay is refreshed only while the period is running, so after
                        // expiry it keeps its last value. The message is built from the total
                        // period: a period of 30 gives "This is a 30-day evaluation version of
                        // ...", and the expiry message is the same text with one trailing space.
                        case Valuestore.FENNODEXEvalType.Fennodex_Eval: //Eval
                            Valuestore.giMaxEvalDays = Fennodex_EvalObj.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired == false)
                            {
                                Valuestore.giNthEvalDay = Fennodex_EvalObj.GetNthDay();
                            }
                            Valuestore.gStr_EvalMesg = "This is a " + Valuestore.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                            Valuestore.GStr_EvalExpMesg = Valuestore.gStr_EvalMesg + " ";
                            break;
                        // Post-evaluation tracks the total period and the current day the same way
                        // as Eval but sets no messages.
                        case Valuestore.FENNODEXEvalType.Fennodex_PostEval:  //Post Eval  
                            Valuestore.giMaxEvalDays = Fennodex_EvalObj.GetTotalPeriod();
                            if (Valuestore.gblnEvalExpired == false)
                            {
                                Valuestore.giNthEvalDay = Fennodex_EvalObj.GetNthDay();
                            }
                            break;
                        // GB_IsCorporate is only ever set to true in this method and is never
                        // cleared here.
                        case Valuestore.FENNODEXEvalType.Fennodex_Corporate: //-Corporate    
                            Valuestore.GB_IsCorporate = true;
                            break;
                        // The value set here is overwritten by the recalculation after the switch.
                        // Enum values with no case change nothing in the switch.
                        case Valuestore.FENNODEXEvalType.Fennodex_FullVersion: //-Full version
                            Valuestore.GB_FullVersion = true;
                            break;
                    }
                    Fennodex_EvalObj = null;
                    // GB_FullVersion is recomputed from the stored type after the switch. It is
                    // true for Corporate, Eval, PostEval and FullVersion and false for anything
                    // else, such as an invalid key. It is separate from the return value, so an
                    // expired Eval gives GB_FullVersion true while CheckEval returns false.
                    if (Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.Fennodex_Corporate
                                || Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.Fennodex_Eval
                                || Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.Fennodex_PostEval
                                || Valuestore.gFennodexEvalType == Valuestore.FENNODEXEvalType.Fennodex_FullVersion
                                )
                    {
                        Valuestore.GB_FullVersion = true;
                    }
                    else
                    {
                        Valuestore.GB_FullVersion = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception shows a warning box and stops the caller. Valuestore fields
                // written before the exception keep their new values.
                MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (Fennodex_EvalObj != null)
                {
                    Fennodex_EvalObj = null;
                }
                blnProceed = false;
            }

            return blnProceed;
        }

        /// <summary>
        /// Makes sure the Config folder exists under CommonApplicationData. If settings.xml exists
        /// there, the Location of every AppdataFolder element is read in turn, so the last readable
        /// one wins; if the file does not exist, a folder under CommonDocuments is used instead.
        /// The chosen folder is created if it is missing. If settings.xml has no AppdataFolder
        /// element, logf stays empty, creating the folder throws, the error is logged and an empty
        /// string is returned.
        /// </summary>
        public static string getLogFOlder()
        {
            string logf = string.Empty;

            try
            {
                string strAppDataFolder = string.Format(@"{0}\{1}\{2}\{3}\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(strAppDataFolder))
                {
                    Directory.CreateDirectory(strAppDataFolder);
                }
                string strErrorLogSettings = string.Format(@"{0}\{1}", strAppDataFolder, @"settings.xml");
                if (File.Exists(strErrorLogSettings))
                {
                    foreach (var strNode in XDocument.Load(strErrorLogSettings).Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // An AppdataFolder without a Location child throws here; the error is
                            // logged for that node only, and logf keeps any earlier value.
                            logf = strNode.Element("Location").Value;
                        }
                        catch (Exception ex)
                        {
                            ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
                        }
                    }
                }
                else
                {
                    logf = string.Format(@"{0}\{1}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite");
                }
                if (!Directory.Exists(logf))
                {
                    Directory.CreateDirectory(logf);
                }
            }
            catch (Exception ex)
            {
                // Any I/O or XML failure is logged, and whatever logf held at that point is
                // returned.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "getlogfolder()", ex.Message);
            }

            return logf;
        }

        /// <summary>
        /// These handlers have empty bodies, so the events wired to them change no state.
        /// </summary>
        private void ReportDisplay_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void DataGrid_TargetUpdated(object sender, DataTransferEventArgs e)
        {
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Starts from a fixed baseline, with ReportGrid shown, the results, no-records panel and
        /// status bar collapsed, and the three buttons enabled. It then decides which panel to
        /// show. grdChartView is only ever collapsed here; GetReportSeriesValues is what shows it.
        /// </summary>
        public void LoadEmptyPanel()

        {
            try
            {
                ReportGrid.Visibility = Visibility.Visible;
                grdResults.Visibility = Visibility.Collapsed;
                NoRecordsPanel.Visibility = Visibility.Collapsed;
                ReportStatusBar.Visibility = Visibility.Collapsed;
                btnFilter.IsEnabled = true;
                btnRefresh.IsEnabled = true;
                btnNoRecordsFilter.IsEnabled = true;
                // This report takes its row count from Valuestore.Itemcollectioncount, not from
                // the grid. Its empty case leaves the status bar collapsed, and its non-empty case
                // does not touch spFilterApplied.
                if (strReportId == "Mails_ON_Nw_Hours")
                {
                    if (Valuestore.Itemcollectioncount == 0)
                    {
                        NoRecordsPanel.Visibility = Visibility.Visible;
                        grdChartView.Visibility = Visibility.Collapsed;
                        // When there are no rows but export is visible, btnFilter is disabled here,
                        // while the generic branch below leaves it enabled.
                        if (FrmOutputDisplay.hasSavedFilter)
                        {
                            spFilterApplied.Visibility = Visibility.Visible;
                            btnFilter.IsEnabled = false;
                            btnRefresh.IsEnabled = true;

                        }
                        else
                        {
                            // With no rows and no saved filter, all three buttons are disabled.
                            // The user then has no filter or refresh action from this panel.
                            spFilterApplied.Visibility = Visibility.Collapsed;
                            btnFilter.IsEnabled = false;
                            btnRefresh.IsEnabled = false;
                            btnNoRecordsFilter.IsEnabled = false;
                        }

                    }
                    else
                    {
                        // With rows present, LoadPanelEmpty can still force the empty panel. In
                        // that case btnNoRecordsFilter is disabled.
                        if (Valuestore.LoadPanelEmpty == true)
                        {
                            NoRecordsPanel.Visibility = Visibility.Visible;
                            grdChartView.Visibility = Visibility.Collapsed;
                            btnNoRecordsFilter.IsEnabled = false;
                        }
                        else
                        {
                            grdResults.Visibility = Visibility.Visible;
                            ReportStatusBar.Visibility = Visibility.Visible;
                        }


                    }
                }
                else
                {
                    // Other reports count the rows in the grid itself. When there are no rows the
                    // status bar is still shown, and a saved filter keeps both btnFilter and
                    // btnRefresh enabled, unlike the branch above.
                    if (dgvExchangeReports.Items.Count == 0)
                    {
                        NoRecordsPanel.Visibility = Visibility.Visible;
                        grdChartView.Visibility = Visibility.Collapsed;
                        ReportStatusBar.Visibility = Visibility.Visible;
                        if (FrmOutputDisplay.hasSavedFilter)
                        {
                            spFilterApplied.Visibility = Visibility.Visible;
                            btnFilter.IsEnabled = true;
                            btnRefresh.IsEnabled = true;
                        }
                        else
                        {
                            spFilterApplied.Visibility = Visibility.Collapsed;
                            btnFilter.IsEnabled = false;
                            btnRefresh.IsEnabled = false;
                            btnNoRecordsFilter.IsEnabled = false;
                        }

                    }
                    else
                    {
                        // With rows present, spFilterApplied follows hasSavedFilter, so the
                        // applied-filter marker appears only when a saved filter exists.
                        grdResults.Visibility = Visibility.Visible;
                        ReportStatusBar.Visibility = Visibility.Visible;
                        if (FrmOutputDisplay.hasSavedFilter)
                        {
                            spFilterApplied.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            spFilterApplied.Visibility = Visibility.Collapsed;
                        }

                    }
                }

            }

            catch (Exception err)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadEmptyPanel", err.Message);
            }

        }


        /// <summary>
        /// Rebuilds the column chooser with one ticked CheckBox for each column in dt. It also
        /// resets selectedColumns to every name offered, so all columns start selected. Session
        /// index columns and "currentdate" are skipped: "SessionIndex" and "Session Index" by exact
        /// name, any name whose lower case contains "sessionindex", and "CurrentDate" in any letter
        /// case.
        /// </summary>
        private void loadcolumnsincombo(DataTable dt)
        {
            try
            {

                selectedColumns.Clear();
                cmbSelectColumns.Items.Clear();
                foreach (DataColumn col in dt.Columns)
                {

                    if (col.ColumnName != "SessionIndex" && col.ColumnName != "Session Index" && !col.ColumnName.ToLower().Contains("sessionindex") && col.ColumnName.ToLower() != "currentdate")
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        System.Windows.Controls.CheckBox chkUserSelect = new System.Windows.Controls.CheckBox();
                        chkUserSelect.Content = col.ColumnName;
                        chkUserSelect.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                        chkUserSelect.Background = System.Windows.Media.Brushes.Transparent;
                        chkUserSelect.IsChecked = true;
                        item.Content = chkUserSelect;
                        cmbSelectColumns.Items.Add(item);
                        // The duplicate test matches whole names, so a column whose name is
                        // contained in an earlier name, such as "Size" after "ItemSize", is added too.
                        if (selectedColumns.Cast<string>().Where(x => x == chkUserSelect.Content.ToString()).ToList().Count == 0)
                        {
                            selectedColumns.Add(chkUserSelect.Content.ToString());
                        }
                    }

                };
                // The prompt text is set after the items are added, so the combo shows the prompt
                // rather than a column name.
                cmbSelectColumns.Text = "<-- Select columns -->";
                cmbSelectColumns.IsDropDownOpen = false;
               
            }
            catch (Exception err)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "loadcolumnsincombo", err.Message);
            }
        }



        /// <summary>
        /// Resets the combo text to the prompt after every selection change, so ticking inside the
        /// drop-down never leaves a column name as the combo text.
        /// </summary>
        private void GrupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                cmbSelectColumns.Text = "<-- Select columns -->";
            }
            catch (Exception err)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "grupCombo_SelectionChanged", err.Message);
            }
        }

        /// <summary>
        /// Clears every grid column, reloads selectedColumns from the ticked boxes, then adds one
        /// text column for each name, in combo order. GetSelectedItems has to run before the loop,
        /// or the old list would be used. If ItemsSource is not a DataView, the cast throws after
        /// the columns were cleared, so the grid is left with no columns and the error is logged.
        /// </summary>
        private void btnRefreshColumn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dgvExchangeReports.Columns.Clear();
                GetSelectedItems();
                DataTable dt = (DataTable)((DataView)dgvExchangeReports.ItemsSource).Table.Copy();
                
                foreach (string colName in selectedColumns)
                {
                    try
                    {


                        DataGridTextColumn dtcol = new DataGridTextColumn();

                        // Each column is sized to its cells but kept between 100 and 300
                        // device-independent units wide.
                        dtcol.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                        dtcol.MaxWidth = 300;
                        dtcol.MinWidth = 100;

                        Style contentStyle = new Style(typeof(TextBlock));
                        contentStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                        Style headStyle = new Style(typeof(TextBlock));

                        dtcol.ElementStyle = headStyle;

                        // Only the editing TextBox gets text wrapping here.
                        Style editingStyle = new Style(typeof(TextBox));
                        editingStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));

                        dtcol.EditingElementStyle = editingStyle;

                        // Each column binds to its DataTable column by name, and the header
                        // replaces underscores with spaces, so "Item_Size" shows as "Item Size".
                        // Names containing "sessionindex" get no column.
                        if (!colName.ToLower().Contains("sessionindex"))
                        {
                            dtcol.Binding = new Binding(colName);
                            dtcol.Header = colName.Replace('_', ' ');
                            dgvExchangeReports.Columns.Add(dtcol);
                        }
                    }
                    catch (Exception err)
                    {
                        // A failure on one column is logged and the loop goes on with the next
                        // name.
                        ActiveErrorLogWriter.WriteToLog("btnRefreshColumns_Click", "btnRefreshColumns_Click", err.Message);
                    }


                }
            }
            catch (Exception err)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnRefreshColumns_Click", err.Message);
            }
        }

        /// <summary>
        /// Rebuilds selectedColumns from the combo's checkboxes, keeping combo order. An item whose
        /// content is not a CheckBox makes chkBox null; the resulting exception is logged and only
        /// that item is skipped. An entry that is not a ComboBoxItem fails the foreach cast, which
        /// ends the whole loop.
        /// </summary>
        private void GetSelectedItems()
        {
            try
            {
                selectedColumns.Clear();

                foreach (ComboBoxItem item in cmbSelectColumns.Items)
                {
                    try
                    {
                        System.Windows.Controls.CheckBox chkBox = item.Content as System.Windows.Controls.CheckBox;
                        // A checked name is added only when the same name is not already in the
                        // list, so each checked column appears once.
                        if (chkBox.IsChecked == true && selectedColumns.Cast<string>().Where(x => x == chkBox.Content.ToString()).ToList().Count == 0)
                        {
                            selectedColumns.Add(chkBox.Content.ToString());
                        }

                    }
                    catch (Exception err)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedItems", err.Message);
                    }
                }
            }
            catch (Exception err)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetSelectedItems", err.Message);
            }
        }

        /// <summary>
        /// Closing the drop-down also resets the text to the prompt.
        /// </summary>
        private void GrupCombo_DropDownClosed(object sender, EventArgs e)
        {
            cmbSelectColumns.Text = "<-- Select columns -->";
        }

        #region Combobox Selection Change in chart
        private void GrupCombo_SelectionChanged1(object sender, SelectionChangedEventArgs e)
        {

        }
        #endregion

        #region "Load Data For chart"

        /// <summary>
        /// Except for the resource mailbox category, the mailbox and folder combos are refilled
        /// from dtChartTable first, so each chart starts from the first mailbox and first folder.
        /// dtChartTable has to be filled before this runs.
        /// </summary>
        private void LoadAnalyticsChartData()
        {
            try
            {
                if (strReportCategory != "lstResourceMailbox")
                {
                    FillMailboxDropdropwnList();
                    FillMailboxFoldersDropdropwnList();
                }
                FillChartTablesData();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailAnalyticsChart()", ex.Message);
            }
        }
    
        
        /// <summary>
        /// Lists each distinct Mailbox value once, in first-seen row order; null values collapse
        /// into a single null entry. The first entry is then selected. If dtChartTable lacks a
        /// Mailbox column, Field throws, the error is logged and the combo stays empty because it
        /// was cleared first.
        /// </summary>
        private void FillMailboxDropdropwnList()
        {
            try
            {

                cmbMailbox.Items.Clear();

                var mailboxList = dtChartTable.AsEnumerable().Select(r => (object)r.Field<System.String>("Mailbox")).Distinct().ToList();

                if (mailboxList.ToList().Count > 0)
                {
                    foreach (var mailbox in mailboxList)
                    {
                        cmbMailbox.Items.Add(mailbox);
                    }
                }
                cmbMailbox.SelectedIndex = 0;
                cmbMailbox.IsDropDownOpen = false;
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailboxDropdropwnList()", ex.Message);
            }
        }

        /// <summary>
        /// Works like the mailbox list but on FolderName, and also resets selectedFolders. Because
        /// the combo is cleared before reading, a missing column leaves both the combo and
        /// selectedFolders empty.
        /// </summary>
        private void FillMailboxFoldersDropdropwnList()
        {
            try
            {
                selectedFolders.Clear();
                cmbMailFolder.Items.Clear();
                var folderList = dtChartTable.AsEnumerable().Select(r => (object)r.Field<System.String>("FolderName")).Distinct().ToList();



                if (folderList.ToList().Count > 0)
                {
                    foreach (var folder in folderList)
                    {
                        cmbMailFolder.Items.Add(folder);
                    }
                }
                // Selecting index 0 updates cmbMailFolder.Text, so the first folder becomes the only
                // selected folder.
                cmbMailFolder.SelectedIndex = 0;

                selectedFolders.Add(cmbMailFolder.Text);
                cmbMailFolder.IsDropDownOpen = false;
            }

            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillMailboxFoldersDropdropwnList()", ex.Message);
            }
        }





        /// <summary>
        /// Adds the ticked folder to selectedFolders only if it is not already there, then reopens
        /// the drop-down. The membership test compares ck.Content as an object against the stored
        /// strings.
        /// </summary>
        private void MailFolder_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;
            if (!((IEnumerable<object>)selectedFolders).Contains(ck.Content))
            {
                selectedFolders.Add(ck.Content.ToString());
            }
            cmbMailFolder.IsDropDownOpen = true;
        }

        /// <summary>
        /// Removes the unticked folder's name. Remove drops only the first matching entry, and the
        /// drop-down is reopened afterwards.
        /// </summary>
        private void MailFolder_UnChecked(object sender, RoutedEventArgs e)
        {
            CheckBox ck = sender as CheckBox;
            if (((IEnumerable<object>)selectedFolders).Contains(ck.Content))
            {
                selectedFolders.Remove(ck.Content.ToString());
            }

            cmbMailFolder.IsDropDownOpen = true;
        }


        #endregion

        #region "Functions for Pie , Bar , Table"

        /// <summary>
        /// ClearChart has to run first, so each report draws on an empty chart of the fixed size.
        /// Failures from either step are logged here.
        /// </summary>
        private void FillChartTablesData()
        {
            try
            {
                ClearChart();

                GetReportSeriesValues();
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "FillChartTablesData()", ex.Message);
            }


        }

        /// <summary>
        /// Sets the chart to 800 by 600 and makes those the minimum size too, so the layout cannot
        /// shrink it. All series and axes are removed, leaving the chart methods to add their own.
        /// </summary>
        private void ClearChart()
        {
            mcChart.Width = 800;
            mcChart.MinWidth = 800;

            mcChart.Height = 600;
            mcChart.MinHeight = 600;

            mcChart.Series.Clear();
            mcChart.Axes.Clear();
        }


        

        /// <summary>
        /// Chooses the chart method from strReportId. BtnOverview is made visible for every report
        /// ID before the switch. Cases that show the chart set grdChartView visible themselves; the
        /// growth reports do not change it.
        /// </summary>
        private void GetReportSeriesValues()
        {

            try
            {
                // The folder selection is reset to the single folder now showing in cmbMailFolder. Any ticks
                // made in the drop-down are discarded before charting.
                selectedFolders.Clear();
                selectedFolders.Add(cmbMailFolder.Text);

                // ChartSelectionPanel starts collapsed and is shown only by the cases that need it. An unknown
                // report ID leaves it collapsed and draws nothing.
                ChartSelectionPanel.Visibility = Visibility.Collapsed;
                BtnOverview.Visibility = Visibility.Visible;
                switch (strReportId)
                {
                    case "mailinbound":
                    case "mailoutbound":
                    case "mailinoutbound":
                        grdChartView.Visibility = Visibility.Visible;
                        ChartSelectionPanel.Visibility = Visibility.Visible;
                        // reportType equal to "Summary" picks the summary chart. Any other value,
                        // including null, gives the distribution chart.
                        if (reportType == "Summary")
                        {
                            SummarizedTimeDataGridSummaryView();
                        }

                        else
                        {
                            SummarizedTimeDataGrid();
                        }
                        break;

                    // This report always uses the distribution chart, whatever reportType holds.
                    case "Mails_ON_Nw_Hours":
                        grdChartView.Visibility = Visibility.Visible;
                        ChartSelectionPanel.Visibility = Visibility.Visible;
                        SummarizedTimeDataGrid();
                        break;

                    // MA2 shows the chart without the selection panel.
                    case "MA2":
                        grdChartView.Visibility = Visibility.Visible;
                        GetMailVolumeSizeRangeChart();
                        break;

                    // MA5 and MA6 take the same path and both draw the folder name chart.
                    case "MA5":
                        grdChartView.Visibility = Visibility.Visible;
                        GetFolderNameChart();
                        break;

                    case "MA6":
                        grdChartView.Visibility = Visibility.Visible;
                        GetFolderNameChart();
                        break;

                    // MA7 calls getAnalyticsby before SummarizedTimeDataGrid, in that fixed order.
                    case "MA7":
                        grdChartView.Visibility = Visibility.Visible;
                        ChartSelectionPanel.Visibility = Visibility.Visible;
                        getAnalyticsby();
                        SummarizedTimeDataGrid();
                        break;



                    case "MA8":
                    case "MA9":
                    case "MA10":
                    case "MA11":
                    case "MAS2":
                        // These reports hide ChartHeader, lblMailbox and cmbMailFolder, so no folder choice is offered.
                        ChartHeader.Visibility = Visibility.Collapsed;
                        grdChartView.Visibility = Visibility.Visible;
                        lblMailbox.Visibility = Visibility.Collapsed;
                        cmbMailFolder.Visibility = Visibility.Collapsed;
                        // No case in this switch shows ChartHeader, lblMailbox or cmbMailFolder
                        // again.
                        GetTopMailVolumeCountChart();
                        break;
                    case "usergrowth":
                    case "groupgrowth":
                    case "distgroupgrowth":
                    case "secgroupgrowth":
                    case "mailboxgrowth":
                    case "sharedmailboxgrowth":
                    case "publicfoldergrowth":
                        // Raising Click on BtnOverview runs that button's handlers as if it had been
                        // clicked, before btnFilter is hidden and the map is shown.
                        BtnOverview.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        // btnFilter is hidden for the growth reports, and this method never shows
                        // it again.
                        btnFilter.Visibility = Visibility.Collapsed;
                        SummarizedAnalyticsGrowth();
                        break;

                    case "lbiRoomUsage":
                        grdChartView.Visibility = Visibility.Visible;
                        ChartSelectionPanel.Visibility = Visibility.Visible;
                        GetResourceMailboxChart();
                        break;

                    // This case draws the top users chart with the selection panel collapsed, as
                    // it already was after the reset above.
                    case "lbiRoomTopUsers":
                        grdChartView.Visibility = Visibility.Visible;
                        ChartSelectionPanel.Visibility = Visibility.Collapsed;
                        GetTop10ResourceMailboxChart();
                        break;
                }

            }
            catch (Exception ex)
            {
                // An exception is logged, and any series or visibility changes made before it stay
                // in place.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "GetReportSeriesValues()", ex.Message);
            }
        }


        
        #endregion
    }
}
