/*
 * Picks comparison dates, weekdays and hours, and a check box whose Tag names a group switches
 * that group on or off. The constructor places the panel1 of a TimeForm into startForm. The
 * calendar handler keeps the list box in step with Ctrl-click selections, newest first and
 * selected, and a plain click clears it. The weekday check handlers share lstComboValues in the
 * same way as on PgDateSelectionComparision.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for PgDateSelectionComparison.xaml
    /// </summary>
    public partial class PgDateSelectionComparison : Page
    {
        List<string> lstComboValues = new List<string>();
        /// <summary>
        /// Source of the hours panel; its panel1 is shown inside startForm for as long as the page
        /// exists.
        /// </summary>
        TimeForm tfrm = new TimeForm();

        public PgDateSelectionComparison()
        {
            InitializeComponent();
            this.startForm.Child = tfrm.panel1;
        }

        private void MonthlyCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                {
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
                        // New dates go to the top and index 0 is then selected, so the latest
                        // Ctrl-clicked date is the highlighted entry. Index 0 is also reselected
                        // after a removal.
                        lstBoxDateEntry.Items.Insert(0, Convert.ToDateTime(e.AddedItems[0]).ToString("dddd, MMMM dd, yyyy"));
                    }
                    lstBoxDateEntry.SelectedIndex = 0;
                }
                else
                {
                    lstBoxDateEntry.Items.Clear();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Toggles the radio button directly and marks the event handled so the default click
        /// handling does not run. This lets a click clear a checked radio button. A null IsChecked
        /// falls to the else branch and becomes false.
        /// </summary>
        private void RadioButton_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var rb = sender as RadioButton;
            if (rb.IsChecked == false) rb.IsChecked = true;
            else rb.IsChecked = false;
            e.Handled = true;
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
            }
        }

        void ItemChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            lstComboValues.Add((chk.Content).ToString());
            // Checking a third weekday is reverted while ItemNotChecked is detached, which keeps
            // the count at two.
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
                // This fires ItemChecked, which restores the name, so at least one weekday stays
                // checked.
                chk.IsChecked = true;
            }
        }

        private void EnableControl_Checked(object sender, RoutedEventArgs e)
        {
            var ctrl = (CheckBox)sender;
            string ctrlTag = ctrl.Tag.ToString();
            // The enabled state follows the box's current value rather than assuming it is
            // checked, so it is true when ticked and false when cleared.
            bool isCtrlChecked = ctrl.IsChecked.Value;

            // Tag picks the group: Calendar covers both the list box and the calendar, Hours the
            // hosted time panel, and Weekend the weekday panel. Any other tag changes nothing.
            switch (ctrlTag)
            {
                case "Calendar":
                    lstBoxDateEntry.IsEnabled = isCtrlChecked;
                    MonthlyCalendar.IsEnabled = isCtrlChecked;
                    break;
                case "Hours":
                    startForm.IsEnabled = isCtrlChecked;
                    break;
                case "Weekend":
                    pnlWeekend.IsEnabled = isCtrlChecked;
                    break;
                default:
                    break;
            }
        }
    }
}
