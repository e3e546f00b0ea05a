/*
 * Restores a recipient picker's saved selections and filters, and loads its recipient list either
 * from a directory service or from a local cache table. LoadExistingRecipients rebuilds the list
 * view from its own items and marks those whose address is a key of UserSelectionColl. It then
 * passes the saved date, time, subject and body settings to LoadDateFilterCriteria and
 * LoadSelectedSearchFilterCriteria. GenerateData is called from the DoWork handler. When DT has no
 * rows, it fetches recipients chosen by Reports through an Exchange remote PowerShell runspace or
 * Microsoft Graph, writes them into the cache table over SQL Server, OLE DB or SQLite, and reloads
 * DT. It then filters DT by SelectedListBoxItem into the list view, and the completed handler
 * finally calls ResetListBoxItems.
 */
using ListviewCol = IxneVio.ListviewCol;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Logging = Pelvera.Office.Application.Logging;

namespace Mail_Analytics
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region method
        /// <summary>
        /// Rebuilds the list view so that recipients chosen earlier appear checked, fills
        /// UserCollection with them, and restores the saved mailbox options and search filters. Any
        /// exception is logged, and every step after the failing one is skipped.
        /// </summary>
        private void LoadExistingRecipients()
        {
            try
            {
                // coll receives fresh copies of the rows, and the selected count below is taken
                // from it. When UserSelectionColl is null, coll stays empty, the view keeps its
                // old source, and the label reads "0 selected of N."
                List<ListviewCol> coll = new List<ListviewCol>();
                // UserCollection is replaced on every call, so it holds only the matches from this
                // pass. Dictionary.Add throws on a duplicate address, which jumps to the catch and
                // leaves the filters unrestored.
                UserCollection = new Dictionary<string, string[]>();
                if (UserSelectionColl != null)
                {
                    // Each row is copied with Tag set to its e-mail address and MBColor reset to
                    // "No". The old MBItem flag is not carried over; it is recomputed from
                    // UserSelectionColl.
                    foreach (var itemchecked in (from i in lvwSelectedUsers.Items.Cast<ListviewCol>() select i).ToList<ListviewCol>())
                    {
                        ListviewCol item = new ListviewCol { Tag = itemchecked.MBEmailAddress, MBName = itemchecked.MBName, MBEmailAddress = itemchecked.MBEmailAddress, MBDistingName = itemchecked.MBDistingName, MBAlias = itemchecked.MBAlias, MBIdentity = itemchecked.MBIdentity, MBType = itemchecked.MBType, MBColor = "No" };
                        if ((from s in UserSelectionColl.Cast<KeyValuePair<string, string[]>>() where s.Key == itemchecked.MBEmailAddress select s).ToList<KeyValuePair<string, string[]>>().Count > 0)
                        {
                            UserCollection.Add(itemchecked.MBEmailAddress, new string[] { itemchecked.MBName, itemchecked.MBDistingName, itemchecked.MBAlias, itemchecked.MBIdentity });
                            item.MBItem = true;
                        }
                        else
                        {
                            item.MBItem = false;
                        }
                        coll.Add(item);
                    }

                    // The view is bound to a LINQ query over coll ordered by MBName, so the rows
                    // appear sorted by display name whatever their earlier order.
                    lvwSelectedUsers.ItemsSource = from item in coll orderby item.MBName select item;
                }

                // The checkbox is set in both directions from the stored value, so a change the
                // user made before this call is overwritten.
                if (Valuestore.UseSameMailbox == true)
                {
                    chkUseSameMailbox.IsChecked = true;
                }
                else
                {
                    chkUseSameMailbox.IsChecked = false;
                }

                // The count comes from coll, not from the view. For example, 5 rows of which 2
                // addresses are keys of UserSelectionColl give the label "2 selected of 5."
                var credChecked = (from item in coll.Cast<ListviewCol>() where item.MBItem == true select item);

                int count = 0;
                count = credChecked.ToList<ListviewCol>().Count;

                lblRowCount.Visibility = System.Windows.Visibility.Visible;
                lblRowCount.Content = string.Format("{0} selected of {1}.", count, lvwSelectedUsers.Items.Count);

                // lstSelectedMailbox holds option tags chosen earlier, and each checkbox's Tag
                // text is looked up in it. Boxes are only ever set to checked here, so a box that
                // was already checked stays checked even when its tag is absent.
                if (lstSelectedMailbox.Count > 0)
                {
                    if (lstSelectedMailbox.Contains(chkIncludeDeletedItems.Tag.ToString()))
                    {
                        chkIncludeDeletedItems.IsChecked = true;
                    }

                    if (lstSelectedMailbox.Contains(chkAllMessageFolders.Tag.ToString()))
                    {
                        chkAllMessageFolders.IsChecked = true;
                    }
                }

                // These calls are the last steps, so they run only when nothing above has thrown.
                LoadDateFilterCriteria(strSelectedDateRange, strSelectedDateValue, strSelectedTimeValue);
                LoadSelectedSearchFilterCriteria(lstSelectedSubject, cmbSubject, txtSubject);
                LoadSelectedSearchFilterCriteria(lstSelectedBody, cmbBodyKeyword, txtBodyKeyword);
            }
            catch (Exception ex)
            {
                // The error is logged under "recipientpickerdialog" and then swallowed; controls
                // changed before the failure keep their new values.
                Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerdialog", "LoadExistingRecipients", ex.Message);
            }
        }
        /// <summary>
        /// Maps saved text for the date range and the summarize period onto fixed combo box indices
        /// and date pickers. The index numbers must stay in step with the item order of
        /// cmbDateRange and cmbSummarizedBy.
        /// </summary>
        private void LoadDateFilterCriteria(string SelectedDateRange, string SelectedDateValue, string SelectedTimeValue)
        {
            try
            {

                // A null SelectedDateRange throws here, and the empty catch leaves every date and
                // time control unchanged. Text that matches no case leaves cmbDateRange at its current
                // index.
                switch (SelectedDateRange.ToLower())
                {
                    case "last 7 days":
                    case "in the last 7 days":
                        cmbDateRange.SelectedIndex = 0;
                        break;
                    case "today":
                        cmbDateRange.SelectedIndex = 1;
                        break;
                    case "yesterday":
                        cmbDateRange.SelectedIndex = 2;
                        break;
                    case "last week":
                        cmbDateRange.SelectedIndex = 3;
                        break;
                    case "this week":
                        cmbDateRange.SelectedIndex = 4;
                        break;
                    case "last month":
                        cmbDateRange.SelectedIndex = 5;
                        break;
                    case "this month":
                        cmbDateRange.SelectedIndex = 6;
                        break;
                    // The single-date cases parse SelectedDateValue with DateTime.Parse under the
                    // current culture. A parse failure reaches the empty catch after the combo
                    // index is already set, and the time settings below are then skipped.
                    case "on":
                        cmbDateRange.SelectedIndex = 7;
                        dtpFrom.SelectedDate = DateTime.Parse(SelectedDateValue);
                        break;
                    case "on or after":
                        cmbDateRange.SelectedIndex = 8;
                        dtpFrom.SelectedDate = DateTime.Parse(SelectedDateValue);
                        break;
                    case "on or before":
                        cmbDateRange.SelectedIndex = 9;
                        dtpFrom.SelectedDate = DateTime.Parse(SelectedDateValue);
                        break;
                    // The date value is split on the literal text "to" with empty pieces removed,
                    // so "A to B" gives "A " and " B", and Parse accepts the surrounding spaces.
                    // Only the first two pieces are used, and fewer than two throws into the empty
                    // catch.
                    case "between":
                        cmbDateRange.SelectedIndex = 10;
                        string[] arr = SelectedDateValue.Split(new string[] { "to" }, StringSplitOptions.RemoveEmptyEntries);
                        dtpFrom.SelectedDate = DateTime.Parse(arr[0]);
                        dtpTo.SelectedDate = DateTime.Parse(arr[1]);
                        break;
                }

                // A null or empty time value leaves the summarize controls exactly as they were;
                // only non-empty text changes them.
                if (!string.IsNullOrEmpty(SelectedTimeValue))
                {
                    chkSummarize.IsChecked = true;
                    cmbSummarizedBy.IsEnabled = true;
                    switch (SelectedTimeValue.ToLower())
                    {
                        case "hour of day":
                            cmbSummarizedBy.SelectedIndex = 0;
                            break;
                        case "day of week":
                            cmbSummarizedBy.SelectedIndex = 1;
                            break;
                        case "day":
                            cmbSummarizedBy.SelectedIndex = 2;
                            break;
                        case "week":
                            cmbSummarizedBy.SelectedIndex = 3;
                            break;
                        // Unrecognised text undoes the enabling done above: the box is unchecked,
                        // the combo is disabled, and its index is reset to 0.
                        default:
                            chkSummarize.IsChecked = false;
                            cmbSummarizedBy.IsEnabled = false;
                            cmbSummarizedBy.SelectedIndex = 0;
                            break;
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Applies saved "condition:value" strings to one combo box and text box pair; it is called
        /// once for the subject controls and once for the body controls. Every non-empty entry
        /// overwrites the same two controls, so only the last one stays visible.
        /// </summary>
        private void LoadSelectedSearchFilterCriteria(List<string> AdvancedFilterCondition, System.Windows.Controls.ComboBox cbObj, System.Windows.Controls.TextBox subjObj)
        {
            try
            {
                foreach (string strCondition in AdvancedFilterCondition)
                {
                    if (!string.IsNullOrEmpty(strCondition))
                    {
                        // Only the first two pieces of the split on ':' are read, so text after a
                        // second colon is not used. An entry without a colon throws, and that is
                        // logged and ends the loop with the remaining entries unapplied.
                        string[] arrCondition = strCondition.Split(':');
                        string SearchCondition = arrCondition[0].Trim().ToLower();
                        // Both parts are trimmed and lower-cased, so the text box shows the saved
                        // value in lower case whatever its original casing.
                        string SearchValue = arrCondition[1].Trim().ToLower();
                        switch (SearchCondition.ToLower())
                        {
                            case "all of these words":
                                cbObj.SelectedIndex = 0;
                                break;
                            case "any of these words":
                                cbObj.SelectedIndex = 1;
                                break;
                            case "the exact phrase":
                                cbObj.SelectedIndex = 2;
                                break;
                            case "none of these words":
                                cbObj.SelectedIndex = 3;
                                break;
                            // An unknown condition selects index 0, the same item as "all of these
                            // words".
                            default:
                                cbObj.SelectedIndex = 0;
                                break;
                        }
                        subjObj.Text = SearchValue;
                    }
                }
            }
            catch (Exception ex)
            {
                // A null list also ends up here as a logged exception, with both controls left
                // unchanged.
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadSelectedSearchFilterCriteria()", ex.Message);
            }
        }

        /// <summary>
        /// Controls are reached only through Dispatcher.Invoke, which lets this method run from the
        /// worker's DoWork handler. The fetch and cache write happen only when DT is empty, and the
        /// list view is always rebuilt from DT.
        /// </summary>
        private void GenerateData()
        {
            try
            {
                // The service is queried only when the cached table DT has no rows. Otherwise the
                // list below is rebuilt from the cache alone, and no runspace or Graph call is
                // made.
                if (DT.Rows.Count == 0)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        pbStatus.Visibility = System.Windows.Visibility.Visible;
                        pbStatus.IsIndeterminate = true;
                        lblStatus.Visibility = System.Windows.Visibility.Visible;
                        // Status text is set only for Reports 0, 2 and 4. Any other value shows
                        // the progress bar and leaves the label with its earlier content.
                        if (Reports == 0)
                        {
                            lblStatus.Content = "Loading mailboxes...";
                        }
                        else if (Reports == 2)
                        {
                            lblStatus.Content = "Loading groups...";
                        }
                        else if (Reports == 4)
                        {
                            lblStatus.Content = "Loading public folders...";
                        }
                    }));

                    // dtmbx is a staging table: every fetch branch fills it with the same ten
                    // columns, and it is then copied into the cache table.
                    System.Data.DataTable dtmbx = new System.Data.DataTable();

                    PSCredential credObject = null;
                    Runspace myFormsRunSpace = null;
                    DateTime oDate = DateTime.Now;

                    List<Microsoft.Graph.Group> colGroup = new List<Microsoft.Graph.Group>();
                    List<MailSuite.Support.GraphProperties.PropertyBag> colGroup1 = new List<MailSuite.Support.GraphProperties.PropertyBag>(); ;
                    MailSuite.Support.GraphProperties.RootObject pjUsersList = new MailSuite.Support.GraphProperties.RootObject();

                    // PSCredential takes a SecureString, so the password is copied into one
                    // character by character.
                    var securePassword = new SecureString();
                    foreach (char c in this.Password)
                        securePassword.AppendChar(c);
                    credObject = new System.Management.Automation.PSCredential(this.UserName, securePassword);
                    // The connection info is built on every path, but only the non-MFA branch
                    // passes it to OpenRunspace.
                    WSManConnectionInfo connectionInfo = new WSManConnectionInfo(new Uri("https://outlook.office365.com/powershell-liveid/"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credObject);
                    // Without MFA, a new runspace is opened on each call and closed in the finally
                    // block. With MFA, the runspace is kept in Valuestore.RegularRunspace and
                    // reused across calls, which is why the finally block leaves it open.
                    if (Valuestore.UseMFA == false)
                    {
                        Common.OpenRunspace(Valuestore.UserName, Valuestore.Password, Valuestore.Url, out myFormsRunSpace, connectionInfo);
                        // This code sits outside the inner try. An exception here is logged by the
                        // outermost catch and skips the finally cleanup and the list rebuild.
                        if (myFormsRunSpace.RunspaceStateInfo.State == RunspaceState.Broken)
                            myFormsRunSpace.Open();
                    }
                    else
                    {
                        string adminUpn = string.Empty;
                        if (Valuestore.RegularRunspace == null)
                        {
                            Common.ConnectToMFA(ref adminUpn, out myFormsRunSpace);
                            Valuestore.RegularRunspace = myFormsRunSpace;
                        }
                        else
                        {
                            myFormsRunSpace = Valuestore.RegularRunspace;
                            if (myFormsRunSpace.RunspaceStateInfo.State == RunspaceState.Broken || myFormsRunSpace.RunspaceStateInfo.State == RunspaceState.Closed)
                            {
                                // A broken or closed runspace cannot be reopened, so a new MFA
                                // session replaces the stored one.
                                try { myFormsRunSpace.Dispose(); } catch { }
                                Common.ConnectToMFA(ref adminUpn, out myFormsRunSpace);
                                Valuestore.RegularRunspace = myFormsRunSpace;
                            }
                        }
                    }
                    // objCmdlet stays null for Reports 2 and 5, which read from Graph instead of
                    // running a cmdlet.
                    PowerShell objCmdlet = null;

                    try
                    {
                        // Reports selects the source: 0 Get-Mailbox, 1 Get-MailUser, 2 Graph
                        // groups, 3 Get-MailContact, 4 Get-MailPublicFolder, 5 Graph users over
                        // HTTP. ResultSize "unlimited" keeps each cmdlet from stopping at its
                        // default result limit.
                        if (Reports == 0)
                        {
                            objCmdlet = PowerShell.Create().AddCommand("Get-Mailbox");
                            objCmdlet.AddParameter("-ResultSize", "unlimited");
                            objCmdlet.Runspace = myFormsRunSpace;
                        }
                        else if (Reports == 1)
                        {
                            objCmdlet = PowerShell.Create().AddCommand("Get-MailUser");
                            objCmdlet.AddParameter("-ResultSize", "unlimited");
                            objCmdlet.Runspace = myFormsRunSpace;
                        }
                        else if (Reports == 2)
                        {
                            // Each .Result blocks this thread until its page arrives. The loop
                            // appends every page to colGroup and keeps following NextPageRequest
                            // until it is null.
                            var groupPage = Common.GetActiveDirectoryClientAsApplication(Valuestore.TenantId, Valuestore.ApplicationId).Groups.Request().GetAsync().Result;
                            bool bolCont = false;
                            do
                            {
                                bolCont = false;
                                var curPage = groupPage.CurrentPage.ToList();
                                foreach (var group in curPage)
                                {
                                    colGroup.Add(group);
                                }
                                if (groupPage.NextPageRequest != null)
                                {
                                    groupPage = groupPage.NextPageRequest.GetAsync().Result;
                                    bolCont = true;
                                }
                            }
                            while (bolCont);
                        }
                        else if (Reports == 3)
                        {
                            objCmdlet = PowerShell.Create().AddCommand("Get-MailContact");
                            objCmdlet.AddParameter("-ResultSize", "unlimited");
                            objCmdlet.Runspace = myFormsRunSpace;
                        }
                        else if (Reports == 4)
                        {
                            objCmdlet = PowerShell.Create().AddCommand("Get-MailPublicFolder");
                            objCmdlet.AddParameter("-ResultSize", "unlimited");
                            objCmdlet.Runspace = myFormsRunSpace;
                        }
                        else if (Reports == 5)
                        {
                            // A bearer token from GetAuthResult is attached to every request. The
                            // first request goes to the beta users URL, and each later one goes to
                            // the nextPage link of the previous response until that link is null
                            // or empty.
                            string token = Common.GetAuthResult();
                            HttpClient httpClient = new HttpClient();
                            httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                            string strUrl = Valuestore.AzureResourceUrl + "/beta/users";
                            do
                            {
                                if (!string.IsNullOrEmpty(pjUsersList.nextPage))
                                {
                                    strUrl = pjUsersList.nextPage;
                                }
                                HttpResponseMessage response = httpClient.GetAsync(strUrl, HttpCompletionOption.ResponseContentRead).Result;
                                string result = response.Content.ReadAsStringAsync().Result;
                                try
                                {
                                    if (response.IsSuccessStatusCode == false)
                                    {
                                        Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", response.ReasonPhrase);
                                        Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "EnumerateUsers", result);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                                }
                                // The body is deserialized as it is. An error body
                                // still reaches this line, because the status check above only
                                // logs.
                                pjUsersList = Newtonsoft.Json.JsonConvert.DeserializeObject<MailSuite.Support.GraphProperties.RootObject>(result);
                                // Every user of the page is appended to colGroup1; a failing add
                                // is logged and the loop goes on to the next user.
                                foreach (var user in pjUsersList.value)
                                {
                                    try
                                    {
                                        colGroup1.Add(user);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetLicenseInfoUsers", ex.Message);
                                    }
                                }
                            }
                            while (!string.IsNullOrEmpty(pjUsersList.nextPage));
                        }

                        // The list-building loop below reads DT by position 0 to 6 as name,
                        // e-mail, distinguished name, alias, identity, ObjectType and Recipient
                        // Type. The cache table must therefore keep this column order.
                        dtmbx.Columns.Add("Display Name"); dtmbx.Columns.Add("E-mail Address");
                        dtmbx.Columns.Add("Distinguished Name"); dtmbx.Columns.Add("Alias");
                        dtmbx.Columns.Add("Identity");
                        dtmbx.Columns.Add("ObjectType");
                        dtmbx.Columns.Add("Recipient Type");
                        dtmbx.Columns.Add("Session Index");
                        dtmbx.Columns.Add("Current Date");
                        dtmbx.Columns.Add("Context Login");

                        if (Reports == 0 || Reports == 3 || Reports == 4 || Reports == 1)
                        {
                            var results = objCmdlet.Invoke();
                            foreach (var vmObject in results)
                            {
                                try
                                {
                                    // DisplayName is read first, so an object lacking it throws
                                    // and is skipped by the per-object catch. The system object
                                    // "Discovery Search Mailbox" is excluded by its display name.
                                    string strDispName = ((System.Management.Automation.PSMemberInfo)vmObject.Properties["DisplayName"]).Value.ToString();
                                    // Cancellation is checked per object: once it is pending, the
                                    // remaining objects are skipped, but the partial table is
                                    // still written to the cache.
                                    if (backgroundworker_getusers.CancellationPending == false)
                                    {
                                        if (strDispName != "Discovery Search Mailbox")
                                        {
                                            DataRow newrw = dtmbx.NewRow();
                                            newrw["Display Name"] = ((System.Management.Automation.PSMemberInfo)vmObject.Properties["DisplayName"]).Value.ToString(); newrw["E-mail Address"] = ((System.Management.Automation.PSMemberInfo)vmObject.Properties["primarysmtpaddress"]).Value.ToString();
                                            newrw["Distinguished Name"] = ((System.Management.Automation.PSMemberInfo)vmObject.Properties["DistinguishedName"]).Value.ToString(); newrw["Alias"] = ((System.Management.Automation.PSMemberInfo)vmObject.Properties["Alias"]).Value.ToString();
                                            newrw["Identity"] = ((System.Management.Automation.PSMemberInfo)vmObject.Properties["Identity"]).Value.ToString();
                                            if (Reports == 0)
                                            {
                                                // For mailboxes, ObjectType holds the IsShared flag
                                                // as "True" or "False", which the Mailboxes and
                                                // Shared Mailboxes filters below compare
                                                // case-insensitively. Every other source stores "",
                                                // so its rows match neither of those filters.
                                                newrw["ObjectType"] = ((System.Management.Automation.PSMemberInfo)vmObject.Properties["IsShared"]).Value.ToString();
                                            }
                                            else
                                            {
                                                newrw["ObjectType"] = "";
                                            }
                                            if (Reports == 2)
                                            {
                                                newrw["Recipient Type"] = ((System.Management.Automation.PSMemberInfo)vmObject.Properties["RecipientTypeDetails"]).Value.ToString();
                                            }
                                            else
                                            {
                                                newrw["Recipient Type"] = "";
                                            }
                                            // Every row of one batch gets the same Session Index,
                                            // icount + 1.
                                            newrw["Session Index"] = icount + 1;
                                            // The fetch start time is formatted with the invariant
                                            // culture and converted to a DateTime value, so all
                                            // rows from one fetch carry the same timestamp.
                                            newrw["Current Date"] = AnalyticsDataCollection.ConvertValueToDbtype(oDate.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                            newrw["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                            dtmbx.Rows.Add(newrw); dtmbx.AcceptChanges();
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                }
                            }
                        }
                        else if (Reports == 5)
                        {
                            foreach (var user in colGroup1)
                            {
                                try
                                {
                                    DataRow newrw = dtmbx.NewRow();
                                    // Graph users reuse the columns: userPrincipalName fills
                                    // E-mail Address and givenName fills Distinguished Name.
                                    // Alias, ObjectType and Recipient Type stay DBNull.
                                    newrw["Display Name"] = user.displayName;
                                    newrw["E-mail Address"] = user.userPrincipalName;
                                    newrw["Distinguished Name"] = user.givenName;
                                    newrw["Identity"] = user.id;
                                    newrw["Session Index"] = icount + 1;
                                    newrw["Current Date"] = convertvaluetodbtype(oDate.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                    newrw["Context Login"] = Environment.UserDomainName + "\\" + Environment.UserName;
                                    dtmbx.Rows.Add(newrw); dtmbx.AcceptChanges();
                                }
                                catch (Exception ex)
                                {
                                    Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                }
                            }
                        }
                        else
                        {
                            foreach (Microsoft.Graph.Group objGroup in colGroup)
                            {
                                // Groups whose Mail is null or an empty string are skipped.
                                if (!string.IsNullOrEmpty(objGroup.Mail))
                                {
                                    string strDispName = objGroup.DisplayName;
                                    string strMailNick = objGroup.Mail;
                                    string strAppID = string.Empty;
                                    // Classification order: a "Unified" entry in GroupTypes gives
                                    // office365groups, otherwise SecurityEnabled true gives
                                    // securitygroup, and anything else gives distributiongroups.
                                    // For example, an empty GroupTypes with SecurityEnabled true
                                    // gives securitygroup. Group rows leave Distinguished Name,
                                    // Alias, Identity and Context Login null.
                                    if (objGroup.GroupTypes.ToList().Count > 0 && objGroup.GroupTypes.Contains("Unified"))
                                    {
                                        strAppID = "office365groups";
                                    }
                                    else
                                    {
                                        if (objGroup.SecurityEnabled == true)
                                        {
                                            strAppID = "securitygroup";
                                        }
                                        else
                                        {
                                            strAppID = "distributiongroups";
                                        }
                                    }
                                    DataRow newrw = dtmbx.NewRow();
                                    newrw["Display Name"] = strDispName;
                                    newrw["E-mail Address"] = strMailNick;
                                    newrw["ObjectType"] = strAppID;
                                    newrw["Session Index"] = icount + 1;
                                    newrw["Current Date"] = AnalyticsDataCollection.ConvertValueToDbtype(oDate.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), "System.DateTime");
                                    dtmbx.Rows.Add(newrw); dtmbx.AcceptChanges();
                                }
                            }
                        }

                        // RefreshAllUsers is set whether or not any rows were fetched.
                        RefreshAllUsers = true;
                        if (dtmbx.Rows.Count > 0)
                        {
                            // _connectionstring holds a connection object, and its default
                            // ToString returns the type name. Matching "sqlconnection" or
                            // "oledbconnection" therefore picks the provider, and every other
                            // object is cast to SQLiteConnection.
                            if (_connectionstring.ToString().ToLower().Contains("sqlconnection"))
                            {
                                SqlConnection soconn = (SqlConnection)_connectionstring;
                                try
                                {
                                    // Exceptions from Open are ignored so that an already open
                                    // connection can be reused. A connection that is truly
                                    // unusable fails on the next command instead.
                                    soconn.Open();
                                }
                                catch { }
                                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(soconn))
                                {
                                    // Batches of 100 with no timeout. No column mappings are set,
                                    // so SqlBulkCopy maps by ordinal, and the cache table's first
                                    // ten columns must follow dtmbx's order.
                                    bulkCopy.BatchSize = 100;
                                    bulkCopy.BulkCopyTimeout = 0;
                                    bulkCopy.DestinationTableName = cacheTableName;
                                    bulkCopy.WriteToServer(dtmbx);
                                }
                                // DT is reloaded by reading the cache table back, not taken from
                                // dtmbx.
                                DT = GetRecordsFromSQL(string.Format("[dbo].[{0}]", cacheTableName), soconn, "");

                            }
                            else if (_connectionstring.ToString().ToLower().Contains("oledbconnection"))
                            {
                                OleDbConnection sdoconn = (OleDbConnection)_connectionstring;
                                try
                                {
                                    sdoconn.Open();
                                }
                                catch { }

                                // OLE DB sends one INSERT per row with positional "?"
                                // placeholders, which bind in the order the parameters are added,
                                // so values follow column order. A failing row is logged and the
                                // next row is tried.
                                foreach (DataRow dr in dtmbx.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        sb.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                        sb.Append("(");
                                        foreach (System.Data.DataColumn col in dtmbx.Columns)
                                        {
                                            try
                                            {
                                                sb.Append(string.Format("[{0}], ", col.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                            }
                                        }
                                        // Remove(sb.Length - 2, 1) deletes the last comma and
                                        // keeps the space after it, so "[A], [B], " becomes "[A],
                                        // [B] ".
                                        sb.Remove(sb.Length - 2, 1);//removes last ','
                                        sb.Append(")");
                                        sb.Append(" VALUES (");
                                        OleDbCommand cmdto = new OleDbCommand();
                                        foreach (System.Data.DataColumn col in dtmbx.Columns)
                                        {
                                            string txt = dr[col.ColumnName].ToString();
                                            // Empty strings are written as NULL, and so are DBNull
                                            // values, whose ToString is empty.
                                            if (txt == "")
                                                txt = null;
                                            cmdto.Parameters.AddWithValue("?", (object)txt ?? DBNull.Value);
                                            sb.Append("?, ");
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        string strCmd = sb.Append(")").ToString();
                                        // Doubled brackets are collapsed. For example, a
                                        // cacheTableName of "[Cache]" yields "[[Cache]]", which
                                        // becomes "[Cache]".
                                        if (strCmd.ToLower().Contains("[["))
                                            strCmd = strCmd.Replace("[[", "[");
                                        if (strCmd.ToLower().Contains("]]"))
                                            strCmd = strCmd.Replace("]]", "]");
                                        cmdto.CommandText = strCmd;
                                        cmdto.Connection = sdoconn;
                                        cmdto.ExecuteNonQuery();
                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }

                                DT = GetRecordsFromMDB(cacheTableName, sdoconn, "");
                            }
                            else
                            {
                                SQLiteConnection sqconn = (SQLiteConnection)_connectionstring;
                                try
                                {
                                    sqconn.Open();
                                }
                                catch { }
                                // All SQLite inserts run inside one transaction that commits after
                                // the loop. A row that fails is logged and left out, while the
                                // other rows still commit.
                                SQLiteTransaction transac = sqconn.BeginTransaction();
                                SQLiteCommand cmd = sqconn.CreateCommand();

                                foreach (DataRow dr in dtmbx.Rows)
                                {
                                    try
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        sb.Append(string.Format("INSERT INTO [{0}] ", cacheTableName));
                                        sb.Append("(");
                                        foreach (System.Data.DataColumn col in dtmbx.Columns)
                                        {
                                            try
                                            {
                                                sb.Append(string.Format("[{0}], ", col.ColumnName));
                                            }
                                            catch (Exception ex)
                                            {
                                                Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                            }
                                        }
                                        sb.Remove(sb.Length - 2, 1);//removes last ','
                                        sb.Append(")");
                                        sb.Append(" VALUES (");
                                        // One command object is reused for every row, so the
                                        // previous row's parameters are cleared first; the names
                                        // are @p0 to @p9 for the ten columns.
                                        cmd.Parameters.Clear();
                                        int paramIndex = 0;
                                        foreach (System.Data.DataColumn col in dtmbx.Columns)
                                        {
                                            string txt = dr[col.ColumnName].ToString();
                                            if (txt == "")
                                                txt = null;
                                            string paramName = "@p" + paramIndex++;
                                            cmd.Parameters.AddWithValue(paramName, (object)txt ?? DBNull.Value);
                                            sb.Append(string.Format("{0}, ", paramName));
                                        }
                                        sb.Remove(sb.Length - 2, 1);
                                        {
                                            string strCmd = sb.Append(")").ToString();
                                            if (strCmd.ToLower().Contains("[["))
                                                strCmd = strCmd.Replace("[[", "[");
                                            if (strCmd.ToLower().Contains("]]"))
                                                strCmd = strCmd.Replace("]]", "]");
                                            cmd.CommandText = strCmd;
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                                    }
                                }
                                transac.Commit();
                                cmd.Dispose();

                                DT = GetRecordsFromSQLite(cacheTableName, sqconn, "");
                            }
                            // lastUpdatedTime is set to the fetch start time on every path, including the
                            // finally block. The label therefore shows when the fetch began, not
                            // when it ended.
                            lastUpdatedTime = oDate;
                            // The label is updated on the UI thread through the dispatcher.
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                lblLastUpdatedTime.Content = lastUpdatedTime.ToString();
                            }));
                        }
                        else
                        {
                            lastUpdatedTime = oDate;
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                lblLastUpdatedTime.Content = lastUpdatedTime.ToString();
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                    }
                    finally
                    {
                        // Cleanup closes and disposes only a non-MFA runspace. An MFA runspace
                        // stays open in Valuestore for the next call.
                        try
                        {
                            lastUpdatedTime = oDate;
                            if (Valuestore.UseMFA == false)
                            {
                                myFormsRunSpace.Close();
                                myFormsRunSpace.Dispose();
                                myFormsRunSpace = null;
                            }
                            if (objCmdlet != null)
                                objCmdlet.Dispose();
                            objCmdlet = null;
                            credObject = null;
                        }
                        catch (Exception ex)
                        {
                            Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                        }
                    }

                }

                int Total = 1;

                List<ListviewCol> Listviewcollection = new List<ListviewCol>();
                ADUserColl = new List<MailExport.ADUserDetails>();
                // email records the addresses already added, so a repeated address in DT is shown
                // only once, in the first row that carries it.
                List<string> email = new List<string>();

                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The old binding is cleared before the rows are rebuilt. If DT is empty, the
                    // view stays empty.
                    lvwSelectedUsers.ItemsSource = null;
                }));
                if (DT.Rows.Count > 0)
                {
                    foreach (DataRow row in DT.Rows)
                    {
                        try
                        {
                            bool lstItem = false;
                            string lstName = row[0].ToString();
                            string lstEmailAddr = row[1].ToString();
                            string lstDistName = row[2].ToString();
                            string lstAlias = row[3].ToString();
                            string lstIdentity = row[4].ToString();
                            string lstAccountType = row[5].ToString();
                            string recipienttype = row[6].ToString();
                            string lstColor = "No";
                            // SelectedListBoxItem picks the rows to show. "Mailboxes" keeps
                            // ObjectType "False" and "Shared Mailboxes" keeps "True".
                            // "Distribution Groups" drops rows whose Recipient Type is "RoomList",
                            // and any other value keeps every row. New rows always start
                            // unchecked.
                            if (SelectedListBoxItem == "Mailboxes")
                            {
                                if (lstAccountType.ToUpper() == "FALSE")
                                {
                                    if (!email.Contains(lstEmailAddr))
                                    {
                                        email.Add(lstEmailAddr);
                                        // Each add is marshalled to the UI thread separately, one
                                        // Invoke per shown row.
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            Listviewcollection.Add(new ListviewCol { Tag = lstEmailAddr, MBItem = lstItem, MBName = lstName, MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor });
                                        }));
                                        Total++;
                                    }
                                }
                            }
                            else if (SelectedListBoxItem == "Shared Mailboxes")
                            {
                                if (lstAccountType.ToUpper() == "TRUE")
                                {
                                    if (!email.Contains(lstEmailAddr))
                                    {
                                        email.Add(lstEmailAddr);
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            Listviewcollection.Add(new ListviewCol { Tag = lstEmailAddr, MBItem = lstItem, MBName = lstName, MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor });
                                        }));
                                        Total++;
                                    }
                                }
                            }
                            else if (SelectedListBoxItem == "Distribution Groups")
                            {
                                if (recipienttype.ToUpper() != "ROOMLIST")
                                {
                                    if (!email.Contains(lstEmailAddr))
                                    {
                                        email.Add(lstEmailAddr);
                                        this.Dispatcher.Invoke(new Action(() =>
                                        {
                                            Listviewcollection.Add(new ListviewCol { Tag = lstEmailAddr, MBItem = lstItem, MBName = lstName, MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor });
                                        }));
                                        Total++;
                                    }
                                }
                            }
                            else
                            {
                                if (!email.Contains(lstEmailAddr))
                                {
                                    email.Add(lstEmailAddr);
                                    this.Dispatcher.Invoke(new Action(() =>
                                    {
                                        Listviewcollection.Add(new ListviewCol { Tag = lstEmailAddr, MBItem = lstItem, MBName = lstName, MBEmailAddress = lstEmailAddr, MBDistingName = lstDistName, MBAlias = lstAlias, MBIdentity = lstIdentity, MBType = lstAccountType, MBColor = lstColor });
                                    }));
                                    Total++;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
                        }

                    }

                    // The view is bound only after the whole list is built, so it never shows a
                    // partial list.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lvwSelectedUsers.ItemsSource = Listviewcollection;
                    }));
                    // These controls are re-enabled and the progress bar hidden only when DT has
                    // rows; with no rows, only lblNoDataFound is shown.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        generatebutton.IsEnabled = true;
                        ChkSelectAll.IsEnabled = true;
                        lblRowCount.Visibility = System.Windows.Visibility.Visible;
                        pbStatus.Visibility = System.Windows.Visibility.Hidden;
                    }));
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        lblNoDataFound.Visibility = System.Windows.Visibility.Visible;
                    }));

                }
            }
            catch (Exception ex)
            {
                // Any error not caught further in is logged here, and the list view may be left
                // cleared.
                Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateData()", ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// The DoWork handler does all of its work through GenerateData; any error is logged inside
        /// that method, so none reaches e.Error.
        /// </summary>
        void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            GenerateData();
        }
        void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        /// <summary>
        /// Runs after GenerateData returns, even when it only logged an error.
        /// </summary>
        void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ResetListBoxItems();
        }
    }
}
