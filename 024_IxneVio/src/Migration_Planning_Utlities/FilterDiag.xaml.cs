/*
 * Builds a filter expression string for a DataTable one clause at a time through a dialog. The
 * constructor lists the table's columns in cmdColumnName. Choosing a column fills the condition
 * list by the column's type and switches between a text box and a date picker. Each Add reads the
 * column, condition, joiner and value, turns the value into a literal with ConvertValueToDbtype,
 * appends a clause to the static where string and shows it in txtFilterText. Finish copies that
 * text to the static filterText, which outlives the window and is shown again by the next dialog's
 * constructor.
 */
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace IxneVio.Migration_Planning_Utlities
{
    /// <summary>
    /// Interaction logic for FilterDiag.xaml
    /// </summary>
    public partial class FilterDiag : Window
    {
        /// <summary>
        /// The window keeps a reference to recordsTable and looks columns up by name in it for
        /// every later step.
        /// </summary>
        public FilterDiag(DataTable recordsTable)
        {
            this.InitializeComponent();
            collectionTable = recordsTable;

            // filterText is static, so a dialog opened after an earlier one ended with Finish
            // starts by showing that earlier filter.
            txtFilterText.Text = filterText;
            // In matrix mode, column names are shown with "||" replaced by "-", so the restored
            // text is converted the same way to match the combo box.
            if (matrixReport)
            {
                txtFilterText.Text = txtFilterText.Text.Replace("||", "-");
            }

            // Must run after InitializeComponent because it fills cmdColumnName. Selecting the
            // first item there raises SelectionChanged, which fills the condition list.
            LoadColumns(recordsTable);
        }

        #region Variable Dec
        /// <summary>
        /// Replaced by the constructor's argument. Every column lookup by name goes to this table.
        /// </summary>
        DataTable collectionTable = new DataTable();
        /// <summary>
        /// These fields are static, so every FilterDiag instance shares them and they keep their
        /// values after the window closes until Reset clears them.
        /// </summary>
        static string columnname = string.Empty;
        static string selectedfiltervalue = string.Empty;
        /// <summary>
        /// Holds the filter built so far. It is always either empty or wrapped in one pair of
        /// parentheses, because every assignment in btnAdd_Click wraps it.
        /// </summary>
        static string where = string.Empty;
        static string condition = string.Empty;
        public static string filterText = string.Empty;
        /// <summary>
        /// At zero, a blank value on a string column produces an Is Null clause instead of a
        /// comparison with an empty literal.
        /// </summary>
        static short dbType = 0;
        /// <summary>
        /// When true, "||" in column names is shown as "-" and mapped back to "||" on lookup.
        /// </summary>
        bool matrixReport = false;
        #endregion


        #region Function
        /// <summary>
        /// Adds the table's columns in table order, leaving out the six names in removeColumns.
        /// List.Contains compares the names exactly, case included.
        /// </summary>
        void LoadColumns(DataTable recordsTable)
        {
            try
            {
                cmdColumnName.Items.Clear();
                List<string> removeColumns = new List<string>();
                removeColumns.AddRange(new string[] { "SessionIndex", "CurrentDate", "ContextLogin", "RequestedUser", "ReportScope", "ReportList" });
                foreach (DataColumn column in recordsTable.Columns)
                {
                    // A failure on one column is swallowed so the remaining columns still load.
                    try
                    {
                        if (!removeColumns.Contains(column.ColumnName))
                        {
                            if (!matrixReport)
                            {
                                cmdColumnName.Items.Add(column.ColumnName);
                            }
                            else
                            {
                                cmdColumnName.Items.Add(column.ColumnName.Replace("||", "-"));
                            }
                        }
                    }
                    catch { }
                }
                // Selecting the first column raises SelectionChanged, which loads its conditions.
                // With no columns left, nothing is selected and the condition list stays empty.
                if (cmdColumnName.Items.Count > 0)
                {
                    cmdColumnName.SelectedIndex = 0;
                }
            }
            catch { }
        }
        #endregion

        #region Events
        /// <summary>
        /// Rebuilds the condition list and the value editor each time a column is chosen, based on
        /// the column's .NET type name in collectionTable.
        /// </summary>
        private void cmdColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                List<string> arrCondition = new List<string>();
                DataColumn dc = null;
                if (!matrixReport)
                {
                    // A name not found in the table gives a null column, so the switch below
                    // throws. The catch logs it and leaves the previous condition list in place.
                    dc = collectionTable.Columns[cmdColumnName.SelectedItem.ToString()];
                }
                else
                {
                    // Reverses the display mapping by turning every "-" back into "||" before the
                    // lookup.
                    dc = collectionTable.Columns[cmdColumnName.SelectedItem.ToString().Replace("-", "||")];
                }
                // Only DateTime and Int32 columns are offered ordering comparisons; String columns
                // get equality and Contains, and everything else gets equality only.
                switch (dc.DataType.FullName)
                {
                    case "System.String":
                        arrCondition.AddRange(new string[] { "Equals", "Not Equals", "Contains" }); break;
                    case "System.DateTime":
                        arrCondition.AddRange(new string[] { "Equals", "Not Equals", "Greater than", "Greater than or equals", "Lesser than", "Lesser than or equals" }); break;
                    case "System.Int32":
                        arrCondition.AddRange(new string[] { "Equals", "Not Equals", "Greater than", "Greater than or equals", "Lesser than", "Lesser than or equals" }); break;
                    default:
                        arrCondition.AddRange(new string[] { "Equals", "Not Equals" }); break;
                }

                #region DateCheck
                // Date columns take their value from dtPicker. btnAdd_Click reads dtPicker.Text
                // for them and txtValue for every other type.
                if (dc.DataType.FullName == "System.DateTime")
                {
                    txtValue.Visibility = Visibility.Collapsed;
                    dtPicker.Visibility = Visibility.Visible;
                }
                else
                {
                    txtValue.Visibility = Visibility.Visible;
                    dtPicker.Visibility = Visibility.Collapsed;
                }
                #endregion

                // Assigning a new list replaces the old conditions. Selecting index 0 makes Equals
                // the default for every type.
                cmdCondition.ItemsSource = arrCondition;
                if (cmdCondition.Items.Count > 0)
                {
                    cmdCondition.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(
                    "sponlinereporter.filterdialog", "cmdColumnName_SelectionChanged", ex.Message);
            }
        }

        /// <summary>
        /// Appends one clause for the chosen column to where and shows the result. GetCondition
        /// supplies the operator and ConvertValueToDbtype the literal. Any exception, such as no
        /// condition being selected, is logged and leaves where unchanged.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The name written into each clause is the combo box's displayed text, trimmed,
                // wrapped in brackets below.
                columnname = cmdColumnName.Text.Trim();
                DataColumn dc = null;
                if (!matrixReport)
                {
                    dc = collectionTable.Columns[cmdColumnName.SelectedItem.ToString()];
                }
                else
                {
                    dc = collectionTable.Columns[cmdColumnName.SelectedItem.ToString().Replace("-", "||")];
                }
                if (dc.DataType.FullName == "System.String")
                {
                    if (GetCondition() == "like")
                    {
                        // For Contains, the value is wrapped in % before conversion. For example,
                        // it's becomes %it's%, then '%it''s%' once the quote is doubled and the
                        // default case adds quotes. The clause is then ([Col] like '%it''s%').
                        selectedfiltervalue = ConvertValueToDbtype("%" + txtValue.Text.Trim() + "%", dc.DataType.FullName).ToString();
                    }
                    else
                    {
                        selectedfiltervalue = ConvertValueToDbtype(txtValue.Text.Trim(), dc.DataType.FullName).ToString();
                    }
                    // A first clause stands alone in parentheses, for example ([Status] = 'Open').
                    if (where == "")
                    {
                        if (txtValue.Text.Trim() != "")
                        {
                            where = string.Format("([{0}] {1} {2})", columnname, GetCondition(), selectedfiltervalue);
                        }
                        else
                        {
                            // With dbType 0, a blank value ignores the chosen condition and tests
                            // for null instead.
                            if (dbType == 0)
                            {
                                where = string.Format("([{0}] Is Null)", columnname);
                            }
                            else
                            {
                                where = string.Format("([{0}] {1} {2})", columnname, GetCondition(), selectedfiltervalue);
                            }
                        }
                    }
                    else
                    {
                        where = where.TrimStart('(');
                        where = where.TrimEnd(')');
                        // The outer parentheses are gone by here. The new clause is joined with
                        // cmdLogical's text and the whole is wrapped again, so ([A] = 1) plus OR
                        // [B] = 2 gives ([A] = 1 OR [B] = 2). TrimStart and TrimEnd strip every
                        // leading and trailing parenthesis, so clauses form one flat chain and are
                        // never nested.
                        if (txtValue.Text.Trim() != "")
                        {
                            where = string.Format("({0} {1} [{2}] {3} {4})", where, cmdLogical.Text.Trim(), columnname, GetCondition(), selectedfiltervalue);
                        }
                        else
                        {
                            if (dbType == 0)
                            {
                                where = string.Format("({0} {1} [{2}] Is Null)", where, cmdLogical.Text.Trim(), columnname);
                            }
                            else
                            {
                                where = string.Format("({0} {1} [{2}] {3} {4})", where, cmdLogical.Text.Trim(), columnname, GetCondition(), selectedfiltervalue);
                            }
                        }
                    }
                    // The box is rebuilt from the static where, so the next Add replaces anything
                    // typed into it by hand.
                    txtFilterText.Text = where;
                }
                else if (dc.DataType.FullName == "System.DateTime")
                {
                    // The picker text is parsed with the current culture, rewritten in the
                    // invariant culture with month before day, and wrapped in # below. An empty or
                    // unparsable date comes back unchanged, because ConvertValueToDbtype returns
                    // its input on failure.
                    selectedfiltervalue = ConvertValueToDbtype(dtPicker.Text, dc.DataType.FullName).ToString();
                    if (where == "")
                    {
                        where = string.Format("([{0}] {1} {2})", columnname, GetCondition(),
                            string.Format("#{0}#", selectedfiltervalue));
                    }
                    else
                    {
                        where = where.TrimStart('(');
                        where = where.TrimEnd(')');
                        where = string.Format("({0} {1} [{2}] {3} {4})", where, cmdLogical.Text.Trim(), columnname, GetCondition(),
                            string.Format("#{0}#", selectedfiltervalue));
                    }
                    txtFilterText.Text = where;
                }
                else
                {
                    // For every other type, a blank value adds no clause and leaves the text box
                    // as it was.
                    if (txtValue.Text.Trim() != "")
                    {
                        // Numbers come back unquoted, so 1,234 on an Int32 column gives ([Count] =
                        // 1234). Guid, Byte and types with no case of their own come back in
                        // single quotes.
                        selectedfiltervalue = ConvertValueToDbtype(txtValue.Text.Trim(), dc.DataType.FullName).ToString();
                        if (where == "")
                        {
                            where = string.Format("([{0}] {1} {2})", columnname, GetCondition(), selectedfiltervalue);
                        }
                        else
                        {
                            where = where.TrimStart('(');
                            where = where.TrimEnd(')');
                            where = string.Format("({0} {1} [{2}] {3} {4})", where, cmdLogical.Text.Trim(), columnname, GetCondition(), selectedfiltervalue);
                        }
                        txtFilterText.Text = where;
                    }
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(
                    "MainForm", "cmbfiltertable_SelectedIndexChanged()", ex.Message);
            }
        }

        /// <summary>
        /// Maps the condition label in cmdCondition to its operator, ignoring case. Any label not
        /// listed falls back to =. With nothing selected, SelectedItem is null and the call throws.
        /// </summary>
        string GetCondition()
        {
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
                // btnAdd_Click checks for the like result to decide whether to add % wildcards.
                case "contains":
                    return "like";
                default:
                    return "=";
            }
        }

        /// <summary>
        /// Clears the static filter state and the displayed text so the next Add starts a fresh
        /// expression. The window stays open, and dbType is left as it is.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            columnname = string.Empty;
            selectedfiltervalue = string.Empty;
            where = string.Empty;
            condition = string.Empty;
            filterText = string.Empty;
            txtFilterText.Text = "";
        }

        /// <summary>
        /// Publishes the text box content through the static filterText for the code that opened
        /// the dialog. The static where is left as built.
        /// </summary>
        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            filterText = txtFilterText.Text;
            // WPF allows setting DialogResult only on a window opened with ShowDialog, which then
            // returns true.
            DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Turns raw input into a literal for a filter clause, by column type name. Text, Guid,
        /// Byte, TimeSpan and byte-array values come back quoted; numbers and booleans come back as
        /// parsed values; dates come back as formatted strings. A null input gives the matching
        /// SqlTypes Null value, or TimeSpan.Zero for TimeSpan. A failed parse is logged, and the
        /// method returns the value as it stood after quote doubling, with no commas or dots
        /// stripped.
        /// </summary>
        private object ConvertValueToDbtype(object fieldValue, string dbfldType)
        {
            #region Convert_SingleQuote
            try
            {
                // Single quotes are doubled only for String columns, so it's becomes it''s before
                // the default case wraps the value in quotes.
                if (fieldValue != null && dbfldType == "System.String")
                {
                    if (fieldValue.ToString().Contains("'"))
                    {
                        fieldValue = fieldValue.ToString().Replace("'", "''");
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("Sample", "convertvaluetodbtype_singlequote", ex.Message);
            }
            #endregion

            object dbfieldValue = fieldValue;
            try
            {
                switch (dbfldType)
                {
                    case "System.Int64":
                        if (fieldValue == null)
                            dbfieldValue = SqlInt64.Null;
                        else
                        {
                            // Commas and dots are both removed before parsing, so 1,234 and 1.234
                            // each parse as 1234.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            dbfieldValue = Int64.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.Byte[]":
                        if (fieldValue == null)
                            dbfieldValue = SqlBytes.Null;
                        else
                        {
                            // The text is read as ASCII bytes and written as one quoted hex
                            // string. For example, AB gives 41-42 from BitConverter, then '4142'
                            // once the dashes are removed.
                            dbfieldValue = Encoding.ASCII.GetBytes(fieldValue.ToString());
                            dbfieldValue = string.Format("'{0}'", BitConverter.ToString((byte[])dbfieldValue).Replace("-", ""));
                        }
                        break;
                    case "System.Boolean":
                        if (fieldValue == null)
                            dbfieldValue = SqlBoolean.Null;
                        else
                        {
                            // yes, no, 1 and 0 map to true or false in any case. Any other text
                            // goes to bool.Parse, which accepts only true or false and throws on
                            // anything else.
                            if (fieldValue.ToString().ToLower() == "yes") fieldValue = @"true";
                            if (fieldValue.ToString().ToLower() == "no") fieldValue = @"false";
                            if (fieldValue.ToString().ToLower() == "1") fieldValue = @"true";
                            if (fieldValue.ToString().ToLower() == "0") fieldValue = @"false";
                            dbfieldValue = bool.Parse(fieldValue.ToString());
                        }
                        break;
                    case "System.DateTime":
                        if (fieldValue != null)
                        {
                            // The parsed date is printed with the invariant culture; the caller
                            // wraps it in # to mark a date literal.
                            dbfieldValue = Convert.ToDateTime(fieldValue, CultureInfo.CurrentCulture).ToString(CultureInfo.InvariantCulture);
                            dbfieldValue = string.Format("{0}", dbfieldValue);
                        }
                        else
                            dbfieldValue = SqlDateTime.Null;
                        break;
                    case "System.DateTimeOffset":
                        if (fieldValue == null)
                            dbfieldValue = SqlDateTime.Null;
                        else
                        {
                            // Unlike the DateTime case, input is parsed with the invariant culture
                            // and written year first with a 24-hour time. No # is added for this
                            // type in btnAdd_Click.
                            dbfieldValue = Convert.ToDateTime(fieldValue, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss");
                            dbfieldValue = string.Format("{0}", dbfieldValue);
                        }
                        break;
                    case "System.Decimal":
                        if (fieldValue == null)
                            dbfieldValue = SqlDecimal.Null;
                        else
                        {
                            // Only commas are stripped here. The dot stays as the decimal point
                            // under the invariant culture, so 1,234.5 parses as 1234.5.
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            dbfieldValue = Decimal.Parse((fieldValue.ToString()), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Double":
                        if (fieldValue == null)
                            dbfieldValue = SqlDouble.Null;
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            dbfieldValue = Double.Parse((fieldValue.ToString()), CultureInfo.InvariantCulture);
                        }
                        break;
                    case "System.Int32":
                        if (fieldValue == null)
                            dbfieldValue = SqlInt32.Null;
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            // Same stripping as the Int64 case. A result outside Int32's range
                            // throws, and the raw text is returned.
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            dbfieldValue = int.Parse((fieldValue.ToString()));
                        }
                        break;
                    case "System.Single":
                        if (fieldValue == null)
                            dbfieldValue = SqlSingle.Null;
                        else
                        {
                            // float.Parse uses the current culture, unlike the Decimal and Double
                            // cases, and the result goes back as unquoted text.
                            dbfieldValue = float.Parse(fieldValue.ToString());
                            dbfieldValue = string.Format("{0}", dbfieldValue);
                        }
                        break;
                    case "System.Int16":
                        if (fieldValue == null)
                            dbfieldValue = SqlInt16.Null;
                        else
                        {
                            if (fieldValue.ToString().Contains(','))
                            {
                                fieldValue = fieldValue.ToString().Replace(",", "");
                            }
                            // Same stripping as the Int64 case, limited to Int16's range of -32768
                            // to 32767. A larger result fails to parse, and the raw text is
                            // returned.
                            if (fieldValue.ToString().Contains('.'))
                            {
                                fieldValue = fieldValue.ToString().Replace(".", "");
                            }
                            dbfieldValue = Int16.Parse((fieldValue.ToString()));
                        }
                        break;
                    case "System.TimeSpan":
                        if (fieldValue == null)
                            dbfieldValue = TimeSpan.Zero;
                        else
                        {
                            // The value is parsed and reprinted in quotes, so 1:30 gives
                            // '01:30:00'.
                            dbfieldValue = TimeSpan.Parse(fieldValue.ToString());
                            dbfieldValue = string.Format("'{0}'", dbfieldValue);
                        }
                        break;
                    case "System.Byte":
                        if (fieldValue == null)
                            dbfieldValue = SqlByte.Null;
                        else
                        {
                            // The value must parse in 0 to 255, and it is returned in quotes,
                            // unlike the other integer types.
                            dbfieldValue = byte.Parse(fieldValue.ToString());
                            dbfieldValue = string.Format("'{0}'", dbfieldValue);
                        }
                        break;
                    case "System.Guid":
                        if (fieldValue == null)
                            dbfieldValue = SqlGuid.Null;
                        else
                        {
                            // The value must parse as a Guid and is reprinted in its hyphenated
                            // form inside quotes.
                            dbfieldValue = Guid.Parse(fieldValue.ToString());
                            dbfieldValue = string.Format("'{0}'", dbfieldValue);
                        }
                        break;
                    // Strings and any type without its own case come back in single quotes, with
                    // quotes already doubled for String columns.
                    default:
                        if (fieldValue == null)
                        {
                            dbfieldValue = SqlString.Null;
                        }
                        else
                        {
                            dbfieldValue = fieldValue;
                            dbfieldValue = string.Format("'{0}'", dbfieldValue);
                        }
                        break;
                }
            }
            catch (Exception gex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("sample", "ConvertValueToDbType", gex.Message);
            }
            return dbfieldValue;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes without touching filterText, so the caller keeps the last finished filter.
        /// Clauses added in this session stay in the static where.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
