/*
 * A WPF dialog in which the user picks which mailbox folder types to include, as a list of
 * checkbox tag strings. A caller assigns folderTypesSelected before showing the window, and
 * Window_Loaded turns those strings back into checked boxes. The master box (chkAllFolders) and
 * ten per-folder boxes keep each other in step through the check, uncheck and CheckAll handlers.
 * btOk_Click rebuilds folderTypesSelected from the boxes and closes the window only when at least
 * one folder choice counts.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Pelvera.Office.Application.Logging;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MailboxFolderSelection.xaml
    /// </summary>
    public partial class MailboxFolderSelection : Window
    {
        /// <summary>
        /// Holds checkbox Tag strings. It is both input, read when the window loads, and output,
        /// replaced on every OK click.
        /// </summary>
        public List<string> folderTypesSelected { get; set; }
        public MailboxFolderSelection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checking the master box checks all ten per-folder boxes. chkAllMailboxFolders is not one
        /// of them and keeps its own state.
        /// </summary>
        private void chkAllFolders_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                chkAllInbox.IsChecked = true;
                chkAllDrafts.IsChecked = true;
                chkAllSentItems.IsChecked = true;
                chkAllDeletedItems.IsChecked = true;
                chkAllContacts.IsChecked = true;
                chkAllTasks.IsChecked = true;
                chkAllCalendar.IsChecked = true;
                chkAllJournal.IsChecked = true;
                chkAllCustomFolder.IsChecked = true;
                chkAllOtherFolders.IsChecked = true;
            }
            catch
            { }
        }

        /// <summary>
        /// Unchecking the master box clears the same ten boxes. chkAllFolders_Unchecked1 detaches
        /// this handler when only the master should turn off.
        /// </summary>
        private void chkAllFolders_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                chkAllInbox.IsChecked = false;
                chkAllDrafts.IsChecked = false;
                chkAllSentItems.IsChecked = false;
                chkAllDeletedItems.IsChecked = false;
                chkAllContacts.IsChecked = false;
                chkAllTasks.IsChecked = false;
                chkAllCalendar.IsChecked = false;
                chkAllJournal.IsChecked = false;
                chkAllCustomFolder.IsChecked = false;
                chkAllOtherFolders.IsChecked = false;
            }
            catch
            { }
        }

        /// <summary>
        /// Turns the master box on once all ten per-folder boxes are true. It never turns it off,
        /// and chkAllMailboxFolders plays no part in the test.
        /// </summary>
        private void CheckAll(object sender, RoutedEventArgs e)
        {
            try
            {
                if (chkAllInbox.IsChecked == true && chkAllDrafts.IsChecked == true && chkAllSentItems.IsChecked == true && chkAllDeletedItems.IsChecked == true && chkAllContacts.IsChecked == true && chkAllTasks.IsChecked == true && chkAllCalendar.IsChecked == true && chkAllJournal.IsChecked == true && chkAllCustomFolder.IsChecked == true && chkAllOtherFolders.IsChecked == true)
                {
                    chkAllFolders.IsChecked = true;
                }
            }
            catch
            { }
        }

        /// <summary>
        /// The handler is detached while the master is cleared and then reattached, so the cascade
        /// in chkAllFolders_Unchecked does not run. For example, clearing Inbox alone turns the
        /// master off and leaves the other nine boxes checked.
        /// </summary>
        private void chkAllFolders_Unchecked1(object sender, RoutedEventArgs e)
        {
            try
            {
                chkAllFolders.Unchecked -= chkAllFolders_Unchecked;
                chkAllFolders.IsChecked = false;
                chkAllFolders.Unchecked += chkAllFolders_Unchecked;
            }
            catch
            { }
        }

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Counts the choices that satisfy the "at least one folder" rule.
                // chkAllMailboxFolders adds its tag but never increments it, so ticking only that
                // box still gives 0 and the warning.
                int a = 0;
                // A new list on each click, so a failed validation still replaces the caller's
                // previous selection with whatever tags were gathered.
                folderTypesSelected = new List<string>();
                // When the master is checked, its tag alone stands in for the individual folders,
                // and the per-folder blocks below skip their tags. With the master and Inbox
                // checked, the list holds only the master tag and the count is 1.
                if (chkAllFolders.IsChecked == true)
                {
                    ++a;
                    folderTypesSelected.Add(chkAllFolders.Tag.ToString());
                }
                if (chkAllMailboxFolders.IsChecked == true)
                {
                    folderTypesSelected.Add(chkAllMailboxFolders.Tag.ToString());
                }
                if (chkAllInbox.IsChecked == true)
                {
                    // Only adds individual tags when the master is off. If the master box is in
                    // its indeterminate (null) state, this test and the master test both fail, and
                    // nothing from these ten boxes is added.
                    if(chkAllFolders.IsChecked==false)
                    {
                        ++a;
                        folderTypesSelected.Add(chkAllInbox.Tag.ToString());
                    }
                }
                if (chkAllDrafts.IsChecked == true)
                {
                    if (chkAllFolders.IsChecked == false)
                    {
                        ++a;
                        folderTypesSelected.Add(chkAllDrafts.Tag.ToString());
                    }
                }
                if (chkAllSentItems.IsChecked == true)
                {
                    if (chkAllFolders.IsChecked == false)
                    {
                        ++a;
                        folderTypesSelected.Add(chkAllSentItems.Tag.ToString());
                    }
                }
                if (chkAllDeletedItems.IsChecked == true)
                {
                    if (chkAllFolders.IsChecked == false)
                    {
                        ++a;
                        folderTypesSelected.Add(chkAllDeletedItems.Tag.ToString());
                    }
                }
                if (chkAllContacts.IsChecked == true)
                {
                    if (chkAllFolders.IsChecked == false)
                    {
                        ++a;
                        folderTypesSelected.Add(chkAllContacts.Tag.ToString());
                    }
                }
                if (chkAllTasks.IsChecked == true)
                {
                    if (chkAllFolders.IsChecked == false)
                    {
                        ++a;
                        folderTypesSelected.Add(chkAllTasks.Tag.ToString());
                    }
                }
                if (chkAllCalendar.IsChecked == true)
                {
                    if (chkAllFolders.IsChecked == false)
                    {
                        ++a;
                        folderTypesSelected.Add(chkAllCalendar.Tag.ToString());
                    }
                }
                if (chkAllJournal.IsChecked == true)
                {
                    if (chkAllFolders.IsChecked == false)
                    {
                        ++a;
                        folderTypesSelected.Add(chkAllJournal.Tag.ToString());
                    }
                }
                if (chkAllCustomFolder.IsChecked == true)
                {
                    if (chkAllFolders.IsChecked == false)
                    {
                        ++a;
                        folderTypesSelected.Add(chkAllCustomFolder.Tag.ToString());
                    }
                }
                if (chkAllOtherFolders.IsChecked == true)
                {
                    if (chkAllFolders.IsChecked == false)
                    {
                        ++a;
                        folderTypesSelected.Add(chkAllOtherFolders.Tag.ToString());
                    }
                }
                // With no counted choice the window stays open, so the user can correct the
                // selection.
                if (a == 0)
                {
                    System.Windows.MessageBox.Show("Select atleast one folder to proceed", "Folder", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the method name "btnOk_Click" and the window stays
                // open.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Mailbox Folder Selection", "btnOk_Click", ex.Message);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Precondition: folderTypesSelected must be assigned before the window loads. A
                // null list throws, the error is logged, and no box is changed.
                if (folderTypesSelected.Count > 0)
                {
                    // Each string checks one box. Duplicates are harmless, and the order does not
                    // change the final result.
                    foreach (string a in folderTypesSelected)
                    {
                        if (a == "messagefolders")
                        {
                            // "messagefolders" maps to the master box. If its Checked handler is
                            // attached, that cascades to the ten per-folder boxes.
                            chkAllFolders.IsChecked = true;
                        }
                        else if (a == "messagefoldersrecursive")
                        {
                            chkAllMailboxFolders.IsChecked = true;
                        }
                        else if (a == "inbox")
                        {
                            chkAllInbox.IsChecked = true;
                        }
                        else if (a == "drafts")
                        {
                            chkAllDrafts.IsChecked = true;
                        }
                        else if (a == "sentitems")
                        {
                            chkAllSentItems.IsChecked = true;
                        }
                        else if (a == "deleteditems")
                        {
                            chkAllDeletedItems.IsChecked = true;
                        }
                        else if (a == "contacts")
                        {
                            chkAllContacts.IsChecked = true;
                        }
                        else if (a == "tasks")
                        {
                            chkAllTasks.IsChecked = true;
                        }
                        else if (a == "calendar")
                        {
                            chkAllCalendar.IsChecked = true;
                        }
                        else if (a == "journal")
                        {
                            chkAllJournal.IsChecked = true;
                        }
                        else if (a == "custom")
                        {
                            chkAllCustomFolder.IsChecked = true;
                        }
                        else
                        {
                            // Any string not matched above, including unexpected values, checks
                            // Other folders. For example, "notes" ends up here.
                            chkAllOtherFolders.IsChecked = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure partway through leaves the boxes already set checked and logs the
                // exception message.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("Mailbox Folder Selection", "Window_Loaded", ex.Message);
            }
        }
    }
}
