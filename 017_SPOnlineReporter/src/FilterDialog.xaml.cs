/*
 * Lets the user build a SQL-style filter expression over a report's DataTable columns, and passes
 * it out through static fields. The constructor reads the database vendor from the server settings
 * XML, restores the last confirmed filter and fills the column list. Picking a column sets the
 * allowed conditions and the value editor by the column's type. Each Add click appends one
 * "[column] operator value" clause to the static filterqrytest, joined to earlier clauses by the
 * chosen logic word, and ConvertValueToDBType turns each value into a literal. OK copies the text
 * to filterText and sets ReportViewer.FilterQueryBool, while Clear resets the static state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Data;
using Pelvera.Office.Application.Logging;
using System.Globalization;

namespace SPOnlineReporter
{
    /// <summary>
    /// Interaction logic for FilterDialog.xaml
    /// </summary>
    public partial class FilterDialog : Window
    {
        /// <summary>
        /// When true, the report is a matrix whose column names contain "||"; they are shown and
        /// matched with "-" in its place.
        /// </summary>
        bool matrixreport;
        /// <summary>
        /// The report table whose columns are offered; each column's type decides the conditions
        /// and how the value is formatted.
        /// </summary>
        DataTable _records = new DataTable();
        /// <summary>
        /// These fields are static, so they outlive a dialog instance: a reopened dialog keeps
        /// building from filterqrytest until Clear is pressed.
        /// </summary>
        static string filtercolumnName = string.Empty;
        static string filtervalue = string.Empty;
        /// <summary>
        /// The expression assembled by Add clicks, either empty or a single parenthesised group
        /// such as "([Name] = 'Bob')".
        /// </summary>
        static string filterqrytest = string.Empty;
        static string filterqry = string.Empty;
        /// <summary>
        /// The last filter confirmed with OK; the next dialog reads it back into the text box, and
        /// other classes can read it.
        /// </summary>
        public static string filterText = string.Empty;
        /// <summary>
        /// Database vendor code read from the settings file; with 0, an empty text value becomes an
        /// Is Null test.
        /// </summary>
        static short dbvendor = 0;
        /// <summary>
        /// The FilterDialog constructor
        /// </summary>
        /// <param name="recordsTable">Takes records</param>
        public FilterDialog(DataTable recordsTable, bool matrix)
        {
            InitializeComponent();
            _records = recordsTable;
            // Reset here so the report viewer sees true only if this dialog is closed with OK.
            UserControls.ReportViewer.FilterQueryBool = false;  
            string strpath = GetInventory.getLogFOlder();
            // Builds "<log folder>\Pelvera Office 365 Management Suite
            // Settings\ServerSettings.xml".
            string config = string.Format("{0}\\{1}\\{2}.XML", strpath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");

            string serverName = string.Empty;
            string userName = string.Empty;
            string password = string.Empty;

            short authenticationMode = 0;
            matrixreport = matrix;
            DatabaseSettings dbset = new DatabaseSettings();
            // The ref arguments are filled from the XML for the current tenant; dbvendor lands in
            // the static field read by cmdAddToFilter_Click.
            dbset.GetSqlServerSettingsFromXML(config, ref authenticationMode, ref serverName, ref userName, ref password, ref dbvendor, UserControls.ReportViewer.TenantName);
            // Restores the filter last confirmed with OK, because filterText is static.
            txtFilterQuery.Text = filterText;
            if (matrixreport)
            {
                // Matrix names are shown with "-", e.g. "Site||Title" displays as "Site-Title",
                // matching the combo box entries.
                txtFilterQuery.Text = txtFilterQuery.Text.Replace("||", "-");
            }
            // Runs last because it relies on matrixreport and _records, and selecting the first
            // item triggers cmdColumnName_SelectionChanged, which reads both.
            SetColumnNameToComboBox(recordsTable);
        }
        /// <summary>
        /// Set all column name to ComboBox
        /// </summary>
        /// <param name="dt"></param>
        private void SetColumnNameToComboBox(DataTable dt)
        {
            try
            {
                cmdColumnName.Items.Clear();
                List<string> listcol = new List<string>();
                // Columns with these names are never offered for filtering.
                listcol.AddRange(new string[] { "SessionIndex", "CurrentDate", "ContextLogin", "RequestedUser", "ReportScope", "ReportList" });
                foreach (DataColumn dc in dt.Columns)
                {
                    try
                    {
                        // The match is exact and case-sensitive, since List<string>.Contains uses
                        // default string equality.
                        if (!listcol.Contains(dc.ColumnName))
                        {
                            if (!matrixreport)
                            {
                                cmdColumnName.Items.Add(dc.ColumnName);
                            }
                            else
                            {
                                cmdColumnName.Items.Add(dc.ColumnName.Replace("||", "-"));
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Selecting index 0 raises SelectionChanged, so the condition list fills at once;
                // with no eligible columns nothing is selected and the condition list stays empty.
                if (cmdColumnName.Items.Count > 0)
                {
                    cmdColumnName.SelectedIndex = 0;
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Runs whenever the column choice changes, including the first selection made by
        /// SetColumnNameToComboBox.
        /// </summary>
        private void cmdColumnName_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            try
            {
                List<string> lstCondition = new List<string>();
                DataColumn dtc = null;
                if (!matrixreport)
                {
                    // Outside matrix mode the items are the exact column names, so the indexer
                    // finds the column directly.
                    dtc = _records.Columns[cmdColumnName.SelectedItem.ToString()];
                }
                else
                {
                    // Maps the displayed name back to the table column whose displayed form matches it.
                    dtc = FindMatrixColumn(cmdColumnName.SelectedItem.ToString());
                }
                // Dispatches on the CLR type name, so Int64 or Decimal columns, for example, fall
                // to the default and get equality only.
                switch (dtc.DataType.FullName)
                {
                    case "System.String":
                        lstCondition.AddRange(new string[] { "Equals", "Not Equals", "Contains" });
                        break;
                    case "System.DateTime":
                        lstCondition.AddRange(new string[] { "Equals", "Not Equals", "Greater than", "Greater than or equals", "Lesser than", "Lesser than or equals" });
                        break;
                    case "System.Int32":
                        lstCondition.AddRange(new string[] { "Equals", "Not Equals", "Greater than", "Greater than or equals", "Lesser than", "Lesser than or equals" });
                        break;
                    // Types with no case of their own get equality only.
                    default:
                        lstCondition.AddRange(new string[] { "Equals", "Not Equals" });
                        break;
                }
                // Date columns use the date picker, whose SelectedDate cmdAddToFilter_Click reads;
                // every other type uses the text box.
                if (dtc.DataType.FullName == "System.DateTime")
                {
                    txtValue.Visibility = Visibility.Collapsed;
                    dtValue.Visibility = Visibility.Visible;
                }
                else
                {
                    txtValue.Visibility = Visibility.Visible;
                    dtValue.Visibility = Visibility.Collapsed;
                }
                // Replacing ItemsSource drops the previous column's conditions before the first
                // new one is selected.
                cmdCondition.ItemsSource = lstCondition;
                if (cmdCondition.Items.Count > 0)
                {
                    cmdCondition.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged; the dialog stays open with whatever controls were
                // already set.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("sponlinereporter.filterdialog", "cmdColumnName_SelectionChanged", ex.Message);
            }
        }
        /// <summary>
        /// Creating filter query and setting it to textbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdAddToFilter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The displayed name goes inside the brackets, so in matrix mode the clause names
                // "A-B" rather than the table's "A||B".
                filtercolumnName = cmdColumnName.Text.Trim();
                DataColumn dtc = null;
                if (!matrixreport)
                {
                    dtc = _records.Columns[cmdColumnName.SelectedItem.ToString()];
                }
                else
                {
                    dtc = FindMatrixColumn(cmdColumnName.SelectedItem.ToString());
                }
                // Three paths by column type: strings may test for empty, dates come from the
                // picker and get quoted here, and other types add nothing when the text box is
                // empty.
                if (dtc.DataType.FullName == "System.String")
                {
                    // For "Contains" the value is wrapped in % wildcards before quoting, e.g.
                    // "bob" gives '%bob%'.
                    if (ConvertCurrentCriteria() == "like")
                    {
                        filtervalue = ConvertValueToDBType("%" + txtValue.Text.Trim() + "%", dtc.DataType.FullName).ToString();
                    }
                    else
                    {
                        filtervalue = ConvertValueToDBType(txtValue.Text.Trim(), dtc.DataType.FullName).ToString();
                    }
                    // An empty filterqrytest means this is the first clause, so no logic word is
                    // written.
                    if (filterqrytest == "")
                    {
                        // Trace: column Name, Equals, value O'Neil gives "([Name] = 'O''Neil')",
                        // with the quote doubled by ConvertValueToDBType.
                        if (txtValue.Text.Trim() != "")
                        {
                            filterqrytest = string.Format("([{0}] {1} {2})", filtercolumnName, ConvertCurrentCriteria(), filtervalue);
                        }
                        else if (dbvendor == 0)
                        {
                            // With vendor 0 an empty value becomes a null test; other vendors go
                            // to the else branch and compare against the empty literal ''.
                            filterqrytest = string.Format("([{0}] Is Null)", filtercolumnName);
                        }
                        else
                        {
                            filterqrytest = string.Format("([{0}] {1} {2})", filtercolumnName, ConvertCurrentCriteria(), filtervalue);
                        }
                    }
                    else
                    {
                        // Strips the outer parentheses so the new clause joins inside one group:
                        // "([A] = 1)" plus And [B] > 2 becomes "([A] = 1 And [B] > 2)". TrimStart
                        // and TrimEnd remove every leading '(' and trailing ')', which fits the
                        // single group kept here.
                        filterqrytest = filterqrytest.TrimStart(new char[] { '(' });
                        filterqrytest = filterqrytest.TrimEnd(new char[] { ')' });
                        if (txtValue.Text.Trim() != "")
                        {
                            filterqrytest = string.Format("({0} {1} [{2}] {3} {4})", filterqrytest, cmdLogic.Text.Trim(), filtercolumnName, ConvertCurrentCriteria(), filtervalue);
                        }
                        else if (dbvendor == 0)
                        {
                            filterqrytest = string.Format("({0} {1} [{2}] Is Null)", filterqrytest, cmdLogic.Text.Trim(), filtercolumnName);
                        }
                        else
                        {
                            filterqrytest = string.Format("({0} {1} [{2}] {3} {4})", filterqrytest, cmdLogic.Text.Trim(), filtercolumnName, ConvertCurrentCriteria(), filtervalue);
                        }
                    }
                    // The text box always shows filterqrytest, so hand edits made in it are
                    // replaced on the next Add.
                    txtFilterQuery.Text = filterqrytest;
                }
                else if (dtc.DataType.FullName == "System.DateTime")
                {
                    // The picked date is passed as MM/dd/yyyy and reformatted, e.g. 5 March 2021
                    // becomes '2021-03-05 00:00:00'; with no date picked, Value throws and the
                    // catch logs it.
                    filtervalue = ConvertValueToDBType(dtValue.SelectedDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), dtc.DataType.FullName).ToString();
                    if (filterqrytest == "")
                    {
                        // Quotes are added here because the DateTime branch of
                        // ConvertValueToDBType returns the bare formatted text.
                        filterqrytest = string.Format("([{0}] {1} {2})", filtercolumnName, ConvertCurrentCriteria(), string.Format("'{0}'", filtervalue));
                    }
                    else
                    {
                        filterqrytest = filterqrytest.TrimStart(new char[] { '(' });
                        filterqrytest = filterqrytest.TrimEnd(new char[] { ')' });
                        filterqrytest = string.Format("({0} {1} [{2}] {3} {4})", filterqrytest, cmdLogic.Text.Trim(), filtercolumnName, ConvertCurrentCriteria(), string.Format("'{0}'", filtervalue));
                    }
                    txtFilterQuery.Text = filterqrytest;
                }
                else
                {
                    // For types other than string and date, an empty value adds no clause at all.
                    if (txtValue.Text.Trim() != "")
                    {
                        // Numbers come back unquoted, e.g. "1,500" in an Int32 column gives [Qty]
                        // = 1500.
                        filtervalue = ConvertValueToDBType(txtValue.Text.Trim(), dtc.DataType.FullName).ToString();
                        if (filterqrytest == "")
                        {
                            filterqrytest = string.Format("([{0}] {1} {2})", filtercolumnName, ConvertCurrentCriteria(), filtervalue);
                        }
                        else
                        {
                            filterqrytest = filterqrytest.TrimStart(new char[] { '(' });
                            filterqrytest = filterqrytest.TrimEnd(new char[] { ')' });
                            filterqrytest = string.Format("({0} {1} [{2}] {3} {4})", filterqrytest, cmdLogic.Text.Trim(), filtercolumnName, ConvertCurrentCriteria(), filtervalue);
                        }
                        txtFilterQuery.Text = filterqrytest;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every step that can throw comes before filterqrytest and the text box are
                // assigned, so after a failure both keep their previous values.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("MainForm", "cmbfiltertable_SelectedIndexChanged()", ex.Message);
            }
        }
        /// <summary>
        /// Converting UI filter condition to query.
        /// </summary>
        /// <returns></returns>
        private string ConvertCurrentCriteria()
        {
            // Maps the condition label to its SQL operator, case-insensitively; an unknown label
            // falls back to "=". With no condition selected it throws, and the callers' catch
            // blocks handle that.
            switch (cmdCondition.SelectedItem.ToString().ToLower())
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
                    // When the caller sees "like", it adds the % wildcards.
                    return "like";
                default:
                    return "=";
            }
        }
        /// <summary>
        /// Used to clear filter query and set it to blank.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdClearFilter_Click(object sender, RoutedEventArgs e)
        {
            // Clearing filterText too means a dialog opened later starts empty, even if this one
            // is then cancelled.
            filtercolumnName = string.Empty;
            filtervalue = string.Empty;
            filterqrytest = string.Empty;
            filterqry = string.Empty;
            filterText = string.Empty;
            txtFilterQuery.Text = "";
        }
        /// <summary>
        /// Used to assign text to static variables for using it in other class'
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            // Takes the text box content, so text typed there by hand is what gets returned.
            filterText = txtFilterQuery.Text;
            // Tells ReportViewer that a filter was confirmed; the constructor set it false, and
            // Cancel leaves it false.
            UserControls.ReportViewer.FilterQueryBool = true;
            // ShowDialog returns true to the caller.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// This method is used to convert the value to corresponding datatype string for sql query.
        /// </summary>
        /// <param name="val"></param>
        /// <param name="datatype"></param>
        /// <returns></returns>
        private object ConvertValueToDBType(object val, string datatype)
        {
            // For String columns, single quotes are doubled first, so O'Neil becomes O''Neil
            // before the default branch wraps it in quotes.
            try
            {
                if (val != null)
                {
                    if (datatype == "System.String")
                    {
                        if (val.ToString().Contains("'"))
                        {
                            val = val.ToString().Replace("'", "''");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "convertvaluetodbtype_singlequote", ex.Message);
            }
            // If a conversion below throws, the catch only logs and this value is returned, so
            // input such as "abc" for Int32 comes back as raw text without quotes.
            object convertedValue = val;
            try
            {
                switch (datatype)
                {
                    case "System.Int64":
                        if (val == null) { convertedValue = System.Data.SqlTypes.SqlInt64.Null; }
                        else
                        {
                            // Thousands separators are removed, and for whole-number types dots
                            // too, so "1,000" and "1.000" both give 1000.
                            if (val.ToString().Contains(','))
                                val = val.ToString().Replace(",", "");
                            if (val.ToString().Contains('.'))
                                val = val.ToString().Replace(".", "");
                            convertedValue = Convert.ToInt64(val);
                        }
                        break;
                    case "System.Byte[]":
                        if (val == null) { convertedValue = System.Data.SqlTypes.SqlBytes.Null; }
                        else
                        {
                            // Example: "AB" gives bytes 0x41 0x42 and the literal '4142'.
                            convertedValue = System.Text.Encoding.ASCII.GetBytes(val.ToString());
                            // The bytes are formatted as hex digits, so the literal holds the data.
                            convertedValue = string.Format("'{0}'", BitConverter.ToString((byte[])convertedValue).Replace("-", ""));
                        }
                        break;
                    case "System.Boolean":
                        if (val == null) { convertedValue = System.Data.SqlTypes.SqlBoolean.Null; }
                        else
                        {
                            // yes/no and 1/0 are mapped to true/false, case-insensitively; other
                            // text goes straight to Convert.ToBoolean. The caller writes the bool
                            // via ToString as True or False.
                            if (val.ToString().ToLower() == "yes")
                                val = "true";
                            if (val.ToString().ToLower() == "no")
                                val = "false";
                            if (val.ToString().ToLower() == "1")
                                val = "true";
                            if (val.ToString().ToLower() == "0")
                                val = "false";
                            convertedValue = Convert.ToBoolean(val);
                        }
                        break;
                    case "System.DateTime":
                        if (val != null)
                        {
                            // Parsed with the invariant culture, so the MM/dd/yyyy text from
                            // cmdAddToFilter_Click parses reliably; the result is unquoted.
                            convertedValue = Convert.ToDateTime(val, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        else { convertedValue = System.Data.SqlTypes.SqlDateTime.Null; }
                        break;
                    // DateTimeOffset values are handled as plain date-times and formatted the same
                    // way.
                    case "System.DateTimeOffset":
                        if (val == null) { convertedValue = System.Data.SqlTypes.SqlDateTime.Null; }
                        else
                        {
                            convertedValue = Convert.ToDateTime(val, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            convertedValue = string.Format("{0}", convertedValue);

                        }
                        break;
                    // Only commas are removed here, so the dot is kept: "1,234.5" keeps its
                    // fractional part.
                    case "System.Decimal":
                        if (val == null) { convertedValue = System.Data.SqlTypes.SqlDecimal.Null; }
                        else
                        {
                            if (val.ToString().Contains(','))
                                val = val.ToString().Replace(",", "");
                            convertedValue = Convert.ToDecimal(val);
                        }
                        break;
                    case "System.Double":
                        if (val == null) { convertedValue = System.Data.SqlTypes.SqlDouble.Null; }
                        else
                        {
                            if (val.ToString().Contains(','))
                                val = val.ToString().Replace(",", "");
                            convertedValue = Convert.ToDouble(val);
                        }
                        break;
                    case "System.Int32":
                        if (val == null) { convertedValue = System.Data.SqlTypes.SqlInt32.Null; }
                        else
                        {
                            if (val.ToString().Contains(','))
                                val = val.ToString().Replace(",", "");
                            if (val.ToString().Contains('.'))
                                val = val.ToString().Replace(".", "");
                            convertedValue = Convert.ToInt32(val);
                        }
                        break;
                    // Single gets no comma stripping, and the number is turned back into text
                    // without quotes.
                    case "System.Single":
                        if (val == null) { convertedValue = System.Data.SqlTypes.SqlSingle.Null; }
                        else
                        {
                            convertedValue = Convert.ToSingle(val);
                            convertedValue = string.Format("{0}", convertedValue);
                        }
                        break;
                    case "System.Int16":
                        if (val == null) { convertedValue = System.Data.SqlTypes.SqlInt16.Null; }
                        else
                        {
                            if (val.ToString().Contains(','))
                                val = val.ToString().Replace(",", "");
                            if (val.ToString().Contains('.'))
                                val = val.ToString().Replace(".", "");
                            convertedValue = Convert.ToInt16(val);
                        }
                        break;
                    // Like Byte and Guid below, the parsed value is written back quoted, e.g.
                    // "1:30" becomes '01:30:00'.
                    case "System.TimeSpan":
                        if (val == null) { convertedValue = new TimeSpan(); }
                        else
                        {
                            convertedValue = TimeSpan.Parse(val.ToString());
                            convertedValue = string.Format("'{0}'", convertedValue);
                        }
                        break;
                    case "System.Byte":
                        if (val == null) { convertedValue = System.Data.SqlTypes.SqlByte.Null; }
                        else
                        {
                            convertedValue = Convert.ToByte(val);
                            convertedValue = string.Format("'{0}'", convertedValue);
                        }
                        break;
                    case "System.Guid":
                        if (val == null) { convertedValue = System.Data.SqlTypes.SqlGuid.Null; }
                        else
                        {
                            convertedValue = Guid.Parse(val.ToString());
                            convertedValue = string.Format("'{0}'", convertedValue);
                        }
                        break;
                    // String and any unlisted type become a quoted literal of the text as given.
                    default:
                        if (val == null) { convertedValue = System.Data.SqlTypes.SqlString.Null; }
                        else
                        {
                            convertedValue = val;
                            convertedValue = string.Format("'{0}'", convertedValue);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("sample", "ConvertValueToDbType", ex.Message);
            }
            // The result is a CLR value, a formatted string or an SqlTypes Null; callers here only
            // use its ToString.
            return convertedValue;
        }

        /// <summary>
        /// Returns the table column whose name, shown with "-" in place of "||", equals the given name.
        /// </summary>
        private DataColumn FindMatrixColumn(string displayName)
        {
            // The first column in table order whose display form matches is returned; null if none
            // does.
            foreach (DataColumn dc in _records.Columns)
            {
                if (dc.ColumnName.Replace("||", "-") == displayName)
                {
                    return dc;
                }
            }
            return null;
        }

        /// <summary>
        /// Closes without touching filterText, so FilterQueryBool stays false; filterqrytest is
        /// kept for the next dialog.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
