/*
 * A read-only details dialog for one mail recipient. The caller sets DisplayName and EMail, then
 * shows the form. On its first activation the form copies those two values into the text boxes. It
 * then searches the directory for the entry whose mail attribute equals EMail and fills every
 * field from that entry. The _loaded flag keeps later activations from repeating the lookup.
 * InitializeComponent builds the controls, and the Click handlers behind OK and Cancel close the
 * form with the matching DialogResult.
 */
using System;
using System.DirectoryServices;
using System.Windows.Forms;

namespace App.CheckNames
{
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    partial class RecipientPropertiesDialog : global::System.Windows.Forms.Form
    {
        /// <summary>
        /// Container handed to Dispose; disposed only when non-null and disposing is true.
        /// </summary>
        private global::System.ComponentModel.IContainer components;

        /// <summary>
        /// Activated is hooked before InitializeComponent, so it is already in place when the form
        /// is first shown. Activated fires each time the form regains focus, which is why the
        /// handler guards on _loaded.
        /// </summary>
        public RecipientPropertiesDialog()
        {
            this.Activated += new System.EventHandler(this.RecipientPropertiesDialog_Activated);
            this.InitializeComponent();
        }

        /// <summary>
        /// The try/finally makes base.Dispose run even if disposing the container throws, so the
        /// form's own handle is still released.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Layout is suspended on the panel, tab control, tab page and form while controls are
        /// added and positioned, then resumed in the reverse order. The text boxes are ReadOnly,
        /// borderless and use the window background, so they read like labels but still let the
        /// user select and copy a value. OK is the AcceptButton and Cancel the CancelButton, so
        /// Enter clicks OK and Escape clicks Cancel.
        /// </summary>
        [global::System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(global::App.CheckNames.RecipientPropertiesDialog));
            this.TableLayoutPanel1 = new global::System.Windows.Forms.TableLayoutPanel();
            this.OK_Button = new global::System.Windows.Forms.Button();
            this.Cancel_Button = new global::System.Windows.Forms.Button();
            this.TabControl1 = new global::System.Windows.Forms.TabControl();
            this.TabPage1 = new global::System.Windows.Forms.TabPage();
            this.txtCompany = new global::System.Windows.Forms.TextBox();
            this.lblCompany = new global::System.Windows.Forms.Label();
            this.GroupBox2 = new global::System.Windows.Forms.GroupBox();
            this.txtWebpage = new global::System.Windows.Forms.TextBox();
            this.txtTelephone = new global::System.Windows.Forms.TextBox();
            this.txtAlias = new global::System.Windows.Forms.TextBox();
            this.txtEmail = new global::System.Windows.Forms.TextBox();
            this.txtInitials = new global::System.Windows.Forms.TextBox();
            this.txtDepartment = new global::System.Windows.Forms.TextBox();
            this.txtTitle = new global::System.Windows.Forms.TextBox();
            this.txtDisplayName = new global::System.Windows.Forms.TextBox();
            this.txtLastNAme = new global::System.Windows.Forms.TextBox();
            this.txtFirstName = new global::System.Windows.Forms.TextBox();
            this.lblWebpage = new global::System.Windows.Forms.Label();
            this.GroupBox1 = new global::System.Windows.Forms.GroupBox();
            this.lblTelephone = new global::System.Windows.Forms.Label();
            this.lblTitle = new global::System.Windows.Forms.Label();
            this.lblDepartment = new global::System.Windows.Forms.Label();
            this.lblEmail = new global::System.Windows.Forms.Label();
            this.lblAlias = new global::System.Windows.Forms.Label();
            this.lblLastName = new global::System.Windows.Forms.Label();
            this.lblDisplayName = new global::System.Windows.Forms.Label();
            this.lblInitials = new global::System.Windows.Forms.Label();
            this.lblFirstName = new global::System.Windows.Forms.Label();
            this.TableLayoutPanel1.SuspendLayout();
            this.TabControl1.SuspendLayout();
            this.TabPage1.SuspendLayout();
            this.SuspendLayout();
            this.TableLayoutPanel1.Anchor = (global::System.Windows.Forms.AnchorStyles)((global::System.Windows.Forms.AnchorStyles.Bottom | global::System.Windows.Forms.AnchorStyles.Right));
            this.TableLayoutPanel1.ColumnCount = 2;
            this.TableLayoutPanel1.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Percent, 50f));
            this.TableLayoutPanel1.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Percent, 50f));
            this.TableLayoutPanel1.Controls.Add(this.OK_Button, 0, 0);
            this.TableLayoutPanel1.Controls.Add(this.Cancel_Button, 1, 0);
            this.TableLayoutPanel1.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 0);
            this.TableLayoutPanel1.Location = new global::System.Drawing.Point(350, 306);
            this.TableLayoutPanel1.Name = "TableLayoutPanel1";
            this.TableLayoutPanel1.RowCount = 1;
            this.TableLayoutPanel1.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Percent, 50f));
            this.TableLayoutPanel1.Size = new global::System.Drawing.Size(146, 29);
            this.TableLayoutPanel1.TabIndex = 0;
            this.OK_Button.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.OK_Button.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 0);
            this.OK_Button.Location = new global::System.Drawing.Point(3, 3);
            this.OK_Button.Name = "OK_Button";
            this.OK_Button.Size = new global::System.Drawing.Size(67, 23);
            this.OK_Button.TabIndex = 0;
            this.OK_Button.Text = "OK";
            this.Cancel_Button.Anchor = global::System.Windows.Forms.AnchorStyles.None;
            this.Cancel_Button.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.Cancel_Button.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 0);
            this.Cancel_Button.Location = new global::System.Drawing.Point(76, 3);
            this.Cancel_Button.Name = "Cancel_Button";
            this.Cancel_Button.Size = new global::System.Drawing.Size(67, 23);
            this.Cancel_Button.TabIndex = 1;
            this.Cancel_Button.Text = "Cancel";
            this.TabControl1.Controls.Add(this.TabPage1);
            this.TabControl1.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 0);
            this.TabControl1.Location = new global::System.Drawing.Point(6, 9);
            this.TabControl1.Multiline = true;
            this.TabControl1.Name = "TabControl1";
            this.TabControl1.SelectedIndex = 0;
            this.TabControl1.Size = new global::System.Drawing.Size(487, 291);
            this.TabControl1.TabIndex = 1;
            this.TabPage1.BackColor = global::System.Drawing.SystemColors.Window;
            this.TabPage1.Controls.Add(this.txtCompany);
            this.TabPage1.Controls.Add(this.lblCompany);
            this.TabPage1.Controls.Add(this.GroupBox2);
            this.TabPage1.Controls.Add(this.txtWebpage);
            this.TabPage1.Controls.Add(this.txtTelephone);
            this.TabPage1.Controls.Add(this.txtAlias);
            this.TabPage1.Controls.Add(this.txtEmail);
            this.TabPage1.Controls.Add(this.txtInitials);
            this.TabPage1.Controls.Add(this.txtDepartment);
            this.TabPage1.Controls.Add(this.txtTitle);
            this.TabPage1.Controls.Add(this.txtDisplayName);
            this.TabPage1.Controls.Add(this.txtLastNAme);
            this.TabPage1.Controls.Add(this.txtFirstName);
            this.TabPage1.Controls.Add(this.lblWebpage);
            this.TabPage1.Controls.Add(this.GroupBox1);
            this.TabPage1.Controls.Add(this.lblTelephone);
            this.TabPage1.Controls.Add(this.lblTitle);
            this.TabPage1.Controls.Add(this.lblDepartment);
            this.TabPage1.Controls.Add(this.lblEmail);
            this.TabPage1.Controls.Add(this.lblAlias);
            this.TabPage1.Controls.Add(this.lblLastName);
            this.TabPage1.Controls.Add(this.lblDisplayName);
            this.TabPage1.Controls.Add(this.lblInitials);
            this.TabPage1.Controls.Add(this.lblFirstName);
            this.TabPage1.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 0);
            this.TabPage1.Location = new global::System.Drawing.Point(4, 22);
            this.TabPage1.Name = "TabPage1";
            this.TabPage1.Padding = new global::System.Windows.Forms.Padding(3);
            this.TabPage1.Size = new global::System.Drawing.Size(479, 265);
            this.TabPage1.TabIndex = 0;
            this.TabPage1.Text = "Details";
            this.txtCompany.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtCompany.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.txtCompany.Location = new global::System.Drawing.Point(108, 127);
            this.txtCompany.Name = "txtCompany";
            this.txtCompany.ReadOnly = true;
            this.txtCompany.Size = new global::System.Drawing.Size(161, 14);
            this.txtCompany.TabIndex = 31;
            this.txtCompany.Text = "Test";
            this.lblCompany.AutoSize = true;
            this.lblCompany.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
            this.lblCompany.Location = new global::System.Drawing.Point(17, 127);
            this.lblCompany.Name = "lblCompany";
            this.lblCompany.Size = new global::System.Drawing.Size(63, 13);
            this.lblCompany.TabIndex = 30;
            this.lblCompany.Text = "Company:";
            this.GroupBox2.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 0);
            this.GroupBox2.Location = new global::System.Drawing.Point(20, 84);
            this.GroupBox2.Name = "GroupBox2";
            this.GroupBox2.Size = new global::System.Drawing.Size(433, 2);
            this.GroupBox2.TabIndex = 10;
            this.GroupBox2.TabStop = false;
            this.txtWebpage.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtWebpage.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.txtWebpage.Location = new global::System.Drawing.Point(110, 237);
            this.txtWebpage.Name = "txtWebpage";
            this.txtWebpage.ReadOnly = true;
            this.txtWebpage.Size = new global::System.Drawing.Size(115, 14);
            this.txtWebpage.TabIndex = 29;
            this.txtWebpage.Text = "Test";
            this.txtTelephone.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtTelephone.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.txtTelephone.Location = new global::System.Drawing.Point(353, 176);
            this.txtTelephone.Name = "txtTelephone";
            this.txtTelephone.ReadOnly = true;
            this.txtTelephone.Size = new global::System.Drawing.Size(120, 14);
            this.txtTelephone.TabIndex = 28;
            this.txtTelephone.Text = "Test";
            this.txtAlias.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtAlias.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.txtAlias.Location = new global::System.Drawing.Point(108, 175);
            this.txtAlias.Name = "txtAlias";
            this.txtAlias.ReadOnly = true;
            this.txtAlias.Size = new global::System.Drawing.Size(139, 14);
            this.txtAlias.TabIndex = 27;
            this.txtAlias.Text = "Test";
            this.txtEmail.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtEmail.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.txtEmail.Location = new global::System.Drawing.Point(108, 205);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.ReadOnly = true;
            this.txtEmail.Size = new global::System.Drawing.Size(161, 14);
            this.txtEmail.TabIndex = 26;
            this.txtEmail.Text = "Test";
            this.txtInitials.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtInitials.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.txtInitials.Location = new global::System.Drawing.Point(353, 14);
            this.txtInitials.Name = "txtInitials";
            this.txtInitials.ReadOnly = true;
            this.txtInitials.Size = new global::System.Drawing.Size(100, 14);
            this.txtInitials.TabIndex = 25;
            this.txtInitials.Text = "Test";
            this.txtDepartment.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtDepartment.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.txtDepartment.Location = new global::System.Drawing.Point(353, 98);
            this.txtDepartment.Name = "txtDepartment";
            this.txtDepartment.ReadOnly = true;
            this.txtDepartment.Size = new global::System.Drawing.Size(115, 14);
            this.txtDepartment.TabIndex = 24;
            this.txtDepartment.Text = "Test";
            this.txtTitle.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtTitle.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.txtTitle.Location = new global::System.Drawing.Point(108, 98);
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.ReadOnly = true;
            this.txtTitle.Size = new global::System.Drawing.Size(139, 14);
            this.txtTitle.TabIndex = 23;
            this.txtTitle.Text = "Test";
            this.txtDisplayName.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtDisplayName.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.txtDisplayName.Location = new global::System.Drawing.Point(108, 64);
            this.txtDisplayName.Name = "txtDisplayName";
            this.txtDisplayName.ReadOnly = true;
            this.txtDisplayName.Size = new global::System.Drawing.Size(161, 14);
            this.txtDisplayName.TabIndex = 22;
            this.txtDisplayName.Text = "Test";
            this.txtLastNAme.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtLastNAme.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.txtLastNAme.Location = new global::System.Drawing.Point(108, 37);
            this.txtLastNAme.Name = "txtLastNAme";
            this.txtLastNAme.ReadOnly = true;
            this.txtLastNAme.Size = new global::System.Drawing.Size(161, 14);
            this.txtLastNAme.TabIndex = 21;
            this.txtLastNAme.Text = "Test";
            this.txtFirstName.BackColor = global::System.Drawing.SystemColors.Window;
            this.txtFirstName.BorderStyle = global::System.Windows.Forms.BorderStyle.None;
            this.txtFirstName.Location = new global::System.Drawing.Point(108, 12);
            this.txtFirstName.Name = "txtFirstName";
            this.txtFirstName.ReadOnly = true;
            this.txtFirstName.Size = new global::System.Drawing.Size(139, 14);
            this.txtFirstName.TabIndex = 20;
            this.txtFirstName.Text = "Test";
            this.lblWebpage.AutoSize = true;
            this.lblWebpage.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
            this.lblWebpage.Location = new global::System.Drawing.Point(16, 237);
            this.lblWebpage.Name = "lblWebpage";
            this.lblWebpage.Size = new global::System.Drawing.Size(63, 13);
            this.lblWebpage.TabIndex = 18;
            this.lblWebpage.Text = "Webpage:";
            this.GroupBox1.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 0);
            this.GroupBox1.Location = new global::System.Drawing.Point(20, 161);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new global::System.Drawing.Size(433, 2);
            this.GroupBox1.TabIndex = 9;
            this.GroupBox1.TabStop = false;
            this.lblTelephone.AutoSize = true;
            this.lblTelephone.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
            this.lblTelephone.Location = new global::System.Drawing.Point(253, 176);
            this.lblTelephone.Name = "lblTelephone";
            this.lblTelephone.Size = new global::System.Drawing.Size(94, 13);
            this.lblTelephone.TabIndex = 8;
            this.lblTelephone.Text = "Mobile number:";
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
            this.lblTitle.Location = new global::System.Drawing.Point(17, 97);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new global::System.Drawing.Size(35, 13);
            this.lblTitle.TabIndex = 7;
            this.lblTitle.Text = "Title:";
            this.lblDepartment.AutoSize = true;
            this.lblDepartment.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
            this.lblDepartment.Location = new global::System.Drawing.Point(253, 97);
            this.lblDepartment.Name = "lblDepartment";
            this.lblDepartment.Size = new global::System.Drawing.Size(79, 13);
            this.lblDepartment.TabIndex = 6;
            this.lblDepartment.Text = "Department:";
            this.lblEmail.AutoSize = true;
            this.lblEmail.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
            this.lblEmail.Location = new global::System.Drawing.Point(16, 206);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new global::System.Drawing.Size(45, 13);
            this.lblEmail.TabIndex = 5;
            this.lblEmail.Text = "E-mail:";
            this.lblAlias.AutoSize = true;
            this.lblAlias.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
            this.lblAlias.Location = new global::System.Drawing.Point(16, 175);
            this.lblAlias.Name = "lblAlias";
            this.lblAlias.Size = new global::System.Drawing.Size(37, 13);
            this.lblAlias.TabIndex = 4;
            this.lblAlias.Text = "Alias:";
            this.lblLastName.AutoSize = true;
            this.lblLastName.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
            this.lblLastName.Location = new global::System.Drawing.Point(17, 38);
            this.lblLastName.Name = "lblLastName";
            this.lblLastName.Size = new global::System.Drawing.Size(69, 13);
            this.lblLastName.TabIndex = 3;
            this.lblLastName.Text = "Last Name:";
            this.lblDisplayName.AutoSize = true;
            this.lblDisplayName.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
            this.lblDisplayName.Location = new global::System.Drawing.Point(16, 64);
            this.lblDisplayName.Name = "lblDisplayName";
            this.lblDisplayName.Size = new global::System.Drawing.Size(86, 13);
            this.lblDisplayName.TabIndex = 2;
            this.lblDisplayName.Text = "Display Name:";
            this.lblInitials.AutoSize = true;
            this.lblInitials.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
            this.lblInitials.Location = new global::System.Drawing.Point(253, 13);
            this.lblInitials.Name = "lblInitials";
            this.lblInitials.Size = new global::System.Drawing.Size(49, 13);
            this.lblInitials.TabIndex = 1;
            this.lblInitials.Text = "Initials:";
            this.lblFirstName.AutoSize = true;
            this.lblFirstName.Font = new global::System.Drawing.Font("Tahoma", 8.25f, global::System.Drawing.FontStyle.Bold, global::System.Drawing.GraphicsUnit.Point, 0);
            this.lblFirstName.Location = new global::System.Drawing.Point(16, 13);
            this.lblFirstName.Name = "lblFirstName";
            this.lblFirstName.Size = new global::System.Drawing.Size(70, 13);
            this.lblFirstName.TabIndex = 0;
            this.lblFirstName.Text = "First Name:";
            this.AcceptButton = this.OK_Button;
            this.AutoScaleDimensions = new global::System.Drawing.SizeF(6f, 13f);
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.Cancel_Button;
            this.ClientSize = new global::System.Drawing.Size(499, 334);
            this.Controls.Add(this.TabControl1);
            this.Controls.Add(this.TableLayoutPanel1);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((global::System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertiesWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dialog1";
            this.TableLayoutPanel1.ResumeLayout(false);
            this.TabControl1.ResumeLayout(false);
            this.TabPage1.ResumeLayout(false);
            this.TabPage1.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Every control is reached through a property over a private field, and each setter is
        /// marked Synchronized. Only OK_Button and Cancel_Button do extra work in their setters.
        /// </summary>
        internal virtual global::System.Windows.Forms.TableLayoutPanel TableLayoutPanel1
        {
            get
            {
                return _TableLayoutPanel1;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _TableLayoutPanel1 = value;
            }
        }
        private global::System.Windows.Forms.TableLayoutPanel _TableLayoutPanel1;

        /// <summary>
        /// Assigning this property, as InitializeComponent does, is what connects OK_Button_Click;
        /// no other code adds that handler.
        /// </summary>
        internal virtual global::System.Windows.Forms.Button OK_Button
        {
            get
            {
                return _OK_Button;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                // A new delegate is built on each set. Removal still works because delegates
                // compare equal by target and method, not by instance.
                System.EventHandler handler = new System.EventHandler(this.OK_Button_Click);
                // Unhooks the old button first, so a replaced button no longer closes this form
                // and the handler is never attached twice.
                if (_OK_Button != null)
                {
                    _OK_Button.Click -= handler;
                }
                _OK_Button = value;
                // Assigning null leaves no button wired to the handler.
                if (_OK_Button != null)
                {
                    _OK_Button.Click += handler;
                }
            }
        }
        private global::System.Windows.Forms.Button _OK_Button;

        internal virtual global::System.Windows.Forms.Button Cancel_Button
        {
            get
            {
                return _Cancel_Button;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                // Same rewiring as OK_Button, but for Cancel_Button_Click.
                System.EventHandler handler = new System.EventHandler(this.Cancel_Button_Click);
                if (_Cancel_Button != null)
                {
                    _Cancel_Button.Click -= handler;
                }
                _Cancel_Button = value;
                if (_Cancel_Button != null)
                {
                    _Cancel_Button.Click += handler;
                }
            }
        }
        private global::System.Windows.Forms.Button _Cancel_Button;

        internal virtual global::System.Windows.Forms.TabControl TabControl1
        {
            get
            {
                return _TabControl1;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _TabControl1 = value;
            }
        }
        private global::System.Windows.Forms.TabControl _TabControl1;

        internal virtual global::System.Windows.Forms.TabPage TabPage1
        {
            get
            {
                return _TabPage1;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _TabPage1 = value;
            }
        }
        private global::System.Windows.Forms.TabPage _TabPage1;

        internal virtual global::System.Windows.Forms.Label lblTelephone
        {
            get
            {
                return _lblTelephone;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblTelephone = value;
            }
        }
        private global::System.Windows.Forms.Label _lblTelephone;

        internal virtual global::System.Windows.Forms.Label lblTitle
        {
            get
            {
                return _lblTitle;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblTitle = value;
            }
        }
        private global::System.Windows.Forms.Label _lblTitle;

        internal virtual global::System.Windows.Forms.Label lblDepartment
        {
            get
            {
                return _lblDepartment;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblDepartment = value;
            }
        }
        private global::System.Windows.Forms.Label _lblDepartment;

        internal virtual global::System.Windows.Forms.Label lblEmail
        {
            get
            {
                return _lblEmail;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblEmail = value;
            }
        }
        private global::System.Windows.Forms.Label _lblEmail;

        internal virtual global::System.Windows.Forms.Label lblAlias
        {
            get
            {
                return _lblAlias;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblAlias = value;
            }
        }
        private global::System.Windows.Forms.Label _lblAlias;

        internal virtual global::System.Windows.Forms.Label lblLastName
        {
            get
            {
                return _lblLastName;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblLastName = value;
            }
        }
        private global::System.Windows.Forms.Label _lblLastName;

        internal virtual global::System.Windows.Forms.Label lblDisplayName
        {
            get
            {
                return _lblDisplayName;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblDisplayName = value;
            }
        }
        private global::System.Windows.Forms.Label _lblDisplayName;

        internal virtual global::System.Windows.Forms.Label lblInitials
        {
            get
            {
                return _lblInitials;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblInitials = value;
            }
        }
        private global::System.Windows.Forms.Label _lblInitials;

        internal virtual global::System.Windows.Forms.Label lblFirstName
        {
            get
            {
                return _lblFirstName;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblFirstName = value;
            }
        }
        private global::System.Windows.Forms.Label _lblFirstName;

        internal virtual global::System.Windows.Forms.GroupBox GroupBox1
        {
            get
            {
                return _GroupBox1;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _GroupBox1 = value;
            }
        }
        private global::System.Windows.Forms.GroupBox _GroupBox1;

        internal virtual global::System.Windows.Forms.Label lblWebpage
        {
            get
            {
                return _lblWebpage;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblWebpage = value;
            }
        }
        private global::System.Windows.Forms.Label _lblWebpage;

        internal virtual global::System.Windows.Forms.TextBox txtInitials
        {
            get
            {
                return _txtInitials;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _txtInitials = value;
            }
        }
        private global::System.Windows.Forms.TextBox _txtInitials;

        internal virtual global::System.Windows.Forms.TextBox txtDepartment
        {
            get
            {
                return _txtDepartment;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _txtDepartment = value;
            }
        }
        private global::System.Windows.Forms.TextBox _txtDepartment;

        internal virtual global::System.Windows.Forms.TextBox txtTitle
        {
            get
            {
                return _txtTitle;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _txtTitle = value;
            }
        }
        private global::System.Windows.Forms.TextBox _txtTitle;

        internal virtual global::System.Windows.Forms.TextBox txtDisplayName
        {
            get
            {
                return _txtDisplayName;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _txtDisplayName = value;
            }
        }
        private global::System.Windows.Forms.TextBox _txtDisplayName;

        internal virtual global::System.Windows.Forms.TextBox txtLastNAme
        {
            get
            {
                return _txtLastNAme;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _txtLastNAme = value;
            }
        }
        private global::System.Windows.Forms.TextBox _txtLastNAme;

        internal virtual global::System.Windows.Forms.TextBox txtFirstName
        {
            get
            {
                return _txtFirstName;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _txtFirstName = value;
            }
        }
        private global::System.Windows.Forms.TextBox _txtFirstName;

        internal virtual global::System.Windows.Forms.TextBox txtWebpage
        {
            get
            {
                return _txtWebpage;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _txtWebpage = value;
            }
        }
        private global::System.Windows.Forms.TextBox _txtWebpage;

        internal virtual global::System.Windows.Forms.TextBox txtTelephone
        {
            get
            {
                return _txtTelephone;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _txtTelephone = value;
            }
        }
        private global::System.Windows.Forms.TextBox _txtTelephone;

        internal virtual global::System.Windows.Forms.TextBox txtAlias
        {
            get
            {
                return _txtAlias;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _txtAlias = value;
            }
        }
        private global::System.Windows.Forms.TextBox _txtAlias;

        internal virtual global::System.Windows.Forms.TextBox txtEmail
        {
            get
            {
                return _txtEmail;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _txtEmail = value;
            }
        }
        private global::System.Windows.Forms.TextBox _txtEmail;

        internal virtual global::System.Windows.Forms.TextBox txtCompany
        {
            get
            {
                return _txtCompany;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _txtCompany = value;
            }
        }
        private global::System.Windows.Forms.TextBox _txtCompany;

        internal virtual global::System.Windows.Forms.Label lblCompany
        {
            get
            {
                return _lblCompany;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _lblCompany = value;
            }
        }
        private global::System.Windows.Forms.Label _lblCompany;

        internal virtual global::System.Windows.Forms.GroupBox GroupBox2
        {
            get
            {
                return _GroupBox2;
            }
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _GroupBox2 = value;
            }
        }
        private global::System.Windows.Forms.GroupBox _GroupBox2;

        /// <summary>
        /// Write-only input read on first activation, before any directory data arrives; it is the
        /// text shown if the lookup finds nothing or fails.
        /// </summary>
        private string _displayName;
        public string DisplayName
        {
            set { _displayName = value; }
        }

        /// <summary>
        /// Write-only input that is both shown in txtEmail and used as the search key. If it is
        /// null, the filter becomes "(mail=)".
        /// </summary>
        private string _eMail;
        public string EMail
        {
            set { _eMail = value; }
        }

        /// <summary>
        /// Set before the lookup starts, so a lookup that throws is not retried on the next
        /// activation.
        /// </summary>
        private bool _loaded;
    }
}
namespace App.CheckNames
{
    partial class RecipientPropertiesDialog
    {
        /// <summary>
        /// On the first activation, fills the fields from the directory entry whose mail address
        /// is EMail.
        /// </summary>
        private void RecipientPropertiesDialog_Activated(object sender, System.EventArgs e)
        {
            // Later activations, such as switching back from another window, return here and keep
            // whatever the first lookup showed.
            if (_loaded)
            {
                return;
            }

            _loaded = true;
            // These two boxes are filled before the search so they show the caller's values even
            // when no entry matches. The email box is never overwritten, because mail is not among
            // the attributes fetched below.
            txtDisplayName.Text = _displayName;
            txtEmail.Text = _eMail;
            try
            {
                DirectoryEntry objRootEntry = null;
                DirectorySearcher objSearcher = null;
                // Escapes backslash, asterisk and parentheses as LDAP hex escapes so the address
                // is matched literally and cannot change the filter. Backslash must be replaced
                // first, or the backslashes added by later replacements would be escaped again.
                // Example: a*b(c) becomes (mail=a\2ab\28c\29).
                string strFilter = "(mail=" + (_eMail ?? "").Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29") + ")";
                // Both helpers return true on success and hand back the opened object through
                // their ref argument. The searcher is only opened if the root entry opened,
                // because && short-circuits. It searches the whole subtree and asks for only the
                // ten attributes read below.
                if (ActivationInfo.OpenDirectoryEntryObject(ActivationInfo.GetDefalutNamingContext(""), string.Empty, string.Empty, AuthenticationTypes.Secure, ref objRootEntry)
                    && ActivationInfo.OpenDirectorySearcher(objRootEntry, SearchScope.Subtree, new string[] { "givenName", "initials", "sn", "displayName", "mailNickname", "title", "department", "company", "telephoneNumber", "wWWHomePage" }, strFilter, ref objSearcher))
                {
                    // FindOne returns only the first match; if several entries share the address,
                    // the rest are ignored.
                    SearchResult objResult = objSearcher.FindOne();
                    // With no match, the form keeps the caller's display name and email, and the
                    // other boxes keep the text set in InitializeComponent.
                    if (objResult != null)
                    {
                        txtFirstName.Text = DirectoryValue(objResult, "givenName");
                        txtInitials.Text = DirectoryValue(objResult, "initials");
                        txtLastNAme.Text = DirectoryValue(objResult, "sn");
                        // Replaces the caller-supplied display name with the directory value,
                        // which is an empty string if the entry has no displayName.
                        txtDisplayName.Text = DirectoryValue(objResult, "displayName");
                        txtAlias.Text = DirectoryValue(objResult, "mailNickname");
                        txtTitle.Text = DirectoryValue(objResult, "title");
                        txtDepartment.Text = DirectoryValue(objResult, "department");
                        txtCompany.Text = DirectoryValue(objResult, "company");
                        txtTelephone.Text = DirectoryValue(objResult, "telephoneNumber");
                        txtWebpage.Text = DirectoryValue(objResult, "wWWHomePage");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening, searching or reading is logged with this class and
                // method name, then shown to the user; the dialog stays open with whatever was
                // filled so far.
                ActivationInfo.WriteToLogFile(ActivationInfo.gstrProductLogFilePath, 0, ex.Message, "RecipientPropertiesDialog", "RecipientPropertiesDialog_Activated");
                MessageBox.Show(ex.Message, ActivationInfo.gstrProductLongName + " - RPD", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Reads one attribute from a search result as text. A multi-valued attribute yields only
        /// its first value, and an attribute with no values yields an empty string, so callers can
        /// assign the result to a text box without a null check.
        /// </summary>
        private static string DirectoryValue(SearchResult objResult, string strProperty)
        {
            // Count is checked first because indexing [0] on an empty value collection would
            // throw.
            return objResult.Properties[strProperty].Count > 0 ? Convert.ToString(objResult.Properties[strProperty][0]) : string.Empty;
        }

        private void OK_Button_Click(object sender, System.EventArgs e)
        {
            // Setting DialogResult before Close makes ShowDialog return OK to the caller.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.Close();
        }

        private void Cancel_Button_Click(object sender, System.EventArgs e)
        {
            // Cancel_Button also has DialogResult set to Cancel in InitializeComponent; this
            // handler sets it again and closes explicitly.
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }

    }
}
