/*
 * Window for entering a username. Its Add button is enabled only while the username text contains
 * something other than whitespace, and this check runs once when the window loads and again on
 * every text change.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualBasic;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for WndAddEmailAddress.xaml
    /// </summary>
    public partial class WndAddEmailAddress : Window
    {
        public const string ModuleName = "WndAddEmailAddress";
        public Dictionary<string, string> dctMailboxCollection = new Dictionary<string, string>();
        public string SelectedEmail = string.Empty;
        public WndAddEmailAddress()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            btnAdd.IsEnabled = Strings.Len(Strings.Trim(this.txtUsername.Text)) != 0;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Blank input just returns. Any exception raised here is written to the error log,
                // tagged with ModuleName and the method name.
                if (string.IsNullOrEmpty(txtUsername.Text.Trim()))
                {
                    return;
                }
            }
            catch (Exception ex) { ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnAdd_Click", ex.Message); }
        }

        private void txtUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This is the same test as on load, so the button's state stays in step with the text
            // box.
            btnAdd.IsEnabled = Strings.Len(Strings.Trim(this.txtUsername.Text)) != 0;
        }
    }
}
