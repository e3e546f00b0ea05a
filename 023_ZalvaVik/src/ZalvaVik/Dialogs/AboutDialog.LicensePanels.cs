/*
 * Fills the About dialog's license area from the form's license fields (type, edition, product
 * name, licensee, description, dates) and from the evaluation and ActivationInfo helpers. One
 * method tests the license type in a fixed order and picks one of four panels: expiration,
 * NFR/consulting/free details, single/multi-user details, or evaluation. It brings that panel to
 * the front and fills it. Dates are looked up by ActivationInfo.gstrModuleName and formatted for
 * the current culture before display. Afterwards, the license agreement button is enabled only
 * when License.txt exists, and any exception switches the view to the expiration panel with the
 * error text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.IO;
using Microsoft.VisualBasic;
using App.CheckNames;

namespace ZalvaVik.Dialogs
{
    public partial class AboutDialog : Form
    {
        #region Private Methods
        /// <summary>
        /// Rebuilds the license view each time it runs. evaluationNote is used only in the
        /// evaluation-copy branch, where it is appended to the description. The description field
        /// itself is changed by the trailing-period step below, and that change outlives the call.
        /// </summary>
        private void LoadLicenseInfo(string evaluationNote)
        {
            Font boldFont;
            Font defaultFont;
            Font boldStatusFont;
            Font regularStatusFont;
            // Shared by every branch that shows a day count. It stays 0 unless a branch computes
            // it.
            int remainingDays = 0;
            string message = "";
            // The bold headline font comes from the license agreement button's font. The two
            // status fonts come from the maintenance status box's current font, with the regular
            // one built first so the bold one shares its family and size.
            defaultFont = cmdLicenseAgreement.Font;
            boldFont = new Font(defaultFont, FontStyle.Bold);
            regularStatusFont = new Font(txtMaintenanceStatus.Font, FontStyle.Regular);
            boldStatusFont = new Font(regularStatusFont, FontStyle.Bold);

            try
            {
                // Clearing first means each later SelectedText write adds to an empty box instead
                // of to text from an earlier call.
                txtLicenseInfo.Text = "";
                // Makes the description end with a sentence, so text appended later starts
                // cleanly. For example, "Standard edition" becomes "Standard edition.". Because of
                // the EndsWith check, running the method again adds no second period.
                if (description.EndsWith(".") == false)
                {
                    description += ".";
                }
                // A null, empty or whitespace-only license type is treated as unreadable license
                // data, and this check runs before all the others.
                if (string.IsNullOrEmpty(licenseType) || licenseType.Trim() == "")
                {
                    pnlExpiration.Visible = true;
                    pnlExpiration.BringToFront();
                    // In a rich text box, setting SelectionColor and then SelectedText inserts the
                    // text in that color at the caret. The two writes that follow therefore appear
                    // in order, one after the other.
                    txtLicenseInfo.SelectionColor = Color.FromKnownColor(KnownColor.ControlText);
                    txtLicenseInfo.SelectedText = "Unable to retrieve license information from the license files." + Environment.NewLine + Environment.NewLine;
                    txtLicenseInfo.SelectedText = "Please uninstall and reinstall the application or contact technical support at support@pelvera.example with the product name and version for more information.";
                }
                else if (evaluation.IsEvalPeriodExpired == true)
                {
                    // Reached for any license type once the evaluation helper reports the period
                    // as expired, so an expired evaluation takes precedence over every
                    // type-specific branch below.
                    pnlExpiration.Visible = true;
                    pnlExpiration.BringToFront();
                    txtLicenseInfo.Text = "";
                    message = "Your " + productName + " has expired.";
                    // Only the headline is bold and red. The font and color are reset to the
                    // defaults before the guidance text is inserted.
                    txtLicenseInfo.SelectionFont = boldFont;
                    txtLicenseInfo.SelectionColor = Color.Red;
                    txtLicenseInfo.SelectedText = message;
                    message = Environment.NewLine + Environment.NewLine + "Please purchase the product to continue using the software by visiting the Pelvera website." + Environment.NewLine + Environment.NewLine;
                    message += "Click 'Register License Key' button to register the product if you have the valid license.";
                    txtLicenseInfo.SelectionFont = defaultFont;
                    txtLicenseInfo.SelectionColor = Color.FromKnownColor(KnownColor.ControlText);
                    txtLicenseInfo.SelectedText = message;
                    // The ampersand makes P the button's keyboard accelerator, and Tag carries the
                    // same web address that every other branch stores.
                    cmdUpgrade.Text = "&Purchase...";
                    cmdUpgrade.Tag = "http://www.pelvera.example";
                }
                else if (licenseType == "Multi License" | licenseType == "Single License" | licenseType == "NFR License" | licenseType == "Consulting License" | licenseType == "Free License")
                {
                    #region NFR Consulting Module
                    // The NFR and free checks are separate if statements. The consulting check is
                    // chained to the single/multi-user else-if, so at most one of those two runs.
                    if (licenseType == "NFR License")
                    {
                        PnlNFRConsultingLicenseDetails.Visible = true;
                        PnlNFRConsultingLicenseDetails.BringToFront();
                        if (string.IsNullOrEmpty(licenseEdition) == false)
                        {
                            // For an edition "Pro" and a product "X", the box reads "Pro - X".
                            // Without an edition, only the product name is shown.
                            txtNFRCLicenseType.Text = licenseEdition + " - " + productName;
                        }
                        else
                        {
                            txtNFRCLicenseType.Text = productName;
                        }
                        txtNFRCLicenseto.Text = licensedTo;
                        // When the activation date is still ahead, an evaluation-mode notice with
                        // the display-formatted activation date is placed before the trimmed
                        // description, separated by a blank line.
                        if((ActivationInfo.blnInPriorActivationDate==true))
                        {
                            txtNFRCDescription.Text = "The application is currently running in Evaluation mode only. The product will be activated on " + ActivationInfo.GetDateToDisplay(activationDate) + ".\r\n\r\n" + description.Trim();
                        }
                        else
                        {
                            txtNFRCDescription.Text = description.Trim();
                        }
                        string expiryDate = "";
                        // An empty subscription expiry date for the module hides the date and
                        // remaining-day fields. A non-empty one shows them.
                        expiryDate = evaluation.GetSubscriptionExpiryDate(ActivationInfo.gstrModuleName);
                        if (string.IsNullOrEmpty(expiryDate) == false)
                        {
                            lblNFRCValidFrom.Visible = true;
                            txtNFRCValidFrom.Visible = true;
                            lblNFRCValidTo.Visible = true;
                            txtNFRCValidTo.Visible = true;
                            lblNFRCValidFrom.Text = "Valid From:";
                            lblNFRCValidTo.Text = "Valid Until:";

                            lblNFRCRemainingDays.Visible = true;
                            txtNFRCRemainingDays.Visible = true;
                            if (evaluation.IsSubscriptionExpired(ActivationInfo.gstrModuleName)==false)
                            {
                                // The remaining-day count is computed by the evaluation helper
                                // from the expiry date string and shown as plain integer text.
                                remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(expiryDate);
                                txtNFRCRemainingDays.Text = Convert.ToString(remainingDays);
                            }
                            else
                            {
                                remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(expiryDate);
                                txtNFRCRemainingDays.Text = Convert.ToString(remainingDays);
                            }

                            // Valid From shows the activation date field and Valid Until shows the
                            // validToDate field, not the expiry string read above.
                            txtNFRCValidFrom.Text = ActivationInfo.GetDateinCurrentCultureFormat(activationDate);
                            txtNFRCValidTo.Text = ActivationInfo.GetDateinCurrentCultureFormat(validToDate);
                        }
                        else
                        {
                            // The captions are reset even while the fields are hidden, so a later
                            // call that shows them finds the default wording.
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
                    // The free license fills the same NFR/consulting panel with the same steps as
                    // the NFR branch, including the prior-activation notice and the subscription
                    // dates.
                    if (licenseType == "Free License")
                    {
                        PnlNFRConsultingLicenseDetails.Visible = true;
                        PnlNFRConsultingLicenseDetails.BringToFront();
                        if (string.IsNullOrEmpty(licenseEdition) == false)
                        {
                            txtNFRCLicenseType.Text = licenseEdition + " - " + productName;
                        }
                        else
                        {
                            txtNFRCLicenseType.Text = productName;
                        }
                        txtNFRCLicenseto.Text = licensedTo;
                        if ((ActivationInfo.blnInPriorActivationDate == true))
                        {
                            txtNFRCDescription.Text = "The application is currently running in Evaluation mode only. The product will be activated on " + ActivationInfo.GetDateToDisplay(activationDate) + ".\r\n\r\n" + description.Trim();
                        }
                        else
                        {
                            txtNFRCDescription.Text = description.Trim();
                        }
                        string expiryDate = "";
                        expiryDate = evaluation.GetSubscriptionExpiryDate(ActivationInfo.gstrModuleName);
                        if (string.IsNullOrEmpty(expiryDate) == false)
                        {
                            lblNFRCValidFrom.Visible = true;
                            txtNFRCValidFrom.Visible = true;
                            lblNFRCValidTo.Visible = true;
                            txtNFRCValidTo.Visible = true;
                            lblNFRCValidFrom.Text = "Valid From:";
                            lblNFRCValidTo.Text = "Valid Until:";

                            lblNFRCRemainingDays.Visible = true;
                            txtNFRCRemainingDays.Visible = true;
                            if (evaluation.IsSubscriptionExpired(ActivationInfo.gstrModuleName)==false)
                            {
                                remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(expiryDate);
                                txtNFRCRemainingDays.Text = Convert.ToString(remainingDays);
                            }
                            else
                            {
                                remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(expiryDate);
                                txtNFRCRemainingDays.Text = Convert.ToString(remainingDays);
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

                    // The consulting branch uses the same panel, but its prior-activation notice
                    // refers to the module rather than the product.
                    if (licenseType == "Consulting License")
                    {
                        PnlNFRConsultingLicenseDetails.Visible = true;
                        PnlNFRConsultingLicenseDetails.BringToFront();
                        
                        if (string.IsNullOrEmpty(licenseEdition) == false)
                        {
                            txtNFRCLicenseType.Text = licenseEdition + " - " + productName;
                        }
                        else
                        {
                            txtNFRCLicenseType.Text = productName;
                        }
                        txtNFRCLicenseto.Text = licensedTo;
                        if ((ActivationInfo.blnInPriorActivationDate == true))
                        {
                            txtNFRCDescription.Text = "The application is currently running in Evaluation mode only. The module will be activated on " + ActivationInfo.GetDateToDisplay(activationDate) + ".\r\n\r\n" + description.Trim();
                        }
                        else
                        {
                            txtNFRCDescription.Text = description.Trim();
                        }
                        string expiryDate = "";
                        expiryDate = evaluation.GetSubscriptionExpiryDate(ActivationInfo.gstrModuleName);
                        if (string.IsNullOrEmpty(expiryDate) == false)
                        {
                            lblNFRCValidFrom.Visible = true;
                            txtNFRCValidFrom.Visible = true;
                            lblNFRCValidTo.Visible = true;
                            txtNFRCValidTo.Visible = true;
                            lblNFRCValidFrom.Text = "Valid From:";
                            lblNFRCValidTo.Text = "Valid Until:";

                            lblNFRCRemainingDays.Visible = true;
                            txtNFRCRemainingDays.Visible = true;
                            if (evaluation.IsSubscriptionExpired(ActivationInfo.gstrModuleName)==false)
                            {
                                remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(expiryDate);
                                txtNFRCRemainingDays.Text = Convert.ToString(remainingDays);
                            }
                            else
                            {
                                remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(expiryDate);
                                txtNFRCRemainingDays.Text = Convert.ToString(remainingDays);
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

                        // In this branch the date boxes are filled after the visibility decision,
                        // so they receive values whether or not they were made visible.
                        txtNFRCValidFrom.Text = ActivationInfo.GetDateinCurrentCultureFormat(activationDate);
                        txtNFRCValidTo.Text = ActivationInfo.GetDateinCurrentCultureFormat(validToDate);
                    }
                    #endregion NFR Consulting Module
                    else if (licenseType == "Single License" | licenseType == "Multi License")
                    {
                        #region Single User and Multiuser License
                        // The single-user and multi-user licenses share one panel. Its maintenance
                        // section depends on the module's maintenance expiry and start dates.
                        PnlLicenseDetails.Visible = true;
                        PnlLicenseDetails.BringToFront();
                        string mnt1 = "", mnt2 = "";
                        //Maintenance Information
                        lblSubscriptionOrMaintenance.Text = "Software\r\nMaintenance:";
                        // mnt1 holds the maintenance expiry date and mnt2 the start date. An empty
                        // expiry string means no maintenance was found for the module.
                        mnt1 = evaluation.GetMaintenanceExpiryDate(ActivationInfo.gstrModuleName);
                        mnt2 = evaluation.GetMaintenanceStartDate(ActivationInfo.gstrModuleName);
                        if (string.IsNullOrEmpty(licenseEdition) == false)
                        {
                            txtLicenseType.Text = licenseEdition + " - " + productName;
                        }
                        else
                        {
                            txtLicenseType.Text = productName;
                        }
                        //if the maintenance is not expired, then MntToDate would not be blank
                        if (string.IsNullOrEmpty(mnt1) == false)
                        {
                            // The radio pair works as a read-only indicator. Yes is checked and
                            // enabled while No is unchecked and disabled, so the user cannot flip
                            // it.
                            rdoYes.Checked = true;
                            rdoYes.Enabled = true;
                            rdoNo.Enabled = false;
                            rdoNo.Checked = false;

                            lblValidFrom.Text = "Maintenance\r\nValid From:";
                            lblValidTo.Text = "Maintenance\r\nValid Until:";
                            
                            lblExpiresOn.Visible = true;
                            txtExpiresOn.Visible = true;
                            lblExpiresOn.Text = "Expires on:";
                            txtExpiresOn.Text =ActivationInfo.GetDateinCurrentCultureFormat(mnt1);
                            txtMaintenanceStatus.Font = regularStatusFont;
                            txtMaintenanceStatus.ForeColor = Color.Black;
                            txtMaintenanceStatus.Text = "Purchased";

                            //if the maintenance is not expired/suspended then fill in the Renewal Information
                            if (evaluation.IsMaintenanceExpired(ActivationInfo.gstrModuleName)==false)
                            {
                                // When maintenance is active, the remaining days are computed from
                                // the expiry date by the same helper that the subscription panels
                                // use.
                                remainingDays = evaluation.GetRemainingMaintenanceOrSubscriptionPeriod(mnt1);
                                txtRemainingDays.Text = Convert.ToString(remainingDays);
                            }
                            else
                            {
                                // When maintenance has expired, the fields are rewritten to match:
                                // "Expired on:", a bold red "Expired" status, zero remaining days,
                                // and the radio pair flipped so that No is the checked, enabled
                                // option.
                                lblExpiresOn.Text = "Expired on:";
                                txtExpiresOn.Text = ActivationInfo.GetDateinCurrentCultureFormat(mnt1);
                                txtMaintenanceStatus.Font = boldStatusFont;
                                txtMaintenanceStatus.ForeColor = Color.Red;
                                txtMaintenanceStatus.Text = "Expired";
                                txtRemainingDays.Text = "0";
                                rdoYes.Checked = false;
                                rdoYes.Enabled = false;
                                rdoNo.Enabled = true;
                                rdoNo.Checked = true;
                            }
                            // The validity range runs from the maintenance start date to its
                            // expiry date, and it is filled whether the maintenance is active or
                            // expired.
                            txtValidFrom.Text = ActivationInfo.GetDateinCurrentCultureFormat(mnt2);
                            txtValidTo.Text = ActivationInfo.GetDateinCurrentCultureFormat(mnt1);
                        }
                        else
                        {
                            // Without maintenance, the date, expiry and remaining-day fields are
                            // hidden, No is selected, and the status reads "None" in the regular
                            // black font.
                            lblExpiresOn.Visible = false;
                            txtExpiresOn.Visible = false;
                            rdoYes.Checked = false;
                            rdoYes.Enabled = false;
                            rdoNo.Enabled = true;
                            rdoNo.Checked = true;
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

                        // The licensee and the trimmed description are filled for both the
                        // single-user and multi-user license.
                        txtLicensedto.Text = licensedTo;
                        txtDescription.Text = description.Trim();
                        #endregion Single User and Multiuser License
                    }

                    // IIf evaluates both captions and returns an object, hence the ToString call.
                    // NFR gets "Purchase...", while single, multi, consulting and free licenses
                    // get "Upgrade...".
                    cmdUpgrade.Text = Interaction.IIf(licenseType == "NFR License", "&Purchase...", "&Upgrade...").ToString();

                    cmdUpgrade.Tag = "http://www.pelvera.example";
                }
                else if (licenseType == "Evaluation Copy")
                {
                    // The evaluation panel shows the trial length, the current day and the days
                    // left, all derived from evalDays and the helper's day number.
                    pnlEvaluation.Visible = true;
                    pnlEvaluation.BringToFront();
                    //Evaluation information
                    txtEvalDuration.Text = Convert.ToString(evalDays);
                    txtCurrentDay.Text = Convert.ToString(evaluation.GetNthDay()) + " of " + Convert.ToString(evalDays);
                    // With evalDays 30 and GetNthDay returning 12, the current day reads "12 of
                    // 30" and the remaining days read 18. The difference is narrowed to short
                    // before display.
                    txtEvalRemainingDays.Text = Convert.ToString((short)(evalDays - evaluation.GetNthDay()));
                    txtEvalLicenseType.Text = productName.Trim();
                    // The description already ends with a period from the earlier step. The
                    // trimmed note is appended directly, with no separator added.
                    txtEvalDescription.Text = description + evaluationNote.Trim();
                    //change the caption to "Purchase..."
                    cmdUpgrade.Text = "&Purchase...";
                    cmdUpgrade.Tag = "http://www.pelvera.example";
                }

                // This check runs after whichever branch was taken, or none. The license agreement
                // button is usable only when License.txt is in the application's startup folder.
                if (File.Exists(Application.StartupPath + "\\License.txt"))
                {
                    cmdLicenseAgreement.Enabled = true;
                }
                else
                {
                    cmdLicenseAgreement.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception above lands here. The expiration panel is brought forward, and the
                // error message is appended in red after whatever text the box already holds.
                // Fields set before the failure keep their values.
                pnlExpiration.Visible = true;
                pnlExpiration.BringToFront();
                txtLicenseInfo.SelectionColor = Color.FromKnownColor(KnownColor.ControlText);
                txtLicenseInfo.SelectedText = "The following error occurred while loading license information:" + Environment.NewLine + Environment.NewLine;
                txtLicenseInfo.SelectionColor = Color.Red;
                txtLicenseInfo.SelectedText = ex.Message;
            }
        }
        #endregion Private Methods
    }
}
