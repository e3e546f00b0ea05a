using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.SharePoint.Client;
using SPOnlineReporter.UserControls;
using CircularProgressBar = MigratePermission.CircularProgressBar;

namespace SPOnlineReporter
{
    /// <summary>
    /// One site or list in SiteListDialogPicker's tree: SiteList the text shown, MyGuid its key in
    /// the selection (the object's id), Taggie its URL, SubSite what it holds once expanded (a
    /// single "Dummy" entry until then).
    /// </summary>
    public class AllSiteData : INotifyPropertyChanged
    {
        private bool isOK;
        public string SiteList { get; set; }
        public string MyGuid { get; set; }
        public string Taggie { get; set; }
        public ObservableCollection<AllSiteData> SubSite { get; } = new ObservableCollection<AllSiteData>();
        public bool IsOK
        {
            get { return isOK; }
            set { isOK = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOK")); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// The picker's tree: the site at the URL given, its sub sites and (unless sites alone are
    /// picked) its lists, read over CSOM with the SharePoint sign-in of the report viewer.
    /// </summary>
    public class AllSiteCollection : ObservableCollection<AllSiteData>
    {
        public Task GetAllSiteOnBoard(Loading loading, TreeView tree, Button ok, ProgressBar progress, Label label, string url, Dictionary<string, string> selection)
        {
            return OnBoard(loading, tree, ok, progress, label, url, selection, true);
        }

        public Task GetSiteAloneOnBoard(Loading loading, TreeView tree, Button ok, ProgressBar progress, Label label, string url, Dictionary<string, string> selection)
        {
            return OnBoard(loading, tree, ok, progress, label, url, selection, false);
        }

        public Task<Dictionary<string, string>> GetAllSiteData(AllSiteData item, CheckBox check, CircularProgressBar progress, bool isDone, Dictionary<string, string> selection)
        {
            return Children(item, check, progress, isDone, selection, true);
        }

        public Task<Dictionary<string, string>> GetSiteData(AllSiteData item, CheckBox check, CircularProgressBar progress, bool isDone, Dictionary<string, string> selection)
        {
            return Children(item, check, progress, isDone, selection, false);
        }

        private async Task OnBoard(Loading loading, TreeView tree, Button ok, ProgressBar progress, Label label, string url, Dictionary<string, string> selection, bool withLists)
        {
            List<AllSiteData> found = new List<AllSiteData>();
            try
            {
                using (ClientContext context = await Connect(url))
                    found.Add(Node(context.Web, selection, false, true));
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("AllSiteCollection", "OnBoard", ex.Message);
            }
            tree.Dispatcher.Invoke(() =>
            {
                foreach (AllSiteData site in found)
                    Add(site);
                tree.ItemsSource = this;
                loading.Visibility = Visibility.Collapsed;
                progress.Visibility = Visibility.Collapsed;
                label.Visibility = Visibility.Collapsed;
                ok.IsEnabled = true;
            });
        }

        /// <summary>Loads what a site holds; the ones ticked with it come back as key and URL.</summary>
        private async Task<Dictionary<string, string>> Children(AllSiteData item, CheckBox check, CircularProgressBar progress, bool isDone, Dictionary<string, string> selection, bool withLists)
        {
            List<AllSiteData> found = new List<AllSiteData>();
            try
            {
                using (ClientContext context = await Connect(item.Taggie))
                {
                    Web web = context.Web;
                    context.Load(web.Webs);
                    context.Load(web.Lists);
                    context.ExecuteQuery();
                    foreach (Web sub in web.Webs)
                        found.Add(Node(sub, selection, isDone, true));
                    if (withLists)
                        foreach (List list in web.Lists.Where(l => !l.Hidden))
                            found.Add(new AllSiteData { SiteList = list.Title, MyGuid = list.Id.ToString(), Taggie = web.Url.TrimEnd('/') + "/" + list.Title, IsOK = isDone || selection.ContainsKey(list.Id.ToString()) });
                }
            }
            catch (System.Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("AllSiteCollection", "Children", ex.Message);
            }
            check.Dispatcher.Invoke(() =>
            {
                foreach (AllSiteData child in found)
                    item.SubSite.Add(child);
                progress.Visibility = Visibility.Collapsed;
                check.IsEnabled = true;
            });
            return isDone ? found.ToDictionary(c => c.MyGuid, c => c.Taggie) : new Dictionary<string, string>();
        }

        private static AllSiteData Node(Web web, Dictionary<string, string> selection, bool isDone, bool expandable)
        {
            web.Context.Load(web);
            web.Context.ExecuteQuery();
            AllSiteData node = new AllSiteData { SiteList = string.IsNullOrEmpty(web.Title) ? web.Url : web.Title, MyGuid = web.Id == System.Guid.Empty ? web.Url : web.Id.ToString(), Taggie = web.Url };
            node.IsOK = isDone || selection.ContainsKey(node.MyGuid);
            if (expandable)
                node.SubSite.Add(new AllSiteData { SiteList = "Dummy" });
            return node;
        }

        private static Task<ClientContext> Connect(string url)
        {
            return MailSuite.Support.Common.GetClientContext(ReportViewer.AuthenticationComboBox, url, ReportViewer.UsernameTextBox, ReportViewer.PasswordTextBox, 3);
        }
    }
}
