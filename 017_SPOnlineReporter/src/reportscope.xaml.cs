/*
 * A WPF dialog that lets the user pick a report scope from caller-supplied options and, for the
 * "specific list only" scope, one of the SharePoint web's non-hidden lists. The scope combo is
 * filled from the constructor's source, and the list combo from the web of the given ClientContext
 * when the window loads. Both buttons copy the current choices into ReportViewer's static fields,
 * then close with a true or false DialogResult.
 */
using Microsoft.SharePoint.Client;
using SPOnlineReporter.UserControls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
    /// <summary>
    /// Interaction logic for ReportScope.xaml
    /// </summary>
    public partial class ReportScope : Window
    {
        /// <summary>
        /// Scope options supplied by the caller; they become cb_scope's items on load.
        /// </summary>
        System.Collections.IEnumerable itemSource;
        string url = string.Empty;
        string username = string.Empty;
        ClientContext context;
        int authIndex = 0;
        public ReportScope(System.Collections.IEnumerable itemSOurce, string siteUrl, string userName, int AuthIndex, ClientContext context)
        {
            // Clearing the override restores the normal pointer in case a wait cursor was left set
            // while the caller prepared this dialog.
            System.Windows.Input.Mouse.OverrideCursor = null;
            InitializeComponent();
            this.itemSource = itemSOurce;
            url = siteUrl;
            username = userName;
            authIndex = AuthIndex;
            this.context = context;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ProfileManager profileManager = new ProfileManager();
                System.Net.NetworkCredential networkCredential = (System.Net.NetworkCredential)(object)profileManager.GetNetworkCredential(username);

                cb_scope.ItemsSource = itemSource;
                if (cb_scope.Items.Count > 0)
                {
                    // Selecting the first scope raises cb_scope_SelectionChanged, so the list
                    // controls start shown or hidden to match it.
                    cb_scope.SelectedIndex = 0;
                }

                foreach (Microsoft.SharePoint.Client.List lists in context.Web.Lists)
                {
                    // The per-list try lets one failing list be logged and skipped while the rest
                    // are still added.
                    try
                    {
                        if (!lists.Hidden)
                        {
                            cb_lists.Items.Add(lists.Title);
                        }
                    }
                    catch (Exception t)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "getclientcontext_loadlists", t.Message);
                    }
                }
                if (cb_lists.Items.Count > 0)
                {
                    cb_lists.SelectedIndex = 0;
                }
            }
            catch (Exception ec)
            {
                // On an outer failure the dialog stays open with whatever was filled in before it.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("reportscope", "window_loaded", ec.Message);
            }
        }

        private void cb_scope_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            txt_lists.Visibility = Visibility.Hidden;
            cb_lists.Visibility = Visibility.Hidden;
            // The match ignores case, so "Specific List Only" also shows the list picker; any
            // other scope hides it.
            if (cb_scope.SelectedItem != null && cb_scope.SelectedItem.ToString() != "" && cb_scope.SelectedItem.ToString().ToLower() == "specific list only")
            {
                txt_lists.Visibility = Visibility.Visible;
                cb_lists.Visibility = Visibility.Visible;
            }
        }

        private void btn_add_on_click(object sender, RoutedEventArgs e)
        {
            if (cb_scope.SelectedItem != null)
            {
                ReportViewer.reportScopeName = cb_scope.SelectedItem.ToString();
                // cb_lists keeps its selection while hidden, so reportList is set even for other
                // scopes; with no selection, it keeps its earlier value.
                if (cb_lists.SelectedItem != null)
                {
                    ReportViewer.reportList = cb_lists.SelectedItem.ToString();
                }
                this.DialogResult = true;
                this.Close();
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel still writes the selections, and with no scope selected the dialog does not
            // close.
            if (cb_scope.SelectedItem != null)
            {
                ReportViewer.reportScopeName = cb_scope.SelectedItem.ToString();
                if (cb_lists.SelectedItem != null)
                {
                    ReportViewer.reportList = cb_lists.SelectedItem.ToString();
                }
                this.DialogResult = false;
                this.Close();
            }
        }
    }
}
