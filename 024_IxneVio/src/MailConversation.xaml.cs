/*
 * A WPF window that shows one mail's body text, fetched through Exchange Web Services, and a list
 * box of arrival times taken from the caller's tables. The constructor either fills the list box
 * from the item table or, when that table or the date text is missing, starts process "E2" to load
 * a message straight away by its item id. Picking an entry in the list box starts process "E1",
 * and GenerateMail maps the picked row back to an item id. Both loaders build a service in
 * GetExchangeService, probe impersonation, bind the item with a plain-text body, and post the
 * screen updates through the window's Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Microsoft.Exchange.WebServices.Data;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.UI;

namespace IxneVio
{
    public partial class MailConversation : Window
    {
        /// <summary>
        /// Private copy of the caller's item table, filled only on the list-box path; FillResponse
        /// and GenerateMail filter it on SubConID and ItemName and read ItemArrival, ItemSubject
        /// and ItemID.
        /// </summary>
        private DataTable dtAllItemColl = new DataTable();
        /// <summary>
        /// Private copy of the caller's primary table; GetMessage reads headings from row 0 and the
        /// "Exceed" branch of GenerateMail matches rows on SubConID and ArrivedOn.
        /// </summary>
        private DataTable dtPrimary = new DataTable();
        private string ModuleName = "MailConversation";
        /// <summary>
        /// Constructor text: "convID@fieldName" on the list-box path, or a raw EWS item id (trimmed
        /// in GetMessage) on the direct-load path.
        /// </summary>
        private string strConvIDText = string.Empty;
        /// <summary>
        /// "convID@fieldName" copied from the list box Tag when a selection is made, then split
        /// again by GenerateMail.
        /// </summary>
        private string tagNum = string.Empty;
        /// <summary>
        /// Parsed selected list value; the "Exceed" branch of GenerateMail compares it with
        /// ArrivedOn for exact DateTime equality, so a parsed string must match to the tick.
        /// </summary>
        public DateTime newDateSelection = DateTime.MinValue;

        /// <summary>
        /// This initial updater has no handlers attached; the constructor's direct-load branch and
        /// every list selection replace it with a freshly wired one.
        /// </summary>
        private ProcessStatusUpdater objStatusUpdater =
            new ProcessStatusUpdater(true);

        public MailConversation(string strText, DataTable dtItem, DataTable Primarytbl,
            string strSourceDateTime)
        {
            InitializeComponent();
            strConvIDText = strText;
            // Copy is called unconditionally, so a null primary table throws here, before either
            // loading path is chosen.
            dtPrimary = Primarytbl.Copy();
            // Both the item table and the date text are needed for the list-box path; if either is
            // missing the window instead loads one message directly by the id in strText.
            if (dtItem != null && !string.IsNullOrEmpty(strSourceDateTime))
            {
                dtAllItemColl = dtItem.Copy();
                FillResponse(strText, dtItem, strSourceDateTime);
            }
            else
            {
                objStatusUpdater = new ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += objStatusUpdater_ProcessStart;
                objStatusUpdater.ProcessCancel += objStatusUpdater_ProcessCancel;
                // "E2" routes to GetMessage through objStatusUpdater_ProcessStart; handlers are
                // attached before StartProcess so the start event is not missed.
                objStatusUpdater.StartProcess(null, "E2", null);
            }
        }

        /// <summary>
        /// Splits "convID@fieldName" and either lists every matching ItemArrival or, for "Exceed"
        /// field names, shows only the single date passed in. Example: "c42@First Arrived" lists
        /// ItemArrival of rows with SubConID "c42" and ItemName "First Arrived". A text with no '@'
        /// throws on index 1, and the error is logged.
        /// </summary>
        private void FillResponse(string itmText, DataTable dtAllItem, string strDateTime)
        {
            try
            {
                string strConvID = itmText.Split('@')[0].ToString();
                string strFieldName = itmText.Split('@')[1].ToString();
                // The Tag is the only channel by which MailItemSelection later learns the
                // conversation id and field name.
                lstBoxMail.Tag = itmText; // Keeping the conversation ID and FieldName
                if (!strFieldName.Contains("Exceed"))
                {
                    List<string> itemArrival = (from x in dtAllItem.AsEnumerable()
                                                where x.Field<string>("SubConID") == strConvID
                                                where x.Field<string>("ItemName") == strFieldName
                                                select x.Field<string>("ItemArrival")).ToList();
                    // Setting ItemsSource puts the list box in bound mode; the else branch instead
                    // adds to Items directly, so the two branches never mix on one list.
                    lstBoxMail.ItemsSource = itemArrival;
                }
                else
                {
                    lstBoxMail.Items.Add(strDateTime);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "FillResponse", ex.Message);
            }
        }


        #region Actions despatcher

        /// <summary>
        /// Posts a status message through the Dispatcher when cancellation is requested; nothing
        /// here stops the running work.
        /// </summary>
        private void objStatusUpdater_ProcessCancel(object sender, ProcessCancelEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    try
                    {
                        objStatusUpdater.OnProcessStatusUpdate("Cancellation in process...");
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "objStatusUpdater_ProcessCancel", ex.Message);
                    }
                }));
        }

        private void objStatusUpdater_ProcessStart(object sender, ProcessStartEventArgs e)
        {
            //Call our delegate Method
            objStatusUpdater.CanCancel = true;
            objStatusUpdater.MarqueeStyle = true;
            // The process name chosen by the caller of StartProcess selects the loader; any name
            // other than "E1" or "E2" does nothing.
            switch (e.ProcessName)
            {
                //for clicking on the particular item (where subject text is there)
                case "E1":
                    GenerateMail();
                    break;
                //Msg Content is extracted here
                case "E2":
                    GetMessage();
                    break;
            }
        }

        /// <summary>
        /// Loads the body of the item whose id was passed to the constructor and fills subject,
        /// mailbox header and a single list entry from row 0 of the primary table. Impersonation
        /// uses the first "Mail Address" value; an empty primary table makes First throw, which the
        /// outer catch logs.
        /// </summary>
        private void GetMessage()
        {
            try
            {
                ExchangeService service = GetExchangeService();

                var tagValue = new ItemId(strConvIDText.Trim());

                // CheckImpersonation already sets the impersonated id and anchor header as a side
                // effect; the branch below sets them again only after its probe bind has
                // succeeded.
                if (CheckImpersonation(service, dtPrimary.AsEnumerable().Select(x => x.Field<string>("Mail Address")).First()))
                {
                    string userName = dtPrimary.AsEnumerable()
                        .Select(x => x.Field<string>("Mail Address"))
                        .First();

                    service.ImpersonatedUserId = new Microsoft.Exchange.WebServices.Data.ImpersonatedUserId(ConnectingIdType.SmtpAddress, userName);

                    try
                    {
                        // Removing before adding keeps Add from meeting an existing
                        // X-AnchorMailbox entry; any failure here is ignored so that the load
                        // still continues.
                        service.HttpHeaders.Remove("X-AnchorMailbox");
                        service.HttpHeaders.Add("X-AnchorMailbox", userName);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    service.ImpersonatedUserId = null; // no impersonation
                }

                var propset = new PropertySet(ItemSchema.Body)
                {
                    RequestedBodyType = BodyType.Text
                };

                // Only the body is requested, as plain text, so the bound item carries nothing
                // else this window reads.
                Item itm = Item.Bind(service, tagValue, propset);

                // Now dispatcher call to below action
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    try
                    {
                        // Screen updates run inside BeginInvoke so the controls are touched only
                        // on the window's dispatcher thread; failures in here are logged under
                        // "GetMessage - I", apart from those of the fetch.
                        txtMailDisplay.Document.Blocks.Clear();

                        FlowDocument mailDoc = new FlowDocument();
                        mailDoc.Blocks.Add(new Paragraph(new Run(itm.Body.Text)));
                        txtMailDisplay.Document = mailDoc; // setting doc to Richtext box

                        // Heading core
                        txtSubject.Text = "Subject: " + dtPrimary.Rows[0]["Subject"];
                        txtHeader.Text = "Mailbox of " + dtPrimary.Rows[0]["Display Name"];
                        lstBoxMail.Items.Add(new ListBoxItem()
                        {
                            Content = dtPrimary.Rows[0]["Recent Activity Date"].ToString()
                        });
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMessage - I", ex.Message);
                    }
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetMessage - II", ex.Message);
            }
        }

        /// <summary>
        /// Builds an ExchangeService against the fixed Office 365 EWS endpoint with the stored user
        /// credentials and the local proxy, then passes it to ExchangeMail.Connect before returning
        /// it.
        /// </summary>
        private ExchangeService GetExchangeService()
        {
            ExchangeMailExtractor.ExchangeMail EWSBZ =
                new ExchangeMailExtractor.ExchangeMail();

            var service = new ExchangeService();

            // Assigning the callback on ServicePointManager sets process-wide certificate
            // handling, so it affects every HTTPS request the process makes.
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

            service.Credentials = new WebCredentials(MailSuite.Support.Valuestore.UserName,
                MailSuite.Support.Valuestore.Password);

            service.WebProxy = setProxy();

            // turn this on to capture a log file of the EWS operations.
            service.TraceEnabled = true;

            // increases the amount of information logged. By default, only the Frames value is used.
            service.TraceFlags = TraceFlags.All;

            // Added for Hybrid user support
            service.EnableScpLookup = false;
            // Autodiscover (SCP lookup) is off and the Url is set directly, so no endpoint
            // discovery happens.
            service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");

            EWSBZ.Username = MailSuite.Support.Valuestore.UserName;
            EWSBZ.Domainname = string.Empty;
            EWSBZ.password = MailSuite.Support.Valuestore.Password;
            EWSBZ.Servername = string.Empty;

            // GetInput is called before Connect, after the extractor's user, domain, password and
            // server fields have been filled in.
            EWSBZ.GetInput();
            // Setting Appropriate Credentials to EXchange Service and returning
            EWSBZ.Connect(service);

            return service;
        }

        /// <summary>
        /// Loads the mail chosen in the list box. Normal field names take the subject and the first
        /// ItemID from the item table; "Exceed" names take both from primary rows whose ArrivedOn
        /// equals the selected date. Impersonation uses the first "UserMailID" value of the primary
        /// table.
        /// </summary>
        private void GenerateMail()
        {
            try
            {
                ExchangeService service = GetExchangeService();

                if (CheckImpersonation(service, dtPrimary.AsEnumerable().Select(x => x.Field<string>("UserMailID")).First()))
                {
                    string userName = dtPrimary.AsEnumerable()
                        .Select(x => x.Field<string>("UserMailID"))
                        .First();

                    service.ImpersonatedUserId = new Microsoft.Exchange.WebServices.Data.ImpersonatedUserId(ConnectingIdType.SmtpAddress, userName);

                    try
                    {
                        service.HttpHeaders.Remove("X-AnchorMailbox");
                        service.HttpHeaders.Add("X-AnchorMailbox", userName);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    service.ImpersonatedUserId = null; // no impersonation
                }

                // tagNum comes from the list box Tag; if it has no '@', index 1 throws and the
                // outer catch logs it.
                string strConvID = tagNum.Split('@')[0].ToString();
                string strFieldName = tagNum.Split('@')[1].ToString();

                string newSubject = string.Empty;
                List<string> idValue = new List<string>();
                if (!strFieldName.Contains("Exceed"))
                {
                    newSubject = (from x in dtAllItemColl.AsEnumerable()
                                  where x.Field<string>("SubConID") == strConvID
                                  select x.Field<string>("ItemSubject")).ToList().FirstOrDefault();

                    // All rows with this conversation and field name are collected; only
                    // idValue[0] is used below, so the first match in table order is displayed.
                    idValue = (from x in dtAllItemColl.AsEnumerable()
                               where x.Field<string>("SubConID") == strConvID
                               where x.Field<string>("ItemName") == strFieldName
                               select x.Field<string>("ItemID")).ToList();
                }
                else
                {
                    idValue = (from x in dtPrimary.AsEnumerable()
                               where x.Field<string>("SubConID") == strConvID
                               where x.Field<DateTime>("ArrivedOn") == newDateSelection
                               select x.Field<string>("ItemID")).ToList();

                    newSubject = (from x in dtPrimary.AsEnumerable()
                                  where x.Field<string>("SubConID") == strConvID
                                  where x.Field<DateTime>("ArrivedOn") == newDateSelection
                                  select x.Field<string>("Subject")).ToList().FirstOrDefault();
                }

                // No match leaves idValue empty, and indexing it throws
                // ArgumentOutOfRangeException, which is logged under "GenerateMail - II".
                var tagValue = new ItemId(idValue[0]);

                var propset = new PropertySet(ItemSchema.Body)
                {
                    RequestedBodyType = BodyType.Text
                };

                Item itm = Item.Bind(service, tagValue, propset);

                // Now dispatcher call to below action
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate
                {
                    try
                    {
                        txtMailDisplay.Document.Blocks.Clear();

                        FlowDocument mailDoc = new FlowDocument();
                        mailDoc.Blocks.Add(new Paragraph(new Run(itm.Body.Text)));
                        txtMailDisplay.Document = mailDoc; // setting doc to Richtext box

                        // Heading core
                        txtSubject.Text = "Subject: " + newSubject;
                        // The header text comes from the field-name half of the tag, through
                        // GetHeader.
                        txtHeader.Text = GetHeader(strFieldName);
                    }

                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateMail - I", ex.Message);
                    }
                }));
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GenerateMail - II", ex.Message);
            }
        }

        /// <summary>
        /// Reads the system default proxy; when it has an address, it attaches the default network
        /// credentials and installs a copy as WebRequest.DefaultWebProxy for the whole process. The
        /// returned proxy is used whether or not an address was found.
        /// </summary>
        private static WebProxy setProxy()
        {
            WebProxy myProxy = WebProxy.GetDefaultProxy(); // enumerate local proxy

            if (myProxy.Address != null)
            {
                myProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                WebRequest.DefaultWebProxy =
                    new WebProxy(myProxy.Address, myProxy.BypassProxyOnLocal, myProxy.BypassList,
                        myProxy.Credentials);
            }

            return myProxy;
        }

        /// <summary>
        /// Accepts a redirection URL only when its scheme is "https"; a malformed string makes the
        /// Uri constructor throw.
        /// </summary>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;

            Uri redirectionUri = new Uri(redirectionUrl);

            // Validate the contents of the redirection URL. In this simple validation callback,
            // the redirection URL is considered valid if it is using HTTPS to encrypt the authentication credentials. 
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Tests impersonation by setting the impersonated SMTP address and anchor header and
        /// binding the Junk Email folder. Any failure of the bind returns false and writes two log
        /// lines, one naming the signed-in user; success returns true. The service keeps the
        /// settings made here either way.
        /// </summary>
        private bool CheckImpersonation(ExchangeService exchgService, string smtpAddress)
        {
            try
            {
                exchgService.ImpersonatedUserId =
                    new Microsoft.Exchange.WebServices.Data.ImpersonatedUserId(ConnectingIdType.SmtpAddress, smtpAddress);
                // Code added to resolve Auth issues when using Impersonation
                try
                {
                    exchgService.HttpHeaders.Remove("X-AnchorMailbox");
                    exchgService.HttpHeaders["X-AnchorMailbox"] = smtpAddress;
                }
                catch
                {
                }

                // now do operation with (a) impersonated identity.
                Folder basefolder = Folder.Bind(exchgService, WellKnownFolderName.JunkEmail);
                return true;
            }
            catch (Exception e)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "CheckImpersonation", e.Message);
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName,
                    "CheckImpersonation",
                    string.Format("Application impersonation not assigned for the current user: {0}",
                        MailSuite.Support.Valuestore.UserName));
                return false;
            }
        }

        /// <summary>
        /// Accepts the server certificate only when SslPolicyErrors is None; every other path,
        /// including chain errors of any kind, ends in a return of false.
        /// </summary>
        private static bool CertificateValidationCallBack(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateChainErrors)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (X509ChainStatus status in chain.ChainStatus)
                    {
                        // an untrusted self-signed root is left to the return below
                        if ((certificate.Subject == certificate.Issuer) &&
                            (status.Status == X509ChainStatusFlags.UntrustedRoot))
                        {
                            continue;
                        }
                        if (status.Status == X509ChainStatusFlags.NoError)
                        {
                            continue;
                        }
                        else
                        {
                            // if there are any other errors in the certificate chain, the certificate is invalid, 
                            // so the method returns false.
                            return false;
                        }
                    }
                }
                // When processing reaches this line, the certificate chain still reported errors,
                // so the certificate is not trusted and the method returns false.
                return false;
            }
            else
            {
                // In all other cases, return false.
                return false;
            }
        }

        #endregion

        #region User Events

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        /// <summary>
        /// Runs on every selection change: it reads the Tag and the selected value, then starts
        /// "E1" with a newly wired updater. Convert.ToDateTime turns a null selection into
        /// DateTime.MinValue. Tag is set only by FillResponse here, so on the direct-load path
        /// ToString on a null Tag throws and the error is logged.
        /// </summary>
        private void MailItemSelection(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ListBox currentListMail = (ListBox) sender;
                this.tagNum = currentListMail.Tag.ToString();
                this.newDateSelection = Convert.ToDateTime(currentListMail.SelectedValue);
                objStatusUpdater = new ProcessStatusUpdater(true);
                objStatusUpdater.ProcessStart += objStatusUpdater_ProcessStart;
                objStatusUpdater.ProcessCancel += objStatusUpdater_ProcessCancel;
                objStatusUpdater.StartProcess(null, "E1", null);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "MailItemSelection", ex.Message);
            }
        }

        /// <summary>
        /// Maps a field name to a heading, e.g. "Exceed Zero" becomes "Mails not Responded"; any
        /// name not listed gives an empty string.
        /// </summary>
        private string GetHeader(string strTempVal)
        {
            string strHeader = string.Empty;
            try
            {
                switch (strTempVal)
                {
                    case "Exceed One":
                        strHeader = "Mails with more than 5 mins of Response Time";
                        break;
                    case "Exceed Zero":
                        strHeader = "Mails not Responded";
                        break;
                    case "First Arrived":
                        strHeader = "Starting Mail of the Thread";
                        break;
                    case "Long Response":
                        strHeader = "Mail with Long Response Time";
                        break;
                    case "Short Response":
                        strHeader = "Mail with Short Response Time";
                        break;
                    case "First Sent":
                        strHeader = "Showing the First Responded Mail";
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "GetHeader", ex.Message);
            }
            return strHeader;
        }

        #endregion
    }
}
