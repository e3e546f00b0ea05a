/*
 * Shows a WPF dialog with a tree of SharePoint site items and collects the ones the user checks
 * into dicUserSelection, keyed by MyGuid with Taggie as the value. When the tree loads, the
 * AllSiteCollection in DataContext fills it on a background task. A node whose first child has
 * SiteList "Dummy" is filled in only when it is first expanded. Checkbox clicks add or remove
 * entries for the clicked item, for its loaded children and, when its other siblings allow it, for
 * the item one level up. OK closes with DialogResult true only when the map has an entry. Static
 * helpers get authentication cookies and keep them in static fields that all instances share.
 */
using CircularProgressBar = MigratePermission.CircularProgressBar;
using System;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.Logging;
using System.Threading.Tasks;
using System.Net;
using Pelvera.Office.Application.Xml;
using System.Linq.Expressions;
using System.Windows.Forms;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using System.Xml.Linq;
using MailSuite.Support.Components;
using SPOnlineReporter.UserControls;
using System.Windows.Input;

namespace SPOnlineReporter
{
    public partial class SiteListDialogPicker : Window
    {
        /// <summary>
        /// Static, so both GetAuthenticatedCookies overloads and every dialog instance share these
        /// two fields, and each call overwrites the previous result.
        /// </summary>
        static CookieCollection coll = null;
        static string strCookies = string.Empty;
        /// <summary>
        /// Set by the constructor; the exact value "Sites" selects GetSiteAloneOnBoard and
        /// GetSiteData, and any other value selects GetAllSiteOnBoard and GetAllSiteData.
        /// </summary>
        string strParamName = string.Empty;
        /// <summary>
        /// Passed as the class name in every error log entry this window writes.
        /// </summary>
        string errorclassname = "SitePermissionUsrCtrl";
        SiteLevel siteLevel = new SiteLevel();
        /// <summary>
        /// Stays empty unless the constructor gets a URL that is not empty; it is handed to the
        /// loaders in trvSiteItem_Loaded.
        /// </summary>
        string strSharePointUrl = string.Empty;

        /// <summary>
        /// Public so the caller can read the result after the dialog closes. Adds in this class
        /// only happen when the key is absent, so the first Taggie stored for a MyGuid is kept.
        /// </summary>
        public Dictionary<string, string> dicUserSelection = new Dictionary<string, string>();
        public SiteListDialogPicker(string strVal, string strSharePointUrl, Dictionary<string,string> dicPreviousVal)
        {
            InitializeComponent();
            // Has to run after InitializeComponent, because filterControl exists only from then
            // on; it hosts the siteLevel panel, which SelectOnlyOne enables or disables.
            this.filterControl.Child = siteLevel.IterationPanel;
            strParamName = strVal;
            if (dicPreviousVal != null)
            {
                // A copy is made, so checking and unchecking here never changes the caller's
                // dictionary; after Cancel the caller still has its old selection.
                dicUserSelection = new Dictionary<string, string>(dicPreviousVal);
            }
            
            if (strSharePointUrl != string.Empty)
                this.strSharePointUrl = strSharePointUrl;
        }

        /// <summary>
        /// Shows the ClaimsWebAuth login and passes parentWindow only when it is not null. The
        /// cookie collection and cookie string are saved to the static fields before wa is
        /// disposed, and the returned value is the same object now in coll.
        /// </summary>
        public static CookieCollection GetAuthenticatedCookies(string targetSiteUrl, string loginPageUrl, System.Windows.Forms.Form parentWindow, Boolean isSecondAttempt)
        {
            using (var wa = new ClaimsWebAuth(targetSiteUrl, loginPageUrl))
            {
                if (parentWindow == null)
                    coll = wa.Show(isSecondAttempt);
                else
                    coll = wa.Show(parentWindow, isSecondAttempt);
                strCookies = wa.CookieString;
            }
            return coll;
        }

        /// <summary>
        /// Like the overload above, but the cookies come from ExtractAuthCookiesFromUrl on a
        /// parameterless ClaimsWebAuth instead of from Show.
        /// </summary>
        public static CookieCollection GetAuthenticatedCookies(string url)
        {
            using (var wa = new ClaimsWebAuth())
            {
                coll = wa.ExtractAuthCookiesFromUrl(url);
                strCookies = wa.CookieString;
            }
            return coll;
        }

        

