/*
 * Loads a scheduled Exchange report task's saved settings back into the wizard form, sets the
 * banner text for each wizard tab, picks a recipient category code from the node selected in the
 * report tree, moves the wizard backwards, checks the delivery options, and loads cached directory
 * data on a background worker. The selected node of treeScheduleReports drives most decisions, and
 * the form field Reports links the methods: LoadListView sets it, while LoadDialogText and
 * LoadExistingData read it. CheckRecipients only checks or selects items already in
 * RecipientsListview, so that list has to be filled first. CheckRecipients also adds to the form
 * lists lstProp, lstHollDays, addnlFilter and addnlgrdFltr rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Data.SQLite;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using System.Text.RegularExpressions;
using ExchangeMailExtractor;
using IxneVio;
namespace IxneVio
{
    public partial class ExchgScheduler : Form
    {
        #region Check Recipient
        /// <summary>
        /// Restores a saved task's recipients and report filters into the form. It works out where
        /// the task's XML files live, reads the recipient list and checks matching list view rows,
        /// and then, for conversation and distribution-group activity reports only, restores the
        /// date, exceed, holiday and extra-filter settings from the task's own settings file.
        /// </summary>
        private void CheckRecipients()
        {
            try
            {
                // Both paths keep their initial values if settings.xml exists but has no
                // AppdataFolder element, or if every such element fails to read.
                string recipientXmlPath = String.Empty;
                string reportSettingsXmlPath = String.Empty;
                // A settings.xml in this machine-wide folder decides where the task files are. If
                // the folder is missing it is created first, so the File.Exists check below runs
                // against a folder that exists.
                string recipientDefinitionpath = String.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(recipientDefinitionpath))
                {
                    Directory.CreateDirectory(recipientDefinitionpath);
                }
                string recipientdefinitionFile = String.Format("{0}\\settings.xml", recipientDefinitionpath);
                if (!File.Exists(recipientdefinitionFile))
                {
                    // With no settings.xml, the files sit under the shared documents folder. For a
                    // task named T this gives ...\ExchgOnlineReporter\T\Recipients.xml and
                    // ...\ExchgOnlineReporter\T\T.xml. The name and the ".xml" extension are
                    // joined with no separator.
                    recipientXmlPath = String.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}",
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                            "Pelvera Office 365 Management Suite",
                            "Task Settings",
                            "ExchgOnlineReporter",
                            taskName,
                            "Recipients",
                            ".xml");
                    reportSettingsXmlPath = String.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}",
                           Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                           "Pelvera Office 365 Management Suite",
                           "Task Settings",
                           "ExchgOnlineReporter",
                           taskName,
                           taskName,
                           ".xml");

                }
                else
                {
                    // Each AppdataFolder element overwrites both paths. With several elements, the
                    // last one that reads without error decides them.
                    XDocument mappingDoc = XDocument.Load(recipientdefinitionFile);
                    foreach (XElement Script in mappingDoc.Descendants("AppdataFolder"))
                    {
                        try
                        {
                            // The Location value replaces both the shared documents folder and the
                            // suite folder name. The rest of the path (Task
                            // Settings\ExchgOnlineReporter\<task>\Recipients.xml) matches the
                            // default layout.
                            recipientXmlPath = String.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml",
                                              Script.Element("Location").Value,
                                            "Task Settings",
                                            "ExchgOnlineReporter",
                                            taskName,
                                            "Recipients");
                            reportSettingsXmlPath = String.Format("{0}\\{1}\\{2}\\{3}\\{4}.xml",
                           Script.Element("Location").Value,
                            "Task Settings",
                            "ExchgOnlineReporter",
                     taskName,
                           taskName);
                        }
                        catch (Exception ex)
                        {
                            // A missing Location element throws here. That element is logged and
                            // skipped, and any path set by an earlier element is kept.
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeConnector", "AppDataFolderRead", ex.Message);
                        }
                    }
                }
                // Holds the recipients read from the file. If the file cannot be loaded, the error
                // is logged and the list stays empty, so no rows are checked.
                List<MailExport.RecipientDetails> RecInformation = new List<MailExport.RecipientDetails>();
                try
                {
                    XDocument UserSettings = XDocument.Load(recipientXmlPath);
                    foreach (XElement User in UserSettings.Descendants("User"))
                    {
                        try
                        {
                            // A User element with no smtpAddress or displayName throws here. Only
                            // that user is skipped and logged; the rest are still read.
                            MailExport.RecipientDetails recs = new MailExport.RecipientDetails();
                            recs.smtpAddress = User.Element("smtpAddress").Value;
                            recs.displayName = User.Element("displayName").Value;
                            RecInformation.Add(recs);
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "Edittaskloadproperties_loadrecipients_mappedColumns", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "Edittaskloadproperties_loadrecipients", ex.Message);
                }
                if (RecInformation.Count > 0)
                {
                    foreach (MailExport.RecipientDetails recDetail in RecInformation)
                    {
                        try
                        {
                            // The list view key is tested as display name followed by the address
                            // with no separator; for example, display name D and address S give
                            // key "DS". Only when no item has that key is the second column
                            // searched for the bare address.
                            string smtpAddress = String.Format("{0}{1}", recDetail.displayName, recDetail.smtpAddress); ;
                            if (!RecipientsListview.Items.ContainsKey(smtpAddress))
                            {
                                // The query runs again each time ToList is called. Only the first
                                // row whose second column equals the address exactly
                                // (case-sensitive) gets checked.
                                var lstViewItem = from ListViewItem lvItem in RecipientsListview.Items where lvItem.SubItems[1].Text == recDetail.smtpAddress select lvItem;
                                if (lstViewItem.ToList().Count > 0)
                                {
                                    lstViewItem.ToList()[0].Checked = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchangeconnector", "Edittaskloadproperties_loadrecipientslstView", ex.Message);
                        }
                    }
                }

                // For a node with no parent, reading Parent.Name throws and the outer handler logs
                // it. Otherwise only children of ConvRep or DIGActivity restore their report
                // filters.
                if (treeScheduleReports.SelectedNode.Parent.Name == "ConvRep" || treeScheduleReports.SelectedNode.Parent.Name == "DIGActivity")
                {
                    try
                    {

                        // Reads the first TaskProperties element of the task's own settings file,
                        // <task>.xml. Every later read in this block takes its values from that
                        // element.
                        XElement filterValue = XDocument.Load(reportSettingsXmlPath).Descendants("TaskProperties").FirstOrDefault();
                        // ConR1 and ConR2 restore the exceed value, the include-internal flag, the
                        // recipient selection and the all-or-one count into shared fields. The
                        // flag also drives chkBoxExternalAllow.
                        if (treeScheduleReports.SelectedNode.Name == "ConR2" || treeScheduleReports.SelectedNode.Name == "ConR1")
                        {
                            exdSchedulerValue = filterValue.Element("Exceed").Value;
                            isInclInternal = Convert.ToBoolean(filterValue.Element("InternalSignal").Value);
                            PgConversationInitial.strUserSelection = filterValue.Element("RecipientSelection").Value;
                            ConversationSettings.howMany = Int32.Parse(filterValue.Element("AllOrOne").Value);
                            chkBoxExternalAllow.Checked = Convert.ToBoolean(isInclInternal);
                        }
                        else if(treeScheduleReports.SelectedNode.Name == "ConR3")
                        {
                             exdSchedulerValue = filterValue.Element("Exceed").Value;
                        }
                        else if(treeScheduleReports.SelectedNode.Name == "DIG3")
                        {
                            PgConversationInitial.strUserSelection = filterValue.Element("RecipientSelection").Value;
                        }
                        // Every node except ConR3 adds one ConversationFilterValue to lstProp.
                        // ConR3 instead splits its exceed value into the subject criteria
                        // controls.
                        if (treeScheduleReports.SelectedNode.Name != "ConR3")
                        {
                            ConversationFilterValue convProp = new ConversationFilterValue();
                            // The test is case-insensitive. A series containing "or" (for example
                            // "On or before") keeps only the start date. Any other series (for
                            // example "Between") stores "start & end", joined with " & ".
                            if (!filterValue.Element("DateSeries").Value.ToLower().Contains("or"))
                            {
                                convProp.FieldDate = filterValue.Element("StartDate").Value + " & " + filterValue.Element("EndDate").Value;
                            }
                            else
                            {
                                convProp.FieldDate = filterValue.Element("StartDate").Value;
                            }
                            convProp.FieldName = filterValue.Element("ReportHeader").Value ;
                            convProp.FieldValue = filterValue.Element("DateSeries").Value;
                            lstProp.Add(convProp);
                        }
                        else
                        {
                            
                            // Splitting on the "[VSS]" marker sends the first part to the combo
                            // box and the last part to the text box. For "A[VSS]B" that gives "A"
                            // and "B"; a value with no marker puts the whole string in both.
                            CboSubjectCriteria.Text = (exdSchedulerValue.Split(new string[] { "[VSS]" }, StringSplitOptions.None)).First();
                            txtSubjectCriteria.Text = (exdSchedulerValue.Split(new string[] { "[VSS]" }, StringSplitOptions.None)).Last();
                        }
                        if (treeScheduleReports.SelectedNode.Parent.Name == "DIGActivity")
                        {
                            string strDateSeries = string.Empty;
                            // This check is case-sensitive, unlike the "or" test above. A
                            // "Between" series passes start and end joined by the bare word "to"
                            // (no spaces), so start X and end Y give "XtoY".
                            if (!filterValue.Element("DateSeries").Value.Contains("Between"))
                            {
                                strDateSeries = filterValue.Element("StartDate").Value;
                            }
                            else
                            {
                                strDateSeries = filterValue.Element("StartDate").Value + "to" + filterValue.Element("EndDate").Value;
                            }
                            LoadSelectedDateOption(filterValue.Element("DateSeries").Value, "", strDateSeries);

                        }
                        if (treeScheduleReports.SelectedNode.Name == "DIG3")
                        {
                            // The mailbox is the text after the last "[VSS]" and before the first
                            // '%'. For "P[VSS]q%r" the result is "q".
                            string strMailVal = filterValue.Element("RecipientSelection").Value.Split(new string[] { "[VSS]" }, StringSplitOptions.None).Last().Split('%').First();

                            // The match ignores case and surrounding spaces in the stored value.
                            // If no row matches, First() throws, and the catch below ends the rest
                            // of the restore without logging.
                            var selectedIndex = (from ListViewItem lvItem in RecipientsListview.Items where lvItem.SubItems[1].Text.ToString().ToLower() == strMailVal.ToLower().Trim() select lvItem.Index);


                            RecipientsListview.Items[selectedIndex.First()].Selected = true;
                            RecipientsListview.Select();
                            strView = strMailVal.ToLower().Trim();

                        }
                        // Given the parent check above, this branch covers ConvRep children other
                        // than ConR3. It restores the date combo, the exceed number and unit, the
                        // selected mailbox, holidays and the extra conversation filters.
                        if (treeScheduleReports.SelectedNode.Parent.Name != "DIGActivity" && treeScheduleReports.SelectedNode.Name != "ConR3")
                        {
                            // The handler is detached while Text is set so that loading the saved
                            // series does not run CustomDate_SelectedIndexChanged. It is
                            // re-attached right after.
                            cbBoxCustomDate.SelectedIndexChanged -= CustomDate_SelectedIndexChanged;
                            cbBoxCustomDate.Text = filterValue.Element("DateSeries").Value;
                            cbBoxCustomDate.SelectedIndexChanged += CustomDate_SelectedIndexChanged;

                            // Both tests are case-sensitive, and "On" is tested first, so a series
                            // containing both words takes the single-date branch. A series
                            // matching neither leaves the stop time boxes unchanged.
                            if (filterValue.Element("DateSeries").Value.Contains("On"))
                            {
                                StopTimeText.Enabled = true;
                                StopTillText.Enabled = false;
                                StopTimeText.Text = filterValue.Element("StartDate").Value;
                            }
                            else if (filterValue.Element("DateSeries").Value.Contains("Custom"))
                            {
                                StopTimeText.Enabled = true;
                                StopTillText.Enabled = true;
                                StopTimeText.Text = filterValue.Element("StartDate").Value;
                                StopTillText.Text = filterValue.Element("EndDate").Value;
                            }
                            // The part of Exceed before "[VSS]" is read as "<number> <unit>". For
                            // "5 Days", the numeric box gets "5" and the unit combo gets "Days"; a
                            // single word goes to both.
                            string strExceed = (filterValue.Element("Exceed").Value.Split(new string[] { "[VSS]" }, StringSplitOptions.None)).First();
                            numUserNumeric.Text = ((strExceed.Split(' ')).First());
                            cbWeekingly.Text = ((strExceed.Split(' ')).Last());
                            string strMailVal = filterValue.Element("RecipientSelection").Value.Split(new string[] { "[VSS]" }, StringSplitOptions.None).Last().Split('%').First();
                            var selectedIndex = (from ListViewItem lvItem in RecipientsListview.Items where lvItem.SubItems[1].Text.ToString().ToLower() == strMailVal.ToLower().Trim() select lvItem.Index);
                            RecipientsListview.Items[selectedIndex.First()].Selected = true;
                            RecipientsListview.Select();
                            strView = strMailVal.ToLower().Trim();
                            // This path is only used further down, after the holiday settings, to
                            // read the conversation selections.
                            string strConPath = String.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}",
                                 Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                 "Pelvera Office 365 Management Suite",
                                 "Task Settings",
                                 "ExchgOnlineReporter",
                                 taskName,
                                 "Conversation",
                                 ".xml");
                            // Holiday.xml is always looked up under the shared documents folder,
                            // whatever settings.xml says. When it has no Selection element, no
                            // holiday entry is added.
                            XElement chkValue = XDocument.Load(String.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}{6}",
                                                                  Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                                                 "Pelvera Office 365 Management Suite",
                                                                  "Task Settings",
                                                                  "ExchgOnlineReporter",
                                                                  taskName,
                                                                  "Holiday",
                                                                  ".xml")).Descendants("Selection").FirstOrDefault();
                            if (chkValue != null)
                            {
                                Holiday hd = new Holiday();
                                if (!string.IsNullOrEmpty(chkValue.Element("WeekOff").Value))
                                {
                                    // WeekOff is a ';'-separated list of DayOfWeek names, such as
                                    // "Saturday;Sunday;". The trailing ';' is trimmed before
                                    // splitting. Enum.Parse is case-sensitive here, so a name that
                                    // does not match throws into the silent catch below.
                                    foreach (string strDay in (chkValue.Element("WeekOff").Value.TrimEnd(';').Split(';')).ToArray())

                                    {
                                        DayOfWeek dayOfWeek =
(DayOfWeek)Enum.Parse(typeof(DayOfWeek), strDay);
                                        hd.WeekOff.Add(dayOfWeek);
                                    }
                                }
                                else
                                {
                                    // An empty WeekOff is stored as null rather than as an empty
                                    // list.
                                    hd.WeekOff = null;
                                }
                                if (!string.IsNullOrEmpty(chkValue.Element("StartHours").Value))
                                {
                                    // When a start hour is present, an end hour is required too.
                                    // Both go through TimeSpan.Parse (for example "09:00") and are
                                    // stored as a two-element array: start first, then end.
                                    hd.WorkHours = new TimeSpan[] { TimeSpan.Parse(chkValue.Element("StartHours").Value), TimeSpan.Parse(chkValue.Element("EndHours").Value) };
                                }
                                else
                                {
                                    hd.WorkHours = null;
                                }
                                List<DateTime> dtPack = new List<DateTime>();
                                // ExceptionDates is ';'-separated, with an optional trailing ';'.
                                // Each entry is converted with the current culture's date format;
                                // an empty value gives an empty list.
                                foreach (string strDate in (chkValue.Element("ExceptionDates").Value.TrimEnd(';').Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)))
                                {

                                    dtPack.Add(Convert.ToDateTime(strDate));
                                }
                                // Each call appends one more Holiday to lstHollDays; entries from
                                // earlier calls are not removed.
                                hd.DatesPack = dtPack;
                                lstHollDays.Add(hd);

                            }
                            XDocument mappingDoc = XDocument.Load(strConPath);
                            // Each Selection in Conversation.xml becomes one AllRecordAccord,
                            // added as the same object to both filter lists. An element missing
                            // one of its three children is logged and skipped.
                            foreach (XElement Script in mappingDoc.Descendants("Selection"))
                            {
                                try
                                {
                                    AllRecordAccord add = new AllRecordAccord();
                                    add.ObjAttribute = Script.Element("Attribute").Value;
                                    add.ObjName = Script.Element("ObjectName").Value;
                                    add.ObjValue = Script.Element("MailAddress").Value;
                                    addnlFilter.Add(add);
                                    addnlgrdFltr.Add(add);

                                }
                                catch (Exception ex)
                                {
                                    Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "checkrecipients", ex.Message);
                                }
                            }
                        }
                    }
                    catch(Exception)
                    {
                        
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures outside the report-specific block are logged under the form's module
                // name. This includes a null parent node for the selected item.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "checkrecipients", ex.Message);
            }
        }
        #endregion
        #region Banner
        /// <summary>
        /// Sets the wizard banner title and description for the given tab index. Tab 1 takes its
        /// text from the current Reports code, through LoadDialogText. An index outside 0 to 7
        /// leaves the labels as they were.
        /// </summary>
        private void BannerText(int tabIndex)
        {
            try
            {
                switch (tabIndex)
                {
                    case 0:
                        lblReportTitle.Text = "Report Selection";
                        lblReportDesc.Text = "Select a report to schedule";
                        break;
                    case 1:
                        LoadDialogText();
                        break;
                    case 2:
                        lblReportTitle.Text = "Specify Search Criteria";
                        lblReportDesc.Text = "Specify a suitable search criteria to generate the report";
                        break;
                    case 3:
                        lblReportTitle.Text = "Date range selection";
                        lblReportDesc.Text = "Specify date range to determine the activity of the user";
                        break;
                    case 4:
                       
                            lblReportTitle.Text = "Report Criteria";
                            // The first name is read from the shared
                            // MailSuite.Support.Valuestore.ReportName. The other two are compared
                            // with the form's own ReportName. Any one match shows the
                            // response-time wording.
                            if (MailSuite.Support.Valuestore.ReportName == "RespTimeSummary" || ReportName == "Resp_Time_Summary" || ReportName == "ResponseTimeformailsfromExternalusers")
                            {
                                lblReportDesc.Text = "Select Time Period and Exceed Value Limit for which you want to view Summary";
                            }
                            else
                            {
                                lblReportDesc.Text = "Select folders and report criteria for which you want to view mail items";
                            }
                            break;
                        case 5:
                        lblReportTitle.Text = "Report Criteria";
                        lblReportDesc.Text = "Select folders and report criteria for which you want to view mail items";
                        break;
                    case 6:
                        lblReportTitle.Text = "Delivery Options";
                        lblReportDesc.Text = "Select the report delivery option. You can Export, or E-mail the report using the options given below.";
                        break;
                    case 7:
                        lblReportTitle.Text = "Task Settings";
                        lblReportDesc.Text = "Enter a name for the task and specify scheduler settings";
                        break;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "bannertext", ex.Message);
            }
        }
        /// <summary>
        /// Picks the recipient-selection banner from the Reports code set by LoadListView. Codes 0
        /// to 4 each have their own text. Codes 5 and 6, or any other value, leave the labels
        /// unchanged.
        /// </summary>
        private void LoadDialogText()
        {
            try
            {
                if (Reports == 0)
                {
                    lblReportTitle.Text = "Mailbox Selection";
                    lblReportDesc.Text = "Select the desired mailboxes to generate the reports";
                }
                else if (Reports == 1)
                {
                    lblReportTitle.Text = "User Selection";
                    lblReportDesc.Text = "Select the desired users to generate the reports";
                }
                else if (Reports == 2)
                {
                    lblReportTitle.Text = "Group Selection";
                    lblReportDesc.Text = "Select the desired groups to generate the reports";
                }
                else if (Reports == 3)
                {
                    lblReportTitle.Text = "Contact Selection";
                    lblReportDesc.Text = "Select the desired contacts to generate the reports";
                }
                else if (Reports == 4)
                {
                    lblReportTitle.Text = "Public Folder Selection";
                    lblReportDesc.Text = "Select the desired Public Folders to generate the reports";
                }

            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("loaddialogtext", "btnBack_Click", ex.Message);
            }
        }
        #endregion
        #region Load List View
        /// <summary>
        /// Maps the selected report node to the recipient category code in Reports, which
        /// LoadDialogText and LoadExistingData later use. Some categories also call
        /// SetEmailOwnerInputLocation. Only second-level nodes (Level 1) are handled; selecting any
        /// other level leaves Reports as it was.
        /// </summary>
        private void LoadListView()
        {
            try
            {
                if (treeScheduleReports.SelectedNode.Level == 1)
                {
                    // These are exact string comparisons against the node Text, trailing spaces
                    // included, so renaming or re-padding a tree node changes which branch is
                    // taken. The order of the branches also matters: the first match wins.
                    if (treeScheduleReports.SelectedNode.Parent.Text == "Mail Item Reports" || treeScheduleReports.SelectedNode.Parent.Text == "Mailbox Usage Reports" || treeScheduleReports.SelectedNode.Text == "License Reports     ")
                    {
                        SetEmailOwnerInputLocation();
                        Reports = 0;
                    }
                    else if (treeScheduleReports.SelectedNode.Name == "ConR2" || treeScheduleReports.SelectedNode.Parent.Text == "Group Reports              " || treeScheduleReports.SelectedNode.Parent.Text == "Distribution Group Activity          " || treeScheduleReports.SelectedNode.Name== "ResponseTimeSummaryDistributionGroup")
                    {
                        if(treeScheduleReports.SelectedNode.Name != "ConR2")
                        {
                        SetEmailOwnerInputLocation();
                        }
                        Reports = 2;
                    }
                    else if (treeScheduleReports.SelectedNode.Parent.Text == "Public Folder Reports         ")
                    {
                        Reports = 4;
                    }
                    else if (treeScheduleReports.SelectedNode.Parent.Text == "Mail Contact Reports    ")
                    {
                        Reports = 3;
                    }
                    else if (treeScheduleReports.SelectedNode.Parent.Text == "Mail Size Reports          ")
                    {
                        Reports = 0;
                    }
                    else if (treeScheduleReports.SelectedNode.Parent.Text == "Resource Mailbox Reports             ")
                    {
                        // Code 5 is resource mailboxes and code 6 is shared mailboxes.
                        // LoadExistingData loads a cache for each, but LoadDialogText has no
                        // banner for either.
                        Reports = 5;
                    }
                    else if (treeScheduleReports.SelectedNode.Text == "Response Time Summary for Shared Mailbox")
                    {
                        Reports = 6;
                    }
                    else
                    {
                        // The fallback is mailbox code 0. ConvRep children get the code without
                        // calling SetEmailOwnerInputLocation.
                        if(treeScheduleReports.SelectedNode.Parent.Name != "ConvRep")
                        {
                        SetEmailOwnerInputLocation();
                        }
                        Reports = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("loadlistview", "btnBack_Click", ex.Message);
            }

        }
        #endregion
        #region Buttons
        /// <summary>
        /// Moves the wizard back, skipping tabs that do not apply to the selected report. Each
        /// branch sets SelectedIndex to one more than the target tab, and the single decrement
        /// further down then lands on the target. The method then updates the banner, the button
        /// states and the recipient click handling for the new tab.
        /// </summary>
        private void btnBack_Click(object sender, EventArgs e)
        {
            try
            {
                chkSelectAll.Visible = false;
                string strParentName = treeScheduleReports.SelectedNode.Parent.Name.Trim();
                string strchildName = treeScheduleReports.SelectedNode.Name;
                // From tab 5, the branches below choose the target by the selected node's parent
                // text or name. For example, a "Group Reports" child is set to 3 and ends on tab 2
                // after the decrement.
                if (tabScheduleWizard.SelectedIndex == 5)
                {
                    if (treeScheduleReports.SelectedNode.Parent.Text == "Group Reports" || treeScheduleReports.SelectedNode.Text == "Inactive Mailboxes" || treeScheduleReports.SelectedNode.Parent.Text == "Security Reports")
                    {
                        if (treeScheduleReports.SelectedNode.Parent.Text == "Group Reports")
                        {
                            tabScheduleWizard.SelectedIndex = 3;
                        }
                        else if (treeScheduleReports.SelectedNode.Text == "Inactive Mailboxes")
                        {
                            tabScheduleWizard.SelectedIndex = 4;
                        }
                        else
                        {
                            tabScheduleWizard.SelectedIndex = 1;
                        }
                    }
                    else if (treeScheduleReports.SelectedNode.Parent.Text == "Mailbox Reports")
                    {
                        // Index is the node's position among its siblings, so these checks depend
                        // on the order of nodes under "Mailbox Reports". These three positions go
                        // back to the inactive-days tab (tab 3). Position 17 hides the 60-day and
                        // 90-day choices; the other two show them.
                        if (treeScheduleReports.SelectedNode.Index == 15 || treeScheduleReports.SelectedNode.Index == 16 || treeScheduleReports.SelectedNode.Index == 17)
                        {
                            tabScheduleWizard.SelectedIndex = 4;
                            label4.Text = "Select the Inactive days ";
                            if (treeScheduleReports.SelectedNode.Index == 17)
                            {
                                rdb60days.Visible = false;
                                rdb90days.Visible = false;
                            }
                            else
                            {
                                rdb60days.Visible = true;
                                rdb90days.Visible = true;
                            }
                        }
                        else
                        {
                            // Other "Mailbox Reports" nodes go back to tab 0 after the decrement.
                            tabScheduleWizard.SelectedIndex = 1;
                        }
                    }
                    else if (treeScheduleReports.SelectedNode.Parent.Text == "Resource Mailbox Reports             ")
                    {
                        // strParentName is the trimmed Name, unlike the padded Text matched one
                        // line above. A child not listed here keeps index 5 and so ends on tab 4.
                        if (strParentName == "ResMBReports")
                        {
                            if (strchildName == "ResMBUsage" || strchildName == "Top10UsersResMB")
                            {
                                tabScheduleWizard.SelectedIndex = 5;
                            }
                            else if (strchildName == "ResMBGenReports")
                            {
                                tabScheduleWizard.SelectedIndex = 2;
                            }
                        }
                    }
                    else if (treeScheduleReports.SelectedNode.Parent.Text == "Provisioning Summary          ")
                    {
                        tabScheduleWizard.SelectedIndex = 5;
                    }
                    else if (treeScheduleReports.SelectedNode.Parent.Text == "Security Reports          " || treeScheduleReports.SelectedNode.Parent.Text == "License Reports     ")
                    {
                        tabScheduleWizard.SelectedIndex = 1;
                    }
                    else if (treeScheduleReports.SelectedNode.Parent.Text == "Mail Traffic Reports")
                    {
                        tabScheduleWizard.SelectedIndex = 1;
                    }
                    else if (strParentName == "DIGActivity" || strParentName == "lstMailVolumeReport" || strParentName == "lstMailSizeReport" || strParentName == "lstMailAttachmentReports" || strParentName == "ConvRep" || strParentName == "lstMailGrowthReport")
                    {
                        string strCurrentNode = treeScheduleReports.SelectedNode.Name;
                        if (strCurrentNode == "MA8" || strCurrentNode == "MA9" || strCurrentNode == "MA10" || strCurrentNode == "MA11" || strCurrentNode == "MAS2")
                        {
                            tabScheduleWizard.SelectedIndex = 1;
                            
                        }
                        else if (treeScheduleReports.SelectedNode.Name == "MailsON-NWHrs")
                        {
                            tabScheduleWizard.SelectedIndex = 2;
                        }
                        else
                        {
                            tabScheduleWizard.SelectedIndex = 5;
                        }
                    }
                    else if (strParentName == "Dashboard")
                    {
                        tabScheduleWizard.SelectedIndex = 1;
                    }
                    else if (strParentName == "mailitem1")
                    {
                        tabScheduleWizard.SelectedIndex = 5;
                    }
                    else
                    {
                        // Any tab-5 report not matched above ends on tab 1.
                        tabScheduleWizard.SelectedIndex = 2;
                    }
                }
                else if (tabScheduleWizard.SelectedIndex == 4)
                {
                    // From tab 4, mail growth reports and MailsON-NWHrs go back to tab 0. Every
                    // other report goes to tab 1.
                    if (strParentName == "lstMailGrowthReport")
                    {
                        tabScheduleWizard.SelectedIndex = 1;

                    }
                    else if (treeScheduleReports.SelectedNode.Name == "MailsON-NWHrs")
                    {
                        tabScheduleWizard.SelectedIndex = 1;
                    }
                    else
                    {
                        tabScheduleWizard.SelectedIndex = 2;
                    }
                }
                else if (tabScheduleWizard.SelectedIndex == 3 || tabScheduleWizard.SelectedIndex == 2)
                {
                    // Tabs 2 and 3 both lead back to tab 0. Tabs 1, 6 and 7 are not adjusted
                    // above, so they simply step back one.
                    tabScheduleWizard.SelectedIndex = 1;
                }
                // This decrement applies on every path, so each branch above must store the target
                // tab plus one.
                tabScheduleWizard.SelectedIndex -= 1;
                BannerText(tabScheduleWizard.SelectedIndex);
                // Button states follow the new tab: the last tab allows Finish but not Next, tab 0
                // allows only Next, and any tab in between allows Back and Next.
                if (tabScheduleWizard.SelectedIndex == tabScheduleWizard.TabCount - 1)
                {
                    btnNext.Enabled = false;
                    btnFinish.Enabled = true;
                    btnBack.Enabled = true;
                }
                else if (tabScheduleWizard.SelectedIndex == 0)
                {
                    btnFinish.Enabled = false;
                    btnBack.Enabled = false;
                    btnNext.Enabled = true;
                }
                else
                {
                    btnFinish.Enabled = false;
                    if (tabScheduleWizard.SelectedIndex != 0)
                    {
                        btnBack.Enabled = true;
                    }
                    else
                    {
                        btnBack.Enabled = false;
                    }
                    btnNext.Enabled = true;
                }
                // Returning to the first tab puts keyboard focus back on the report tree.
                if (tabScheduleWizard.SelectedIndex == 0)
                {
                    treeScheduleReports.Select();
                }
                string exd = treeScheduleReports.SelectedNode.Name;
                if (tabScheduleWizard.SelectedIndex == 1)
                {
                    chkSelectAll.Visible = true;
                }
                // DIG3, ConR1 and ConR2 use single-mailbox selection: on tab 1 the select-all box
                // is hidden and RecipientsListview_Click is attached. Going back to tab 0 detaches
                // it and clears the remembered mailbox in strView.
                if (tabScheduleWizard.SelectedIndex == 1 && (exd == "DIG3" || exd == "ConR1" || exd == "ConR2"))
                {
                    chkSelectAll.Visible = false;
                    RecipientsListview.Click += RecipientsListview_Click;
                    RecipientsListview.Select();
                }
                else if (tabScheduleWizard.SelectedIndex == 0 && (exd == "DIG3" || exd == "ConR1" || exd == "ConR2"))
                {
                    RecipientsListview.Click -= RecipientsListview_Click;
                    strView = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "btnBack_Click", ex.Message);
            }
        }
        /// <summary>
        /// Checks the delivery options and returns false if any check fails. Every check runs, so
        /// several problems can be flagged in one pass. Each failure switches tabDeliveryOptions to
        /// the tab holding the faulty control, so the last failure decides which tab is shown.
        /// </summary>
        private bool PublishValidate()
        {
            bool validated = true;
            try
            {
                // Clears the markers left by an earlier call before any new ones are set.
                errorProv.Clear();
                if (chkExport.Checked)
                {
                    if (txtExportPath.Text.Trim() == "")
                    {
                        tabDeliveryOptions.SelectedIndex = 0;
                        errorProv.SetError(txtExportPath, "Export path cannot be empty");
                        validated = false;
                    }
                    else if (!Directory.Exists(Path.GetDirectoryName(txtExportPath.Text.Trim())))
                    {
                        tabDeliveryOptions.SelectedIndex = 0;
                        MessageBox.Show("Export path does not exists or not valid", "Export", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        validated = false;
                    }
                }
                if (chkEmail.Checked)
                {
                    if (!rbtnSendEmailtoOwner.Checked && !rbtnManualEmail.Checked)
                    {
                        tabDeliveryOptions.SelectedIndex = 1;
                        MessageBox.Show("Select atleast one E-mail option to proceed", "Email", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        validated = false;
                    }
                    if (rbtnManualEmail.Checked)
                    {
                        // This is an else-if chain, so only the first empty field among SMTP, From
                        // and To gets a marker. The later fields are checked on the next attempt.
                        if (txtSmtp.Text.Trim() == "")
                        {
                            tabDeliveryOptions.SelectedIndex = 1;
                            errorProv.SetError(txtSmtp, "SMTP Address cannot be empty");
                            validated = false;
                        }
                        else if (txtFrom.Text.Trim() == "")
                        {
                            tabDeliveryOptions.SelectedIndex = 1;
                            errorProv.SetError(txtFrom, "From Recipient field cannot be empty");
                            validated = false;
                        }
                        else if (txtTo.Text.Trim() == "")
                        {
                            tabDeliveryOptions.SelectedIndex = 1;
                            errorProv.SetError(txtTo, "To recipient field cannot be empty");
                            validated = false;
                        }
                    }
                }
                // At least one delivery method must be chosen. This check is made even if the
                // earlier checks already failed.
                if ((!chkExport.Checked) && (!chkEmail.Checked))
                {
                    MessageBox.Show("Select atleast one delivery option (Export, or E-mail) to proceed", "Delivery Option", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    validated = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("exchgscheduler", "publishvalidate", ex.Message);

            }
            // If an exception is caught, the value returned is whatever validated held at that
            // point. This can still be true if no check had failed yet.
            return validated;
        }
        /// <summary>
        /// Closes the wizard form.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion
        #region Load Data
        /// <summary>
        /// Runs on the background worker's thread. The cached data for the current category is
        /// loaded first, and the recipients are enumerated after that.
        /// </summary>
        private void backgroundWorker1_DoWork(System.Object sender, DoWorkEventArgs e)
        {
            LoadExistingData();
            EnumerateRecipients();
        }
        //----------------Load existing data from cache-------------
        private void LoadExistingData()
        {
            // Reads the database settings from ServerSettings.XML, in the "Pelvera Office 365
            // Management Suite Settings" folder under the log folder, for the current tenant. Only
            // the returned Connection is kept; the values passed back through the ref parameters
            // are discarded.
            SPOnlineReporter.DatabaseSettings objDBSetting = new SPOnlineReporter.DatabaseSettings();
            string logFolderPath = getLogFOlder();
            string filePath = string.Format(@"{0}\{1}\{2}.XML", logFolderPath, "Pelvera Office 365 Management Suite Settings", "ServerSettings");
            string serverName = string.Empty;
            string dBName = string.Empty;
            string dBType = string.Empty;
            short encFlag = 0;
            short encKeyFlag = 0;
            Connection = objDBSetting.GetSqlServerSettingsFromXML(filePath, ref encFlag, ref serverName,
            ref dBName, ref dBType, ref encKeyFlag, MailSuite.Support.Valuestore.TenantName);
            //----Assign properties of table in cache database-----
            if (Reports == 0)
            {
                CheckMailbox();
            }
            else if (Reports == 1)
            {
                CheckMailUsers();
            }
            else if (Reports == 2)
            {
                CheckGroups();
            }
            else if (Reports == 3)
            {
                CheckMailContacts();
            }
            else if (Reports == 4)
            {
                CheckPublicFolders();
            }
            else if (Reports == 5)
            {
                CheckResourceMailbox();
            }
            else if (Reports == 6)
            {
                CheckSharedmailboxs();
            }
        }

        /// <summary>
        /// Sets the form's tableName to the shared-mailbox cache table, then passes the same name
        /// to TableCreate. Code 6 from LoadListView leads here.
        /// </summary>
        private void CheckSharedmailboxs()
        {
            tableName = "Cache_SharedMBoxes";
            TableCreate("Cache_SharedMBoxes");
        }

        #endregion
    }
}
