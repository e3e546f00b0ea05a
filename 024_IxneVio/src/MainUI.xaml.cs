/*
 * Rebuilds the main window's favourites lists from saved XML after a module check. ShowAbout calls
 * DisableExpiredModules and then inspects ModulesStatus: when exactly six flags are false it calls
 * ActiveForm and closes this window, otherwise it calls ConfigurationSettings. In both cases it
 * then calls LoadFavourites. LoadFavourites reads one comma-separated tag string from each of two
 * XML files and hands the strings to the fill methods. FillExchangeFavourites finds each named
 * source item, switches its icon to a star and copies it into lstExchgFavourites through the two
 * AddItemTo methods. Every method logs and swallows its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using IxneVio.UserControls;

namespace IxneVio
{
    /// <summary>
    /// Mainwindow interface
    /// </summary>
    public partial class MainUI : System.Windows.Window
    {
        /// <summary>
        /// Function to show About category
        /// </summary>
        public void ShowAbout()
        {
            try
            {
                // Runs before ModulesStatus is read below, so the count sees whatever this call
                // leaves in ModulesStatus.
                DisableExpiredModules();
                // Counts the entries equal to false, and only a count of exactly six takes the
                // close branch; five or seven false flags both go to ConfigurationSettings.
                // Cast<bool> throws if any entry is not a bool, and the catch then skips
                // LoadFavourites.
                if ((this.ModulesStatus.Cast<bool>().Where(eval => eval == false).ToList()).Count == 6)
                {
                    // ActiveForm is called before this window closes, so it runs while the window
                    // still exists.
                    this.ActiveForm();
                    this.Close();
                }
                else
                {
                    this.ConfigurationSettings();
                }
                // Runs after either branch, so favourites are loaded whichever of the two paths
                // was taken.
                this.LoadFavourites();
            }
            catch (Exception Ex)
            {
                // Only Ex.Message is written, so the stack trace is lost, and the method returns
                // normally, so callers cannot tell that anything failed.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainwindow", "btnConfigurationSettings_Click", Ex.Message);
            }
        }

        /// <summary>
        /// function to load Favourites
        /// </summary>
        void LoadFavourites()
        {
            try
            {
                // Both XML paths are built as <folder>\<name>.xml, for example
                // <folder>\SPFavourites.xml and <folder>\ExchgFavourites.xml.
                string FavouritesFolder = GetFavouritesfolder();
                // Stays empty when a file is missing or holds no matching element, and the empty
                // check below then skips filling that list.
                string SPFavourites = string.Empty;
                string ExchgFavourites = string.Empty;
                string SPFavouriteXML = string.Format("{0}\\{1}.xml", FavouritesFolder, "SPFavourites");
                string ExchgFavouriteXML = string.Format("{0}\\{1}.xml", FavouritesFolder, "ExchgFavourites");
                ListBoxItem lbTitledExchgItem;
                ListBoxItem lbTitledSPItem;

                // Items[0] of each favourites list is treated as a title item and hidden while the
                // lists fill. An empty list or a non-ListBoxItem first entry throws here, which
                // aborts the whole load through the catch.
                lbTitledExchgItem = (ListBoxItem)lstExchgFavourites.Items[0];
                lbTitledExchgItem.Visibility = Visibility.Collapsed;
                lbTitledSPItem = (ListBoxItem)lstSharePointFavourites.Items[0];
                lbTitledSPItem.Visibility = Visibility.Collapsed;
                if (System.IO.File.Exists(SPFavouriteXML))
                {
                    // XDocument.Load throws on malformed XML, and the catch then skips the
                    // Exchange file as well, because it is read afterwards.
                    XDocument SpfavouritesXML = XDocument.Load(SPFavouriteXML);
                    // Each pass overwrites SPFavourites, so only the last matching element's
                    // FavouriteTag counts. A matching element without a FavouriteTag child makes
                    // Element return null, and .Value then throws.
                    foreach (XElement addElement in SpfavouritesXML.Descendants("SPFavourites"))
                    {
                        SPFavourites = addElement.Element("FavouriteTag").Value;
                    }
                    // An empty tag string means nothing was saved, so FillSharePointFavourites is
                    // not called at all.
                    if (SPFavourites != "")
                    {
                        FillSharePointFavourites(SPFavourites);
                    }
                }

                if (System.IO.File.Exists(ExchgFavouriteXML))
                {
                    // Same steps as the SharePoint file: the last ExchgFavourites element wins,
                    // and an empty value skips the fill.
                    XDocument ExchgfavouritesXML = XDocument.Load(ExchgFavouriteXML);
                    foreach (XElement addElement in ExchgfavouritesXML.Descendants("ExchgFavourites"))
                    {
                        ExchgFavourites = addElement.Element("FavouriteTag").Value;
                    }
                    if (ExchgFavourites != "")
                    {
                        FillExchangeFavourites(ExchgFavourites);
                    }
                }
                // A count of 1 means only the title item remains, that is, nothing was added. The
                // title is shown again only in that case.
                if (lstExchgFavourites.Items.Count == 1)
                {
                    lbTitledExchgItem.Visibility = Visibility.Visible;
                }
                if (lstSharePointFavourites.Items.Count == 1)
                {
                    lbTitledSPItem.Visibility = Visibility.Visible;
                }
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "LoadFavourites", Ex.Message);
            }
        }

        /// <summary>
        /// Function to fill Exchange Favourites also setting position values in the Exchange Favourites
        /// </summary>
        /// <param name="ExchgFavouriteTag">Exchange Favourite Tag</param>
        private void FillExchangeFavourites(string ExchgFavouriteTag)
        {
            // ExchgFavouriteTag holds comma-separated entries, each split on '|'. Field 0 names
            // the source list and field 2 names the item in it; field 1 is not read here. Example:
            // "mailbox1|a|itemX,lstMailSizeReport|b|itemY" looks for itemX in mailbox1, then for
            // itemY in lstMailSizeReport.
            try
            {
                string[] Exchangtag;
                string[] ExchgTags; ;
                Grid parentGrid;
                Exchangtag = ExchgFavouriteTag.Split(',');
                // The title item is hidden during filling and re-shown at the end only if nothing
                // was added. Like LoadFavourites, this needs at least one item in
                // lstExchgFavourites.
                ListBoxItem lbTitledExchgItem = (ListBoxItem)lstExchgFavourites.Items[0];
                lbTitledExchgItem.Visibility = Visibility.Collapsed;
                System.Windows.Controls.Image senderIMage;
                foreach (var tag in Exchangtag)
                {
                    // An entry with fewer than three fields throws IndexOutOfRangeException when
                    // the filter lambda reads ExchgTags[2]. That happens only if the searched list
                    // has items. The catch then drops this entry and every later entry.
                    ExchgTags = tag.Split('|');
                    // The case label is the name of the list to search. Any unmatched label,
                    // including a misspelt one, falls to the default branch, which searches
                    // lstvwIndividualChartDisplay.
                    switch (ExchgTags[0])
                    {
                        case "mailbox1":
                            // Matches on the item's Name. Each ToList call re-runs the filter, and
                            // only the first match is used if several items share a Name.
                            IEnumerable<ListBoxItem> mailitems = mailbox1.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (mailitems.ToList().Count > 0)
                            {
                                // The item's Content must be a Grid whose Children[0] is the label
                                // AccessText and whose Children[1] is the icon Image. Otherwise
                                // `as` yields null, and the next line or the Add method throws.
                                parentGrid = mailitems.ToList()[0].Content as Grid;
                                senderIMage = parentGrid.Children[1] as System.Windows.Controls.Image;
                                // Swaps the icon to the star image, using a relative URI resolved
                                // against the application's resources, so the source item shows as
                                // a favourite.
                                senderIMage.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToExchgFavourites(parentGrid, mailbox1, mailitems.ToList()[0], senderIMage);
                            }
                            break;
                        // This case and each case after it repeat the mailbox1 steps. Only the
                        // ListBox that is searched and passed on changes.
                        case "ExchangeSecurityReport":
                            IEnumerable<ListBoxItem> exchangesecuritys = ExchangeSecurityReport.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (exchangesecuritys.ToList().Count > 0)
                            {
                                parentGrid = exchangesecuritys.ToList()[0].Content as Grid;
                                senderIMage = parentGrid.Children[1] as System.Windows.Controls.Image;
                                senderIMage.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToExchgFavourites(parentGrid, ExchangeSecurityReport, exchangesecuritys.ToList()[0], senderIMage);
                            }
                            break;
                        case "mailitem1":
                            IEnumerable<ListBoxItem> mailitem = mailitem1.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (mailitem.ToList().Count > 0)
                            {
                                parentGrid = mailitem.ToList()[0].Content as Grid;
                                senderIMage = parentGrid.Children[1] as System.Windows.Controls.Image;
                                senderIMage.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToExchgFavourites(parentGrid, mailitem1, mailitem.ToList()[0], senderIMage);
                            }
                            break;
                        case "groups1":
                            IEnumerable<ListBoxItem> groups = groups1.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (groups.ToList().Count > 0)
                            {
                                parentGrid = groups.ToList()[0].Content as Grid;
                                senderIMage = parentGrid.Children[1] as System.Windows.Controls.Image;
                                senderIMage.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToExchgFavourites(parentGrid, groups1, groups.ToList()[0], senderIMage);
                            }
                            break;
                        case "publicfolders1":
                            IEnumerable<ListBoxItem> PublicFolders = publicfolders1.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (PublicFolders.ToList().Count > 0)
                            {
                                parentGrid = PublicFolders.ToList()[0].Content as Grid;
                                senderIMage = parentGrid.Children[1] as System.Windows.Controls.Image;
                                senderIMage.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToExchgFavourites(parentGrid, publicfolders1, PublicFolders.ToList()[0], senderIMage);
                            }
                            break;
                        case "license1":
                            IEnumerable<ListBoxItem> licenses = license1.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (licenses.ToList().Count > 0)
                            {
                                parentGrid = licenses.ToList()[0].Content as Grid;
                                senderIMage = parentGrid.Children[1] as System.Windows.Controls.Image;
                                senderIMage.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToExchgFavourites(parentGrid, license1, licenses.ToList()[0], senderIMage);
                            }
                            break;
                        case "lstMailVolumeReport":
                            IEnumerable<ListBoxItem> mailVolume = lstMailVolumeReport.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (mailVolume.ToList().Count > 0)
                            {
                                parentGrid = mailVolume.ToList()[0].Content as Grid;
                                senderIMage = parentGrid.Children[1] as System.Windows.Controls.Image;
                                senderIMage.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToExchgFavourites(parentGrid, lstMailVolumeReport, mailVolume.ToList()[0], senderIMage);
                            }
                            break;
                        case "lstMailSizeReport":
                            IEnumerable<ListBoxItem> mailSize = lstMailSizeReport.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (mailSize.ToList().Count > 0)
                            {
                                parentGrid = mailSize.ToList()[0].Content as Grid;
                                senderIMage = parentGrid.Children[1] as System.Windows.Controls.Image;
                                senderIMage.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToExchgFavourites(parentGrid, lstMailSizeReport, mailSize.ToList()[0], senderIMage);
                            }
                            break;
                        case "lstMailAttachmentReports":
                            IEnumerable<ListBoxItem> mailAttachment = lstMailAttachmentReports.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (mailAttachment.ToList().Count > 0)
                            {
                                parentGrid = mailAttachment.ToList()[0].Content as Grid;
                                senderIMage = parentGrid.Children[1] as System.Windows.Controls.Image;
                                senderIMage.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToExchgFavourites(parentGrid, lstMailAttachmentReports, mailAttachment.ToList()[0], senderIMage);
                            }
                            break;
                        case "conversation_reports":
                            IEnumerable<ListBoxItem> conversation = conversation_reports.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (conversation.ToList().Count > 0)
                            {
                                parentGrid = conversation.ToList()[0].Content as Grid;
                                senderIMage = parentGrid.Children[1] as System.Windows.Controls.Image;
                                senderIMage.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToExchgFavourites(parentGrid, conversation_reports, conversation.ToList()[0], senderIMage);
                            }
                            break;
                        case "lstResourceMailbox":
                            IEnumerable<ListBoxItem> resourcedevice = lstResourceMailbox.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (resourcedevice.ToList().Count > 0)
                            {
                                parentGrid = resourcedevice.ToList()[0].Content as Grid;
                                senderIMage = parentGrid.Children[1] as System.Windows.Controls.Image;
                                senderIMage.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToExchgFavourites(parentGrid, lstResourceMailbox, resourcedevice.ToList()[0], senderIMage);
                            }
                            break;
                        case "lstMailGrowthReport":
                            IEnumerable<ListBoxItem> MailGrowth = lstMailGrowthReport.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (MailGrowth.ToList().Count > 0)
                            {
                                parentGrid = MailGrowth.ToList()[0].Content as Grid;
                                senderIMage = parentGrid.Children[1] as System.Windows.Controls.Image;
                                senderIMage.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToExchgFavourites(parentGrid, lstMailGrowthReport, MailGrowth.ToList()[0], senderIMage);
                            }
                            break;
                        default:
                            // The default branch uses AddItemToDashboardFavourites, which treats
                            // an item as a duplicate based on Tag alone, not Tag plus Name.
                            IEnumerable<ListBoxItem> dashboard = lstvwIndividualChartDisplay.Items.Cast<ListBoxItem>().Where(lbItem => lbItem.Name == ExchgTags[2]);
                            if (dashboard.ToList().Count > 0)
                            {
                                Grid grd = dashboard.ToList()[0].Content as Grid;
                                System.Windows.Controls.Image grp = grd.Children[1] as System.Windows.Controls.Image;
                                grp.Source = new BitmapImage(new Uri(@"/Images/star-book.png", UriKind.Relative));
                                AddItemToDashboardFavourites(grd, lstvwIndividualChartDisplay, dashboard.ToList()[0], grp);
                            }
                            break;
                    }
                }
                // Checked again here because this method hides the title item itself and can add
                // nothing when no entry matches.
                if (lstExchgFavourites.Items.Count == 1)
                {
                    lbTitledExchgItem.Visibility = Visibility.Visible;
                }


            }
            catch (Exception Ex)
            {
                // Entries processed before the failure stay in the list with their star icons,
                // because nothing is rolled back.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "FillExchangeFavourites", Ex.Message);
            }
        }


        /// <summary>
        /// Add Item to Dashboard favourites
        /// </summary>
        /// <param name="parentGrid">senderparent</param>
        /// <param name="parentBox">Sender parent listbox</param>
        /// <param name="parentItem">sender listboxitem</param>
        /// <param name="senderIMage">sender image</param>
        private void AddItemToDashboardFavourites(Grid parentGrid, ListBox parentBox, ListBoxItem parentItem, System.Windows.Controls.Image senderIMage)
        {
            // The new favourite is a horizontal StackPanel holding a copy of the source label and
            // a favouriteclose control. The control starts hidden and is placed 10 units to the
            // right of the label.
            try
            {
                favouriteclose favouriteclose = new favouriteclose(this);
                favouriteclose.Visibility = Visibility.Hidden;
                StackPanel stackpanel = new StackPanel();
                stackpanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                System.Windows.Controls.AccessText accesstext = new System.Windows.Controls.AccessText();
                // Children[0] of the source Grid must be an AccessText; a direct cast throws
                // InvalidCastException otherwise. Its font weight, style, family and text are
                // copied, but the width is fixed at 200 with wrapping.
                System.Windows.Controls.AccessText accesstxt = (System.Windows.Controls.AccessText)parentGrid.Children[0];
                accesstext.FontWeight = accesstxt.FontWeight;
                accesstext.TextWrapping = TextWrapping.Wrap;
                accesstext.VerticalAlignment = VerticalAlignment.Center;
                favouriteclose.VerticalAlignment = VerticalAlignment.Center;
                favouriteclose.Margin = new Thickness(10, 0, 0, 0);
                accesstext.FontStyle = accesstxt.FontStyle;
                accesstext.FontFamily = accesstxt.FontFamily;
                accesstext.Width = 200;
                accesstext.Text = accesstxt.Text;
                ListBoxItem newItem = new ListBoxItem();
                // parentBox.Tag must not be null, or ToString throws. A list not tagged
                // "dashboard" gives the Tag "ListName|ListTag". A dashboard list gives
                // "ItemTag|ImageTag", so both the item's Tag and the image's Tag must then be set.
                if (parentBox.Tag.ToString() != "dashboard")
                {
                    newItem.Tag = parentBox.Name + "|" + parentBox.Tag.ToString();
                }
                else
                {
                    newItem.Tag = parentItem.Tag.ToString() + "|" + senderIMage.Tag.ToString();
                }
                // Copying the source Name lets later lookups by Name find the favourite as well as
                // the original.
                newItem.Name = parentItem.Name;
                newItem.MouseEnter += newItem_MouseEnter;
                newItem.MouseLeave += newItem_MouseLeave;
                newItem.Background = System.Windows.Media.Brushes.Transparent;
                stackpanel.Children.Add(accesstext);
                stackpanel.Children.Add(favouriteclose);
                favouriteclose.Visibility = Visibility.Hidden;
                newItem.Content = stackpanel;
                // Added to lstItemCollection before the duplicate check, so it lands there even
                // when the check below keeps it out of lstExchgFavourites.
                lstItemCollection.Add(newItem);
                // Only the Tag string decides duplicates here. Every existing item, including the
                // title item, needs a non-null Tag or the comparison throws.
                if ((lstExchgFavourites.Items.Cast<ListBoxItem>().Where(item => item.Tag.ToString() == newItem.Tag.ToString()).ToList()).Count == 0)
                    lstExchgFavourites.Items.Add(newItem);
            }
            catch (Exception Ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "AddItemToDashboardFavourites", Ex.Message);
            }
        }

        /// <summary>
        /// Add Item to Exchange favourites
        /// </summary>
        /// <param name="parentGrid">senderparent</param>
        /// <param name="parentBox">Sender parent listbox</param>
        /// <param name="parentItem">sender listboxitem</param>
        /// <param name="senderIMage">sender image</param>
        private void AddItemToExchgFavourites(Grid parentGrid, ListBox parentBox, ListBoxItem parentItem, System.Windows.Controls.Image senderIMage)
        {
            // Builds the favourite row the same way as AddItemToDashboardFavourites: label copy,
            // hidden favouriteclose control and hover handlers. It differs only in how the Tag is
            // formed and how duplicates are judged.
            try
            {
                favouriteclose favouriteclose = new favouriteclose(this);
                favouriteclose.Visibility = Visibility.Hidden;
                StackPanel stackpanel = new StackPanel();
                stackpanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
                System.Windows.Controls.AccessText accesstext = new System.Windows.Controls.AccessText();
                System.Windows.Controls.AccessText accesstxt = (System.Windows.Controls.AccessText)parentGrid.Children[0];
                accesstext.FontWeight = accesstxt.FontWeight;
                accesstext.TextWrapping = TextWrapping.Wrap;
                accesstext.VerticalAlignment = VerticalAlignment.Center;
                favouriteclose.VerticalAlignment = VerticalAlignment.Center;
                favouriteclose.Margin = new Thickness(10, 0, 0, 0);
                accesstext.FontStyle = accesstxt.FontStyle;
                accesstext.FontFamily = accesstxt.FontFamily;
                accesstext.Width = 200;
                accesstext.Text = accesstxt.Text;
                ListBoxItem newItem = new ListBoxItem();
                // Three Tag forms. A "response" list gives "ListName|ItemName", a "dashboard" list
                // gives "ItemTag|ImageTag", and any other list gives "ListName|ListTag". For
                // example, a list named mailbox1 whose Tag is "mail" gives "mailbox1|mail" for
                // every item in it.
                if (parentBox.Tag.ToString() != "dashboard" && parentBox.Tag.ToString() != "response")
                {
                    newItem.Tag = parentBox.Name + "|" + parentBox.Tag.ToString();
                }
                else if (parentBox.Tag.ToString() == "response")
                {
                    newItem.Tag = parentBox.Name + "|" + parentItem.Name;
                }
                else
                {
                    newItem.Tag = parentItem.Tag.ToString() + "|" + senderIMage.Tag.ToString();
                }
                // Name is part of the duplicate test below, so two items from one list that share
                // a Tag are still told apart by their Name.
                newItem.Name = parentItem.Name;
                newItem.MouseEnter += newItem_MouseEnter;
                newItem.MouseLeave += newItem_MouseLeave;
                newItem.Background = System.Windows.Media.Brushes.Transparent;
                stackpanel.Children.Add(accesstext);
                stackpanel.Children.Add(favouriteclose);
                favouriteclose.Visibility = Visibility.Hidden;
                newItem.Content = stackpanel;
                // As in the dashboard variant, the item enters lstItemCollection whether or not it
                // is added to the visible list.
                lstItemCollection.Add(newItem);
                // An item is added only if no existing entry has both the same Tag and the same
                // Name. A source list tagged "Exchangemanager" skips this test, so its items are
                // added every time, repeats included.
                if ((lstExchgFavourites.Items.Cast<ListBoxItem>().Where(item => item.Tag.ToString() == newItem.Tag.ToString() && item.Name == newItem.Name).ToList()).Count == 0 || parentBox.Tag.ToString() == "Exchangemanager")
                    lstExchgFavourites.Items.Add(newItem);
            }
            catch (Exception Ex)
            {
                // Failures are only logged, so the source icon may already show the star even
                // though no favourite row was added.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("mainui", "AddItemToExchgFavourites", Ex.Message);
            }
        }

    }
}
