/*
 * Shows a small borderless dialog with a marquee progress bar while a background worker reads the
 * tenant's subscribed license SKUs from a Graph endpoint and fills a static list of English
 * country names. Loading the form starts the worker, and the worker's completion closes the form.
 * The results sit in the static fields orgInfoColl and CountryNames, so callers read them after
 * the dialog has closed. GetAvailableLicenses wraps GetLicenseInfoOrganization, which turns each
 * SKU in the JSON reply into an OrganizationInformation holding one ServiceDetails per service
 * plan.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Globalization;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security;
using System.Web;
using System.Windows.Forms;
using Pelvera.Office.Application.Logging;
using Pelvera.Office.Application.WindowsManagement.Forms;

namespace MailSuite.Support
{
    public class FetchLicense :Form
    {        
        /// <summary>
        /// Used as the source name in this class's log entries.
        /// </summary>
        string info = "FetchLicense";
        /// <summary>
        /// Only the exact value "Fetch License" selects the user-information label text; any other
        /// value, including the empty default, shows the license text.
        /// </summary>
        public string featurename = string.Empty;       
        /// <summary>
        /// Static, so the last fetch's result is shared by every instance and stays readable after
        /// the form is disposed.
        /// </summary>
        public static List<OrganizationInformation> orgInfoColl = new List<OrganizationInformation>();
        
        private WSManConnectionInfo connInfo;
        private IContainer components = null;
        private Label label1;
        private ProgressBar progressBar1;
        private BackgroundWorker backgroundWorker1;
        private Button btnCancel;

        public FetchLicense()
        {
            InitializeComponent();
            // The flag is static, so each new dialog resets a cancel request left over from an
            // earlier one.
            stoploading = false;
        }

        private void btncancel_Click(object sender, EventArgs e)
        {
            stoploading = true;
        } 

        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs on the worker thread once the form loads, first fetching licenses and then
                // country names, so a failure in either is logged and RunWorkerCompleted still
                // closes the form.
                if (featurename == "Fetch License")
                {
                    label1.Text = "Fetching user information.. Please Wait...";
                }
                else
                {
                    label1.Text = "Fetching available licenses.. Please Wait...";
                }                
                orgInfoColl = new List<OrganizationInformation>();
                orgInfoColl = GetAvailableLicenses();

                #region COUNTRYNAMES
                Maincolumn();
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("ManagerbyRules_mainwindow", "backgroundWorker_DoWork", ex.Message);
            }
        }

        private void Maincolumn()
        {
            try
            {
                // Specific cultures can share a region, so several cultures give the same country
                // name; the Contains check keeps one entry each, in enumeration order and
                // unsorted.
                foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures))
                {
                    try
                    {
                        if(!ci.IsNeutralCulture)
                        { 
                        RegionInfo ri = new RegionInfo(ci.LCID);
                        if (!CountryNames.Contains(ri.EnglishName))
                        {
                            // CountryNames is static and never cleared here, so a second run adds
                            // only names not already present.
                            CountryNames.Add(ri.EnglishName);
                        }
                    }
                    }
                    catch(Exception ex)
                    {
                        // A culture whose region cannot be built is logged and skipped, and the
                        // loop continues with the next culture.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("fetchlicense", "getcountryfullname", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("fetchlicense", "getcountryfullname", ex.Message);
            }
        }

        public List<OrganizationInformation> GetAvailableLicenses()
        {            
            try
            {
                // This block runs only when a saved profile exists for the current user name; the
                // license query below runs either way.
                if (ProfileManagerBase.IsProfileExist(Valuestore.UserName))
                {
                    NetworkCredential newcredentials = (NetworkCredential)ProfileManagerBase.GetNetworkCredentials(Valuestore.UserName);
                    SecureString password = new SecureString();
                    string pwd = newcredentials.Password;
                    foreach (char c in pwd)
                    {
                        password.AppendChar(c);
                    }
                }
                
                // The result is stored in the static field as well as returned, so if the call
                // throws, the method returns whatever the field held before.
                orgInfoColl = GetLicenseInfoOrganization();            
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("pgsearchattributes", "GetAvailableLicenses", ex.Message);
            }

            return orgInfoColl;
        }
        
        public List<OrganizationInformation> GetLicenseInfoOrganization()
        {
            List<OrganizationInformation> orgInfoCollection = new List<OrganizationInformation>();
            
            try
            {
                OrganizationInformation orginfo = new OrganizationInformation();
                orginfo.ServiceInformation = new List<ServiceDetails>();
                orgInfoCollection.Clear();
                // A token is requested on every call and sent as a bearer header on a new client.
                string AccessToken = Common.GetAuthResult();

                HttpClient httpClient = new HttpClient();
                 httpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + AccessToken);
                 string graphApiUrl = Valuestore.AzureResourceUrl + "/v1.0/subscribedskus";
                // Blocking on Result is acceptable here because the method runs on the worker
                // thread, not the UI thread.
                HttpResponseMessage response = httpClient.GetAsync(graphApiUrl, HttpCompletionOption.ResponseContentRead).Result;
                // HTML entities such as &amp; are turned back into characters before the text
                // reaches the JSON parser.
                string output = HttpUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);
                try
                {
                    // A failed status is only logged; parsing still goes ahead, and an error body
                    // with no "value" array makes the loop below throw into the outer catch, which
                    // returns an empty list.
                    if (!response.IsSuccessStatusCode)
                    {
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(info, "GetLicenseInfoOrganization", response.ReasonPhrase);
                        Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(info, "GetLicenseInfoOrganization", output);
                    }
                }
                catch
                {

                }
                // The body is parsed as it is, so an escaped quote inside a JSON string stays
                // part of the value. A body that does not parse lands in the outer catch and the
                // method returns an empty list.
                dynamic json = JObject.Parse(output);
                foreach (var item in json["value"])
                {
                    try
                    {
                        // Each SKU gets a fresh object; the one created before the try is never
                        // added to the list.
                        orginfo = new OrganizationInformation();
                        orginfo.ServiceInformation = new List<ServiceDetails>();
                        // AccountName receives the skuId, while AccountId and PartNumber both
                        // receive skuPartNumber.
                        orginfo.AccountName = item.skuId;
                        orginfo.AccountId = item.skuPartNumber;
                        foreach (var sub in item["servicePlans"])
                        {
                            try
                            {
                                ServiceDetails serviceDetails = new ServiceDetails();
                                serviceDetails.ServiceName = sub.servicePlanName;
                                serviceDetails.AccountSKUId = sub.servicePlanId;
                                serviceDetails.ServiceType = "";
                                serviceDetails.ServiceStatus = sub.provisioningStatus;
                                serviceDetails.TargetClass = sub.appliesTo;
                                orginfo.ServiceInformation.Add(serviceDetails);
                            }
                            catch (Exception ex)
                            {
                                // A service plan that fails to map is logged and left out, and its
                                // SKU is still added with the remaining plans.
                                ErrorLog.ActiveErrorLogWriter.WriteToLog(info, "getlicenseinfoorganization - foreach", ex.Message);
                            }
                        }
                        orginfo.PartNumber = item.skuPartNumber;                        
                        orgInfoCollection.Add(orginfo);
                    }
                    catch (Exception ex)
                    {
                        // A SKU that fails to map is logged and skipped, so one bad entry does not
                        // lose the rest.
                        ErrorLog.ActiveErrorLogWriter.WriteToLog(info, "getlicenseinfoorganization", ex.Message);
                    }
                }							
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(info, "GetLicenseInfoOrganization", ex.Message);
            }
            return orgInfoCollection;
        }

        private bool IsProxyAvailable()
        {
            bool isAvailable = false;
            try
            {
                // When no proxy address is configured, reading AbsoluteUri throws, and the catch
                // reports false.
                if (WebProxy.GetDefaultProxy().Address.AbsoluteUri != string.Empty)
                {
                    isAvailable = true;
                }
            }
            catch (Exception)
            {
                isAvailable = false;
            }
            return isAvailable;
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Fires whether DoWork finished normally or logged an exception, because DoWork
            // catches everything itself.
            this.Close();           
        }

        private void FetchLicense_Load(object sender, EventArgs e)
        {
            try
            {
                // RunWorkerAsync throws if the worker is already busy; that case is logged and the
                // dialog stays open.
                backgroundWorker1.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(info, "FetchLicense_Load", ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, this wires the Load, DoWork, RunWorkerCompleted and Cancel handlers that
        /// drive the whole fetch sequence, so removing any of these lines breaks it.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.progressBar1 = new ProgressBar();
            this.backgroundWorker1 = new BackgroundWorker();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Tahoma", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(241, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Fetching available licenses.. Please Wait...";
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new Point(15, 27);
            this.progressBar1.MarqueeAnimationSpeed = 20;
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(238, 23);
            this.progressBar1.Style = ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 1;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.DoWork += new DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(259, 27);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btncancel_Click);
            // 
            // FetchLicense
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.WhiteSmoke;
            this.ClientSize = new Size(343, 60);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FetchLicense";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "FetchLicense";
            this.Load += new EventHandler(this.FetchLicense_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        
        /// <summary>
        /// One instance per SKU; GetLicenseInfoOrganization sets only AccountName, AccountId,
        /// ServiceInformation and PartNumber, so the other members stay null.
        /// </summary>
        public class OrganizationInformation
        {
            public string AccountName { get; set; }
            public string AccountId { get; set; }
            public string ActiveUnits { get; set; }
            public string ConsumedUnits { get; set; }            
            public string LockedOutUnits { get; set; }
            public List<ServiceDetails> ServiceInformation { get; set; }
            public string PartNumber { get; set; }
            public string SuspendedUnits { get; set; }
            public string WarningUnits { get; set; }
            public string capabilityStatus { get; set; }
            public string consumedUnits { get; set; }
            public string id { get; set; }
            public string skuId { get; set; }
            public string skuPartNumber { get; set; }
            public string appliesTo { get; set; }
            public string PrepaidUnitsEnabled { get; set; }
            public string PrepaidUnitsSuspended { get; set; }
            public string PrepaidUnitsWarning { get; set; }
            public string servicePlanId { get; set; }
            public string servicePlanName { get; set; }
            public string provisioningStatus { get; set; }
            public string serviceappliesTo { get; set; }
        }
        public static List<string> CountryNames = new List<string>();
        private static PSCredential credential = null;

        /// <summary>
        /// Set to true by the Cancel button and reset to false by the constructor.
        /// </summary>
        private static bool stoploading = false;

        private static string url = "https://outlook.office365.com/powershell-liveid/";
        private static Runspace runspace = null;
    }
}
