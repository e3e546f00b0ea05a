/*
 * Collects a user's contact, phone, order and computer details in a fixed dialog and turns them
 * into a license key request. On Submit, fnIsValidData checks the required fields in on-screen
 * order and points a tooltip at the first empty or invalid one. If all pass, the values are
 * URL-escaped into a mailto link handed to the shell. If launching that link throws, fnSendMail
 * opens a MailRequestForm pre-filled with the same values instead, and either way the dialog then
 * closes. Key handlers on the three phone boxes share the IgnoreNumeric flag to block non-digit
 * keystrokes, and the Shown handler pre-fills the fully qualified computer name.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using App.CheckNames;
using Microsoft.VisualBasic.CompilerServices;

namespace ZalvaVik
{
	[DesignerGenerated]
	public class frmRegister : Form
	{
		/// <summary>
		/// Outcome of fnSendMail: Cancel when the mail dialog returns Cancel, Success for any other
		/// dialog result, and Failure when building or showing it throws. None is only the starting
		/// value, and the explicit -1 shifts the others to 0 through 3.
		/// </summary>
		private enum EMailStaus
		{
			None = -1,
			Success,
			Failure,
			OK,
			Cancel
		}
		private IContainer components;
		[AccessedThroughProperty("lblProductBanner")]
		private Label _lblProductBanner;
		[AccessedThroughProperty("GroupBox1")]
		private GroupBox _GroupBox1;
		[AccessedThroughProperty("ActionPanel")]
		private Panel _ActionPanel;
		[AccessedThroughProperty("cmdSubmit")]
		private Button _cmdSubmit;
		[AccessedThroughProperty("Sep2")]
		private GroupBox _Sep2;
		[AccessedThroughProperty("lblTransaction")]
		private Label _lblTransaction;
		[AccessedThroughProperty("txtTransaction")]
		private TextBox _txtTransaction;
		[AccessedThroughProperty("lblContactName")]
		private Label _lblContactName;
		[AccessedThroughProperty("txtContactName")]
		private TextBox _txtContactName;
		[AccessedThroughProperty("lblEmailID")]
		private Label _lblEmailID;
		[AccessedThroughProperty("txtEmail")]
		private TextBox _txtEmail;
		[AccessedThroughProperty("lblCompanyName")]
		private Label _lblCompanyName;
		[AccessedThroughProperty("txtCompanyName")]
		private TextBox _txtCompanyName;
		[AccessedThroughProperty("lblLicenseType")]
		private Label _lblLicenseType;
		[AccessedThroughProperty("txtLicenseType")]
		private TextBox _txtLicenseType;
		[AccessedThroughProperty("lblExample")]
		private Label _lblExample;
		[AccessedThroughProperty("btnCancel")]
		private Button _btnCancel;
		[AccessedThroughProperty("lblPhone")]
		private Label _lblPhone;
		[AccessedThroughProperty("txtCountryCode")]
		private TextBox _txtCountryCode;
		[AccessedThroughProperty("lblPhoneExample")]
		private Label _lblPhoneExample;
		[AccessedThroughProperty("txtAreaCode")]
		private TextBox _txtAreaCode;
		[AccessedThroughProperty("txtPhoneNumber")]
		private TextBox _txtPhoneNumber;
		[AccessedThroughProperty("ToolTip")]
		private ToolTip _ToolTip;
		[AccessedThroughProperty("lblOptional")]
		private Label _lblOptional;
		[AccessedThroughProperty("lblFullComputerName")]
		private Label _lblFullComputerName;
		[AccessedThroughProperty("txtFullComputerName")]
		private TextBox _txtFullComputerName;
		/// <summary>
		/// SMTP server, sender and recipient passed into MailRequestForm, and copied back from it
		/// whenever that dialog is not cancelled.
		/// </summary>
		private string gstrSMTPServerName;
		private string gstrFromAddress;
		/// <summary>
		/// Overwritten with a fixed recipient at the start of every Submit click, before
		/// validation, so both the mailto link and fnSendMail find it set.
		/// </summary>
		private string gstrToAddress;
		/// <summary>
		/// Written by ProcessKeyPress on KeyDown and read by NumericOnly on the KeyPress that
		/// follows; true means the typed character is swallowed.
		/// </summary>
		private bool IgnoreNumeric;
		/// <summary>
		/// Disposes the designer container, which owns the ToolTip, before the base form disposes
		/// its controls; the finally guarantees base disposal even if the container's disposal
		/// throws.
		/// </summary>
		[DebuggerNonUserCode]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && components != null)
				{
					this.components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		/// <summary>
		/// Creates and places every control. TabIndex values follow the vertical layout from
		/// Contact Name down to License Type, then Submit and Cancel. btnCancel both returns
		/// DialogResult.Cancel and is the form's CancelButton, so Esc closes the dialog without
		/// submitting. The 3-pixel-high group boxes act only as horizontal separator lines.
		/// </summary>
		[DebuggerStepThrough]
		private void InitializeComponent()
		{
			this.components = new Container();
			this.lblProductBanner = new Label();
			this.GroupBox1 = new GroupBox();
			this.ActionPanel = new Panel();
			this.btnCancel = new Button();
			this.cmdSubmit = new Button();
			this.Sep2 = new GroupBox();
			this.lblTransaction = new Label();
			this.txtTransaction = new TextBox();
			this.lblContactName = new Label();
			this.txtContactName = new TextBox();
			this.lblEmailID = new Label();
			this.txtEmail = new TextBox();
			this.lblCompanyName = new Label();
			this.txtCompanyName = new TextBox();
			this.lblLicenseType = new Label();
			this.txtLicenseType = new TextBox();
			this.lblExample = new Label();
			this.lblPhone = new Label();
			this.txtCountryCode = new TextBox();
			this.lblPhoneExample = new Label();
			this.txtAreaCode = new TextBox();
			this.txtPhoneNumber = new TextBox();
			this.ToolTip = new ToolTip(this.components);
			this.lblOptional = new Label();
			this.lblFullComputerName = new Label();
			this.txtFullComputerName = new TextBox();
			this.ActionPanel.SuspendLayout();
			base.SuspendLayout();
			this.lblProductBanner.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.lblProductBanner.Location = new Point(0, 3);
			this.lblProductBanner.Name = "lblProductBanner";
			this.lblProductBanner.Size = new Size(390, 44);
			this.lblProductBanner.TabIndex = 1;
			this.lblProductBanner.Text = "Enter the details below to request a license key to register the product. The license key will be delivered to the e-mail address stated in this form.";
			this.GroupBox1.Location = new Point(-15, 40);
			this.GroupBox1.Name = "GroupBox1";
			this.GroupBox1.Size = new Size(419, 3);
			this.GroupBox1.TabIndex = 3;
			this.GroupBox1.TabStop = false;
			this.GroupBox1.Text = "GroupBox1";
			this.ActionPanel.Controls.Add(this.btnCancel);
			this.ActionPanel.Controls.Add(this.cmdSubmit);
			this.ActionPanel.Controls.Add(this.Sep2);
			this.ActionPanel.Dock = DockStyle.Bottom;
			this.ActionPanel.Location = new Point(0, 328);
			this.ActionPanel.Name = "ActionPanel";
			this.ActionPanel.Size = new Size(395, 36);
			this.ActionPanel.TabIndex = 4;
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(315, 9);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 24;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.cmdSubmit.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.cmdSubmit.Location = new Point(237, 9);
			this.cmdSubmit.Name = "cmdSubmit";
			this.cmdSubmit.Size = new Size(75, 23);
			this.cmdSubmit.TabIndex = 23;
			this.cmdSubmit.Text = "&Submit";
			this.Sep2.Dock = DockStyle.Top;
			this.Sep2.Location = new Point(0, 0);
			this.Sep2.Name = "Sep2";
			this.Sep2.Size = new Size(395, 3);
			this.Sep2.TabIndex = 20;
			this.Sep2.TabStop = false;
			this.Sep2.Text = "GroupBox1";
			this.lblTransaction.AutoSize = true;
			this.lblTransaction.Location = new Point(7, 220);
			this.lblTransaction.Name = "lblTransaction";
			this.lblTransaction.Size = new Size(57, 13);
			this.lblTransaction.TabIndex = 15;
			this.lblTransaction.Text = "* O&rder ID:";
			this.txtTransaction.Location = new Point(122, 220);
			this.txtTransaction.Name = "txtTransaction";
			this.txtTransaction.Size = new Size(196, 20);
			this.txtTransaction.TabIndex = 16;
			this.lblContactName.AutoSize = true;
			this.lblContactName.Location = new Point(7, 56);
			this.lblContactName.Name = "lblContactName";
			this.lblContactName.Size = new Size(88, 13);
			this.lblContactName.TabIndex = 4;
			this.lblContactName.Text = "* Contact &Name: ";
			this.txtContactName.Location = new Point(122, 53);
			this.txtContactName.Name = "txtContactName";
			this.txtContactName.Size = new Size(196, 20);
			this.txtContactName.TabIndex = 5;
			this.lblEmailID.AutoSize = true;
			this.lblEmailID.Location = new Point(7, 127);
			this.lblEmailID.Name = "lblEmailID";
			this.lblEmailID.Size = new Size(45, 13);
			this.lblEmailID.TabIndex = 8;
			this.lblEmailID.Text = "* &Email: ";
			this.txtEmail.Location = new Point(122, 124);
			this.txtEmail.Name = "txtEmail";
			this.txtEmail.Size = new Size(196, 20);
			this.txtEmail.TabIndex = 9;
			this.lblCompanyName.AutoSize = true;
			this.lblCompanyName.Location = new Point(7, 89);
			this.lblCompanyName.Name = "lblCompanyName";
			this.lblCompanyName.Size = new Size(61, 13);
			this.lblCompanyName.TabIndex = 6;
			this.lblCompanyName.Text = "* C&ompany:";
			this.txtCompanyName.Location = new Point(122, 86);
			this.txtCompanyName.Name = "txtCompanyName";
			this.txtCompanyName.Size = new Size(196, 20);
			this.txtCompanyName.TabIndex = 7;
			this.lblLicenseType.AutoSize = true;
			this.lblLicenseType.Location = new Point(7, 279);
			this.lblLicenseType.Name = "lblLicenseType";
			this.lblLicenseType.Size = new Size(74, 13);
			this.lblLicenseType.TabIndex = 19;
			this.lblLicenseType.Text = "&License Type:";
			this.txtLicenseType.Location = new Point(122, 275);
			this.txtLicenseType.Name = "txtLicenseType";
			this.txtLicenseType.Size = new Size(196, 20);
			this.txtLicenseType.TabIndex = 20;
			this.lblExample.AutoSize = true;
			this.lblExample.Location = new Point(122, 304);
			this.lblExample.Name = "lblExample";
			this.lblExample.Size = new Size(164, 13);
			this.lblExample.TabIndex = 21;
			this.lblExample.Text = "e.g., Single License, Site License";
			this.lblPhone.AutoSize = true;
			this.lblPhone.Location = new Point(7, 164);
			this.lblPhone.Name = "lblPhone";
			this.lblPhone.Size = new Size(48, 13);
			this.lblPhone.TabIndex = 10;
			this.lblPhone.Text = "* &Phone:";
			this.txtCountryCode.Location = new Point(122, 161);
			this.txtCountryCode.Name = "txtCountryCode";
			this.txtCountryCode.Size = new Size(53, 20);
			this.txtCountryCode.TabIndex = 11;
			this.lblPhoneExample.AutoSize = true;
			this.lblPhoneExample.Location = new Point(119, 192);
			this.lblPhoneExample.Name = "lblPhoneExample";
			this.lblPhoneExample.Size = new Size(190, 13);
			this.lblPhoneExample.TabIndex = 14;
			this.lblPhoneExample.Text = "(Country Code, Area Code, Phone No.)";
			this.txtAreaCode.Location = new Point(181, 161);
			this.txtAreaCode.Name = "txtAreaCode";
			this.txtAreaCode.Size = new Size(53, 20);
			this.txtAreaCode.TabIndex = 12;
			this.txtPhoneNumber.Location = new Point(240, 161);
			this.txtPhoneNumber.Name = "txtPhoneNumber";
			this.txtPhoneNumber.Size = new Size(122, 20);
			this.txtPhoneNumber.TabIndex = 13;
			this.lblOptional.AutoSize = true;
			this.lblOptional.Location = new Point(321, 279);
			this.lblOptional.Name = "lblOptional";
			this.lblOptional.Size = new Size(52, 13);
			this.lblOptional.TabIndex = 22;
			this.lblOptional.Text = "(Optional)";
			this.lblFullComputerName.AutoSize = true;
			this.lblFullComputerName.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
			this.lblFullComputerName.Location = new Point(7, 249);
			this.lblFullComputerName.Name = "lblFullComputerName";
			this.lblFullComputerName.Size = new Size(112, 13);
			this.lblFullComputerName.TabIndex = 17;
			this.lblFullComputerName.Text = "* Full Co&mputer Name:";
			this.txtFullComputerName.Location = new Point(122, 246);
			this.txtFullComputerName.Name = "txtFullComputerName";
			this.txtFullComputerName.Size = new Size(240, 20);
			this.txtFullComputerName.TabIndex = 18;
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(395, 364);
			this.Controls.Add(this.txtFullComputerName);
			this.Controls.Add(this.lblFullComputerName);
			this.Controls.Add(this.lblOptional);
			this.Controls.Add(this.txtPhoneNumber);
			this.Controls.Add(this.txtAreaCode);
			this.Controls.Add(this.lblPhoneExample);
			this.Controls.Add(this.txtCountryCode);
			this.Controls.Add(this.lblPhone);
			this.Controls.Add(this.lblExample);
			this.Controls.Add(this.txtLicenseType);
			this.Controls.Add(this.lblLicenseType);
			this.Controls.Add(this.txtCompanyName);
			this.Controls.Add(this.lblCompanyName);
			this.Controls.Add(this.txtEmail);
			this.Controls.Add(this.lblEmailID);
			this.Controls.Add(this.txtContactName);
			this.Controls.Add(this.lblContactName);
			this.Controls.Add(this.txtTransaction);
			this.Controls.Add(this.lblTransaction);
			this.Controls.Add(this.ActionPanel);
			this.Controls.Add(this.GroupBox1);
			this.Controls.Add(this.lblProductBanner);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmRegister";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Request License Key";
			this.ActionPanel.ResumeLayout(false);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
		/// <summary>
		/// Like every control property below, the setter is synchronized; where no handlers are
		/// wired it is a plain field store.
		/// </summary>
		internal virtual Label lblProductBanner
		{
			get
			{
				return this._lblProductBanner;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._lblProductBanner = value;
			}
		}
		internal virtual GroupBox GroupBox1
		{
			get
			{
				return this._GroupBox1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._GroupBox1 = value;
			}
		}
		internal virtual Panel ActionPanel
		{
			get
			{
				return this._ActionPanel;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._ActionPanel = value;
			}
		}
		internal virtual Button cmdSubmit
		{
			get
			{
				return this._cmdSubmit;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Detaches Click from the old button before storing the new one, then attaches it
				// to the new one. A fresh delegate can still be removed because delegate equality
				// compares target and method, so swapping buttons never leaves the handler on a
				// stale control or registers it twice.
				EventHandler value2 = new EventHandler(this.cmdSubmit_Click);
				if (this._cmdSubmit != null)
				{
					this._cmdSubmit.Click -= value2;
				}
				this._cmdSubmit = value;
				if (this._cmdSubmit != null)
				{
					this._cmdSubmit.Click += value2;
				}
			}
		}
		internal virtual GroupBox Sep2
		{
			get
			{
				return this._Sep2;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._Sep2 = value;
			}
		}
		internal virtual Label lblTransaction
		{
			get
			{
				return this._lblTransaction;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._lblTransaction = value;
			}
		}
		internal virtual TextBox txtTransaction
		{
			get
			{
				return this._txtTransaction;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// Typing in or clicking this box clears the validation tooltip; the same
				// detach-then-attach pattern is used for each text box that takes handlers.
				EventHandler value2 = new EventHandler(this.HideToolTip);
				MouseEventHandler value3 = new MouseEventHandler(this.HideTooltipOnMouse);
				if (this._txtTransaction != null)
				{
					this._txtTransaction.TextChanged -= value2;
					this._txtTransaction.MouseDown -= value3;
				}
				this._txtTransaction = value;
				if (this._txtTransaction != null)
				{
					this._txtTransaction.TextChanged += value2;
					this._txtTransaction.MouseDown += value3;
				}
			}
		}
		internal virtual Label lblContactName
		{
			get
			{
				return this._lblContactName;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._lblContactName = value;
			}
		}
		internal virtual TextBox txtContactName
		{
			get
			{
				return this._txtContactName;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.HideToolTip);
				MouseEventHandler value3 = new MouseEventHandler(this.HideTooltipOnMouse);
				if (this._txtContactName != null)
				{
					this._txtContactName.TextChanged -= value2;
					this._txtContactName.MouseDown -= value3;
				}
				this._txtContactName = value;
				if (this._txtContactName != null)
				{
					this._txtContactName.TextChanged += value2;
					this._txtContactName.MouseDown += value3;
				}
			}
		}
		internal virtual Label lblEmailID
		{
			get
			{
				return this._lblEmailID;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._lblEmailID = value;
			}
		}
		internal virtual TextBox txtEmail
		{
			get
			{
				return this._txtEmail;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.HideToolTip);
				MouseEventHandler value3 = new MouseEventHandler(this.HideTooltipOnMouse);
				if (this._txtEmail != null)
				{
					this._txtEmail.TextChanged -= value2;
					this._txtEmail.MouseDown -= value3;
				}
				this._txtEmail = value;
				if (this._txtEmail != null)
				{
					this._txtEmail.TextChanged += value2;
					this._txtEmail.MouseDown += value3;
				}
			}
		}
		internal virtual Label lblCompanyName
		{
			get
			{
				return this._lblCompanyName;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._lblCompanyName = value;
			}
		}
		internal virtual TextBox txtCompanyName
		{
			get
			{
				return this._txtCompanyName;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.HideToolTip);
				MouseEventHandler value3 = new MouseEventHandler(this.HideTooltipOnMouse);
				if (this._txtCompanyName != null)
				{
					this._txtCompanyName.TextChanged -= value2;
					this._txtCompanyName.MouseDown -= value3;
				}
				this._txtCompanyName = value;
				if (this._txtCompanyName != null)
				{
					this._txtCompanyName.TextChanged += value2;
					this._txtCompanyName.MouseDown += value3;
				}
			}
		}
		internal virtual Label lblLicenseType
		{
			get
			{
				return this._lblLicenseType;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._lblLicenseType = value;
			}
		}
		internal virtual TextBox txtLicenseType
		{
			get
			{
				return this._txtLicenseType;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				EventHandler value2 = new EventHandler(this.HideToolTip);
				MouseEventHandler value3 = new MouseEventHandler(this.HideTooltipOnMouse);
				if (this._txtLicenseType != null)
				{
					this._txtLicenseType.TextChanged -= value2;
					this._txtLicenseType.MouseDown -= value3;
				}
				this._txtLicenseType = value;
				if (this._txtLicenseType != null)
				{
					this._txtLicenseType.TextChanged += value2;
					this._txtLicenseType.MouseDown += value3;
				}
			}
		}
		internal virtual Label lblExample
		{
			get
			{
				return this._lblExample;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._lblExample = value;
			}
		}
		internal virtual Button btnCancel
		{
			get
			{
				return this._btnCancel;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._btnCancel = value;
			}
		}
		internal virtual Label lblPhone
		{
			get
			{
				return this._lblPhone;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._lblPhone = value;
			}
		}
		internal virtual TextBox txtCountryCode
		{
			get
			{
				return this._txtCountryCode;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// The three phone boxes pair KeyDown (ProcessKeyPress) with KeyPress
				// (NumericOnly). Both must stay wired together, since NumericOnly acts only on the
				// flag that ProcessKeyPress sets for the same keystroke.
				KeyPressEventHandler value2 = new KeyPressEventHandler(this.NumericOnly);
				EventHandler value3 = new EventHandler(this.HideToolTip);
				MouseEventHandler value4 = new MouseEventHandler(this.HideTooltipOnMouse);
				KeyEventHandler value5 = new KeyEventHandler(this.ProcessKeyPress);
				if (this._txtCountryCode != null)
				{
					this._txtCountryCode.KeyPress -= value2;
					this._txtCountryCode.TextChanged -= value3;
					this._txtCountryCode.MouseDown -= value4;
					this._txtCountryCode.KeyDown -= value5;
				}
				this._txtCountryCode = value;
				if (this._txtCountryCode != null)
				{
					this._txtCountryCode.KeyPress += value2;
					this._txtCountryCode.TextChanged += value3;
					this._txtCountryCode.MouseDown += value4;
					this._txtCountryCode.KeyDown += value5;
				}
			}
		}
		internal virtual Label lblPhoneExample
		{
			get
			{
				return this._lblPhoneExample;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._lblPhoneExample = value;
			}
		}
		internal virtual TextBox txtAreaCode
		{
			get
			{
				return this._txtAreaCode;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				KeyPressEventHandler value2 = new KeyPressEventHandler(this.NumericOnly);
				EventHandler value3 = new EventHandler(this.HideToolTip);
				MouseEventHandler value4 = new MouseEventHandler(this.HideTooltipOnMouse);
				KeyEventHandler value5 = new KeyEventHandler(this.ProcessKeyPress);
				if (this._txtAreaCode != null)
				{
					this._txtAreaCode.KeyPress -= value2;
					this._txtAreaCode.TextChanged -= value3;
					this._txtAreaCode.MouseDown -= value4;
					this._txtAreaCode.KeyDown -= value5;
				}
				this._txtAreaCode = value;
				if (this._txtAreaCode != null)
				{
					this._txtAreaCode.KeyPress += value2;
					this._txtAreaCode.TextChanged += value3;
					this._txtAreaCode.MouseDown += value4;
					this._txtAreaCode.KeyDown += value5;
				}
			}
		}
		internal virtual TextBox txtPhoneNumber
		{
			get
			{
				return this._txtPhoneNumber;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				KeyPressEventHandler value2 = new KeyPressEventHandler(this.NumericOnly);
				EventHandler value3 = new EventHandler(this.HideToolTip);
				MouseEventHandler value4 = new MouseEventHandler(this.HideTooltipOnMouse);
				KeyEventHandler value5 = new KeyEventHandler(this.ProcessKeyPress);
				if (this._txtPhoneNumber != null)
				{
					this._txtPhoneNumber.KeyPress -= value2;
					this._txtPhoneNumber.TextChanged -= value3;
					this._txtPhoneNumber.MouseDown -= value4;
					this._txtPhoneNumber.KeyDown -= value5;
				}
				this._txtPhoneNumber = value;
				if (this._txtPhoneNumber != null)
				{
					this._txtPhoneNumber.KeyPress += value2;
					this._txtPhoneNumber.TextChanged += value3;
					this._txtPhoneNumber.MouseDown += value4;
					this._txtPhoneNumber.KeyDown += value5;
				}
			}
		}
		internal virtual ToolTip ToolTip
		{
			get
			{
				return this._ToolTip;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._ToolTip = value;
			}
		}
		internal virtual Label lblOptional
		{
			get
			{
				return this._lblOptional;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._lblOptional = value;
			}
		}
		internal virtual Label lblFullComputerName
		{
			get
			{
				return this._lblFullComputerName;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				this._lblFullComputerName = value;
			}
		}
		internal virtual TextBox txtFullComputerName
		{
			get
			{
				return this._txtFullComputerName;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set
			{
				// No handlers are wired here, so editing this box does not clear a tooltip shown
				// on it.
				this._txtFullComputerName = value;
			}
		}
		public frmRegister()
		{
			// The Shown handler reads txtFullComputerName. That control exists by the time Shown
			// fires, because InitializeComponent runs inside this constructor.
			this.IgnoreNumeric = false;
			this.Shown += new EventHandler(this.frmRegister_Shown);
			this.InitializeComponent();
		}
		private void cmdSubmit_Click(object sender, EventArgs e)
		{
			this.gstrToAddress = "sales@vendor.example";
			// Invalid data leaves the form open, with a tooltip on the offending field, and
			// nothing else happens.
			if (this.fnIsValidData())
			{
				Cursor.Current = Cursors.WaitCursor;
				try
				{
					// Builds the mailto URI. %0D%0A encodes a CRLF line break inside the body.
					// Each user value goes through Uri.EscapeDataString so that spaces or & cannot
					// split the query; for example, a contact name "A & B" becomes "A%20%26%20B".
					// The subject and product strings are appended without escaping.
					string url = "mailto:" + this.gstrToAddress + "?subject=License Key Request" + "&body=Product Name: " + ActivationInfo.gstrProductLongName + " v" + ActivationInfo.gstrProductVersion + "%0D%0AContact Name: " + Uri.EscapeDataString(this.txtContactName.Text) + "%0D%0ACompany: " + Uri.EscapeDataString(this.txtCompanyName.Text) + "%0D%0AEmail: " + Uri.EscapeDataString(this.txtEmail.Text) + "%0D%0APhone Number: " + Uri.EscapeDataString(this.txtCountryCode.Text) + " - " + Uri.EscapeDataString(this.txtAreaCode.Text) + " - " + Uri.EscapeDataString(this.txtPhoneNumber.Text) + "%0D%0AOrder ID: " + Uri.EscapeDataString(this.txtTransaction.Text) + "%0D%0AFull Computer Name: " + Uri.EscapeDataString(this.txtFullComputerName.Text);
					// License type is optional, so its line is added only when the box is
					// non-empty. The text is not trimmed here, so a whitespace-only value still
					// adds the line.
					if (!string.IsNullOrEmpty(this.txtLicenseType.Text))
					{
						url = url + "%0D%0ALicense Type: " + Uri.EscapeDataString(this.txtLicenseType.Text);
					}
					// Process.Start asks the shell to open the URI with the registered mail
					// handler. If that throws, control passes to the catch and the in-app mail
					// dialog is used instead.
					Process.Start(url);
					Cursor.Current = Cursors.Default;
					this.Close();
				}
				catch (Exception projectError)
				{
					// SetProjectError and ClearProjectError maintain the Visual Basic Err state.
					// fnSendMail handles its own exceptions, and the form closes whatever that
					// dialog returns.
					ProjectData.SetProjectError(projectError);
					Exception ex = projectError;
					this.fnSendMail();
					Cursor.Current = Cursors.Default;
					this.Close();
					ProjectData.ClearProjectError();
				}
			}
		}
		private bool fnIsValidData()
		{
			// Checks run strictly in on-screen order and stop at the first failure, so only one
			// tooltip appears per click. Every test trims first, so whitespace-only input counts
			// as empty; for example, a contact name of three spaces fails the first check. Email
			// is tested for presence, then through ActivationInfo.IsValidMailID. License type is
			// not checked.
			bool isValid;
			if (string.IsNullOrEmpty(this.txtContactName.Text.Trim()))
			{
				this.ShowToolTip("Enter the Contact Name.", this.txtContactName, ActivationInfo.gstrProductShortName, ToolTipIcon.Info);
				isValid = false;
			}
			else
			{
				if (string.IsNullOrEmpty(this.txtCompanyName.Text.Trim()))
				{
					this.ShowToolTip("Enter Your Company Name.", this.txtCompanyName, ActivationInfo.gstrProductShortName, ToolTipIcon.Info);
					isValid = false;
				}
				else
				{
					if (string.IsNullOrEmpty(this.txtEmail.Text.Trim()))
					{
						this.ShowToolTip("Enter Your Email.", this.txtEmail, ActivationInfo.gstrProductShortName, ToolTipIcon.Info);
						isValid = false;
					}
					else
					{
						if (!ActivationInfo.IsValidMailID(this.txtEmail.Text.Trim()))
						{
							this.ShowToolTip("Enter a valid Email in someone@example.com format.", this.txtEmail, ActivationInfo.gstrProductShortName, ToolTipIcon.Info);
							isValid = false;
						}
						else
						{
							if (string.IsNullOrEmpty(this.txtCountryCode.Text.Trim()))
							{
								this.ShowToolTip("Enter the Country Code.", this.txtCountryCode, ActivationInfo.gstrProductShortName, ToolTipIcon.Info);
								isValid = false;
							}
							else
							{
								if (string.IsNullOrEmpty(this.txtAreaCode.Text.Trim()))
								{
									this.ShowToolTip("Enter the Area Code.", this.txtAreaCode, ActivationInfo.gstrProductShortName, ToolTipIcon.Info);
									isValid = false;
								}
								else
								{
									if (string.IsNullOrEmpty(this.txtPhoneNumber.Text.Trim()))
									{
										this.ShowToolTip("Enter the Phone Number.", this.txtPhoneNumber, ActivationInfo.gstrProductShortName, ToolTipIcon.Info);
										isValid = false;
									}
									else
									{
										if (string.IsNullOrEmpty(this.txtTransaction.Text.Trim()))
										{
											this.ShowToolTip("Enter the Order ID.", this.txtTransaction, ActivationInfo.gstrProductShortName, ToolTipIcon.Info);
											isValid = false;
										}
										else
										{
											// This box is normally pre-filled by
											// frmRegister_Shown, including the placeholder text
											// when lookup fails. In practice this check trips when
											// the user has cleared it.
											if (string.IsNullOrEmpty(this.txtFullComputerName.Text.Trim()))
											{
												this.ShowToolTip("Enter the Full Computer Name.", this.txtFullComputerName, ActivationInfo.gstrProductShortName, ToolTipIcon.Info);
												isValid = false;
											}
											else
											{
												isValid = true;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return isValid;
		}
		private frmRegister.EMailStaus fnSendMail()
		{
			// Starts at None, but every path below overwrites it, so the method returns Success,
			// Cancel or Failure.
			frmRegister.EMailStaus num = frmRegister.EMailStaus.None;
			frmRegister.EMailStaus result;
			try
			{
				// The using block disposes the mail dialog after ShowDialog returns, because a
				// form shown modally is not disposed just by closing. All request fields are
				// copied in before it opens, and the phone parts are joined with " - ".
				using (MailRequestForm frmSendMail = new MailRequestForm
				{
					ProductLongName = ActivationInfo.gstrProductLongName,
					ProductShortName = ActivationInfo.gstrProductShortName,
					ProductShortVersion = ActivationInfo.gstrProductVersion,
					SMTPServerName = this.gstrSMTPServerName,
					FromAddress = this.gstrFromAddress,
					ToAddress = this.gstrToAddress,
					Transaction = this.txtTransaction.Text,
					ContactName = this.txtContactName.Text,
					Email = this.txtEmail.Text,
					PhoneNumber = string.Concat(new string[]
					{
						this.txtCountryCode.Text,
						" - ",
						this.txtAreaCode.Text,
						" - ",
						this.txtPhoneNumber.Text
					}),
					UserCompanyName = this.txtCompanyName.Text,
					LicenseType = this.txtLicenseType.Text,
					FullComputerName = this.txtFullComputerName.Text
				})
				{
					// Only an explicit Cancel counts as cancelled. Any other result is treated as
					// sent, and the server, sender and recipient, which may have been edited, are
					// copied back into this form's fields.
					if (frmSendMail.ShowDialog() == DialogResult.Cancel)
					{
						num = frmRegister.EMailStaus.Cancel;
					}
					else
					{
						this.gstrSMTPServerName = frmSendMail.SMTPServerName;
						this.gstrFromAddress = frmSendMail.FromAddress;
						this.gstrToAddress = frmSendMail.ToAddress;
						num = frmRegister.EMailStaus.Success;
					}
				}
			}
			catch (Exception projectError)
			{
				// Errors are reported in a message box and turned into Failure rather than
				// rethrown. This matters because the Submit handler calls this method from inside
				// its own catch block.
				ProjectData.SetProjectError(projectError);
				Exception ex = projectError;
				MessageBox.Show(ex.Message, ActivationInfo.gstrProductLongName + " -SED", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				num = frmRegister.EMailStaus.Failure;
				ProjectData.ClearProjectError();
			}
			result = num;
			return result;
		}
		private void ShowToolTip(string message, IWin32Window position, string title = "", ToolTipIcon icon = ToolTipIcon.None)
		{
			// Reconfigures the single shared ToolTip on each call and shows the message beside the
			// given control. Title defaults to empty and icon to None, though every caller here
			// passes the short product name and Info.
			ToolTip toolTip = this.ToolTip;
			toolTip.ToolTipTitle = title;
			toolTip.ToolTipIcon = icon;
			toolTip.ShowAlways = false;
			toolTip.IsBalloon = false;
			toolTip.BackColor = Color.AliceBlue;
			toolTip.Show(message, position);
			toolTip = null;
		}
		private void ProcessKeyPress(object sender, KeyEventArgs e)
		{
			// Runs on KeyDown, before the matching KeyPress. The flag is cleared first, then set
			// for any key that is not a top-row digit, a keypad digit or Backspace, and also
			// whenever Shift alone is held. Example: Shift+2 is a top-row digit key but types a
			// symbol, so Shift blocks it, while keypad 5 leaves the flag false and "5" is
			// inserted. Arrows and Delete raise no KeyPress, so they keep working.
			this.IgnoreNumeric = false;
			if (e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9)
			{
				if (e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9)
				{
					if (e.KeyCode != Keys.Back)
					{
						this.IgnoreNumeric = true;
					}
				}
			}
			if (Control.ModifierKeys == Keys.Shift)
			{
				this.IgnoreNumeric = true;
			}
		}
		private void NumericOnly(object sender, KeyPressEventArgs e)
		{
			// Setting Handled stops the TextBox from inserting the typed character. Text that
			// arrives without a KeyPress, such as a paste from the context menu, is not filtered
			// here.
			if (this.IgnoreNumeric)
			{
				e.Handled = true;
			}
		}
		/// <summary>
		/// This handler and HideToolTip do the same job; the two exist only because MouseDown and
		/// TextChanged need different handler signatures.
		/// </summary>
		private void HideTooltipOnMouse(object sender, MouseEventArgs e)
		{
			this.ToolTip.RemoveAll();
		}
		private void HideToolTip(object sender, EventArgs e)
		{
			this.ToolTip.RemoveAll();
		}
		private void frmRegister_Shown(object sender, EventArgs e)
		{
			// Runs when the form is first displayed. A non-empty DNS fully qualified name is
			// lowercased and shown in black. A null or empty result puts a red placeholder in the
			// box instead. Any exception is swallowed and the box is left as it was, so the form
			// still opens normally.
			string text = string.Empty;
			try
			{
				text = Conversions.ToString(ActivationInfo.GetDiffNameFormatForComputer(ActivationInfo.COMPUTER_NAME_FORMAT.ComputerNameDnsFullyQualified));
				if (!string.IsNullOrEmpty(text))
				{
					this.txtFullComputerName.Text = text.ToLower();
					this.txtFullComputerName.ForeColor = Color.Black;
				}
				else
				{
					this.txtFullComputerName.Text = "[Unable to retrieve value.]";
					this.txtFullComputerName.ForeColor = Color.Red;
				}
			}
			catch (Exception projectError)
			{
				ProjectData.SetProjectError(projectError);
				Exception ex = projectError;
				ProjectData.ClearProjectError();
			}
		}
	}
}
