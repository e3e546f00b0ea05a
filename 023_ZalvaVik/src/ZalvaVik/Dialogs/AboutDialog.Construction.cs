namespace ZalvaVik.Dialogs
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    using Microsoft.VisualBasic.CompilerServices;

    using App.CheckNames;

    public partial class AboutDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Each control property follows one pattern: the getter returns the backing field without
        /// locking, and the setter carries MethodImplOptions.Synchronized, so assignments on an
        /// instance are serialized by a lock on the form object itself.
        /// </summary>
        internal virtual Label lblSingleNFRCDescription
        {
            get { return this.singleNfrcDescriptionLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.singleNfrcDescriptionLabel = value; }
        }

        internal virtual Label lblSingleNFRCExpriesOn
        {
            get { return this.singleNfrcExpiresOnLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.singleNfrcExpiresOnLabel = value; }
        }

        internal virtual Label lblSingleNFRCRemainingDays
        {
            get { return this.singleNfrcRemainingDaysLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.singleNfrcRemainingDaysLabel = value; }
        }

        internal virtual Label lblSingleNFRCValidTo
        {
            get { return this.singleNfrcValidToLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.singleNfrcValidToLabel = value; }
        }

        internal virtual Label lblSingleNFRCValidFrom
        {
            get { return this.singleNfrcValidFromLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.singleNfrcValidFromLabel = value; }
        }

        internal virtual Label lblSingleNFRCLicensedTo
        {
            get { return this.singleNfrcLicensedToLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.singleNfrcLicensedToLabel = value; }
        }

        internal virtual Label lblSingleNFRCLicenseType
        {
            get { return this.singleNfrcLicenseTypeLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.singleNfrcLicenseTypeLabel = value; }
        }

        /// <summary>
        /// The panels are held the same way as the labels, and this one uses the same plain swap
        /// with no events attached.
        /// </summary>
        internal virtual Panel PnlNFRConsultingLicenseDetails
        {
            get { return this.nfrConsultingDetailsPanel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrConsultingDetailsPanel = value; }
        }

        internal virtual TextBox txtNFRCDescription
        {
            get { return this.nfrcDescriptionTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcDescriptionTextBox = value; }
        }

        internal virtual Label lblNFRCDescription
        {
            get { return this.nfrcDescriptionLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcDescriptionLabel = value; }
        }

        internal virtual TextBox txtNFRCExpiresOn
        {
            get { return this.nfrcExpiresOnTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcExpiresOnTextBox = value; }
        }

        internal virtual Label lblNFRCExpiresOn
        {
            get { return this.nfrcExpiresOnLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcExpiresOnLabel = value; }
        }

        internal virtual TextBox txtNFRCRemainingDays
        {
            get { return this.nfrcRemainingDaysTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcRemainingDaysTextBox = value; }
        }

        internal virtual Label lblNFRCRemainingDays
        {
            get { return this.nfrcRemainingDaysLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcRemainingDaysLabel = value; }
        }

        internal virtual Label lblNFRCValidTo
        {
            get { return this.nfrcValidToLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcValidToLabel = value; }
        }

        internal virtual TextBox txtNFRCValidTo
        {
            get { return this.nfrcValidToTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcValidToTextBox = value; }
        }

        internal virtual TextBox txtNFRCValidFrom
        {
            get { return this.nfrcValidFromTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcValidFromTextBox = value; }
        }

        internal virtual Label lblNFRCValidFrom
        {
            get { return this.nfrcValidFromLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcValidFromLabel = value; }
        }

        internal virtual Label lblNFRCLicenseType
        {
            get { return this.nfrcLicenseTypeLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcLicenseTypeLabel = value; }
        }

        internal virtual TextBox txtNFRCLicenseType
        {
            get { return this.nfrcLicenseTypeTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcLicenseTypeTextBox = value; }
        }

        internal virtual Label lblNFRCLicenseto
        {
            get { return this.nfrcLicenseToLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcLicenseToLabel = value; }
        }

        internal virtual TextBox txtNFRCLicenseto
        {
            get { return this.nfrcLicenseToTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrcLicenseToTextBox = value; }
        }

        internal virtual Panel PnlNFRValidDetails
        {
            get { return this.nfrValidDetailsPanel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.nfrValidDetailsPanel = value; }
        }

        internal virtual Label lblSingleMaintanenceStatus
        {
            get { return this.singleMaintenanceStatusLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.singleMaintenanceStatusLabel = value; }
        }

        /// <summary>
        /// The full constructor assigns the product logo's image through this property, so
        /// replacing the PictureBox later drops that image unless it is set again.
        /// </summary>
        internal virtual PictureBox PictureBox1
        {
            get { return this.logoPictureBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.logoPictureBox = value; }
        }

        internal virtual TextBox txtProductBanner
        {
            get { return this.productBannerTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.productBannerTextBox = value; }
        }

        /// <summary>
        /// Unlike the plain properties, this setter keeps OpenLicenseViewer attached to whichever
        /// button is current, so replacing the button never leaves the old one still opening the
        /// viewer.
        /// </summary>
        internal virtual Button cmdLicenseAgreement
        {
            get { return this.licenseAgreementButton; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // A fresh delegate can unsubscribe the one added earlier because delegates compare
                // equal by target and method, not by instance; null is allowed and simply leaves
                // no button wired.
                EventHandler handler = new EventHandler(this.OpenLicenseViewer);
                if (this.licenseAgreementButton != null)
                {
                    this.licenseAgreementButton.Click -= handler;
                }

                this.licenseAgreementButton = value;
                if (this.licenseAgreementButton != null)
                {
                    this.licenseAgreementButton.Click += handler;
                }
            }
        }

        /// <summary>
        /// The link label routes to the same OpenLicenseViewer method as cmdLicenseAgreement, so
        /// either control leads to the same viewer, using the swap pattern with LinkClicked instead
        /// of Click.
        /// </summary>
        internal virtual LinkLabel linkAgreement
        {
            get { return this.agreementLinkLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                LinkLabelLinkClickedEventHandler handler = new LinkLabelLinkClickedEventHandler(this.OpenLicenseViewer);
                if (this.agreementLinkLabel != null)
                {
                    this.agreementLinkLabel.LinkClicked -= handler;
                }

                this.agreementLinkLabel = value;
                if (this.agreementLinkLabel != null)
                {
                    this.agreementLinkLabel.LinkClicked += handler;
                }
            }
        }

        internal virtual LinkLabel lblPurchaseLink
        {
            get { return this.purchaseLinkLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // The purchase link follows the same swap, and setting it to null leaves no
                // control wired to OpenPelveraWebsite.
                LinkLabelLinkClickedEventHandler handler = new LinkLabelLinkClickedEventHandler(this.OpenPelveraWebsite);
                if (this.purchaseLinkLabel != null)
                {
                    this.purchaseLinkLabel.LinkClicked -= handler;
                }

                this.purchaseLinkLabel = value;
                if (this.purchaseLinkLabel != null)
                {
                    this.purchaseLinkLabel.LinkClicked += handler;
                }
            }
        }

        /// <summary>
        /// Only the plain swap happens here: no handler is attached or removed when the upgrade
        /// button is replaced.
        /// </summary>
        internal virtual Button cmdUpgrade
        {
            get { return this.upgradeButton; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.upgradeButton = value; }
        }

        internal virtual Panel PnlSingleNFRValidDetails
        {
            get { return this.singleNfrValidDetailsPanel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.singleNfrValidDetailsPanel = value; }
        }

        internal virtual TextBox txtMaintenanceStatus
        {
            get { return this.maintenanceStatusTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.maintenanceStatusTextBox = value; }
        }

        internal virtual TextBox txtSingleMaintanenceStatus
        {
            get { return this.singleMaintenanceStatusTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.singleMaintenanceStatusTextBox = value; }
        }

        internal virtual Label lblSupport
        {
            get { return this.supportLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.supportLabel = value; }
        }

        internal virtual Label Label3
        {
            get { return this.footerLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { this.footerLabel = value; }
        }

        /// <summary>
        /// Handlers are subscribed and every field is given a value before InitializeComponent, so
        /// nothing in the designer code or the Load and Shown events sees a null string or list.
        /// </summary>
        public AboutDialog()
        {
            // ShowChangeFolderTip runs on Shown, after the window first appears, while
            // RefreshModuleTabs runs on Load, just before that first display.
            this.Shown += this.ShowChangeFolderTip;
            this.Load += this.RefreshModuleTabs;

            this.moduleLicenseStatus = "";
            this.computerNameValue = "";
            this.licenseType = "";
            this.productName = "";
            this.description = "";
            this.licensedTo = "";
            this.validToDate = "";
            this.activationDate = "";
            this.licenseStartDate = "";
            this.licenseEndDate = "";
            this.licenseFileInfo = "";
            this.licenseOwner = "";
            this.licenseKey = "";
            this.licenseVersion = "";
            this.licenseSerial = "";
            this.currentDayValue = "";
            this.licenseFeatures = "";
            this.licenseInfoValue = "";
            this.licenseEdition = "";
            this.programFilesPath = "";
            this.appDataPath = "";
            this.appDataFolder = "";
            this.showFolderTip = false;
            this.appDataFolderName = "";
            // The two lists must exist before UpdateLicenseDisplay passes them by ref to the
            // license read, which may fill or replace them.
            this.moduleNames = new List<string>();
            this.moduleVersions = new List<string>();
            this.InitializeComponent();
        }

        /// <summary>
        /// The chained this() call runs first, so the controls already exist when the logo and the
        /// text below are assigned.
        /// </summary>
        public AboutDialog(Fennodex_LicEvaluation objEval, bool loadAtStartup, object productLogo, string programFilesPath, string appDataPath, string userDataPath, string appDataFolderName, bool showAppDataFolderChangeTooltip, Fennodex_LicEvaluation.AppDataFolderChangeCallback handler, Fennodex_LicEvaluation.LicenseActivatedCallback licenseActivationHandler, Fennodex_LicEvaluation.UpgradeCallback ProductUpgradeHandler) : this()
        {
            this.appDataFolderChanged = handler;
            this.upgradeRequested = ProductUpgradeHandler;
            // The activation callback goes into a member reached through the ActivationInfo type
            // rather than this instance, so a second dialog built this way replaces the handler
            // passed by the first.
            ActivationInfo.gobjLicenseActivationHandler = licenseActivationHandler;
            this.programFilesPath = programFilesPath;
            this.appDataPath = appDataPath;
            this.appDataFolder = userDataPath;
            this.appDataFolderName = appDataFolderName;
            this.showFolderTip = showAppDataFolderChangeTooltip;
            this.evaluation = objEval;
            // The evaluation gets the app-data path before LoadDetails, which is where it is next
            // used through IsModuleBased and UpdateLicenseInfo.
            this.evaluation.SetAppPath(appDataPath);

            try
            {
                // The cast throws if productLogo is not an Image; a null logo casts without error
                // and simply clears the picture.
                PictureBox1.Image = (System.Drawing.Image)productLogo;
            }
            catch (Exception ex)
            {
                // The Visual Basic project-error pair records and then clears the error, so a bad
                // logo is discarded and construction carries on with the designer's image.
                ProjectData.SetProjectError(ex);
                Exception logoEx = ex;
                ProjectData.ClearProjectError();
            }

            this.LoadDetails();
            // The close button becomes a bold "&Start" only when the dialog opens at startup and
            // the evaluation has not expired; the ampersand makes S the access key, so Alt+S
            // presses it. With loadAtStartup false, or with an expired evaluation, the designer
            // text and font stay.
            if ((loadAtStartup && !this.evaluation.IsEvalPeriodExpired))
            {
                this.cmdClose.Text = "&Start";
                this.cmdClose.Font = new System.Drawing.Font(this.Font, System.Drawing.FontStyle.Bold);
            }
        }

        /// <summary>
        /// LoadDetails is public and rewrites every field it touches, so calling it again refreshes
        /// the dialog in place.
        /// </summary>
        public void LoadDetails()
        {
            string mstrDiffComputerNameNetBIOS = string.Empty;
            string mstrDiffComputerNameDNS = string.Empty;
            try
            {

                string strOtherComponent;
                strOtherComponent = "";
                string strLongNameWithVersion = "";
                string strPrivateText = "";
                // In module-based mode the module name is looked up and the product long name
                // fills both banners without a version line.
                if (this.evaluation.IsModuleBased())
                {
                    ActivationInfo.GetProductCommonInfo(ActivationInfo.gstrModuleName, "", "", "", "", 0, ref strOtherComponent, ref strLongNameWithVersion, ref strPrivateText);
                    this.Text = "About " + ActivationInfo.gstrProductShortName;
                    // The computer name value starts as an empty string, so with that default both
                    // banners show exactly the product long name.
                    lblProductBanner.Text = ActivationInfo.gstrProductLongName + this.computerNameValue;
                    txtProductBanner.Text = ActivationInfo.gstrProductLongName + this.computerNameValue;
                }
                else
                {
                    // The last two ref arguments are given in the reverse order of the module
                    // branch; only strOtherComponent, which forms the window title, is read
                    // afterwards.
                    ActivationInfo.GetProductCommonInfo(ActivationInfo.gstrProductShortName, "", "", "", "", 0, ref strOtherComponent, ref strPrivateText, ref strLongNameWithVersion);
                    this.Text = "About " + strOtherComponent;
                    // The label and the text box format the banner differently: for a long name
                    // "Foo" and version "2.1" the label shows "Foo", a line break and "Version:
                    // 2.1", while the text box shows " Foo v2.1" with a leading space.
                    lblProductBanner.Text = ActivationInfo.gstrProductLongName + this.computerNameValue + Environment.NewLine + "Version: " + ActivationInfo.gstrProductVersion;
                    txtProductBanner.Text = " " + ActivationInfo.gstrProductLongName + this.computerNameValue + " v" + ActivationInfo.gstrProductVersion;
                }

                lblCopyRight.Text = ActivationInfo.gstrCopyright;
                ProgramFilesBox.Text = this.programFilesPath;
                ProgramDataTextBox.Text = this.appDataFolder;
                // Conversions.ToString turns the returned object into a string, and the checks
                // below treat null and empty alike as a failed lookup.
                mstrDiffComputerNameNetBIOS = Conversions.ToString(ActivationInfo.GetDiffNameFormatForComputer(ActivationInfo.COMPUTER_NAME_FORMAT.ComputerNameNetBIOS));
                mstrDiffComputerNameDNS = Conversions.ToString(ActivationInfo.GetDiffNameFormatForComputer(ActivationInfo.COMPUTER_NAME_FORMAT.ComputerNameDnsFullyQualified));
                // A name that was found is shown in lower case and black, and a missing one shows
                // the bracketed placeholder in red; setting black on success also undoes an
                // earlier red if LoadDetails runs again.
                if ((!string.IsNullOrEmpty(mstrDiffComputerNameNetBIOS)))
                {
                    txtComputerName.Text = mstrDiffComputerNameNetBIOS.ToLower();
                    txtComputerName.ForeColor = System.Drawing.Color.Black;
                }
                else
                {
                    txtComputerName.Text = "[Unable to retrieve value.]";
                    txtComputerName.ForeColor = System.Drawing.Color.Red;
                }

                if ((!string.IsNullOrEmpty(mstrDiffComputerNameDNS)))
                {
                    txtFullComputerName.Text = mstrDiffComputerNameDNS.ToLower();
                    txtFullComputerName.ForeColor = System.Drawing.Color.Black;
                }
                else
                {
                    txtFullComputerName.Text = "[Unable to retrieve value.]";
                    txtFullComputerName.ForeColor = System.Drawing.Color.Red;
                }
            }
            catch (Exception ex)
            {
                // Any exception skips the remaining assignments, and the fields already filled
                // keep their new text; nothing is reported to the user.
                ProjectData.SetProjectError(ex);
                Exception msgEx = ex;
                ProjectData.ClearProjectError();
            }
            finally
            {
                // Because this runs in finally, the license section is refreshed even when the
                // product or computer-name step fails.
                this.UpdateLicenseDisplay();
            }
        }

        private void UpdateLicenseDisplay()
        {
            System.Drawing.Font fntBold;
            System.Drawing.Font lblFont;
            int lngColor = 0;
            string errMsg = "";
            // The bold font is built from the license-agreement button's font, so it follows
            // whatever font the designer gave that button.
            lblFont = this.cmdLicenseAgreement.Font;
            fntBold = new System.Drawing.Font(lblFont, System.Drawing.FontStyle.Bold);
            string strproductcompany;
            try
            {
                // The company string stays empty here and is passed to LoadLicenseInfo in both
                // branches.
                strproductcompany = "";
                string strTemp1, strTemp2, strTemp3, strTemp4, strTemp5, strTemp6, strTemp7;
                short shtTemp;
                if (this.evaluation.IsModuleBased())
                {
                    strTemp1 = "";
                    strTemp2 = "";
                    strTemp3 = "";
                    strTemp4 = "";
                    shtTemp = 0;
                    strTemp5 = "";
                    // The UpdateLicenseInfo call comes before the GET read; all of its ref outputs
                    // land in temporaries that are cleared right after, so none of them reach the
                    // display.
                    this.evaluation.UpdateLicenseInfo(3, "USE_CONFIG_FILE", ActivationInfo.gstrConfigFileName, ActivationInfo.gstrProductShortName, ActivationInfo.gstrProductVersion, ref strTemp1, ref strTemp2, ref strTemp3, ref strTemp4, ref shtTemp, ref strTemp5);

                    // Resetting the temporaries means the GET call below receives empty strings
                    // rather than values left behind by UpdateLicenseInfo.
                    strTemp1 = "";
                    strTemp2 = "";
                    strTemp3 = "";
                    strTemp4 = "";
                    strTemp5 = "";
                    strTemp6 = "";
                    strTemp7 = "";
                    // The module-based read uses the module name and version, and writes its
                    // results straight into the form's fields by ref, including the module name
                    // and version lists and the evaluation day count.
                    ActivationInfo.GetORPutModuleLicenseInfo("USE_CONFIG_FILE", "GET", ActivationInfo.gstrConfigFileName, ActivationInfo.gstrModuleName, ActivationInfo.gstrModuleVersion, ref strTemp5, ref strTemp4, ref this.moduleLicenseStatus, ref this.licenseFileInfo, ref this.licenseOwner, ref this.licenseKey, ref this.licenseType, ref this.productName, ref this.description, ref this.evalDays, ref strTemp3, ref this.licensedTo, ref strTemp2, ref strTemp1, ref strTemp6, ref this.validToDate, ref strTemp7, ref this.activationDate, ref this.licenseStartDate, ref this.licenseEndDate, ref this.moduleNames, ref this.moduleVersions, ref this.licenseEdition);

                    // LoadLicenseInfo runs only after the read has filled those fields, since it
                    // reads from them.
                    this.LoadLicenseInfo(strproductcompany);
                }
                else
                {
                    strTemp7 = "";
                    strTemp6 = "";
                    strTemp5 = "";
                    strTemp4 = "";
                    shtTemp = 0;
                    strTemp3 = "";
                    // The temporaries appear here in the reverse order of the module branch; every
                    // one of them is cleared afterwards, so the order changes nothing that is
                    // shown.
                    this.evaluation.UpdateLicenseInfo(3, "USE_CONFIG_FILE", ActivationInfo.gstrConfigFileName, ActivationInfo.gstrProductShortName, ActivationInfo.gstrProductVersion, ref strTemp7, ref strTemp6, ref strTemp5, ref strTemp4, ref shtTemp, ref strTemp3);

                    strTemp1 = "";
                    strTemp2 = "";
                    strTemp3 = "";
                    strTemp4 = "";
                    strTemp5 = "";
                    strTemp6 = "";
                    strTemp7 = "";
                    // The non-module read keys on the product short name and version rather than
                    // the module's, but fills the same set of form fields in the same positions.
                    ActivationInfo.GetORPutLicenseInfo("USE_CONFIG_FILE", "GET", ActivationInfo.gstrConfigFileName, ActivationInfo.gstrProductShortName, ActivationInfo.gstrProductVersion, ref strTemp7, ref strTemp6, ref this.moduleLicenseStatus, ref this.licenseFileInfo, ref this.licenseOwner, ref this.licenseKey, ref this.licenseType, ref this.productName, ref this.description, ref this.evalDays, ref strTemp5, ref this.licensedTo, ref strTemp4, ref strTemp3, ref strTemp2, ref this.validToDate, ref strTemp1, ref this.activationDate, ref this.licenseStartDate, ref this.licenseEndDate, ref this.moduleNames, ref this.moduleVersions, ref this.licenseEdition);

                    this.LoadLicenseInfo(strproductcompany);
                }
            }
            catch (Exception ex)
            {
                // A failure anywhere in either read or in LoadLicenseInfo lands here: the
                // expiration panel is made visible and moved to the front so the message is not
                // hidden behind other panels.
                ProjectData.SetProjectError(ex);
                Exception licErr = ex;
                this.pnlExpiration.Visible = true;
                this.pnlExpiration.BringToFront();
                // Setting SelectionColor before each SelectedText assignment colours only the
                // inserted text, so the heading appears in the normal control text colour and the
                // exception message in red. The text goes in at the current selection or caret,
                // added to what is there unless something is selected.
                this.txtLicenseInfo.SelectionColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.ControlText);
                this.txtLicenseInfo.SelectedText = "The following error occurred while loading license information:" + Environment.NewLine + Environment.NewLine;
                this.txtLicenseInfo.SelectionColor = System.Drawing.Color.Red;
                this.txtLicenseInfo.SelectedText = licErr.Message;
                ProjectData.ClearProjectError();
            }
        }
    }
}