        #region Events

        /// <summary>
        /// TreeViewItem.Expanded is a bubbling routed event, so OriginalSource is the item that was
        /// actually expanded, even when it sits deep under the item that owns this handler.
        /// </summary>
        private void trvSiteItem_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                TreeViewItem tviSiteItem = (TreeViewItem)e.OriginalSource;

                AllSiteCollection siteAllColl = this.DataContext as AllSiteCollection;

                AllSiteData sItem = tviSiteItem.Header as AllSiteData;

                CheckBox chkTemp = FindVisualChild<CheckBox>(tviSiteItem);

                // The checkbox state at the moment of expansion is passed to the loader along with
                // the checkbox and spinner.
                bool isDone = chkTemp.IsChecked ?? false;

                // A first child with SiteList "Dummy" marks a node that has not been loaded yet.
                // Clearing SubSite removes that child, so a later expansion takes the else branch
                // and only makes the checkbox visible.
                if (sItem.SubSite[0].SiteList == "Dummy")
                {
                    chkTemp.IsEnabled = false;

                    var circProgress = FindVisualChild<CircularProgressBar>(tviSiteItem);
                    circProgress.Visibility = Visibility.Visible;

                    sItem.SubSite.Clear();

                    if (strParamName != "Sites")
                    {
                        // Loading runs on the thread pool, and the handler returns at once. The
                        // returned entries are merged into dicUserSelection from that task, and
                        // the task also receives dicUserSelection itself.
                        Task.Run(async () =>
                        {
                            var dicVal = await siteAllColl.GetAllSiteData(sItem, chkTemp, circProgress, isDone, dicUserSelection);
                            foreach (KeyValuePair<string, string> t in dicVal)
                            {
                                // Add is guarded by ContainsKey as in the "Sites" branch, so a key
                                // already present in dicUserSelection is kept as it is.
                                if (!dicUserSelection.ContainsKey(t.Key))
                                {
                                    dicUserSelection.Add(t.Key, t.Value);
                                }
                            }
                        });

                    }
                    else
                    {
                        Task.Run(async () =>
                        {
                            var dicVal = await siteAllColl.GetSiteData(sItem, chkTemp, circProgress, isDone, dicUserSelection);
                            foreach (KeyValuePair<string, string> t in dicVal)
                            {
                                if (!dicUserSelection.ContainsKey(t.Key))
                                {
                                    dicUserSelection.Add(t.Key, t.Value);
                                }
                            }
                        });
                    }
                }
                else
                {
                    // The node is already loaded, so nothing is fetched and the checkbox is only
                    // shown.
                    chkTemp.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. Exceptions thrown inside the Task.Run bodies happen
                // after this method returns, so this catch does not see them.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(errorclassname, "trvSiteItem_Expanded", ex.Message);
            }
        }

        /// <summary>
        /// Starts filling the whole tree in the background, passing the loading indicator, tree, OK
        /// button, progress bar and label for the loader to work with, plus the URL and the current
        /// selection.
        /// </summary>
        private void trvSiteItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AllSiteCollection siteAllColl = this.DataContext as AllSiteCollection;

