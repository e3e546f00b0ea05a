using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// Picks the tenant's sites ("Sites") or lists ("Lists", "ListItems") that MainUI's external
    /// sharing reports check. The sites come from the SharePoint admin site of the settings; a list
    /// is kept as "&lt;site URL&gt;|&lt;list title&gt;". OK leaves those checked in dicUserSelection
    /// (key to title); Cancel sets strDlgReslt, so the caller opens nothing.
    /// </summary>
    public class SiteListPicker : Window
    {
        public Label lblHeader = new Label { FontWeight = FontWeights.Bold };
        public Label lblHeaderMessage = new Label();
        public Dictionary<string, string> dicUserSelection = new Dictionary<string, string>();
        public string strDlgReslt = string.Empty;
        private readonly ListBox lstItems = new ListBox { Height = 300 };

        public SiteListPicker(string PickerType)
        {
            Title = PickerType == "Sites" ? "Select Sites" : "Select Lists";
            lblHeader.Content = Title;
            Width = 520;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Button ok = new Button { Content = "OK", Width = 80, Margin = new Thickness(4), IsDefault = true };
            Button cancel = new Button { Content = "Cancel", Width = 80, Margin = new Thickness(4), IsCancel = true };
            ok.Click += (sender, e) =>
            {
                foreach (CheckBox item in lstItems.Items.OfType<CheckBox>().Where(c => c.IsChecked == true))
                {
                    dicUserSelection[(string)item.Tag] = item.Content.ToString();
                }
                if (dicUserSelection.Count == 0)
                {
                    MessageBox.Show("Select at least one item to proceed.", Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                DialogResult = true;
            };
            cancel.Click += (sender, e) => strDlgReslt = "Cancel";
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(lblHeader);
            panel.Children.Add(lblHeaderMessage);
            panel.Children.Add(lstItems);
            panel.Children.Add(buttons);
            Content = panel;
            LoadItems(PickerType != "Sites");
        }

        private void LoadItems(bool lists)
        {
            try
            {
                foreach (SiteProperties site in SharePointSites.Sites())
                {
                    if (!lists)
                    {
                        lstItems.Items.Add(new CheckBox { Content = site.Title + " (" + site.Url + ")", Tag = site.Url });
                        continue;
                    }
                    using (ClientContext context = SharePointSites.Context(site.Url))
                    {
                        ListCollection siteLists = context.Web.Lists;
                        context.Load(siteLists);
                        context.ExecuteQuery();
                        foreach (List list in siteLists.Where(l => !l.Hidden))
                        {
                            lstItems.Items.Add(new CheckBox { Content = list.Title + " (" + site.Url + ")", Tag = site.Url + "|" + list.Title });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("SiteListPicker", "LoadItems", ex.Message);
            }
        }
    }

    /// <summary>The tenant's sites and their contexts, through the SharePoint admin site of the settings.</summary>
    internal static class SharePointSites
    {
        /// <summary>A site's context with the account and authentication of the settings.</summary>
        public static ClientContext Context(string url)
        {
            return Common.GetClientContext(Valuestore.ODAuthindex, url, Valuestore.UserName, Valuestore.Password).Result;
        }

        public static List<SiteProperties> Sites()
        {
            using (ClientContext admin = Context(Valuestore.PersonalURL))
            {
                SPOSitePropertiesEnumerable sites = new Tenant(admin).GetSiteProperties(0, true);
                admin.Load(sites);
                admin.ExecuteQuery();
                return sites.ToList();
            }
        }

        /// <summary>A guest of the tenant: its login names the #ext# account or the sharing-by-mail guest.</summary>
        public static bool IsExternal(Principal principal)
        {
            string login = principal.LoginName ?? string.Empty;
            return login.IndexOf("#ext#", StringComparison.OrdinalIgnoreCase) >= 0 || login.IndexOf("urn:spo:guest", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
