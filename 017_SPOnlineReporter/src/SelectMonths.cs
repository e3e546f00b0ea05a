/*
 * Runs a modal Windows Forms dialog that shows twelve month check boxes and converts between their
 * ticks and one string of upper-case month names joined by " | ". The constructor builds the
 * controls, then parses the caller's string to tick the matching boxes. OK rebuilds the string
 * from the ticks into the public _selectedMonths field, sets DialogResult to OK and closes. Cancel
 * closes without writing the field. Errors in either conversion are written to the error log and
 * swallowed, so the dialog still opens or closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Pelvera.Office.Application.Logging;

namespace SPOnlineReporter
{
	public class SelectMonths : System.Windows.Forms.Form
	{
		/// <summary>
		/// InitializeComponent must run first, because SetSelectedMonths sets the check boxes,
		/// which do not exist until then. The designer ticks all twelve boxes by default, so the
		/// parse step is what decides the starting ticks.
		/// </summary>
		public SelectMonths(string selectedMonths)
		{
             InitializeComponent();
      		 SetSelectedMonths(selectedMonths);
    	}
		
		/// <summary>
		/// Appends each ticked box's Text in calendar order, each followed by " | ". For example,
		/// ticking January and March gives "&amp;January | &amp;March | ", which the steps below
		/// turn into "JANUARY | MARCH", the same format SetSelectedMonths parses. If no box is
		/// ticked, the result is an empty string.
		/// </summary>
		void GetSelectedMonths()
        {
            //get string of selected months
            try{
                _selectedMonths = "";
                if (chkJan.Checked == true) {
                    _selectedMonths = _selectedMonths + chkJan.Text + " | ";
                }
                if (chkFeb.Checked == true) {
                    _selectedMonths = _selectedMonths + chkFeb.Text + " | ";
                }
                if (chkMar.Checked == true) {
                    _selectedMonths = _selectedMonths + chkMar.Text + " | ";
                }
                if (chkApril.Checked  == true) {
                    _selectedMonths = _selectedMonths + chkApril.Text + " | ";
                }
                if (chkMay.Checked  == true) {
                    _selectedMonths = _selectedMonths + chkMay.Text + " | ";
                }
                if (chkJune.Checked  == true) {
                    _selectedMonths = _selectedMonths + chkJune.Text + " | ";
                }
                if (chkJuly.Checked  == true) {
                    _selectedMonths = _selectedMonths + chkJuly.Text + " | ";
                }
                if (chkAug.Checked  == true) {
                    _selectedMonths = _selectedMonths + chkAug.Text + " | ";
                }
                if (chkSep.Checked  == true) {
                    _selectedMonths = _selectedMonths + chkSep.Text + " | ";
                }
                if (chkOct.Checked  == true) {
                    _selectedMonths =_selectedMonths + chkOct.Text + " | ";
                }
                if (chkNov.Checked  == true) {
                    _selectedMonths = _selectedMonths + chkNov.Text + " | ";
                }
                if (chkDec.Checked  == true) {
                    _selectedMonths = _selectedMonths + chkDec.Text + " | ";
                }
                // Removes the separator left after the last month. An empty string has no such
                // ending, so it skips this step and stays empty.
                if (Strings.Right(_selectedMonths, 3) == " | ") {
                    _selectedMonths = Strings.Mid(_selectedMonths, 1, Strings.Len(_selectedMonths) - 3);
                }
                // The check box texts carry "&" as a keyboard access-key marker, for example
                // "J&une". Removing every "&" leaves the plain month name.
                _selectedMonths = Strings.Replace(_selectedMonths, "&", "", 1, -1, Microsoft.VisualBasic.CompareMethod.Binary);
                _selectedMonths = Strings.UCase(_selectedMonths);
            }catch(Exception ex){
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("SelectMonths", "GetSelectedMonths()", ex.Message);
            }
        }
		/// <summary>
		/// GetSelectedMonths runs before Close, so _selectedMonths already holds the new string
		/// when the caller checks DialogResult.
		/// </summary>
		void cmdOk_Click(object sender, System.EventArgs e)
		{
			GetSelectedMonths();
			DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}
    	/// <summary>
    	/// Holds the result the caller reads after the dialog closes. Only cmdOk_Click writes it,
    	/// so after Cancel it keeps its earlier value.
    	/// </summary>
    	public string _selectedMonths = string.Empty;
		
		/// <summary>
		/// Clears all twelve boxes first, so the only boxes ticked afterwards are those whose names
		/// appear in the input.
		/// </summary>
		void SetSelectedMonths(string selectedMonths)
        {
            try{
                //set string of selected months
                //uncheck all months
                chkJan.Checked = false;
                chkFeb.Checked = false;
                chkMar.Checked = false;
                chkApril.Checked = false;
                chkMay.Checked = false;
                chkJune.Checked = false;
                chkJuly.Checked = false;
                chkAug.Checked = false;
                chkSep.Checked = false;
                chkOct.Checked = false;
                chkNov.Checked = false;
                chkDec.Checked = false;

                //get selected strings and put it in array
                string[] months = new string[0];
                // Splits on the exact " | " separator that GetSelectedMonths produces. Pieces
                // joined by any other spacing stay merged and match no case.
                months = Strings.Split(selectedMonths, " | ", System.Convert.ToInt32(-1), Microsoft.VisualBasic.CompareMethod.Binary);
                int months_i = 0;
                // UBound returns the last index rather than the length, which is why the loop uses
                // "<=" so that every piece is visited.
                for (months_i = 0; months_i <= Information.UBound(months, 1); months_i++) {
                    // Matching is exact and case-sensitive, so "January" or " JANUARY" is ignored.
                    // Unknown pieces, including an empty one, leave the boxes as they are.
                    switch (months[months_i]) {
                        case "JANUARY":
                            chkJan.Checked = true;
                            break;
                        case "FEBRUARY":
                            chkFeb.Checked = true;
                            break;
                        case "MARCH":
                            chkMar.Checked = true;
                            break;
                        case "APRIL":
                            chkApril.Checked = true;
                            break;
                        case "MAY":
                            chkMay.Checked = true;
                            break;
                        case "JUNE":
                            chkJune.Checked = true;
                            break;
                        case "JULY":
                            chkJuly.Checked = true;
                            break;
                        case "AUGUST":
                            chkAug.Checked = true;
                            break;
                        case "SEPTEMBER":
                            chkSep.Checked = true;
                            break;
                        case "OCTOBER":
                            chkOct.Checked = true;
                            break;
                        case "NOVEMBER":
                            chkNov.Checked = true;
                            break;
                        case "DECEMBER":
                            chkDec.Checked = true;
                            break;
                    }
                }
            }catch(Exception ex){
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("SelectMonths", "SetSelectedMonths()", ex.Message);
            }
        }
		/// <summary>
		/// The designer also gives cmdCancel a DialogResult of Cancel. This handler sets the same
		/// value and closes the form explicitly.
		/// </summary>
		void cmdCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}
		void SelectMonths_Load(object sender, System.EventArgs e)
		{}
		#region Windows Forms Designer generated code
		//Required by the Windows Form Designer
		private System.ComponentModel.IContainer components;
		
		/// <summary>
		/// Disposes the designer's component container only when disposing is true, then lets the
		/// base Form release its own resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (!(components == null)) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		internal System.Windows.Forms.CheckBox chkJune;
		internal System.Windows.Forms.CheckBox chkMay;
		internal System.Windows.Forms.CheckBox chkApril;
		internal System.Windows.Forms.CheckBox chkMar;
		internal System.Windows.Forms.CheckBox chkFeb;
		internal System.Windows.Forms.CheckBox chkJan;
		internal System.Windows.Forms.Label lblDescription;
		internal System.Windows.Forms.CheckBox chkJuly;
		internal System.Windows.Forms.Button cmdCancel;
		internal System.Windows.Forms.Button cmdOk;
		internal System.Windows.Forms.CheckBox chkDec;
		internal System.Windows.Forms.CheckBox chkNov;
		internal System.Windows.Forms.CheckBox chkOct;
		internal System.Windows.Forms.CheckBox chkSep;
		internal System.Windows.Forms.CheckBox chkAug;
		private void InitializeComponent()
		{
				System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectMonths));
				this.chkJune = new System.Windows.Forms.CheckBox();
				this.chkMay = new System.Windows.Forms.CheckBox();
				this.chkApril = new System.Windows.Forms.CheckBox();
				this.chkMar = new System.Windows.Forms.CheckBox();
				this.chkFeb = new System.Windows.Forms.CheckBox();
				this.chkJan = new System.Windows.Forms.CheckBox();
				this.lblDescription = new System.Windows.Forms.Label();
				this.chkJuly = new System.Windows.Forms.CheckBox();
				this.cmdCancel = new System.Windows.Forms.Button();
				this.cmdOk = new System.Windows.Forms.Button();
				this.chkDec = new System.Windows.Forms.CheckBox();
				this.chkNov = new System.Windows.Forms.CheckBox();
				this.chkOct = new System.Windows.Forms.CheckBox();
				this.chkSep = new System.Windows.Forms.CheckBox();
				this.chkAug = new System.Windows.Forms.CheckBox();
				this.SuspendLayout();
			
				//chkJune
				this.chkJune.AutoSize = true;
				this.chkJune.BackColor = System.Drawing.SystemColors.Control;
				this.chkJune.Checked = true;
				this.chkJune.CheckState = System.Windows.Forms.CheckState.Checked;
				this.chkJune.Cursor = System.Windows.Forms.Cursors.Default;
				this.chkJune.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.chkJune.ForeColor = System.Drawing.SystemColors.ControlText;
				this.chkJune.Location = new System.Drawing.Point(14, 196);
				this.chkJune.Name = "chkJune";
				this.chkJune.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.chkJune.Size = new System.Drawing.Size(49, 17);
				this.chkJune.TabIndex = 21;
				this.chkJune.Text = "J&une";
				this.chkJune.UseVisualStyleBackColor = false;
			
				//chkMay
				this.chkMay.AutoSize = true;
				this.chkMay.BackColor = System.Drawing.SystemColors.Control;
				this.chkMay.Checked = true;
				this.chkMay.CheckState = System.Windows.Forms.CheckState.Checked;
				this.chkMay.Cursor = System.Windows.Forms.Cursors.Default;
				this.chkMay.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.chkMay.ForeColor = System.Drawing.SystemColors.ControlText;
				this.chkMay.Location = new System.Drawing.Point(14, 166);
				this.chkMay.Name = "chkMay";
				this.chkMay.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.chkMay.Size = new System.Drawing.Size(46, 17);
				this.chkMay.TabIndex = 20;
				this.chkMay.Text = "Ma&y";
				this.chkMay.UseVisualStyleBackColor = false;
			
				//chkApril
				this.chkApril.AutoSize = true;
				this.chkApril.BackColor = System.Drawing.SystemColors.Control;
				this.chkApril.Checked = true;
				this.chkApril.CheckState = System.Windows.Forms.CheckState.Checked;
				this.chkApril.Cursor = System.Windows.Forms.Cursors.Default;
				this.chkApril.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.chkApril.ForeColor = System.Drawing.SystemColors.ControlText;
				this.chkApril.Location = new System.Drawing.Point(14, 137);
				this.chkApril.Name = "chkApril";
				this.chkApril.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.chkApril.Size = new System.Drawing.Size(47, 17);
				this.chkApril.TabIndex = 19;
				this.chkApril.Text = "&April";
				this.chkApril.UseVisualStyleBackColor = false;
			
				//chkMar
				this.chkMar.AutoSize = true;
				this.chkMar.BackColor = System.Drawing.SystemColors.Control;
				this.chkMar.Checked = true;
				this.chkMar.CheckState = System.Windows.Forms.CheckState.Checked;
				this.chkMar.Cursor = System.Windows.Forms.Cursors.Default;
				this.chkMar.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.chkMar.ForeColor = System.Drawing.SystemColors.ControlText;
				this.chkMar.Location = new System.Drawing.Point(14, 107);
				this.chkMar.Name = "chkMar";
				this.chkMar.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.chkMar.Size = new System.Drawing.Size(55, 17);
				this.chkMar.TabIndex = 18;
				this.chkMar.Text = "&March";
				this.chkMar.UseVisualStyleBackColor = false;
			
				//chkFeb
				this.chkFeb.AutoSize = true;
				this.chkFeb.BackColor = System.Drawing.SystemColors.Control;
				this.chkFeb.Checked = true;
				this.chkFeb.CheckState = System.Windows.Forms.CheckState.Checked;
				this.chkFeb.Cursor = System.Windows.Forms.Cursors.Default;
				this.chkFeb.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.chkFeb.ForeColor = System.Drawing.SystemColors.ControlText;
				this.chkFeb.Location = new System.Drawing.Point(14, 77);
				this.chkFeb.Name = "chkFeb";
				this.chkFeb.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.chkFeb.Size = new System.Drawing.Size(70, 17);
				this.chkFeb.TabIndex = 17;
				this.chkFeb.Text = "&February";
				this.chkFeb.UseVisualStyleBackColor = false;
			
				//chkJan
				this.chkJan.AutoSize = true;
				this.chkJan.BackColor = System.Drawing.SystemColors.Control;
				this.chkJan.Checked = true;
				this.chkJan.CheckState = System.Windows.Forms.CheckState.Checked;
				this.chkJan.Cursor = System.Windows.Forms.Cursors.Default;
				this.chkJan.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.chkJan.ForeColor = System.Drawing.SystemColors.ControlText;
				this.chkJan.Location = new System.Drawing.Point(14, 48);
				this.chkJan.Name = "chkJan";
				this.chkJan.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.chkJan.Size = new System.Drawing.Size(65, 17);
				this.chkJan.TabIndex = 16;
				this.chkJan.Text = "&January";
				this.chkJan.UseVisualStyleBackColor = false;
			
				//lblDescription
				this.lblDescription.BackColor = System.Drawing.SystemColors.Control;
				this.lblDescription.Cursor = System.Windows.Forms.Cursors.Default;
				this.lblDescription.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.lblDescription.ForeColor = System.Drawing.SystemColors.ControlText;
				this.lblDescription.Location = new System.Drawing.Point(6, 9);
				this.lblDescription.Name = "lblDescription";
				this.lblDescription.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.lblDescription.Size = new System.Drawing.Size(273, 35);
				this.lblDescription.TabIndex = 30;
				this.lblDescription.Text = "Please select the months you would like the report to run";
			
				//chkJuly
				this.chkJuly.AutoSize = true;
				this.chkJuly.BackColor = System.Drawing.SystemColors.Control;
				this.chkJuly.Checked = true;
				this.chkJuly.CheckState = System.Windows.Forms.CheckState.Checked;
				this.chkJuly.Cursor = System.Windows.Forms.Cursors.Default;
				this.chkJuly.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.chkJuly.ForeColor = System.Drawing.SystemColors.ControlText;
				this.chkJuly.Location = new System.Drawing.Point(182, 48);
				this.chkJuly.Name = "chkJuly";
				this.chkJuly.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.chkJuly.Size = new System.Drawing.Size(45, 17);
				this.chkJuly.TabIndex = 22;
				this.chkJuly.Text = "Ju&ly";
				this.chkJuly.UseVisualStyleBackColor = false;
			
				//cmdCancel
				this.cmdCancel.BackColor = System.Drawing.SystemColors.Control;
				this.cmdCancel.Cursor = System.Windows.Forms.Cursors.Default;
				this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
				this.cmdCancel.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.cmdCancel.ForeColor = System.Drawing.SystemColors.ControlText;
				this.cmdCancel.Location = new System.Drawing.Point(150, 226);
				this.cmdCancel.Name = "cmdCancel";
				this.cmdCancel.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.cmdCancel.Size = new System.Drawing.Size(73, 23);
				this.cmdCancel.TabIndex = 29;
				this.cmdCancel.Text = "&Cancel";
				this.cmdCancel.UseVisualStyleBackColor = false;
				this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			
				//cmdOk
				this.cmdOk.BackColor = System.Drawing.SystemColors.Control;
				this.cmdOk.Cursor = System.Windows.Forms.Cursors.Default;
				this.cmdOk.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.cmdOk.ForeColor = System.Drawing.SystemColors.ControlText;
				this.cmdOk.Location = new System.Drawing.Point(62, 226);
				this.cmdOk.Name = "cmdOk";
				this.cmdOk.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.cmdOk.Size = new System.Drawing.Size(73, 23);
				this.cmdOk.TabIndex = 28;
				this.cmdOk.Text = "&OK";
				this.cmdOk.UseVisualStyleBackColor = false;
				this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
			
				//chkDec
				this.chkDec.AutoSize = true;
				this.chkDec.BackColor = System.Drawing.SystemColors.Control;
				this.chkDec.Checked = true;
				this.chkDec.CheckState = System.Windows.Forms.CheckState.Checked;
				this.chkDec.Cursor = System.Windows.Forms.Cursors.Default;
				this.chkDec.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.chkDec.ForeColor = System.Drawing.SystemColors.ControlText;
				this.chkDec.Location = new System.Drawing.Point(182, 196);
				this.chkDec.Name = "chkDec";
				this.chkDec.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.chkDec.Size = new System.Drawing.Size(74, 17);
				this.chkDec.TabIndex = 27;
				this.chkDec.Text = "&December";
				this.chkDec.UseVisualStyleBackColor = false;
			
				//chkNov
				this.chkNov.AutoSize = true;
				this.chkNov.BackColor = System.Drawing.SystemColors.Control;
				this.chkNov.Checked = true;
				this.chkNov.CheckState = System.Windows.Forms.CheckState.Checked;
				this.chkNov.Cursor = System.Windows.Forms.Cursors.Default;
				this.chkNov.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.chkNov.ForeColor = System.Drawing.SystemColors.ControlText;
				this.chkNov.Location = new System.Drawing.Point(182, 166);
				this.chkNov.Name = "chkNov";
				this.chkNov.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.chkNov.Size = new System.Drawing.Size(75, 17);
				this.chkNov.TabIndex = 26;
				this.chkNov.Text = "&November";
				this.chkNov.UseVisualStyleBackColor = false;
			
				//chkOct
				this.chkOct.AutoSize = true;
				this.chkOct.BackColor = System.Drawing.SystemColors.Control;
				this.chkOct.Checked = true;
				this.chkOct.CheckState = System.Windows.Forms.CheckState.Checked;
				this.chkOct.Cursor = System.Windows.Forms.Cursors.Default;
				this.chkOct.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.chkOct.ForeColor = System.Drawing.SystemColors.ControlText;
				this.chkOct.Location = new System.Drawing.Point(182, 137);
				this.chkOct.Name = "chkOct";
				this.chkOct.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.chkOct.Size = new System.Drawing.Size(65, 17);
				this.chkOct.TabIndex = 25;
				this.chkOct.Text = "&October";
				this.chkOct.UseVisualStyleBackColor = false;
			
				//chkSep
				this.chkSep.AutoSize = true;
				this.chkSep.BackColor = System.Drawing.SystemColors.Control;
				this.chkSep.Checked = true;
				this.chkSep.CheckState = System.Windows.Forms.CheckState.Checked;
				this.chkSep.Cursor = System.Windows.Forms.Cursors.Default;
				this.chkSep.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.chkSep.ForeColor = System.Drawing.SystemColors.ControlText;
				this.chkSep.Location = new System.Drawing.Point(182, 107);
				this.chkSep.Name = "chkSep";
				this.chkSep.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.chkSep.Size = new System.Drawing.Size(78, 17);
				this.chkSep.TabIndex = 24;
				this.chkSep.Text = "&September";
				this.chkSep.UseVisualStyleBackColor = false;
			
				//chkAug
				this.chkAug.AutoSize = true;
				this.chkAug.BackColor = System.Drawing.SystemColors.Control;
				this.chkAug.Checked = true;
				this.chkAug.CheckState = System.Windows.Forms.CheckState.Checked;
				this.chkAug.Cursor = System.Windows.Forms.Cursors.Default;
				this.chkAug.Font = new System.Drawing.Font("Tahoma", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)0));
				this.chkAug.ForeColor = System.Drawing.SystemColors.ControlText;
				this.chkAug.Location = new System.Drawing.Point(182, 77);
				this.chkAug.Name = "chkAug";
				this.chkAug.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.chkAug.Size = new System.Drawing.Size(60, 17);
				this.chkAug.TabIndex = 23;
				this.chkAug.Text = "Au&gust";
				this.chkAug.UseVisualStyleBackColor = false;

				this.AcceptButton = this.cmdOk;
				this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
				this.ClientSize = new System.Drawing.Size(284, 261);
				this.Controls.Add(this.chkJune);
				this.Controls.Add(this.chkMay);
				this.Controls.Add(this.chkApril);
				this.Controls.Add(this.chkMar);
				this.Controls.Add(this.chkFeb);
				this.Controls.Add(this.chkJan);
				this.Controls.Add(this.lblDescription);
				this.Controls.Add(this.chkJuly);
				this.Controls.Add(this.cmdCancel);
				this.Controls.Add(this.cmdOk);
				this.Controls.Add(this.chkDec);
				this.Controls.Add(this.chkNov);
				this.Controls.Add(this.chkOct);
				this.Controls.Add(this.chkSep);
				this.Controls.Add(this.chkAug);
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
				this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
				this.MaximizeBox = false;
				this.MinimizeBox = false;
				this.Name = "SelectMonths";
				this.ShowInTaskbar = false;
				this.Text = "Select Months";
				this.Load += new System.EventHandler(this.SelectMonths_Load);
				this.ResumeLayout(false);
				this.PerformLayout();
		}
		#endregion
	}
}
