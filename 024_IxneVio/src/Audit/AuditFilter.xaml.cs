/*
 * Lets the user build filter conditions for one named report and saves them into the list shared
 * through AuditViewer.filterConditions. On load, the column combo is filled from the given column
 * lists, leaving out a fixed set of column names and repeated names. Conditions already saved for
 * this report are loaded from the shared list. Choosing a column picks the value editor, a text
 * box or a date picker, and the allowed comparisons from the column's type name. Add builds a
 * condition identified by a field_condition_value tag and skips any duplicate tag. OK replaces
 * this report's saved conditions, sets the static FilterOperand to "and" or "or", and returns
 * DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio.Audit
{
    /// <summary>
    /// Interaction logic for AuditFilter.xaml
    /// </summary>
    public partial class AuditFilter : Window
    {
        #region "Variable Declaration"
        /// <summary>
        /// Module name passed to every log write made by this dialog.
        /// </summary>
        private string ModuleName = "IxneVio.Audit_AuditFilter";
        /// <summary>
        /// Set by the constructor and read only when the window loads, to fill the column combo.
        /// </summary>
        private List<FilterColumnInformation> columnDetailsFromUI = new List<FilterColumnInformation>();
        /// <summary>
        /// Marks which conditions in the shared list belong to this dialog. It is compared when
        /// loading and replacing conditions and is stamped on each new condition.
        /// </summary>
        private string ReportNameFromUI = string.Empty;
        /// <summary>
        /// Static, so one value is shared by every instance. It is empty until OK is first clicked
        /// and then keeps the last choice.
        /// </summary>
        public static string FilterOperand = string.Empty;
        #endregion
        public AuditFilter(List<FilterColumnInformation> availableColumns, string ReportName)
        {
            InitializeComponent();
            columnDetailsFromUI = availableColumns;
            ReportNameFromUI = ReportName;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string methodname = "Window_Loaded";
            try
            {
                cmbColumnNames.SelectedIndex = 0;
                // Names of columns that are never offered for filtering. Each column name is
                // lowercased before it is compared, so the entries must be lowercase for the match
                // to work.
                string[] colNotLoad = new string[] {"category","tenantname",
                "operationsarray",
                "result index",
                "result count",
                "identity",
                "sessionindex",
                "current date",
                "creationtime",
                "id",
                "operation",
                "organizationid",
                "recordtype",
                "userkey",
                "usertype",
                "version",
                "workload",
                "clientip",
                "userid",
                "eventsource",
                "listitemuniqueid",
                "site",
                "useragent",
                "webid",
                "azureactivedirectoryeventtype",
                "actorcontextid",
                "intersystemsid",
                "intrasystemid",
                "targetcontextid",
                "currentdate",
                "collecteddate",
                "creation date",
                "userarray",
                "useragent"};
                foreach (FilterColumnInformation columnInfo in columnDetailsFromUI)
                {
                    // A category whose ColumnInformation is null makes the inner loop throw. That
                    // category is logged and skipped, and the remaining categories still load.
                    try
                    {
                        foreach (ColumnInfo colInfo in columnInfo.ColumnInformation)
                        {
                            if (!colNotLoad.Contains(colInfo.ColumnName.ToLower()))
                            {
                                ComboBoxItem newItems = new ComboBoxItem();
                                newItems.Content = colInfo.ColumnName;
                                newItems.Tag = colInfo.ColumnType;
                                // Repeated names are added only once, and the first category's
                                // type tag is kept. If "Size" is System.String in the first
                                // category and System.Int64 in a later one, the string editor is
                                // shown.
                                if (cmbColumnNames.Items.Cast<ComboBoxItem>().Where(cbItemNew => cbItemNew.Content.ToString() == colInfo.ColumnName).ToList().Count == 0)
                                {
                                    cmbColumnNames.Items.Add(newItems);
                                }
                            }
                        }
                    }
                    catch (Exception newex)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, newex.Message);
                    }
                }
                // After clearing, only the shared conditions whose ReportName matches this report
                // are shown, so other reports' conditions stay out of the list.
                lstFilterConditions.Items.Clear();
                if (AuditViewer.filterConditions.Count > 0)
                {
                    foreach (ListViewItemSource lvSourceConditions in AuditViewer.filterConditions)
                    {
                        if (lvSourceConditions.ReportName == ReportNameFromUI)
                        {
                            lstFilterConditions.Items.Add(lvSourceConditions);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodname, exp.Message);
            }
        }
        private void cmbColumnNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string methodName = "cmbColumnNames_SelectionChanged";

            // Both editors are hidden and the condition list is emptied first, so a change of
            // column never leaves the previous type's editor or choices showing.
            txtValue.Visibility = System.Windows.Visibility.Collapsed;
            dtPicker.Visibility = System.Windows.Visibility.Collapsed;
            cmbCondition.Items.Clear();
            try
            {
                ComboBoxItem item = cmbColumnNames.SelectedItem as ComboBoxItem;
                // With no selection, item is null and this line throws. The catch logs it, leaving
                // both editors hidden and no conditions.
                string columnType = item.Tag.ToString();
                string[] conditions;
                switch (columnType)
                {
                    // Text columns use the text box and offer equality and contains comparisons.
                    case "System.String":
                        txtValue.Visibility = System.Windows.Visibility.Visible;
                        conditions = new string[3] { "equals", "not equals", "contains" };
                        // The Event Details column allows only contains.
                        if (item.Content.ToString() == "Event Details")
                        {
                            conditions = new string[1] { "contains" };
                        }
                        foreach (string condition in conditions)
                        {
                            cmbCondition.Items.Add(condition);
                        }
                        break;
                    // Date columns use the date picker and offer the six ordering comparisons.
                    case "System.DateTime":
                        dtPicker.Visibility = System.Windows.Visibility.Visible;
                        conditions = new string[6] { "equals", "not equals", "greater than", "greater than or equals", "lesser than", "lesser than or equals" };
                        foreach (string condition in conditions)
                        {
                            cmbCondition.Items.Add(condition);
                        }
                        break;
                    // Any other type name uses the text box with the same six comparisons as
                    // dates.
                    default:
                        txtValue.Visibility = System.Windows.Visibility.Visible;
                        conditions = new string[6] { "equals", "not equals", "greater than", "greater than or equals", "lesser than", "lesser than or equals" };
                        foreach (string condition in conditions)
                        {
                            cmbCondition.Items.Add(condition);
                        }
                        break;
                }
                // The first comparison is preselected so Add always has a condition text while the
                // list has items.
                if (cmbCondition.Items.Count > 0)
                    cmbCondition.SelectedIndex = 0;
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, exp.Message);
            }
        }
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            string methodName = "btnAdd_Click";
            try
            {
                ComboBoxItem item = cmbColumnNames.SelectedItem as ComboBoxItem;
                // Which editor is visible, set by the selection handler, decides whether the value
                // comes from the text box or from the date picker.
                if (txtValue.Visibility == System.Windows.Visibility.Visible)
                {
                    // A blank or whitespace-only value is silently ignored.
                    if (txtValue.Text.Trim() != string.Empty)
                    {
                        // The tag identifies a condition by column, comparison and trimmed value.
                        // For example, Event Details, contains and "login" give Event
                        // Details_contains_login.
                        string tagString = string.Format("{0}_{1}_{2}", cmbColumnNames.Text, cmbCondition.Text, txtValue.Text.Trim());
                        // A condition whose tag is already in the list is not added again.
                        if (lstFilterConditions.Items.Cast<ListViewItemSource>().Where(lvExistingSource => lvExistingSource.Tag == tagString).ToList().Count == 0)
                        {
                            // DataType is copied from the column's type tag. Category is not set
                            // here.
                            ListViewItemSource lvSource = new ListViewItemSource()
                            {
                                Condition = cmbCondition.Text,
                                Field = cmbColumnNames.Text,
                                Value = txtValue.Text.Trim(),
                                Tag = tagString,
                                DataType = item.Tag.ToString(),
                                ReportName = ReportNameFromUI
                            };
                            lstFilterConditions.Items.Add(lvSource);
                        }
                    }
                }
                else
                {
                    // If no date is picked, nothing is added.
                    if (dtPicker.SelectedDate.HasValue)
                    {
                        // The nullable date is turned into text with the current culture's format,
                        // both in the tag and in Value.
                        string tagString = string.Format("{0}_{1}_{2}", cmbColumnNames.Text, cmbCondition.Text, dtPicker.SelectedDate);
                        if (lstFilterConditions.Items.Cast<ListViewItemSource>().Where(lvExistingSource => lvExistingSource.Tag == tagString).ToList().Count == 0)
                        {
                            ListViewItemSource lvSource = new ListViewItemSource()
                            {
                                Condition = cmbCondition.Text,
                                Field = cmbColumnNames.Text,
                                Value = dtPicker.SelectedDate.ToString(),
                                Tag = tagString,
                                DataType = item.Tag.ToString(),
                                ReportName = ReportNameFromUI
                            };
                            lstFilterConditions.Items.Add(lvSource);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, exp.Message);
            }
        }
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            string methodName = "btnRemove_Click";
            try
            {
                // Removes the condition from this dialog's list only. The shared list changes when
                // OK is clicked.
                lstFilterConditions.Items.Remove(lstFilterConditions.SelectedItem);
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, exp.Message);
            }
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing here leaves the shared conditions and FilterOperand as they were. When the
            // dialog was shown with ShowDialog, it returns false.
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string methodName = "btnOK_Click";
            try
            {
                // Removes this report's conditions from the shared list, then refills it with this
                // dialog's conditions, so other reports' saved filters are kept.
                foreach (ListViewItemSource oldSource in AuditViewer.filterConditions.Cast<ListViewItemSource>().Where(lvOld => lvOld.ReportName == ReportNameFromUI).ToList())
                {
                    // The matching conditions are first copied with ToList, so removing them does
                    // not change the sequence being looped over.
                    AuditViewer.filterConditions.Remove(oldSource);
                }
                // Each addition is caught and logged on its own, so one failure does not stop the
                // rest from being added.
                foreach (ListViewItemSource lvsource in lstFilterConditions.Items)
                {
                    try
                    {
                        AuditViewer.filterConditions.Add(lvsource);
                    }
                    catch (Exception exp)
                    {
                        ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, exp.Message);
                    }
                }
                // Any state other than the And button checked, including an unset state, gives
                // "or".
                if (rdbAnd.IsChecked == true)
                {
                    FilterOperand = "and";
                }
                else
                {
                    FilterOperand = "or";
                }
                // Setting DialogResult works only when the window was shown with ShowDialog.
                // Otherwise it throws InvalidOperationException, which is logged, and the window
                // stays open.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception exp)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, methodName, exp.Message);
            }
        }
    }
    /// <summary>
    /// Holds the columns available in one category and is passed to the constructor as one of the
    /// column lists.
    /// </summary>
    public class FilterColumnInformation
    {
        public string CategoryName { get; set; }
        public List<ColumnInfo> ColumnInformation { get; set; }
    }
    /// <summary>
    /// Holds a column name and its type name as text, which is compared with "System.String" and
    /// "System.DateTime" to choose the editor.
    /// </summary>
    public class ColumnInfo
    {
        public string ColumnName { get; set; }
        public string ColumnType { get; set; }
    }
    /// <summary>
    /// Holds one filter condition as shown in the list. Tag is its identity for duplicate checks,
    /// and ReportName ties it to the report it filters.
    /// </summary>
    public class ListViewItemSource
    {
        public string Category { get; set; }
        public string Field { get; set; }
        public string Condition { get; set; }
        public string Tag { get; set; }
        public string Value { get; set; }
        public string DataType { get; set; }
        public string ReportName { get; set; }
    }
}
