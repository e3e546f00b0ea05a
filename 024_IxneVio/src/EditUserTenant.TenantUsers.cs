/*
 * Loads tenant users for the editing grid from the most recent stored session in a database, then
 * builds the grid's columns on the UI thread. The database connection comes from an XML settings
 * file. Its server type picks the provider: 0 for OleDb, 1 for SqlClient, 2 for SQLite. The same
 * flow runs for each provider: find the highest session index, load that session's rows for the
 * selected email IDs, then load the attribute values used as edit suggestions. If no session
 * exists, the enumerate flag is set, or the data is more than a day old, EnumerateTenantUser is
 * called to refresh from the tenant instead. The code reads and writes shared fields
 * (grdUserTable, dtDisplayTable, strQueryValues, groupedTable, lstCopy) that other members of the
 * partial class also use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using MailSuite.Support;
using SPOnlineReporter;
using DataTable = System.Data.DataTable;
using DataRow = System.Data.DataRow;

namespace IxneVio
{
    public partial class EditUserTenant : System.Windows.Controls.UserControl
    {
		/// <summary>
		/// Fills the user grid from cached data, or falls back to EnumerateTenantUser when the
		/// cache cannot be used. doStart only decides whether the loading panel is stopped at the
		/// end. Any exception in the synchronous part is written to the error log and not rethrown.
		/// In that case LoadingPanelStop is also skipped, because it sits at the end of the try
		/// block.
		/// </summary>
		public void FillTenantUser(bool doStart)
        {
            // Every query below reads this one table, and its name is concatenated straight into
            // the SQL text.
            String SQLTableName = "GetTenantUserV12_tbl_2";
            int iCount = 1;
            // Holds only the five attribute columns (Designation, Country, State, City,
            // Department). It later supplies the distinct suggestion lists for the combo box
            // editors.
            DataTable dtClmns = new System.Data.DataTable();
            // The shared grdUserTable field is replaced on every call, so rows from an earlier
            // call never carry over into this one.
            grdUserTable = new System.Data.DataTable();

            // Starts as an empty string so that if no provider branch assigns a value, ToString()
            // gives "". The empty check below then routes to a fresh enumeration.
            Object MaxSessionId = "";
            DatabaseSettings dbSettings = new DatabaseSettings();

            // The settings file path is built as <log folder>\<settings
            // subfolder>\ServerSettings.XML.
            string logfolder = getLogFOlder();
            string filepath = String.Format("{0}\\{1}\\{2}.XML", logfolder, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            string server = String.Empty;
            string username = String.Empty;
            string password = String.Empty;
            short port = 0;
            short serverType = 0;


            try
            {
                // Returns the open connection object and fills the ref parameters, including
                // serverType. serverType decides which concrete connection type the result is cast
                // to in the branches below.
                Object getDBResult = dbSettings.GetSqlServerSettingsFromXML(filepath, ref port, ref server, ref username, ref password, ref serverType, Valuestore.TenantName);

                // Reset so the IN-list holds only this call's email IDs and does not add to a list
                // left from a previous call.
                strQueryValues = string.Empty;

                // Builds a comma-separated list of quoted values. For example, the entries a@x and
                // o'b@x become 'a@x','o''b@x'. The result is spliced into the IN clause of the
                // user query.
                foreach (string prop in lstGetIT.ToArray())
                {
                    // Each single quote is doubled so a quote inside a value does not end the SQL
                    // string literal. A null entry stays null and becomes an empty quoted value,
                    // ''.
                    string escapedProp = prop == null ? prop : prop.Replace("'", "''");

                    // The first value has no leading comma; every later value is prefixed with
                    // one.
                    if (!string.IsNullOrEmpty(strQueryValues))
                    {
                        strQueryValues = strQueryValues + "," + "'" + escapedProp + "'";
                    }
                    else
                    {
                        strQueryValues = "'" + escapedProp + "'";
                    }

                    // The break comes after the value is added, so the limit counts included
                    // values. With a limit of 2 and three entries, only the first two are used. A
                    // limit of 0 or less never equals iCount (which starts at 1), so in that case
                    // every entry is included.
                    if (Valuestore.MgrMailboxLimit == iCount)
                    {
                        break;
                    }

                    iCount++;
                }

                // DataTable.Columns.Add throws on a duplicate column name. Clearing first lets
                // this method run more than once against the same dtDisplayTable.
                if (dtDisplayTable.Columns.Count != 0)
                {
                    dtDisplayTable.Columns.Clear();
                }

                // These eight columns set up the change-tracking table: which user, which column
                // changed, the new value, and who applied it, from where and when.
                dtDisplayTable.Columns.Add("Guid");
                dtDisplayTable.Columns.Add("User Name");
                dtDisplayTable.Columns.Add("UserPrincipalName");
                dtDisplayTable.Columns.Add("Column Changed");
                dtDisplayTable.Columns.Add("After Change");
                dtDisplayTable.Columns.Add("Applied By");
                dtDisplayTable.Columns.Add("Applied From");
                dtDisplayTable.Columns.Add("Applied On");

                // First pass: only find the newest session index. The table-exists check runs
                // before it, so a missing table leaves MaxSessionId as "".
                if (serverType == 0)
                {
                    // The real connection is passed in the OleDb slot. The SqlClient and SQLite
                    // slots get new, unopened objects, and the trailing 0 tells the check which
                    // slot to use.
                    System.Data.OleDb.OleDbConnection conn = (System.Data.OleDb.OleDbConnection)getDBResult;
                    System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection();
                    System.Data.SQLite.SQLiteConnection sqliteConnection = new System.Data.SQLite.SQLiteConnection();

                    // The OleDb path looks up the maximum of [MSession IndexID]. The SqlClient and
                    // SQLite paths use [Session Index].
                    if (DoesTableExistInDatabase(SQLTableName, sqlConnection, conn, sqliteConnection, 0))
                    {
                        // On an empty table, MAX returns a database null. Its ToString() is empty,
                        // so the cached path is skipped and the code falls through to enumeration.
                        using (OleDbCommand cmd = new OleDbCommand("select MAX([MSession IndexID]) from " + SQLTableName, conn))
                        {
                            MaxSessionId = cmd.ExecuteScalar();

                        }
                    }
                }
                else if (serverType == 1)
                {
                    // Same pattern as the OleDb branch: the real SqlClient connection goes in its
                    // slot, and unused placeholders fill the other two.
                    System.Data.SqlClient.SqlConnection conn = (System.Data.SqlClient.SqlConnection)getDBResult;
                    System.Data.OleDb.OleDbConnection oconn = new System.Data.OleDb.OleDbConnection();
                    System.Data.SQLite.SQLiteConnection sqliteConnection = new System.Data.SQLite.SQLiteConnection();

                    if (DoesTableExistInDatabase(SQLTableName, conn, oconn, sqliteConnection, 1))
                    {
                        // The result is kept as an object. The later cast (int)MaxSessionId works
                        // only if the provider returned a boxed int.
                        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select MAX([Session Index]) from " + SQLTableName, conn))
                        {
                            MaxSessionId = cmd.ExecuteScalar();
                        }

                    }
                }
                else if (serverType == 2)
                {

                    // The SQLite connection is the real one here. The SqlClient and OleDb objects
                    // only fill the other parameter slots.
                    System.Data.SqlClient.SqlConnection sqlConnection = new System.Data.SqlClient.SqlConnection();
                    System.Data.OleDb.OleDbConnection oconn = new System.Data.OleDb.OleDbConnection();
                    System.Data.SQLite.SQLiteConnection conn = (System.Data.SQLite.SQLiteConnection)getDBResult;

                    if (DoesTableExistInDatabase(SQLTableName, sqlConnection, oconn, conn, 2))
                    {
                        // The SQLite branch later converts this value with int.Parse on its text
                        // form, not a direct cast, so the boxed type does not need to be int.
                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("select MAX([Session Index]) from " + SQLTableName, conn))
                        {
                            MaxSessionId = cmd.ExecuteScalar();
                        }
                    }
                }


                // The cached data is used only when a session index was found and the enumerate
                // flag is false. Otherwise control goes to the else branch, which starts a live
                // enumeration.
                if (!string.IsNullOrEmpty(MaxSessionId.ToString()) && AdvancedUserPicker.isUsrEnumerate == false)
                {
                    if (serverType == 0)
                    {
                        OleDbConnection conn = (OleDbConnection)getDBResult;

                        // Loads every column for the newest session, limited to the email IDs in
                        // strQueryValues. The result fills grdUserTable, which may hold more than
                        // one row per email ID.
                        using (OleDbCommand cmd = new OleDbCommand("select * from " + SQLTableName + " where [Session Index] = " + (int)MaxSessionId + " and " + "[EmailID] IN (" + strQueryValues + ")", conn))
                        {
                            using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                            {
                                da.Fill(grdUserTable);
                            }
                        }

                        // In the OleDb branch the attribute query filters on [MSession IndexID] =
                        // MaxSessionId, while the user query above filters on [Session Index].
                        using (OleDbCommand cmd = new OleDbCommand("select [Designation], [Country], [State], [City], [Department] from " + SQLTableName + " where [MSession IndexID] = " + (int)MaxSessionId, conn))
                        {
                            using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                            {
                                da.Fill(dtClmns);
                            }
                        }
                    }
                    else if (serverType == 1)
                    {
                        System.Data.SqlClient.SqlConnection conn = (System.Data.SqlClient.SqlConnection)getDBResult;

                        // SqlClient version of the user query: same session filter and same
                        // IN-list as the other two providers.
                        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select * from " + SQLTableName + " where [Session Index] = " + (int)MaxSessionId + " and "+ "[EmailID] IN (" + strQueryValues + ")", conn))
                        {
                            using (System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter(cmd))
                            {
                                da.Fill(grdUserTable);
                            }
                        }

                        // The attribute query has no email filter. Suggestions therefore come from
                        // every user in the session, not just the selected ones.
                        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select [Designation], [Country], [State], [city], [Department] from " + SQLTableName + " where [Session Index] = " + (int)MaxSessionId, conn))
                        {
                            using (System.Data.SqlClient.SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter(cmd))
                            {
                                da.Fill(dtClmns);
                            }
                        }
                    }
                    else if (serverType == 2)
                    {
                        System.Data.SQLite.SQLiteConnection conn = (System.Data.SQLite.SQLiteConnection)getDBResult;

                        // int.Parse of the text form accepts whatever numeric type SQLite returns.
                        // A non-numeric value would throw, and the outer catch would log it.
                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("select * from " + SQLTableName + " where [Session Index] = " + int.Parse(MaxSessionId.ToString()) + " and " + "[EmailID] IN (" + strQueryValues + ")", conn))
                        {
                            using (System.Data.SQLite.SQLiteDataAdapter da = new System.Data.SQLite.SQLiteDataAdapter(cmd))
                            {
                                da.Fill(grdUserTable);
                            }
                        }

                        // SQLite version of the attribute query. Like the SqlClient one, it
                        // filters only by session index.
                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("select [Designation],  [Country], [State], [city], [Department] from " + SQLTableName + " where [Session Index] = " + int.Parse(MaxSessionId.ToString()), conn))
                        {
                            using (System.Data.SQLite.SQLiteDataAdapter da = new System.Data.SQLite.SQLiteDataAdapter(cmd))
                            {
                                da.Fill(dtClmns);
                            }
                        }
                    }

                    // CopyToDataTable throws when its source has no rows. This check guarantees at
                    // least one group exists before the call.
                    if (grdUserTable.Rows.Count != 0)
                    {
                        // Keeps the first row returned for each EmailID. For example, three rows
                        // for a@x and one for b@x give a two-row table.
                        DataTable distinctTable = grdUserTable.AsEnumerable()
                                          .GroupBy(r => new { Col1 = r.Field<string>("EmailID") })
                                          .Select(g => g.First())
                                          .CopyToDataTable();

                        // The freshness timestamp is read from the last row of the full result,
                        // not the deduplicated one. No ORDER BY is used, so this is the last row
                        // in the order the provider returned.
                        DateTime refreshedDateTime = grdUserTable.Rows[grdUserTable.Rows.Count - 1].Field<DateTime>("Refreshed On");
                        // An independent copy of the deduplicated rows is stored in groupedTable,
                        // so other members can use it apart from the grid items.
                        groupedTable = distinctTable.Copy();
                        // The deduplicated rows are turned into DataRowValues items, and this list
                        // later becomes the grid's ItemsSource.
                        List<DataRowValues> lstLicences = MainGridSource(distinctTable);
                        // lstCopy is appended to, not cleared, and this happens before the
                        // staleness check. Items are added even when the code goes on to
                        // re-enumerate.
                        lstCopy.AddRange(lstLicences);

                        // Order of the plain text columns built in the loop below. EmailID is
                        // among them but is hidden.
                        String[] stringArray = new String[] { "DisplayName", "FirstName", "LastName", "EmailID" };

                        // TimeSpan.Days counts whole days only. Refreshed 1 day and 23 hours ago
                        // gives 1, so the cache is used. Refreshed 2 days ago gives 2, so the
                        // tenant is enumerated again.
                        if ((DateTime.Now - refreshedDateTime).Days > 1)
                        {
                            // Stale data is refreshed with the stored credentials instead of being
                            // shown, so the grid-building code below does not run.
                            EnumerateTenantUser(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, false, false);
                        }
                        else
                        {
                            try
                            {
                                // Grid columns and labels belong to the UI thread, so this work is
                                // queued on the control's dispatcher. The surrounding catch covers
                                // only the queuing call; the delegate itself runs later.
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    // Existing columns and items are removed first, so repeated
                                    // fills do not stack a second set of columns onto the grid.
                                    grdUser.Columns.Clear();
                                    grdUser.ItemsSource = null;

                                    List<string> lstDistinctStates;
                                    List<string> lstDistinctCity;
                                    List<string> lstDistinctDepartment;
                                    List<string> lstDistinctCountry;
                                    List<string> lstDistinctDesignation;

                                    // Each list holds the distinct values of one attribute, with
                                    // rows whose text is literally "Null" left out. These lists
                                    // become the items of the combo box editors below.
                                    lstDistinctStates = dtClmns.AsEnumerable().Where(row => row.Field<String>("State") != "Null").Select(row => row.Field<String>("State")).Distinct().ToList();
                                    lstDistinctCity = dtClmns.AsEnumerable().Where(row => row.Field<String>("City") != "Null").Select(row => row.Field<String>("City")).Distinct().ToList();
                                    lstDistinctDepartment = dtClmns.AsEnumerable().Where(row => row.Field<String>("Department") != "Null").Select(row => row.Field<String>("Department")).Distinct().ToList();
                                    lstDistinctCountry = dtClmns.AsEnumerable().Where(row => row.Field<String>("Country") != "Null").Select(row => row.Field<String>("Country")).Distinct().ToList();
                                    lstDistinctDesignation = dtClmns.AsEnumerable().Where(row => row.Field<String>("Designation") != "Null").Select(row => row.Field<String>("Designation")).Distinct().ToList();

                                    // The first column is narrow (28 to 29 pixels). Its cells come
                                    // from the "myDynamicButton" template found in grdEditTenant's
                                    // resources.
                                    DataGridTemplateColumn dataGridColumnNoText = new DataGridTemplateColumn();
                                    DataTemplate template1 = grdEditTenant.Resources["myDynamicButton"] as DataTemplate;

                                    // The column is read-only, so its cells never switch into
                                    // editing mode.
                                    dataGridColumnNoText.IsReadOnly = true;

                                    dataGridColumnNoText.MinWidth = 28;
                                    dataGridColumnNoText.MaxWidth = 29;

                                    // A cell style with zero border thickness removes the cell
                                    // border around the template content.
                                    Style stl = new Style(typeof(DataGridCell));
                                    stl.Setters.Add(new Setter(DataGridCell.BorderThicknessProperty, new Thickness(0)));

                                    dataGridColumnNoText.CellStyle = stl;

                                    dataGridColumnNoText.CellTemplate = template1;

                                    grdUser.Columns.Add(dataGridColumnNoText);

                                    // A hidden column bound to "GUID" keeps each row's identifier
                                    // in the grid without showing it.
                                    DataGridTemplateColumn dataGridColumnhide = new DataGridTemplateColumn();

                                    DataTemplate template2 = new DataTemplate();

                                    FrameworkElementFactory textBlockFactory2 = new FrameworkElementFactory(typeof(TextBox));
                                    textBlockFactory2.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("GUID"));

                                    template2.VisualTree = textBlockFactory2;

                                    dataGridColumnhide.CellTemplate = template2;
                                    // Hidden keeps the column out of view while its binding still
                                    // works.
                                    dataGridColumnhide.Visibility = System.Windows.Visibility.Hidden;
                                    grdUser.Columns.Add(dataGridColumnhide);

                                    // Builds one read-only text column for each name in
                                    // stringArray. Each column has its header from ColumnHeader
                                    // and a text-changed handler.
                                    foreach (string colName in stringArray)
                                    {
                                        DataGridTemplateColumn dataGridColumn = new DataGridTemplateColumn();

                                        DataTemplate template = new DataTemplate();
                                        FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBox));
                                        textBlockFactory.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(colName));

                                        // The "NoCombo" tag marks these cells as plain text,
                                        // unlike the "YesCombo" attribute columns that have combo
                                        // box editors.
                                        textBlockFactory.SetValue(FrameworkElement.TagProperty, "NoCombo");
                                        textBlockFactory.SetValue(TextBox.TextWrappingProperty, TextWrapping.Wrap);
                                        textBlockFactory.SetValue(TextBoxBase.IsReadOnlyProperty, true);
                                        textBlockFactory.SetValue(BackgroundProperty, Brushes.Transparent);
                                        // GridColumn_TextChanged is attached to every plain text
                                        // cell created from this template.
                                        textBlockFactory.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(GridColumn_TextChanged));

                                        // The header text comes from ColumnHeader, not the raw
                                        // binding name.
                                        dataGridColumn.Header = ColumnHeader(colName);

                                        // EmailID is bound but hidden, so each row still carries
                                        // its email ID without showing it.
                                        if (colName == "EmailID")
                                        {
                                            dataGridColumn.Visibility = System.Windows.Visibility.Hidden;
                                        }

                                        template.VisualTree = textBlockFactory;
                                        dataGridColumn.CellTemplate = template;

                                        grdUser.Columns.Add(dataGridColumn);
                                    }

                                    // Designation, Department, City, State and Country all use the
                                    // same two-template pattern. A read-only TextBox shows the
                                    // value, and an editable ComboBox is used in editing mode.
                                    DataGridTemplateColumn dataGridColumnDescription = new DataGridTemplateColumn();

                                    DataTemplate templateDescription = new DataTemplate();
                                    FrameworkElementFactory textBlockFactoryDescription = new FrameworkElementFactory(typeof(TextBox));
                                    textBlockFactoryDescription.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Left);
                                    // Two-way binding with PropertyChanged and a 1000 ms Delay:
                                    // typed text is written back to the item only after a
                                    // one-second pause.
                                    textBlockFactoryDescription.SetValue(TextBox.TextProperty, new System.Windows.Data.Binding("Designation") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Delay = 1000 });
                                    textBlockFactoryDescription.SetValue(FrameworkElement.TagProperty, "YesCombo");
                                    textBlockFactoryDescription.SetValue(TextBox.TextWrappingProperty, TextWrapping.Wrap);
                                    // The display TextBox is read-only, so a value can only be
                                    // changed through the combo box editing template.
                                    textBlockFactoryDescription.SetValue(TextBoxBase.IsReadOnlyProperty, true);
                                    textBlockFactoryDescription.SetValue(BackgroundProperty, Brushes.Transparent);

                                    DataTemplate templateAutoDescription = new DataTemplate();
                                    // The editing ComboBox is editable, so it accepts free text as
                                    // well as the suggested values.
                                    FrameworkElementFactory textBlockFactoryAutoDescription = new FrameworkElementFactory(typeof(System.Windows.Controls.ComboBox));
                                    textBlockFactoryAutoDescription.SetValue(System.Windows.Controls.ComboBox.IsEditableProperty, true);
                                    textBlockFactoryAutoDescription.SetValue(System.Windows.Controls.ComboBox.StaysOpenOnEditProperty, true);
                                    textBlockFactoryAutoDescription.SetValue(System.Windows.Controls.ComboBox.TextProperty, new System.Windows.Data.Binding("Designation") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Delay = 1000 });
                                    // The dropdown opens as soon as the editor is created, so the
                                    // suggestions appear when a cell enters edit mode.
                                    textBlockFactoryAutoDescription.SetValue(System.Windows.Controls.ComboBox.IsDropDownOpenProperty, true);
                                    // Suggestions are the distinct Designation values from the
                                    // whole session, gathered into lstDistinctDesignation above.
                                    textBlockFactoryAutoDescription.SetValue(System.Windows.Controls.ComboBox.ItemsSourceProperty, lstDistinctDesignation);
                                    // TextChanged from the ComboBox's inner text box bubbles up to
                                    // this handler, because TextChangedEvent is a routed event.
                                    textBlockFactoryAutoDescription.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(ComboBox_TextChanged));

                                    dataGridColumnDescription.Header = "Designation";
                                    templateAutoDescription.VisualTree = textBlockFactoryAutoDescription;
                                    // CellEditingTemplate is used only while a cell is being
                                    // edited. CellTemplate, set just below, is used for display.
                                    dataGridColumnDescription.CellEditingTemplate = templateAutoDescription;

                                    templateDescription.VisualTree = textBlockFactoryDescription;
                                    dataGridColumnDescription.CellTemplate = templateDescription;

                                    grdUser.Columns.Add(dataGridColumnDescription);

                                    // Department column: same display/edit pattern as Designation,
                                    // with lstDistinctDepartment as its suggestions.
                                    DataGridTemplateColumn dataGridColumnDepartment = new DataGridTemplateColumn();

                                    DataTemplate templateDepartment = new DataTemplate();
                                    FrameworkElementFactory textBlockFactoryDepartment = new FrameworkElementFactory(typeof(TextBox));
                                    textBlockFactoryDepartment.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Left);
                                    textBlockFactoryDepartment.SetValue(TextBox.TextProperty, new System.Windows.Data.Binding("Department") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Delay = 1000 });
                                    textBlockFactoryDepartment.SetValue(FrameworkElement.TagProperty, "YesCombo");
                                    textBlockFactoryDepartment.SetValue(TextBox.TextWrappingProperty, TextWrapping.Wrap);
                                    textBlockFactoryDepartment.SetValue(TextBoxBase.IsReadOnlyProperty, true);
                                    textBlockFactoryDepartment.SetValue(BackgroundProperty, Brushes.Transparent);

                                    DataTemplate templateAutoDepartment = new DataTemplate();
                                    FrameworkElementFactory textBlockFactoryAutoDepartment = new FrameworkElementFactory(typeof(System.Windows.Controls.ComboBox));
                                    textBlockFactoryAutoDepartment.SetValue(System.Windows.Controls.ComboBox.TextProperty, new System.Windows.Data.Binding("Department") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Delay = 1000 });
                                    textBlockFactoryAutoDepartment.SetValue(System.Windows.Controls.ComboBox.IsEditableProperty, true);
                                    textBlockFactoryAutoDepartment.SetValue(System.Windows.Controls.ComboBox.StaysOpenOnEditProperty, true);
                                    textBlockFactoryAutoDepartment.SetValue(System.Windows.Controls.ComboBox.IsDropDownOpenProperty, true);
                                    textBlockFactoryAutoDepartment.SetValue(System.Windows.Controls.ComboBox.ItemsSourceProperty, lstDistinctDepartment);
                                    textBlockFactoryAutoDepartment.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(ComboBox_TextChanged));

                                    dataGridColumnDepartment.Header = "Department";
                                    templateAutoDepartment.VisualTree = textBlockFactoryAutoDepartment;
                                    dataGridColumnDepartment.CellEditingTemplate = templateAutoDepartment;

                                    templateDepartment.VisualTree = textBlockFactoryDepartment;
                                    dataGridColumnDepartment.CellTemplate = templateDepartment;

                                    grdUser.Columns.Add(dataGridColumnDepartment);

                                    // City column: same pattern, with suggestions from
                                    // lstDistinctCity.
                                    DataGridTemplateColumn dataGridColumnCity = new DataGridTemplateColumn();

                                    DataTemplate templateCity = new DataTemplate();
                                    FrameworkElementFactory textBlockFactoryCity = new FrameworkElementFactory(typeof(TextBox));
                                    textBlockFactoryCity.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Left);
                                    textBlockFactoryCity.SetValue(TextBox.TextProperty, new System.Windows.Data.Binding("City") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Delay = 1000 });
                                    textBlockFactoryCity.SetValue(FrameworkElement.TagProperty, "YesCombo");
                                    textBlockFactoryCity.SetValue(TextBox.TextWrappingProperty, TextWrapping.Wrap);
                                    textBlockFactoryCity.SetValue(TextBoxBase.IsReadOnlyProperty, true);
                                    textBlockFactoryCity.SetValue(BackgroundProperty, Brushes.Transparent);

                                    DataTemplate templateAutoCity = new DataTemplate();
                                    FrameworkElementFactory textBlockFactoryAutoCity = new FrameworkElementFactory(typeof(System.Windows.Controls.ComboBox));
                                    textBlockFactoryAutoCity.SetValue(System.Windows.Controls.ComboBox.TextProperty, new System.Windows.Data.Binding("City") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Delay = 1000 });
                                    textBlockFactoryAutoCity.SetValue(System.Windows.Controls.ComboBox.IsEditableProperty, true);
                                    textBlockFactoryAutoCity.SetValue(System.Windows.Controls.ComboBox.StaysOpenOnEditProperty, true);
                                    textBlockFactoryAutoCity.SetValue(System.Windows.Controls.ComboBox.IsDropDownOpenProperty, true);
                                    textBlockFactoryAutoCity.SetValue(System.Windows.Controls.ComboBox.ItemsSourceProperty, lstDistinctCity);
                                    textBlockFactoryAutoCity.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(ComboBox_TextChanged));

                                    dataGridColumnCity.Header = "City";
                                    templateAutoCity.VisualTree = textBlockFactoryAutoCity;
                                    dataGridColumnCity.CellEditingTemplate = templateAutoCity;

                                    templateCity.VisualTree = textBlockFactoryCity;
                                    dataGridColumnCity.CellTemplate = templateCity;

                                    grdUser.Columns.Add(dataGridColumnCity);

                                    // State column: same pattern, with suggestions from
                                    // lstDistinctStates.
                                    DataGridTemplateColumn dataGridColumnState = new DataGridTemplateColumn();

                                    DataTemplate templateState = new DataTemplate();
                                    FrameworkElementFactory textBlockFactoryState = new FrameworkElementFactory(typeof(TextBox));
                                    textBlockFactoryState.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Left);
                                    textBlockFactoryState.SetValue(TextBox.TextProperty, new System.Windows.Data.Binding("State") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Delay = 1000 });
                                    textBlockFactoryState.SetValue(FrameworkElement.TagProperty, "YesCombo");
                                    textBlockFactoryState.SetValue(TextBox.TextWrappingProperty, TextWrapping.Wrap);
                                    textBlockFactoryState.SetValue(TextBoxBase.IsReadOnlyProperty, true);
                                    textBlockFactoryState.SetValue(BackgroundProperty, Brushes.Transparent);

                                    DataTemplate templateAutoState = new DataTemplate();
                                    FrameworkElementFactory textBlockFactoryAutoState = new FrameworkElementFactory(typeof(System.Windows.Controls.ComboBox));
                                    textBlockFactoryAutoState.SetValue(System.Windows.Controls.ComboBox.TextProperty, new System.Windows.Data.Binding("State") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Delay = 1000 });
                                    textBlockFactoryAutoState.SetValue(System.Windows.Controls.ComboBox.IsEditableProperty, true);
                                    textBlockFactoryAutoState.SetValue(System.Windows.Controls.ComboBox.StaysOpenOnEditProperty, true);
                                    textBlockFactoryAutoState.SetValue(System.Windows.Controls.ComboBox.IsDropDownOpenProperty, true);
                                    textBlockFactoryAutoState.SetValue(System.Windows.Controls.ComboBox.ItemsSourceProperty, lstDistinctStates);
                                    textBlockFactoryAutoState.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(ComboBox_TextChanged));

                                    dataGridColumnState.Header = "State";
                                    templateAutoState.VisualTree = textBlockFactoryAutoState;
                                    dataGridColumnState.CellEditingTemplate = templateAutoState;

                                    templateState.VisualTree = textBlockFactoryState;
                                    dataGridColumnState.CellTemplate = templateState;

                                    grdUser.Columns.Add(dataGridColumnState);


                                    // Zip is a plain read-only "NoCombo" column like the loop
                                    // columns. It has no editing template or suggestion list.
                                    DataGridTemplateColumn dataGridColumnZip = new DataGridTemplateColumn();

                                    DataTemplate templateZip = new DataTemplate();
                                    FrameworkElementFactory textBlockFactoryZip = new FrameworkElementFactory(typeof(TextBox));
                                    textBlockFactoryZip.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("Zip"));
                                    textBlockFactoryZip.SetValue(FrameworkElement.TagProperty, "NoCombo");
                                    textBlockFactoryZip.SetValue(TextBox.TextWrappingProperty, TextWrapping.Wrap);
                                    textBlockFactoryZip.SetValue(TextBoxBase.IsReadOnlyProperty, true);
                                    textBlockFactoryZip.SetValue(BackgroundProperty, Brushes.Transparent);
                                    textBlockFactoryZip.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(GridColumn_TextChanged));

                                    dataGridColumnZip.Header = "Zip";

                                    templateZip.VisualTree = textBlockFactoryZip;
                                    dataGridColumnZip.CellTemplate = templateZip;

                                    grdUser.Columns.Add(dataGridColumnZip);

                                    // Country column: last of the combo-edited columns, with
                                    // suggestions from lstDistinctCountry.
                                    DataGridTemplateColumn dataGridColumnCountry = new DataGridTemplateColumn();

                                    DataTemplate templateCountry = new DataTemplate();
                                    FrameworkElementFactory textBlockFactoryCountry = new FrameworkElementFactory(typeof(TextBox));
                                    textBlockFactoryCountry.SetValue(TextBox.TextAlignmentProperty, TextAlignment.Left);
                                    textBlockFactoryCountry.SetValue(TextBox.TextProperty, new System.Windows.Data.Binding("Country") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Delay = 1000 });
                                    textBlockFactoryCountry.SetValue(FrameworkElement.TagProperty, "YesCombo");
                                    textBlockFactoryCountry.SetValue(TextBox.TextWrappingProperty, TextWrapping.Wrap);
                                    textBlockFactoryCountry.SetValue(TextBoxBase.IsReadOnlyProperty, true);
                                    textBlockFactoryCountry.SetValue(BackgroundProperty, Brushes.Transparent);
                                    DataTemplate templateAutoCountry = new DataTemplate();
                                    FrameworkElementFactory textBlockFactoryAutoCountry = new FrameworkElementFactory(typeof(System.Windows.Controls.ComboBox));
                                    textBlockFactoryAutoCountry.SetValue(System.Windows.Controls.ComboBox.TextProperty, new System.Windows.Data.Binding("Country") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, Delay = 1000 });
                                    textBlockFactoryAutoCountry.SetValue(System.Windows.Controls.ComboBox.IsEditableProperty, true);
                                    textBlockFactoryAutoCountry.SetValue(System.Windows.Controls.ComboBox.StaysOpenOnEditProperty, true);
                                    textBlockFactoryAutoCountry.SetValue(System.Windows.Controls.ComboBox.IsDropDownOpenProperty, true);
                                    textBlockFactoryAutoCountry.SetValue(System.Windows.Controls.ComboBox.ItemsSourceProperty, lstDistinctCountry);
                                    textBlockFactoryAutoCountry.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(ComboBox_TextChanged));

                                    dataGridColumnCountry.Header = "Country";
                                    templateAutoCountry.VisualTree = textBlockFactoryAutoCountry;
                                    dataGridColumnCountry.CellEditingTemplate = templateAutoCountry;

                                    templateCountry.VisualTree = textBlockFactoryCountry;
                                    dataGridColumnCountry.CellTemplate = templateCountry;

                                    grdUser.Columns.Add(dataGridColumnCountry);

                                    // ItemsSource is set only after every column has been added,
                                    // so the rows bind to the full set of columns.
                                    grdUser.ItemsSource = lstLicences;

                                    // Shows the same last-row "Refreshed On" value used for the
                                    // staleness check, read from grdUserTable when the delegate
                                    // runs.
                                    lblChartRefreshText.Text = grdUserTable.Rows[grdUserTable.Rows.Count - 1].Field<DateTime>("Refreshed On").ToString();
                                }));
                            }
                            catch (Exception ex)
                            {
                                // The "First" label marks an error raised while queuing the UI
                                // update.
                                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillTenantUser - First", ex.Message);
                            }
                        }
                    }
                }
                else
                {
                    // Reached when no session was found (no table, empty table or unknown server
                    // type) or when the enumerate flag is set.
                    EnumerateTenantUser(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password, false, false);
                }

              // The loading panel is stopped only when the caller asked for it with doStart.
              if (doStart == true)
                    LoadingPanelStop(true);
            }
            catch (Exception ex)
            {
                // The "Second" label marks errors from the settings read, the queries, the
                // deduplication or the enumeration calls.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillTenantUser - Second", ex.Message);
            }
        }

	}
}
