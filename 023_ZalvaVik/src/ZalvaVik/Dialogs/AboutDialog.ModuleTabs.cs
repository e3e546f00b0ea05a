/*
 * Fills the About dialog's module tabs with license details, and also wraps text and opens the
 * license viewer and a web page. ShowLicenseInfo moves the shared detail panels onto whichever tab
 * is selected and works out which module that tab stands for. It then asks the evaluation object
 * and ActivationInfo for the license record and fills one panel according to the license type
 * string. The record arrives through ref arguments into form fields, so those fields keep the
 * previous tab's values until the next lookup overwrites them. WrapText and SplitIntoLines break a
 * string into lines of about 85 characters joined by CRLF. Any exception while loading license
 * data is caught and shown in red on the expiration panel instead of leaving the handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using App.CheckNames;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
namespace ZalvaVik.Dialogs
{
    public partial class AboutDialog : Form
    {
        /// <summary>
        /// Event handler that rebuilds the selected tab's content. When the tab control has no
        /// pages it does nothing, because there would be no SelectedTab to fill.
        /// </summary>
        private void ShowLicenseInfo(object sender, EventArgs e)
        {
            if (tabModules.TabPages.Count != 0)
            {
                // Clearing and then re-adding moves the four shared panels onto this tab. In
                // Windows Forms a control has a single parent, so adding it here takes it off
                // whichever tab showed it last, and every tab reuses the same panels.
                tabModules.SelectedTab.Controls.Clear();
                tabModules.SelectedTab.Controls.Add(PnlLicenseDetails);
                tabModules.SelectedTab.Controls.Add(pnlEvaluation);
                tabModules.SelectedTab.Controls.Add(pnlExpiration);
                tabModules.SelectedTab.Controls.Add(PnlNFRConsultingLicenseDetails);
                // Fonts for the formatted message runs and the maintenance status box. The bold
                // variants mark expired states, and the regular ones restore normal text when a
                // later call shows an active license.
                var defaultFont = cmdLicenseAgreement.Font;
                var boldFont = new Font(defaultFont, FontStyle.Bold);
                var regularStatusFont = new Font(txtMaintenanceStatus.Font, FontStyle.Regular);
                var boldStatusFont = new Font(regularStatusFont, FontStyle.Bold);
                // Stays 0 unless a subscription or maintenance period is still running. It only
                // feeds the remaining-days boxes.
                int remainingDays = 0;
                try
                {
                    // The first entry of ActivationInfo.lstModules whose name appears anywhere in
                    // the tab caption wins, so list order decides between names that are
                    // substrings of one another. If nothing matches, gstrModuleName keeps whatever
                    // value it already had.
                    foreach (string moduleName in ActivationInfo.lstModules)
                    {
                        if (tabModules.SelectedTab.Text.Contains(moduleName))
                        {
                            ActivationInfo.gstrModuleName = moduleName;
                            break;
                        }
                    }

                    // Order matters: the module version must be read before the module lookup
                    // below uses gstrModuleVersion. Evaluation and UpdateLicenseInfo also run
                    // before the evaluation queries (IsModuleBased, IsEvalPeriodExpired,
                    // GetNthDay) that decide which panel is shown.
                    ActivationInfo.gstrModuleVersion = evaluation.GetModuleVersion(ActivationInfo.gstrModuleName);
                    evaluation.Evaluation(ActivationInfo.gstrProductShortName, ProductVersion, 1);
                    string updateValue1 = "";
                    string updateValue2 = "";
                    string updateValue3 = "";
                    string updateValue4 = "";
                    short updateDays = 0;
                    string updateValue5 = "";
                    evaluation.UpdateLicenseInfo(3, "USE_CONFIG_FILE", ActivationInfo.gstrConfigFileName, ActivationInfo.gstrProductShortName, ActivationInfo.gstrProductVersion, ref updateValue1, ref updateValue2, ref updateValue3, ref updateValue4, ref updateDays, ref updateValue5);
                    string licenseMessage = "";
                    // Module-based products look up the license by module name and version, and
                    // others by product short name and version. Both calls use the GET direction
                    // and fill the same form fields by reference, so the code after this if/else
                    // does not depend on which path ran.
                    if (evaluation.IsModuleBased())
                    {
                        string unused1 = "";
                        string unused2 = "";
                        string unused3 = "";
                        string unused4 = "";
                        string unused5 = "";
                        string unused6 = "";
                        string unused7 = "";
                        ActivationInfo.GetORPutModuleLicenseInfo("USE_CONFIG_FILE", "GET", ActivationInfo.gstrConfigFileName, ActivationInfo.gstrModuleName, ActivationInfo.gstrModuleVersion, ref unused1, ref unused2, ref moduleLicenseStatus, ref licenseFileInfo, ref licenseOwner, ref licenseKey, ref licenseType, ref productName, ref description, ref evalDays, ref unused3, ref licensedTo, ref unused4, ref unused5, ref unused6, ref validToDate,
                        ref unused7,
                        ref activationDate, ref licenseStartDate, ref licenseEndDate, ref moduleNames, ref moduleVersions, ref licenseEdition);
                    }
                    else
                    {
                        string unused1 = "";
                        string unused2 = "";
                        string unused3 = "";
                        string unused4 = "";
                        string unused5 = "";
                        string unused6 = "";
                        string unused7 = "";
                        ActivationInfo.GetORPutLicenseInfo("USE_CONFIG_FILE", "GET", ActivationInfo.gstrConfigFileName, ActivationInfo.gstrProductShortName, ActivationInfo.gstrProductVersion, ref unused1, ref unused2, ref moduleLicenseStatus, ref licenseFileInfo, ref licenseOwner, ref licenseKey, ref licenseType, ref productName, ref description, ref evalDays, ref unused3, ref licensedTo, ref unused4, ref unused5, ref unused6, ref validToDate, ref unused7, ref activationDate, ref licenseStartDate, ref licenseEndDate, ref moduleNames, ref moduleVersions, ref licenseEdition);
                    }

                    // Reset before any branch inserts formatted runs, so text from a previously
                    // selected tab does not pile up.
                    txtLicenseInfo.Text = "";
                    // Makes the description end in a full stop, e.g. "Licensed for one seat"
                    // becomes "Licensed for one seat.". A null description throws here and is
                    // handled by the catch block.
                    if (!description.EndsWith("."))
                    {
                        description += ".";
                    }

                    // Checked first, so a missing or blank license type reports unreadable license
                    // files even if the evaluation period has also expired. CompareString with
                    // false does a case-sensitive binary comparison against the trimmed value.
                    if (licenseType == null || Operators.CompareString(licenseType.Trim(), "", false) == 0)
                    {
                        pnlExpiration.Visible = true;
                        pnlExpiration.BringToFront();
                        // Each SelectedText assignment inserts a run at the caret in the selection
                        // colour set just before it, so the two sentences follow one another.
                        txtLicenseInfo.SelectionColor = Color.FromKnownColor(KnownColor.ControlText);
                        txtLicenseInfo.SelectedText = "Unable to retrieve license information from the license files." + Constants.vbCrLf + Constants.vbCrLf;
                        txtLicenseInfo.SelectedText = "Please uninstall and reinstall the application or contact technical support at support@fabrikam.example with the product name and version for more information.";
                    }
                    else if (evaluation.IsEvalPeriodExpired)
                    {
                        // Checked before any license type test, so an expired evaluation period
                        // takes precedence over whatever type string was read, even a paid one.
                        pnlExpiration.Visible = true;
                        pnlExpiration.BringToFront();
                        txtLicenseInfo.Text = "";
                        string message = "Your " + productName + " has expired.";
                        // SelectionFont and SelectionColor apply to the next inserted run only.
                        // The result is a bold red headline, then ordinary text in the button's
                        // default font and the control text colour.
                        txtLicenseInfo.SelectionFont = boldFont;
                        txtLicenseInfo.SelectionColor = Color.Red;
                        txtLicenseInfo.SelectedText = message;
                        // Two line breaks come before and after the purchase sentence, and the
                        // register hint is appended directly after the second pair.
                        string[] messageParts = new string[] { Constants.vbCrLf, Constants.vbCrLf, "Please purchase the product to continue using the software by visiting the Fabrikam website.", Constants.vbCrLf, Constants.vbCrLf };
                        message = string.Concat(messageParts);
                        message += "Click 'Register License Key' button to register the product if you have the valid license.";
                        txtLicenseInfo.SelectionFont = defaultFont;
                        txtLicenseInfo.SelectionColor = Color.FromKnownColor(KnownColor.ControlText);
                        txtLicenseInfo.SelectedText = message;
                        // The ampersand makes P the button's access key, and Tag carries the web
                        // address alongside the caption.
                        cmdUpgrade.Text = "&Purchase...";
                        cmdUpgrade.Tag = "http://www.fabrikam.example";
                    }
                    else if (Operators.CompareString(licenseType, "Multi License", false) == 0 | Operators.CompareString(licenseType, "Single License", false) == 0 | Operators.CompareString(licenseType, "NFR License", false) == 0 | Operators.CompareString(licenseType, "Consulting License", false) == 0 | Operators.CompareString(licenseType, "Free License", false) == 0)
                    {
                        // Only one of the NFR, Free and Consulting-or-Single/Multi blocks below
                        // can run, because licenseType equals one string. NFR and Free are
                        // separate if statements, while Consulting and Single/Multi form an
                        // if/else-if pair.
                        if (Operators.CompareString(licenseType, "NFR License", false) == 0)
                        {
                            // NFR licenses use the shared NFR/consulting panel, raised to the top
                            // of the tab's z-order.
                            PnlNFRConsultingLicenseDetails.Visible = true;
                            PnlNFRConsultingLicenseDetails.BringToFront();
                            string subscriptionExpiryDate = "";
                            // In module-based mode the subscription date is keyed by module name;
                            // otherwise an empty name selects the product-wide date.
                            if (evaluation.IsModuleBased())
                            {
                                subscriptionExpiryDate = evaluation.GetSubscriptionExpiryDate(ActivationInfo.gstrModuleName);
                            }
                            else
                            {
                                subscriptionExpiryDate = evaluation.GetSubscriptionExpiryDate("");
                            }

                            // A null or empty expiry date means there is no subscription period.
                            // In that case the else branch hides the date and remaining-day rows
                            // instead of showing blanks.
                            if (!string.IsNullOrEmpty(subscriptionExpiryDate))
                            {
                                lblNFRCValidFrom.Visible = true;
                                txtNFRCValidFrom.Visible = true;
                                lblNFRCValidTo.Visible = true;
                                txtNFRCValidTo.Visible = true;
                                lblNFRCValidFrom.Text = "Valid From:";
                                lblNFRCValidTo.Text = "Valid Until:";
                                lblNFRCRemainingDays.Visible = true;
                                txtNFRCRemainingDays.Visible = true;
                                if (evaluation.IsModuleBased())
                                {
                                    // An expired subscription shows "0" without asking for the
                                    // remaining period. A live one shows the integer returned by
                                    // GetRemainingMaintenanceOrSubscriptionPeriod, converted to
                                    // text.
                                    if (!evaluation.IsSubscriptionExpired(ActivationInfo.gstrModuleName))
                                    {
                                        remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(subscriptionExpiryDate);
                                        txtNFRCRemainingDays.Text = Conversions.ToString(remainingDays);
                                    }
                                    else
                                    {
                                        txtNFRCRemainingDays.Text = "0";
                                    }
                                }
                                else if (!evaluation.IsSubscriptionExpired(""))
                                {
                                    remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(subscriptionExpiryDate);
                                    txtNFRCRemainingDays.Text = Conversions.ToString(remainingDays);
                                }
                                else
                                {
                                    txtNFRCRemainingDays.Text = "0";
                                }

                                // A non-empty edition is prefixed, e.g. edition "Pro" and product
                                // "Reports" give "Pro - Reports". An empty edition shows the
                                // product name alone.
                                if (Operators.CompareString(licenseEdition, "", false) != 0)
                                {
                                    txtNFRCLicenseType.Text = licenseEdition + " - " + productName;
                                }
                                else
                                {
                                    txtNFRCLicenseType.Text = productName;
                                }

                                txtNFRCLicenseto.Text = licensedTo;
                                // While blnInPriorActivationDate is set, a note giving the
                                // activation date in GetDateToDisplay format comes first,
                                // separated from the description by a blank line.
                                if (ActivationInfo.blnInPriorActivationDate)
                                {
                                    txtNFRCDescription.Text = "The application is currently running in Evaluation mode only. The module will be activated on " + ActivationInfo.GetDateToDisplay(activationDate) + "." + Constants.vbCrLf + Constants.vbCrLf + description.Trim();
                                }
                                else
                                {
                                    txtNFRCDescription.Text = description.Trim();
                                }

                                // Valid From shows the activation date and Valid Until shows
                                // validToDate, both reformatted for the current culture.
                                txtNFRCValidFrom.Text = ActivationInfo.GetDateinCurrentCultureFormat(activationDate);
                                txtNFRCValidTo.Text = ActivationInfo.GetDateinCurrentCultureFormat(validToDate);
                            }
                            else
                            {
                                lblNFRCValidFrom.Visible = false;
                                txtNFRCValidFrom.Visible = false;
                                lblNFRCValidTo.Visible = false;
                                txtNFRCValidTo.Visible = false;
                                // Captions are reset even while hidden, so a later call that shows
                                // these rows again starts from the plain texts.
                                lblNFRCValidFrom.Text = "Valid From:";
                                lblNFRCValidTo.Text = "Valid Until:";
                                lblNFRCRemainingDays.Visible = false;
                                txtNFRCRemainingDays.Visible = false;
                            }
                        }

                        // Free licenses use the same panel and the same steps as the NFR block
                        // above.
                        if (Operators.CompareString(licenseType, "Free License", false) == 0)
                        {
                            PnlNFRConsultingLicenseDetails.Visible = true;
                            PnlNFRConsultingLicenseDetails.BringToFront();
                            string subscriptionExpiryDate = "";
                            if (evaluation.IsModuleBased())
                            {
                                subscriptionExpiryDate = evaluation.GetSubscriptionExpiryDate(ActivationInfo.gstrModuleName);
                            }
                            else
                            {
                                subscriptionExpiryDate = evaluation.GetSubscriptionExpiryDate("");
                            }

                            // Same rule as the NFR block: without an expiry date, the date and
                            // remaining-day rows are hidden.
                            if (!string.IsNullOrEmpty(subscriptionExpiryDate))
                            {
                                lblNFRCValidFrom.Visible = true;
                                txtNFRCValidFrom.Visible = true;
                                lblNFRCValidTo.Visible = true;
                                txtNFRCValidTo.Visible = true;
                                lblNFRCValidFrom.Text = "Valid From:";
                                lblNFRCValidTo.Text = "Valid Until:";
                                lblNFRCRemainingDays.Visible = true;
                                txtNFRCRemainingDays.Visible = true;
                                if (evaluation.IsModuleBased())
                                {
                                    if (!evaluation.IsSubscriptionExpired(ActivationInfo.gstrModuleName))
                                    {
                                        remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(subscriptionExpiryDate);
                                        txtNFRCRemainingDays.Text = Conversions.ToString(remainingDays);
                                    }
                                    else
                                    {
                                        txtNFRCRemainingDays.Text = "0";
                                    }
                                }
                                else if (!evaluation.IsSubscriptionExpired(""))
                                {
                                    remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(subscriptionExpiryDate);
                                    txtNFRCRemainingDays.Text = Conversions.ToString(remainingDays);
                                }
                                else
                                {
                                    txtNFRCRemainingDays.Text = "0";
                                }

                                if (Operators.CompareString(licenseEdition, "", false) != 0)
                                {
                                    txtNFRCLicenseType.Text = licenseEdition + " - " + productName;
                                }
                                else
                                {
                                    txtNFRCLicenseType.Text = productName;
                                }

                                txtNFRCLicenseto.Text = licensedTo;
                                if (ActivationInfo.blnInPriorActivationDate)
                                {
                                    txtNFRCDescription.Text = "The application is currently running in Evaluation mode only. The module will be activated on " + ActivationInfo.GetDateToDisplay(activationDate) + "." + Constants.vbCrLf + Constants.vbCrLf + description.Trim();
                                }
                                else
                                {
                                    txtNFRCDescription.Text = description.Trim();
                                }

                                txtNFRCValidFrom.Text = ActivationInfo.GetDateinCurrentCultureFormat(activationDate);
                                txtNFRCValidTo.Text = ActivationInfo.GetDateinCurrentCultureFormat(validToDate);
                            }
                            else
                            {
                                lblNFRCValidFrom.Visible = false;
                                txtNFRCValidFrom.Visible = false;
                                lblNFRCValidTo.Visible = false;
                                txtNFRCValidTo.Visible = false;
                                lblNFRCValidFrom.Text = "Valid From:";
                                lblNFRCValidTo.Text = "Valid Until:";
                                lblNFRCRemainingDays.Visible = false;
                                txtNFRCRemainingDays.Visible = false;
                            }
                        }

                        // Consulting licenses follow a different order from the NFR and Free
                        // blocks. The type box is filled before the expiry lookup, and the
                        // licensee, description and date boxes are filled whether or not a
                        // subscription date exists.
                        if (Operators.CompareString(licenseType, "Consulting License", false) == 0)
                        {
                            PnlNFRConsultingLicenseDetails.Visible = true;
                            PnlNFRConsultingLicenseDetails.BringToFront();
                            if (Operators.CompareString(licenseEdition, "", false) != 0)
                            {
                                txtNFRCLicenseType.Text = licenseEdition + " - " + productName;
                            }
                            else
                            {
                                txtNFRCLicenseType.Text = productName;
                            }

                            string subscriptionExpiryDate = "";
                            if (evaluation.IsModuleBased())
                            {
                                subscriptionExpiryDate = evaluation.GetSubscriptionExpiryDate(ActivationInfo.gstrModuleName);
                            }
                            else
                            {
                                subscriptionExpiryDate = evaluation.GetSubscriptionExpiryDate("");
                            }

                            if (!string.IsNullOrEmpty(subscriptionExpiryDate))
                            {
                                lblNFRCValidFrom.Visible = true;
                                txtNFRCValidFrom.Visible = true;
                                lblNFRCValidTo.Visible = true;
                                txtNFRCValidTo.Visible = true;
                                lblNFRCValidFrom.Text = "Valid From:";
                                lblNFRCValidTo.Text = "Valid Until:";
                                lblNFRCRemainingDays.Visible = true;
                                txtNFRCRemainingDays.Visible = true;
                                if (evaluation.IsModuleBased())
                                {
                                    if (!evaluation.IsSubscriptionExpired(ActivationInfo.gstrModuleName))
                                    {
                                        remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(subscriptionExpiryDate);
                                        txtNFRCRemainingDays.Text = Conversions.ToString(remainingDays);
                                    }
                                    else
                                    {
                                        txtNFRCRemainingDays.Text = "0";
                                    }
                                }
                                else if (!evaluation.IsSubscriptionExpired(""))
                                {
                                    remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(subscriptionExpiryDate);
                                    txtNFRCRemainingDays.Text = Conversions.ToString(remainingDays);
                                }
                                else
                                {
                                    txtNFRCRemainingDays.Text = "0";
                                }
                            }
                            else
                            {
                                lblNFRCValidFrom.Visible = false;
                                txtNFRCValidFrom.Visible = false;
                                lblNFRCValidTo.Visible = false;
                                txtNFRCValidTo.Visible = false;
                                lblNFRCValidFrom.Text = "Valid From:";
                                lblNFRCValidTo.Text = "Valid Until:";
                                lblNFRCRemainingDays.Visible = false;
                                txtNFRCRemainingDays.Visible = false;
                            }

                            txtNFRCLicenseto.Text = licensedTo;
                            if (ActivationInfo.blnInPriorActivationDate)
                            {
                                txtNFRCDescription.Text = "The application is currently running in Evaluation mode only. The module will be activated on " + ActivationInfo.GetDateToDisplay(activationDate) + "." + Constants.vbCrLf + Constants.vbCrLf + description.Trim();
                            }
                            else
                            {
                                txtNFRCDescription.Text = description.Trim();
                            }

                            // Filled even when the else branch above has hidden these rows.
                            txtNFRCValidFrom.Text = ActivationInfo.GetDateinCurrentCultureFormat(activationDate);
                            txtNFRCValidTo.Text = ActivationInfo.GetDateinCurrentCultureFormat(validToDate);
                        }
                        else if (Operators.CompareString(licenseType, "Single License", false) == 0 | Operators.CompareString(licenseType, "Multi License", false) == 0)
                        {
                            // Single and Multi licenses use the maintenance panel. The caption
                            // over the status area becomes a two-line "Software Maintenance:"
                            // label.
                            PnlLicenseDetails.Visible = true;
                            PnlLicenseDetails.BringToFront();
                            // Start and expiry dates come from the module entry in module-based
                            // mode, or from the product when the name passed is empty.
                            string maintenanceExpiryDate = "";
                            string maintenanceStartDate = "";
                            lblSubscriptionOrMaintenance.Text = "Software" + Constants.vbCrLf + "Maintenance:";
                            if (evaluation.IsModuleBased())
                            {
                                maintenanceExpiryDate = evaluation.GetMaintenanceExpiryDate(ActivationInfo.gstrModuleName);
                                maintenanceStartDate = evaluation.GetMaintenanceStartDate(ActivationInfo.gstrModuleName);
                            }
                            else
                            {
                                maintenanceExpiryDate = evaluation.GetMaintenanceExpiryDate("");
                                maintenanceStartDate = evaluation.GetMaintenanceStartDate("");
                            }

                            if (Operators.CompareString(licenseEdition, "", false) != 0)
                            {
                                txtLicenseType.Text = licenseEdition + " - " + productName;
                            }
                            else
                            {
                                txtLicenseType.Text = productName;
                            }

                            // An expiry date means maintenance was bought: Yes is checked and kept
                            // enabled, No is disabled, and the status reads "Purchased" in regular
                            // black. An expired period below flips these to No, bold red "Expired"
                            // and 0 days.
                            if (!string.IsNullOrEmpty(maintenanceExpiryDate))
                            {
                                rdoYes.Checked = true;
                                rdoYes.Enabled = true;
                                rdoNo.Enabled = false;
                                rdoNo.Checked = false;
                                lblValidFrom.Text = "Maintenance" + Constants.vbCrLf + "Valid From:";
                                lblValidTo.Text = "Maintenance" + Constants.vbCrLf + "Valid Until:";
                                lblExpiresOn.Visible = true;
                                txtExpiresOn.Visible = true;
                                lblExpiresOn.Text = "Expires on:";
                                txtExpiresOn.Text = ActivationInfo.GetDateinCurrentCultureFormat(maintenanceExpiryDate);
                                // Regular font and black colour are reapplied on every call,
                                // because an earlier call for another tab may have left the status
                                // box bold and red.
                                txtMaintenanceStatus.Font = regularStatusFont;
                                txtMaintenanceStatus.ForeColor = Color.Black;
                                txtMaintenanceStatus.Text = "Purchased";
                                if (evaluation.IsModuleBased())
                                {
                                    // Module-based check against the module's own maintenance. The
                                    // product-wide check below passes an empty name instead.
                                    if (!evaluation.IsMaintenanceExpired(ActivationInfo.gstrModuleName))
                                    {
                                        remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(maintenanceExpiryDate);
                                        txtRemainingDays.Text = Conversions.ToString(remainingDays);
                                    }
                                    else
                                    {
                                        // The module path labels the row "Expired on:", while the
                                        // product-wide path writes a two-line "Maintenance Expired
                                        // on:" caption. Both show the expiry date in
                                        // current-culture format.
                                        lblSingleExpiresOn.Text = "Expired on:";
                                        txtSingleExpiresOn.Text = ActivationInfo.GetDateinCurrentCultureFormat(maintenanceExpiryDate);
                                        txtMaintenanceStatus.Font = boldStatusFont;
                                        txtMaintenanceStatus.ForeColor = Color.Red;
                                        txtMaintenanceStatus.Text = "Expired";
                                        txtRemainingDays.Text = "0";
                                        rdoYes.Checked = false;
                                        rdoYes.Enabled = false;
                                        rdoNo.Enabled = true;
                                        rdoNo.Checked = true;
                                    }
                                }
                                else if (!evaluation.IsMaintenanceExpired(""))
                                {
                                    remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(maintenanceExpiryDate);
                                    txtRemainingDays.Text = Conversions.ToString(remainingDays);
                                }
                                else
                                {
                                    lblSingleExpiresOn.Text = "Maintenance" + Constants.vbCrLf + "Expired on:";
                                    txtSingleExpiresOn.Text = ActivationInfo.GetDateinCurrentCultureFormat(maintenanceExpiryDate);
                                    txtMaintenanceStatus.Font = boldStatusFont;
                                    txtMaintenanceStatus.ForeColor = Color.Red;
                                    txtMaintenanceStatus.Text = "Expired";
                                    txtRemainingDays.Text = "0";
                                    rdoYes.Checked = false;
                                    rdoYes.Enabled = false;
                                    rdoNo.Enabled = true;
                                    rdoNo.Checked = true;
                                }

                                // Runs for expired and live maintenance alike, so the period
                                // bounds are shown whenever an expiry date exists.
                                txtValidFrom.Text = ActivationInfo.GetDateinCurrentCultureFormat(maintenanceStartDate);
                                txtValidTo.Text = ActivationInfo.GetDateinCurrentCultureFormat(maintenanceExpiryDate);
                            }
                            else
                            {
                                // No maintenance: the radio buttons lock on No, all date and
                                // remaining-day rows are hidden, and the status reads "None" in
                                // regular black.
                                lblExpiresOn.Visible = false;
                                txtExpiresOn.Visible = false;
                                rdoNo.Checked = true;
                                rdoNo.Enabled = true;
                                rdoYes.Checked = false;
                                rdoYes.Enabled = false;
                                lblValidFrom.Visible = false;
                                txtValidFrom.Visible = false;
                                lblValidTo.Visible = false;
                                txtValidTo.Visible = false;
                                lblValidFrom.Text = "Valid From:";
                                lblValidTo.Text = "Valid Until:";
                                lblRemainingDays.Visible = false;
                                txtRemainingDays.Visible = false;
                                txtMaintenanceStatus.Font = regularStatusFont;
                                txtMaintenanceStatus.ForeColor = Color.Black;
                                txtMaintenanceStatus.Text = "None";
                            }

                            // Set in both the with- and without-maintenance cases.
                            txtLicensedto.Text = licensedTo;
                            txtDescription.Text = description.Trim();
                        }

                        // NFR licenses get a Purchase caption and every other accepted type gets
                        // Upgrade. IIf returns an object, so the result is converted back to a
                        // string.
                        cmdUpgrade.Text = Conversions.ToString(Interaction.IIf(Operators.CompareString(licenseType, "NFR License", false) == 0, "&Purchase...", "&Upgrade..."));
                        cmdUpgrade.Tag = "http://www.fabrikam.example";
                    }
                    else if (Operators.CompareString(licenseType, "Evaluation Copy", false) == 0)
                    {
                        // Evaluation copy. For example, evalDays 30 and GetNthDay 12 give duration
                        // "30", current day "12 of 30" and remaining "18". The subtraction is cast
                        // to short in a checked context, so a value outside the short range throws
                        // OverflowException, which the catch block shows.
                        pnlEvaluation.Visible = true;
                        pnlEvaluation.BringToFront();
                        txtEvalDuration.Text = Conversions.ToString(evalDays);
                        txtCurrentDay.Text = Conversions.ToString(evaluation.GetNthDay()) + " of " + Conversions.ToString(evalDays);
                        txtEvalRemainingDays.Text = Conversions.ToString(checked((short)(evalDays - evaluation.GetNthDay())));
                        txtEvalLicenseType.Text = productName.Trim();
                        // The trimmed licenseMessage is appended to the description. TrimStart
                        // then removes only leading whitespace, so the full stop added earlier is
                        // kept.
                        string evalDescription = description + licenseMessage.Trim();
                        txtEvalDescription.Text = evalDescription.TrimStart();
                        cmdUpgrade.Text = "&Purchase...";
                        cmdUpgrade.Tag = "http://www.fabrikam.example";
                    }

                    // Reached only when nothing above threw. The agreement button is enabled
                    // exactly when License.txt exists in the application's startup folder.
                    cmdLicenseAgreement.Enabled = File.Exists(Path.Combine(Application.StartupPath, "License.txt"));
                }
                catch (Exception ex)
                {
                    // SetProjectError and ClearProjectError keep the Visual Basic Err object in
                    // step with the caught exception. The message is inserted into txtLicenseInfo,
                    // which this block does not clear first, so text written before the failure
                    // can remain ahead of it.
                    ProjectData.SetProjectError(ex);
                    var error = ex;
                    pnlExpiration.Visible = true;
                    pnlExpiration.BringToFront();
                    txtLicenseInfo.SelectionColor = Color.FromKnownColor(KnownColor.ControlText);
                    txtLicenseInfo.SelectedText = "The following error occurred while loading license information:" + Constants.vbCrLf + Constants.vbCrLf;
                    txtLicenseInfo.SelectionColor = Color.Red;
                    txtLicenseInfo.SelectedText = error.Message;
                    ProjectData.ClearProjectError();
                }
            }
        }

        /// <summary>
        /// Joins the lines from SplitIntoLines (limit 85) with CRLF and trims the result, which
        /// removes the space SplitIntoLines puts before the first word. For example, "alpha beta"
        /// becomes the queue entry " alpha beta" and is returned as "alpha beta".
        /// </summary>
        private string WrapText(string text)
        {
            string result;
            string wrapped = string.Empty;
            IEnumerator lines = default;
            try
            {
                lines = SplitIntoLines(text, 85).GetEnumerator();
                while (lines.MoveNext())
                {
                    string line = Conversions.ToString(lines.Current);
                    // A separator goes in only once something has been written. If the first
                    // queued line is empty (because the first word was longer than 85 characters),
                    // wrapped stays empty and no leading break appears.
                    if (!string.IsNullOrEmpty(wrapped))
                    {
                        wrapped += "\r\n";
                    }

                    wrapped += line;
                }
            }
            finally
            {
                // The enumerator is disposed only if it implements IDisposable, and the finally
                // block does this even when the loop throws.
                if (lines is IDisposable)
                {
                    (lines as IDisposable).Dispose();
                }
            }

            result = wrapped.Trim();
            return result;
        }

        /// <summary>
        /// Greedy wrap on single spaces: a word joins the current line while the current length
        /// plus the word's length is at most maxLength; otherwise the line is queued and the word
        /// starts a new one. The joining space is not counted, so with 85 a line of 80 characters
        /// plus a 5-letter word grows to 86. Repeated spaces give empty words that each add one
        /// space, and a null text throws at Split.
        /// </summary>
        private Queue SplitIntoLines(string text, int maxLength)
        {
            string currentLine;
            var lines = new Queue();
            Queue result;
            string[] words = text.Split(" ".ToCharArray());
            // Because currentLine starts empty and words are joined with a leading space, the
            // first line begins with a space; later lines begin with their first word.
            currentLine = "";
            int startIndex = 0;
            {
                string word;
                int index;
                int upperBound = words.GetUpperBound(0);
                index = startIndex;
                for (; index <= upperBound; index++)
                {
                    word = words[index];
                    // Inside checked, an int overflow of the summed lengths throws instead of
                    // wrapping around.
                    if (checked(currentLine.Length + word.Length) <= maxLength)
                    {
                        currentLine = currentLine + " " + word;
                    }
                    else
                    {
                        // If the very first word is already longer than maxLength, an empty string
                        // is queued ahead of it.
                        lines.Enqueue(currentLine);
                        currentLine = word;
                    }
                }
            }

            // The last line is always queued, so an empty input returns one entry holding a single
            // space.
            lines.Enqueue(currentLine);
            result = lines;
            return result;
        }

        /// <summary>
        /// Shows the license viewer as a modal dialog owned by this form. ut is called on it first,
        /// and ShowDialog blocks until the viewer closes.
        /// </summary>
        private void OpenLicenseViewer(object sender, EventArgs e)
        {
            var viewer = new LicenseViewerDialog();
            viewer.ut();
            viewer.ShowDialog(this);
        }

        /// <summary>
        /// Starts the web address with Process.Start. Any exception is caught and cleared, so a
        /// failed launch shows nothing to the user.
        /// </summary>
        private void OpenPelveraWebsite(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start("http://www.fabrikam.example");
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
        }
    }
}
