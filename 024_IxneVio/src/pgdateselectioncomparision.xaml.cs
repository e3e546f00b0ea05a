/*
 * Collects calendar dates into a list box and offers weekday check boxes in a drop-down. The
 * calendar handler copies Ctrl-click selections into the list box as long date strings, and a
 * plain click empties the list. The check box handlers share lstComboValues to keep one or two
 * weekdays checked once any has been checked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for PgDateSelectionComparision.xaml
    /// </summary>
    public partial class PgDateSelectionComparision : Page
    {
        /// <summary>
        /// Names of the checked weekday boxes; ItemChecked keeps this to at most two entries.
        /// </summary>
        List<string> lstComboValues = new List<string>();

        public PgDateSelectionComparision()
        {
            InitializeComponent();
            LoadCombo();
        }

        private void MonthlyCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                // Two selected dates means this is the first Ctrl-click after a plain click. The
                // plain click cleared the list, so the earlier date is added here. For example,
                // click 3 March, then Ctrl-click 5 March: 3 March is added here and 5 March by the
                // AddedItems branch below.
                if (MonthlyCalendar.SelectedDates.Count == 2)
                {
                    MonthlyCalendar.SelectedDatesChanged -= MonthlyCalendar_SelectedDatesChanged;
                    var dtFirst = MonthlyCalendar.SelectedDates[0];
                    if (!lstBoxDateEntry.Items.Contains(dtFirst.ToString("dddd, MMMM dd, yyyy")))
                    {
                        lstBoxDateEntry.Items.Add(dtFirst.ToString("dddd, MMMM dd, yyyy"));
                    }
                    MonthlyCalendar.SelectedDatesChanged += MonthlyCalendar_SelectedDatesChanged;
                }
                if (e.RemovedItems.Count == 1)
                {
                    lstBoxDateEntry.Items.Remove(Convert.ToDateTime(e.RemovedItems[0]).ToString("dddd, MMMM dd, yyyy"));
                }
                else if (e.AddedItems.Count == 1)
                {
                    lstBoxDateEntry.Items.Add(Convert.ToDateTime(e.AddedItems[0]).ToString("dddd, MMMM dd, yyyy"));
                }
            }
            else
            {
                lstBoxDateEntry.Items.Clear();
            }
        }

        public void LoadCombo()
        {
            var combolist = new[] { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
            foreach (var item in combolist)
            {
                var cbi = new ComboBoxItem();
                var chk = new CheckBox();
                chk.Content = item;
                chk.IsChecked = false;
                chk.Checked += ItemChecked;
                chk.Unchecked += ItemNotChecked;
                cbi.Content = chk;
                cbi.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                cbWeekend.Items.Add(cbi);
            }
        }

        void ItemChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            lstComboValues.Add((chk.Content).ToString());
            // A third check is undone while ItemNotChecked is detached, so its empty-list rule
            // does not run, and the name is removed again.
            if (lstComboValues.Count == 3)
            {
                chk.Unchecked -= ItemNotChecked;
                chk.IsChecked = false;
                chk.Unchecked += ItemNotChecked;
                lstComboValues.Remove((chk.Content).ToString());
            }
        }

        void ItemNotChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            lstComboValues.Remove((chk.Content).ToString());
            if (lstComboValues.Count == 0)
            {
                // Re-checking fires ItemChecked, which adds the name back, so the last checked
                // weekday cannot be cleared.
                chk.IsChecked = true;
            }
        }
    }
}
