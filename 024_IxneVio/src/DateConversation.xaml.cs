/*
 * Lets the user pick a holiday setup: specific dates on a calendar, up to two week-off days from a
 * check-box combo, and a work-hour range from a hosted Windows Forms time panel. The chosen dates
 * are kept in three places that must agree: lstDateColl, the list box strings and the calendar's
 * SelectedDates (selColl). Every handler that changes selColl first detaches
 * MonthlyCalendar_SelectedDatesChanged and re-attaches it afterwards, so the changes do not
 * re-enter it. The constructor copies in existing entries and Window_Loaded restores the first
 * one; OK appends a new Holiday to lstHoliday and closes the window with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for DateConversation.xaml
    /// </summary>
    public partial class DateConversation : Window
    {
        /// <summary>
        /// Week-off days currently ticked in cbWeekend; ItemChecked caps it at two and
        /// ItemNotChecked keeps at least one.
        /// </summary>
        List<DayOfWeek> lstComboValues = new List<DayOfWeek>( );
         /// <summary>
         /// Holds the entries passed to the constructor, and btnOK_Click appends the new one, so
         /// callers read the result from here after the dialog closes.
         /// </summary>
         public List<Holiday> lstHoliday = new List<Holiday>();
        string ModuleName = "DateConversation";
        /// <summary>
        /// Chosen dates in the order they were picked; these are the source used to rebuild
        /// selColl.
        /// </summary>
        List<DateTime> lstDateColl = new List<DateTime>( );
        /// <summary>
        /// Assigned in Window_Loaded, so the handlers that use it depend on the window having
        /// loaded first.
        /// </summary>
        private SelectedDatesCollection selColl;
        TimeForm tfrm = new TimeForm();
        public DateConversation(List<Holiday> lstHolyVal) {
            InitializeComponent( );
            // Clears any application-wide cursor override so the normal cursor shows over this
            // dialog.
            Mouse.OverrideCursor = null;
            // startForm hosts the Windows Forms panel that holds both time pickers; by default the
            // range runs from now to one hour later.
            startForm.Child = tfrm.panel1;
            var val = DateTime.Now;
            tfrm.endpicker.Value = val.AddHours(1);
            tfrm.startpicker.Value = val;
            lstHolyVal.ForEach(x=> { lstHoliday.Add(x);});
            // Takes WeekOff from the first entry only; an empty list gives null, which LoadCombo
            // treats as no saved week-off days.
            var lstwkOff = lstHolyVal.Select(x => x.WeekOff).FirstOrDefault();
            LoadCombo(lstwkOff);
        }
        private void MonthlyCalendar_SelectedDatesChanged( object sender , SelectionChangedEventArgs e ) {
            try {
                // A plain click toggles a single date in or out of the kept set; a Ctrl-click
                // falls to the else branch, which undoes the calendar's own change.
                if ( !Keyboard.Modifiers.HasFlag( ModifierKeys.Control ) ) {
                    Calendar calSelection = ( Calendar ) sender;
                    DateTime currDate = Convert.ToDateTime( calSelection.SelectedDate );
                    e.RemovedItems.Clear( );
                    MonthlyCalendar.SelectedDatesChanged -= new EventHandler<SelectionChangedEventArgs>( MonthlyCalendar_SelectedDatesChanged );
                    // Dates are compared by day only, so clicking an already chosen date removes
                    // it rather than adding a duplicate.
                    if ( !lstDateColl.Exists( x => x.Date == currDate.Date ) ) {
                        lstDateColl.Add( currDate );
                        lstBoxDateEntry.Items.Insert( 0 , currDate.ToString( "dddd, MMMM dd, yyyy" ) );
                    }
                    else {
                        e.Handled = true;
                        lstDateColl.ForEach( x => { selColl.Remove( x ); } );
                        lstDateColl.Remove( currDate );
                        lstBoxDateEntry.Items.Remove( currDate.ToString( "dddd, MMMM dd, yyyy" ) );
                    }
                    lstDateColl.ForEach( x => { selColl.Add( x ); } );
                    // New entries are inserted at the top, so index 0 highlights the one just
                    // added.
                    lstBoxDateEntry.SelectedIndex = 0;
                    MonthlyCalendar.SelectedDatesChanged += new EventHandler<SelectionChangedEventArgs>( MonthlyCalendar_SelectedDatesChanged );
                }
                else {
                    MonthlyCalendar.SelectedDatesChanged -= new EventHandler<SelectionChangedEventArgs>( MonthlyCalendar_SelectedDatesChanged );
                    // Throws away whatever the Ctrl-click selected and restores exactly the kept
                    // dates.
                    selColl.Clear();
                    lstDateColl.ForEach( x => { selColl.Add( x ); } );
                    MonthlyCalendar.SelectedDatesChanged += new EventHandler<SelectionChangedEventArgs>( MonthlyCalendar_SelectedDatesChanged );
                }
            }
            catch ( Exception ex ) {
                ActiveErrorLogWriter.WriteToLog( ModuleName , "MonthlyCalendar_SelectedDatesChanged" , ex.Message);
            }
        }
        private void RadioButton_OnPreviewMouseDown( object sender , MouseButtonEventArgs e ) {
            try {
                var radioButton = sender as RadioButton;
                // Toggles the button by hand and marks the event handled, so a checked radio
                // button can be cleared by clicking it again.
                if ( radioButton.IsChecked == false ) {
                    radioButton.IsChecked = true;
                }
                else {
                    radioButton.IsChecked = false;
                }
                e.Handled = true;
            }
            catch ( Exception ex ) {
                ActiveErrorLogWriter.WriteToLog( ModuleName , "RadioButton_OnPreviewMouseDown" , ex.Message);
            }
        }
        /// <summary>
        /// Fills the combo with one checkbox per DayOfWeek, ticking those in strWeekOff. Checkboxes
        /// ticked here do not raise ItemChecked, as their handlers are attached later, so each
        /// ticked day is added to lstComboValues directly.
        /// </summary>
        public void LoadCombo(List<DayOfWeek> strWeekOff ) {
            var enumVal = Enum.GetValues(typeof(DayOfWeek));
            // A non-null list means week-off days were saved before, so the weekend option starts
            // ticked and the combo enabled.
            if ( strWeekOff == null ) {
                strWeekOff = new List<DayOfWeek>();
            }
            else {
                ckboxWeekend.IsChecked = true;
                cbWeekend.IsEnabled = true;
            }
            foreach ( DayOfWeek s in enumVal )
            {
                ComboBoxItem newComboBoxItem = new ComboBoxItem();
                CheckBox newCheckBox = new CheckBox();
                newCheckBox.Content= s;
                if(strWeekOff.Contains(s) ) {
                    newCheckBox.IsChecked=true;
                    lstComboValues.Add( s );
                }
                else
                    newCheckBox.IsChecked=false;
                newCheckBox.Checked += new RoutedEventHandler(ItemChecked);
                newCheckBox.Unchecked+=new RoutedEventHandler( ItemNotChecked );
                newComboBoxItem.Content=newCheckBox;
                newComboBoxItem.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                cbWeekend.Items.Add( newComboBoxItem );
            }
        }
        private void ItemChecked( object sender , RoutedEventArgs e ) {
            CheckBox itm = sender as CheckBox;
            DayOfWeek weekOff = ( DayOfWeek ) Enum.Parse( typeof( DayOfWeek ) , itm.Content.ToString( ) );
            lstComboValues.Add( weekOff );
            // Limits the choice to two days: with Saturday and Sunday ticked, ticking Monday makes
            // the count 3, so Monday is unticked and removed and the count returns to 2.
            if ( lstComboValues.Count == 3 ) {
                itm.Unchecked -= new RoutedEventHandler( ItemNotChecked );
                itm.IsChecked = false;
                itm.Unchecked += new RoutedEventHandler( ItemNotChecked );
                DayOfWeek removeWeekOff = ( DayOfWeek ) Enum.Parse( typeof( DayOfWeek ) , itm.Content.ToString( ) );
                lstComboValues.Remove( removeWeekOff );
            }
            if ( lstComboValues.Count == 0 ) {
                cbWeekend.Text="Please Select";
            }
            else {
                cbWeekend.Text="Selected";
            }
        }
        private void ItemNotChecked( object sender , RoutedEventArgs e ) {
            CheckBox itm = sender as CheckBox;
            DayOfWeek weekOff = ( DayOfWeek ) Enum.Parse( typeof( DayOfWeek ) , itm.Content.ToString( ) );
            lstComboValues.Remove( weekOff );
            if ( lstComboValues.Count == 0 ) {
                // Unticking the last remaining day re-ticks it, which raises Checked and makes
                // ItemChecked add it back, so at least one day always stays selected.
                itm.IsChecked=true;
            }
        }
        private void EnableControl_Checked( object sender , RoutedEventArgs e ) {
            CheckBox chkbox = ( CheckBox ) sender;
            // The check box Tag chooses which group of controls follows this check box's state;
            // any other tag does nothing.
            string chkboxName = chkbox.Tag.ToString();
            bool ischecked = ( bool )chkbox.IsChecked;
            switch ( chkboxName ) {
            case "Calendar":
                lstBoxDateEntry.IsEnabled=ischecked;
                MonthlyCalendar.IsEnabled=ischecked;
                break;
            case "Hours":
                startForm.IsEnabled=ischecked;
                break;
            case "Weekend":
                cbWeekend.IsEnabled=ischecked;
                break;
            }
        }
        private void btnOK_Click( object sender , RoutedEventArgs e ) {
            List<DateTime> lstDateserver = new List<DateTime>( );
            Holiday objHoliday = new Holiday( );
            bool isWorkHour = false;
            try {
                // Only enabled controls are saved, and each list box string is parsed back into a
                // date, so DatesPack can be an empty list.
                if(lstBoxDateEntry.IsEnabled) { 
                    foreach ( var itm in lstBoxDateEntry.Items ) {
                        lstDateserver.Add( Convert.ToDateTime( itm ) );
                    }
                }
                objHoliday.DatesPack=lstDateserver;
                if ( cbWeekend.IsEnabled ) { 
                  // When the combo is disabled, WeekOff stays null.
                  objHoliday.WeekOff=lstComboValues;
                }
                if ( startForm.IsEnabled ) {
                    isWorkHour = true;
                    // The start time of day must be strictly earlier than the end; equal times are
                    // rejected. For 09:00 to 17:00 the stored array is {17:00, 09:00}: end first,
                    // start second, the order Window_Loaded reads back.
                    if ( tfrm.startpicker.Value.TimeOfDay < tfrm.endpicker.Value.TimeOfDay ) {
                        objHoliday.WorkHours=new TimeSpan[] { tfrm.endpicker.Value.TimeOfDay , tfrm.startpicker.Value.TimeOfDay };
                        lstHoliday.Add( objHoliday );
                        DialogResult = true;
                        Close();
                    }
                    else
                        MessageBox.Show("Please select a valid time format", "Date and Time Selection", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                if(!isWorkHour) {
                    lstHoliday.Add( objHoliday );
                }
            }
            catch ( Exception ex ) {
                ActiveErrorLogWriter.WriteToLog( ModuleName , "btnOK_Click" , ex.Message);
            }
            // Outside the try, so an exception logged before the work-hour step still closes the
            // window with DialogResult true.
            if(!isWorkHour) {
                DialogResult=true;
                Close();
            }
        }
        private void btnCancel_Click( object sender , RoutedEventArgs e ) {
            this.Close( );
        }
        private void Window_Loaded( object sender , RoutedEventArgs e ) {
            selColl = MonthlyCalendar.SelectedDates;
            // Only the first entry's dates and work hours are restored; each date is inserted at
            // the top, so the list shows them in reverse of their stored order.
            if ( this.lstHoliday.Count != 0 ) {
                try {
                    chboxHoliday.IsChecked=true;
                    MonthlyCalendar.IsEnabled=true;
                    lstBoxDateEntry.IsEnabled=true;
                    var lstVal = lstHoliday.Select(x => x.DatesPack).FirstOrDefault();
                    MonthlyCalendar.SelectedDatesChanged -= new EventHandler<SelectionChangedEventArgs>( MonthlyCalendar_SelectedDatesChanged );
                    lstVal.ForEach( x => { selColl.Add( x ); } );
                    lstVal.ForEach( x => { lstDateColl.Add( Convert.ToDateTime( x ) ); } );
                    lstVal.ForEach( x => { lstBoxDateEntry.Items.Insert( 0 , x.ToString( "dddd, MMMM dd, yyyy" ) ); } );
                    MonthlyCalendar.SelectedDatesChanged += new EventHandler<SelectionChangedEventArgs>( MonthlyCalendar_SelectedDatesChanged );
                    var timevl = lstHoliday.Select( x => x.WorkHours ).FirstOrDefault( );
                    if ( timevl != null ) {
                        // Index 1 is the start and index 0 the end, matching how btnOK_Click
                        // stores them; the times are rebuilt on today's date.
                        tfrm.startpicker.Value = DateTime.Today.AddHours( timevl[1].Hours ).AddMinutes( timevl[1].Minutes ).AddSeconds( timevl[1].Seconds );
                        tfrm.endpicker.Value = DateTime.Today.AddHours( timevl[0].Hours ).AddMinutes( timevl[0].Minutes ).AddSeconds( timevl[0].Seconds );
                        ckboxWorkHour.IsChecked      =true;
                        startForm.IsEnabled=true;
                    }
                }
                catch ( Exception ex ) {
                    ActiveErrorLogWriter.WriteToLog( ModuleName , "Window_Loaded" , ex.Message);
                }
            }
        }
        private void lstBoxDateEntry_PreviewKeyDown( object sender , KeyEventArgs e ) {
            ListBox sendObj = ( ListBox ) sender;
            if ( e.Key==Key.Delete ) {
                try {
                    // Removes the first selected entry; with nothing selected, the index throws
                    // and the error is logged.
                    var selVal = sendObj.SelectedItems[0].ToString();
                    lstBoxDateEntry.Items.Remove( selVal );
                    MonthlyCalendar.SelectedDatesChanged -= new EventHandler<SelectionChangedEventArgs>( MonthlyCalendar_SelectedDatesChanged );
                    selColl.Clear();
                    lstDateColl.Remove( Convert.ToDateTime( selVal ) );
                    lstDateColl.ForEach( x => { selColl.Add( x ); } );
                    MonthlyCalendar.SelectedDatesChanged += new EventHandler<SelectionChangedEventArgs>( MonthlyCalendar_SelectedDatesChanged );
                }
                catch ( Exception ex ) {
                    ActiveErrorLogWriter.WriteToLog( ModuleName , "lstBoxDateEntry_PreviewKeyDown" , ex.Message);
                }
                // Marks Delete as handled whether or not the removal succeeded.
                e.Handled = true;
            }
        }
        private void Window_MouseDown( object sender , MouseButtonEventArgs e ) {
            // Releases mouse capture left on a calendar item after a date click, so the next click
            // on another control reaches it.
            if ( Mouse.Captured is  CalendarItem) {
                Mouse.Capture(null);
            }
        }
        private void startForm_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {

        }

        private void ckboxWeekend_Checked(object sender, RoutedEventArgs e)
        {
            // Shows a prompt in the combo when the weekend option is switched on, and clears it
            // when the option is switched off.
            cbWeekend.Text="Please Select";
        }

        private void ckboxWeekend_Unchecked(object sender, RoutedEventArgs e)
        {
            cbWeekend.Text=null;
        }
    }
}
