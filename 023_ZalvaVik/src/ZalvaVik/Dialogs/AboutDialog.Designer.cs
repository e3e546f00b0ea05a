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
		[DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblCopyRight = new System.Windows.Forms.Label();
			this.GroupBox1 = new System.Windows.Forms.GroupBox();
			this.lblProductBanner = new System.Windows.Forms.Label();
			this.cmdRegister = new System.Windows.Forms.Button();
			this.cmdClose = new System.Windows.Forms.Button();
			this.Label1 = new System.Windows.Forms.Label();
			this.Label2 = new System.Windows.Forms.Label();
			this.ProgramFilesBox = new System.Windows.Forms.TextBox();
			this.ProgramDataTextBox = new System.Windows.Forms.TextBox();
			this.cmdChangeAppDataFolder = new System.Windows.Forms.Button();
			this.AppDataFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.AppDataChangeFolderBaloonTip = new System.Windows.Forms.ToolTip(this.components);
			this.lblModules = new System.Windows.Forms.Label();
			this.tabModules = new System.Windows.Forms.TabControl();
			this.TabPage1 = new System.Windows.Forms.TabPage();
			this.TabPage2 = new System.Windows.Forms.TabPage();
			this.pnlModules = new System.Windows.Forms.Panel();
			this.PnlLicenseDetails = new System.Windows.Forms.Panel();
			this.txtExpiresOn = new System.Windows.Forms.TextBox();
			this.lblExpiresOn = new System.Windows.Forms.Label();
			this.txtRemainingDays = new System.Windows.Forms.TextBox();
			this.lblRemainingDays = new System.Windows.Forms.Label();
			this.txtValidTo = new System.Windows.Forms.TextBox();
			this.lblValidTo = new System.Windows.Forms.Label();
			this.txtValidFrom = new System.Windows.Forms.TextBox();
			this.lblValidFrom = new System.Windows.Forms.Label();
			this.rdoNo = new System.Windows.Forms.RadioButton();
			this.rdoYes = new System.Windows.Forms.RadioButton();
			this.lblSubscriptionOrMaintenance = new System.Windows.Forms.Label();
			this.lblDescription = new System.Windows.Forms.Label();
			this.txtLicenseType = new System.Windows.Forms.TextBox();
			this.lblLicenseType = new System.Windows.Forms.Label();
			this.txtLicensedto = new System.Windows.Forms.TextBox();
			this.lblLicensedto = new System.Windows.Forms.Label();
			this.pnlEvaluation = new System.Windows.Forms.Panel();
			this.txtEvalDuration = new System.Windows.Forms.TextBox();
			this.lblEvalDuration = new System.Windows.Forms.Label();
			this.txtEvalRemainingDays = new System.Windows.Forms.TextBox();
			this.lblEvalRemainingDays = new System.Windows.Forms.Label();
			this.lblEvalDescription = new System.Windows.Forms.Label();
			this.txtEvalLicenseType = new System.Windows.Forms.TextBox();
			this.lblEvalLicenseType = new System.Windows.Forms.Label();
			this.pnlExpiration = new System.Windows.Forms.Panel();
			this.txtLicenseInfo = new System.Windows.Forms.RichTextBox();
			this.txtCurrentDay = new System.Windows.Forms.TextBox();
			this.lblCurrentDay = new System.Windows.Forms.Label();
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.txtEvalDescription = new System.Windows.Forms.TextBox();
			this.pnlNonModules = new System.Windows.Forms.Panel();
			this.PnlSingleLicenseDetails = new System.Windows.Forms.Panel();
			this.lblSingleLicensedto = new System.Windows.Forms.Label();
			this.txtSingleLicensedto = new System.Windows.Forms.TextBox();
			this.lblSingleLicenseType = new System.Windows.Forms.Label();
			this.txtSingleLicenseType = new System.Windows.Forms.TextBox();
			this.lblSingleDescription = new System.Windows.Forms.Label();
			this.lblSingleSubscriptionOrMaintenance = new System.Windows.Forms.Label();
			this.rdoSingleYes = new System.Windows.Forms.RadioButton();
			this.rdoSingleNO = new System.Windows.Forms.RadioButton();
			this.lblSingleValidFrom = new System.Windows.Forms.Label();
			this.txtSingleValidFrom = new System.Windows.Forms.TextBox();
			this.lblSingleValidTo = new System.Windows.Forms.Label();
			this.txtSingleValidTo = new System.Windows.Forms.TextBox();
			this.lblSingleRemainingDays = new System.Windows.Forms.Label();
			this.txtSingleRemainingDays = new System.Windows.Forms.TextBox();
			this.lblSingleExpiresOn = new System.Windows.Forms.Label();
			this.txtSingleExpiresOn = new System.Windows.Forms.TextBox();
			this.txtSingleDescription = new System.Windows.Forms.TextBox();
			this.pnlSingleEvaluation = new System.Windows.Forms.Panel();
			this.lblSingleEvalLicenseType = new System.Windows.Forms.Label();
			this.txtSingleEvalLicenseType = new System.Windows.Forms.TextBox();
			this.lblSingleEvalDescription = new System.Windows.Forms.Label();
			this.lblSingleEvalRemainingDays = new System.Windows.Forms.Label();
			this.txtSingleEvalRemainingDays = new System.Windows.Forms.TextBox();
			this.lblSingleEvalDuration = new System.Windows.Forms.Label();
			this.txtSingleEvalDuration = new System.Windows.Forms.TextBox();
			this.lblSingleCurrentDay = new System.Windows.Forms.Label();
			this.txtSingleCurrentDay = new System.Windows.Forms.TextBox();
			this.txtSingleEvalDescription = new System.Windows.Forms.TextBox();
			this.pnlSingleExpiration = new System.Windows.Forms.Panel();
			this.txtSingleLicenseInfo = new System.Windows.Forms.RichTextBox();
			this.lblComputerName = new System.Windows.Forms.Label();
			this.lblFullComputerName = new System.Windows.Forms.Label();
			this.txtComputerName = new System.Windows.Forms.TextBox();
			this.txtFullComputerName = new System.Windows.Forms.TextBox();
			this.grpSingle = new System.Windows.Forms.GroupBox();
			this.btnGetLicense = new System.Windows.Forms.Button();
			this.PnlSingleNFRConsultingLicenseDetails = new System.Windows.Forms.Panel();
			this.txtSingleNFRCDescription = new System.Windows.Forms.TextBox();
			this.txtSingleNFRCExpriesOn = new System.Windows.Forms.TextBox();
			this.txtSingleNFRCRemainingDays = new System.Windows.Forms.TextBox();
			this.txtSingleNFRCValidTo = new System.Windows.Forms.TextBox();
			this.txtSingleNFRCValidFrom = new System.Windows.Forms.TextBox();
			this.txtSingleNFRCLicensedTo = new System.Windows.Forms.TextBox();
			this.txtSingleNFRCLicenseType = new System.Windows.Forms.TextBox();
			this.lblSingleNFRCDescription = new System.Windows.Forms.Label();
			this.lblSingleNFRCExpriesOn = new System.Windows.Forms.Label();
			this.lblSingleNFRCRemainingDays = new System.Windows.Forms.Label();
			this.lblSingleNFRCValidTo = new System.Windows.Forms.Label();
			this.lblSingleNFRCValidFrom = new System.Windows.Forms.Label();
			this.lblSingleNFRCLicensedTo = new System.Windows.Forms.Label();
			this.lblSingleNFRCLicenseType = new System.Windows.Forms.Label();
			this.PnlNFRConsultingLicenseDetails = new System.Windows.Forms.Panel();
			this.txtNFRCDescription = new System.Windows.Forms.TextBox();
			this.lblNFRCDescription = new System.Windows.Forms.Label();
			this.txtNFRCExpiresOn = new System.Windows.Forms.TextBox();
			this.lblNFRCExpiresOn = new System.Windows.Forms.Label();
			this.txtNFRCRemainingDays = new System.Windows.Forms.TextBox();
			this.lblNFRCRemainingDays = new System.Windows.Forms.Label();
			this.lblNFRCValidTo = new System.Windows.Forms.Label();
			this.txtNFRCValidTo = new System.Windows.Forms.TextBox();
			this.txtNFRCValidFrom = new System.Windows.Forms.TextBox();
			this.lblNFRCValidFrom = new System.Windows.Forms.Label();
			this.lblNFRCLicenseType = new System.Windows.Forms.Label();
			this.txtNFRCLicenseType = new System.Windows.Forms.TextBox();
			this.lblNFRCLicenseto = new System.Windows.Forms.Label();
			this.txtNFRCLicenseto = new System.Windows.Forms.TextBox();
			this.PnlNFRValidDetails = new System.Windows.Forms.Panel();
			this.lblSingleMaintanenceStatus = new System.Windows.Forms.Label();
			this.PictureBox1 = new System.Windows.Forms.PictureBox();
			this.txtProductBanner = new System.Windows.Forms.TextBox();
			this.cmdLicenseAgreement = new System.Windows.Forms.Button();
			this.linkAgreement = new System.Windows.Forms.LinkLabel();
			this.lblPurchaseLink = new System.Windows.Forms.LinkLabel();
			this.cmdUpgrade = new System.Windows.Forms.Button();
			this.PnlSingleNFRValidDetails = new System.Windows.Forms.Panel();
			this.txtMaintenanceStatus = new System.Windows.Forms.TextBox();
			this.txtSingleMaintanenceStatus = new System.Windows.Forms.TextBox();
			this.lblSupport = new System.Windows.Forms.Label();
			this.Label3 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			this.lblCopyRight.Location = new System.Drawing.Point(8, 8);
			this.lblCopyRight.Size = new System.Drawing.Size(190, 22);
			this.lblCopyRight.Name = "lblCopyRight";
			this.Controls.Add(this.lblCopyRight);
			this.lblProductBanner.Location = new System.Drawing.Point(208, 8);
			this.lblProductBanner.Size = new System.Drawing.Size(190, 22);
			this.lblProductBanner.Name = "lblProductBanner";
			this.Controls.Add(this.lblProductBanner);
			this.cmdRegister.Location = new System.Drawing.Point(8, 34);
			this.cmdRegister.Size = new System.Drawing.Size(190, 22);
			this.cmdRegister.Name = "cmdRegister";
			this.Controls.Add(this.cmdRegister);
			this.cmdClose.Location = new System.Drawing.Point(208, 34);
			this.cmdClose.Size = new System.Drawing.Size(190, 22);
			this.cmdClose.Name = "cmdClose";
			this.Controls.Add(this.cmdClose);
			this.Label1.Location = new System.Drawing.Point(8, 60);
			this.Label1.Size = new System.Drawing.Size(190, 22);
			this.Label1.Name = "Label1";
			this.Controls.Add(this.Label1);
			this.Label2.Location = new System.Drawing.Point(208, 60);
			this.Label2.Size = new System.Drawing.Size(190, 22);
			this.Label2.Name = "Label2";
			this.Controls.Add(this.Label2);
			this.ProgramFilesBox.Location = new System.Drawing.Point(8, 86);
			this.ProgramFilesBox.Size = new System.Drawing.Size(190, 22);
			this.ProgramFilesBox.Name = "ProgramFilesBox";
			this.Controls.Add(this.ProgramFilesBox);
			this.ProgramDataTextBox.Location = new System.Drawing.Point(208, 86);
			this.ProgramDataTextBox.Size = new System.Drawing.Size(190, 22);
			this.ProgramDataTextBox.Name = "ProgramDataTextBox";
			this.Controls.Add(this.ProgramDataTextBox);
			this.cmdChangeAppDataFolder.Location = new System.Drawing.Point(8, 112);
			this.cmdChangeAppDataFolder.Size = new System.Drawing.Size(190, 22);
			this.cmdChangeAppDataFolder.Name = "cmdChangeAppDataFolder";
			this.Controls.Add(this.cmdChangeAppDataFolder);
			this.lblModules.Location = new System.Drawing.Point(208, 112);
			this.lblModules.Size = new System.Drawing.Size(190, 22);
			this.lblModules.Name = "lblModules";
			this.Controls.Add(this.lblModules);
			this.lblComputerName.Location = new System.Drawing.Point(8, 138);
			this.lblComputerName.Size = new System.Drawing.Size(190, 22);
			this.lblComputerName.Name = "lblComputerName";
			this.Controls.Add(this.lblComputerName);
			this.lblFullComputerName.Location = new System.Drawing.Point(208, 138);
			this.lblFullComputerName.Size = new System.Drawing.Size(190, 22);
			this.lblFullComputerName.Name = "lblFullComputerName";
			this.Controls.Add(this.lblFullComputerName);
			this.txtComputerName.Location = new System.Drawing.Point(8, 164);
			this.txtComputerName.Size = new System.Drawing.Size(190, 22);
			this.txtComputerName.Name = "txtComputerName";
			this.Controls.Add(this.txtComputerName);
			this.txtFullComputerName.Location = new System.Drawing.Point(208, 164);
			this.txtFullComputerName.Size = new System.Drawing.Size(190, 22);
			this.txtFullComputerName.Name = "txtFullComputerName";
			this.Controls.Add(this.txtFullComputerName);
			this.btnGetLicense.Location = new System.Drawing.Point(8, 190);
			this.btnGetLicense.Size = new System.Drawing.Size(190, 22);
			this.btnGetLicense.Name = "btnGetLicense";
			this.Controls.Add(this.btnGetLicense);
			this.PictureBox1.Location = new System.Drawing.Point(208, 190);
			this.PictureBox1.Size = new System.Drawing.Size(190, 22);
			this.PictureBox1.Name = "PictureBox1";
			this.Controls.Add(this.PictureBox1);
			this.txtProductBanner.Location = new System.Drawing.Point(8, 216);
			this.txtProductBanner.Size = new System.Drawing.Size(190, 22);
			this.txtProductBanner.Name = "txtProductBanner";
			this.Controls.Add(this.txtProductBanner);
			this.cmdLicenseAgreement.Location = new System.Drawing.Point(208, 216);
			this.cmdLicenseAgreement.Size = new System.Drawing.Size(190, 22);
			this.cmdLicenseAgreement.Name = "cmdLicenseAgreement";
			this.Controls.Add(this.cmdLicenseAgreement);
			this.linkAgreement.Location = new System.Drawing.Point(8, 242);
			this.linkAgreement.Size = new System.Drawing.Size(190, 22);
			this.linkAgreement.Name = "linkAgreement";
			this.Controls.Add(this.linkAgreement);
			this.lblPurchaseLink.Location = new System.Drawing.Point(208, 242);
			this.lblPurchaseLink.Size = new System.Drawing.Size(190, 22);
			this.lblPurchaseLink.Name = "lblPurchaseLink";
			this.Controls.Add(this.lblPurchaseLink);
			this.cmdUpgrade.Location = new System.Drawing.Point(8, 268);
			this.cmdUpgrade.Size = new System.Drawing.Size(190, 22);
			this.cmdUpgrade.Name = "cmdUpgrade";
			this.Controls.Add(this.cmdUpgrade);
			this.lblSupport.Location = new System.Drawing.Point(208, 268);
			this.lblSupport.Size = new System.Drawing.Size(190, 22);
			this.lblSupport.Name = "lblSupport";
			this.Controls.Add(this.lblSupport);
			this.Label3.Location = new System.Drawing.Point(8, 294);
			this.Label3.Size = new System.Drawing.Size(190, 22);
			this.Label3.Name = "Label3";
			this.Controls.Add(this.Label3);
			this.GroupBox1.Location = new System.Drawing.Point(8, 320);
			this.GroupBox1.Size = new System.Drawing.Size(620, 320);
			this.GroupBox1.Name = "GroupBox1";
			this.Controls.Add(this.GroupBox1);
			this.tabModules.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabModules.Name = "tabModules";
			this.pnlModules.Controls.Add(this.tabModules);
			this.tabModules.TabPages.Add(this.TabPage1);
			this.tabModules.TabPages.Add(this.TabPage2);
			this.pnlModules.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlModules.Name = "pnlModules";
			this.GroupBox1.Controls.Add(this.pnlModules);
			this.pnlNonModules.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlNonModules.Name = "pnlNonModules";
			this.GroupBox1.Controls.Add(this.pnlNonModules);
			this.PnlLicenseDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PnlLicenseDetails.Name = "PnlLicenseDetails";
			this.TabPage1.Controls.Add(this.PnlLicenseDetails);
			this.pnlEvaluation.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlEvaluation.Name = "pnlEvaluation";
			this.TabPage1.Controls.Add(this.pnlEvaluation);
			this.pnlExpiration.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlExpiration.Name = "pnlExpiration";
			this.TabPage1.Controls.Add(this.pnlExpiration);
			this.PnlNFRConsultingLicenseDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PnlNFRConsultingLicenseDetails.Name = "PnlNFRConsultingLicenseDetails";
			this.TabPage1.Controls.Add(this.PnlNFRConsultingLicenseDetails);
			this.txtExpiresOn.Location = new System.Drawing.Point(8, 8);
			this.txtExpiresOn.Size = new System.Drawing.Size(190, 22);
			this.txtExpiresOn.Name = "txtExpiresOn";
			this.PnlLicenseDetails.Controls.Add(this.txtExpiresOn);
			this.lblExpiresOn.Location = new System.Drawing.Point(208, 8);
			this.lblExpiresOn.Size = new System.Drawing.Size(190, 22);
			this.lblExpiresOn.Name = "lblExpiresOn";
			this.PnlLicenseDetails.Controls.Add(this.lblExpiresOn);
			this.txtRemainingDays.Location = new System.Drawing.Point(8, 34);
			this.txtRemainingDays.Size = new System.Drawing.Size(190, 22);
			this.txtRemainingDays.Name = "txtRemainingDays";
			this.PnlLicenseDetails.Controls.Add(this.txtRemainingDays);
			this.lblRemainingDays.Location = new System.Drawing.Point(208, 34);
			this.lblRemainingDays.Size = new System.Drawing.Size(190, 22);
			this.lblRemainingDays.Name = "lblRemainingDays";
			this.PnlLicenseDetails.Controls.Add(this.lblRemainingDays);
			this.txtValidTo.Location = new System.Drawing.Point(8, 60);
			this.txtValidTo.Size = new System.Drawing.Size(190, 22);
			this.txtValidTo.Name = "txtValidTo";
			this.PnlLicenseDetails.Controls.Add(this.txtValidTo);
			this.lblValidTo.Location = new System.Drawing.Point(208, 60);
			this.lblValidTo.Size = new System.Drawing.Size(190, 22);
			this.lblValidTo.Name = "lblValidTo";
			this.PnlLicenseDetails.Controls.Add(this.lblValidTo);
			this.txtValidFrom.Location = new System.Drawing.Point(8, 86);
			this.txtValidFrom.Size = new System.Drawing.Size(190, 22);
			this.txtValidFrom.Name = "txtValidFrom";
			this.PnlLicenseDetails.Controls.Add(this.txtValidFrom);
			this.lblValidFrom.Location = new System.Drawing.Point(208, 86);
			this.lblValidFrom.Size = new System.Drawing.Size(190, 22);
			this.lblValidFrom.Name = "lblValidFrom";
			this.PnlLicenseDetails.Controls.Add(this.lblValidFrom);
			this.rdoNo.Location = new System.Drawing.Point(8, 112);
			this.rdoNo.Size = new System.Drawing.Size(190, 22);
			this.rdoNo.Name = "rdoNo";
			this.PnlLicenseDetails.Controls.Add(this.rdoNo);
			this.rdoYes.Location = new System.Drawing.Point(208, 112);
			this.rdoYes.Size = new System.Drawing.Size(190, 22);
			this.rdoYes.Name = "rdoYes";
			this.PnlLicenseDetails.Controls.Add(this.rdoYes);
			this.lblSubscriptionOrMaintenance.Location = new System.Drawing.Point(8, 138);
			this.lblSubscriptionOrMaintenance.Size = new System.Drawing.Size(190, 22);
			this.lblSubscriptionOrMaintenance.Name = "lblSubscriptionOrMaintenance";
			this.PnlLicenseDetails.Controls.Add(this.lblSubscriptionOrMaintenance);
			this.lblDescription.Location = new System.Drawing.Point(208, 138);
			this.lblDescription.Size = new System.Drawing.Size(190, 22);
			this.lblDescription.Name = "lblDescription";
			this.PnlLicenseDetails.Controls.Add(this.lblDescription);
			this.txtLicenseType.Location = new System.Drawing.Point(8, 164);
			this.txtLicenseType.Size = new System.Drawing.Size(190, 22);
			this.txtLicenseType.Name = "txtLicenseType";
			this.PnlLicenseDetails.Controls.Add(this.txtLicenseType);
			this.lblLicenseType.Location = new System.Drawing.Point(208, 164);
			this.lblLicenseType.Size = new System.Drawing.Size(190, 22);
			this.lblLicenseType.Name = "lblLicenseType";
			this.PnlLicenseDetails.Controls.Add(this.lblLicenseType);
			this.txtLicensedto.Location = new System.Drawing.Point(8, 190);
			this.txtLicensedto.Size = new System.Drawing.Size(190, 22);
			this.txtLicensedto.Name = "txtLicensedto";
			this.PnlLicenseDetails.Controls.Add(this.txtLicensedto);
			this.lblLicensedto.Location = new System.Drawing.Point(208, 190);
			this.lblLicensedto.Size = new System.Drawing.Size(190, 22);
			this.lblLicensedto.Name = "lblLicensedto";
			this.PnlLicenseDetails.Controls.Add(this.lblLicensedto);
			this.txtDescription.Location = new System.Drawing.Point(8, 216);
			this.txtDescription.Size = new System.Drawing.Size(190, 22);
			this.txtDescription.Name = "txtDescription";
			this.PnlLicenseDetails.Controls.Add(this.txtDescription);
			this.txtMaintenanceStatus.Location = new System.Drawing.Point(208, 216);
			this.txtMaintenanceStatus.Size = new System.Drawing.Size(190, 22);
			this.txtMaintenanceStatus.Name = "txtMaintenanceStatus";
			this.PnlLicenseDetails.Controls.Add(this.txtMaintenanceStatus);
			this.txtEvalDuration.Location = new System.Drawing.Point(8, 8);
			this.txtEvalDuration.Size = new System.Drawing.Size(190, 22);
			this.txtEvalDuration.Name = "txtEvalDuration";
			this.pnlEvaluation.Controls.Add(this.txtEvalDuration);
			this.lblEvalDuration.Location = new System.Drawing.Point(208, 8);
			this.lblEvalDuration.Size = new System.Drawing.Size(190, 22);
			this.lblEvalDuration.Name = "lblEvalDuration";
			this.pnlEvaluation.Controls.Add(this.lblEvalDuration);
			this.txtEvalRemainingDays.Location = new System.Drawing.Point(8, 34);
			this.txtEvalRemainingDays.Size = new System.Drawing.Size(190, 22);
			this.txtEvalRemainingDays.Name = "txtEvalRemainingDays";
			this.pnlEvaluation.Controls.Add(this.txtEvalRemainingDays);
			this.lblEvalRemainingDays.Location = new System.Drawing.Point(208, 34);
			this.lblEvalRemainingDays.Size = new System.Drawing.Size(190, 22);
			this.lblEvalRemainingDays.Name = "lblEvalRemainingDays";
			this.pnlEvaluation.Controls.Add(this.lblEvalRemainingDays);
			this.lblEvalDescription.Location = new System.Drawing.Point(8, 60);
			this.lblEvalDescription.Size = new System.Drawing.Size(190, 22);
			this.lblEvalDescription.Name = "lblEvalDescription";
			this.pnlEvaluation.Controls.Add(this.lblEvalDescription);
			this.txtEvalLicenseType.Location = new System.Drawing.Point(208, 60);
			this.txtEvalLicenseType.Size = new System.Drawing.Size(190, 22);
			this.txtEvalLicenseType.Name = "txtEvalLicenseType";
			this.pnlEvaluation.Controls.Add(this.txtEvalLicenseType);
			this.lblEvalLicenseType.Location = new System.Drawing.Point(8, 86);
			this.lblEvalLicenseType.Size = new System.Drawing.Size(190, 22);
			this.lblEvalLicenseType.Name = "lblEvalLicenseType";
			this.pnlEvaluation.Controls.Add(this.lblEvalLicenseType);
			this.txtCurrentDay.Location = new System.Drawing.Point(208, 86);
			this.txtCurrentDay.Size = new System.Drawing.Size(190, 22);
			this.txtCurrentDay.Name = "txtCurrentDay";
			this.pnlEvaluation.Controls.Add(this.txtCurrentDay);
			this.lblCurrentDay.Location = new System.Drawing.Point(8, 112);
			this.lblCurrentDay.Size = new System.Drawing.Size(190, 22);
			this.lblCurrentDay.Name = "lblCurrentDay";
			this.pnlEvaluation.Controls.Add(this.lblCurrentDay);
			this.txtEvalDescription.Location = new System.Drawing.Point(208, 112);
			this.txtEvalDescription.Size = new System.Drawing.Size(190, 22);
			this.txtEvalDescription.Name = "txtEvalDescription";
			this.pnlEvaluation.Controls.Add(this.txtEvalDescription);
			this.txtLicenseInfo.Location = new System.Drawing.Point(8, 8);
			this.txtLicenseInfo.Size = new System.Drawing.Size(190, 120);
			this.txtLicenseInfo.Name = "txtLicenseInfo";
			this.pnlExpiration.Controls.Add(this.txtLicenseInfo);
			this.PnlSingleLicenseDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PnlSingleLicenseDetails.Name = "PnlSingleLicenseDetails";
			this.grpSingle.Controls.Add(this.PnlSingleLicenseDetails);
			this.pnlSingleEvaluation.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlSingleEvaluation.Name = "pnlSingleEvaluation";
			this.grpSingle.Controls.Add(this.pnlSingleEvaluation);
			this.pnlSingleExpiration.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlSingleExpiration.Name = "pnlSingleExpiration";
			this.grpSingle.Controls.Add(this.pnlSingleExpiration);
			this.PnlSingleNFRConsultingLicenseDetails.Dock = System.Windows.Forms.DockStyle.Fill;
			this.PnlSingleNFRConsultingLicenseDetails.Name = "PnlSingleNFRConsultingLicenseDetails";
			this.grpSingle.Controls.Add(this.PnlSingleNFRConsultingLicenseDetails);
			this.lblSingleLicensedto.Location = new System.Drawing.Point(8, 8);
			this.lblSingleLicensedto.Size = new System.Drawing.Size(190, 22);
			this.lblSingleLicensedto.Name = "lblSingleLicensedto";
			this.PnlSingleLicenseDetails.Controls.Add(this.lblSingleLicensedto);
			this.txtSingleLicensedto.Location = new System.Drawing.Point(208, 8);
			this.txtSingleLicensedto.Size = new System.Drawing.Size(190, 22);
			this.txtSingleLicensedto.Name = "txtSingleLicensedto";
			this.PnlSingleLicenseDetails.Controls.Add(this.txtSingleLicensedto);
			this.lblSingleLicenseType.Location = new System.Drawing.Point(8, 34);
			this.lblSingleLicenseType.Size = new System.Drawing.Size(190, 22);
			this.lblSingleLicenseType.Name = "lblSingleLicenseType";
			this.PnlSingleLicenseDetails.Controls.Add(this.lblSingleLicenseType);
			this.txtSingleLicenseType.Location = new System.Drawing.Point(208, 34);
			this.txtSingleLicenseType.Size = new System.Drawing.Size(190, 22);
			this.txtSingleLicenseType.Name = "txtSingleLicenseType";
			this.PnlSingleLicenseDetails.Controls.Add(this.txtSingleLicenseType);
			this.lblSingleDescription.Location = new System.Drawing.Point(8, 60);
			this.lblSingleDescription.Size = new System.Drawing.Size(190, 22);
			this.lblSingleDescription.Name = "lblSingleDescription";
			this.PnlSingleLicenseDetails.Controls.Add(this.lblSingleDescription);
			this.lblSingleSubscriptionOrMaintenance.Location = new System.Drawing.Point(208, 60);
			this.lblSingleSubscriptionOrMaintenance.Size = new System.Drawing.Size(190, 22);
			this.lblSingleSubscriptionOrMaintenance.Name = "lblSingleSubscriptionOrMaintenance";
			this.PnlSingleLicenseDetails.Controls.Add(this.lblSingleSubscriptionOrMaintenance);
			this.rdoSingleYes.Location = new System.Drawing.Point(8, 86);
			this.rdoSingleYes.Size = new System.Drawing.Size(190, 22);
			this.rdoSingleYes.Name = "rdoSingleYes";
			this.PnlSingleLicenseDetails.Controls.Add(this.rdoSingleYes);
			this.rdoSingleNO.Location = new System.Drawing.Point(208, 86);
			this.rdoSingleNO.Size = new System.Drawing.Size(190, 22);
			this.rdoSingleNO.Name = "rdoSingleNO";
			this.PnlSingleLicenseDetails.Controls.Add(this.rdoSingleNO);
			this.lblSingleValidFrom.Location = new System.Drawing.Point(8, 112);
			this.lblSingleValidFrom.Size = new System.Drawing.Size(190, 22);
			this.lblSingleValidFrom.Name = "lblSingleValidFrom";
			this.PnlSingleLicenseDetails.Controls.Add(this.lblSingleValidFrom);
			this.txtSingleValidFrom.Location = new System.Drawing.Point(208, 112);
			this.txtSingleValidFrom.Size = new System.Drawing.Size(190, 22);
			this.txtSingleValidFrom.Name = "txtSingleValidFrom";
			this.PnlSingleLicenseDetails.Controls.Add(this.txtSingleValidFrom);
			this.lblSingleValidTo.Location = new System.Drawing.Point(8, 138);
			this.lblSingleValidTo.Size = new System.Drawing.Size(190, 22);
			this.lblSingleValidTo.Name = "lblSingleValidTo";
			this.PnlSingleLicenseDetails.Controls.Add(this.lblSingleValidTo);
			this.txtSingleValidTo.Location = new System.Drawing.Point(208, 138);
			this.txtSingleValidTo.Size = new System.Drawing.Size(190, 22);
			this.txtSingleValidTo.Name = "txtSingleValidTo";
			this.PnlSingleLicenseDetails.Controls.Add(this.txtSingleValidTo);
			this.lblSingleRemainingDays.Location = new System.Drawing.Point(8, 164);
			this.lblSingleRemainingDays.Size = new System.Drawing.Size(190, 22);
			this.lblSingleRemainingDays.Name = "lblSingleRemainingDays";
			this.PnlSingleLicenseDetails.Controls.Add(this.lblSingleRemainingDays);
			this.txtSingleRemainingDays.Location = new System.Drawing.Point(208, 164);
			this.txtSingleRemainingDays.Size = new System.Drawing.Size(190, 22);
			this.txtSingleRemainingDays.Name = "txtSingleRemainingDays";
			this.PnlSingleLicenseDetails.Controls.Add(this.txtSingleRemainingDays);
			this.lblSingleExpiresOn.Location = new System.Drawing.Point(8, 190);
			this.lblSingleExpiresOn.Size = new System.Drawing.Size(190, 22);
			this.lblSingleExpiresOn.Name = "lblSingleExpiresOn";
			this.PnlSingleLicenseDetails.Controls.Add(this.lblSingleExpiresOn);
			this.txtSingleExpiresOn.Location = new System.Drawing.Point(208, 190);
			this.txtSingleExpiresOn.Size = new System.Drawing.Size(190, 22);
			this.txtSingleExpiresOn.Name = "txtSingleExpiresOn";
			this.PnlSingleLicenseDetails.Controls.Add(this.txtSingleExpiresOn);
			this.txtSingleDescription.Location = new System.Drawing.Point(8, 216);
			this.txtSingleDescription.Size = new System.Drawing.Size(190, 22);
			this.txtSingleDescription.Name = "txtSingleDescription";
			this.PnlSingleLicenseDetails.Controls.Add(this.txtSingleDescription);
			this.lblSingleMaintanenceStatus.Location = new System.Drawing.Point(208, 216);
			this.lblSingleMaintanenceStatus.Size = new System.Drawing.Size(190, 22);
			this.lblSingleMaintanenceStatus.Name = "lblSingleMaintanenceStatus";
			this.PnlSingleLicenseDetails.Controls.Add(this.lblSingleMaintanenceStatus);
			this.txtSingleMaintanenceStatus.Location = new System.Drawing.Point(8, 242);
			this.txtSingleMaintanenceStatus.Size = new System.Drawing.Size(190, 22);
			this.txtSingleMaintanenceStatus.Name = "txtSingleMaintanenceStatus";
			this.PnlSingleLicenseDetails.Controls.Add(this.txtSingleMaintanenceStatus);
			this.lblSingleEvalLicenseType.Location = new System.Drawing.Point(8, 8);
			this.lblSingleEvalLicenseType.Size = new System.Drawing.Size(190, 22);
			this.lblSingleEvalLicenseType.Name = "lblSingleEvalLicenseType";
			this.pnlSingleEvaluation.Controls.Add(this.lblSingleEvalLicenseType);
			this.txtSingleEvalLicenseType.Location = new System.Drawing.Point(208, 8);
			this.txtSingleEvalLicenseType.Size = new System.Drawing.Size(190, 22);
			this.txtSingleEvalLicenseType.Name = "txtSingleEvalLicenseType";
			this.pnlSingleEvaluation.Controls.Add(this.txtSingleEvalLicenseType);
			this.lblSingleEvalDescription.Location = new System.Drawing.Point(8, 34);
			this.lblSingleEvalDescription.Size = new System.Drawing.Size(190, 22);
			this.lblSingleEvalDescription.Name = "lblSingleEvalDescription";
			this.pnlSingleEvaluation.Controls.Add(this.lblSingleEvalDescription);
			this.lblSingleEvalRemainingDays.Location = new System.Drawing.Point(208, 34);
			this.lblSingleEvalRemainingDays.Size = new System.Drawing.Size(190, 22);
			this.lblSingleEvalRemainingDays.Name = "lblSingleEvalRemainingDays";
			this.pnlSingleEvaluation.Controls.Add(this.lblSingleEvalRemainingDays);
			this.txtSingleEvalRemainingDays.Location = new System.Drawing.Point(8, 60);
			this.txtSingleEvalRemainingDays.Size = new System.Drawing.Size(190, 22);
			this.txtSingleEvalRemainingDays.Name = "txtSingleEvalRemainingDays";
			this.pnlSingleEvaluation.Controls.Add(this.txtSingleEvalRemainingDays);
			this.lblSingleEvalDuration.Location = new System.Drawing.Point(208, 60);
			this.lblSingleEvalDuration.Size = new System.Drawing.Size(190, 22);
			this.lblSingleEvalDuration.Name = "lblSingleEvalDuration";
			this.pnlSingleEvaluation.Controls.Add(this.lblSingleEvalDuration);
			this.txtSingleEvalDuration.Location = new System.Drawing.Point(8, 86);
			this.txtSingleEvalDuration.Size = new System.Drawing.Size(190, 22);
			this.txtSingleEvalDuration.Name = "txtSingleEvalDuration";
			this.pnlSingleEvaluation.Controls.Add(this.txtSingleEvalDuration);
			this.lblSingleCurrentDay.Location = new System.Drawing.Point(208, 86);
			this.lblSingleCurrentDay.Size = new System.Drawing.Size(190, 22);
			this.lblSingleCurrentDay.Name = "lblSingleCurrentDay";
			this.pnlSingleEvaluation.Controls.Add(this.lblSingleCurrentDay);
			this.txtSingleCurrentDay.Location = new System.Drawing.Point(8, 112);
			this.txtSingleCurrentDay.Size = new System.Drawing.Size(190, 22);
			this.txtSingleCurrentDay.Name = "txtSingleCurrentDay";
			this.pnlSingleEvaluation.Controls.Add(this.txtSingleCurrentDay);
			this.txtSingleEvalDescription.Location = new System.Drawing.Point(208, 112);
			this.txtSingleEvalDescription.Size = new System.Drawing.Size(190, 22);
			this.txtSingleEvalDescription.Name = "txtSingleEvalDescription";
			this.pnlSingleEvaluation.Controls.Add(this.txtSingleEvalDescription);
			this.txtSingleLicenseInfo.Location = new System.Drawing.Point(8, 8);
			this.txtSingleLicenseInfo.Size = new System.Drawing.Size(190, 120);
			this.txtSingleLicenseInfo.Name = "txtSingleLicenseInfo";
			this.pnlSingleExpiration.Controls.Add(this.txtSingleLicenseInfo);
			this.grpSingle.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grpSingle.Name = "grpSingle";
			this.pnlNonModules.Controls.Add(this.grpSingle);
			this.txtSingleNFRCDescription.Location = new System.Drawing.Point(8, 8);
			this.txtSingleNFRCDescription.Size = new System.Drawing.Size(190, 22);
			this.txtSingleNFRCDescription.Name = "txtSingleNFRCDescription";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.txtSingleNFRCDescription);
			this.txtSingleNFRCExpriesOn.Location = new System.Drawing.Point(208, 8);
			this.txtSingleNFRCExpriesOn.Size = new System.Drawing.Size(190, 22);
			this.txtSingleNFRCExpriesOn.Name = "txtSingleNFRCExpriesOn";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.txtSingleNFRCExpriesOn);
			this.txtSingleNFRCRemainingDays.Location = new System.Drawing.Point(8, 34);
			this.txtSingleNFRCRemainingDays.Size = new System.Drawing.Size(190, 22);
			this.txtSingleNFRCRemainingDays.Name = "txtSingleNFRCRemainingDays";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.txtSingleNFRCRemainingDays);
			this.txtSingleNFRCValidTo.Location = new System.Drawing.Point(208, 34);
			this.txtSingleNFRCValidTo.Size = new System.Drawing.Size(190, 22);
			this.txtSingleNFRCValidTo.Name = "txtSingleNFRCValidTo";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.txtSingleNFRCValidTo);
			this.txtSingleNFRCValidFrom.Location = new System.Drawing.Point(8, 60);
			this.txtSingleNFRCValidFrom.Size = new System.Drawing.Size(190, 22);
			this.txtSingleNFRCValidFrom.Name = "txtSingleNFRCValidFrom";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.txtSingleNFRCValidFrom);
			this.txtSingleNFRCLicensedTo.Location = new System.Drawing.Point(208, 60);
			this.txtSingleNFRCLicensedTo.Size = new System.Drawing.Size(190, 22);
			this.txtSingleNFRCLicensedTo.Name = "txtSingleNFRCLicensedTo";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.txtSingleNFRCLicensedTo);
			this.txtSingleNFRCLicenseType.Location = new System.Drawing.Point(8, 86);
			this.txtSingleNFRCLicenseType.Size = new System.Drawing.Size(190, 22);
			this.txtSingleNFRCLicenseType.Name = "txtSingleNFRCLicenseType";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.txtSingleNFRCLicenseType);
			this.lblSingleNFRCDescription.Location = new System.Drawing.Point(208, 86);
			this.lblSingleNFRCDescription.Size = new System.Drawing.Size(190, 22);
			this.lblSingleNFRCDescription.Name = "lblSingleNFRCDescription";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.lblSingleNFRCDescription);
			this.lblSingleNFRCExpriesOn.Location = new System.Drawing.Point(8, 112);
			this.lblSingleNFRCExpriesOn.Size = new System.Drawing.Size(190, 22);
			this.lblSingleNFRCExpriesOn.Name = "lblSingleNFRCExpriesOn";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.lblSingleNFRCExpriesOn);
			this.lblSingleNFRCRemainingDays.Location = new System.Drawing.Point(208, 112);
			this.lblSingleNFRCRemainingDays.Size = new System.Drawing.Size(190, 22);
			this.lblSingleNFRCRemainingDays.Name = "lblSingleNFRCRemainingDays";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.lblSingleNFRCRemainingDays);
			this.lblSingleNFRCValidTo.Location = new System.Drawing.Point(8, 138);
			this.lblSingleNFRCValidTo.Size = new System.Drawing.Size(190, 22);
			this.lblSingleNFRCValidTo.Name = "lblSingleNFRCValidTo";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.lblSingleNFRCValidTo);
			this.lblSingleNFRCValidFrom.Location = new System.Drawing.Point(208, 138);
			this.lblSingleNFRCValidFrom.Size = new System.Drawing.Size(190, 22);
			this.lblSingleNFRCValidFrom.Name = "lblSingleNFRCValidFrom";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.lblSingleNFRCValidFrom);
			this.lblSingleNFRCLicensedTo.Location = new System.Drawing.Point(8, 164);
			this.lblSingleNFRCLicensedTo.Size = new System.Drawing.Size(190, 22);
			this.lblSingleNFRCLicensedTo.Name = "lblSingleNFRCLicensedTo";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.lblSingleNFRCLicensedTo);
			this.lblSingleNFRCLicenseType.Location = new System.Drawing.Point(208, 164);
			this.lblSingleNFRCLicenseType.Size = new System.Drawing.Size(190, 22);
			this.lblSingleNFRCLicenseType.Name = "lblSingleNFRCLicenseType";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.lblSingleNFRCLicenseType);
			this.PnlSingleNFRValidDetails.Location = new System.Drawing.Point(8, 190);
			this.PnlSingleNFRValidDetails.Size = new System.Drawing.Size(190, 120);
			this.PnlSingleNFRValidDetails.Name = "PnlSingleNFRValidDetails";
			this.PnlSingleNFRConsultingLicenseDetails.Controls.Add(this.PnlSingleNFRValidDetails);
			this.txtNFRCDescription.Location = new System.Drawing.Point(8, 8);
			this.txtNFRCDescription.Size = new System.Drawing.Size(190, 22);
			this.txtNFRCDescription.Name = "txtNFRCDescription";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.txtNFRCDescription);
			this.lblNFRCDescription.Location = new System.Drawing.Point(208, 8);
			this.lblNFRCDescription.Size = new System.Drawing.Size(190, 22);
			this.lblNFRCDescription.Name = "lblNFRCDescription";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.lblNFRCDescription);
			this.txtNFRCExpiresOn.Location = new System.Drawing.Point(8, 34);
			this.txtNFRCExpiresOn.Size = new System.Drawing.Size(190, 22);
			this.txtNFRCExpiresOn.Name = "txtNFRCExpiresOn";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.txtNFRCExpiresOn);
			this.lblNFRCExpiresOn.Location = new System.Drawing.Point(208, 34);
			this.lblNFRCExpiresOn.Size = new System.Drawing.Size(190, 22);
			this.lblNFRCExpiresOn.Name = "lblNFRCExpiresOn";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.lblNFRCExpiresOn);
			this.txtNFRCRemainingDays.Location = new System.Drawing.Point(8, 60);
			this.txtNFRCRemainingDays.Size = new System.Drawing.Size(190, 22);
			this.txtNFRCRemainingDays.Name = "txtNFRCRemainingDays";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.txtNFRCRemainingDays);
			this.lblNFRCRemainingDays.Location = new System.Drawing.Point(208, 60);
			this.lblNFRCRemainingDays.Size = new System.Drawing.Size(190, 22);
			this.lblNFRCRemainingDays.Name = "lblNFRCRemainingDays";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.lblNFRCRemainingDays);
			this.lblNFRCValidTo.Location = new System.Drawing.Point(8, 86);
			this.lblNFRCValidTo.Size = new System.Drawing.Size(190, 22);
			this.lblNFRCValidTo.Name = "lblNFRCValidTo";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.lblNFRCValidTo);
			this.txtNFRCValidTo.Location = new System.Drawing.Point(208, 86);
			this.txtNFRCValidTo.Size = new System.Drawing.Size(190, 22);
			this.txtNFRCValidTo.Name = "txtNFRCValidTo";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.txtNFRCValidTo);
			this.txtNFRCValidFrom.Location = new System.Drawing.Point(8, 112);
			this.txtNFRCValidFrom.Size = new System.Drawing.Size(190, 22);
			this.txtNFRCValidFrom.Name = "txtNFRCValidFrom";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.txtNFRCValidFrom);
			this.lblNFRCValidFrom.Location = new System.Drawing.Point(208, 112);
			this.lblNFRCValidFrom.Size = new System.Drawing.Size(190, 22);
			this.lblNFRCValidFrom.Name = "lblNFRCValidFrom";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.lblNFRCValidFrom);
			this.lblNFRCLicenseType.Location = new System.Drawing.Point(8, 138);
			this.lblNFRCLicenseType.Size = new System.Drawing.Size(190, 22);
			this.lblNFRCLicenseType.Name = "lblNFRCLicenseType";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.lblNFRCLicenseType);
			this.txtNFRCLicenseType.Location = new System.Drawing.Point(208, 138);
			this.txtNFRCLicenseType.Size = new System.Drawing.Size(190, 22);
			this.txtNFRCLicenseType.Name = "txtNFRCLicenseType";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.txtNFRCLicenseType);
			this.lblNFRCLicenseto.Location = new System.Drawing.Point(8, 164);
			this.lblNFRCLicenseto.Size = new System.Drawing.Size(190, 22);
			this.lblNFRCLicenseto.Name = "lblNFRCLicenseto";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.lblNFRCLicenseto);
			this.txtNFRCLicenseto.Location = new System.Drawing.Point(208, 164);
			this.txtNFRCLicenseto.Size = new System.Drawing.Size(190, 22);
			this.txtNFRCLicenseto.Name = "txtNFRCLicenseto";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.txtNFRCLicenseto);
			this.PnlNFRValidDetails.Location = new System.Drawing.Point(8, 190);
			this.PnlNFRValidDetails.Size = new System.Drawing.Size(190, 120);
			this.PnlNFRValidDetails.Name = "PnlNFRValidDetails";
			this.PnlNFRConsultingLicenseDetails.Controls.Add(this.PnlNFRValidDetails);
			this.lblModules.Text = "Modules";
			this.lblExpiresOn.Text = "Expires on:";
			this.lblRemainingDays.Text = "Remaining days:";
			this.lblValidTo.Text = "Valid to:";
			this.lblValidFrom.Text = "Valid from:";
			this.lblSubscriptionOrMaintenance.Text = "Subscription or maintenance:";
			this.lblDescription.Text = "Description:";
			this.lblLicenseType.Text = "License type:";
			this.lblLicensedto.Text = "Licensed to:";
			this.lblEvalDuration.Text = "Evaluation duration:";
			this.lblEvalRemainingDays.Text = "Evaluation remaining days:";
			this.lblEvalDescription.Text = "Evaluation description:";
			this.lblEvalLicenseType.Text = "Evaluation license type:";
			this.lblCurrentDay.Text = "Current day:";
			this.lblSingleLicensedto.Text = "Licensed to:";
			this.lblSingleLicenseType.Text = "License type:";
			this.lblSingleDescription.Text = "Description:";
			this.lblSingleSubscriptionOrMaintenance.Text = "Subscription or maintenance:";
			this.lblSingleValidFrom.Text = "Valid from:";
			this.lblSingleValidTo.Text = "Valid to:";
			this.lblSingleRemainingDays.Text = "Remaining days:";
			this.lblSingleExpiresOn.Text = "Expires on:";
			this.lblSingleEvalLicenseType.Text = "Evaluation license type:";
			this.lblSingleEvalDescription.Text = "Evaluation description:";
			this.lblSingleEvalRemainingDays.Text = "Evaluation remaining days:";
			this.lblSingleEvalDuration.Text = "Evaluation duration:";
			this.lblSingleCurrentDay.Text = "Current day:";
			this.lblComputerName.Text = "Computer name:";
			this.lblFullComputerName.Text = "Full computer name:";
			this.lblSingleNFRCDescription.Text = "Description:";
			this.lblSingleNFRCExpriesOn.Text = "Expires on:";
			this.lblSingleNFRCRemainingDays.Text = "Remaining days:";
			this.lblSingleNFRCValidTo.Text = "Valid to:";
			this.lblSingleNFRCValidFrom.Text = "Valid from:";
			this.lblSingleNFRCLicensedTo.Text = "Licensed to:";
			this.lblSingleNFRCLicenseType.Text = "License type:";
			this.lblNFRCDescription.Text = "Description:";
			this.lblNFRCExpiresOn.Text = "Expires on:";
			this.lblNFRCRemainingDays.Text = "Remaining days:";
			this.lblNFRCValidTo.Text = "Valid to:";
			this.lblNFRCValidFrom.Text = "Valid from:";
			this.lblNFRCLicenseType.Text = "License type:";
			this.lblNFRCLicenseto.Text = "Licensed to:";
			this.lblSingleMaintanenceStatus.Text = "Maintenance status:";
			this.linkAgreement.Text = "License agreement";
			this.lblPurchaseLink.Text = "Purchase";
			this.lblSupport.Text = "Support";
			this.rdoYes.Text = "Yes";
			this.rdoNo.Text = "No";
			this.rdoSingleYes.Text = "Yes";
			this.rdoSingleNO.Text = "No";
			this.cmdClose.Text = "&Close";
			this.cmdClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdRegister.Text = "&Register...";
			this.btnGetLicense.Text = "&Get License...";
			this.cmdChangeAppDataFolder.Text = "C&hange...";
			this.cmdLicenseAgreement.Text = "&License Agreement";
			this.CancelButton = this.cmdClose;
			this.ClientSize = new System.Drawing.Size(640, 656);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}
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
