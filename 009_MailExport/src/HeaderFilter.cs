/*
 * Collects header filter conditions in a modal dialog and turns each enabled control into a
 * RowMapping row in the static dgRowCollection, which callers read after the dialog closes. The
 * constructor empties that list and selects the first entry of every drop-down, and the checkbox
 * and size-operator handlers enable the matching inputs. When OK is pressed, the handler bound to
 * the OK button empties the list, rebuilds it through doProcessing, and keeps the dialog open
 * while a size box shows an error. Rows are appended in a fixed order: categories, read state,
 * attachments, importance, then size.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailExport
{
    /// <summary>
    /// Dialog for choosing header filter conditions.
    /// </summary>
    public class HeaderFilter : System.Windows.Forms.Form
    {
        /// <summary>
        /// This list is static, so it is shared by every HeaderFilter and outlives the dialog. The
        /// constructor and the OK handler both empty it before it is refilled.
        /// </summary>
        public static List<RowMapping> dgRowCollection = new List<RowMapping>();
        /// <summary>
        /// Holds one filter condition: a field label, an operator text, a value text, and whether
        /// the condition excludes matches. The field and operator are fixed strings, except for
        /// size, where the operator is the text of the size drop-down.
        /// </summary>
        public class RowMapping
        {
            public string itemFieldValue { get; set; }
            public string itemoperatorValue { get; set; }
            public string advValue { get; set; }
            /// <summary>
            /// Copied from the doProcessing argument. The OK path passes false.
            /// </summary>
            public bool exclude { get; set; }
        }
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.CheckBox chkCategories;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.TextBox txtToSize;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtFromSize;
        private System.Windows.Forms.ComboBox drpMoreSize;
        private System.Windows.Forms.ComboBox drpImportance;
        private System.Windows.Forms.CheckBox chkImportance;
        private System.Windows.Forms.ComboBox drpHasAttachments;
        private System.Windows.Forms.CheckBox chkItemsWith;
        private System.Windows.Forms.ComboBox drpReadUnread;
        private System.Windows.Forms.CheckBox chkOnlyItemsThatAre;
        private System.Windows.Forms.ComboBox drpCategories;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnAdvancedAdd;
        private ErrorProvider errorProvider1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private Panel panel1;
        private GroupBox groupBox1;
        private System.ComponentModel.IContainer components = null;

        public HeaderFilter()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Discards rows left by an earlier dialog. Setting SelectedIndex to 0 below must come
            // after InitializeComponent creates the combos. For drpMoreSize it also raises
            // drpMoreSize_SelectedIndexChanged, which disables the size boxes.
            dgRowCollection.Clear();
            drpMoreSize.SelectedIndex = 0;
            drpImportance.SelectedIndex = 0;
            drpHasAttachments.SelectedIndex = 0;
            drpReadUnread.SelectedIndex = 0;
            drpCategories.SelectedIndex = 0;
        }
        /// <summary>
        /// Handles the OK button (btnAdvancedAdd is wired to this method). It rebuilds the row list
        /// from scratch with exclude set to false, so pressing OK again after a failed validation
        /// does not duplicate rows.
        /// </summary>
        private void btnClose_Click(object sender, System.EventArgs e)
        {
            dgRowCollection.Clear();
            errorProvider1.Clear();
            doProcessing(false);
            // GetError returns an empty string when a control has no error.
            if (errorProvider1.GetError(txtFromSize) != string.Empty || errorProvider1.GetError(txtToSize) != string.Empty)
            {
                // The OK button carries DialogResult.OK, which would close the modal dialog after
                // this handler returns. Resetting it to None keeps the dialog open so the user can
                // correct the size. For example, choosing 'less than' with 'abc' in the from box
                // takes this path.
                this.DialogResult = DialogResult.None;
                return;
            }
            this.Close();

        }
        /// <summary>
        /// Validates the size inputs and appends one RowMapping per active condition to
        /// dgRowCollection. It never empties the list, so the caller decides whether rows
        /// accumulate. p1 and p2 stay true unless a parse runs and fails.
        /// </summary>
        private void doProcessing(bool exclude)
        {
            try
            {
                bool p1 = true, p2 = true;
                // Index 0 is 'doesn't matter', so the size text is validated only when an operator
                // is chosen. An empty box fails int.TryParse and is flagged like any other
                // non-number.
                if (drpMoreSize.SelectedIndex > 0)
                {
                    if (drpMoreSize.Text.Trim() == "between")
                    {
                        int fromSize = 0;
                        int toSize = 0;
                        p1 = int.TryParse(txtFromSize.Text.Trim(), out fromSize);
                        p2 = int.TryParse(txtToSize.Text.Trim(), out toSize);
                        // Only one error is shown per pass. With 'x' in both boxes, only
                        // txtFromSize is flagged, and p2 is still false, so no size row is added
                        // either way.
                        if (!p1)
                        {
                            errorProvider1.SetError(txtFromSize, "Entered value is not valid");
                        }
                        else if (!p2)
                        {
                            errorProvider1.SetError(txtToSize, "Entered value is not valid");
                        }
                        else
                        {
                            // ErrorProvider.Clear removes the errors from every control on the
                            // form, not just from the size boxes.
                            errorProvider1.Clear();
                        }
                    }
                    else
                    {
                        int size = 0;
                        p1 = true;
                        p1 = int.TryParse(txtFromSize.Text.Trim(), out size);
                        if (!p1)
                        {
                            errorProvider1.SetError(txtFromSize, "Entered value is not valid");
                        }
                        else
                        {
                            errorProvider1.Clear();
                        }
                    }

                }
                // Each fixed condition is added only when its checkbox is ticked and the combo
                // text is not empty. drpCategories is editable, so its text is whatever the user
                // typed. The other combos are drop-down lists, and the constructor has already
                // selected an entry in each.
                if (drpCategories.Text.Trim() != string.Empty && (chkCategories.Checked))
                {
                    RowMapping dgRowMapping = new RowMapping();
                    dgRowMapping.itemFieldValue = "Categories";
                    dgRowMapping.itemoperatorValue = "Equals";
                    dgRowMapping.exclude = exclude;
                    dgRowMapping.advValue = drpCategories.Text.Trim();
                    dgRowCollection.Add(dgRowMapping);
                }
                if (drpReadUnread.Text.Trim() != string.Empty && (chkOnlyItemsThatAre.Checked))
                {
                    RowMapping dgRowMapping = new RowMapping();
                    dgRowMapping.itemFieldValue = "Read Or Unread";
                    dgRowMapping.itemoperatorValue = "Equals";
                    dgRowMapping.exclude = exclude;
                    dgRowMapping.advValue = drpReadUnread.Text.Trim();
                    dgRowCollection.Add(dgRowMapping);
                }
                if (drpHasAttachments.Text.Trim() != string.Empty && (chkItemsWith.Checked))
                {
                    RowMapping dgRowMapping = new RowMapping();
                    dgRowMapping.itemFieldValue = "HasAttachments";
                    dgRowMapping.itemoperatorValue = "Equals";
                    dgRowMapping.exclude = exclude;
                    dgRowMapping.advValue = drpHasAttachments.Text.Trim();
                    dgRowCollection.Add(dgRowMapping);
                }

                if (drpImportance.Text.Trim() != string.Empty && (chkImportance.Checked))
                {
                    RowMapping dgRowMapping = new RowMapping();
                    dgRowMapping.itemFieldValue = "Importance";
                    dgRowMapping.itemoperatorValue = "Equals";
                    dgRowMapping.exclude = exclude;
                    dgRowMapping.advValue = drpImportance.Text.Trim();
                    dgRowCollection.Add(dgRowMapping);
                }

                // This compares by text rather than by index. 'doesn't matter' is the first entry
                // of the drop-down.
                if (drpMoreSize.Text.Trim().ToLower() != "doesn't matter")
                {
                    // An unparsable number adds no size row, and the OK handler then keeps the
                    // dialog open so the error icon can be seen.
                    if (p1 & p2)
                    {
                        // The between row stores both bounds in one value. For example, from 10
                        // and to 50 give the value '10 to 50' with the operator 'between'.
                        if (drpMoreSize.Text.Trim() == "between" && txtFromSize.Text.Trim() != string.Empty &&
                            txtToSize.Text.Trim() != string.Empty)
                        {
                            RowMapping dgRowMapping = new RowMapping();
                            dgRowMapping.itemFieldValue = "Size";
                            dgRowMapping.itemoperatorValue = drpMoreSize.Text.Trim();
                            dgRowMapping.exclude = exclude;
                            dgRowMapping.advValue = string.Format("{0} to {1}", txtFromSize.Text.Trim(), txtToSize.Text.Trim());
                            dgRowCollection.Add(dgRowMapping);
                        }
                        else if (txtFromSize.Text.Trim() != string.Empty && drpMoreSize.Text.Trim() != "between")
                        {
                            RowMapping dgRowMapping = new RowMapping();
                            dgRowMapping.itemFieldValue = "Size";
                            dgRowMapping.itemoperatorValue = drpMoreSize.Text.Trim();
                            dgRowMapping.exclude = exclude;
                            dgRowMapping.advValue = txtFromSize.Text.Trim();
                            dgRowCollection.Add(dgRowMapping);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. Rows added before the exception stay in
                // dgRowCollection, and the OK handler still closes unless a size error was already
                // set.
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeCOnnector", "button1_Click()", ex.Message);
            }

        }
        /// <summary>
        /// Appends rows marked as exclude without emptying the list first.
        /// </summary>
        private void btnAdvancedAdd_Click(object sender, System.EventArgs e)
        {
            doProcessing(true);
        }
        /// <summary>
        /// Handles the Cancel button, whose DialogResult.Cancel goes back to the caller.
        /// dgRowCollection is left as it is, so after a failed OK followed by Cancel it can still
        /// hold the rows of the fixed conditions.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Enables the category combo only while its checkbox is ticked. The designer starts the
        /// combo disabled.
        /// </summary>
        private void chkCategories_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (chkCategories.Checked)
                {
                    drpCategories.Enabled = true;
                }
                else
                {
                    drpCategories.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeCOnnector", "chkCategories_CheckedChanged()", ex.Message);
            }
        }
        /// <summary>
        /// Applies the same enable rule to the read-state combo. The designer binds the checkbox to
        /// chkOnlyItemsThatAre_CheckedChanged_1 instead.
        /// </summary>
        private void chkOnlyItemsThatAre_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (chkOnlyItemsThatAre.Checked)
                {
                    drpReadUnread.Enabled = true;
                }
                else
                {
                    drpReadUnread.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeCOnnector", "chkOnlyItemsThatAre_CheckedChanged()", ex.Message);
            }
        }
        /// <summary>
        /// Applies the same enable rule to the attachments combo.
        /// </summary>
        private void chkItemsWith_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (chkItemsWith.Checked)
                {
                    drpHasAttachments.Enabled = true;
                }
                else
                {
                    drpHasAttachments.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeCOnnector", "chkItemsWith_CheckedChanged()", ex.Message);
            }
        }
        /// <summary>
        /// Applies the same enable rule to the importance combo.
        /// </summary>
        private void chkImportance_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (chkImportance.Checked)
                {
                    drpImportance.Enabled = true;
                }
                else
                {
                    drpImportance.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeCOnnector", "chkImportance_CheckedChanged()", ex.Message);
            }
        }

        /// <summary>
        /// Index 0 ('doesn't matter') disables both boxes and the 'and' label. Index 2 ('between')
        /// enables all three, and every other operator enables only the from box. Index 2 must stay
        /// 'between' in the designer item list, because doProcessing matches that case by its text.
        /// </summary>
        private void drpMoreSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                label4.Enabled = false;
                txtFromSize.Enabled = false;
                txtToSize.Enabled = false;

                if (drpMoreSize.SelectedIndex == 0)
                {
                    label4.Enabled = false;
                    txtFromSize.Enabled = false;
                    txtToSize.Enabled = false;
                }
                else if (drpMoreSize.SelectedIndex == 2)
                {
                    label4.Enabled = true;
                    txtFromSize.Enabled = true;
                    txtToSize.Enabled = true;
                }
                else
                {
                    label4.Enabled = false;
                    txtFromSize.Enabled = true;
                    txtToSize.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("ExchangeCOnnector", "drpMoreSize_SelectedIndexChanged()", ex.Message);
            }


        }

        /// <summary>
        /// This is the handler wired to chkOnlyItemsThatAre. It logs under the source name
        /// 'headerfilter'.
        /// </summary>
        private void chkOnlyItemsThatAre_CheckedChanged_1(object sender, EventArgs e)
        {
            try
            {
                if (chkOnlyItemsThatAre.Checked)
                {
                    drpReadUnread.Enabled = true;
                }
                else
                {
                    drpReadUnread.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("headerfilter", "chkOnlyItemsThatAre_CheckedChanged()", ex.Message);

            }

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns the ErrorProvider, so disposing components also disposes
            // errorProvider1.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the dialog layout. The wiring is crossed: the OK button (btnAdvancedAdd) runs
        /// btnClose_Click, and the Cancel button (btnClose) runs btnCancel_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnAdvancedAdd = new System.Windows.Forms.Button();
            this.chkCategories = new System.Windows.Forms.CheckBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.txtToSize = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtFromSize = new System.Windows.Forms.TextBox();
            this.drpMoreSize = new System.Windows.Forms.ComboBox();
            this.drpImportance = new System.Windows.Forms.ComboBox();
            this.chkImportance = new System.Windows.Forms.CheckBox();
            this.drpHasAttachments = new System.Windows.Forms.ComboBox();
            this.chkItemsWith = new System.Windows.Forms.CheckBox();
            this.drpReadUnread = new System.Windows.Forms.ComboBox();
            this.chkOnlyItemsThatAre = new System.Windows.Forms.CheckBox();
            this.drpCategories = new System.Windows.Forms.ComboBox();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panel1);
            this.panel2.Controls.Add(this.chkCategories);
            this.panel2.Controls.Add(this.groupBox5);
            this.panel2.Controls.Add(this.drpImportance);
            this.panel2.Controls.Add(this.chkImportance);
            this.panel2.Controls.Add(this.drpHasAttachments);
            this.panel2.Controls.Add(this.chkItemsWith);
            this.panel2.Controls.Add(this.drpReadUnread);
            this.panel2.Controls.Add(this.chkOnlyItemsThatAre);
            this.panel2.Controls.Add(this.drpCategories);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(598, 246);
            this.panel2.TabIndex = 4;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Controls.Add(this.btnClose);
            this.panel1.Controls.Add(this.btnAdvancedAdd);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 208);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(598, 38);
            this.panel1.TabIndex = 80;
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.Color.DarkGray;
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(598, 1);
            this.groupBox1.TabIndex = 80;
            this.groupBox1.TabStop = false;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(510, 8);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 79;
            this.btnClose.Text = "&Cancel";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnAdvancedAdd
            // 
            this.btnAdvancedAdd.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnAdvancedAdd.Location = new System.Drawing.Point(429, 8);
            this.btnAdvancedAdd.Name = "btnAdvancedAdd";
            this.btnAdvancedAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdvancedAdd.TabIndex = 77;
            this.btnAdvancedAdd.Text = "&OK";
            this.btnAdvancedAdd.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnAdvancedAdd.UseVisualStyleBackColor = true;
            this.btnAdvancedAdd.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // chkCategories
            // 
            this.chkCategories.AutoSize = true;
            this.chkCategories.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkCategories.Location = new System.Drawing.Point(12, 12);
            this.chkCategories.Name = "chkCategories";
            this.chkCategories.Size = new System.Drawing.Size(90, 17);
            this.chkCategories.TabIndex = 10;
            this.chkCategories.Text = "Categories:";
            this.chkCategories.UseVisualStyleBackColor = true;
            this.chkCategories.CheckedChanged += new System.EventHandler(this.chkCategories_CheckedChanged);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.txtToSize);
            this.groupBox5.Controls.Add(this.label4);
            this.groupBox5.Controls.Add(this.txtFromSize);
            this.groupBox5.Controls.Add(this.drpMoreSize);
            this.groupBox5.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBox5.Location = new System.Drawing.Point(12, 126);
            this.groupBox5.Name = "groupBox2";
            this.groupBox5.Size = new System.Drawing.Size(574, 75);
            this.groupBox5.TabIndex = 17;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Item Size(Kilobytes)";
            // 
            // txtToSize
            // 
            this.txtToSize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtToSize.Location = new System.Drawing.Point(439, 31);
            this.txtToSize.Name = "txtToSize";
            this.txtToSize.Size = new System.Drawing.Size(100, 21);
            this.txtToSize.TabIndex = 12;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(405, 33);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(25, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "and";
            // 
            // txtFromSize
            // 
            this.txtFromSize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtFromSize.Location = new System.Drawing.Point(299, 31);
            this.txtFromSize.Name = "txtFromSize";
            this.txtFromSize.Size = new System.Drawing.Size(100, 21);
            this.txtFromSize.TabIndex = 11;
            // 
            // drpMoreSize
            // 
            this.drpMoreSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.drpMoreSize.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.drpMoreSize.FormattingEnabled = true;
            this.drpMoreSize.Items.AddRange(new object[] {
            "doesn't matter",
            "equals (approximately)",
            "between",
            "less than",
            "less than or equal to",
            "greater than",
            "greater than or equal to"});
            this.drpMoreSize.Location = new System.Drawing.Point(36, 30);
            this.drpMoreSize.Name = "drpMoreSize";
            this.drpMoreSize.Size = new System.Drawing.Size(243, 21);
            this.drpMoreSize.TabIndex = 10;
            this.drpMoreSize.SelectedIndexChanged += new System.EventHandler(this.drpMoreSize_SelectedIndexChanged);
            // 
            // drpImportance
            // 
            this.drpImportance.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.drpImportance.Enabled = false;
            this.drpImportance.FormattingEnabled = true;
            this.drpImportance.Items.AddRange(new object[] {
            "normal",
            "high",
            "low"});
            this.drpImportance.Location = new System.Drawing.Point(168, 91);
            this.drpImportance.Name = "drpImportance";
            this.drpImportance.Size = new System.Drawing.Size(418, 21);
            this.drpImportance.TabIndex = 18;
            // 
            // chkImportance
            // 
            this.chkImportance.AutoSize = true;
            this.chkImportance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkImportance.Location = new System.Drawing.Point(12, 93);
            this.chkImportance.Name = "chkImportance";
            this.chkImportance.Size = new System.Drawing.Size(147, 17);
            this.chkImportance.TabIndex = 16;
            this.chkImportance.Text = "Whose importance is:";
            this.chkImportance.UseVisualStyleBackColor = true;
            this.chkImportance.CheckedChanged += new System.EventHandler(this.chkImportance_CheckedChanged);
            // 
            // drpHasAttachments
            // 
            this.drpHasAttachments.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.drpHasAttachments.Enabled = false;
            this.drpHasAttachments.FormattingEnabled = true;
            this.drpHasAttachments.Items.AddRange(new object[] {
            "one or more attachments",
            "no attachments"});
            this.drpHasAttachments.Location = new System.Drawing.Point(169, 64);
            this.drpHasAttachments.Name = "drpHasAttachments";
            this.drpHasAttachments.Size = new System.Drawing.Size(417, 21);
            this.drpHasAttachments.TabIndex = 15;
            // 
            // chkItemsWith
            // 
            this.chkItemsWith.AutoSize = true;
            this.chkItemsWith.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkItemsWith.Location = new System.Drawing.Point(12, 66);
            this.chkItemsWith.Name = "chkItemsWith";
            this.chkItemsWith.Size = new System.Drawing.Size(116, 17);
            this.chkItemsWith.TabIndex = 14;
            this.chkItemsWith.Text = "Only items with:";
            this.chkItemsWith.UseVisualStyleBackColor = true;
            this.chkItemsWith.CheckedChanged += new System.EventHandler(this.chkItemsWith_CheckedChanged);
            // 
            // drpReadUnread
            // 
            this.drpReadUnread.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.drpReadUnread.Enabled = false;
            this.drpReadUnread.FormattingEnabled = true;
            this.drpReadUnread.Items.AddRange(new object[] {
            "read",
            "unread"});
            this.drpReadUnread.Location = new System.Drawing.Point(169, 37);
            this.drpReadUnread.Name = "drpReadUnread";
            this.drpReadUnread.Size = new System.Drawing.Size(417, 21);
            this.drpReadUnread.TabIndex = 13;
            // 
            // chkOnlyItemsThatAre
            // 
            this.chkOnlyItemsThatAre.AutoSize = true;
            this.chkOnlyItemsThatAre.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkOnlyItemsThatAre.Location = new System.Drawing.Point(12, 39);
            this.chkOnlyItemsThatAre.Name = "chkOnlyItemsThatAre";
            this.chkOnlyItemsThatAre.Size = new System.Drawing.Size(138, 17);
            this.chkOnlyItemsThatAre.TabIndex = 12;
            this.chkOnlyItemsThatAre.Text = "Only items that are:";
            this.chkOnlyItemsThatAre.UseVisualStyleBackColor = true;
            this.chkOnlyItemsThatAre.CheckedChanged += new System.EventHandler(this.chkOnlyItemsThatAre_CheckedChanged_1);
            // 
            // drpCategories
            // 
            this.drpCategories.Enabled = false;
            this.drpCategories.FormattingEnabled = true;
            this.drpCategories.Items.AddRange(new object[] {
            "Blue Category",
            "Green Category",
            "Orange Category",
            "Purple Category",
            "Red Category",
            "Yellow Category"});
            this.drpCategories.Location = new System.Drawing.Point(169, 10);
            this.drpCategories.Name = "drpCategories";
            this.drpCategories.Size = new System.Drawing.Size(418, 21);
            this.drpCategories.TabIndex = 11;
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "Field";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 119;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "Condition";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 119;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.HeaderText = "Value";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.Width = 119;
            // 
            // HeaderFilter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(598, 246);
            this.Controls.Add(this.panel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HeaderFilter";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Header Filter";
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

    }
}
