/*
 * Runs a WPF dialog for eleven contact and address fields, with data passed in and out through
 * public dictionaries. Before showing the window, a caller can fill dctReplaceadditional; on load,
 * the first string of each recognised key is copied into the matching text box. OK rebuilds
 * dctAdditionalDetails from the trimmed box texts, sets Replace and closes the window. If the
 * window closes without OK and there was prefilled data, dctAdditionalDetails is pointed at the
 * prefilled dictionary. Each handler catches its own exceptions, and all but the key handler log
 * them through ErrorLog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;

namespace IxneVio.Deprovision_Users
{
    /// <summary>
    /// Interaction logic for WindowReplaceAdditionalDetails.xaml
    /// </summary>
    public partial class WindowReplaceAdditionalDetails : Window
    {
        #region Class level declarations

        /// <summary>
        /// Every log entry written by this class is tagged with this module name.
        /// </summary>
        public static string ModuleName = "PgWindowReplaceadditionalDetails";
        /// <summary>
        /// Stays false until OK is clicked, and nothing shown here sets it back. Window_Closing
        /// reads it to decide whether the prefilled details should stand as the result.
        /// </summary>
        public Boolean Replace; // to check if details replaced or not
        /// <summary>
        /// The caller reads this after the window closes. Keys are the field labels and each value
        /// is a one-element array.
        /// </summary>
        public Dictionary<string, string[]> dctAdditionalDetails = new Dictionary<string, string[]>();
        /// <summary>
        /// The caller fills this before the window loads. Only element 0 of each array is read.
        /// </summary>
        public Dictionary<string, string[]> dctReplaceadditional = new Dictionary<string, string[]>();

        #endregion Class level declarations

        #region Constructors

        /// <summary>
        /// Public constructor for the class. Initializes window components.
        /// </summary>
        public WindowReplaceAdditionalDetails()
        {
            InitializeComponent();
        }

        #endregion

        #region Control Events

        #region Window events

        /// <summary>
        /// To load Details event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With an empty dictionary the loop is skipped and every box keeps its default
                // content.
                if (dctReplaceadditional.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> entry in dctReplaceadditional)
                    {
                        // Keys match without regard to case, so "CITY" fills txtCity, and keys
                        // that match no label are ignored. A null or empty array throws; the catch
                        // below logs it, and any entries after it are not applied.
                        if (String.Equals("Job title", entry.Key, StringComparison.InvariantCultureIgnoreCase))
                        { txtJobtitle.Text = entry.Value[0].ToString(); }
                        else if (String.Equals("Department", entry.Key, StringComparison.InvariantCultureIgnoreCase))
                        { txtDepartment.Text = entry.Value[0].ToString(); }
                        else if (String.Equals("Office", entry.Key, StringComparison.InvariantCultureIgnoreCase))
                        { txtOffice.Text = entry.Value[0].ToString(); }
                        else if (String.Equals("Office phone", entry.Key, StringComparison.InvariantCultureIgnoreCase))
                        { txtOfficephone.Text = entry.Value[0].ToString(); }
                        else if (String.Equals("Mobile phone", entry.Key, StringComparison.InvariantCultureIgnoreCase))
                        { txtMobilephone.Text = entry.Value[0].ToString(); }
                        else if (String.Equals("Fax number", entry.Key, StringComparison.InvariantCultureIgnoreCase))
                        { txtFaxnumber.Text = entry.Value[0].ToString(); }
                        else if (String.Equals("Street address", entry.Key, StringComparison.InvariantCultureIgnoreCase))
                        { txtStreetaddress.Text = entry.Value[0].ToString(); }
                        else if (String.Equals("City", entry.Key, StringComparison.InvariantCultureIgnoreCase))
                        { txtCity.Text = entry.Value[0].ToString(); }
                        else if (String.Equals("State or province", entry.Key, StringComparison.InvariantCultureIgnoreCase))
                        { txtStateorprovince.Text = entry.Value[0].ToString(); }
                        else if (String.Equals("ZIP or postal", entry.Key, StringComparison.InvariantCultureIgnoreCase))
                        { txtZIPorpostal.Text = entry.Value[0].ToString(); }
                        else if (String.Equals("Country or region", entry.Key, StringComparison.InvariantCultureIgnoreCase))
                        { txtCountryorregion.Text = entry.Value[0].ToString(); }
                     }
                }
              
            }
            catch (Exception ex)
            {
                // Error in loading replace details
               ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Loaded", ex.Message);
            }
        }

        #endregion Window events

        #region Button Events

        /// <summary>
        /// ok button to add details
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOkAdditional_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The old instance is emptied before being replaced, so any other holder of that
                // reference sees no entries. The fresh dictionary means the Add calls below cannot
                // fail on duplicate keys.
                dctAdditionalDetails.Clear();
                dctAdditionalDetails = new Dictionary<string, string[]>();
                // This is set before the Adds. If an Add throws, the catch leaves the window open,
                // and a later close will not bring back the prefilled details.
                Replace = true;

                // A blank box still adds its key with an empty string, so a completed OK always
                // yields all eleven keys.
                dctAdditionalDetails.Add("Job title", new string[] { txtJobtitle.Text.Trim() });
                dctAdditionalDetails.Add("Department", new string[] { txtDepartment.Text.Trim() });
                dctAdditionalDetails.Add("Office", new string[] { txtOffice.Text.Trim() });
                dctAdditionalDetails.Add("Office phone", new string[] { txtOfficephone.Text.Trim() });
                dctAdditionalDetails.Add("Mobile phone", new string[] { txtMobilephone.Text.Trim() });
                dctAdditionalDetails.Add("Fax number", new string[] { txtFaxnumber.Text.Trim() });
                dctAdditionalDetails.Add("Street address", new string[] { txtStreetaddress.Text.Trim() });
                dctAdditionalDetails.Add("City", new string[] { txtCity.Text.Trim() });
                dctAdditionalDetails.Add("State or province", new string[] { txtStateorprovince.Text.Trim() });
                dctAdditionalDetails.Add("ZIP or postal", new string[] { txtZIPorpostal.Text.Trim() });
                dctAdditionalDetails.Add("Country or region", new string[] { txtCountryorregion.Text.Trim() });

                // Closing the window runs Window_Closing, which keeps the new dictionary because
                // Replace is already true.
                this.Close();
            }
            catch (Exception ex)
            {
                // error in adding details to dict.
               ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOkAdditional_Click", ex.Message);
            }
        }

        /// <summary>
        ///  clear button to clear all details
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClearAdditional_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the output and the boxes are reset. Replace and dctReplaceadditional are
                // left alone, so cancelling after Clear still restores the prefilled details.
                dctAdditionalDetails.Clear();
                dctAdditionalDetails = new Dictionary<string, string[]>();

                txtJobtitle.Text = "";
                txtDepartment.Text = "";
                txtOffice.Text = "";
                txtOfficephone.Text = "";
                txtMobilephone.Text = "";
                txtFaxnumber.Text = "";
                txtStreetaddress.Text ="";
                txtCity.Text = "";
                txtStateorprovince.Text = "";
                txtZIPorpostal.Text = "";
                txtCountryorregion.Text = "";

            }

            catch (Exception ex)
            {
                // Error in clearing the dict.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnClearAdditional_Click", ex.Message);
            }
        }

        /// <summary>
        /// window close event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // For example, if the caller prefilled one field and the user presses Escape,
                // Replace is false and Count is 1. dctAdditionalDetails then refers to the same
                // dictionary object as dctReplaceadditional, so a change through either name is
                // visible through the other. With no prefill and no OK, dctAdditionalDetails is
                // left as it was.
                if (Replace == false && dctReplaceadditional.Count > 0)
                { dctAdditionalDetails = dctReplaceadditional; }
            }
            catch (Exception ex)
            {
                // Error in closing
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "Window_Closing", ex.Message);
            }
        }

        /// <summary>
        /// window preview key down event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
              // Escape goes through the same closing path as any other cancel. Exceptions in this
              // handler are swallowed without being logged.
              if(e.Key == System.Windows.Input.Key.Escape)
              {
                  this.Close();

              }
            }
            catch (Exception)
            {
            }
        }

        #endregion Button Events

        #endregion Control Events

      
    }
}
