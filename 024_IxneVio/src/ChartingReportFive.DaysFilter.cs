using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using MailSuite.Support.Helpers;
using SPOnlineReporter;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ChartingReportFive.xaml
    /// </summary>
    public partial class ChartingReportFive : UserControl
    {
        #region Initialization
        private static CookieCollection sessionCookies = null;
        private static string placeholderText = string.Empty;

        #endregion

        #region Methods

        private void OnReportTypeChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (DaysComboBox.SelectedIndex >= 0)
                {
                    if (DaysComboBox.Tag.ToString() == "Inactive Distribution")
                    {
                        if (reportGrid.ItemsSource != null)
                        {
                            reportGrid.ItemsSource = null;
                        }
                        reportGrid.Visibility = Visibility.Visible;
                        int days = int.Parse(DaysComboBox.SelectedValue.ToString().Split(' ')[0]);
                        reportTitle = "Inactive Distribution Groups@" + days;
                        DateTime Date1 = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);
                        DateTime dtUserDefinedDate = Date1.AddDays(-days);
                        string[] columnNames = new string[] { };
                        DataTable grouptbl = new DataTable();

                        string tablename;
                        object dbServerType;
                        string LogFilePath;
                        string dbServerSettingsFile;
                        string SQLServername;
                        string SQLdbName;
                        string SQLloginname;
                        short authentication;
                        short dbServerType3;
                        object dbconnection;
                        tablename = "GetInactiveDistributionGroup_tbl";
                        dbServerType = "";


                        DatabaseSettings dbServer = new DatabaseSettings();

                        LogFilePath = getLogFOlder();

                        dbServerSettingsFile = LogFilePath + "\\" + "Pelvera Office 365 Management Suite Settings" + "\\" + "ServerSettings" + ".XML";

                        SQLServername = string.Empty;
                        SQLdbName = string.Empty;
                        SQLloginname = string.Empty;

                        authentication = 0;
                        dbServerType3 = 0;

                        dbconnection = dbServer.GetSqlServerSettingsFromXML(dbServerSettingsFile, ref authentication, ref SQLServername, ref SQLdbName,
                            ref SQLloginname, ref dbServerType3, Valuestore.TenantName);


                        if (dbServerType3 == 0)
                        {
                            OleDbConnection Connection = (OleDbConnection)dbconnection;

                            using (OleDbCommand maxindex = new OleDbCommand("select MAX([MSession IndexID]) from " + tablename, Connection))
                            {
                                dbServerType = maxindex.ExecuteScalar();
                            }
                            using (OleDbCommand sqlOledbCommand = new OleDbCommand("select [Group Name], [Identity], [Display Name], [Recipient Type], [Group Type], [Created Date], [Last Accessed Date], [Sender Address],  [Refreshed On] from " + tablename + " where [MSession IndexID] = ?", Connection))
                            {
                                sqlOledbCommand.Parameters.AddWithValue("@IndexID", (int)dbServerType);
                                using (OleDbDataAdapter adapter = new OleDbDataAdapter(sqlOledbCommand))
                                {
                                    adapter.Fill(grouptbl);
                                }
                            }
                        }
                        else if (dbServerType3 == 1)
                        {
                            SqlConnection Connection = (SqlConnection)dbconnection;


                            using (SqlCommand maxindex = new SqlCommand("select MAX([MSession IndexID]) from " + tablename, Connection))
                            {
                                dbServerType = maxindex.ExecuteScalar();
                            }

                            using (SqlCommand sqlOledbCommand = new SqlCommand("select [Group Name], [Identity], [Display Name], [Recipient Type], [Group Type], [Created Date], [Last Accessed Date], [Sender Address],  [Refreshed On] from " + tablename + " where [MSession IndexID] = @IndexID", Connection))
                            {
                                sqlOledbCommand.Parameters.AddWithValue("@IndexID", (int)dbServerType);
                                using (SqlDataAdapter adapter = new SqlDataAdapter(sqlOledbCommand))
                                {
                                    adapter.Fill(grouptbl);
                                }
                            }
                        }
                        else if (dbServerType3 == 2)
                        {
                            SQLiteConnection Connection = (SQLiteConnection)dbconnection;

                            using (SQLiteCommand maxindex = new SQLiteCommand("select MAX([MSession IndexID]) from " + tablename, Connection))
                            {
                                dbServerType = maxindex.ExecuteScalar();
                            }
                            int castToConnection = int.Parse(dbServerType.ToString());
                            using (SQLiteCommand sqlOledbCommand = new SQLiteCommand("select [Group Name], [Identity], [Display Name], [Recipient Type], [Group Type], [Created Date], [Last Accessed Date], [Sender Address],  [Refreshed On] from " + tablename + " where [MSession IndexID] = @IndexID", Connection))
                            {
                                sqlOledbCommand.Parameters.AddWithValue("@IndexID", castToConnection);
                                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlOledbCommand))
                                {
                                    adapter.Fill(grouptbl);
                                }
                            }
                        }


                        var newGroupResults = grouptbl.AsEnumerable().Where(myRow => (myRow.Field<DateTime?>("Last Accessed Date") <= dtUserDefinedDate) || myRow.Field<DateTime?>("Last Accessed Date") == null).OrderBy(myRow => myRow.Field<DateTime?>("Last Accessed Date"));
                        if (newGroupResults.Count() != 0)
                        {

                            columnNames = grouptbl.Columns.Cast<DataColumn>().Where(x => x.ColumnName != "Refreshed On"

                                    ).Select(
                                    x => x.ColumnName).ToArray();
                            if (NeedsInitialization)
                            {
                                ControlRearrange();
                                NeedsInitialization = false;
                            }
                            reportGrid.Visibility = Visibility.Visible;
                            NoDataLabel.Visibility = Visibility.Collapsed;
                            ColumnsPanel.Visibility = Visibility.Visible;
                            reportData = newGroupResults.CopyToDataTable();
                            reportGrid.Columns.Clear();
                            if (selectedColumns.Count == 0) // if viewing the page first time, create new columns, attach checkbox event
                            {// Create New Columns in DataGrid and ComboBox of CheckBoxes
                                columnSelector.Items.Clear();
                                foreach (string col in columnNames)
                                {
                                    ComboBoxItem item = new ComboBoxItem();
                                    CheckBox cb = new CheckBox();

                                    cb.Checked += new RoutedEventHandler(ColumnCheckBox_Checked);
                                    cb.Unchecked += new RoutedEventHandler(ColumnCheckBox_Unchecked);
                                    cb.Content = col;
                                    cb.IsChecked = true;
                                    item.Content = cb;
                                    columnSelector.Items.Add(item);
                                    // Attach columns to datagrid
                                    var toAdd = new DataGridTextColumn();
                                    toAdd.Header = col;
                                    toAdd.Binding = new System.Windows.Data.Binding(col);
                                    toAdd.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells); // column width 
                                    toAdd.MaxWidth = 300;
                                    toAdd.MinWidth = 150;
                                    Style style = new Style(typeof(TextBlock));
                                    style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    toAdd.ElementStyle = style;

                                    Style editStyle = new Style(typeof(TextBox));
                                    editStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                    toAdd.EditingElementStyle = editStyle;
                                    reportGrid.Columns.Add(toAdd);
                                }
                            }
                            else
                            {
                                RebuildColumns();
                            }

                            DataView myDataView = reportData.DefaultView;
                            myDataView.Sort = "Group Name asc";
                            reportGrid.ItemsSource = myDataView;
                            object itemssource = reportGrid.ItemsSource as DataView;
                            displayTable = ((DataView)itemssource).ToTable();
                            displayTable.Columns.RemoveColumns("Refreshed On");

                            reportGrid.Visibility = Visibility.Visible;
                            reportGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                            FooterLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            FooterLabel.Margin = new Thickness(100);

                        }
                        else
                        {
                            RecordNotAvailable(days);
                        }

                    }
                    else if (DaysComboBox.Tag.ToString() == "Inactive OneDrive")
                    {
                        if (reportGrid.ItemsSource != null)
                        {
                            reportGrid.ItemsSource = null;
                        }
                        reportGrid.Visibility = Visibility.Visible;
                        int days = int.Parse(DaysComboBox.SelectedValue.ToString().Split(' ')[0]);
                        reportTitle = "Inactive OneDrive Users@" + days;
                        DateTime Date1 = Convert.ToDateTime(DateTime.Today, CultureInfo.InvariantCulture);
                        DateTime dtUserDefinedDate = Date1.AddDays(-days);
                        string[] columnNames = new string[] { };
                        DataTable itm = new DataTable();

                        string tablename;
                        object dbServerType;
                        object dbconnection;
                        tablename = "GetInActiveOneDriveUsers_tbl";
                        dbServerType = "";

                        DatabaseSettings dbServer = new DatabaseSettings();
                        string LogFilePath;
                        string dbServerSettingsFile;
                        string SQLServername;
                        string SQLdbName;
                        string SQLloginname;
                        short authentication;
                        short dbServerType3;
                        LogFilePath = getLogFOlder();

                        dbServerSettingsFile = LogFilePath + "\\" + "Pelvera Office 365 Management Suite Settings" + "\\" + "ServerSettings" + ".XML";

                        SQLServername = string.Empty;
                        SQLdbName = string.Empty;
                        SQLloginname = string.Empty;

                        authentication = 0;
                        dbServerType3 = 0;
                        dbconnection = dbServer.GetSqlServerSettingsFromXML(dbServerSettingsFile, ref authentication, ref SQLServername, ref SQLdbName,
                             ref SQLloginname, ref dbServerType3, Valuestore.TenantName);

                        if (dbServerType3 == 0)
                        {
                            OleDbConnection Connection = (OleDbConnection)dbconnection;

                            using (OleDbCommand maxindex = new OleDbCommand("select MAX([MSession IndexID]) from " + tablename, Connection))
                            {
                                dbServerType = maxindex.ExecuteScalar();
                            }
                            using (OleDbCommand sqlOledbCommand = new OleDbCommand("select * from " + tablename + " where [MSession IndexID] = ?", Connection))
                            {
                                sqlOledbCommand.Parameters.AddWithValue("@IndexID", (int)dbServerType);
                                using (OleDbDataAdapter adapter = new OleDbDataAdapter(sqlOledbCommand))
                                {
                                    adapter.Fill(itm);
                                }
                            }
                        }
                        else if (dbServerType3 == 1)
                        {
                            SqlConnection Connection = (SqlConnection)dbconnection;

                            using (SqlCommand maxindex = new SqlCommand("select MAX([MSession IndexID]) from " + tablename, Connection))
                            {
                                dbServerType = maxindex.ExecuteScalar();
                            }
                            using (SqlCommand sqlOledbCommand = new SqlCommand("select * from " + tablename + " where [MSession IndexID] = @IndexID", Connection))
                            {
                                sqlOledbCommand.Parameters.AddWithValue("@IndexID", (int)dbServerType);
                                using (SqlDataAdapter adapter = new SqlDataAdapter(sqlOledbCommand))
                                {
                                    adapter.Fill(itm);
                                }
                            }
                        }
                        else if (dbServerType3 == 2)
                        {
                            SQLiteConnection Connection = (SQLiteConnection)dbconnection;

                            using (SQLiteCommand maxindex = new SQLiteCommand("select MAX([MSession IndexID]) from " + tablename, Connection))
                            {
                                dbServerType = maxindex.ExecuteScalar();
                            }

                            using (SQLiteCommand sqlOledbCommand = new SQLiteCommand("select * from " + tablename + " where [MSession IndexID] = @IndexID", Connection))
                            {
                                sqlOledbCommand.Parameters.AddWithValue("@IndexID", Convert.ToInt32(dbServerType));
                                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sqlOledbCommand))
                                {
                                    adapter.Fill(itm);
                                }
                            }
                        }



                        var newGroupResults = itm.AsEnumerable().Where(myRow => (myRow.Field<DateTime?>("Last Accessed Date") <= dtUserDefinedDate) || myRow.Field<DateTime?>("Last Accessed Date") == null).OrderBy(myRow => myRow.Field<DateTime?>("Last Accessed Date"));
                        if (newGroupResults.Count() != 0)
                        {

                            columnNames = itm.Columns.Cast<DataColumn>().Where(x => x.ColumnName != "MSession IndexID"
                                    && x.ColumnName != "Refreshed On").Select(x => x.ColumnName).ToArray();


                            if (NeedsInitialization)
                            {
                                ControlRearrange();
                                NeedsInitialization = false;
                            }

                            reportGrid.Visibility = Visibility.Visible;
                            NoDataLabel.Visibility = Visibility.Collapsed;
                            ColumnsPanel.Visibility = Visibility.Visible;
                            reportData = newGroupResults.CopyToDataTable();
                            reportGrid.Columns.Clear();
                            if (selectedColumns.Count == 0) // if viewing the page first time, create new columns, attach checkbox event
                            {// Create New Columns in DataGrid and ComboBox of CheckBoxes
                                columnSelector.Items.Clear();
                                foreach (string col in columnNames)
                                {
                                    ComboBoxItem item = new ComboBoxItem();
                                    CheckBox cb = new CheckBox();

                                    cb.Checked += new RoutedEventHandler(ColumnCheckBox_Checked);
                                    cb.Unchecked += new RoutedEventHandler(ColumnCheckBox_Unchecked);
                                    cb.Content = col;
                                    cb.IsChecked = true;
                                    item.Content = cb;
                                    columnSelector.Items.Add(item);
                                    // Attach columns to datagrid
                                    var toAdd = new DataGridTextColumn();
                                    toAdd.Header = col;
                                    toAdd.Binding = new System.Windows.Data.Binding(col);
                                    toAdd.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells); // column width 
                                    toAdd.MaxWidth = 300;
                                    toAdd.MinWidth = 150;
                                    Style style = new Style(typeof(TextBlock));
                                    style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                                    toAdd.ElementStyle = style;

                                    Style editStyle = new Style(typeof(TextBox));
                                    editStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                                    toAdd.EditingElementStyle = editStyle;
                                    reportGrid.Columns.Add(toAdd);
                                }
                            }
                            else
                            {
                                RebuildColumns();
                            }

                            DataView myDataView = reportData.DefaultView;
                            myDataView.Sort = "User Name asc";
                            reportGrid.ItemsSource = myDataView;
                            object dga = reportGrid.ItemsSource as DataView;
                            displayTable = ((DataView)dga).ToTable();
                            displayTable.Columns.RemoveColumns("MSession IndexID", "Refreshed On");

                            reportGrid.Visibility = Visibility.Visible;
                            reportGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                            FooterLabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            FooterLabel.Margin = new Thickness(100);
                        }
                        else
                        {
                            RecordNotAvailable(days);
                        }
                    }
                }
            }
            catch( Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(logSource, " cmUserSelect1_SelectionChanged", ex.Message);
            }
        }

     

        private void OnRebuildColumnsClick(object sender, RoutedEventArgs e)
        {
            RebuildColumns();
        }
        private void RebuildColumns()
        {
            reportGrid.Columns.Clear();
            foreach (ComboBoxItem item in columnSelector.Items)
            {
                var cbi = item.Content as CheckBox;
                if (cbi.IsChecked == true)
                {
                    var toAdd = new DataGridTextColumn();
                    toAdd.Header = cbi.Content.ToString();
                    toAdd.Binding = new System.Windows.Data.Binding(cbi.Content.ToString());
                    toAdd.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells); // column width 
                    toAdd.MaxWidth = 300;
                    toAdd.MinWidth = 150;
                    Style style = new Style(typeof(TextBlock));
                    style.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
                    toAdd.ElementStyle = style;

                    Style editStyle = new Style(typeof(TextBox));
                    editStyle.Setters.Add(new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap));
                    toAdd.EditingElementStyle = editStyle;
                    reportGrid.Columns.Add(toAdd);
                }
            }

            reportGrid.ItemsSource = reportData.DefaultView;


        }


        #region Proccess
        private void NotifyCollectingReportData()
        {
            thread.OnProcessStatusUpdate("Collecting report data...");
        }

        #endregion

        #endregion
    }
}