                if (strParamName != "Sites")
                {
                    Task.Run(() => siteAllColl.GetAllSiteOnBoard(this.loading, this.trvSiteItem, this.Btn_Ok, this.progBar, this.label1, strSharePointUrl, dicUserSelection));
                }
                else
                    Task.Run(() => siteAllColl.GetSiteAloneOnBoard(this.loading, this.trvSiteItem, this.Btn_Ok, this.progBar, this.label1,strSharePointUrl,dicUserSelection));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(errorclassname, "trvSiteItem_Loaded", ex.Message);
            }
        }

        /// <summary>
        /// Although named for Checked, this handler is the one attached to Click in CheckBox_Click.
        /// When Click fires, IsChecked already holds the new state, and CheckBox_Click branches on
        /// that value.
        /// </summary>
        void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox chkTemp = (System.Windows.Controls.CheckBox)sender;
            CheckBox_Click(chkTemp);
        }

        void CheckBox_Click(System.Windows.Controls.CheckBox chkTemp)
        {
            #region Checked
            if (chkTemp.IsChecked == true)
            {
                try
                {
                    // The nearest TreeViewItem above the checkbox is the item whose header holds
                    // it; a non-zero Items count means that node has children.
                    TreeViewItem trvParentItem = FindVisualParent<TreeViewItem>(chkTemp);

                    if (trvParentItem.Items.Count != 0)
                    {
                        if (trvParentItem.IsExpanded)
                        {
                            // CheckBox_Checked is detached from this checkbox while the child
                            // flags are set and then attached again.
                            chkTemp.Click -= new RoutedEventHandler(CheckBox_Checked);

                            // Expanded parent: each child is marked IsOK and added, then the
                            // parent itself is added. For example, expanded P with children A and
                            // B adds A, B and P.
                            foreach (AllSiteData chld in trvParentItem.Items)
                            {
                                // having all sub sites as true
                                string strTemp = string.Empty;
                                chld.IsOK = true;

                                if (!(dicUserSelection.TryGetValue(chld.MyGuid, out strTemp)))
                                {
                                    dicUserSelection.Add(chld.MyGuid, chld.Taggie);
                                }
                            }
                            chkTemp.Click += new RoutedEventHandler(CheckBox_Checked);

                            //adding parent

                            string chldTag = string.Empty;
                            var prnt = trvParentItem.Header as AllSiteData;
                            if (!(dicUserSelection.TryGetValue(prnt.MyGuid, out chldTag)))
                            {
                                dicUserSelection.Add(prnt.MyGuid, prnt.Taggie);
                            }
                        }
                        else
                        {

                            // adding child element

                            var curTag = chkTemp.DataContext as AllSiteData;
                            // Collapsed node with children: only this item is marked IsOK and
                            // added, and then the level above is checked as in the leaf branch.
                            string strTemp = string.Empty;

                            curTag.IsOK = true;

                            if (!(dicUserSelection.TryGetValue(curTag.MyGuid, out strTemp)))
                            {
                                dicUserSelection.Add(curTag.MyGuid, curTag.Taggie);
                            }


                            // performing check on first level clicking

                            bool isOk = true;

                            // The next TreeViewItem up, whose Items are the siblings of the
                            // clicked item.
                            TreeViewItem trvFirstLevelPic = FindVisualParent<TreeViewItem>(trvParentItem);

                            if ((trvFirstLevelPic != null && trvFirstLevelPic.Items.Count != 0))
                            {
                                // Looks for a sibling that is not IsOK and whose SiteList differs
                                // from the clicked item's. For example, if A and B are IsOK and C
                                // is clicked, no such sibling exists, isOk stays true, and the box
                                // one level up is checked and its MyGuid added.
                                foreach (AllSiteData chld in trvFirstLevelPic.Items)
                                {
                                    if (!chld.IsOK && chld.SiteList != (chkTemp.DataContext as AllSiteData).SiteList)
                                    {
                                        isOk = chld.IsOK;
                                        break;
                                    }
                                }


                                if (isOk)
                                {
                                    CheckBox chkLevel = FindVisualChild<CheckBox>(trvFirstLevelPic);
                                    // Setting IsChecked in code raises Checked, not Click, so this
                                    // assignment does not call CheckBox_Checked again.
                                    chkTemp.Click -= new RoutedEventHandler(CheckBox_Checked);
                                    chkLevel.IsChecked = true;
                                    chkTemp.Click += new RoutedEventHandler(CheckBox_Checked);

                                    var dt = chkLevel.DataContext as AllSiteData;

                                    string strVal = string.Empty;

                                    if (!(dicUserSelection.TryGetValue(dt.MyGuid, out strVal)))
                                    {
                                        dicUserSelection.Add(dt.MyGuid, dt.Taggie);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // performing check on first level clicking

                        bool isOk = true;

                        // Leaf item: it is added, and then the same sibling scan decides whether
                        // the box one level up becomes checked.
                        TreeViewItem trvFirstLevelPic = FindVisualParent<TreeViewItem>(trvParentItem);

                        var chkVal = chkTemp.DataContext as AllSiteData;

                        string strTemp = string.Empty;

                        if (!(dicUserSelection.TryGetValue(chkVal.MyGuid, out strTemp)))
                        {
                            dicUserSelection.Add(chkVal.MyGuid, chkVal.Taggie);
                        }

                        if (trvFirstLevelPic != null && trvFirstLevelPic.Items.Count != 0)
                        {
                            foreach (AllSiteData chld in trvFirstLevelPic.Items)
                            {
                                if (!chld.IsOK && chld.SiteList != (chkTemp.DataContext as AllSiteData).SiteList)
                                {
                                    isOk = chld.IsOK;
                                    break;
                                }
                            }

                            if (isOk)
                            {
                                CheckBox chkLevel = FindVisualChild<CheckBox>(trvFirstLevelPic);
                                chkTemp.Click -= new RoutedEventHandler(CheckBox_Checked);
                                chkLevel.IsChecked = true;
                                chkTemp.Click += new RoutedEventHandler(CheckBox_Checked);

                                var dt = chkLevel.DataContext as AllSiteData;

                                string strVal = string.Empty;

                                if (!(dicUserSelection.TryGetValue(dt.MyGuid, out strVal)))
                                {
                                    dicUserSelection.Add(dt.MyGuid, dt.Taggie);
                                }
                            }
                        }
                    }

                    // Refreshing the parent's Items regenerates its view, so the changed IsOK
                    // values are read again by the items.
                    trvParentItem.Items.Refresh();
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(errorclassname, "CheckBox_Checked", ex.Message);
                }
            }
            #endregion
            #region UnChecked
            else
            {
                try
                {
                    // Unchecked: the clicked item and its loaded children are removed, and then
                    // the box one level up may be cleared.
                    TreeViewItem childItem = FindVisualParent<TreeViewItem>(chkTemp);

                    if (childItem.Items.Count != 0)
                    {
                        chkTemp.Click -= new RoutedEventHandler(CheckBox_Checked);

                        foreach (AllSiteData chld in childItem.Items)
                        {
                            // Dummy placeholders are skipped so only loaded children are cleared.
                            // Dictionary.Remove on a missing key returns false and does not throw.
                            if (chld.SiteList != "Dummy")
                            {
                                chld.IsOK = false;
                                dicUserSelection.Remove(chld.MyGuid);
                            }
                        }
                        chkTemp.Click += new RoutedEventHandler(CheckBox_Checked);

                        // for int control code
                        bool isOk = true;

                        TreeViewItem trvFirstLevelPic = FindVisualParent<TreeViewItem>(childItem);

                        var chVal = chkTemp.DataContext as AllSiteData;

                        // The clicked item's own entry is removed whether or not it has children.
                        dicUserSelection.Remove(chVal.MyGuid);

                        if (trvFirstLevelPic != null && trvFirstLevelPic.Items.Count != 0)
                        {
                            foreach (AllSiteData chld in trvFirstLevelPic.Items)
                            {
                                // Same sibling scan as in the checked branch. If every other
                                // sibling with a different SiteList is IsOK, isOk stays true, the
                                // box one level up is unchecked and its entry is removed.
                                if (!chld.IsOK && chld.SiteList != (chkTemp.DataContext as AllSiteData).SiteList)
                                {
                                    isOk = chld.IsOK;
                                    break;
                                }
                            }

                            if (isOk)
                            {
                                CheckBox chkLevel = FindVisualChild<CheckBox>(trvFirstLevelPic);
                                // Here the handler is detached from chkLevel, the box being
                                // changed, not from chkTemp.
                                chkLevel.Click -= new RoutedEventHandler(CheckBox_Checked);
                                chkLevel.IsChecked = false;
                                chkLevel.Click += new RoutedEventHandler(CheckBox_Checked);

                                var ck = chkLevel.DataContext as AllSiteData;
                                string strach = string.Empty;

                                if (dicUserSelection.TryGetValue(ck.MyGuid, out strach))
                                {
                                    dicUserSelection.Remove(ck.MyGuid);
                                }
                            }
                        }
                    }
                    else
                    {
                        // for int control code
                        bool isOk = true;

                        // Leaf item: there are no children to clear, so only the item and possibly
                        // the level above change. Unlike the branch above, trvFirstLevelPic is
                        // used without a null test, so a null ends in the catch below.
                        TreeViewItem trvFirstLevelPic = FindVisualParent<TreeViewItem>(childItem);

                        var chVal = chkTemp.DataContext as AllSiteData;

                        dicUserSelection.Remove(chVal.MyGuid);

                        foreach (AllSiteData chld in trvFirstLevelPic.Items)
                        {
                            if (!chld.IsOK && chld.SiteList != (chkTemp.DataContext as AllSiteData).SiteList)
                            {
                                isOk = chld.IsOK;
                                break;
                            }
                        }

                        if (isOk)
                        {
                            CheckBox chkLevel = FindVisualChild<CheckBox>(trvFirstLevelPic);
                            chkLevel.Click -= new RoutedEventHandler(CheckBox_Checked);
                            chkLevel.IsChecked = false;
                            chkLevel.Click += new RoutedEventHandler(CheckBox_Checked);

                            var ck = chkLevel.DataContext as AllSiteData;
                            string strach = string.Empty;

                            if (dicUserSelection.TryGetValue(ck.MyGuid, out strach))
                            {
                                dicUserSelection.Remove(ck.MyGuid);
                            }
                        }
                    }
                    childItem.Items.Refresh();
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(errorclassname, "CheckBox_Unchecked", ex.Message);
                }
            }
            #endregion
        }

        /// <summary>
        /// Hides the loading indicators and sets DialogResult to false before closing, so the
        /// caller sees a cancelled dialog and the selection is left for the caller to ignore.
        /// </summary>
        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.loading.Visibility = System.Windows.Visibility.Collapsed;
            this.label1.Visibility = System.Windows.Visibility.Collapsed;
            this.progBar.Visibility = System.Windows.Visibility.Collapsed;
            this.progBar.IsIndeterminate = false;
            DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// The dialog closes with DialogResult true only when at least one entry is selected.
        /// Otherwise a Windows Forms message box is shown and the dialog stays open.
        /// </summary>
        private void Btn_Ok_Click(object sender, RoutedEventArgs e)
        {
            if (dicUserSelection.Count!=0)
            {
                this.label1.Visibility = System.Windows.Visibility.Collapsed;
                this.progBar.Visibility = System.Windows.Visibility.Collapsed;
                this.progBar.IsIndeterminate = false;
                DialogResult = true;
                this.Close();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Please select atleast one site/list.", "Information", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }
        #endregion
        /// <summary>
        /// Marks the routed event handled so handlers further along the route skip it unless they
        /// were registered for handled events.
        /// </summary>
        private void OnThumbnailMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first descendant of type T in visual-tree
        /// order, or null if there is none. The while loop runs only once because of the break.
        /// Called on a TreeViewItem, it returns the first CheckBox met, which is the one in that
        /// item's own header when the header comes first.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            while (true)
            {

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                        return (T)child;

                    else
                    {
                        T childItem = FindVisualChild<T>(child);
                        if (childItem != null) return childItem;
                    }
                }
                break;
            }

            return null;
        }

        /// <summary>
        /// Walks up from sender and returns the nearest ancestor of type T, never sender itself. It
        /// returns null once it passes the root, because GetParent then yields null and the first
        /// check stops the recursion.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject sender)
                                                   where T : DependencyObject
        {
            if (sender == null)
                return null;
            if (VisualTreeHelper.GetParent(sender) is T)
                return VisualTreeHelper.GetParent(sender) as T;
            return FindVisualParent<T>(VisualTreeHelper.GetParent(sender));
        }

        /// <summary>
        /// The filter panel is enabled only when chkOnlyOne is checked; unchecked and indeterminate
        /// (null) both disable it.
        /// </summary>
        private void SelectOnlyOne(object sender, RoutedEventArgs e)
        {
            if (this.chkOnlyOne.IsChecked == true)
            {
                filterControl.IsEnabled = true;
            }
            else
            {
                filterControl.IsEnabled = false;
            }
        }
    }
}
