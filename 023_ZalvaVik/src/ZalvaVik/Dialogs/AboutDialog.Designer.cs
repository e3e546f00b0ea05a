using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace ZalvaVik.Dialogs
{
	[DesignerGenerated()]
	public partial class AboutDialog : System.Windows.Forms.Form
	{
		//Form overrides dispose to clean up the component list.
		[DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;
		[AccessedThroughProperty("lblCopyRight")]
		private System.Windows.Forms.Label copyRightLabel;
		[AccessedThroughProperty("GroupBox1")]
		private System.Windows.Forms.GroupBox groupBoxLicense;
		[AccessedThroughProperty("lblProductBanner")]
		private System.Windows.Forms.Label productBannerLabel;
		[AccessedThroughProperty("cmdRegister")]
		private System.Windows.Forms.Button registerButton;
		[AccessedThroughProperty("cmdClose")]
		private System.Windows.Forms.Button closeButton;
		[AccessedThroughProperty("Label1")]
		private System.Windows.Forms.Label headerLabel;
		[AccessedThroughProperty("Label2")]
		private System.Windows.Forms.Label secondaryLabel;
		[AccessedThroughProperty("ProgramFilesBox")]
		private System.Windows.Forms.TextBox programFilesTextBox;
		[AccessedThroughProperty("ProgramDataTextBox")]
		private System.Windows.Forms.TextBox programDataTextBox;
		[AccessedThroughProperty("cmdChangeAppDataFolder")]
		private System.Windows.Forms.Button changeAppDataFolderButton;
		[AccessedThroughProperty("AppDataFolderBrowserDialog")]
		private System.Windows.Forms.FolderBrowserDialog appDataFolderBrowser;
		[AccessedThroughProperty("AppDataChangeFolderBaloonTip")]
		private System.Windows.Forms.ToolTip appDataChangeToolTip;
		[AccessedThroughProperty("lblModules")]
		private System.Windows.Forms.Label modulesLabel;
		[AccessedThroughProperty("tabModules")]
		private System.Windows.Forms.TabControl modulesTabControl;
		[AccessedThroughProperty("TabPage1")]
		private System.Windows.Forms.TabPage tabPage1;
		[AccessedThroughProperty("TabPage2")]
		private System.Windows.Forms.TabPage tabPage2;
		[AccessedThroughProperty("pnlModules")]
		private System.Windows.Forms.Panel modulesPanel;
		[AccessedThroughProperty("PnlLicenseDetails")]
		private System.Windows.Forms.Panel licenseDetailsPanel;
		[AccessedThroughProperty("txtExpiresOn")]
		private System.Windows.Forms.TextBox expiresOnTextBox;
		[AccessedThroughProperty("lblExpiresOn")]
		private System.Windows.Forms.Label expiresOnLabel;
		[AccessedThroughProperty("txtRemainingDays")]
		private System.Windows.Forms.TextBox remainingDaysTextBox;
		[AccessedThroughProperty("lblRemainingDays")]
		private System.Windows.Forms.Label remainingDaysLabel;
		[AccessedThroughProperty("txtValidTo")]
		private System.Windows.Forms.TextBox validToTextBox;
		[AccessedThroughProperty("lblValidTo")]
		private System.Windows.Forms.Label validToLabel;
		[AccessedThroughProperty("txtValidFrom")]
		private System.Windows.Forms.TextBox validFromTextBox;
		[AccessedThroughProperty("lblValidFrom")]
		private System.Windows.Forms.Label validFromLabel;
		[AccessedThroughProperty("rdoNo")]
		private System.Windows.Forms.RadioButton noRadioButton;
		[AccessedThroughProperty("rdoYes")]
		private System.Windows.Forms.RadioButton yesRadioButton;
		[AccessedThroughProperty("lblSubscriptionOrMaintenance")]
		private System.Windows.Forms.Label subscriptionOrMaintenanceLabel;
		[AccessedThroughProperty("lblDescription")]
		private System.Windows.Forms.Label descriptionLabel;
		[AccessedThroughProperty("txtLicenseType")]
		private System.Windows.Forms.TextBox licenseTypeTextBox;
		[AccessedThroughProperty("lblLicenseType")]
		private System.Windows.Forms.Label licenseTypeLabel;
		[AccessedThroughProperty("txtLicensedto")]
		private System.Windows.Forms.TextBox licensedToBox;
		[AccessedThroughProperty("lblLicensedto")]
		private System.Windows.Forms.Label licensedToLabel;
		[AccessedThroughProperty("pnlEvaluation")]
		private System.Windows.Forms.Panel evaluationPanel;
		[AccessedThroughProperty("txtEvalDuration")]
		private System.Windows.Forms.TextBox evalDurationTextBox;
		[AccessedThroughProperty("lblEvalDuration")]
		private System.Windows.Forms.Label evalDurationLabel;
		[AccessedThroughProperty("txtEvalRemainingDays")]
		private System.Windows.Forms.TextBox evalRemainingDaysTextBox;
		[AccessedThroughProperty("lblEvalRemainingDays")]
		private System.Windows.Forms.Label evalRemainingDaysLabel;
		[AccessedThroughProperty("lblEvalDescription")]
		private System.Windows.Forms.Label evalDescriptionLabel;
		[AccessedThroughProperty("txtEvalLicenseType")]
		private System.Windows.Forms.TextBox evalLicenseTypeTextBox;
		[AccessedThroughProperty("lblEvalLicenseType")]
		private System.Windows.Forms.Label evalLicenseTypeLabel;
		[AccessedThroughProperty("pnlExpiration")]
		private System.Windows.Forms.Panel expirationPanel;
		[AccessedThroughProperty("txtLicenseInfo")]
		private System.Windows.Forms.RichTextBox licenseInfoBox;
		[AccessedThroughProperty("txtCurrentDay")]
		private System.Windows.Forms.TextBox currentDayTextBox;
		[AccessedThroughProperty("lblCurrentDay")]
		private System.Windows.Forms.Label currentDayLabel;
		[AccessedThroughProperty("txtDescription")]
		private System.Windows.Forms.TextBox descriptionTextBox;
		[AccessedThroughProperty("txtEvalDescription")]
		private System.Windows.Forms.TextBox evalDescriptionTextBox;
		[AccessedThroughProperty("pnlNonModules")]
		private System.Windows.Forms.Panel nonModulesPanel;
		[AccessedThroughProperty("PnlSingleLicenseDetails")]
		private System.Windows.Forms.Panel singleLicenseDetailsPanel;
		[AccessedThroughProperty("lblSingleLicensedto")]
		private System.Windows.Forms.Label singleLicensedToLabel;
		[AccessedThroughProperty("txtSingleLicensedto")]
		private System.Windows.Forms.TextBox singleLicensedToTextBox;
		[AccessedThroughProperty("lblSingleLicenseType")]
		private System.Windows.Forms.Label singleLicenseTypeLabel;
		[AccessedThroughProperty("txtSingleLicenseType")]
		private System.Windows.Forms.TextBox singleLicenseTypeBox;
		[AccessedThroughProperty("lblSingleDescription")]
		private System.Windows.Forms.Label singleDescriptionLabel;
		[AccessedThroughProperty("lblSingleSubscriptionOrMaintenance")]
		private System.Windows.Forms.Label singleSubscriptionOrMaintenanceLabel;
		[AccessedThroughProperty("rdoSingleYes")]
		private System.Windows.Forms.RadioButton singleYesRadioButton;
		[AccessedThroughProperty("rdoSingleNO")]
		private System.Windows.Forms.RadioButton singleNoRadioButton;
		[AccessedThroughProperty("lblSingleValidFrom")]
		private System.Windows.Forms.Label singleValidFromLabel;
		[AccessedThroughProperty("txtSingleValidFrom")]
		private System.Windows.Forms.TextBox singleValidFromTextBox;
		[AccessedThroughProperty("lblSingleValidTo")]
		private System.Windows.Forms.Label singleValidToLabel;
		[AccessedThroughProperty("txtSingleValidTo")]
		private System.Windows.Forms.TextBox singleValidToTextBox;
		[AccessedThroughProperty("lblSingleRemainingDays")]
		private System.Windows.Forms.Label singleRemainingDaysLabel;
		[AccessedThroughProperty("txtSingleRemainingDays")]
		private System.Windows.Forms.TextBox singleRemainingDaysTextBox;
		[AccessedThroughProperty("lblSingleExpiresOn")]
		private System.Windows.Forms.Label singleExpiresOnLabel;
		[AccessedThroughProperty("txtSingleExpiresOn")]
		private System.Windows.Forms.TextBox singleExpiresOnTextBox;
		[AccessedThroughProperty("txtSingleDescription")]
		private System.Windows.Forms.TextBox singleDescriptionTextBox;
		[AccessedThroughProperty("pnlSingleEvaluation")]
		private System.Windows.Forms.Panel singleEvaluationPanel;
		[AccessedThroughProperty("lblSingleEvalLicenseType")]
		private System.Windows.Forms.Label singleEvalLicenseTypeLabel;
		[AccessedThroughProperty("txtSingleEvalLicenseType")]
		private System.Windows.Forms.TextBox singleEvalLicenseTypeTextBox;
		[AccessedThroughProperty("lblSingleEvalDescription")]
		private System.Windows.Forms.Label singleEvalDescriptionLabel;
		[AccessedThroughProperty("lblSingleEvalRemainingDays")]
		private System.Windows.Forms.Label singleEvalRemainingDaysLabel;
		[AccessedThroughProperty("txtSingleEvalRemainingDays")]
		private System.Windows.Forms.TextBox singleEvalRemainingDaysTextBox;
		[AccessedThroughProperty("lblSingleEvalDuration")]
		private System.Windows.Forms.Label singleEvalDurationLabel;
		[AccessedThroughProperty("txtSingleEvalDuration")]
		private System.Windows.Forms.TextBox singleEvalDurationTextBox;
		[AccessedThroughProperty("lblSingleCurrentDay")]
		private System.Windows.Forms.Label singleCurrentDayLabel;
		[AccessedThroughProperty("txtSingleCurrentDay")]
		private System.Windows.Forms.TextBox singleCurrentDayTextBox;
		[AccessedThroughProperty("txtSingleEvalDescription")]
		private System.Windows.Forms.TextBox singleEvalDescriptionTextBox;
		[AccessedThroughProperty("pnlSingleExpiration")]
		private System.Windows.Forms.Panel singleExpirationPanel;
		[AccessedThroughProperty("txtSingleLicenseInfo")]
		private System.Windows.Forms.RichTextBox singleLicenseInfoBox;
		[AccessedThroughProperty("lblComputerName")]
		private System.Windows.Forms.Label computerNameLabel;
		[AccessedThroughProperty("lblFullComputerName")]
		private System.Windows.Forms.Label fullComputerNameLabel;
		[AccessedThroughProperty("txtComputerName")]
		private System.Windows.Forms.TextBox computerNameTextBox;
		[AccessedThroughProperty("txtFullComputerName")]
		private System.Windows.Forms.TextBox fullComputerNameTextBox;
		[AccessedThroughProperty("grpSingle")]
		private System.Windows.Forms.GroupBox singleGroupBox;
		[AccessedThroughProperty("btnGetLicense")]
		private System.Windows.Forms.Button getLicenseButton;
		[AccessedThroughProperty("PnlSingleNFRConsultingLicenseDetails")]
		private System.Windows.Forms.Panel singleNfrConsultingDetailsPanel;
		[AccessedThroughProperty("txtSingleNFRCDescription")]
		private System.Windows.Forms.TextBox singleNfrcDescriptionTextBox;
		[AccessedThroughProperty("txtSingleNFRCExpriesOn")]
		private System.Windows.Forms.TextBox singleNfrcExpiresOnTextBox;
		[AccessedThroughProperty("txtSingleNFRCRemainingDays")]
		private System.Windows.Forms.TextBox singleNfrcRemainingDaysTextBox;
		[AccessedThroughProperty("txtSingleNFRCValidTo")]
		private System.Windows.Forms.TextBox singleNfrcValidToTextBox;
		[AccessedThroughProperty("txtSingleNFRCValidFrom")]
		private System.Windows.Forms.TextBox singleNfrcValidFromTextBox;
		[AccessedThroughProperty("txtSingleNFRCLicensedTo")]
		private System.Windows.Forms.TextBox singleNfrcLicensedToTextBox;
		[AccessedThroughProperty("txtSingleNFRCLicenseType")]
		private System.Windows.Forms.TextBox singleNfrcLicenseTypeTextBox;
		[AccessedThroughProperty("lblSingleNFRCDescription")]
		private System.Windows.Forms.Label singleNfrcDescriptionLabel;
		[AccessedThroughProperty("lblSingleNFRCExpriesOn")]
		private System.Windows.Forms.Label singleNfrcExpiresOnLabel;
		[AccessedThroughProperty("lblSingleNFRCRemainingDays")]
		private System.Windows.Forms.Label singleNfrcRemainingDaysLabel;
		[AccessedThroughProperty("lblSingleNFRCValidTo")]
		private System.Windows.Forms.Label singleNfrcValidToLabel;
		[AccessedThroughProperty("lblSingleNFRCValidFrom")]
		private System.Windows.Forms.Label singleNfrcValidFromLabel;
		[AccessedThroughProperty("lblSingleNFRCLicensedTo")]
		private System.Windows.Forms.Label singleNfrcLicensedToLabel;
		[AccessedThroughProperty("lblSingleNFRCLicenseType")]
		private System.Windows.Forms.Label singleNfrcLicenseTypeLabel;
		[AccessedThroughProperty("PnlNFRConsultingLicenseDetails")]
		private System.Windows.Forms.Panel nfrConsultingDetailsPanel;
		[AccessedThroughProperty("txtNFRCDescription")]
		private System.Windows.Forms.TextBox nfrcDescriptionTextBox;
		[AccessedThroughProperty("lblNFRCDescription")]
		private System.Windows.Forms.Label nfrcDescriptionLabel;
		[AccessedThroughProperty("txtNFRCExpiresOn")]
		private System.Windows.Forms.TextBox nfrcExpiresOnTextBox;
		[AccessedThroughProperty("lblNFRCExpiresOn")]
		private System.Windows.Forms.Label nfrcExpiresOnLabel;
		[AccessedThroughProperty("txtNFRCRemainingDays")]
		private System.Windows.Forms.TextBox nfrcRemainingDaysTextBox;
		[AccessedThroughProperty("lblNFRCRemainingDays")]
		private System.Windows.Forms.Label nfrcRemainingDaysLabel;
		[AccessedThroughProperty("lblNFRCValidTo")]
		private System.Windows.Forms.Label nfrcValidToLabel;
		[AccessedThroughProperty("txtNFRCValidTo")]
		private System.Windows.Forms.TextBox nfrcValidToTextBox;
		[AccessedThroughProperty("txtNFRCValidFrom")]
		private System.Windows.Forms.TextBox nfrcValidFromTextBox;
		[AccessedThroughProperty("lblNFRCValidFrom")]
		private System.Windows.Forms.Label nfrcValidFromLabel;
		[AccessedThroughProperty("lblNFRCLicenseType")]
		private System.Windows.Forms.Label nfrcLicenseTypeLabel;
		[AccessedThroughProperty("txtNFRCLicenseType")]
		private System.Windows.Forms.TextBox nfrcLicenseTypeTextBox;
		[AccessedThroughProperty("lblNFRCLicenseto")]
		private System.Windows.Forms.Label nfrcLicenseToLabel;
		[AccessedThroughProperty("txtNFRCLicenseto")]
		private System.Windows.Forms.TextBox nfrcLicenseToTextBox;
		[AccessedThroughProperty("PnlNFRValidDetails")]
		private System.Windows.Forms.Panel nfrValidDetailsPanel;
		[AccessedThroughProperty("lblSingleMaintanenceStatus")]
		private System.Windows.Forms.Label singleMaintenanceStatusLabel;
		[AccessedThroughProperty("PictureBox1")]
		private System.Windows.Forms.PictureBox logoPictureBox;
		[AccessedThroughProperty("txtProductBanner")]
		private System.Windows.Forms.TextBox productBannerTextBox;
		[AccessedThroughProperty("cmdLicenseAgreement")]
		private System.Windows.Forms.Button licenseAgreementButton;
		[AccessedThroughProperty("linkAgreement")]
		private System.Windows.Forms.LinkLabel agreementLinkLabel;
		[AccessedThroughProperty("lblPurchaseLink")]
		private System.Windows.Forms.LinkLabel purchaseLinkLabel;
		[AccessedThroughProperty("cmdUpgrade")]
		private System.Windows.Forms.Button upgradeButton;
		[AccessedThroughProperty("PnlSingleNFRValidDetails")]
		private System.Windows.Forms.Panel singleNfrValidDetailsPanel;
		[AccessedThroughProperty("txtMaintenanceStatus")]
		private System.Windows.Forms.TextBox maintenanceStatusTextBox;
		[AccessedThroughProperty("txtSingleMaintanenceStatus")]
		private System.Windows.Forms.TextBox singleMaintenanceStatusTextBox;
        [AccessedThroughProperty("lblSupport")]
        private System.Windows.Forms.Label supportLabel;
        [AccessedThroughProperty("Label3")]
        private System.Windows.Forms.Label footerLabel;

        private string moduleLicenseStatus;
        private string computerNameValue;
        private string licenseType;
        private string productName;
        private string description;
        private string licensedTo;
        private short evalDays;
        private string validToDate;
        private string activationDate;
        private string licenseStartDate;
        private string licenseEndDate;
        private string licenseFileInfo;
        private string licenseOwner;
        private string licenseKey;
        private string licenseVersion;
        private string licenseSerial;
        private string currentDayValue;
        private string licenseFeatures;
        private string licenseInfoValue;
        private string licenseEdition;
        private string programFilesPath;
        private string appDataPath;

        private Vss_LicEvaluation evaluation;

        //Delegates
        private Vss_LicEvaluation.AppDataFolderChangeCallback appDataFolderChanged;
        private Vss_LicEvaluation.UpgradeCallback upgradeRequested;

        private string appDataFolder;
        private bool showFolderTip;
        private string appDataFolderName;

        private List<string> moduleNames;
        private List<string> moduleVersions;
	}
}
