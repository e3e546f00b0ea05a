/*
 * Declares the form's controls and lays them out: search boxes, scope combo box, results list,
 * action buttons and an icon list. Each control is exposed through a property over a backing field
 * held in the other part of the class. Setters for the list view and for the Find, Close,
 * Properties, To, Cc and Bcc buttons detach the event handlers from the old control and attach
 * them to the new one. As a result, the assignments made in InitializeComponent are what wire
 * those events. Every setter is synchronized on the form instance.
 */
#pragma warning disable 1591

namespace ZalvaVik
{
	[global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
	public partial class FindNamesDialog : global::System.Windows.Forms.Form
	{
		
		//Form overrides dispose to clean up the component list.
		[global::System.Diagnostics.DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			// The finally block makes base.Dispose run even when disposing the component container
			// throws.
			try {
				// components is assigned only in InitializeComponent; on the finalizer path, where
				// disposing is false, the container is left alone.
				if (disposing && components != null) {
					components.Dispose();
				}
			}
			finally {
				base.Dispose(disposing);
			}
		}
		
		//Required by the Windows Form Designer
		private global::System.ComponentModel.IContainer components;
		
		//NOTE: The following procedure is required by the Windows Form Designer
		//It can be modified using the Windows Form Designer.  
		//Do not modify it using the code editor.
		[global::System.Diagnostics.DebuggerStepThrough()]
		private void InitializeComponent()
		{
			components = new global::System.ComponentModel.Container();
			global::System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindNamesDialog));
			this.Button3 = new global::System.Windows.Forms.Button();
			this.Button4 = new global::System.Windows.Forms.Button();
			this.lblFindNames = new global::System.Windows.Forms.Label();
			this.lblDisplayName = new global::System.Windows.Forms.Label();
			this.lblLastName = new global::System.Windows.Forms.Label();
			this.lblTitle = new global::System.Windows.Forms.Label();
			this.Label7 = new global::System.Windows.Forms.Label();
			this.Label8 = new global::System.Windows.Forms.Label();
			this.Label9 = new global::System.Windows.Forms.Label();
			this.Label10 = new global::System.Windows.Forms.Label();
			this.Label11 = new global::System.Windows.Forms.Label();
			this.Label12 = new global::System.Windows.Forms.Label();
			this.txtDisplayName = new global::System.Windows.Forms.TextBox();
			this.txtLastName = new global::System.Windows.Forms.TextBox();
			this.txtTitle = new global::System.Windows.Forms.TextBox();
			this.txtCompany = new global::System.Windows.Forms.TextBox();
			this.txtOffice = new global::System.Windows.Forms.TextBox();
			this.txtFirstName = new global::System.Windows.Forms.TextBox();
			this.txtAlias = new global::System.Windows.Forms.TextBox();
			this.txtDepartment = new global::System.Windows.Forms.TextBox();
			this.txtCity = new global::System.Windows.Forms.TextBox();
			this.cboFindNamesin = new global::System.Windows.Forms.ComboBox();
			this.lvwRecipients = new global::System.Windows.Forms.ListView();
			this.Label3 = new global::System.Windows.Forms.Label();
			this.cmdFind = new global::System.Windows.Forms.Button();
			this.cmdClose = new global::System.Windows.Forms.Button();
			this.cmdProperties = new global::System.Windows.Forms.Button();
			this.cmdTo = new global::System.Windows.Forms.Button();
			this.cmdCC = new global::System.Windows.Forms.Button();
			this.cmdBCC = new global::System.Windows.Forms.Button();
			this.ImageList1 = new global::System.Windows.Forms.ImageList(this.components);
			this.lblNoentries = new global::System.Windows.Forms.Label();
			this.SuspendLayout();
			this.Button3.BackgroundImageLayout = global::System.Windows.Forms.ImageLayout.None;
			this.Button3.Location = new global::System.Drawing.Point(641, 175);
			this.Button3.Name = "Button3";
			this.Button3.Size = new global::System.Drawing.Size(147, 29);
			this.Button3.TabIndex = 7;
			this.Button3.Text = "Button3";
			this.Button3.UseVisualStyleBackColor = true;
			this.Button4.Location = new global::System.Drawing.Point(640, 227);
			this.Button4.Name = "Button4";
			this.Button4.Size = new global::System.Drawing.Size(90, 26);
			this.Button4.TabIndex = 8;
			this.Button4.Text = "Button4";
			this.Button4.UseVisualStyleBackColor = true;
			this.lblFindNames.AutoSize = true;
			this.lblFindNames.Location = new global::System.Drawing.Point(2, 15);
			this.lblFindNames.Name = "lblFindNames";
			this.lblFindNames.Size = new global::System.Drawing.Size(77, 13);
			this.lblFindNames.TabIndex = 9;
			this.lblFindNames.Text = "Find Na&mes in:";
			this.lblFindNames.TextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
			this.lblDisplayName.AutoSize = true;
			this.lblDisplayName.Location = new global::System.Drawing.Point(7, 47);
			this.lblDisplayName.Name = "lblDisplayName";
			this.lblDisplayName.Size = new global::System.Drawing.Size(72, 13);
			this.lblDisplayName.TabIndex = 10;
			this.lblDisplayName.Text = "&Display Name";
			this.lblDisplayName.TextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
			this.lblLastName.AutoSize = true;
			this.lblLastName.Location = new global::System.Drawing.Point(21, 78);
			this.lblLastName.Name = "lblLastName";
			this.lblLastName.Size = new global::System.Drawing.Size(58, 13);
			this.lblLastName.TabIndex = 13;
			this.lblLastName.Text = "&Last Name";
			this.lblLastName.TextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
			this.lblTitle.AutoSize = true;
			this.lblTitle.Location = new global::System.Drawing.Point(52, 106);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new global::System.Drawing.Size(27, 13);
			this.lblTitle.TabIndex = 14;
			this.lblTitle.Text = "&Title";
			this.lblTitle.TextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
			this.Label7.AutoSize = true;
			this.Label7.Location = new global::System.Drawing.Point(28, 131);
			this.Label7.Name = "Label7";
			this.Label7.Size = new global::System.Drawing.Size(51, 13);
			this.Label7.TabIndex = 15;
			this.Label7.Text = "&Company";
			this.Label7.TextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
			this.Label8.AutoSize = true;
			this.Label8.Location = new global::System.Drawing.Point(44, 161);
			this.Label8.Name = "Label8";
			this.Label8.Size = new global::System.Drawing.Size(35, 13);
			this.Label8.TabIndex = 16;
			this.Label8.Text = "&Office";
			this.Label8.TextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
			this.Label9.AutoSize = true;
			this.Label9.Location = new global::System.Drawing.Point(266, 77);
			this.Label9.Name = "Label9";
			this.Label9.Size = new global::System.Drawing.Size(55, 13);
			this.Label9.TabIndex = 17;
			this.Label9.Text = "First &name";
			this.Label9.TextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
			this.Label10.AutoSize = true;
			this.Label10.Location = new global::System.Drawing.Point(292, 104);
			this.Label10.Name = "Label10";
			this.Label10.Size = new global::System.Drawing.Size(29, 13);
			this.Label10.TabIndex = 18;
			this.Label10.Text = "&Alias";
			this.Label10.TextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
			this.Label11.AutoSize = true;
			this.Label11.Location = new global::System.Drawing.Point(260, 129);
			this.Label11.Name = "Label11";
			this.Label11.Size = new global::System.Drawing.Size(62, 13);
			this.Label11.TabIndex = 19;
			this.Label11.Text = "De&partment";
			this.Label11.TextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
			this.Label12.AutoSize = true;
			this.Label12.Location = new global::System.Drawing.Point(297, 155);
			this.Label12.Name = "Label12";
			this.Label12.Size = new global::System.Drawing.Size(24, 13);
			this.Label12.TabIndex = 20;
			this.Label12.Text = "C&ity";
			this.Label12.TextAlign = global::System.Drawing.ContentAlignment.MiddleRight;
			this.txtDisplayName.Location = new global::System.Drawing.Point(82, 44);
			this.txtDisplayName.Name = "txtDisplayName";
			this.txtDisplayName.Size = new global::System.Drawing.Size(406, 20);
			this.txtDisplayName.TabIndex = 21;
			this.txtLastName.Location = new global::System.Drawing.Point(82, 75);
			this.txtLastName.Name = "txtLastName";
			this.txtLastName.Size = new global::System.Drawing.Size(166, 20);
			this.txtLastName.TabIndex = 22;
			this.txtTitle.Location = new global::System.Drawing.Point(82, 102);
			this.txtTitle.Name = "txtTitle";
			this.txtTitle.Size = new global::System.Drawing.Size(166, 20);
			this.txtTitle.TabIndex = 23;
			this.txtCompany.Location = new global::System.Drawing.Point(82, 128);
			this.txtCompany.Name = "txtCompany";
			this.txtCompany.Size = new global::System.Drawing.Size(166, 20);
			this.txtCompany.TabIndex = 24;
			this.txtOffice.Location = new global::System.Drawing.Point(82, 157);
			this.txtOffice.Name = "txtOffice";
			this.txtOffice.Size = new global::System.Drawing.Size(166, 20);
			this.txtOffice.TabIndex = 25;
			this.txtFirstName.Location = new global::System.Drawing.Point(324, 74);
			this.txtFirstName.Name = "txtFirstName";
			this.txtFirstName.Size = new global::System.Drawing.Size(164, 20);
			this.txtFirstName.TabIndex = 26;
			this.txtAlias.Location = new global::System.Drawing.Point(324, 100);
			this.txtAlias.Name = "txtAlias";
			this.txtAlias.Size = new global::System.Drawing.Size(164, 20);
			this.txtAlias.TabIndex = 27;
			this.txtDepartment.Location = new global::System.Drawing.Point(324, 126);
			this.txtDepartment.Name = "txtDepartment";
			this.txtDepartment.Size = new global::System.Drawing.Size(164, 20);
			this.txtDepartment.TabIndex = 28;
			this.txtCity.Location = new global::System.Drawing.Point(324, 152);
			this.txtCity.Name = "txtCity";
			this.txtCity.Size = new global::System.Drawing.Size(164, 20);
			this.txtCity.TabIndex = 29;
			this.cboFindNamesin.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboFindNamesin.FormattingEnabled = true;
			this.cboFindNamesin.Location = new global::System.Drawing.Point(82, 12);
			this.cboFindNamesin.Name = "cboFindNamesin";
			this.cboFindNamesin.Size = new global::System.Drawing.Size(406, 21);
			this.cboFindNamesin.TabIndex = 30;
			this.lvwRecipients.Location = new global::System.Drawing.Point(15, 207);
			this.lvwRecipients.Name = "lvwRecipients";
			this.lvwRecipients.Size = new global::System.Drawing.Size(473, 198);
			this.lvwRecipients.TabIndex = 31;
			this.lvwRecipients.UseCompatibleStateImageBehavior = false;
			this.lvwRecipients.View = global::System.Windows.Forms.View.Details;
			this.Label3.AutoSize = true;
			this.Label3.Location = new global::System.Drawing.Point(44, 430);
			this.Label3.Name = "Label3";
			this.Label3.Size = new global::System.Drawing.Size(90, 13);
			this.Label3.TabIndex = 32;
			this.Label3.Text = "Add recipient to...";
			this.cmdFind.Location = new global::System.Drawing.Point(449, 178);
			this.cmdFind.Name = "cmdFind";
			this.cmdFind.Size = new global::System.Drawing.Size(39, 23);
			this.cmdFind.TabIndex = 33;
			this.cmdFind.Text = "&Find";
			this.cmdFind.UseVisualStyleBackColor = true;
			this.cmdClose.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			this.cmdClose.Location = new global::System.Drawing.Point(440, 424);
			this.cmdClose.Name = "cmdClose";
			this.cmdClose.Size = new global::System.Drawing.Size(48, 23);
			this.cmdClose.TabIndex = 34;
			this.cmdClose.Text = "Close";
			this.cmdClose.UseVisualStyleBackColor = true;
			this.cmdProperties.Location = new global::System.Drawing.Point(359, 425);
			this.cmdProperties.Name = "cmdProperties";
			this.cmdProperties.Size = new global::System.Drawing.Size(75, 23);
			this.cmdProperties.TabIndex = 35;
			this.cmdProperties.Text = "Properties...";
			this.cmdProperties.UseVisualStyleBackColor = true;
			this.cmdTo.Location = new global::System.Drawing.Point(144, 424);
			this.cmdTo.Name = "cmdTo";
			this.cmdTo.Size = new global::System.Drawing.Size(48, 23);
			this.cmdTo.TabIndex = 37;
			this.cmdTo.Text = "To";
			this.cmdTo.UseVisualStyleBackColor = true;
			this.cmdCC.Location = new global::System.Drawing.Point(198, 424);
			this.cmdCC.Name = "cmdCC";
			this.cmdCC.Size = new global::System.Drawing.Size(48, 23);
			this.cmdCC.TabIndex = 38;
			this.cmdCC.Text = "Cc";
			this.cmdCC.UseVisualStyleBackColor = true;
			this.cmdBCC.AutoSize = true;
			this.cmdBCC.Location = new global::System.Drawing.Point(252, 424);
			this.cmdBCC.Name = "cmdBCC";
			this.cmdBCC.Size = new global::System.Drawing.Size(48, 23);
			this.cmdBCC.TabIndex = 39;
			this.cmdBCC.Text = "Bcc";
			this.cmdBCC.UseVisualStyleBackColor = true;
			this.ImageList1.ImageStream = (global::System.Windows.Forms.ImageListStreamer)resources.GetObject("ImageList1.ImageStream");
			this.ImageList1.TransparentColor = global::System.Drawing.Color.Transparent;
			this.ImageList1.Images.SetKeyName(0, "contact");
			this.ImageList1.Images.SetKeyName(1, "user");
			this.ImageList1.Images.SetKeyName(2, "group");
			this.lblNoentries.AutoSize = true;
			this.lblNoentries.BackColor = global::System.Drawing.SystemColors.Window;
			this.lblNoentries.Location = new global::System.Drawing.Point(195, 280);
			this.lblNoentries.Name = "lblNoentries";
			this.lblNoentries.Size = new global::System.Drawing.Size(114, 13);
			this.lblNoentries.TabIndex = 41;
			this.lblNoentries.Text = "No entries were found.";
			this.AcceptButton = this.cmdFind;
			this.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cmdClose;
			this.ClientSize = new global::System.Drawing.Size(500, 459);
			this.Controls.Add(this.lblNoentries);
			this.Controls.Add(this.cmdBCC);
			this.Controls.Add(this.cmdCC);
			this.Controls.Add(this.cmdTo);
			this.Controls.Add(this.cmdProperties);
			this.Controls.Add(this.cmdClose);
			this.Controls.Add(this.cmdFind);
			this.Controls.Add(this.Label3);
			this.Controls.Add(this.lvwRecipients);
			this.Controls.Add(this.cboFindNamesin);
			this.Controls.Add(this.txtCity);
			this.Controls.Add(this.txtDepartment);
			this.Controls.Add(this.txtAlias);
			this.Controls.Add(this.txtFirstName);
			this.Controls.Add(this.txtOffice);
			this.Controls.Add(this.txtCompany);
			this.Controls.Add(this.txtTitle);
			this.Controls.Add(this.txtLastName);
			this.Controls.Add(this.txtDisplayName);
			this.Controls.Add(this.Label12);
			this.Controls.Add(this.Label11);
			this.Controls.Add(this.Label10);
			this.Controls.Add(this.Label9);
			this.Controls.Add(this.Label8);
			this.Controls.Add(this.Label7);
			this.Controls.Add(this.lblTitle);
			this.Controls.Add(this.lblLastName);
			this.Controls.Add(this.lblDisplayName);
			this.Controls.Add(this.lblFindNames);
			this.Controls.Add(this.Button4);
			this.Controls.Add(this.Button3);
			this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FindNamesDialog";
			this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Find Names";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		/// <summary>
		/// Property pairs like this one only store and return the backing field and hook no events,
		/// unlike the list view and command button properties further down.
		/// </summary>
		internal virtual global::System.Windows.Forms.Button Button3 {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _Button3;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_Button3 = value;
			}
		}
		internal virtual global::System.Windows.Forms.Button Button4 {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _Button4;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_Button4 = value;
			}
		}
		/// <summary>
		/// The ampersand in each label caption marks the letter shown underlined as an access key,
		/// as in "Find Na&amp;mes in:".
		/// </summary>
		internal virtual global::System.Windows.Forms.Label lblFindNames {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _lblFindNames;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_lblFindNames = value;
			}
		}
		internal virtual global::System.Windows.Forms.Label lblDisplayName {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _lblDisplayName;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_lblDisplayName = value;
			}
		}
		internal virtual global::System.Windows.Forms.Label lblLastName {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _lblLastName;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_lblLastName = value;
			}
		}
		internal virtual global::System.Windows.Forms.Label lblTitle {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _lblTitle;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_lblTitle = value;
			}
		}
		/// <summary>
		/// Label7 through Label12 are the captions for Company, Office, First name, Alias,
		/// Department and City in that order, matching txtCompany through txtCity.
		/// </summary>
		internal virtual global::System.Windows.Forms.Label Label7 {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _Label7;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_Label7 = value;
			}
		}
		internal virtual global::System.Windows.Forms.Label Label8 {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _Label8;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_Label8 = value;
			}
		}
		internal virtual global::System.Windows.Forms.Label Label9 {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _Label9;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_Label9 = value;
			}
		}
		internal virtual global::System.Windows.Forms.Label Label10 {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _Label10;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_Label10 = value;
			}
		}
		internal virtual global::System.Windows.Forms.Label Label11 {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _Label11;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_Label11 = value;
			}
		}
		internal virtual global::System.Windows.Forms.Label Label12 {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _Label12;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_Label12 = value;
			}
		}
		/// <summary>
		/// GetAdditionalFilterString turns this box into a displayname prefix clause; like the
		/// other search boxes, it is read only when Find is clicked.
		/// </summary>
		internal virtual global::System.Windows.Forms.TextBox txtDisplayName {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _txtDisplayName;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_txtDisplayName = value;
			}
		}
		/// <summary>
		/// Feeds the sn attribute clause.
		/// </summary>
		internal virtual global::System.Windows.Forms.TextBox txtLastName {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _txtLastName;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_txtLastName = value;
			}
		}
		/// <summary>
		/// Feeds the title attribute clause, also shown in the Job Title column.
		/// </summary>
		internal virtual global::System.Windows.Forms.TextBox txtTitle {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _txtTitle;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_txtTitle = value;
			}
		}
		/// <summary>
		/// Feeds the company attribute clause, also shown in the Company column.
		/// </summary>
		internal virtual global::System.Windows.Forms.TextBox txtCompany {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _txtCompany;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_txtCompany = value;
			}
		}
		/// <summary>
		/// Feeds the physicalDeliveryOfficeName clause, the same attribute as the Office column.
		/// </summary>
		internal virtual global::System.Windows.Forms.TextBox txtOffice {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _txtOffice;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_txtOffice = value;
			}
		}
		/// <summary>
		/// Feeds the givenname attribute clause.
		/// </summary>
		internal virtual global::System.Windows.Forms.TextBox txtFirstName {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _txtFirstName;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_txtFirstName = value;
			}
		}
		/// <summary>
		/// Feeds the mailNickName clause, the same attribute shown in the Alias column.
		/// </summary>
		internal virtual global::System.Windows.Forms.TextBox txtAlias {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _txtAlias;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_txtAlias = value;
			}
		}
		/// <summary>
		/// Feeds the department attribute clause; no list column shows this attribute.
		/// </summary>
		internal virtual global::System.Windows.Forms.TextBox txtDepartment {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _txtDepartment;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_txtDepartment = value;
			}
		}
		/// <summary>
		/// Feeds the l attribute clause.
		/// </summary>
		internal virtual global::System.Windows.Forms.TextBox txtCity {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _txtCity;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_txtCity = value;
			}
		}
		/// <summary>
		/// Set to DropDownList in InitializeComponent, so only the four scope names added at Load
		/// can be chosen; cmdFind_Click compares the selected item against those names.
		/// </summary>
		internal virtual global::System.Windows.Forms.ComboBox cboFindNamesin {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _cboFindNamesin;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_cboFindNamesin = value;
			}
		}
		/// <summary>
		/// The three handlers are rebuilt on each assignment. Removing a freshly created delegate
		/// still detaches the old one, because delegates for the same method on the same instance
		/// compare equal. Without the detach step, a replaced list view would keep raising events
		/// into this form.
		/// </summary>
		internal virtual global::System.Windows.Forms.ListView lvwRecipients {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _lvwRecipients;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				global::System.Windows.Forms.MouseEventHandler mouseUpHandler = new global::System.Windows.Forms.MouseEventHandler(lvwRecipients_MouseUp);
				global::System.Windows.Forms.MouseEventHandler mouseDownHandler = new global::System.Windows.Forms.MouseEventHandler(lvwRecipients_MouseDown);
				global::System.Windows.Forms.KeyEventHandler keyDownHandler = new global::System.Windows.Forms.KeyEventHandler(lvwRecipients_KeyDown);
				if (_lvwRecipients != null) {
					_lvwRecipients.MouseUp -= mouseUpHandler;
					_lvwRecipients.MouseDown -= mouseDownHandler;
					_lvwRecipients.KeyDown -= keyDownHandler;
				}
				_lvwRecipients = value;
				if (_lvwRecipients != null) {
					_lvwRecipients.MouseUp += mouseUpHandler;
					_lvwRecipients.MouseDown += mouseDownHandler;
					_lvwRecipients.KeyDown += keyDownHandler;
				}
			}
		}
		/// <summary>
		/// The "Add recipient to..." caption beside the To, Cc and Bcc buttons.
		/// </summary>
		internal virtual global::System.Windows.Forms.Label Label3 {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _Label3;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_Label3 = value;
			}
		}
		/// <summary>
		/// cmdFind is the form's AcceptButton, so pressing Enter in a search box also runs
		/// cmdFind_Click.
		/// </summary>
		internal virtual global::System.Windows.Forms.Button cmdFind {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _cmdFind;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				global::System.EventHandler handler = new global::System.EventHandler(cmdFind_Click);
				if (_cmdFind != null) {
					_cmdFind.Click -= handler;
				}
				_cmdFind = value;
				if (_cmdFind != null) {
					_cmdFind.Click += handler;
				}
			}
		}
		/// <summary>
		/// cmdClose is the CancelButton and has DialogResult Cancel, so Esc or a click ends a modal
		/// showing with Cancel. cmdClose_Click then calls Close, which also closes a non-modal
		/// showing.
		/// </summary>
		internal virtual global::System.Windows.Forms.Button cmdClose {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _cmdClose;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				global::System.EventHandler handler = new global::System.EventHandler(cmdClose_Click);
				if (_cmdClose != null) {
					_cmdClose.Click -= handler;
				}
				_cmdClose = value;
				if (_cmdClose != null) {
					_cmdClose.Click += handler;
				}
			}
		}
		/// <summary>
		/// Opens the detail dialog for the first selected row, passing the row's key as the e-mail
		/// address.
		/// </summary>
		internal virtual global::System.Windows.Forms.Button cmdProperties {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _cmdProperties;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				global::System.EventHandler handler = new global::System.EventHandler(cmdProperties_Click);
				if (_cmdProperties != null) {
					_cmdProperties.Click -= handler;
				}
				_cmdProperties = value;
				if (_cmdProperties != null) {
					_cmdProperties.Click += handler;
				}
			}
		}
		/// <summary>
		/// Appends the selected name to the box given through ToAddressBox.
		/// </summary>
		internal virtual global::System.Windows.Forms.Button cmdTo {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _cmdTo;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				global::System.EventHandler handler = new global::System.EventHandler(cmdTo_Click);
				if (_cmdTo != null) {
					_cmdTo.Click -= handler;
				}
				_cmdTo = value;
				if (_cmdTo != null) {
					_cmdTo.Click += handler;
				}
			}
		}
		/// <summary>
		/// InitializeListView enables this button only when CCAddressBox was assigned, and it runs
		/// again before each search.
		/// </summary>
		internal virtual global::System.Windows.Forms.Button cmdCC {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _cmdCC;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				global::System.EventHandler handler = new global::System.EventHandler(cmdCC_Click);
				if (_cmdCC != null) {
					_cmdCC.Click -= handler;
				}
				_cmdCC = value;
				if (_cmdCC != null) {
					_cmdCC.Click += handler;
				}
			}
		}
		/// <summary>
		/// The same rule applies here with BCCAddressBox. cmdBCC alone has AutoSize on, so its
		/// width can grow to fit its caption.
		/// </summary>
		internal virtual global::System.Windows.Forms.Button cmdBCC {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _cmdBCC;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				global::System.EventHandler handler = new global::System.EventHandler(cmdBCC_Click);
				if (_cmdBCC != null) {
					_cmdBCC.Click -= handler;
				}
				_cmdBCC = value;
				if (_cmdBCC != null) {
					_cmdBCC.Click += handler;
				}
			}
		}
		/// <summary>
		/// The icons come from a resource stream, and InitializeComponent names them "contact",
		/// "user" and "group". FindRecipients uses those names as image keys, so renaming one here
		/// leaves the matching rows without an icon.
		/// </summary>
		internal virtual global::System.Windows.Forms.ImageList ImageList1 {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _ImageList1;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_ImageList1 = value;
			}
		}
		/// <summary>
		/// This label is added to Controls first, which puts it above the list view in the z-order
		/// and draws it over the list's empty area, with the window background colour.
		/// FindRecipients shows it only when a search returns no results.
		/// </summary>
		internal virtual global::System.Windows.Forms.Label lblNoentries {
			[global::System.Diagnostics.DebuggerNonUserCode()]
			get {
				return _lblNoentries;
			}
			[global::System.Diagnostics.DebuggerNonUserCode(), global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			set {
				_lblNoentries = value;
			}
		}
	}
}
#pragma warning restore 1591
