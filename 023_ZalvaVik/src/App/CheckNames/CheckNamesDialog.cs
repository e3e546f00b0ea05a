/*
 * Shows a modal choice between directory matches for one recipient address: either drop the
 * recipient or replace it with one of the matches. The caller sets ToAddressName and
 * SearchResultCollection before showing the form, then reads ISDeleteThisList and UserDisplayName
 * once it closes with DialogResult.OK. Load sets the image list and a "found more than one"
 * caption. The first Activated event fills the tree from the search results, or switches to the
 * "no suggestions" layout when there are none. OK, a node double-click and Properties all act on
 * the node the user has selected.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.DirectoryServices;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace App.CheckNames
{
    [DesignerGenerated()]
    internal class CheckNamesDialog : Form
    {
        // User set properties
        private string _UserDisplayName;
        /// <summary>
        /// Result read by the caller; true means the recipient should be removed, and
        /// UserDisplayName is then empty.
        /// </summary>
        private bool _ISDeleteThisList = false;
        /// <summary>
        /// Guards the one-time tree fill in CheckNamesDialog_Activated; reset to false in Load.
        /// </summary>
        private bool Loaded;
        /// <summary>
        /// Directory matches supplied through the SearchResultCollection property; must be set
        /// before the form is activated, because Activated reads Count without a null check.
        /// </summary>
        private SearchResultCollection Users;
        // Helper variables
        private string ToAddress;
        private string ApplicationName = "CheckNamesDialog";

        /// <summary>
        /// The handlers are attached before InitializeComponent, but that order does not matter:
        /// Load and Activated only fire once the form is shown.
        /// </summary>
        public CheckNamesDialog()
        {
            Activated += CheckNamesDialog_Activated;
            Load += CheckNamesDialog_Load;
            InitializeComponent();
        }

        // Form overrides dispose to clean up the component list.
        [DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The components container owns ImageList1, so disposing it releases the image
                // list along with the form.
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
        // Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;
        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckNamesDialog));
            this.tvwUser = new System.Windows.Forms.TreeView();
            this.Cancel_Button = new System.Windows.Forms.Button();
            this.OK_Button = new System.Windows.Forms.Button();
            this.optChangeTo = new System.Windows.Forms.RadioButton();
            this.optDeleteThisList = new System.Windows.Forms.RadioButton();
            this.Label1 = new System.Windows.Forms.Label();
            this.ImageList1 = new System.Windows.Forms.ImageList(this.components);
            this.DescriptionLabel = new System.Windows.Forms.Label();
            this.PropertiesButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            //tvwUser
            // 
            this.tvwUser.FullRowSelect = true;
            this.tvwUser.HideSelection = false;
            this.tvwUser.ItemHeight = 18;
            this.tvwUser.Location = new System.Drawing.Point(39, 110);
            this.tvwUser.Name = "tvwUser";
            this.tvwUser.ShowLines = false;
            this.tvwUser.ShowPlusMinus = false;
            this.tvwUser.ShowRootLines = false;
            this.tvwUser.Size = new System.Drawing.Size(374, 145);
            this.tvwUser.TabIndex = 4;
            // 
            //Cancel_Button
            // 
            this.Cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel_Button.Location = new System.Drawing.Point(419, 77);
            this.Cancel_Button.Name = "Cancel_Button";
            this.Cancel_Button.Size = new System.Drawing.Size(99, 26);
            this.Cancel_Button.TabIndex = 6;
            this.Cancel_Button.Text = "Cancel";
            // 
            //OK_Button
            // 
            this.OK_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.OK_Button.Location = new System.Drawing.Point(419, 45);
            this.OK_Button.Name = "OK_Button";
            this.OK_Button.Size = new System.Drawing.Size(99, 26);
            this.OK_Button.TabIndex = 5;
            this.OK_Button.Text = "OK";
            // 
            //optChangeTo
            // 
            this.optChangeTo.AutoSize = true;
            this.optChangeTo.Checked = true;
            this.optChangeTo.Location = new System.Drawing.Point(25, 87);
            this.optChangeTo.Name = "optChangeTo";
            this.optChangeTo.Size = new System.Drawing.Size(74, 17);
            this.optChangeTo.TabIndex = 3;
            this.optChangeTo.TabStop = true;
            this.optChangeTo.Text = "Change to";
            this.optChangeTo.UseVisualStyleBackColor = true;
            // 
            //optDeleteThisList
            // 
            this.optDeleteThisList.AutoSize = true;
            this.optDeleteThisList.Location = new System.Drawing.Point(25, 64);
            this.optDeleteThisList.Name = "optDeleteThisList";
            this.optDeleteThisList.Size = new System.Drawing.Size(174, 17);
            this.optDeleteThisList.TabIndex = 2;
            this.optDeleteThisList.Text = "Delete this recipient from the list";
            this.optDeleteThisList.UseVisualStyleBackColor = true;
            // 
            //Label1
            // 
            this.Label1.AutoSize = true;
            this.Label1.Location = new System.Drawing.Point(4, 42);
            this.Label1.Name = "Label1";
            this.Label1.Size = new System.Drawing.Size(82, 13);
            this.Label1.TabIndex = 1;
            this.Label1.Text = "Do you want to:";
            // 
            //ImageList1
            // 
            this.ImageList1.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("ImageList1.ImageStream");
            this.ImageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.ImageList1.Images.SetKeyName(0, "Contact");
            this.ImageList1.Images.SetKeyName(1, "User");
            this.ImageList1.Images.SetKeyName(2, "Group");
            // 
            //DescriptionLabel
            // 
            this.DescriptionLabel.AutoSize = true;
            this.DescriptionLabel.Location = new System.Drawing.Point(4, 15);
            this.DescriptionLabel.Name = "DescriptionLabel";
            this.DescriptionLabel.Size = new System.Drawing.Size(298, 13);
            this.DescriptionLabel.TabIndex = 0;
            this.DescriptionLabel.Text = "Admin Report Kit for Exchange Server Founds more than one ";
            // 
            //PropertiesButton
            // 
            this.PropertiesButton.Image = (System.Drawing.Image)resources.GetObject("PropertiesButton.Image");
            this.PropertiesButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.PropertiesButton.Location = new System.Drawing.Point(419, 110);
            this.PropertiesButton.Name = "PropertiesButton";
            this.PropertiesButton.Size = new System.Drawing.Size(99, 26);
            this.PropertiesButton.TabIndex = 7;
            this.PropertiesButton.Text = "Properties...";
            this.PropertiesButton.UseVisualStyleBackColor = true;
            // 
            //CheckNamesDialog
            // 
            this.AcceptButton = this.OK_Button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.Cancel_Button;
            this.ClientSize = new System.Drawing.Size(522, 267);
            this.Controls.Add(this.tvwUser);
            this.Controls.Add(this.Cancel_Button);
            this.Controls.Add(this.OK_Button);
            this.Controls.Add(this.optChangeTo);
            this.Controls.Add(this.optDeleteThisList);
            this.Controls.Add(this.Label1);
            this.Controls.Add(this.DescriptionLabel);
            this.Controls.Add(this.PropertiesButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CheckNamesDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Check Names";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// Ties the private field to the property, so designer code that assigns tvwUser goes
        /// through the setter that rewires events.
        /// </summary>
        [System.Runtime.CompilerServices.AccessedThroughProperty("tvwUser")]
        private System.Windows.Forms.TreeView _tvwUser;

        internal virtual System.Windows.Forms.TreeView tvwUser
        {
            get
            {
                return _tvwUser;
            }
            // Synchronized locks on the form instance, so two assignments cannot interleave their
            // detach and attach steps.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                // The handler is attached to NodeMouseDoubleClick despite its name, so a
                // double-click on a match confirms it just as OK does, while a single click only
                // selects it.
                System.Windows.Forms.TreeNodeMouseClickEventHandler value_NodeMouseDoubleClick = tvwUser_NodeMouseClick;
                // The handler is detached from the previous tree before the field is replaced;
                // otherwise the old control would keep calling this form.
                if (_tvwUser != null)
                {
                    _tvwUser.NodeMouseDoubleClick -= value_NodeMouseDoubleClick;
                }
                _tvwUser = value;
                if (_tvwUser != null)
                {
                    _tvwUser.NodeMouseDoubleClick += value_NodeMouseDoubleClick;
                }
            }
        }
        [System.Runtime.CompilerServices.AccessedThroughProperty("Cancel_Button")]
        private System.Windows.Forms.Button _Cancel_Button;

        internal virtual System.Windows.Forms.Button Cancel_Button
        {
            get
            {
                return _Cancel_Button;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Cancel_Button = value;
            }
        }
        [System.Runtime.CompilerServices.AccessedThroughProperty("OK_Button")]
        private System.Windows.Forms.Button _OK_Button;

        internal virtual System.Windows.Forms.Button OK_Button
        {
            get
            {
                return _OK_Button;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                // Same rewiring pattern as tvwUser: OK_Button_Click moves with whichever button is
                // assigned here.
                System.EventHandler value_Click = OK_Button_Click;
                if (_OK_Button != null)
                {
                    _OK_Button.Click -= value_Click;
                }
                _OK_Button = value;
                if (_OK_Button != null)
                {
                    _OK_Button.Click += value_Click;
                }
            }
        }
        [System.Runtime.CompilerServices.AccessedThroughProperty("optChangeTo")]
        private System.Windows.Forms.RadioButton _optChangeTo;

        internal virtual System.Windows.Forms.RadioButton optChangeTo
        {
            get
            {
                return _optChangeTo;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _optChangeTo = value;
            }
        }
        [System.Runtime.CompilerServices.AccessedThroughProperty("optDeleteThisList")]
        private System.Windows.Forms.RadioButton _optDeleteThisList;

        internal virtual System.Windows.Forms.RadioButton optDeleteThisList
        {
            get
            {
                return _optDeleteThisList;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _optDeleteThisList = value;
            }
        }
        [System.Runtime.CompilerServices.AccessedThroughProperty("Label1")]
        private System.Windows.Forms.Label _Label1;

        internal virtual System.Windows.Forms.Label Label1
        {
            get
            {
                return _Label1;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _Label1 = value;
            }
        }
        [System.Runtime.CompilerServices.AccessedThroughProperty("ImageList1")]
        private System.Windows.Forms.ImageList _ImageList1;

        internal virtual System.Windows.Forms.ImageList ImageList1
        {
            get
            {
                return _ImageList1;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _ImageList1 = value;
            }
        }
        [System.Runtime.CompilerServices.AccessedThroughProperty("DescriptionLabel")]
        private System.Windows.Forms.Label _DescriptionLabel;

        internal virtual System.Windows.Forms.Label DescriptionLabel
        {
            get
            {
                return _DescriptionLabel;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                _DescriptionLabel = value;
            }
        }
        [System.Runtime.CompilerServices.AccessedThroughProperty("PropertiesButton")]
        private System.Windows.Forms.Button _PropertiesButton;

        internal virtual System.Windows.Forms.Button PropertiesButton
        {
            get
            {
                return _PropertiesButton;
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            set
            {
                // Attaches PropertiesButton_Click to the current button and detaches it from any
                // button assigned earlier.
                System.EventHandler value_Click = PropertiesButton_Click;
                if (_PropertiesButton != null)
                {
                    _PropertiesButton.Click -= value_Click;
                }
                _PropertiesButton = value;
                if (_PropertiesButton != null)
                {
                    _PropertiesButton.Click += value_Click;
                }
            }
        }

        /// <summary>
        /// Write-only; the address text is quoted in DescriptionLabel by both Load and
        /// ShowNoSuggestions.
        /// </summary>
        public string ToAddressName
        {

            set
            {
                ToAddress = value;
            }
        }

        public string UserDisplayName
        {
            get
            {
                return _UserDisplayName;
            }

            set
            {
                _UserDisplayName = value;
            }
        }

        public bool ISDeleteThisList
        {
            get
            {
                return _ISDeleteThisList;
            }

            set
            {
                _ISDeleteThisList = value;
            }
        }

        /// <summary>
        /// Write-only; the results are enumerated only once, on the first activation.
        /// </summary>
        public SearchResultCollection SearchResultCollection
        {
            set
            {
                Users = value;
            }
        }

        private void Cancel_Button_Click(object eventSender, EventArgs eventArgs)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void CheckNamesDialog_Activated(object eventSender, EventArgs eventArgs)
        {
            string Item, key;
            SearchResult Info = null;
            TreeNode tvwNode;
            // Activated fires again whenever the dialog regains focus, for example after the
            // Properties dialog closes; without this flag every return would add a duplicate set
            // of nodes.
            if (!Loaded)
            {
                Loaded = true;

                // With exactly one match, neither branch runs: the tree stays empty and the
                // caption still reads "found more than one".
                if (Users.Count > 1)
                {
                    // Adds each matching directory entry to the tree.
                    foreach (SearchResult i in Users)
                    {
                        Info = i;
                        // Assumes each result carries at least one cn and one mail value. For
                        // example, cn "Sales" with mail value m gives the display text "Sales[m]".
                        key = Info.Properties["cn"][0].ToString() + "[" + Info.Properties["mail"][0].ToString() + "]";
                        // Lower-casing before a binary comparison makes the check
                        // case-insensitive, so "User" and "user" both pick the "User" image. Any
                        // schema class other than user or group falls through to "Contact".
                        if (Operators.CompareString(Info.GetDirectoryEntry().SchemaClassName.ToLower(), "user", false) == 0)
                        {
                            Item = "User";
                        }
                        else if (Operators.CompareString(Info.GetDirectoryEntry().SchemaClassName.ToLower(), "group", false) == 0)
                        {
                            Item = "Group";
                        }
                        else
                        {
                            Item = "Contact";
                        }

                        // The node's Name (its key) is the bare cn, which OK and Properties return
                        // as the display name. The text shows cn with the mail value, and the
                        // image keys match the names set on ImageList1.
                        tvwNode = tvwUser.Nodes.Add(Info.Properties["cn"][0].ToString(), key, Item, Item);
                        // The mail value is kept in Tag so the Properties dialog can show it
                        // without querying the directory again.
                        tvwNode.Tag = Info.Properties["mail"][0].ToString();
                    }

                    // The designer already checks this option; setting it again restores it as the
                    // default whenever matches are listed.
                    optChangeTo.Checked = true;
                }
                else if (Users.Count == 0)
                {
                    // no users
                    ShowNoSuggestions();
                }
            }
        }

        /// <summary>
        /// Puts the form into its no-match state: a placeholder node, the delete option
        /// preselected, and the tree and Properties disabled so nothing can be chosen.
        /// </summary>
        private void ShowNoSuggestions()
        {
            tvwUser.Nodes.Clear();
            tvwUser.Nodes.Add("(No suggestions)");
            optDeleteThisList.Checked = true;
            tvwUser.Enabled = false;
            PropertiesButton.Enabled = false;
            // Chr(34) is the double-quote character. This replaces the caption set in Load, which
            // has already run by the time Activated calls this.
            DescriptionLabel.Text = ActivationInfo.gstrProductLongName + " does not recognize " + Strings.Chr(34) + ToAddress + Strings.Chr(34);
        }

        private void CheckNamesDialog_Load(object eventSender, EventArgs eventArgs)
        {
            // Clearing the flag here makes the first Activated event after this Load populate the
            // tree.
            Loaded = false;
            tvwUser.ImageList = ImageList1;
            DescriptionLabel.Text = ActivationInfo.gstrProductLongName + " found more than one " + Strings.Chr(34) + ToAddress + Strings.Chr(34);
        }

        /// <summary>
        /// Reached either through the OK button or through a node double-click via
        /// tvwUser_NodeMouseClick.
        /// </summary>
        private void OK_Button_Click(object eventSender, EventArgs eventArgs)
        {
            try
            {
                if (optDeleteThisList.Checked)
                {
                    ISDeleteThisList = true;
                    UserDisplayName = string.Empty;
                }
                else
                {
                    ISDeleteThisList = false;
                    // The non-short-circuit & evaluates both operands, which is harmless here
                    // because neither side dereferences SelectedNode.
                    if (tvwUser.Nodes.Count > 0 & tvwUser.SelectedNode is object)
                    {
                        UserDisplayName = tvwUser.SelectedNode.Name;
                    }
                    else
                    {
                        // Change-to is chosen but no node is selected, for example with a single
                        // match or no matches, so the caller gets an empty name and
                        // ISDeleteThisList false.
                        UserDisplayName = string.Empty;
                    }
                }

                // OK_Button's own DialogResult is Cancel, and WinForms applies a button's
                // DialogResult to the form before raising Click; this line replaces that with OK.
                // The double-click path never goes through the button, so only this line sets the
                // result there.
                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                MessageBox.Show(ex.Message, ActivationInfo.gstrProductLongName + " - CND", MessageBoxButtons.OK, MessageBoxIcon.Information);

                ProjectData.ClearProjectError();
            }
        }

        private void PropertiesButton_Click(object eventSender, EventArgs eventArgs)
        {
            try
            {
                // Does nothing when no node is selected, which is always the case with an empty or
                // disabled tree.
                if (tvwUser.SelectedNode is object)
                {
                    var frmEmailProperty = new RecipientPropertiesDialog();

                    // Passes the node's Name (the cn) and its Tag (the mail value stored when the
                    // tree was filled). Conversions.ToString turns a null Tag into an empty
                    // string.
                    frmEmailProperty.DisplayName = tvwUser.SelectedNode.Name;

                    frmEmailProperty.EMail = Conversions.ToString(tvwUser.SelectedNode.Tag);
                    // Blocks until the properties dialog closes; the focus coming back then raises
                    // Activated again, which the Loaded flag ignores.
                    frmEmailProperty.ShowDialog();
                    frmEmailProperty = null;
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                MessageBox.Show(ex.Message, ActivationInfo.gstrProductLongName + " - PBC", MessageBoxButtons.OK, MessageBoxIcon.Information);

                ProjectData.ClearProjectError();
            }
        }

        /// <summary>
        /// Wired to NodeMouseDoubleClick by the tvwUser setter; it passes OK_Button as the sender
        /// so a double-click behaves like confirming with OK.
        /// </summary>
        private void tvwUser_NodeMouseClick(object eventSender, TreeNodeMouseClickEventArgs eventArgs)
        {
            OK_Button_Click(OK_Button, new EventArgs());
        }
    }
}
