/*
 * Lets the user pick mailboxes in a dialog, then connects to Exchange Online through EWS and scans
 * mail for those mailboxes. GetDialogPicker fills the shared dictValues map from the picker and
 * passes a mode string to FillCredential. FillCredential builds one ExchangeService, sets
 * process-wide certificate checking and proxy, then runs either a conversation timing scan, a
 * sent-items scan or an inbox scan. The sent and inbox scans walk dictValues and switch that one
 * service to each mailbox whenever CheckImpersonation succeeds. dictValues must be filled before
 * FillCredential runs, and nothing here clears it between picks.
 */
using System;
using System.Net.Security;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using ExchangeMailExtractor;
using Pelvera.Office.Application.Logging;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ExternalSentItemMails.xaml
    /// </summary>
    public partial class ExternalSentItemMails : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Maps each picked recipient key to the first string of its picker value array; the
        /// mailbox scans read only the values, using them as SMTP addresses for impersonation.
        /// </summary>
        public Dictionary<string, string> dictValues = new Dictionary<string, string>();
        public ExternalSentItemMails()
        {
            InitializeComponent();
        }
        public void GetDialogPicker(string strValue)
        {
            // Any exception, including a duplicate key in dictValues, is swallowed by the empty
            // catch below, so a failed pick skips the scan without any message.
            try
            {
                UserPickerMain ctrl = new UserPickerMain(false);
                ctrl.Reports = 5;
                System.Windows.Forms.Application.EnableVisualStyles();
                ctrl.Owner = System.Windows.Application.Current.MainWindow;
                ctrl.UserName = Valuestore.UserName;
                ctrl.Password = Valuestore.Password;
                System.Nullable<bool> returnvalue = ctrl.ShowDialog();
                bool res = true;
                // The nullable result equals true only when the dialog returned true; false or
                // null skips the scan, and so does an empty recipient collection.
                if (returnvalue == res && ctrl.Recipientcollection.Count > 0)
                {
                    foreach (KeyValuePair<string, string[]> I in ctrl.Recipientcollection)
                    {
                        string key = I.Key;
                        string[] strValues = I.Value;
                        // Add throws on a key already present, for instance a recipient picked in
                        // an earlier call, because the map is kept; the throw reaches the outer
                        // catch and FillCredential is not called.
                        dictValues.Add(key, strValues[0]);
                    }
                    // strValue passes straight through and becomes the mode string matched in
                    // FillCredential.
                    FillCredential(strValue);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds one ExchangeService with fixed credentials and endpoint, connects it, then runs
        /// the one scan chosen by strCode; any failure in setup or in the scans is logged and shown
        /// to the user in a message box.
        /// </summary>
        private void FillCredential(string strCode)
        {
            try
            {
                ExchangeMail objExchange = new ExchangeMail();
                Microsoft.Exchange.WebServices.Data.ExchangeService service = new Microsoft.Exchange.WebServices.Data.ExchangeService();
                // The callback is assigned to ServicePointManager, so it governs certificate
                // checks for every HTTPS request in the process, not only for this service.
                System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidationCallBack);

                service.Credentials = new WebCredentials("exampleuser@tenant.example", "<password>");
                service.WebProxy = setProxy();
                service.TraceEnabled = true;
                service.TraceFlags = Microsoft.Exchange.WebServices.Data.TraceFlags.All;
                // With SCP lookup off and the URL set directly, the endpoint is fixed rather than
                // discovered.
                service.EnableScpLookup = false;
                service.Url = new Uri(@"https://outlook.office365.com/EWS/Exchange.asmx");
                objExchange.Username = "exampleuser";
                objExchange.Domainname = string.Empty;
                objExchange.password = "<password>";
                objExchange.Servername = string.Empty;

                objExchange.GetInput();
                objExchange.Connect(service);

                // Matching is exact and case-sensitive; any other string, including null, falls to
                // the inbox scan.
                if (strCode == "Conversation")
                {
                    FindConversation(service);
                }
                else if (strCode == "Sent Items")
                {
                    FindExternalSentEmails(service);
                }
                else
                {
                    FindExternalInboxEmails(service);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ExternalSentItemMails", "FillCredential",
                  string.Format("{0}", ex.Message));
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Takes the system default proxy. When it has an address, the method attaches the
        /// logged-on user's network credentials and also replaces WebRequest.DefaultWebProxy
        /// process-wide with a copy. With no address the proxy is returned unchanged.
        /// </summary>
        private static WebProxy setProxy()
        {
            WebProxy proxy = WebProxy.GetDefaultProxy();

            if (proxy.Address != null)
            {
                proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                WebRequest.DefaultWebProxy = new WebProxy(proxy.Address, proxy.BypassProxyOnLocal, proxy.BypassList, proxy.Credentials);
            }
            return proxy;
        }
        /// <summary>
        /// Accepts a redirection only when its scheme is exactly https: an https URL returns true
        /// and an http one returns false. A malformed string makes the Uri constructor throw
        /// instead of returning false.
        /// </summary>
        private static bool RedirectionUrlValidationCallback(String redirectionUrl)
        {
            // The default for the validation callback is to reject the URL.
            var result = false;
            var redirectionUri = new Uri(redirectionUrl);
            // Validate the contents of the redirection URL. In this simple validation
            // callback, the redirection URL is considered valid if it is using HTTPS
            // to encrypt the authentication credentials. 
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Accepts a server certificate only when the policy check reported no errors at all. Every
        /// branch below returns false, so the chain status details only decide which return
        /// statement is reached, never the outcome.
        /// </summary>
        private static bool CertificateValidationCallBack(
          object sender,
          X509Certificate certificate,
          X509Chain chain,
          SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
                    {
                        if ((certificate.Subject == certificate.Issuer) &&
                           (status.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
                        {
                            // Self-signed certificates with an untrusted root are not accepted.
                            return false;
                        }
                        else
                        {
                            if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                            {
                                // If there are any other errors in the certificate chain, the certificate is invalid,
                                // so the method returns false.
                                return false;
                            }
                        }
                    }
                }

                // When processing reaches this line, the chain was reported as having errors
                // that could not be shown to be harmless, so return false.
                return false;
            }
            else
            {
                // In all other cases, return false.
                return false;
            }
        }
        /// <summary>
        /// For each Inbox conversation, sums how long replies took and counts recipients. Every
        /// sent item in the conversation adds the minutes between its time and the newest Inbox
        /// item before it, and each name it was sent to is counted in dictAll.
        /// </summary>
        private void FindConversation(ExchangeService service)
        {
            try
            {
                // Only the first 1000 Inbox items are read; this method does no paging.
                FindItemsResults<Item> convresults = service.FindItems(WellKnownFolderName.Inbox, new ItemView(1000));
                Dictionary<string, int> dictAll = new Dictionary<string, int>();
                double iTimetakeninmins = 0;
                string strUIdFlag = string.Empty;
                foreach (Item item in convresults.Items)
                {
                    ConversationId objConvId = item.ConversationId;
                    // strUIdFlag remembers only the last conversation seen, so it skips items that
                    // repeat the previous conversation back to back; a conversation that appears
                    // again later in the list is processed again.
                    if (strUIdFlag != item.ConversationId.UniqueId)
                    {
                        strUIdFlag = item.ConversationId.UniqueId;
                        string uniqueId = objConvId.UniqueId;
                        // Create a search filter to find all messages that belong 
                        // to the conversation identified in uniqueId.
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(ItemSchema.ConversationId, uniqueId);

                        ConversationIndexedItemView cview = new ConversationIndexedItemView(100, 0, OffsetBasePoint.Beginning);

                        service.FindConversation(cview, WellKnownFolderName.Inbox);


                        // Up to 50 sent items, oldest first, so each item's predecessor in the
                        // list is the previous reply in the same conversation.
                        ItemView view = new ItemView(50);
                        view.PropertySet = new PropertySet(ItemSchema.DateTimeReceived, ItemSchema.DisplayTo, ItemSchema.Subject);
                        view.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Ascending);

                        FindItemsResults<Item> findResults = service.FindItems(WellKnownFolderName.SentItems, searchFilter, view);
                        if (findResults.TotalCount != 0)
                        {
                            int iIndex = 0;
                            foreach (Item exchangeItem in findResults.Items)
                            {
                                try
                                {
                                    // Later items look for the newest Inbox item strictly between
                                    // the previous sent item and this one. For example, with the
                                    // previous reply at 10:00, this one at 10:30 and the newest
                                    // Inbox item in between at 10:20, the sum grows by 10 minutes.
                                    if (iIndex != 0)
                                    {
                                        DateTime DTObefore = findResults.Items[iIndex - 1].DateTimeReceived;
                                        DateTime DTO = exchangeItem.DateTimeReceived;

                                        SearchFilter searchFilterobefor = new SearchFilter.IsLessThan(ItemSchema.DateTimeReceived, DTO); //Getting MIN and MAX time

                                        //and checking reveiced time is latestof those messages
                                        SearchFilter searchFilterlatestreceived = new SearchFilter.IsGreaterThan(ItemSchema.DateTimeReceived, DTObefore); //Getting MIN and MAX time

                                        SearchFilter.SearchFilterCollection searchFilterCollection = new SearchFilter.SearchFilterCollection(LogicalOperator.And,
                                           searchFilterobefor, searchFilterlatestreceived);//search filter compleate


                                        ItemView view2 = new ItemView(1);

                                        view2.PropertySet = new PropertySet(ItemSchema.DateTimeReceived, ItemSchema.Subject);
                                        view2.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Descending);
                                        FindItemsResults<Item> findResults3 = service.FindItems(WellKnownFolderName.Inbox, searchFilterCollection, view2);

                                        // If no Inbox item falls inside that window, Items[0]
                                        // throws and the inner catch drops this sent item,
                                        // including its recipient counts.
                                        TimeSpan TSBefore = DTO - findResults3.Items[0].DateTimeReceived;

                                        iTimetakeninmins = iTimetakeninmins + (TSBefore).TotalMinutes;
                                    }
                                    else
                                    {
                                        // The first sent item has no predecessor, so its window is
                                        // open below and only needs the newest Inbox item before
                                        // it; a reply sent at 10:00 after a message at 9:40 adds
                                        // 20 minutes.
                                        DateTime DTO = exchangeItem.DateTimeReceived;

                                        SearchFilter searchFilter2 = new SearchFilter.IsLessThan(ItemSchema.DateTimeReceived, DTO); //Getting MIN and MAX time
                                        ItemView view2 = new ItemView(1);

                                        view2.PropertySet = new PropertySet(ItemSchema.DateTimeReceived, ItemSchema.Subject);
                                        view2.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Descending);
                                        FindItemsResults<Item> findResults2 = service.FindItems(WellKnownFolderName.Inbox, searchFilter2, view2);

                                        TimeSpan TS = DTO - findResults2.Items[0].DateTimeReceived;

                                        iTimetakeninmins = iTimetakeninmins + (TS).TotalMinutes;

                                    }
                                    // DisplayTo is a semicolon-separated list of display names,
                                    // and each trimmed name is counted. For example, "A; B"
                                    // followed by "A" gives A=2 and B=1.
                                    string[] DisplayTo = exchangeItem.DisplayTo.Split(';');
                                    foreach (string strTo in DisplayTo)
                                    {
                                        int intvalue;
                                        // TryGetValue leaves intvalue at 0 for a missing name,
                                        // which selects the Add branch; stored counts start at 1,
                                        // so a 0 always means the name is absent.
                                        dictAll.TryGetValue(strTo.Trim(), out intvalue);
                                        if (intvalue != 0)
                                        {
                                            dictAll[strTo.Trim()] = intvalue + 1;
                                        }
                                        else
                                        {
                                            dictAll.Add(strTo.Trim(), 1);
                                        }
                                    }
                                    iIndex++;
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (ServiceResponseException)
            {

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// For each picked address, scans that mailbox's Inbox in pages of 1000 for items whose
        /// string MAPI property 0x0C1E is not "EX".
        /// </summary>
        private void FindExternalInboxEmails(ExchangeService service)
        {
            foreach (KeyValuePair<string, string> I in dictValues)
            {
                string key = I.Value;

                // When impersonation is allowed the service is pointed at that mailbox; otherwise
                // impersonation is cleared and the search runs against the signed-in account's own
                // Inbox.
                if (CheckImpersonation(service, key))
                {
                    service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, key);
                    try
                    {
                        // Removing the header first keeps Add from failing on the header left by
                        // CheckImpersonation or by the previous mailbox.
                        service.HttpHeaders.Remove("X-AnchorMailbox");
                        service.HttpHeaders.Add("X-AnchorMailbox", key);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    service.ImpersonatedUserId = null;
                }

                SearchFilter searchFilter = new SearchFilter.IsNotEqualTo(new ExtendedPropertyDefinition((0x0C1E),
                 MapiPropertyType.String), "EX");

                ItemView view = new ItemView(1000);

                FindItemsResults<Item> findResults = null;
                // Each pass advances Offset by the number of items returned. With 2500 matches the
                // pages start at 0, 1000 and 2000, and the loop stops when MoreAvailable turns
                // false.
                do
                {
                    findResults = service.FindItems(WellKnownFolderName.Inbox, searchFilter, view);
                    foreach (Item item in findResults.Items)
                    {
                        // The as cast gives null for an item that is not an EmailMessage, and
                        // reading Sender then throws out of this method to FillCredential's catch,
                        // which ends the scan for all remaining mailboxes.
                        EmailMessage objMessage1 = item as EmailMessage;
                        bool isSmtpSender = objMessage1.Sender.RoutingType == "SMTP";
                    }

                    //Skip the number of records already processed
                    view.Offset += findResults.Items.Count;
                } while (findResults.MoreAvailable);
            }
        }
        /// <summary>
        /// Runs the same per-mailbox pass as the inbox scan, but over Sent Items, keeping items
        /// whose property 0x0C1E is not "SMTP".
        /// </summary>
        private void FindExternalSentEmails(ExchangeService service)
        {
            foreach (KeyValuePair<string, string> I in dictValues)
            {
                string key = I.Value;

                if (CheckImpersonation(service, key))
                {
                    service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, key);
                    try
                    {
                        service.HttpHeaders.Remove("X-AnchorMailbox");
                        service.HttpHeaders.Add("X-AnchorMailbox", key);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    service.ImpersonatedUserId = null;
                }

                SearchFilter searchFilter = new SearchFilter.IsNotEqualTo(new ExtendedPropertyDefinition((0x0C1E),
                 MapiPropertyType.String), "SMTP");

                ItemView view = new ItemView(1000);

                FindItemsResults<Item> findResults = null;

                // Paging works as in the inbox scan; after the loop ends, the service keeps
                // whatever impersonation the last mailbox set.
                do
                {
                    findResults = service.FindItems(WellKnownFolderName.SentItems, searchFilter, view);
                    foreach (Item item in findResults.Items)
                    {
                        EmailMessage objMessage1 = item as EmailMessage;
                        bool isExchangeSender = objMessage1.Sender.RoutingType == "EX";
                    }

                    //Skip the number of records already processed
                    view.Offset += findResults.Items.Count;
                } while (findResults.MoreAvailable);
            }
        }
        /// <summary>
        /// Tests whether the signed-in account may impersonate smtpAddress by setting impersonation
        /// and the anchor header, then binding the Junk Email folder; a successful bind returns
        /// true. On failure the impersonation stays set on the service, so callers reset it, as
        /// both scans do by assigning null.
        /// </summary>
        private bool CheckImpersonation(ExchangeService exchgService, string smtpAddress)
        {
            try
            {
                exchgService.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress);
                try
                {
                    exchgService.HttpHeaders.Remove("X-AnchorMailbox");
                    exchgService.HttpHeaders.Add("X-AnchorMailbox", smtpAddress);
                }
                catch
                {
                }
                // The bound folder is discarded; only whether the call throws matters.
                Folder.Bind(exchgService, WellKnownFolderName.JunkEmail);
                return true;
            }
            catch (Exception ex)
            {
                // Every exception lands here, so a false result covers network errors and unknown
                // addresses as well as missing impersonation rights.
                ErrorLog.ActiveErrorLogWriter.WriteToLog("vyapinoffice365managementsuite", "CheckImpersonation",
                  string.Format("{0}", ex.Message));
                ErrorLog.ActiveErrorLogWriter.WriteToLog("vyapinoffice365managementsuite", "CheckImpersonation",
                 string.Format("Application impersonation not assigned for the current user: {0}", Valuestore.UserName));
                return false;
            }
        }
    }
}
