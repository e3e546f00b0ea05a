/*
 * Fetches the people a conversation report covers and shows the result in a WPF view.
 * GetUserProcess turns the shared selection string into a map of e-mail address to display name.
 * That map holds either a single mailbox or the latest cached group members plus send-as users,
 * read from one of three database kinds. LoadConversation then hands the map to the data context
 * on the UI thread to fill the tree. DataNotAvailable and ControlRearrange swap grdExpanderConv
 * between a red notice and the conversation expander, and share the noData flag so
 * LoadConversation restores the expander only after DataNotAvailable removed it.
 * GetExchangeService builds a web services client from the stored credentials and passes it to a
 * mail extractor to connect.
 */
#pragma warning disable 1591

using System;
using System.Data;
using System.Linq;
using System.Windows.Controls;

namespace IxneVio {
    
    
    /// <summary>
    /// ConversationViewer
    /// </summary>
    public partial class ConversationViewer : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {

        /// <summary>
        /// LoadConversation
        /// </summary>
        private void LoadConversation(string UserName, string Password) {
            // GetUserProcess runs here on the calling thread, before anything is queued, and the
            // delegate captures its map. The catch covers that call and the queueing only, since
            // the delegate body runs later on the UI thread, outside it.
            try {
                System.Collections.Generic.Dictionary<string, string> dicNewValue = GetUserProcess();
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(delegate () {
                    objStatusUpdater.OnProcessStatusUpdate("Preparing to Display the Records");
                    // noData is set by DataNotAvailable, and only then are xpConverse and grdUser
                    // off the grid. ControlRearrange queues its own work with BeginInvoke, so its
                    // re-adding runs after this delegate finishes, not before the lines below.
                    if (this.noData == true) {
                        ControlRearrange();
                    }
                    this.xpConverse.Visibility = System.Windows.Visibility.Visible;
                    // The cast assumes the DataContext is an AllConvCollection. SaveIntoTreeview
                    // receives the address map with the record, limit and holiday fields, and its
                    // returned table replaces exportdatatable.
                    AllConvCollection ne = (AllConvCollection)this.DataContext;
                    this.exportdatatable = ne.SaveIntoTreeview(dicNewValue, lstRecordAccord, exceedVal, lstAllHolidays);
                    // The header shows the text after the first '%' in the selection, the same
                    // part GetUserProcess uses as the object type.
                    xpConverse.Header = PgConversationInitial.strUserSelection.Split('%')[1].Trim();
                }));
            }
            catch (Exception ex) {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "LoadConversation", ex.Message);
            }
        }

        /// <summary>
        /// connectEws
        /// </summary>
        private Microsoft.Exchange.WebServices.Data.ExchangeService GetExchangeService() {
            ExchangeMailExtractor.ExchangeMail objExtractor = new ExchangeMailExtractor.ExchangeMail();
            Microsoft.Exchange.WebServices.Data.ExchangeService service = new Microsoft.Exchange.WebServices.Data.ExchangeService();
            // Assigning ServicePointManager's callback affects every HTTPS connection made later
            // in the process, not just this service.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidationCallBack);
            service.Credentials = new Microsoft.Exchange.WebServices.Data.WebCredentials(MailSuite.Support.Valuestore.UserName, MailSuite.Support.Valuestore.Password);
            service.WebProxy = setProxy();
            // With tracing on and all flags set, each request and response of the service is
            // traced.
            service.TraceEnabled = true;
            service.TraceFlags = Microsoft.Exchange.WebServices.Data.TraceFlags.All;
            // A fixed endpoint URL is given, so the service-connection-point lookup in the
            // directory is turned off.
            service.EnableScpLookup = false;
            service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
            // The extractor gets the same stored credentials with an empty domain and server. Its
            // fields are set before GetInput, and Connect receives the already configured service.
            objExtractor.Username = MailSuite.Support.Valuestore.UserName;
            objExtractor.Domainname = string.Empty;
            objExtractor.password = MailSuite.Support.Valuestore.Password;
            objExtractor.Servername = string.Empty;
            objExtractor.GetInput();
            objExtractor.Connect(service);
            return service;
        }

        /// <summary>
        /// WhenNoData
        /// </summary>
        public void DataNotAvailable() {
            try {
                // The flag is set at once, not inside the delegate, so a LoadConversation that
                // runs next sees it and calls ControlRearrange.
                this.noData = true;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new Action(delegate () {
                    btnExport.IsEnabled = false;
                    btnEmail.IsEnabled = false;
                    // Remove does nothing for an element that is not a child, so calling this
                    // twice in a row does not fail here.
                    this.grdExpanderConv.Children.Remove(xpConverse);
                    this.grdExpanderConv.Children.Remove(grdUser);
                    // The notice is a two-row grid of 20 and 40 pixels. The label sits in the
                    // taller second row, centered and aligned to its bottom.
                    Grid objNoRecord = new Grid();
                    System.Windows.Controls.RowDefinition gridRowOne = new System.Windows.Controls.RowDefinition();
                    gridRowOne.Height = new System.Windows.GridLength(20);
                    System.Windows.Controls.RowDefinition gridRowTwo = new System.Windows.Controls.RowDefinition();
                    gridRowTwo.Height = new System.Windows.GridLength(40);
                    objNoRecord.RowDefinitions.Add(gridRowOne);
                    objNoRecord.RowDefinitions.Add(gridRowTwo);

                    Label objNodisplay = new Label();
                    objNodisplay.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    objNodisplay.VerticalContentAlignment = System.Windows.VerticalAlignment.Bottom;
                    objNodisplay.Content = "No records to display";
                    objNodisplay.FontSize = 13;
                    objNodisplay.Foreground = System.Windows.Media.Brushes.Red;
                    System.Windows.Controls.Grid.SetRow(objNodisplay, 1);
                    objNoRecord.Children.Add(objNodisplay);
                    // With one child or fewer, the notice is added straight away. Otherwise the
                    // third child, taken to be an earlier notice, is removed first. If exactly two
                    // children remain, the earlier notice is the second child and is removed.
                    if (this.grdExpanderConv.Children.Count <= 1) {
                        System.Windows.Controls.Grid.SetRow(objNoRecord, 1);
                        this.grdExpanderConv.Children.Add(objNoRecord);
                    }
                    else {
                        grdExpanderConv.Children.RemoveAt(this.grdExpanderConv.Children.Count == 2 ? 1 : 2);
                        System.Windows.Controls.Grid.SetRow(objNoRecord, 1);
                        this.grdExpanderConv.Children.Add(objNoRecord);
                    }
                }));
            }
            catch (Exception ex) {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "DataNotAvailable", ex.Message);
            }
        }

        /// <summary>
        /// ControlRearrange
        /// </summary>
        private void ControlRearrange() {
            try {
                // Cleared before queueing, matching DataNotAvailable, so the flag describes the
                // layout that results once the queued work runs.
                this.noData = false;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(delegate () {
                        // With two children, the one at index 1 is taken to be the notice
                        // DataNotAvailable added, and it is removed before the expander and user
                        // grid return.
                        if (this.grdExpanderConv.Children.Count == 2) {
                            this.grdExpanderConv.Children.RemoveAt(1);
                        }
                        this.grdUser.Visibility = System.Windows.Visibility.Visible;
                        btnExport.IsEnabled = true;
                        btnEmail.IsEnabled = true;
                        // Adding these assumes DataNotAvailable removed them, because an element
                        // that still has a parent cannot be added to a second panel.
                        this.grdExpanderConv.Children.Add(xpConverse);
                        this.grdExpanderConv.Children.Add(grdUser);
                    }));
            }
            catch (Exception ex) {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "ControlRearrange", ex.Message);
            }
        }

        /// <summary>
        /// GetProcessingUser
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> GetUserProcess() {
            System.Collections.Generic.Dictionary<string, string> dicNewValue = new System.Collections.Generic.Dictionary<string, string>();
            try {
                // The selection has the form user part % type part. For example, "Mailbox[VSS]ann
                // % Sent" gives selectedUser "Mailbox[VSS]ann", selectedType "Sent", aray
                // {"Mailbox", "ann"} and the single entry ann mapped to Sent. A selection without
                // '%' throws here, and the empty map is returned.
                string selectedUser = PgConversationInitial.strUserSelection.Split('%')[0].Trim();
                string selectedType = PgConversationInitial.strUserSelection.Split('%')[1].Trim();
                string[] aray = selectedUser.Split(new string[] { "[VSS]" }, StringSplitOptions.None);
                if (aray[0] == "Mailbox") {
                    dicNewValue.Add(aray[1], selectedType);
                }
                else {
                    short dbscenario = 0;
                    System.Data.DataTable grpUsers = new System.Data.DataTable();
                    System.Data.DataTable sendAs = new System.Data.DataTable();
                    // GetDBConnection reports through dbscenario which connection type it
                    // returned: 0 is cast to OleDb, 1 to SqlClient and 2 to SQLite. Any other
                    // value leaves both tables empty.
                    object connectionObject = GetDBConnection(ref dbscenario);
                    if (dbscenario == 0) {
                        System.Data.OleDb.OleDbConnection connection = (System.Data.OleDb.OleDbConnection)connectionObject;
                        // The subquery keeps only rows with the highest Session Index. OleDb binds
                        // ? placeholders by position, so the parameter name plays no part in
                        // matching.
                        using (System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand("select Distinct [Display Name], [E-mail Address] from Cache_GroupUsers where [Session Index] IN (select MAX([Session Index]) from Cache_GroupUsers) and [ObjectType] = ?", connection)) {
                            cmd.Parameters.AddWithValue("@ObjectType", selectedType);
                            using (System.Data.OleDb.OleDbDataAdapter adapter = new System.Data.OleDb.OleDbDataAdapter(cmd)) {
                                adapter.Fill(grpUsers);
                            }
                        }
                        using (System.Data.OleDb.OleDbCommand cmdLoadSendAs = new System.Data.OleDb.OleDbCommand("select Distinct * from Cache_SendAsUsers", connection)) {
                            using (System.Data.OleDb.OleDbDataAdapter adapter = new System.Data.OleDb.OleDbDataAdapter(cmdLoadSendAs)) {
                                adapter.Fill(sendAs);
                            }
                        }
                    }
                    else if (dbscenario == 1) {
                        System.Data.SqlClient.SqlConnection grpusers = (System.Data.SqlClient.SqlConnection)connectionObject;
                        using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select Distinct [Display Name], [E-mail Address] from Cache_GroupUsers where [Session Index] IN (select MAX([Session Index]) from Cache_GroupUsers) and [ObjectType] = @ObjectType", grpusers)) {
                            cmd.Parameters.AddWithValue("@ObjectType", selectedType);
                            using (System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmd)) {
                                adapter.Fill(grpUsers);
                            }
                        }
                        using (System.Data.SqlClient.SqlCommand cmdLoadSendAs = new System.Data.SqlClient.SqlCommand("select Distinct * from Cache_SendAsUsers", grpusers)) {
                            using (System.Data.SqlClient.SqlDataAdapter adapter = new System.Data.SqlClient.SqlDataAdapter(cmdLoadSendAs)) {
                                adapter.Fill(sendAs);
                            }
                        }
                    }
                    else if (dbscenario == 2) {
                        System.Data.SQLite.SQLiteConnection grpusers = (System.Data.SQLite.SQLiteConnection)connectionObject;
                        using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("select Distinct [Display Name], [E-mail Address] from Cache_GroupUsers where [Session Index] IN (select MAX([Session Index]) from Cache_GroupUsers) and [ObjectType] = @ObjectType", grpusers)) {
                            cmd.Parameters.AddWithValue("@ObjectType", selectedType);
                            using (System.Data.SQLite.SQLiteDataAdapter adapter = new System.Data.SQLite.SQLiteDataAdapter(cmd)) {
                                adapter.Fill(grpUsers);
                            }
                        }
                        using (System.Data.SQLite.SQLiteCommand cmdLoadSendAs = new System.Data.SQLite.SQLiteCommand("select Distinct * from Cache_SendAsUsers", grpusers)) {
                            using (System.Data.SQLite.SQLiteDataAdapter adapter = new System.Data.SQLite.SQLiteDataAdapter(cmdLoadSendAs)) {
                                adapter.Fill(sendAs);
                            }
                        }
                    }
                    // Each address becomes a key. If two rows share an address, or one is null,
                    // ToDictionary throws, the outer catch logs it, and the empty map created at
                    // the start is returned.
                    dicNewValue = grpUsers.AsEnumerable().Distinct().ToDictionary(row => row.Field<string>("E-mail Address"), row => row.Field<string>("Display Name"));
                    // For report CON3 the selected entry itself is added alongside the group
                    // members. A duplicate key or a selection without the separator throws to the
                    // outer catch, which returns the group map built so far.
                    if (MailSuite.Support.Valuestore.ReportName == "CON3") {
                        dicNewValue.Add(aray[1], selectedType);
                    }
                    foreach (DataRow item in sendAs.Rows) {
                        // Each send-as row has its own try, so a repeated address drops only that
                        // row. Outside CON3 the rows join the returned map, while for CON3 they go
                        // to lstsendasSharedMB instead.
                        try {
                            if (MailSuite.Support.Valuestore.ReportName != "CON3") {
                                dicNewValue.Add(item["Mail Address"].ToString(), item["User Name"].ToString());
                            }
                            else {
                                lstsendasSharedMB.Add(item["Mail Address"].ToString(), item["User Name"].ToString());
                            }
                        }
                        catch (Exception) {
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Errors are logged with the module name and this method's name. The map is still
                // returned, holding whatever was assigned or added before the failure.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(this.ModuleName, "GetUserProcess", ex.Message);
            }
            return dicNewValue;
        }
    }
}

#pragma warning restore 1591
