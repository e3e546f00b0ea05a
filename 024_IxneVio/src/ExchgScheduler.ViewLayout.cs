/*
 * Sets layout, text, defaults and event handlers for the scheduler form's tree, image list, tab
 * pages, date pickers, period options and holiday lists.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;
using System.Security;
using System.Management.Automation;
using Microsoft.Online.SharePoint.TenantManagement;
using Microsoft.SharePoint.Client;
using Pelvera.Office.Application;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Pelvera.Office.Application.WindowsManagement;

namespace IxneVio
{
    public partial class ExchgScheduler : System.Windows.Forms.Form
    {
        /// <summary>
        /// Image strip and refresh icon load from the form's resources by key, so those entries
        /// must exist.
        /// </summary>
        private void InitializeComponentPart2()
        {

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchgScheduler));
            this.treeScheduleReports.SelectedImageIndex = 0;
            this.treeScheduleReports.ShowLines = false;
            this.treeScheduleReports.Size = new System.Drawing.Size(405, 403);
            this.treeScheduleReports.TabIndex = 4;
            this.treeScheduleReports.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeScheduleReports_AfterSelect);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "mailbox.png");
            this.imageList1.Images.SetKeyName(1, "contact.png");
            this.imageList1.Images.SetKeyName(2, "group.png");
            this.imageList1.Images.SetKeyName(3, "license.png");
            this.imageList1.Images.SetKeyName(4, "mail item.png");
            this.imageList1.Images.SetKeyName(5, "public folder.png");
            this.imageList1.Images.SetKeyName(6, "stats.png");
            this.imageList1.Images.SetKeyName(7, "user.png");
            this.imageList1.Images.SetKeyName(8, "Mimetype-log-icon (1).png");
            this.imageList1.Images.SetKeyName(9, "statistics.png");
            this.imageList1.Images.SetKeyName(10, "security.png");
            this.imageList1.Images.SetKeyName(11, "Delete.png");
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.panel6);
            this.tabPage2.Controls.Add(this.panel5);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(682, 415);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "1";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.NoDataLabel);
            this.panel6.Controls.Add(this.RecipientsListview);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel6.Location = new System.Drawing.Point(3, 45);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(676, 367);
            this.panel6.TabIndex = 24;
            // 
            // NoDataLabel
            // 
            this.NoDataLabel.BackColor = System.Drawing.SystemColors.Window;
            this.NoDataLabel.Location = new System.Drawing.Point(268, 168);
            this.NoDataLabel.Name = "NoDataLabel";
            this.NoDataLabel.Size = new System.Drawing.Size(162, 18);
            this.NoDataLabel.TabIndex = 22;
            this.NoDataLabel.Text = "There are no objects to select.";
            this.NoDataLabel.Visible = false;
            // 
            // RecipientsListview
            // 
            this.RecipientsListview.CheckBoxes = true;
            this.RecipientsListview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RecipientsListview.FullRowSelect = true;
            this.RecipientsListview.HideSelection = false;
            this.RecipientsListview.Location = new System.Drawing.Point(0, 0);
            this.RecipientsListview.MultiSelect = false;
            this.RecipientsListview.Name = "RecipientsListview";
            this.RecipientsListview.Size = new System.Drawing.Size(676, 367);
            this.RecipientsListview.TabIndex = 18;
            this.RecipientsListview.UseCompatibleStateImageBehavior = false;
            this.RecipientsListview.View = System.Windows.Forms.View.Details;
            this.RecipientsListview.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.RecipientsListview_ItemChecked);
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.btnApplyFilter);
            this.panel5.Controls.Add(this.btnRefresh);
            this.panel5.Controls.Add(this.lblDataCollectionTime);
            this.panel5.Controls.Add(this.lblDataTime);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel5.Location = new System.Drawing.Point(3, 3);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(676, 42);
            this.panel5.TabIndex = 23;
            // 
            // btnApplyFilter
            // 
            this.btnApplyFilter.Location = new System.Drawing.Point(596, 8);
            this.btnApplyFilter.Name = "btnApplyFilter";
            this.btnApplyFilter.Size = new System.Drawing.Size(75, 23);
            this.btnApplyFilter.TabIndex = 3;
            this.btnApplyFilter.Text = "Filter Users";
            this.btnApplyFilter.UseVisualStyleBackColor = true;
            this.btnApplyFilter.Visible = false;
            this.btnApplyFilter.Click += new System.EventHandler(this.btnApplyFilter_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("btnRefresh.Image")));
            this.btnRefresh.Location = new System.Drawing.Point(251, 7);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(33, 25);
            this.btnRefresh.TabIndex = 26;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // lblDataCollectionTime
            // 
            this.lblDataCollectionTime.AutoSize = true;
            this.lblDataCollectionTime.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDataCollectionTime.Location = new System.Drawing.Point(122, 12);
            this.lblDataCollectionTime.Name = "lblDataCollectionTime";
            this.lblDataCollectionTime.Size = new System.Drawing.Size(79, 13);
            this.lblDataCollectionTime.TabIndex = 25;
            this.lblDataCollectionTime.Text = "Enumerating...";
            // 
            // lblDataTime
            // 
            this.lblDataTime.AutoSize = true;
            this.lblDataTime.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDataTime.Location = new System.Drawing.Point(5, 12);
            this.lblDataTime.Name = "lblDataTime";
            this.lblDataTime.Size = new System.Drawing.Size(111, 13);
            this.lblDataTime.TabIndex = 24;
            this.lblDataTime.Text = "Enumeration time:";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.panel9);
            this.tabPage3.Controls.Add(this.dateTimePicker2);
            this.tabPage3.Controls.Add(this.dateTimePicker1);
            this.tabPage3.Controls.Add(this.label2);
            this.tabPage3.Controls.Add(this.label3);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(682, 415);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "2";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.label1);
            this.panel9.Controls.Add(this.rbyearly);
            this.panel9.Controls.Add(this.rbdaily);
            this.panel9.Controls.Add(this.rbmonthly);
            this.panel9.Controls.Add(this.rbweekly);
            this.panel9.Location = new System.Drawing.Point(55, 142);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(329, 114);
            this.panel9.TabIndex = 22;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(69, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Report Type:";
            // 
            // rbyearly
            // 
            this.rbyearly.AutoSize = true;
            this.rbyearly.Location = new System.Drawing.Point(97, 77);
            this.rbyearly.Name = "rbyearly";
            this.rbyearly.Size = new System.Drawing.Size(54, 17);
            this.rbyearly.TabIndex = 9;
            this.rbyearly.Text = "Yearly";
            this.rbyearly.UseVisualStyleBackColor = true;
            // 
            // rbdaily
            // 
            this.rbdaily.AutoSize = true;
            this.rbdaily.Checked = true;
            this.rbdaily.Location = new System.Drawing.Point(97, 8);
            this.rbdaily.Name = "rbdaily";
            this.rbdaily.Size = new System.Drawing.Size(48, 17);
            this.rbdaily.TabIndex = 6;
            this.rbdaily.TabStop = true;
            this.rbdaily.Text = "Daily";
            this.rbdaily.UseVisualStyleBackColor = true;
            // 
            // rbmonthly
            // 
            this.rbmonthly.AutoSize = true;
            this.rbmonthly.Location = new System.Drawing.Point(97, 54);
            this.rbmonthly.Name = "rbmonthly";
            this.rbmonthly.Size = new System.Drawing.Size(62, 17);
            this.rbmonthly.TabIndex = 8;
            this.rbmonthly.Text = "Monthly";
            this.rbmonthly.UseVisualStyleBackColor = true;
            // 
            // rbweekly
            // 
            this.rbweekly.AutoSize = true;
            this.rbweekly.Location = new System.Drawing.Point(97, 31);
            this.rbweekly.Name = "rbweekly";
            this.rbweekly.Size = new System.Drawing.Size(61, 17);
            this.rbweekly.TabIndex = 7;
            this.rbweekly.Text = "Weekly";
            this.rbweekly.UseVisualStyleBackColor = true;
            // 
            // dateTimePicker2
            // 
            this.dateTimePicker2.Location = new System.Drawing.Point(113, 88);
            this.dateTimePicker2.Name = "dateTimePicker2";
            this.dateTimePicker2.Size = new System.Drawing.Size(200, 20);
            this.dateTimePicker2.TabIndex = 19;
            // 
            // dateTimePicker1
            // 
            this.dateTimePicker1.Location = new System.Drawing.Point(116, 40);
            this.dateTimePicker1.Name = "dateTimePicker1";
            this.dateTimePicker1.Size = new System.Drawing.Size(200, 20);
            this.dateTimePicker1.TabIndex = 18;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(52, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(58, 13);
            this.label2.TabIndex = 20;
            this.label2.Text = "Start Date:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(52, 90);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(55, 13);
            this.label3.TabIndex = 21;
            this.label3.Text = "End Date:";
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.panel7);
            this.tabPage4.Controls.Add(this.label4);
            this.tabPage4.Location = new System.Drawing.Point(4, 22);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Size = new System.Drawing.Size(682, 415);
            this.tabPage4.TabIndex = 3;
            this.tabPage4.Text = "3";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.rdb90days);
            this.panel7.Controls.Add(this.rdb60days);
            this.panel7.Controls.Add(this.rdb30days);
            this.panel7.Controls.Add(this.rdb14days);
            this.panel7.Controls.Add(this.rdb7days);
            this.panel7.Location = new System.Drawing.Point(31, 51);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(354, 138);
            this.panel7.TabIndex = 5;
            // 
            // rdb90days
            // 
            this.rdb90days.AutoSize = true;
            this.rdb90days.Location = new System.Drawing.Point(17, 104);
            this.rdb90days.Name = "rdb90days";
            this.rdb90days.Size = new System.Drawing.Size(62, 17);
            this.rdb90days.TabIndex = 4;
            this.rdb90days.Text = "90 days";
            this.rdb90days.UseVisualStyleBackColor = true;
            // 
            // rdb60days
            // 
            this.rdb60days.AutoSize = true;
            this.rdb60days.Location = new System.Drawing.Point(17, 81);
            this.rdb60days.Name = "rdb60days";
            this.rdb60days.Size = new System.Drawing.Size(62, 17);
            this.rdb60days.TabIndex = 3;
            this.rdb60days.Text = "60 days";
            this.rdb60days.UseVisualStyleBackColor = true;
            // 
            // rdb30days
            // 
            this.rdb30days.AutoSize = true;
            this.rdb30days.Location = new System.Drawing.Point(17, 58);
            this.rdb30days.Name = "rdb30days";
            this.rdb30days.Size = new System.Drawing.Size(62, 17);
            this.rdb30days.TabIndex = 2;
            this.rdb30days.Text = "30 days";
            this.rdb30days.UseVisualStyleBackColor = true;
            // 
            // rdb14days
            // 
            this.rdb14days.AutoSize = true;
            this.rdb14days.Location = new System.Drawing.Point(17, 35);
            this.rdb14days.Name = "rdb14days";
            this.rdb14days.Size = new System.Drawing.Size(62, 17);
            this.rdb14days.TabIndex = 1;
            this.rdb14days.Text = "14 days";
            this.rdb14days.UseVisualStyleBackColor = true;
            // 
            // rdb7days
            // 
            this.rdb7days.AutoSize = true;
            this.rdb7days.Checked = true;
            this.rdb7days.Location = new System.Drawing.Point(17, 12);
            this.rdb7days.Name = "rdb7days";
            this.rdb7days.Size = new System.Drawing.Size(56, 17);
            this.rdb7days.TabIndex = 0;
            this.rdb7days.TabStop = true;
            this.rdb7days.Text = "7 days";
            this.rdb7days.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(28, 33);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(213, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "Mailboxes not accessed for the past:";
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.ResponseTimeSummaryPanel);
            this.tabPage5.Controls.Add(this.grpDateRange);
            this.tabPage5.Controls.Add(this.NwHrsPanel);
            this.tabPage5.Controls.Add(this.ResMBallInputsPanel);
            this.tabPage5.Controls.Add(this.grpconversation);
            this.tabPage5.Controls.Add(this.grpProvisionSummary);
            this.tabPage5.Controls.Add(this.grpattchfileext);
            this.tabPage5.Controls.Add(this.grpattachfilename);
            this.tabPage5.Controls.Add(this.grpattchfilesize);
            this.tabPage5.Controls.Add(this.grpRecipients);
            this.tabPage5.Controls.Add(this.grpBodyKeywords);
            this.tabPage5.Controls.Add(this.grpMailItemSize);
            this.tabPage5.Controls.Add(this.grpSubjectCriteria);
            this.tabPage5.Location = new System.Drawing.Point(4, 22);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Size = new System.Drawing.Size(682, 415);
            this.tabPage5.TabIndex = 4;
            this.tabPage5.Text = "4";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // ResponseTimeSummaryPanel
            // 
            this.ResponseTimeSummaryPanel.Controls.Add(this.ResponseTimeSummaryGroupBox);
			this.ResponseTimeSummaryPanel.Location = new System.Drawing.Point(0, 0);
            this.ResponseTimeSummaryPanel.Name = "ResponseTimeSummaryPanel";
            this.ResponseTimeSummaryPanel.Size = new System.Drawing.Size(682, 415);
			this.ResponseTimeSummaryPanel.TabIndex = 82;
            // 
            // ResponseTimeSummaryGroupBox
            // 
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.AutomatedMailBtn);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.chkCustomFoldersResponse);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.chkSubFoldersResponse);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.chkInternalConversation);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.chkCcRecipient);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.label53);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.tabControl2);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.DatetimePickerResponseTimeToTime);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.CheckboxResponseTimeExcludeAutoReply);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.ComboBoxResponseTimeExceedValueLimit);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.TextBoxResponseTimeLimtvalue);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.label43);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.DatePIckerFromRespTimeSummary);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.LableToResponseTimeSummary);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.LableResponseTimeSummaryFromDate);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.ComboBoxRespTimeSummaryDateRange);
            this.ResponseTimeSummaryGroupBox.Controls.Add(this.LabelRespTimeDateRange);
            this.ResponseTimeSummaryGroupBox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ResponseTimeSummaryGroupBox.Location = new System.Drawing.Point(7, 9);
            this.ResponseTimeSummaryGroupBox.Name = "ResponseTimeSummaryGroupBox";
            this.ResponseTimeSummaryGroupBox.Size = new System.Drawing.Size(647, 391);
            this.ResponseTimeSummaryGroupBox.TabIndex = 0;
            this.ResponseTimeSummaryGroupBox.TabStop = false;
            this.ResponseTimeSummaryGroupBox.Text = "Select Date Range and Exceed Time";
            // 
            // AutomatedMailBtn
            // 
            this.AutomatedMailBtn.Location = new System.Drawing.Point(490, 99);
            this.AutomatedMailBtn.Name = "AutomatedMailBtn";
            this.AutomatedMailBtn.Size = new System.Drawing.Size(30, 20);
            this.AutomatedMailBtn.TabIndex = 17;
            this.AutomatedMailBtn.Text = "...";
            this.AutomatedMailBtn.UseVisualStyleBackColor = true;
            this.AutomatedMailBtn.Click += new System.EventHandler(this.AutomatedMailBtn_Click);
            this.AutomatedMailBtn.Visible = false;
            // 
            // chkCustomFoldersResponse
            // 
            this.chkCustomFoldersResponse.AutoSize = true;
            this.chkCustomFoldersResponse.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkCustomFoldersResponse.Location = new System.Drawing.Point(490, 134);
            this.chkCustomFoldersResponse.Name = "chkCustomFoldersResponse";
            this.chkCustomFoldersResponse.Size = new System.Drawing.Size(134, 17);
            this.chkCustomFoldersResponse.TabIndex = 16;
            this.chkCustomFoldersResponse.Text = "Include custom folders";
            this.chkCustomFoldersResponse.UseVisualStyleBackColor = true;
            // 
            // chkSubFoldersResponse
            // 
            this.chkSubFoldersResponse.AutoSize = true;
            this.chkSubFoldersResponse.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkSubFoldersResponse.Location = new System.Drawing.Point(369, 134);
            this.chkSubFoldersResponse.Name = "chkSubFoldersResponse";
            this.chkSubFoldersResponse.Size = new System.Drawing.Size(118, 17);
            this.chkSubFoldersResponse.TabIndex = 15;
            this.chkSubFoldersResponse.Text = "Include sub-folders";
            this.chkSubFoldersResponse.UseVisualStyleBackColor = true;
            // 
            // chkInternalConversation
            // 
            this.chkInternalConversation.AutoSize = true;
            this.chkInternalConversation.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkInternalConversation.Location = new System.Drawing.Point(235, 134);
            this.chkInternalConversation.Name = "chkInternalConversation";
            this.chkInternalConversation.Size = new System.Drawing.Size(128, 17);
            this.chkInternalConversation.TabIndex = 14;
            this.chkInternalConversation.Text = "Exclude internal mails";
            this.chkInternalConversation.UseVisualStyleBackColor = true;
            // 
            // chkCcRecipient
            // 
            this.chkCcRecipient.AutoSize = true;
            this.chkCcRecipient.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkCcRecipient.Location = new System.Drawing.Point(25, 134);
            this.chkCcRecipient.Name = "chkCcRecipient";
            this.chkCcRecipient.Size = new System.Drawing.Size(201, 17);
            this.chkCcRecipient.TabIndex = 13;
            this.chkCcRecipient.Text = "Exclude mails where the user is in Cc";
            this.chkCcRecipient.UseVisualStyleBackColor = true;
            // 
            // label53
            // 
            this.label53.AutoSize = true;
            this.label53.Location = new System.Drawing.Point(10, 162);
            this.label53.Name = "label53";
            this.label53.Size = new System.Drawing.Size(289, 13);
            this.label53.TabIndex = 12;
            this.label53.Text = "Specify the working hours and holidays (optional):";
            // 
            // tabControl2
            // 
            this.tabControl2.Controls.Add(this.tabPage8);
            this.tabControl2.Controls.Add(this.tabPage9);
            this.tabControl2.Controls.Add(this.tabPage10);
            this.tabControl2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabControl2.Location = new System.Drawing.Point(22, 184);
            this.tabControl2.Name = "tabControl2";
            this.tabControl2.SelectedIndex = 0;
            this.tabControl2.Size = new System.Drawing.Size(587, 200);
            this.tabControl2.TabIndex = 11;
            // 
            // tabPage8
            // 
            this.tabPage8.Controls.Add(this.lstResponseWorkingHrs);
            this.tabPage8.Controls.Add(this.label45);
            this.tabPage8.Controls.Add(this.btnResponseRemove);
            this.tabPage8.Controls.Add(this.btnResponseAdd);
            this.tabPage8.Controls.Add(this.panel17);
            this.tabPage8.Location = new System.Drawing.Point(4, 22);
            this.tabPage8.Name = "tabPage8";
            this.tabPage8.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage8.Size = new System.Drawing.Size(579, 174);
            this.tabPage8.TabIndex = 0;
            this.tabPage8.Text = "Working Hours";
            this.tabPage8.UseVisualStyleBackColor = true;
            // 
            // lstResponseWorkingHrs
            // 
            this.lstResponseWorkingHrs.FormattingEnabled = true;
            this.lstResponseWorkingHrs.Location = new System.Drawing.Point(390, 28);
            this.lstResponseWorkingHrs.Name = "lstResponseWorkingHrs";
            this.lstResponseWorkingHrs.Size = new System.Drawing.Size(165, 134);
            this.lstResponseWorkingHrs.TabIndex = 7;
            // 
            // label45
            // 
            this.label45.AutoSize = true;
            this.label45.Location = new System.Drawing.Point(386, 8);
            this.label45.Name = "label45";
            this.label45.Size = new System.Drawing.Size(116, 13);
            this.label45.TabIndex = 6;
            this.label45.Text = "Selected Time Range :";
            // 
            // btnResponseRemove
            // 
            this.btnResponseRemove.Location = new System.Drawing.Point(287, 97);
            this.btnResponseRemove.Name = "btnResponseRemove";
            this.btnResponseRemove.Size = new System.Drawing.Size(75, 23);
            this.btnResponseRemove.TabIndex = 5;
            this.btnResponseRemove.Text = "Remove";
            this.btnResponseRemove.UseVisualStyleBackColor = true;
            this.btnResponseRemove.Click += new System.EventHandler(this.btnResponseRemove_Click);
            // 
            // btnResponseAdd
            // 
            this.btnResponseAdd.Location = new System.Drawing.Point(287, 51);
            this.btnResponseAdd.Name = "btnResponseAdd";
            this.btnResponseAdd.Size = new System.Drawing.Size(75, 23);
            this.btnResponseAdd.TabIndex = 4;
            this.btnResponseAdd.Text = "Add";
            this.btnResponseAdd.UseVisualStyleBackColor = true;
            this.btnResponseAdd.Click += new System.EventHandler(this.btnResponseAdd_Click);
            // 
            // panel17
            // 
            this.panel17.Controls.Add(this.label49);
            this.panel17.Controls.Add(this.dtResponseToPicker);
            this.panel17.Controls.Add(this.label50);
            this.panel17.Controls.Add(this.dtResponseFromPicker);
            this.panel17.Location = new System.Drawing.Point(28, 67);
            this.panel17.Name = "panel17";
            this.panel17.Size = new System.Drawing.Size(233, 28);
            this.panel17.TabIndex = 3;
            // 
            // label49
            // 
            this.label49.AutoSize = true;
            this.label49.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label49.Location = new System.Drawing.Point(2, 9);
            this.label49.Name = "label49";
            this.label49.Size = new System.Drawing.Size(39, 13);
            this.label49.TabIndex = 3;
            this.label49.Text = "From :";
            // 
            // dtResponseToPicker
            // 
            this.dtResponseToPicker.CustomFormat = "HH:mm tt";
            this.dtResponseToPicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtResponseToPicker.Location = new System.Drawing.Point(153, 5);
            this.dtResponseToPicker.Name = "dtResponseToPicker";
            this.dtResponseToPicker.ShowUpDown = true;
            this.dtResponseToPicker.Size = new System.Drawing.Size(75, 20);
            this.dtResponseToPicker.TabIndex = 2;
            // 
            // label50
            // 
            this.label50.AutoSize = true;
            this.label50.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label50.Location = new System.Drawing.Point(128, 9);
            this.label50.Name = "label50";
            this.label50.Size = new System.Drawing.Size(25, 13);
            this.label50.TabIndex = 1;
            this.label50.Text = "To :";
            // 
            // dtResponseFromPicker
            // 
            this.dtResponseFromPicker.CustomFormat = "HH:mm tt";
            this.dtResponseFromPicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtResponseFromPicker.Location = new System.Drawing.Point(42, 5);
            this.dtResponseFromPicker.Name = "dtResponseFromPicker";
            this.dtResponseFromPicker.ShowUpDown = true;
            this.dtResponseFromPicker.Size = new System.Drawing.Size(75, 20);
            this.dtResponseFromPicker.TabIndex = 0;
            // 
            // tabPage9
            // 
            this.tabPage9.Controls.Add(this.chkResponseSaturday);
            this.tabPage9.Controls.Add(this.chkResponseFriday);
            this.tabPage9.Controls.Add(this.chkResponseThursday);
            this.tabPage9.Controls.Add(this.chkResponseWednesday);
            this.tabPage9.Controls.Add(this.chkResponseTuesday);
            this.tabPage9.Controls.Add(this.chkResponseMonday);
            this.tabPage9.Controls.Add(this.chkResponseSunday);
            this.tabPage9.Location = new System.Drawing.Point(4, 22);
            this.tabPage9.Name = "tabPage9";
            this.tabPage9.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage9.Size = new System.Drawing.Size(579, 174);
            this.tabPage9.TabIndex = 1;
            this.tabPage9.Text = "Weekly Holidays";
            this.tabPage9.UseVisualStyleBackColor = true;
            // 
            // chkResponseSaturday
            // 
            this.chkResponseSaturday.AutoSize = true;
            this.chkResponseSaturday.Location = new System.Drawing.Point(274, 97);
            this.chkResponseSaturday.Name = "chkResponseSaturday";
            this.chkResponseSaturday.Size = new System.Drawing.Size(68, 17);
            this.chkResponseSaturday.TabIndex = 6;
            this.chkResponseSaturday.Text = "Saturday";
            this.chkResponseSaturday.UseVisualStyleBackColor = true;
            // 
            // chkResponseFriday
            // 
            this.chkResponseFriday.AutoSize = true;
            this.chkResponseFriday.Location = new System.Drawing.Point(162, 97);
            this.chkResponseFriday.Name = "chkResponseFriday";
            this.chkResponseFriday.Size = new System.Drawing.Size(54, 17);
            this.chkResponseFriday.TabIndex = 5;
            this.chkResponseFriday.Text = "Friday";
            this.chkResponseFriday.UseVisualStyleBackColor = true;
            // 
            // chkResponseThursday
            // 
            this.chkResponseThursday.AutoSize = true;
            this.chkResponseThursday.Location = new System.Drawing.Point(41, 97);
            this.chkResponseThursday.Name = "chkResponseThursday";
            this.chkResponseThursday.Size = new System.Drawing.Size(70, 17);
            this.chkResponseThursday.TabIndex = 4;
            this.chkResponseThursday.Text = "Thursday";
            this.chkResponseThursday.UseVisualStyleBackColor = true;
            // 
            // chkResponseWednesday
            // 
            this.chkResponseWednesday.AutoSize = true;
            this.chkResponseWednesday.Location = new System.Drawing.Point(394, 51);
            this.chkResponseWednesday.Name = "chkResponseWednesday";
            this.chkResponseWednesday.Size = new System.Drawing.Size(83, 17);
            this.chkResponseWednesday.TabIndex = 3;
            this.chkResponseWednesday.Text = "Wednesday";
            this.chkResponseWednesday.UseVisualStyleBackColor = true;
            // 
            // chkResponseTuesday
            // 
            this.chkResponseTuesday.AutoSize = true;
            this.chkResponseTuesday.Location = new System.Drawing.Point(274, 51);
            this.chkResponseTuesday.Name = "chkResponseTuesday";
            this.chkResponseTuesday.Size = new System.Drawing.Size(67, 17);
            this.chkResponseTuesday.TabIndex = 2;
            this.chkResponseTuesday.Text = "Tuesday";
            this.chkResponseTuesday.UseVisualStyleBackColor = true;
            // 
            // chkResponseMonday
            // 
            this.chkResponseMonday.AutoSize = true;
            this.chkResponseMonday.Location = new System.Drawing.Point(162, 51);
            this.chkResponseMonday.Name = "chkResponseMonday";
            this.chkResponseMonday.Size = new System.Drawing.Size(64, 17);
            this.chkResponseMonday.TabIndex = 1;
            this.chkResponseMonday.Text = "Monday";
            this.chkResponseMonday.UseVisualStyleBackColor = true;
            // 
            // chkResponseSunday
            // 
            this.chkResponseSunday.AutoSize = true;
            this.chkResponseSunday.Location = new System.Drawing.Point(41, 51);
            this.chkResponseSunday.Name = "chkResponseSunday";
            this.chkResponseSunday.Size = new System.Drawing.Size(62, 17);
            this.chkResponseSunday.TabIndex = 0;
            this.chkResponseSunday.Text = "Sunday";
            this.chkResponseSunday.UseVisualStyleBackColor = true;
            // 
            // tabPage10
            // 
            this.tabPage10.Controls.Add(this.dtResponseOtherHolidays);
            this.tabPage10.Controls.Add(this.lstOtherResponse);
            this.tabPage10.Controls.Add(this.label51);
            this.tabPage10.Controls.Add(this.btnRemoveOtherResponse);
            this.tabPage10.Controls.Add(this.btnAddOtherResponse);
            this.tabPage10.Controls.Add(this.label52);
            this.tabPage10.Location = new System.Drawing.Point(4, 22);
            this.tabPage10.Name = "tabPage10";
            this.tabPage10.Size = new System.Drawing.Size(579, 174);
            this.tabPage10.TabIndex = 2;
            this.tabPage10.Text = "Other Holidays";
            this.tabPage10.UseVisualStyleBackColor = true;
            // 
            // dtResponseOtherHolidays
            // 
            this.dtResponseOtherHolidays.Location = new System.Drawing.Point(70, 9);
            this.dtResponseOtherHolidays.Name = "dtResponseOtherHolidays";
            this.dtResponseOtherHolidays.TabIndex = 82;
            // 
            // lstOtherResponse
            // 
            this.lstOtherResponse.FormattingEnabled = true;
            this.lstOtherResponse.Location = new System.Drawing.Point(396, 29);
            this.lstOtherResponse.Name = "lstOtherResponse";
            this.lstOtherResponse.Size = new System.Drawing.Size(165, 134);
            this.lstOtherResponse.TabIndex = 81;
            // 
            // label51
            // 
            this.label51.AutoSize = true;
            this.label51.Location = new System.Drawing.Point(392, 9);
            this.label51.Name = "label51";
            this.label51.Size = new System.Drawing.Size(116, 13);
            this.label51.TabIndex = 80;
            this.label51.Text = "Selected Time Range :";
            // 
            // btnRemoveOtherResponse
            // 
            this.btnRemoveOtherResponse.Location = new System.Drawing.Point(305, 102);
            this.btnRemoveOtherResponse.Name = "btnRemoveOtherResponse";
            this.btnRemoveOtherResponse.Size = new System.Drawing.Size(75, 23);
            this.btnRemoveOtherResponse.TabIndex = 79;
            this.btnRemoveOtherResponse.Text = "Remove";
            this.btnRemoveOtherResponse.UseVisualStyleBackColor = true;
            this.btnRemoveOtherResponse.Click += new System.EventHandler(this.btnRemoveOtherResponse_Click);
            // 
            // btnAddOtherResponse
            // 
            this.btnAddOtherResponse.Location = new System.Drawing.Point(305, 55);
            this.btnAddOtherResponse.Name = "btnAddOtherResponse";
            this.btnAddOtherResponse.Size = new System.Drawing.Size(75, 23);
            this.btnAddOtherResponse.TabIndex = 78;
            this.btnAddOtherResponse.Text = "Add";
            this.btnAddOtherResponse.UseVisualStyleBackColor = true;
            this.btnAddOtherResponse.Click += new System.EventHandler(this.btnAddOtherResponse_Click);
            // 
            // label52
            // 
            this.label52.AutoSize = true;
            this.label52.Location = new System.Drawing.Point(2, 79);
            this.label52.Name = "label52";
            this.label52.Size = new System.Drawing.Size(69, 13);
            this.label52.TabIndex = 0;
            this.label52.Text = "Select Date :";
            // 
            // DatetimePickerResponseTimeToTime
            // 
            this.DatetimePickerResponseTimeToTime.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DatetimePickerResponseTimeToTime.Location = new System.Drawing.Point(360, 58);
            this.DatetimePickerResponseTimeToTime.Name = "DatetimePickerResponseTimeToTime";
            this.DatetimePickerResponseTimeToTime.Size = new System.Drawing.Size(163, 21);
            this.DatetimePickerResponseTimeToTime.TabIndex = 10;
            // 
            // CheckboxResponseTimeExcludeAutoReply
            // 
            this.CheckboxResponseTimeExcludeAutoReply.AutoSize = true;
            this.CheckboxResponseTimeExcludeAutoReply.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CheckboxResponseTimeExcludeAutoReply.Location = new System.Drawing.Point(329, 99);
            this.CheckboxResponseTimeExcludeAutoReply.Name = "CheckboxResponseTimeExcludeAutoReply";
            this.CheckboxResponseTimeExcludeAutoReply.Size = new System.Drawing.Size(137, 17);
            this.CheckboxResponseTimeExcludeAutoReply.TabIndex = 9;
            this.CheckboxResponseTimeExcludeAutoReply.Text = "Add Automated E-Mails";
            this.CheckboxResponseTimeExcludeAutoReply.UseVisualStyleBackColor = true;
            this.CheckboxResponseTimeExcludeAutoReply.CheckedChanged += new System.EventHandler(this.CheckboxResponseTimeExcludeAutoReply_CheckChanged);
            // 
            // ComboBoxResponseTimeExceedValueLimit
            // 
            this.ComboBoxResponseTimeExceedValueLimit.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ComboBoxResponseTimeExceedValueLimit.FormattingEnabled = true;
            this.ComboBoxResponseTimeExceedValueLimit.Items.AddRange(new object[] {
            "mins",
            "hrs",
            "days",
            "weeks"});
            this.ComboBoxResponseTimeExceedValueLimit.Location = new System.Drawing.Point(204, 95);
            this.ComboBoxResponseTimeExceedValueLimit.Name = "ComboBoxResponseTimeExceedValueLimit";
            this.ComboBoxResponseTimeExceedValueLimit.Size = new System.Drawing.Size(94, 21);
            this.ComboBoxResponseTimeExceedValueLimit.TabIndex = 8;
            this.ComboBoxResponseTimeExceedValueLimit.SelectedIndexChanged += new System.EventHandler(this.ComboBoxResponseTimeExceedValue_SelectedIndexchanged);
            // 
            // TextBoxResponseTimeLimtvalue
            // 
            this.TextBoxResponseTimeLimtvalue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TextBoxResponseTimeLimtvalue.Location = new System.Drawing.Point(136, 95);
            this.TextBoxResponseTimeLimtvalue.Name = "TextBoxResponseTimeLimtvalue";
            this.TextBoxResponseTimeLimtvalue.Size = new System.Drawing.Size(54, 21);
            this.TextBoxResponseTimeLimtvalue.TabIndex = 7;
            this.TextBoxResponseTimeLimtvalue.Text = "5";
            this.TextBoxResponseTimeLimtvalue.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label43
            // 
            this.label43.AutoSize = true;
            this.label43.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label43.Location = new System.Drawing.Point(19, 98);
            this.label43.Name = "label43";
            this.label43.Size = new System.Drawing.Size(110, 13);
            this.label43.TabIndex = 6;
            this.label43.Text = "Response Time Limit :";
            // 
            // DatePIckerFromRespTimeSummary
            // 
            this.DatePIckerFromRespTimeSummary.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DatePIckerFromRespTimeSummary.Location = new System.Drawing.Point(136, 57);
            this.DatePIckerFromRespTimeSummary.Name = "DatePIckerFromRespTimeSummary";
            this.DatePIckerFromRespTimeSummary.Size = new System.Drawing.Size(163, 21);
            this.DatePIckerFromRespTimeSummary.TabIndex = 4;
            // 
            // LableToResponseTimeSummary
            // 
            this.LableToResponseTimeSummary.AutoSize = true;
            this.LableToResponseTimeSummary.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LableToResponseTimeSummary.Location = new System.Drawing.Point(325, 62);
            this.LableToResponseTimeSummary.Name = "LableToResponseTimeSummary";
            this.LableToResponseTimeSummary.Size = new System.Drawing.Size(26, 13);
            this.LableToResponseTimeSummary.TabIndex = 3;
            this.LableToResponseTimeSummary.Text = "To :";
            // 
            // LableResponseTimeSummaryFromDate
            // 
            this.LableResponseTimeSummaryFromDate.AutoSize = true;
            this.LableResponseTimeSummaryFromDate.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LableResponseTimeSummaryFromDate.Location = new System.Drawing.Point(91, 62);
            this.LableResponseTimeSummaryFromDate.Name = "LableResponseTimeSummaryFromDate";
            this.LableResponseTimeSummaryFromDate.Size = new System.Drawing.Size(38, 13);
            this.LableResponseTimeSummaryFromDate.TabIndex = 2;
            this.LableResponseTimeSummaryFromDate.Text = "From :";
            // 
            // ComboBoxRespTimeSummaryDateRange
            // 
            this.ComboBoxRespTimeSummaryDateRange.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ComboBoxRespTimeSummaryDateRange.FormattingEnabled = true;
            this.ComboBoxRespTimeSummaryDateRange.Items.AddRange(new object[] {
            "Yesterday",
            "Today ",
            "Last 7 Days  ",
            "Last Week ",
            "This Week ",
            "Last Month ",
            "This Month ",
            "On ",
            "On or After ",
            "On or Before ",
            "Custom"});
            this.ComboBoxRespTimeSummaryDateRange.Location = new System.Drawing.Point(136, 23);
            this.ComboBoxRespTimeSummaryDateRange.Name = "ComboBoxRespTimeSummaryDateRange";
            this.ComboBoxRespTimeSummaryDateRange.Size = new System.Drawing.Size(163, 21);
            this.ComboBoxRespTimeSummaryDateRange.TabIndex = 1;
            this.ComboBoxRespTimeSummaryDateRange.SelectedIndexChanged += new System.EventHandler(this.ComboBoxResponseTimeDateRange_SelectedIndexChanged);
            // 
            // LabelRespTimeDateRange
            // 
            this.LabelRespTimeDateRange.AutoSize = true;
            this.LabelRespTimeDateRange.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelRespTimeDateRange.Location = new System.Drawing.Point(38, 28);
            this.LabelRespTimeDateRange.Name = "LabelRespTimeDateRange";
            this.LabelRespTimeDateRange.Size = new System.Drawing.Size(92, 13);
            this.LabelRespTimeDateRange.TabIndex = 0;
            this.LabelRespTimeDateRange.Text = " For Time-Period :";
            // 
            // grpDateRange
            // 
            this.grpDateRange.Controls.Add(this.pnlMailboxFolders);
            this.grpDateRange.Controls.Add(this.pnlSummaryDetails);
            this.grpDateRange.Controls.Add(this.chkCustomFolder);
            this.grpDateRange.Controls.Add(this.chkSubFolders);
            this.grpDateRange.Controls.Add(this.cbosummarize);
            this.grpDateRange.Controls.Add(this.chksummarizeby);
            this.grpDateRange.Controls.Add(this.dtPickerReceived2);
            this.grpDateRange.Controls.Add(this.dtPickerReceived1);
            this.grpDateRange.Controls.Add(this.lblValue);
            this.grpDateRange.Controls.Add(this.lblDateTimeTo);
            this.grpDateRange.Controls.Add(this.cboDateRangeselection);
            this.grpDateRange.Controls.Add(this.lbldaterange);
            this.grpDateRange.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.grpDateRange.Location = new System.Drawing.Point(17, 6);
            this.grpDateRange.Margin = new System.Windows.Forms.Padding(25, 25, 3, 3);
            this.grpDateRange.Name = "grpDateRange";
            this.grpDateRange.Size = new System.Drawing.Size(634, 167);
            this.grpDateRange.TabIndex = 2;
            this.grpDateRange.TabStop = false;
            this.grpDateRange.Text = "Date Range Filter";
            // 
            // pnlMailboxFolders
            // 
            this.pnlMailboxFolders.Controls.Add(this.chkDeletedItems);
            this.pnlMailboxFolders.Controls.Add(this.chkSentItems);
            this.pnlMailboxFolders.Controls.Add(this.chkInbox);
            this.pnlMailboxFolders.Controls.Add(this.label44);
            this.pnlMailboxFolders.Location = new System.Drawing.Point(12, 103);
            this.pnlMailboxFolders.Name = "pnlMailboxFolders";
            this.pnlMailboxFolders.Size = new System.Drawing.Size(353, 34);
            this.pnlMailboxFolders.TabIndex = 3;
            // 
            // chkDeletedItems
            // 
            this.chkDeletedItems.AutoSize = true;
            this.chkDeletedItems.Checked = true;
            this.chkDeletedItems.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDeletedItems.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkDeletedItems.Location = new System.Drawing.Point(255, 8);
            this.chkDeletedItems.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.chkDeletedItems.Name = "chkDeletedItems";
            this.chkDeletedItems.Size = new System.Drawing.Size(93, 17);
            this.chkDeletedItems.TabIndex = 5;
            this.chkDeletedItems.Text = "Deleted Items";
            this.chkDeletedItems.UseVisualStyleBackColor = true;
            // 
            // chkSentItems
            // 
            this.chkSentItems.AutoSize = true;
            this.chkSentItems.Checked = true;
            this.chkSentItems.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSentItems.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkSentItems.Location = new System.Drawing.Point(180, 8);
            this.chkSentItems.Margin = new System.Windows.Forms.Padding(10, 3, 3, 3);
            this.chkSentItems.Name = "chkSentItems";
            this.chkSentItems.Size = new System.Drawing.Size(78, 17);
            this.chkSentItems.TabIndex = 3;
            this.chkSentItems.Text = "Sent Items";
            this.chkSentItems.UseVisualStyleBackColor = true;
            // 
            // chkInbox
            // 
            this.chkInbox.AutoSize = true;
            this.chkInbox.Checked = true;
            this.chkInbox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkInbox.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkInbox.Location = new System.Drawing.Point(127, 8);
            this.chkInbox.Name = "chkInbox";
            this.chkInbox.Size = new System.Drawing.Size(54, 17);
            this.chkInbox.TabIndex = 4;
            this.chkInbox.Text = "Inbox";
            this.chkInbox.UseVisualStyleBackColor = true;
            // 
            // label44
            // 
            this.label44.AutoSize = true;
            this.label44.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label44.Location = new System.Drawing.Point(6, 9);
            this.label44.Name = "label44";
            this.label44.Size = new System.Drawing.Size(115, 13);
            this.label44.TabIndex = 3;
            this.label44.Text = "Select mailbox folders:";
            // 
            // pnlSummaryDetails
            // 
            this.pnlSummaryDetails.Controls.Add(this.lblReportView);
            this.pnlSummaryDetails.Controls.Add(this.rdbSummaryView);
            this.pnlSummaryDetails.Controls.Add(this.rdnDetailsView);
            this.pnlSummaryDetails.Location = new System.Drawing.Point(40, 103);
            this.pnlSummaryDetails.Name = "pnlSummaryDetails";
            this.pnlSummaryDetails.Size = new System.Drawing.Size(232, 34);
            this.pnlSummaryDetails.TabIndex = 83;
            // 
            // lblReportView
            // 
            this.lblReportView.AutoSize = true;
            this.lblReportView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblReportView.Location = new System.Drawing.Point(5, 9);
            this.lblReportView.Name = "lblReportView";
            this.lblReportView.Size = new System.Drawing.Size(69, 13);
            this.lblReportView.TabIndex = 69;
            this.lblReportView.Text = "Report view:";
            // 
            // rdbSummaryView
            // 
            this.rdbSummaryView.AutoSize = true;
            this.rdbSummaryView.Checked = true;
            this.rdbSummaryView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdbSummaryView.Location = new System.Drawing.Point(83, 7);
            this.rdbSummaryView.Name = "rdbSummaryView";
            this.rdbSummaryView.Size = new System.Drawing.Size(69, 17);
            this.rdbSummaryView.TabIndex = 70;
            this.rdbSummaryView.TabStop = true;
            this.rdbSummaryView.Text = "Summary";
            this.rdbSummaryView.UseVisualStyleBackColor = true;
            // 
            // rdnDetailsView
            // 
            this.rdnDetailsView.AutoSize = true;
            this.rdnDetailsView.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rdnDetailsView.Location = new System.Drawing.Point(158, 7);
            this.rdnDetailsView.Name = "rdnDetailsView";
            this.rdnDetailsView.Size = new System.Drawing.Size(57, 17);
            this.rdnDetailsView.TabIndex = 71;
            this.rdnDetailsView.TabStop = true;
            this.rdnDetailsView.Text = "Details";
            this.rdnDetailsView.UseVisualStyleBackColor = true;
            // 
            // chkCustomFolder
            // 
            this.chkCustomFolder.AutoSize = true;
            this.chkCustomFolder.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkCustomFolder.Location = new System.Drawing.Point(159, 143);
            this.chkCustomFolder.Name = "chkCustomFolder";
            this.chkCustomFolder.Size = new System.Drawing.Size(134, 17);
            this.chkCustomFolder.TabIndex = 73;
            this.chkCustomFolder.Text = "Include custom folders";
            this.chkCustomFolder.UseVisualStyleBackColor = true;
            // 
            // chkSubFolders
            // 
            this.chkSubFolders.AutoSize = true;
            this.chkSubFolders.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkSubFolders.Location = new System.Drawing.Point(40, 143);
            this.chkSubFolders.Name = "chkSubFolders";
            this.chkSubFolders.Size = new System.Drawing.Size(117, 17);
            this.chkSubFolders.TabIndex = 72;
            this.chkSubFolders.Text = "Include sub folders";
            this.chkSubFolders.UseVisualStyleBackColor = true;
            // 
            // cbosummarize
            // 
            this.cbosummarize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbosummarize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbosummarize.FormattingEnabled = true;
            this.cbosummarize.Items.AddRange(new object[] {
            "Hour of day",
            "Day of week",
            "Day",
            "Week"});
            this.cbosummarize.Location = new System.Drawing.Point(413, 24);
            this.cbosummarize.Name = "cbosummarize";
            this.cbosummarize.Size = new System.Drawing.Size(141, 21);
            this.cbosummarize.TabIndex = 3;
            // 
            // chksummarizeby
            // 
            this.chksummarizeby.AutoSize = true;
            this.chksummarizeby.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chksummarizeby.Location = new System.Drawing.Point(312, 27);
            this.chksummarizeby.Name = "chksummarizeby";
            this.chksummarizeby.Size = new System.Drawing.Size(96, 17);
            this.chksummarizeby.TabIndex = 2;
            this.chksummarizeby.Text = "Summarize by:";
            this.chksummarizeby.UseVisualStyleBackColor = true;
            // 
            // dtPickerReceived2
            // 
            this.dtPickerReceived2.Enabled = false;
            this.dtPickerReceived2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtPickerReceived2.Location = new System.Drawing.Point(346, 61);
            this.dtPickerReceived2.Name = "dtPickerReceived2";
            this.dtPickerReceived2.Size = new System.Drawing.Size(197, 21);
            this.dtPickerReceived2.TabIndex = 5;
            // 
            // dtPickerReceived1
            // 
            this.dtPickerReceived1.Enabled = false;
            this.dtPickerReceived1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dtPickerReceived1.Location = new System.Drawing.Point(112, 61);
            this.dtPickerReceived1.Name = "dtPickerReceived1";
            this.dtPickerReceived1.Size = new System.Drawing.Size(195, 21);
            this.dtPickerReceived1.TabIndex = 4;
            // 
            // lblValue
            // 
            this.lblValue.AutoSize = true;
            this.lblValue.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblValue.Location = new System.Drawing.Point(70, 65);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(33, 13);
            this.lblValue.TabIndex = 62;
            this.lblValue.Text = "Value";
            // 
            // lblDateTimeTo
            // 
            this.lblDateTimeTo.AutoSize = true;
            this.lblDateTimeTo.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDateTimeTo.Location = new System.Drawing.Point(317, 66);
            this.lblDateTimeTo.Name = "lblDateTimeTo";
            this.lblDateTimeTo.Size = new System.Drawing.Size(19, 13);
            this.lblDateTimeTo.TabIndex = 63;
            this.lblDateTimeTo.Text = "To";
            // 
            // cboDateRangeselection
            // 
            this.cboDateRangeselection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDateRangeselection.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboDateRangeselection.FormattingEnabled = true;
            this.cboDateRangeselection.Items.AddRange(new object[] {
            "Last 7 days",
            "Today",
            "Yesterday",
            "Last week",
            "This week",
            "Last month",
            "This month",
            "On",
            "On or after",
            "On or before",
            "Between"});
            this.cboDateRangeselection.Location = new System.Drawing.Point(112, 23);
            this.cboDateRangeselection.Name = "cboDateRangeselection";
            this.cboDateRangeselection.Size = new System.Drawing.Size(175, 21);
            this.cboDateRangeselection.TabIndex = 1;
            this.cboDateRangeselection.SelectedIndexChanged += new System.EventHandler(this.cboDateRangeselection_SelectedIndexChanged);
            // 
            // lbldaterange
            // 
            this.lbldaterange.AutoSize = true;
            this.lbldaterange.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbldaterange.Location = new System.Drawing.Point(37, 26);
            this.lbldaterange.Name = "lbldaterange";
            this.lbldaterange.Size = new System.Drawing.Size(68, 13);
            this.lbldaterange.TabIndex = 0;
            this.lbldaterange.Text = "Date Range:";
            // 
            // NwHrsPanel
            // 
            this.NwHrsPanel.Controls.Add(this.groupBox2);
            this.NwHrsPanel.Controls.Add(this.groupBox1);
            this.NwHrsPanel.Location = new System.Drawing.Point(0, 0);
            this.NwHrsPanel.Name = "NwHrsPanel";
            this.NwHrsPanel.Size = new System.Drawing.Size(682, 415);
            this.NwHrsPanel.TabIndex = 82;
            this.NwHrsPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.NwHrsPanel_Paint);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.tabControl1);
            this.groupBox2.Controls.Add(this.label36);
            this.groupBox2.Controls.Add(this.NWHrsSentItems);
            this.groupBox2.Controls.Add(this.NWHrsIndox);
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox2.Location = new System.Drawing.Point(14, 152);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(645, 248);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Filter Mail Items with Time and Date :";
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.NonWorkingHours);
            this.tabControl1.Controls.Add(this.Weeklyholidays);
            this.tabControl1.Controls.Add(this.OtherHolidays);
            this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabControl1.Location = new System.Drawing.Point(19, 45);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(587, 200);
            this.tabControl1.TabIndex = 3;
            // 
            // NonWorkingHours
            // 
            this.NonWorkingHours.Controls.Add(this.TimeRangeCollListBox);
            this.NonWorkingHours.Controls.Add(this.label39);
            this.NonWorkingHours.Controls.Add(this.RemoveNwHrs);
            this.NonWorkingHours.Controls.Add(this.AddNwHrs);
            this.NonWorkingHours.Controls.Add(this.panel16);
            this.NonWorkingHours.Location = new System.Drawing.Point(4, 22);
            this.NonWorkingHours.Name = "NonWorkingHours";
            this.NonWorkingHours.Padding = new System.Windows.Forms.Padding(3);
            this.NonWorkingHours.Size = new System.Drawing.Size(579, 174);
            this.NonWorkingHours.TabIndex = 0;
            this.NonWorkingHours.Text = "Non-Working Hours";
            this.NonWorkingHours.UseVisualStyleBackColor = true;
            // 
            // TimeRangeCollListBox
            // 
            this.TimeRangeCollListBox.FormattingEnabled = true;
            this.TimeRangeCollListBox.Location = new System.Drawing.Point(390, 28);
            this.TimeRangeCollListBox.Name = "TimeRangeCollListBox";
            this.TimeRangeCollListBox.Size = new System.Drawing.Size(165, 134);
            this.TimeRangeCollListBox.TabIndex = 7;
            // 
            // label39
            // 
            this.label39.AutoSize = true;
            this.label39.Location = new System.Drawing.Point(386, 8);
            this.label39.Name = "label39";
            this.label39.Size = new System.Drawing.Size(116, 13);
            this.label39.TabIndex = 6;
            this.label39.Text = "Selected Time Range :";
            // 
            // RemoveNwHrs
            // 
            this.RemoveNwHrs.Location = new System.Drawing.Point(287, 97);
            this.RemoveNwHrs.Name = "RemoveNwHrs";
            this.RemoveNwHrs.Size = new System.Drawing.Size(75, 23);
            this.RemoveNwHrs.TabIndex = 5;
            this.RemoveNwHrs.Text = "Remove";
            this.RemoveNwHrs.UseVisualStyleBackColor = true;
            this.RemoveNwHrs.Click += new System.EventHandler(this.RemoveNwHrs_Click);
            // 
            // AddNwHrs
            // 
            this.AddNwHrs.Location = new System.Drawing.Point(287, 51);
            this.AddNwHrs.Name = "AddNwHrs";
            this.AddNwHrs.Size = new System.Drawing.Size(75, 23);
            this.AddNwHrs.TabIndex = 4;
            this.AddNwHrs.Text = "Add";
            this.AddNwHrs.UseVisualStyleBackColor = true;
            this.AddNwHrs.Click += new System.EventHandler(this.AddNwHrs_click);
            // 
            // panel16
            // 
            this.panel16.Controls.Add(this.label37);
            this.panel16.Controls.Add(this.EndTimePicker);
            this.panel16.Controls.Add(this.label38);
            this.panel16.Controls.Add(this.StartTimePicker);
            this.panel16.Location = new System.Drawing.Point(28, 67);
            this.panel16.Name = "panel16";
            this.panel16.Size = new System.Drawing.Size(233, 28);
            this.panel16.TabIndex = 3;
            // 
            // label37
            // 
            this.label37.AutoSize = true;
            this.label37.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label37.Location = new System.Drawing.Point(2, 9);
            this.label37.Name = "label37";
            this.label37.Size = new System.Drawing.Size(39, 13);
            this.label37.TabIndex = 3;
            this.label37.Text = "From :";
            // 
            // EndTimePicker
            // 
            this.EndTimePicker.CustomFormat = "HH:mm tt";
            this.EndTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.EndTimePicker.Location = new System.Drawing.Point(153, 5);
            this.EndTimePicker.Name = "EndTimePicker";
            this.EndTimePicker.ShowUpDown = true;
            this.EndTimePicker.Size = new System.Drawing.Size(75, 20);
            this.EndTimePicker.TabIndex = 2;
            // 
            // label38
            // 
            this.label38.AutoSize = true;
            this.label38.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label38.Location = new System.Drawing.Point(128, 9);
            this.label38.Name = "label38";
            this.label38.Size = new System.Drawing.Size(25, 13);
            this.label38.TabIndex = 1;
            this.label38.Text = "To :";
            // 
            // StartTimePicker
            // 
            this.StartTimePicker.CustomFormat = "HH:mm tt";
            this.StartTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.StartTimePicker.Location = new System.Drawing.Point(42, 5);
            this.StartTimePicker.Name = "StartTimePicker";
            this.StartTimePicker.ShowUpDown = true;
            this.StartTimePicker.Size = new System.Drawing.Size(75, 20);
            this.StartTimePicker.TabIndex = 0;
            // 
            // Weeklyholidays
            // 
            this.Weeklyholidays.Controls.Add(this.Saturday);
            this.Weeklyholidays.Controls.Add(this.Friday);
            this.Weeklyholidays.Controls.Add(this.Thursday);
            this.Weeklyholidays.Controls.Add(this.Wednesday);
            this.Weeklyholidays.Controls.Add(this.Tuesday);
            this.Weeklyholidays.Controls.Add(this.Monday);
            this.Weeklyholidays.Controls.Add(this.Sunday);
            this.Weeklyholidays.Location = new System.Drawing.Point(4, 22);
            this.Weeklyholidays.Name = "Weeklyholidays";
            this.Weeklyholidays.Padding = new System.Windows.Forms.Padding(3);
            this.Weeklyholidays.Size = new System.Drawing.Size(579, 174);
            this.Weeklyholidays.TabIndex = 1;
            this.Weeklyholidays.Text = "Weekly Holidays";
            this.Weeklyholidays.UseVisualStyleBackColor = true;
            // 
            // Saturday
            // 
            this.Saturday.AutoSize = true;
            this.Saturday.Location = new System.Drawing.Point(274, 97);
            this.Saturday.Name = "Saturday";
            this.Saturday.Size = new System.Drawing.Size(68, 17);
            this.Saturday.TabIndex = 6;
            this.Saturday.Text = "Saturday";
            this.Saturday.UseVisualStyleBackColor = true;
            // 
            // Friday
            // 
            this.Friday.AutoSize = true;
            this.Friday.Location = new System.Drawing.Point(162, 97);
            this.Friday.Name = "Friday";
            this.Friday.Size = new System.Drawing.Size(54, 17);
            this.Friday.TabIndex = 5;
            this.Friday.Text = "Friday";
            this.Friday.UseVisualStyleBackColor = true;
            // 
            // Thursday
            // 
            this.Thursday.AutoSize = true;
            this.Thursday.Location = new System.Drawing.Point(41, 97);
            this.Thursday.Name = "Thursday";
            this.Thursday.Size = new System.Drawing.Size(70, 17);
            this.Thursday.TabIndex = 4;
            this.Thursday.Text = "Thursday";
            this.Thursday.UseVisualStyleBackColor = true;
            // 
            // Wednesday
            // 
            this.Wednesday.AutoSize = true;
            this.Wednesday.Location = new System.Drawing.Point(394, 51);
            this.Wednesday.Name = "Wednesday";
            this.Wednesday.Size = new System.Drawing.Size(83, 17);
            this.Wednesday.TabIndex = 3;
            this.Wednesday.Text = "Wednesday";
            this.Wednesday.UseVisualStyleBackColor = true;
            // 
            // Tuesday
            // 
            this.Tuesday.AutoSize = true;
            this.Tuesday.Location = new System.Drawing.Point(274, 51);
            this.Tuesday.Name = "Tuesday";
            this.Tuesday.Size = new System.Drawing.Size(67, 17);
            this.Tuesday.TabIndex = 2;
            this.Tuesday.Text = "Tuesday";
            this.Tuesday.UseVisualStyleBackColor = true;
            // 
            // Monday
            // 
            this.Monday.AutoSize = true;
            this.Monday.Location = new System.Drawing.Point(162, 51);
            this.Monday.Name = "Monday";
            this.Monday.Size = new System.Drawing.Size(64, 17);
            this.Monday.TabIndex = 1;
            this.Monday.Text = "Monday";
            this.Monday.UseVisualStyleBackColor = true;
            // 
            // Sunday
            // 
            this.Sunday.AutoSize = true;
            this.Sunday.Location = new System.Drawing.Point(41, 51);
            this.Sunday.Name = "Sunday";
            this.Sunday.Size = new System.Drawing.Size(62, 17);
            this.Sunday.TabIndex = 0;
            this.Sunday.Text = "Sunday";
            this.Sunday.UseVisualStyleBackColor = true;
            // 
            // OtherHolidays
            // 
            this.OtherHolidays.Controls.Add(this.OtherHolidaysPicker);
            this.OtherHolidays.Controls.Add(this.OtherHolidaysListBox);
            this.OtherHolidays.Controls.Add(this.label41);
            this.OtherHolidays.Controls.Add(this.RemoveDate);
            this.OtherHolidays.Controls.Add(this.AddDate);
            this.OtherHolidays.Controls.Add(this.label40);
            this.OtherHolidays.Location = new System.Drawing.Point(4, 22);
            this.OtherHolidays.Name = "OtherHolidays";
            this.OtherHolidays.Size = new System.Drawing.Size(579, 174);
            this.OtherHolidays.TabIndex = 2;
            this.OtherHolidays.Text = "Other Holidays";
            this.OtherHolidays.UseVisualStyleBackColor = true;
            // 
            // OtherHolidaysPicker
            // 
            this.OtherHolidaysPicker.Location = new System.Drawing.Point(70, 9);
            this.OtherHolidaysPicker.Name = "OtherHolidaysPicker";
            this.OtherHolidaysPicker.TabIndex = 82;
            // 
            // OtherHolidaysListBox
            // 
            this.OtherHolidaysListBox.FormattingEnabled = true;
            this.OtherHolidaysListBox.Location = new System.Drawing.Point(396, 29);
            this.OtherHolidaysListBox.Name = "OtherHolidaysListBox";
            this.OtherHolidaysListBox.Size = new System.Drawing.Size(165, 134);
            this.OtherHolidaysListBox.TabIndex = 81;
            // 
            // label41
            // 
            this.label41.AutoSize = true;
            this.label41.Location = new System.Drawing.Point(392, 9);
            this.label41.Name = "label41";
            this.label41.Size = new System.Drawing.Size(116, 13);
            this.label41.TabIndex = 80;
            this.label41.Text = "Selected Time Range :";
            // 
            // RemoveDate
            // 
            this.RemoveDate.Location = new System.Drawing.Point(305, 102);
            this.RemoveDate.Name = "RemoveDate";
            this.RemoveDate.Size = new System.Drawing.Size(75, 23);
            this.RemoveDate.TabIndex = 79;
            this.RemoveDate.Text = "Remove";
            this.RemoveDate.UseVisualStyleBackColor = true;
            this.RemoveDate.Click += new System.EventHandler(this.RemoveDate_Click);
            // 
            // AddDate
            // 
            this.AddDate.Location = new System.Drawing.Point(305, 55);
            this.AddDate.Name = "AddDate";
            this.AddDate.Size = new System.Drawing.Size(75, 23);
            this.AddDate.TabIndex = 78;
            this.AddDate.Text = "Add";
            this.AddDate.UseVisualStyleBackColor = true;
            this.AddDate.Click += new System.EventHandler(this.AddDate_Click);
            // 
            // label40
            // 
            this.label40.AutoSize = true;
            this.label40.Location = new System.Drawing.Point(2, 79);
            this.label40.Name = "label40";
            this.label40.Size = new System.Drawing.Size(69, 13);
            this.label40.TabIndex = 0;
            this.label40.Text = "Select Date :";
            // 
            // label36
            // 
            this.label36.AutoSize = true;
            this.label36.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        }
    }
}
