using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using SPOnlineReporter;
using MailSuite.Support;
using ZalvaVik;
using Pelvera.Office.Application.Logging;

namespace LicenseManager
{
    /// <summary>
    /// Licensing class
    /// </summary>
    public partial class frmLicenses : Form
    {
        /// <summary>
        /// Evaluation process
        /// </summary>
        /// <param name="blnRegisterProduct">whether the product is to be registered</param>
        /// <param name="strModuleName">module name</param>
        /// <param name="strModuleVersion">module version</param>
        public bool CheckEval(bool blnRegisterProduct = false, string strModuleName = "", string strModuleVersion = "")
        {
            bool blnValidation = true;
            try
            {
                Vss_LicEvaluation lobjLicEvaluation = new Vss_LicEvaluation();
                String strAppPath;
                strAppPath = string.Format(@"{0}\{1}\{2}\{3}", new string[] {Environment.GetFolderPath(
                                                    Environment.SpecialFolder.CommonApplicationData),
                                                    "Pelvera",
                                                    "Pelvera Office 365 Management Suite",
                                                    "6x"
                                                });
                try
                {
                    if (lobjLicEvaluation != null)
                    {
                        lobjLicEvaluation.SetAppPath(strAppPath);
                        lobjLicEvaluation.ProductLongName = "Pelvera Office 365 Management Suite";
                        lobjLicEvaluation.ProductShortName = "Office 365 Suite";
                        lobjLicEvaluation.ProductVersion = "6.3";
                        lobjLicEvaluation.ModuleName = strModuleName;
                        lobjLicEvaluation.ModuleVersion = strModuleVersion;
                        string strLogFOlder = getLogFOlder();
                        lobjLicEvaluation.ProductLogFilePath = string.Format(@"{0}\Log\Pelvera Office 365 Management Suite ErrorLog.txt", strLogFOlder);
                        lobjLicEvaluation.SetCopyrightString("Copyright © 2015-2021 Pelvera Software Systems Private Limited. All Rights Reserved.");
                        bool blnErr = false;

                        lobjLicEvaluation.SetProductTitle("Pelvera Office 365 Management Suite", ref blnErr);

                        if (blnRegisterProduct)
                        {
                            short iEvalType = (short)lobjLicEvaluation.RegisterProduct();
                            if (iEvalType != 0)
                            {
                                SPProduct.gVssEvalType = (SPProduct.VSSEvalType)iEvalType;
                                Valuestore.gVssEvalType = (Valuestore.VSSEvalType)iEvalType;
                            }
                        }
                        else
                        {
                            short iEvalType = 1;
                            SPProduct.gVssEvalType = lobjLicEvaluation.Evaluation("Office 365 Suite", "6.1", iEvalType);
                            Valuestore.gVssEvalType = lobjLicEvaluation.Evaluation("Office 365 Suite", "6.3", iEvalType);
                        }

                        try
                        {
                            if (strModuleName == "Exchange Reports")
                            {
                                try
                                {
                                    Valuestore.ExchgEvalLimit = int.Parse(lobjLicEvaluation.LicenseLimit["records"].ToString());
                                }
                                catch { Valuestore.ExchgEvalLimit = 0; }
                            }
                            else if (strModuleName == "SharePoint Reports")
                            {
                                 try
                                {
                                    Valuestore.SPEvalLimit = int.Parse(lobjLicEvaluation.LicenseLimit["records"].ToString());
                                }
                                catch { Valuestore.SPEvalLimit = 0; }
                            }
                            else if (strModuleName == "Audit and Compliance Reports")
                            {
                                try
                                {
                                    Valuestore.AuditEvalLimit = int.Parse(lobjLicEvaluation.LicenseLimit["records"].ToString());
                                }
                                catch { Valuestore.AuditEvalLimit = 0; }
                            }
                            else if (strModuleName == "Microsoft Teams Reports")
                            {
                                try
                                {
                                    Valuestore.TeamsRecordsLimit = int.Parse(lobjLicEvaluation.LicenseLimit["records"].ToString());
                                }
                                catch { Valuestore.TeamsRecordsLimit = 0; }
                            }
                            else if (strModuleName == "Office 365 Export")
                            {
                                try
                                {
                                    Valuestore.ExportMailBoxLimit = int.Parse(lobjLicEvaluation.LicenseLimit["mailboxes"].ToString());
                                    Valuestore.ExportPublicFolderLimit = int.Parse(lobjLicEvaluation.LicenseLimit["public folders"].ToString());
                                    Valuestore.ExportSubFolderLimit = int.Parse(lobjLicEvaluation.LicenseLimit["subfolders"].ToString());
                                }
                                catch { 
                                    Valuestore.ExportMailBoxLimit = 0;
                                    Valuestore.ExportPublicFolderLimit = 0;
                                    Valuestore.ExportSubFolderLimit = 0; 
                                }
                            }
                            else if (strModuleName == "Office 365 Manager")
                            {
                                try
                                {
                                    Valuestore.MgrMailboxLimit = int.Parse(lobjLicEvaluation.LicenseLimit["mailboxes"].ToString());
                                    Valuestore.MgrAdminRolesLimit = int.Parse(lobjLicEvaluation.LicenseLimit["admin roles"].ToString());
                                    Valuestore.MgrGroupLimit = int.Parse(lobjLicEvaluation.LicenseLimit["groups"].ToString());
                                    Valuestore.MgrRecordsLimit = int.Parse(lobjLicEvaluation.LicenseLimit["records"].ToString());
                                    Valuestore.MgrUserAccountLimit = int.Parse(lobjLicEvaluation.LicenseLimit["user accounts"].ToString());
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

                        SPProduct.gstrLicenseType = lobjLicEvaluation.LicenseType;
                        Valuestore.gstrLicenseType = lobjLicEvaluation.LicenseType;
                        SPProduct.gstrLicenseDisplayName = lobjLicEvaluation.LicenseDisplayName;
                        SPProduct.gstrLicenseDescription = lobjLicEvaluation.LicenseDescription;
                        SPProduct.gstrCustomerName = lobjLicEvaluation.CustomerName;
                        SPProduct.gblnEvalExpired = lobjLicEvaluation.IsEvalPeriodExpired;

                        if (SPProduct.gblnEvalExpired)
                        {
                            blnValidation = false;
                        }
                        switch (SPProduct.gVssEvalType)
                        {
                            case SPProduct.VSSEvalType.Demo:
                                SPProduct.giMaxEvalDays = lobjLicEvaluation.GetTotalPeriod();
                                SPProduct.gblnEvalExpired = true;
                                blnValidation = false;
                                break;
                            case SPProduct.VSSEvalType.Eval:
                                SPProduct.giMaxEvalDays = lobjLicEvaluation.GetTotalPeriod();
                                if (SPProduct.gblnEvalExpired == false)
                                {
                                    SPProduct.giNthEvalDay = lobjLicEvaluation.GetNthDay();
                                }
                                SPProduct.gStr_EvalMesg = "This is a " + SPProduct.giMaxEvalDays + "-day evaluation version of Pelvera Office 365 Management Suite.";
                                
                                SPProduct.GStr_EvalExpMesg = SPProduct.gStr_EvalMesg + " ";
                                break;
                            case SPProduct.VSSEvalType.Rental:
                                SPProduct.giMaxEvalDays = lobjLicEvaluation.GetTotalPeriod();
                                if (SPProduct.gblnEvalExpired == false)
                                {
                                    SPProduct.giNthEvalDay = lobjLicEvaluation.GetNthDay();
                                }
                                break;
                            case SPProduct.VSSEvalType.Corporate:
                                SPProduct.GB_IsCorporate = true;
                                break;
                            case SPProduct.VSSEvalType.Full:
                                SPProduct.GB_FullVersion = true;
                                break;
                        }
                        lobjLicEvaluation = null;

                        if (SPProduct.gVssEvalType == SPProduct.VSSEvalType.Corporate ||
                            SPProduct.gVssEvalType == SPProduct.VSSEvalType.Rental ||
                            SPProduct.gVssEvalType == SPProduct.VSSEvalType.Full ||
                            SPProduct.gVssEvalType == SPProduct.VSSEvalType.FreedomFull)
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
                    MessageBox.Show("System has not been configured properly.", "Pelvera Office 365 Management Suite", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    if (lobjLicEvaluation != null)
                    {
                        lobjLicEvaluation = null;
                    }
                    blnValidation = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("taskrunner", "CheckEval", ex.Message);
            }
            return blnValidation;
        }

        private void OnSystemRequirementsLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start("http://www.pelvera.example/products/office-365-management-suite/office-365-reports/system-requirements");
        }

        private void PopulateCountryList()
        {
            try
            {
                var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);
                foreach (var culture in cultures)
                {
                    try
                    {
                        if (!culture.IsNeutralCulture)
                        {

                            System.Globalization.RegionInfo informationcountry = new System.Globalization.RegionInfo(culture.LCID);

                            if (!LocationBox.Items.Contains(informationcountry.EnglishName))
                            {
                                LocationBox.Items.Add(informationcountry.EnglishName);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                LocationBox.Text = System.Globalization.RegionInfo.CurrentRegion.DisplayName;
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "getcountryfullname", ex.Message);
            }
        }

        private void OnNoOpEvent(object sender, EventArgs e)
        {

        }

        private void OnTreeUserDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                AddUserToList();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("frmlicenses", "treeAvailableUser_MouseDoubleClick", ex.Message);
            }
        }

        private void OnMouseActivated(object sender, MouseEventArgs e)
        {
            RemoveUserFromList();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
