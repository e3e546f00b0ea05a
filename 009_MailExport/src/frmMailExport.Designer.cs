namespace MailExport
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using Microsoft.VisualBasic;
	using Microsoft.VisualBasic.CompilerServices;
	using System.Runtime.CompilerServices;
	using System.Security.Cryptography;
	using System.Security.Principal;
	using Microsoft.Exchange.WebServices.Data;
	using MailSuite.Support;
	using SPOnlineReporter;
	using ExchangeMailExtractor;
	using MailArchiver;
	public partial class frmMailExport : Form
	{
		public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
		{
			bool result = true;
			try
			{
				ZalvaVik.Vss_LicEvaluation vss_LicEvaluation = new ZalvaVik.Vss_LicEvaluation();
				string text = string.Concat(new string[]
				{
					Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
					"\\",
					"Pelvera",
					"\\",
					"Pelvera Office 365 Management Suite",
					"\\",
					"6x"
				});
				try
				{
					if (vss_LicEvaluation != null)
					{
						vss_LicEvaluation.SetAppPath(text);
						vss_LicEvaluation.ProductLongName = "Pelvera Office 365 Management Suite";
						vss_LicEvaluation.ProductShortName = "Office 365 Suite";
						vss_LicEvaluation.ProductVersion = "6.3";
						vss_LicEvaluation.ModuleName = strModuleName;
						vss_LicEvaluation.ModuleVersion = strModuleVersion;
						vss_LicEvaluation.ProductLogFilePath = string.Format("{0}\\Log\\{1}", this.GetLogFolder(), "Pelvera Office 365 Management Suite ErrorLog.txt");
						vss_LicEvaluation.SetCopyrightString("Copyright © 2015-2019 Pelvera Software Systems Private Limited. All Rights Reserved.");
						bool flag2 = false;
						vss_LicEvaluation.SetProductTitle("Pelvera Office 365 Management Suite", ref flag2);
						if (blnRegisterProduct)
						{
							short num = (short)vss_LicEvaluation.RegisterProduct();
							if (num != 0)
							{
								SPProduct.gVssEvalType = (SPProduct.VSSEvalType)num;
								Valuestore.gVssEvalType = (Valuestore.VSSEvalType)num;
							}
						}
						else
						{
							short t = 1;
							SPProduct.gVssEvalType = vss_LicEvaluation.Evaluation("Office 365 Suite", "6.1", t);
							Valuestore.gVssEvalType = vss_LicEvaluation.Evaluation("Office 365 Suite", "6.3", t);
						}
						try
						{
							if (strModuleName == "Exchange Reports")
							{
								try
								{
									Valuestore.ExchgEvalLimit = int.Parse(vss_LicEvaluation.LicenseLimit["records"]);
								}
								catch
								{
									Valuestore.ExchgEvalLimit = 0;
								}
							}
							else if (strModuleName == "SharePoint Reports")
							{
								try
								{
									Valuestore.SPEvalLimit = int.Parse(vss_LicEvaluation.LicenseLimit["records"]);
								}
								catch
								{
									Valuestore.SPEvalLimit = 0;
								}
							}
							else if (strModuleName == "Audit and Compliance Reports")
							{
								try
								{
									Valuestore.AuditEvalLimit = int.Parse(vss_LicEvaluation.LicenseLimit["records"]);
								}
								catch
								{
									Valuestore.AuditEvalLimit = 0;
								}
							}
							else if (strModuleName == "Microsoft Teams Reports")
							{
								try
								{
									Valuestore.TeamsRecordsLimit = int.Parse(vss_LicEvaluation.LicenseLimit["records"]);
								}
								catch
								{
									Valuestore.TeamsRecordsLimit = 0;
								}
							}
							else if (strModuleName == "Office 365 Export")
							{
								try
								{
									Valuestore.ExportMailBoxLimit = int.Parse(vss_LicEvaluation.LicenseLimit["mailboxes"]);
									Valuestore.ExportPublicFolderLimit = int.Parse(vss_LicEvaluation.LicenseLimit["public folders"]);
									Valuestore.ExportSubFolderLimit = int.Parse(vss_LicEvaluation.LicenseLimit["subfolders"]);
								}
								catch
								{
									Valuestore.ExportMailBoxLimit = 0;
									Valuestore.ExportPublicFolderLimit = 0;
									Valuestore.ExportSubFolderLimit = 0;
								}
							}
							else if (strModuleName == "Office 365 Manager")
							{
								try
								{
									Valuestore.MgrMailboxLimit = int.Parse(vss_LicEvaluation.LicenseLimit["mailboxes"]);
									Valuestore.MgrAdminRolesLimit = int.Parse(vss_LicEvaluation.LicenseLimit["admin roles"]);
									Valuestore.MgrGroupLimit = int.Parse(vss_LicEvaluation.LicenseLimit["groups"]);
									Valuestore.MgrRecordsLimit = int.Parse(vss_LicEvaluation.LicenseLimit["records"]);
									Valuestore.MgrUserAccountLimit = int.Parse(vss_LicEvaluation.LicenseLimit["user accounts"]);
								}
								catch
								{
									Valuestore.MgrMailboxLimit = 0;
									Valuestore.MgrAdminRolesLimit = 0;
									Valuestore.MgrGroupLimit = 0;
									Valuestore.MgrRecordsLimit = 0;
									Valuestore.MgrUserAccountLimit = 0;
								}
							}
						}
						catch
						{
						}
						SPProduct.gstrLicenseType = vss_LicEvaluation.LicenseType;
						Valuestore.gstrLicenseType = vss_LicEvaluation.LicenseType;
						SPProduct.gstrLicenseDisplayName = vss_LicEvaluation.LicenseDisplayName;
						SPProduct.gstrLicenseDescription = vss_LicEvaluation.LicenseDescription;
						SPProduct.gstrCustomerName = vss_LicEvaluation.CustomerName;
						SPProduct.gblnEvalExpired = vss_LicEvaluation.IsEvalPeriodExpired;
						if (SPProduct.gblnEvalExpired)
						{
							result = false;
						}
						switch (SPProduct.gVssEvalType)
						{
						case SPProduct.VSSEvalType.vssEvalTampered:
							SPProduct.giMaxEvalDays = vss_LicEvaluation.GetTotalPeriod();
							SPProduct.gblnEvalExpired = true;
							result = false;
							break;
						case SPProduct.VSSEvalType.vssGenuineEval:
							SPProduct.giMaxEvalDays = vss_LicEvaluation.GetTotalPeriod();
							if (!SPProduct.gblnEvalExpired)
							{
								SPProduct.giNthEvalDay = vss_LicEvaluation.GetNthDay();
							}
							SPProduct.gStr_EvalMesg = "This is a " + SPProduct.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
							SPProduct.GStr_EvalExpMesg = SPProduct.gStr_EvalMesg + " ";
							break;
						case SPProduct.VSSEvalType.vssGenuineEvalExpired:
							SPProduct.giMaxEvalDays = vss_LicEvaluation.GetTotalPeriod();
							if (!SPProduct.gblnEvalExpired)
							{
								SPProduct.giNthEvalDay = vss_LicEvaluation.GetNthDay();
							}
							break;
						case SPProduct.VSSEvalType.vssGenuineCorp:
							SPProduct.GB_IsCorporate = true;
							break;
						case SPProduct.VSSEvalType.vssGenuineFull:
							SPProduct.GB_FullVersion = true;
							break;
						}
						vss_LicEvaluation = null;
						if (SPProduct.gVssEvalType == SPProduct.VSSEvalType.vssGenuineFull || SPProduct.gVssEvalType == SPProduct.VSSEvalType.vssGenuineCorp || SPProduct.gVssEvalType == SPProduct.VSSEvalType.vssGenuineLicensed || SPProduct.gVssEvalType == SPProduct.VSSEvalType.vssGenuineEvalExpired)
						{
							SPProduct.GB_FullVersion = true;
						}
						else
						{
							SPProduct.GB_FullVersion = false;
						}
					}
				}
				catch (Exception)
				{
					MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					if (vss_LicEvaluation != null)
					{
						vss_LicEvaluation = null;
					}
					result = false;
				}
			}
			catch (Exception ex)
			{
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "CheckEval", ex.Message);
			}
			return result;
		}
		private string GetLogFolder()
		{
			try
			{
				string text = string.Concat(new string[]
				{
					Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
					"\\",
					"Pelvera",
					"\\",
					"Pelvera Office 365 Management Suite",
					"\\",
					"6x",
					"\\",
					"Config"
				});
				if (!Directory.Exists(text))
				{
					Directory.CreateDirectory(text);
				}
				string text2 = text + "\\settings.xml";
				if (!File.Exists(text2))
				{
					this.logFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + "\\" + "Pelvera Office 365 Management Suite";
				}
				else
				{
					System.Xml.Linq.XDocument xDocument = System.Xml.Linq.XDocument.Load(text2);
					using (IEnumerator<System.Xml.Linq.XElement> enumerator = (
						from root in xDocument.Descendants("AppdataFolder")
						select root).GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							System.Xml.Linq.XElement current = enumerator.Current;
							try
							{
								this.logFolder = current.Element("Location").Value;
							}
							catch (Exception ex)
							{
								Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("GetInventory", "EvalSiteRead", ex.Message);
							}
						}
					}
				}
				if (!Directory.Exists(this.logFolder))
				{
					Directory.CreateDirectory(this.logFolder);
				}
			}
			catch (Exception ex2)
			{
				Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("getinventory", "getlogfolder()", ex2.Message);
			}
			return this.logFolder;
		}
		private void opt_mailbox_Click(object sender, EventArgs e)
		{
			this.pnlConditionGrids.Visible = false;
			this.pnlAdvancedFilter.Enabled = false;
			this.chkCreatedToday.Enabled = false;
			this.chkModifiedSinceLastRun.Enabled = false;
			if (this.rdoAdvancedFilter.Checked)
			{
				this.pnlAdvancedFilter.Enabled = true;
				this.pnlConditionGrids.Visible = true;
				return;
			}
			this.chkCreatedToday.Enabled = true;
			this.chkModifiedSinceLastRun.Enabled = true;
		}
		private void frmMailExport_Load(object sender, EventArgs e)
		{
		}
		private void tb_sourceemailaddress_TextChanged(object sender, EventArgs e)
		{
		}
		private void tb_domain_TextChanged(object sender, EventArgs e)
		{
			this.pnlConditionGrids.Visible = false;
			this.pnlAdvancedFilter.Enabled = false;
			this.chkCreatedToday.Enabled = false;
			this.chkModifiedSinceLastRun.Enabled = false;
			if (this.rdoAdvancedFilter.Checked)
			{
				this.pnlAdvancedFilter.Enabled = true;
				this.pnlConditionGrids.Visible = true;
				return;
			}
			this.chkCreatedToday.Enabled = true;
			this.chkModifiedSinceLastRun.Enabled = true;
		}
		private void cb_appimpersonation_CheckedChanged(object sender, EventArgs e)
		{
		}
		private void lnkimpersonationsetup_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Process.Start("http://portal.example/resource-files/online-help/office-365-suite/scr/references/application-impersonation.htm");
			}
			catch
			{
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
