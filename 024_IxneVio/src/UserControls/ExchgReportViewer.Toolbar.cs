/*
 * Handles the report viewer's toolbar actions: filtering, exporting, e-mailing, choosing
 * recipients and running a report, and refreshing the grid with its column list and status panels.
 * The "License type by Users (Matrix Format)" report takes its own path in most handlers. For that
 * report, filters go through FilterDialog and the rows are queried again from the database. Other
 * reports go through FrmFilter and FrmDisplay, which get the lvReports grid itself. The handlers
 * share state through static values in MailSuite.Support.Valuestore (credentials,
 * RecipientCollection, ExportQuery), static FrmDisplay.IsFiltered and FilterDialog.filterText, and
 * the selectedColumns list that LoadColumnsInCombo fills. btnConfigurationSettings_Click stores
 * the picked recipients in Valuestore before any report method runs. GetInfoForTabs fills the grid
 * and then calls LoadColumnsInCombo and LoadEmptyPanel, so the column list and panels match the
 * new rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SPOnlineReporter;
using DataTable = System.Data.DataTable;
using NormeBex;
using IxneVio.Teams;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Data.OleDb;
using CheckBox = System.Windows.Controls.CheckBox;
using Application = System.Windows.Application;
using Window = System.Windows.Window;
using Pelvera.Office.Application.Logging;
using O365Planning.Common;
using RecipientPickerDialog = SPOnlineReporter.RecipientPickers.RecipientPickerDialog;
using MailboxPicker = SPOnlineReporter.RecipientPickers.RecipientPickerDialog;

namespace IxneVio.UserControls
{
  /// <summary>
  /// Interaction logic for ExchgReportViewer.xaml
  /// </summary>
  public partial class ExchgReportViewer : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// Two paths, chosen by the report header. Other reports collect conditions in FrmFilter and
    /// let FrmDisplay reload lvReports. The matrix report edits a filter in FilterDialog and then
    /// reads the filtered rows again from the license matrix table, using whichever connection type
    /// the saved server settings return.
    /// </summary>
    private void btnFilter_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // The report category and id are written to the shared Valuestore before either dialog is
        // created, on both paths.
        MailSuite.Support.Valuestore.ReportCategory = UIReportType;
        MailSuite.Support.Valuestore.ReportId = UIReportName;

        // This is an exact string match. Any other header, including an empty one, takes the
        // FrmFilter path.
        if (UIReportHeader != "License type by Users (Matrix Format)")
        {
          System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;

          FrmFilter dlgFilter = new FrmFilter(selectedColumns);
          System.Windows.Forms.DialogResult dlgResult = dlgFilter.ShowDialog();
          // The filter count and the sFilter flag are read while the form is still live, because
          // it is disposed on the next lines.
          int filterCount = dlgFilter.lbFilter.Items.Count;
          bool isUserDate = dlgFilter.sFilter;
          dlgFilter.Dispose();
          if (dlgResult == System.Windows.Forms.DialogResult.OK)
          {
            // The non-short-circuit | gives the same result as || here. For example, zero filter
            // rows with sFilter true still reloads the grid.
            if (filterCount > 0 | isUserDate)
            {
              FrmDisplay frmDisplay = new FrmDisplay(true);
              // The old view is detached before lvReports is handed to FrmDisplay through its
              // dgvExchangeReports field.
              lvReports.ItemsSource = null;
              frmDisplay.dgvExchangeReports = lvReports;
              frmDisplay.ShowDialog();
              string sFilterString = frmDisplay.FilterQuery;
              frmDisplay.Dispose();
              // This visibility lasts only until LoadEmptyPanel runs below. LoadEmptyPanel
              // collapses filteredPanel and then shows it again only when FrmDisplay.IsFiltered is
              // set.
              if (!string.IsNullOrEmpty(sFilterString))
                filteredPanel.Visibility = Visibility.Visible;
              else
                filteredPanel.Visibility = Visibility.Collapsed;
            }
            // The count is taken after any reload. When OK is pressed with no filters, the count
            // shows the rows that are already there.
            numberRows.Text = string.Format("Number of records: {0}", lvReports.Items.Count);
            LoadEmptyPanel();
          }

          System.Windows.Input.Mouse.OverrideCursor = null;
        }
        else
        {
          // FilterDialog gets a new table built from the current view by ToTable, not the bound
          // table. Setting Owner keeps the modal dialog tied to the window that hosts this
          // control.
          Window filterDialog = new SPOnlineReporter.FilterDialog((lvReports.ItemsSource as DataView).ToTable(), true);
          filterDialog.Owner = Window.GetWindow(this);
          filterDialog.ShowDialog();
          // filterText is a static field. An empty value sends control to the else branch, which
          // hides the panels and reloads the table without a filter.
          if (SPOnlineReporter.FilterDialog.filterText != "")
          {
            // The filter text names the columns with "-" where the matrix table's column names use
            // "||", so each bracketed name is rewritten to its column; values keep their "-".
            // LoadColumnsInCombo performs the reverse swap for display.
            foreach (DataColumn dc in (lvReports.ItemsSource as DataView).Table.Columns)
              SPOnlineReporter.FilterDialog.filterText = SPOnlineReporter.FilterDialog.filterText.Replace("[" + dc.ColumnName.Replace("||", "-") + "]", "[" + dc.ColumnName + "]");
            // Both panels are shown before the query runs, so they stay visible even if the query
            // throws.
            filteredPanel.Visibility = Visibility.Visible; statusbarpanel.Visibility = Visibility.Visible;
            DatabaseSettings objDatabaseSettings = new DatabaseSettings();
            // The settings file path is the getLogFOlder folder, then a fixed settings folder,
            // then ServerSettings.XML. The same path is built again in the else branch.
            string filterstoragePath = getLogFOlder();
            string sFilterPath = string.Format(@"{0}\{1}\{2}.XML", filterstoragePath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string sServerName = string.Empty, userName = string.Empty, sLocation = string.Empty;
            short sqlAthentication = 0, port = 0;
            // Only the returned connection object is used. The server, user, location, port and
            // authentication values filled through ref are not read afterwards.
            Object objDBConn = objDatabaseSettings.GetSqlServerSettingsFromXML(sFilterPath, ref sqlAthentication, ref sServerName, ref sLocation, ref userName, ref port, MailSuite.Support.Valuestore.TenantName);
            // The connection kind is found from ToString, which gives the type's full name on
            // these connection classes. For example, "system.data.sqlite.sqliteconnection"
            // contains neither test string, because "sqlite" breaks "sqlconnection", so it falls
            // to the SQLite branch. A null object throws here, and the catch logs it.
            if (objDBConn.ToString().ToLower().Contains("oledbconnection"))
            {
              OleDbConnection mdbConn = (OleDbConnection)objDBConn;
              // Every branch queries the same "[LicenseType_Users_Matrix_3]" table with the
              // rewritten filter text. LoadFilteredTableToGrid then puts the result in the grid.
              DataTable dtLic = getRecordsFromMdbLic("[LicenseType_Users_Matrix_3]", mdbConn, SPOnlineReporter.FilterDialog.filterText);
              LoadFilteredTableToGrid(dtLic);
            }
            else if (objDBConn.ToString().ToLower().Contains("sqlconnection"))
            {
              SqlConnection sqlConn = (SqlConnection)objDBConn;
              DataTable dtLic = getRecordsFromSqlLic("[LicenseType_Users_Matrix_3]", sqlConn, SPOnlineReporter.FilterDialog.filterText);
              LoadFilteredTableToGrid(dtLic);
            }
            else
            {
              SQLiteConnection sqlConn = (SQLiteConnection)objDBConn;
              DataTable dtLic = getRecordsFromSqliteLic("[LicenseType_Users_Matrix_3]", sqlConn, SPOnlineReporter.FilterDialog.filterText);
              LoadFilteredTableToGrid(dtLic);
            }
          }
          else
          {
            // When no filter is set, the panels are collapsed and the same table is read with an
            // empty filter. This shows all rows again.
            filteredPanel.Visibility = Visibility.Collapsed; statusbarpanel.Visibility = Visibility.Collapsed;
            DatabaseSettings objDatabaseSettings = new DatabaseSettings();
            string filterstoragePath = getLogFOlder();
            string sFilterPath = string.Format(@"{0}\{1}\{2}.XML", filterstoragePath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string sServerName = string.Empty, userName = string.Empty, sLocation = string.Empty;
            short sqlAthentication = 0, port = 0;
            Object objDBConn = objDatabaseSettings.GetSqlServerSettingsFromXML(sFilterPath, ref sqlAthentication, ref sServerName, ref sLocation, ref userName, ref port, MailSuite.Support.Valuestore.TenantName);
            if (objDBConn.ToString().ToLower().Contains("oledbconnection"))
            {
              OleDbConnection mdbConn = (OleDbConnection)objDBConn;
              // The empty string stands for "no filter" in each of the three readers.
              DataTable dtLic = getRecordsFromMdbLic("[LicenseType_Users_Matrix_3]", mdbConn, "");
              LoadFilteredTableToGrid(dtLic);
            }
            else if (objDBConn.ToString().ToLower().Contains("sqlconnection"))
            {
              SqlConnection sqlConn = (SqlConnection)objDBConn;
              DataTable dtLic = getRecordsFromSqlLic("[LicenseType_Users_Matrix_3]", sqlConn, "");
              LoadFilteredTableToGrid(dtLic);
            }
            else
            {
              SQLiteConnection sqlConn = (SQLiteConnection)objDBConn;
              DataTable dtLic = getRecordsFromSqliteLic("[LicenseType_Users_Matrix_3]", sqlConn, "");
              LoadFilteredTableToGrid(dtLic);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Failures are only logged with the exception message. The user gets no message.
        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "btnfilter_click", ex.Message);
      }
    }

    /// <summary>
    /// Other reports export through ExportReport and the query kept in Valuestore. The matrix
    /// report writes the grid's own rows to a file, keeping only the columns that are still listed
    /// in selectedColumns.
    /// </summary>
    private void btnExport_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (UIReportHeader != "License type by Users (Matrix Format)")
        {
          // The ExportQuery field is refreshed from Valuestore on every click. Unlike
          // tsExport_Click, an empty query is not checked here.
          ExportQuery = MailSuite.Support.Valuestore.ExportQuery;
          ExportReport(ExportQuery);
        }
        else
        {
          DataView dv = lvReports.ItemsSource as DataView;
          string logFilePath = "Log\\Pelvera Office 365 Management Suite ErrorLog.txt";
          // The relative log path is resolved through CurrentPath by ref and then passed to
          // ExportFileDlg.
          logFilePath = MailSuite.Support.Product.CurrentPath(ref logFilePath);
          ExportFileDlg exportdlg = new ExportFileDlg("License type by users (Matrix Format)", logFilePath);
          if (exportdlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
          {
            // Columns are removed from this copy while the loop walks a separate ToTable result.
            // This way the collection being enumerated is never changed.
            DataTable dtGridTable = dv.ToTable().Copy();
            foreach (DataColumn dc in dv.ToTable().Columns)
            {
              // selectedColumns holds display names, where LoadColumnsInCombo has turned "||" into
              // "-". The lookup converts each name the same way, so a column "A||B" is kept when
              // "A-B" is in the list.
              if (!selectedColumns.Contains(dc.ColumnName.Replace("||", "-")))
              {
                dtGridTable.Columns.Remove(dc.ColumnName);
              }
            }
            // An empty path skips the export even after OK.
            if (exportdlg.filePath != "")
            {
              ExportTableToFile(dtGridTable, exportdlg.filePath);
            }
          }
        }
      }

      catch (Exception ex)
      {
        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnExport_Click", ex.Message);
      }
    }

    /// <summary>
    /// Other reports are mailed with only the selected columns. The matrix report is mailed with
    /// every column of the current view.
    /// </summary>
    private void btnEmail_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (UIReportHeader != "License type by Users (Matrix Format)")
        {
          DataTable GridTable = (lvReports.ItemsSource as DataView).ToTable();
          DataTable dtGridTable = GridTable.Copy();
          // The loop walks GridTable while removing columns from its copy, for the same reason as
          // in the export handler. Names are compared as they are, because non-matrix combos show
          // raw column names.
          foreach (DataColumn dc in GridTable.Columns)
          {
            if (!selectedColumns.Contains(dc.ColumnName))
            {
              dtGridTable.Columns.Remove(dc.ColumnName);
            }
          }
          FrmE_Mail frmEmail = new FrmE_Mail(dtGridTable, UIReportHeader, "");
          frmEmail.ShowDialog();
          frmEmail.Dispose();
        }
        else
        {
          FrmE_Mail frmEmail = new FrmE_Mail((lvReports.ItemsSource as DataView).ToTable(), UIReportHeader, "");
          frmEmail.ShowDialog();
          frmEmail.Dispose();
        }
      }
      catch (Exception ex)
      {
        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "tsEmail_Click()", ex.Message);
      }
    }

    /// <summary>
    /// For the matrix report, this only calls ExchgLoadContent. For other reports it first maps
    /// UIReportType to a Reports code on recPicker. The code picks which recipient or group picker
    /// to show, and the picked recipients are stored in Valuestore. Then, if dialogResult is OK or
    /// the type is exempt, it runs the report method that matches the type after a credential
    /// check.
    /// </summary>
    private void btnConfigurationSettings_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (UIReportHeader != "License type by Users (Matrix Format)")
        {
          // dialogResult starts as None. Only a branch that sets it to OK lets the report run,
          // except for the types named in the condition near the end.
          System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.DialogResult.None;
          // recPicker is created on every non-matrix run, but it is shown only in the last else
          // branch. Its Reports value is what steers the branches below.
          RecipientPickerDialog recPicker = new RecipientPickerDialog(false);
          // The underscores are stripped from the UIReportHeader member itself, so the change
          // lasts after this call. For example, "A_B" becomes "AB".
          if (UIReportHeader.Contains('_'))
            UIReportHeader = UIReportHeader.Replace("_", "");
          // Code 0 leads to a user picker, 2 to the group picker, 6 and 7 to the Teams user
          // picker, and 8 to no picker. Any other code leads to recPicker itself. A type not
          // listed here leaves Reports at the value recPicker was created with.
          switch (UIReportType)
          {
            case "mailbox1":
              recPicker.Reports = 0;
              break;
            case "mailitem1":
              recPicker.Reports = 0;
              break;
            case "mailboxstats1":
              recPicker.Reports = 5;
              break;
            case "groups1":
              recPicker.Reports = 2;
              break;
            case "publicfolders1":
              recPicker.Reports = 4;
              break;
            case "contacts1":
              recPicker.Reports = 3;
              break;
            case "users1":
              recPicker.Reports = 1;
              break;

            case "license1":
            case "license2":
              recPicker.Reports = 5;
              break;

            case "lstteams":
            case "lstteamsSecurity":
              // A Teams report name that is in none of these lists leaves Reports unchanged.
              if (UIReportName == "TeamsUserMembershipLstBoxItem")
              {
                recPicker.Reports = 6;
              }
              else if (UIReportName == "TeamMembersLstBoxItem" || UIReportName == "TeamsOwnersLstBoxItem" || UIReportName == "TeamsChannelsLstBoxItem" || UIReportName == "TeamsMeetingsLstBoxItem" || UIReportName == "TeamsApplicationsLstBoxItem" || UIReportName == "TeamsTabsLstBoxItem" || UIReportName == "TeamsMeetingsMessagesLstBoxItem")
              {
                recPicker.Reports = 7;
              }
              else if (UIReportName == "TeamsLstBoxItem" || UIReportName == "TeamsUsers" || UIReportName == "TeamExternalMembersLstBoxItem" || UIReportName == "TeamExternalOwnersLstBoxItem" || UIReportName == "TeamsOwnersNotMembersLstBoxItem" || UIReportName == "TeamsDeletedLstBoxItem")
              {
                recPicker.Reports = 8;
              }
              break;
          }
          recPicker.UserName = MailSuite.Support.Valuestore.UserName;
          recPicker.Password = MailSuite.Support.Valuestore.Password;


          // This runs before any picker opens, so the static UsersFromUI lists hold the e-mail
          // addresses shown in the current grid.
          LoadUsersFromUI();
          if (recPicker.Reports == 0)
          {
            // All three picker classes get the same settings. They differ only in the class chosen
            // by report type or header.
            if (UIReportType == "mailbox1")
            {
              UserPickerMain objUserPickerMain = new UserPickerMain(false);
              objUserPickerMain.Reports = 5;
              objUserPickerMain.MailboxReport = true;
              objUserPickerMain.UseUsers = true;
              objUserPickerMain.Owner = Application.Current.MainWindow;
              objUserPickerMain.UserName = MailSuite.Support.Valuestore.UserName;
              objUserPickerMain.Password = MailSuite.Support.Valuestore.Password;
              objUserPickerMain.ShowDialog();
              // RecipientCollection is reset before the result is read. With no selection it stays
              // empty and dialogResult stays None. A DialogResult of null counts as OK. For
              // example, three picked recipients and a null result give OK.
              MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
              if (objUserPickerMain.Recipientcollection != null && objUserPickerMain.Recipientcollection.Count > 0)
              {
                MailSuite.Support.Valuestore.RecipientCollection = objUserPickerMain.Recipientcollection;
                dialogResult = System.Windows.Forms.DialogResult.OK;
                if (objUserPickerMain.DialogResult == false)
                {
                  dialogResult = System.Windows.Forms.DialogResult.Cancel;
                }
              }
            }
            else if (UIReportHeader == "Mail Volume - Sent and Received")
            {
              AdvancedUserPicker objUserPickerMain = new AdvancedUserPicker(false);
              objUserPickerMain.Reports = 5;
              objUserPickerMain.MailboxReport = true;
              objUserPickerMain.UseUsers = true;
              objUserPickerMain.Owner = Application.Current.MainWindow;
              objUserPickerMain.UserName = MailSuite.Support.Valuestore.UserName;
              objUserPickerMain.Password = MailSuite.Support.Valuestore.Password;
              objUserPickerMain.ShowDialog();
              // Here DialogResult must be exactly true. RecipientCollection is not reset first, so
              // on cancel Valuestore keeps whatever collection it already had.
              if (objUserPickerMain.DialogResult == true && objUserPickerMain.Recipientcollection.Count > 0)
              {
                dialogResult = System.Windows.Forms.DialogResult.OK;
                MailSuite.Support.Valuestore.RecipientCollection = objUserPickerMain.Recipientcollection;
              }
            }
            else
            {
              ItemUserPicker objUserPickerMain = new ItemUserPicker(false);
              objUserPickerMain.Reports = 5;
              objUserPickerMain.MailboxReport = true;
              objUserPickerMain.UseUsers = true;
              objUserPickerMain.Owner = Application.Current.MainWindow;
              objUserPickerMain.UserName = MailSuite.Support.Valuestore.UserName;
              objUserPickerMain.Password = MailSuite.Support.Valuestore.Password;
              objUserPickerMain.ShowDialog();
              MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
              if (objUserPickerMain.Recipientcollection != null && objUserPickerMain.Recipientcollection.Count > 0)
              {
                MailSuite.Support.Valuestore.RecipientCollection = objUserPickerMain.Recipientcollection;
                dialogResult = System.Windows.Forms.DialogResult.OK;
                if (objUserPickerMain.DialogResult == false)
                {
                  dialogResult = System.Windows.Forms.DialogResult.Cancel;
                }
              }
            }
          }
          else if (recPicker.Reports == 2)
          {
            GroupPickerDialogMain groupPicker = new GroupPickerDialogMain();
            groupPicker.MailboxReport = true;
            groupPicker.UseUsers = true;
            groupPicker.Owner = Application.Current.MainWindow;
            groupPicker.UserName = MailSuite.Support.Valuestore.UserName;
            groupPicker.Password = MailSuite.Support.Valuestore.Password;
            groupPicker.ShowDialog();
            // Picked groups are stored as the recipient collection. OK depends only on the
            // collection being non-empty, not on the window's DialogResult.
            MailSuite.Support.Valuestore.RecipientCollection = new Dictionary<string, string[]>();
            if (groupPicker.GroupCollection != null && groupPicker.GroupCollection.Count > 0)
            {
              MailSuite.Support.Valuestore.RecipientCollection = groupPicker.GroupCollection;
              dialogResult = System.Windows.Forms.DialogResult.OK;
            }
          }
          else if (recPicker.Reports == 6 || recPicker.Reports == 7)
          {
            TeamsUserPicker teamsPicker = new TeamsUserPicker();
            teamsPicker.Owner = Application.Current.MainWindow;
            teamsPicker.UserName = MailSuite.Support.Valuestore.UserName;
            teamsPicker.Password = MailSuite.Support.Valuestore.Password;
            teamsPicker.ReportName = UIReportName;
            // The Teams picker gets the report name, and its selection is not copied into
            // Valuestore here. Only a true result gives OK.
            var result = teamsPicker.ShowDialog();
            if (result == true)
            {
              dialogResult = System.Windows.Forms.DialogResult.OK;
            }
          }
          else if (recPicker.Reports == 8)
          {
            // For code 8, no picker is needed, so the report goes ahead.
            dialogResult = System.Windows.Forms.DialogResult.OK;
          }
          else
          {
            // For code 5 or report MB20, dialogResult stays None here. The license and
            // mailboxstats1 types still pass the check below, and MB20 gets its own input dialog
            // next.
            if (recPicker.Reports != 5 && UIReportName != "MB20")
              dialogResult = recPicker.ShowDialog();
          }

          // For these types the input dialog's result replaces dialogResult, overriding any picker result
          // set above.
          if (UIReportType == "mailboxstats1")
          {
            StatsReportInput dlgMailboxStatus = new StatsReportInput();
            dialogResult = dlgMailboxStatus.ShowDialog();
          }

          // MB20 is left out of the license1 exemption in the check below. So for an MB20 license1
          // report, LicenceReport runs only if this dialog returns OK.
          if (UIReportName == "MB20")
          {
            InactiveReportInput objMailboxNotoginReport = new InactiveReportInput();
            dialogResult = objMailboxNotoginReport.ShowDialog();
          }



          // Worked cases: license2 with None runs, license1 named MB20 with Cancel does not run,
          // and mailboxstats1 always enters but runs only on OK, as the inner case checks.
          if (dialogResult == System.Windows.Forms.DialogResult.OK || UIReportType == "mailboxstats1" || (UIReportType == "license1" && UIReportName != "MB20") || UIReportType == "license2" || UIReportType == "lstteams" || UIReportType == "lstteamsSecurity")
          {
            // If the credential check fails, no report runs. PreviousReportType and the time label
            // are still updated below.
            if (CheckCredValues())
            {
              switch (UIReportType)
              {
                case "mailbox1":
                  MailBoxReport();
                  break;

                case "mailitem1":
                  MailItemReport();
                  break;

                case "groups1":
                  DistributionGroupReport();
                  break;

                case "publicfolders1":
                  PublicFolderReport();
                  break;

                case "contacts1":
                  MailContactReport();
                  break;

                case "users1":
                  MailUserReport();
                  break;

                case "license1":
                  LicenceReport(ReportId);
                  break;
                case "license2":
                  LicenceReport(ReportId);
                  break;

                case "lstteams":
                case "lstteamsSecurity":
                  TeamsReport(ReportId);
                  break;

                case "mailboxstats1":
                  if (dialogResult == System.Windows.Forms.DialogResult.OK)
                  {
                    OtherReport();
                  }

                  break;
              }
            }
          }
          // This is recorded whether or not a report ran.
          PreviousReportType = UIReportType;
          timeValue.Text = Sample.dateCollectionTime.ToString();
        }
        else
        {
          // The matrix report skips every picker and reloads through ExchgLoadContent.
          ExchgLoadContent();
        }
      }
      catch (Exception ex)
      {
        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "btnConfigurationSettings_Click", ex.Message);
      }
    }
    /// <summary>
    /// Fills the static UsersFromUI list with the E-mail values of the grid's newest session rows.
    /// Both names used here alias the same RecipientPickerDialog type, so each pair of assignments
    /// writes one static field.
    /// </summary>
    private void LoadUsersFromUI()
    {
      try
      {
        // With an empty grid, the lists are not reset, so they keep values from an earlier call.
        if (lvReports.Items.Count > 0)
        {
          MailboxPicker.UsersFromUI = new List<string>();
          RecipientPickerDialog.UsersFromUI = new List<string>();
          DataTable dt = (lvReports.ItemsSource as DataView).Table;
          int lastSessionIndex = 0;
          // Without an "E-mail" column, the lists stay as the new empty lists.
          if (dt.Columns.Contains("E-mail"))
          {
            // The session column is named either "SessionIndex" or "T0.SessionIndex". Field<int>
            // needs an int column; any other type throws, and the catch logs it. For example, rows
            // with indices 1, 1, 2 and 2 give a maximum of 2, and only the two rows of session 2
            // are kept. A maximum of 0 applies no filter, so all rows are kept.
            if (dt.Columns.Contains("SessionIndex"))
            {
              lastSessionIndex = dt.AsEnumerable().Max(r => r.Field<int>("SessionIndex"));
              // The RowFilter is set on the table's DefaultView and stays set after this method
              // returns.
              if (lastSessionIndex != 0)
                dt.DefaultView.RowFilter = string.Format("SessionIndex = {0}", lastSessionIndex);
            }
            else
            {
              lastSessionIndex = dt.AsEnumerable().Max(r => r.Field<int>("T0.SessionIndex"));
              if (lastSessionIndex != 0)
                dt.DefaultView.RowFilter = string.Format("T0.SessionIndex = {0}", lastSessionIndex);
            }
            // ToTable copies only the rows that pass the filter, so the addresses come from the
            // latest session alone.
            dt = dt.DefaultView.ToTable();
            // Field<string> returns null for DBNull cells, so the list can hold null entries.
            RecipientPickerDialog.UsersFromUI = dt.AsEnumerable().Select(row => row.Field<string>("E-mail")).ToList();
            MailboxPicker.UsersFromUI = RecipientPickerDialog.UsersFromUI;
          }
        }
      }
      catch (Exception ex)
      {
        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "LoadUsersFromUI", ex.Message);
      }
    }
    private void Border_Loaded(object sender, RoutedEventArgs e)
    {
    }

    /// <summary>
    /// Opens the report database into the member connection fields and creates any missing report
    /// tables. It then gets the data, or shows the mail volume form for that report, and lets
    /// FrmDisplay load lvReports. After that it refreshes the column combo and panels.
    /// tsRefresh_Click calls it.
    /// </summary>
    public void GetInfoForTabs()
    {
      try
      {
        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", "Started");
        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", string.Format("Valuestore.accessdblocation - {0}", MailSuite.Support.Valuestore.accessdblocation));
        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", string.Format("Valuestore.TenantName - {0}", MailSuite.Support.Valuestore.TenantName));
        FunctionsOfMA objMA = new FunctionsOfMA();
        string databaseName = MailSuite.Support.Common.GetReportDataBaseName(MailSuite.Support.Valuestore.TenantName, "");
        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", string.Format("getdatabsename - {0}", databaseName));
        // If the connection cannot be opened, nothing after the start-up log lines runs, and no
        // error is logged.
        if (MailSuite.Support.Common.OpenSQLConnection(SqlServerName, SqlUserName, SqlPassword, SqlAthentication, databaseName, out Sqlconnection, out oledbconn, out sqliteConn, DBType, "", MailSuite.Support.Valuestore.accessdblocation))
        {
          ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", string.Format("DBType - {0}", DBType));

          ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", "OpenSQLConnection");
          MailSuite.Support.Valuestore.Timestamp = DateTime.Now.ToString();
          List<string> colSchema;
          // GetTableNames fills colSchema through an out parameter. A failure while creating one
          // table is logged, and the loop moves on to the next table.
          FunctionsOfMA.GetTableNames(ReportId, ReportCategory, ReportName, out colSchema);
          ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", string.Format(@"GetTableNames. Table count: {0}", colSchema.Count));
          foreach (string tablename in colSchema)
          {
            try
            {
              objMA.CheckAndCreateTable(tablename, Sqlconnection, oledbconn, sqliteConn, DBType, "");
            }
            catch (Exception eaa)
            {
              ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", string.Format(@"check and create table - {0}", eaa.Message));
            }
          }
          // The mail volume report shows its status form instead of calling GetData.
          if (UIReportHeader == "Mail Volume - Sent and Received")
          {
            FrmMailVolumeStatus objMgrErrRept = new FrmMailVolumeStatus();
            objMgrErrRept.ShowDialog();
          }
          else
          {
            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", "Getdata-started");
            // GetData receives the RecipientCollection and dates kept in Valuestore, which the
            // pickers in btnConfigurationSettings_Click have already set.
            objMA.GetData(MailSuite.Support.Valuestore.TenantName, MailSuite.Support.Valuestore.Url, MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, MailSuite.Support.Valuestore.SqlServerName, SqlUserName, SqlPassword, SqlAthentication, MailSuite.Support.Valuestore.DBType, ReportId, ReportCategory, ReportName, MailSuite.Support.Valuestore.AllMailbox, MailSuite.Support.Valuestore.SpecificMailbox, MailSuite.Support.Valuestore.RecipientCollection, ItemSearchFilterCollection, MailSuite.Support.Valuestore.dicProxy, ReportTypeValue, MailSuite.Support.Valuestore.StartDate, MailSuite.Support.Valuestore.EndDate, "", "", "", "", "", null, null, SendAsPermission, FullAccessPermission, false, null, "", null, false, false, null, "", null);
            ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", "Getdata-ended");
          }

          FrmDisplay frmDisplay = new FrmDisplay(true)
          {
            dgvExchangeReports = lvReports
          };
          frmDisplay.ShowDialog();
          ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", "objfrmdis-ShowDialog");
          objMA = null;
          if (!string.IsNullOrEmpty(frmDisplay.FilterQuery))
            filteredPanel.Visibility = Visibility.Visible;
          else
            filteredPanel.Visibility = Visibility.Collapsed;
          numberRows.Text = string.Format("Number of records: {0}", lvReports.Items.Count);
          ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetInfoForTabs", string.Format("numberRows.Text-{0}", lvReports.Items.Count));
          // The combo is rebuilt only when a view is bound. This resets selectedColumns, so every
          // column counts as selected again.
          if (lvReports.ItemsSource != null)
          {
            DataView dvTable = lvReports.ItemsSource as DataView;

            LoadColumnsInCombo(dvTable.Table);
          }
          LoadEmptyPanel();
          // The form is disposed only after its FilterQuery has been read.
          frmDisplay.Dispose();
        }
      }
      catch (Exception ex)
      {
        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "GetInfoForTabs", ex.Message);
      }
    }

    /// <summary>
    /// Rebuilds the column combo and selectedColumns from the table, with every column checked. Any
    /// column whose lower-case name contains "sessionindex", such as "T0.SessionIndex", is skipped.
    /// "Session Index" has a space, so it is tested on its own.
    /// </summary>
    private void LoadColumnsInCombo(DataTable dtTable)
    {
      try
      {
        selectedColumns.Clear();
        grupCombo.Items.Clear();
        foreach (DataColumn dc in dtTable.Columns)
        {
          if (dc.ColumnName != "SessionIndex" && dc.ColumnName != "Session Index" && !dc.ColumnName.ToLower().Contains("sessionindex"))
          {
            try
            {
              ComboBoxItem cbi = new ComboBoxItem();
              CheckBox chkUserSelect = new CheckBox();
              if (UIReportHeader != "License type by Users (Matrix Format)")
              {
                chkUserSelect.Content = dc.ColumnName;
              }
              else
              {
                // The matrix report shows "||" as "-", which the filter and export handlers
                // convert back when they match columns.
                chkUserSelect.Content = dc.ColumnName.Replace("||", "-");
              }
              chkUserSelect.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
              chkUserSelect.Background = System.Windows.Media.Brushes.Transparent;
              chkUserSelect.IsChecked = true;
              cbi.Content = chkUserSelect;
              grupCombo.Items.Add(cbi);
              // The duplicate check keeps selectedColumns unique. For example, columns "A||B" and
              // "A-B" both show as "A-B", and that name is added only once.
              if (selectedColumns.Cast<string>().Where(columnName => columnName == chkUserSelect.Content.ToString()).ToList().Count == 0)
                selectedColumns.Add(chkUserSelect.Content.ToString());
            }
            catch (Exception ex)
            {
              Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "loadcolumnsincombo", ex.Message);
            }
          }
        }
        // The combo's text acts as a placeholder, and the drop-down starts closed.
        grupCombo.Text = "<-- Select columns -->";
        grupCombo.IsDropDownOpen = false;
      }
      catch (Exception ex)
      {
        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "loadcolumnsincombo", ex.Message);
      }
    }
    /// <summary>
    /// Resets every panel and then shows EmptyGrid for zero rows, or the content grid and status
    /// bar otherwise. Static FrmDisplay.IsFiltered then decides filteredPanel and the filter
    /// button. A filtered result shows the status bar even with zero rows. btnRefresh1 is enabled
    /// here when filtered, but never disabled.
    /// </summary>
    private void LoadEmptyPanel()
    {
      try
      {
        totalGrid.Visibility = Visibility.Visible;
        otherContentGrid.Visibility = Visibility.Collapsed;
        EmptyGrid.Visibility = Visibility.Collapsed;
        statusbarpanel.Visibility = Visibility.Collapsed;
        filteredPanel.Visibility = Visibility.Collapsed;
        if (lvReports.Items.Count == 0)
        {
          EmptyGrid.Visibility = Visibility.Visible;
        }
        else
        {
          otherContentGrid.Visibility = Visibility.Visible;
          statusbarpanel.Visibility = Visibility.Visible;
        }

        if (FrmDisplay.IsFiltered)
        {
          filteredPanel.Visibility = Visibility.Visible; btnFilter1.IsEnabled = true; btnRefresh1.IsEnabled = true;
          statusbarpanel.Visibility = Visibility.Visible;
          filteredPanel.Visibility = Visibility.Visible;
        }
        else
        {
          filteredPanel.Visibility = Visibility.Collapsed;
          btnFilter1.IsEnabled = false;
        }
      }
      catch (Exception ex)
      {
        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgreportviewer", "LoadEmptyPanel", ex.Message);
      }
    }

    /// <summary>
    /// Sets up a Windows Forms grid as read-only, with no added or deleted rows, no row headers,
    /// user row resizing, and full-row selection.
    /// </summary>
    void InitializeDataGridView(System.Windows.Forms.DataGridView dgvExchange)
    {
      //To display rows and columns in its default state
      dgvExchange.AllowUserToAddRows = false;
      dgvExchange.AllowUserToDeleteRows = false;
      dgvExchange.AllowUserToResizeRows = true;
      dgvExchange.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.None;
      dgvExchange.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.None;
      dgvExchange.ReadOnly = true;
      dgvExchange.RowHeadersVisible = false;
      dgvExchange.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      dgvExchange.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
    }
    #region Event Handlers

    private void cmdChangeReport_Click(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// A refresh runs the whole GetInfoForTabs sequence again, including the table checks and the
    /// data fetch.
    /// </summary>
    private void tsRefresh_Click(object sender, EventArgs e)
    {
      GetInfoForTabs();
    }

    /// <summary>
    /// Unlike btnExport_Click, an empty ExportQuery is logged and nothing is exported.
    /// </summary>
    private void tsExport_Click(object sender, EventArgs e)
    {
      ExportQuery = MailSuite.Support.Valuestore.ExportQuery;
      if (!string.IsNullOrEmpty(ExportQuery))
        this.ExportReport(ExportQuery);
      else
        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "tsExport_Click()", "ExportQuery can not be null");
    }

    /// <summary>
    /// Same dialog sequence as the non-matrix filter path, but it does not detach the grid first or
    /// update the panels or record count.
    /// </summary>
    private void tsFilter_Click(object sender, EventArgs e)
    {
      FrmFilter dlgFilter = new FrmFilter(selectedColumns);
      System.Windows.Forms.DialogResult dlgResult = dlgFilter.ShowDialog();
      int filterCount = dlgFilter.lbFilter.Items.Count;
      bool isUserDate = dlgFilter.sFilter;
      dlgFilter.Dispose();
      if (dlgResult == System.Windows.Forms.DialogResult.OK && (filterCount > 0 | isUserDate))
      {
        FrmDisplay frmDisplay = new FrmDisplay(true);
        frmDisplay.dgvExchangeReports = lvReports;
        frmDisplay.ShowDialog();
        string sFilterString = frmDisplay.FilterQuery;
        frmDisplay.Dispose();
      }
    }


    private void tsFilter_MouseHover(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// The whole current view is mailed, with no column selection applied.
    /// </summary>
    private void tsEmail_Click(object sender, EventArgs e)
    {
      try
      {
        FrmE_Mail frmEmail = new FrmE_Mail((lvReports.ItemsSource as DataView).ToTable(), UIReportHeader, "");
        frmEmail.ShowDialog();
        frmEmail.Dispose();
      }
      catch (Exception ex)
      {
        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "tsEmail_Click()", ex.Message);
      }
    }
    /// <summary>
    /// Sets the given back colour on every cell. For example, a grid with 2 rows and 3 columns gets
    /// 6 cells set, and a grid with no rows is left alone. Any exception is dropped without
    /// logging.
    /// </summary>
    public void ClearGridDefaultBackColor(ref System.Windows.Forms.DataGridView SourceGrid, System.Drawing.Color DefaultColor)
    {
      try
      {
        for (int RowIndex = 0; RowIndex <= SourceGrid.RowCount - 1; RowIndex++)
        {
          for (int ColumnIndex = 0; ColumnIndex <= SourceGrid.ColumnCount - 1; ColumnIndex++)
          {
            SourceGrid.Rows[RowIndex].Cells[ColumnIndex].Style.BackColor = DefaultColor;
          }
        }
      }
      catch (Exception)
      {
      }
    }
    #endregion


  }
}
