/*
 * Exposes the About dialog's controls through properties that read and write backing fields, with
 * every setter locked on the dialog instance by the Synchronized attribute while getters read
 * without a lock. Four setters, cmdRegister, cmdChangeAppDataFolder, tabModules and btnGetLicense,
 * also move an event subscription from the control being replaced to the new one, so
 * ActivateLicense, ChangeAppDataFolder, ShowLicenseInfo and OpenRegisterDialog stay attached to
 * whichever control is current. Those handlers are connected only when the property is assigned;
 * writing the backing field directly stores the control but leaves it unsubscribed. The remaining
 * properties are plain get/set pairs over labels, text boxes, radio buttons, panels and dialog
 * components, arranged in parallel groups, including a "Single"-prefixed copy of most fields.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
namespace ZalvaVik.Dialogs
{
    public partial class AboutDialog : Form
    {
        /// <summary>
        /// Plain wrapper pattern repeated by most properties: the getter returns the field
        /// directly, and the setter stores the new reference without touching events, so replacing
        /// this control attaches or detaches nothing.
        /// </summary>
        internal virtual Label lblCopyRight
        {
            get { return copyRightLabel; }
            // Synchronized on an instance accessor takes a lock on the dialog object itself for
            // the duration of the set, so two threads assigning properties on the same dialog run
            // one after another; the getter above is not covered, so a read can still happen
            // during a write.
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { copyRightLabel = value; }
        }
        /// <summary>
        /// The property name and its backing field differ (GroupBox1 against groupBoxLicense), so
        /// code using either name reaches the same control; renaming one side does not rename the
        /// other.
        /// </summary>
        internal virtual GroupBox GroupBox1
        {
            get { return groupBoxLicense; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { groupBoxLicense = value; }
        }
        /// <summary>
        /// Plain wrapper; assigning a new Label only swaps the reference and does not copy text or
        /// layout from the old one.
        /// </summary>
        internal virtual Label lblProductBanner
        {
            get { return productBannerLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { productBannerLabel = value; }
        }
        /// <summary>
        /// Setting this property both stores the button and keeps ActivateLicense attached to its
        /// Click event; because the property is virtual, an override that does not call this setter
        /// would store a button that never runs ActivateLicense.
        /// </summary>
        internal virtual Button cmdRegister
        {
            get { return registerButton; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // A fresh delegate is enough for removal because delegates compare equal when they
                // share the same target and method, so -= finds the subscription made by an
                // earlier assignment.
                EventHandler handler = new EventHandler(ActivateLicense);
                // On the first assignment the field is still null, so there is nothing to detach
                // and the removal step is skipped.
                if (registerButton != null)
                {
                    // Detaching before the field is overwritten is the only chance to reach the
                    // old button. Worked case: assigning the same button twice goes null → add on
                    // the first call, then remove → add on the second, leaving exactly one
                    // subscription; without the removal one click would run ActivateLicense twice.
                    registerButton.Click -= handler;
                }
                // The swap happens between detach and attach, so the old button loses the handler
                // and only the new one gains it.
                registerButton = value;
                // Assigning null detaches the previous button and leaves the field null with no
                // subscription.
                if (registerButton != null)
                {
                    registerButton.Click += handler;
                }
            }
        }
        /// <summary>
        /// Plain wrapper; unlike cmdRegister, this setter attaches no Click handler to the button
        /// it stores.
        /// </summary>
        internal virtual Button cmdClose
        {
            get { return closeButton; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { closeButton = value; }
        }
        /// <summary>
        /// Label1 is backed by headerLabel and Label2 below by secondaryLabel, so the property and
        /// field names do not match.
        /// </summary>
        internal virtual Label Label1
        {
            get { return headerLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { headerLabel = value; }
        }
        internal virtual Label Label2
        {
            get { return secondaryLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { secondaryLabel = value; }
        }
        /// <summary>
        /// ProgramFilesBox and ProgramDataTextBox are plain TextBox wrappers; nothing here fills or
        /// reads their text.
        /// </summary>
        internal virtual TextBox ProgramFilesBox
        {
            get { return programFilesTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { programFilesTextBox = value; }
        }
        internal virtual TextBox ProgramDataTextBox
        {
            get { return programDataTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { programDataTextBox = value; }
        }
        /// <summary>
        /// Same detach, swap, attach sequence as cmdRegister, keeping ChangeAppDataFolder on the
        /// Click event of the current button only.
        /// </summary>
        internal virtual Button cmdChangeAppDataFolder
        {
            get { return changeAppDataFolderButton; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Equal to the delegate built by any earlier call, so the removal below matches
                // that earlier subscription.
                EventHandler handler = new EventHandler(ChangeAppDataFolder);
                if (changeAppDataFolderButton != null)
                {
                    // Without this step a replaced button would still run ChangeAppDataFolder when
                    // clicked, and re-assigning the same button would run it twice per click.
                    changeAppDataFolderButton.Click -= handler;
                }
                changeAppDataFolderButton = value;
                if (changeAppDataFolderButton != null)
                {
                    // Reached only when the new value is not null; a null assignment ends with no
                    // button subscribed.
                    changeAppDataFolderButton.Click += handler;
                }
            }
        }
        /// <summary>
        /// Holds a FolderBrowserDialog component rather than a visible control; the setter only
        /// swaps the reference.
        /// </summary>
        internal virtual FolderBrowserDialog AppDataFolderBrowserDialog
        {
            get { return appDataFolderBrowser; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { appDataFolderBrowser = value; }
        }
        /// <summary>
        /// Holds a ToolTip component under the name AppDataChangeFolderBaloonTip; replacing it does
        /// not move any tip text registered on the old instance.
        /// </summary>
        internal virtual ToolTip AppDataChangeFolderBaloonTip
        {
            get { return appDataChangeToolTip; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { appDataChangeToolTip = value; }
        }
        /// <summary>
        /// Plain wrapper over modulesLabel.
        /// </summary>
        internal virtual Label lblModules
        {
            get { return modulesLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { modulesLabel = value; }
        }

        /// <summary>
        /// Keeps ShowLicenseInfo attached to SelectedIndexChanged, so it runs whenever the selected
        /// tab of the current TabControl changes.
        /// </summary>
        internal virtual TabControl tabModules
        {
            get { return modulesTabControl; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Built per call and matched by target and method, so the subscription from a
                // previous assignment is the one removed.
                EventHandler handler = new EventHandler(ShowLicenseInfo);
                if (modulesTabControl != null)
                {
                    // Detaching first stops a replaced TabControl from still calling
                    // ShowLicenseInfo when its selection changes.
                    modulesTabControl.SelectedIndexChanged -= handler;
                }
                // Stored between detach and attach so exactly one TabControl is subscribed after
                // each assignment.
                modulesTabControl = value;
                if (modulesTabControl != null)
                {
                    // A null value skips this, leaving ShowLicenseInfo attached to no control.
                    modulesTabControl.SelectedIndexChanged += handler;
                }
            }
        }

        /// <summary>
        /// TabPage1 and TabPage2 are plain wrappers; assigning them does not add the pages to
        /// tabModules.
        /// </summary>
        internal virtual TabPage TabPage1
        {
            get { return tabPage1; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { tabPage1 = value; }
        }
        internal virtual TabPage TabPage2
        {
            get { return tabPage2; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { tabPage2 = value; }
        }
        /// <summary>
        /// pnlModules and pnlNonModules further down are separate panels with plain setters;
        /// nothing here switches their visibility.
        /// </summary>
        internal virtual Panel pnlModules
        {
            get { return modulesPanel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { modulesPanel = value; }
        }
        /// <summary>
        /// One of only two public properties here, with pnlEvaluation; the rest are internal, so
        /// only these two can be used from outside the assembly.
        /// </summary>
        public virtual Panel PnlLicenseDetails
        {
            get { return licenseDetailsPanel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { licenseDetailsPanel = value; }
        }
        /// <summary>
        /// Start of a block of Label and TextBox wrappers for expiry, remaining days and validity
        /// dates; each control is a separate property and field with no link between a label and
        /// its text box.
        /// </summary>
        internal virtual TextBox txtExpiresOn
        {
            get { return expiresOnTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { expiresOnTextBox = value; }
        }
        /// <summary>
        /// Plain Label wrapper paired by name with txtExpiresOn above.
        /// </summary>
        internal virtual Label lblExpiresOn
        {
            get { return expiresOnLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { expiresOnLabel = value; }
        }
        /// <summary>
        /// Plain wrapper; nothing here computes or formats a remaining-days value.
        /// </summary>
        internal virtual TextBox txtRemainingDays
        {
            get { return remainingDaysTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { remainingDaysTextBox = value; }
        }
        internal virtual Label lblRemainingDays
        {
            get { return remainingDaysLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { remainingDaysLabel = value; }
        }
        /// <summary>
        /// txtValidTo and txtValidFrom below are plain wrappers; no check that one date precedes
        /// the other is made here.
        /// </summary>
        internal virtual TextBox txtValidTo
        {
            get { return validToTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { validToTextBox = value; }
        }
        internal virtual Label lblValidTo
        {
            get { return validToLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { validToLabel = value; }
        }
        internal virtual TextBox txtValidFrom
        {
            get { return validFromTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { validFromTextBox = value; }
        }
        internal virtual Label lblValidFrom
        {
            get { return validFromLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { validFromLabel = value; }
        }
        /// <summary>
        /// rdoNo and rdoYes are plain wrappers with no CheckedChanged handler wired by their
        /// setters.
        /// </summary>
        internal virtual RadioButton rdoNo
        {
            get { return noRadioButton; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { noRadioButton = value; }
        }
        internal virtual RadioButton rdoYes
        {
            get { return yesRadioButton; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { yesRadioButton = value; }
        }
        /// <summary>
        /// Plain Label wrapper shown next to the rdoYes and rdoNo pair by name.
        /// </summary>
        internal virtual Label lblSubscriptionOrMaintenance
        {
            get { return subscriptionOrMaintenanceLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { subscriptionOrMaintenanceLabel = value; }
        }
        /// <summary>
        /// lblDescription pairs by name with txtDescription, which appears further down rather than
        /// next to it.
        /// </summary>
        internal virtual Label lblDescription
        {
            get { return descriptionLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { descriptionLabel = value; }
        }
        /// <summary>
        /// Plain TextBox wrapper over licenseTypeTextBox.
        /// </summary>
        internal virtual TextBox txtLicenseType
        {
            get { return licenseTypeTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { licenseTypeTextBox = value; }
        }
        internal virtual Label lblLicenseType
        {
            get { return licenseTypeLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { licenseTypeLabel = value; }
        }
        /// <summary>
        /// txtLicensedto is backed by licensedToBox, a field name that differs in case and suffix
        /// from the property.
        /// </summary>
        internal virtual TextBox txtLicensedto
        {
            get { return licensedToBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { licensedToBox = value; }
        }
        internal virtual Label lblLicensedto
        {
            get { return licensedToLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { licensedToLabel = value; }
        }
        /// <summary>
        /// Second public property; like PnlLicenseDetails it can be replaced from outside the
        /// assembly, taking the setter's lock on the dialog.
        /// </summary>
        public virtual Panel pnlEvaluation
        {
            get { return evaluationPanel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { evaluationPanel = value; }
        }
        /// <summary>
        /// Start of the evaluation group: duration, remaining days, description and license type,
        /// each as separate Label and TextBox wrappers.
        /// </summary>
        internal virtual TextBox txtEvalDuration
        {
            get { return evalDurationTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { evalDurationTextBox = value; }
        }
        internal virtual Label lblEvalDuration
        {
            get { return evalDurationLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { evalDurationLabel = value; }
        }
        /// <summary>
        /// Plain wrapper; remaining-days values for the evaluation group are kept apart from
        /// txtRemainingDays above.
        /// </summary>
        internal virtual TextBox txtEvalRemainingDays
        {
            get { return evalRemainingDaysTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { evalRemainingDaysTextBox = value; }
        }
        internal virtual Label lblEvalRemainingDays
        {
            get { return evalRemainingDaysLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { evalRemainingDaysLabel = value; }
        }
        internal virtual Label lblEvalDescription
        {
            get { return evalDescriptionLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { evalDescriptionLabel = value; }
        }
        /// <summary>
        /// Plain TextBox wrapper over evalLicenseTypeTextBox.
        /// </summary>
        internal virtual TextBox txtEvalLicenseType
        {
            get { return evalLicenseTypeTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { evalLicenseTypeTextBox = value; }
        }
        internal virtual Label lblEvalLicenseType
        {
            get { return evalLicenseTypeLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { evalLicenseTypeLabel = value; }
        }
        /// <summary>
        /// Plain Panel wrapper; nothing here places controls inside it.
        /// </summary>
        internal virtual Panel pnlExpiration
        {
            get { return expirationPanel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { expirationPanel = value; }
        }
        /// <summary>
        /// Despite the txt prefix this property holds a RichTextBox, not a TextBox.
        /// </summary>
        internal virtual RichTextBox txtLicenseInfo
        {
            get { return licenseInfoBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { licenseInfoBox = value; }
        }
        /// <summary>
        /// txtCurrentDay and lblCurrentDay are plain wrappers.
        /// </summary>
        internal virtual TextBox txtCurrentDay
        {
            get { return currentDayTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { currentDayTextBox = value; }
        }
        internal virtual Label lblCurrentDay
        {
            get { return currentDayLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { currentDayLabel = value; }
        }
        /// <summary>
        /// The TextBox matching lblDescription declared earlier.
        /// </summary>
        internal virtual TextBox txtDescription
        {
            get { return descriptionTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { descriptionTextBox = value; }
        }
        /// <summary>
        /// The TextBox matching lblEvalDescription declared earlier.
        /// </summary>
        internal virtual TextBox txtEvalDescription
        {
            get { return evalDescriptionTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { evalDescriptionTextBox = value; }
        }
        /// <summary>
        /// Plain Panel wrapper, counterpart by name to pnlModules.
        /// </summary>
        internal virtual Panel pnlNonModules
        {
            get { return nonModulesPanel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { nonModulesPanel = value; }
        }
        /// <summary>
        /// Start of the "Single"-prefixed group, a second copy of the license-detail Label and
        /// TextBox wrappers with their own backing fields, so updating one group leaves the other
        /// unchanged.
        /// </summary>
        internal virtual Panel PnlSingleLicenseDetails
        {
            get { return singleLicenseDetailsPanel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleLicenseDetailsPanel = value; }
        }
        internal virtual Label lblSingleLicensedto
        {
            get { return singleLicensedToLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleLicensedToLabel = value; }
        }
        /// <summary>
        /// Plain wrapper; unlike txtLicensedto its field name ends in TextBox.
        /// </summary>
        internal virtual TextBox txtSingleLicensedto
        {
            get { return singleLicensedToTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleLicensedToTextBox = value; }
        }
        internal virtual Label lblSingleLicenseType
        {
            get { return singleLicenseTypeLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleLicenseTypeLabel = value; }
        }
        /// <summary>
        /// Backed by singleLicenseTypeBox, whose suffix differs from the property's.
        /// </summary>
        internal virtual TextBox txtSingleLicenseType
        {
            get { return singleLicenseTypeBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleLicenseTypeBox = value; }
        }
        internal virtual Label lblSingleDescription
        {
            get { return singleDescriptionLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleDescriptionLabel = value; }
        }
        internal virtual Label lblSingleSubscriptionOrMaintenance
        {
            get { return singleSubscriptionOrMaintenanceLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleSubscriptionOrMaintenanceLabel = value; }
        }
        /// <summary>
        /// rdoSingleYes and rdoSingleNO (capital NO as declared) are plain wrappers with no event
        /// wiring.
        /// </summary>
        internal virtual RadioButton rdoSingleYes
        {
            get { return singleYesRadioButton; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleYesRadioButton = value; }
        }
        internal virtual RadioButton rdoSingleNO
        {
            get { return singleNoRadioButton; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleNoRadioButton = value; }
        }
        /// <summary>
        /// Validity-date wrappers for the single group; they mirror txtValidFrom and txtValidTo
        /// without sharing controls.
        /// </summary>
        internal virtual Label lblSingleValidFrom
        {
            get { return singleValidFromLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleValidFromLabel = value; }
        }
        internal virtual TextBox txtSingleValidFrom
        {
            get { return singleValidFromTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleValidFromTextBox = value; }
        }
        internal virtual Label lblSingleValidTo
        {
            get { return singleValidToLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleValidToLabel = value; }
        }
        internal virtual TextBox txtSingleValidTo
        {
            get { return singleValidToTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleValidToTextBox = value; }
        }
        /// <summary>
        /// Plain wrappers for the single group's remaining days and expiry.
        /// </summary>
        internal virtual Label lblSingleRemainingDays
        {
            get { return singleRemainingDaysLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleRemainingDaysLabel = value; }
        }
        internal virtual TextBox txtSingleRemainingDays
        {
            get { return singleRemainingDaysTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleRemainingDaysTextBox = value; }
        }
        internal virtual Label lblSingleExpiresOn
        {
            get { return singleExpiresOnLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleExpiresOnLabel = value; }
        }
        internal virtual TextBox txtSingleExpiresOn
        {
            get { return singleExpiresOnTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleExpiresOnTextBox = value; }
        }
        internal virtual TextBox txtSingleDescription
        {
            get { return singleDescriptionTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleDescriptionTextBox = value; }
        }
        /// <summary>
        /// Start of the single group's evaluation controls, mirroring pnlEvaluation and its fields.
        /// </summary>
        internal virtual Panel pnlSingleEvaluation
        {
            get { return singleEvaluationPanel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleEvaluationPanel = value; }
        }
        internal virtual Label lblSingleEvalLicenseType
        {
            get { return singleEvalLicenseTypeLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleEvalLicenseTypeLabel = value; }
        }
        internal virtual TextBox txtSingleEvalLicenseType
        {
            get { return singleEvalLicenseTypeTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleEvalLicenseTypeTextBox = value; }
        }
        internal virtual Label lblSingleEvalDescription
        {
            get { return singleEvalDescriptionLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleEvalDescriptionLabel = value; }
        }
        internal virtual Label lblSingleEvalRemainingDays
        {
            get { return singleEvalRemainingDaysLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleEvalRemainingDaysLabel = value; }
        }
        /// <summary>
        /// Plain TextBox wrapper over singleEvalRemainingDaysTextBox.
        /// </summary>
        internal virtual TextBox txtSingleEvalRemainingDays
        {
            get { return singleEvalRemainingDaysTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleEvalRemainingDaysTextBox = value; }
        }
        internal virtual Label lblSingleEvalDuration
        {
            get { return singleEvalDurationLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleEvalDurationLabel = value; }
        }
        internal virtual TextBox txtSingleEvalDuration
        {
            get { return singleEvalDurationTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleEvalDurationTextBox = value; }
        }
        /// <summary>
        /// lblSingleCurrentDay and txtSingleCurrentDay mirror lblCurrentDay and txtCurrentDay.
        /// </summary>
        internal virtual Label lblSingleCurrentDay
        {
            get { return singleCurrentDayLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleCurrentDayLabel = value; }
        }
        internal virtual TextBox txtSingleCurrentDay
        {
            get { return singleCurrentDayTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleCurrentDayTextBox = value; }
        }
        internal virtual TextBox txtSingleEvalDescription
        {
            get { return singleEvalDescriptionTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleEvalDescriptionTextBox = value; }
        }
        /// <summary>
        /// Plain Panel wrapper, the single-group counterpart of pnlExpiration.
        /// </summary>
        internal virtual Panel pnlSingleExpiration
        {
            get { return singleExpirationPanel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleExpirationPanel = value; }
        }
        /// <summary>
        /// Like txtLicenseInfo, this holds a RichTextBox under a txt prefix.
        /// </summary>
        internal virtual RichTextBox txtSingleLicenseInfo
        {
            get { return singleLicenseInfoBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleLicenseInfoBox = value; }
        }
        /// <summary>
        /// Labels and text boxes for the computer name and full computer name; nothing here reads
        /// or fills these values.
        /// </summary>
        internal virtual Label lblComputerName
        {
            get { return computerNameLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { computerNameLabel = value; }
        }
        internal virtual Label lblFullComputerName
        {
            get { return fullComputerNameLabel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { fullComputerNameLabel = value; }
        }
        internal virtual TextBox txtComputerName
        {
            get { return computerNameTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { computerNameTextBox = value; }
        }
        internal virtual TextBox txtFullComputerName
        {
            get { return fullComputerNameTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { fullComputerNameTextBox = value; }
        }
        /// <summary>
        /// Plain GroupBox wrapper over singleGroupBox.
        /// </summary>
        internal virtual GroupBox grpSingle
        {
            get { return singleGroupBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleGroupBox = value; }
        }
        /// <summary>
        /// Keeps OpenRegisterDialog attached to the Click event of the current button, using the
        /// same detach, swap, attach order as the other wired setters.
        /// </summary>
        internal virtual Button btnGetLicense
        {
            get { return getLicenseButton; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set
            {
                // Matches any earlier subscription by target and method, so -= removes it.
                EventHandler handler = new EventHandler(OpenRegisterDialog);
                if (getLicenseButton != null)
                {
                    // Without this, a replaced button would keep opening the register dialog, and
                    // re-assigning the same button would open it twice per click.
                    getLicenseButton.Click -= handler;
                }
                getLicenseButton = value;
                if (getLicenseButton != null)
                {
                    // Skipped for a null value, leaving no button subscribed to
                    // OpenRegisterDialog.
                    getLicenseButton.Click += handler;
                }
            }
        }
        /// <summary>
        /// Panel for the NFRC group; the properties listed for that group are all TextBox wrappers
        /// with plain setters.
        /// </summary>
        internal virtual Panel PnlSingleNFRConsultingLicenseDetails
        {
            get { return singleNfrConsultingDetailsPanel; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleNfrConsultingDetailsPanel = value; }
        }
        internal virtual TextBox txtSingleNFRCDescription
        {
            get { return singleNfrcDescriptionTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleNfrcDescriptionTextBox = value; }
        }
        /// <summary>
        /// Named txtSingleNFRCExpriesOn, spelled as declared, while its field is
        /// singleNfrcExpiresOnTextBox; code must use this spelling to reach it.
        /// </summary>
        internal virtual TextBox txtSingleNFRCExpriesOn
        {
            get { return singleNfrcExpiresOnTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleNfrcExpiresOnTextBox = value; }
        }
        internal virtual TextBox txtSingleNFRCRemainingDays
        {
            get { return singleNfrcRemainingDaysTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleNfrcRemainingDaysTextBox = value; }
        }
        internal virtual TextBox txtSingleNFRCValidTo
        {
            get { return singleNfrcValidToTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleNfrcValidToTextBox = value; }
        }
        /// <summary>
        /// txtSingleNFRCValidFrom and txtSingleNFRCValidTo are independent wrappers, with no date
        /// checks here.
        /// </summary>
        internal virtual TextBox txtSingleNFRCValidFrom
        {
            get { return singleNfrcValidFromTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleNfrcValidFromTextBox = value; }
        }
        internal virtual TextBox txtSingleNFRCLicensedTo
        {
            get { return singleNfrcLicensedToTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleNfrcLicensedToTextBox = value; }
        }
        /// <summary>
        /// Last plain wrapper; like the others, the setter only stores the reference under the
        /// instance lock.
        /// </summary>
        internal virtual TextBox txtSingleNFRCLicenseType
        {
            get { return singleNfrcLicenseTypeTextBox; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set { singleNfrcLicenseTypeTextBox = value; }
        }
    }
}
