/*
 * A modal Windows Forms dialog that lets the user pick one or more directory objects of a given
 * object class, found by an LDAP search. When the dialog is first activated it reads the server's
 * rootDSE to get the default naming context. It then starts a RecipientSearcher on a separate
 * thread, whose ResultFound and SearchCompleted events are marshalled back to the UI thread with
 * Invoke. Results are buffered in _Items and added to the list view in batches. Find Now and Enter
 * narrow the search to a cn prefix, and the Clear button stops a running search. OK copies the
 * selected rows into RecipientObjectsInfo for the caller to read after ShowDialog returns.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using ZalvaVik;

namespace App.CheckNames
{
	[Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    internal class RecipientPickerDialog : Form
    {
        #region " Private Members "
        private System.ComponentModel.IContainer components;

        private ListView _RecipientsListview;
        /// <summary>
        /// Each setter detaches the handler from the old control and attaches it to the new one, so
        /// assigning the control in InitializeComponent is what wires SelectedIndexChanged. The
        /// delegate is built fresh on each call, but delegates with the same target and method
        /// compare equal, so -= removes the earlier one. The Synchronized setter locks on the
        /// dialog instance.
        /// </summary>
        internal virtual ListView RecipientsListview {
            get {
                return _RecipientsListview;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                System.EventHandler SelectedIndexChangedEventHandler = new System.EventHandler(RecipientsListview_SelectedIndexChanged);
                if (_RecipientsListview != null) {
                    _RecipientsListview.SelectedIndexChanged -= SelectedIndexChangedEventHandler;
                }
                _RecipientsListview = value;
                if (_RecipientsListview != null) {
                    _RecipientsListview.SelectedIndexChanged += SelectedIndexChangedEventHandler;
                }
            }
        }

        private ToolStripStatusLabel _ProgressLabel;
        internal virtual ToolStripStatusLabel ProgressLabel {
            get {
                return _ProgressLabel;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                _ProgressLabel = value;
            }
        }

        private Label _lblDescription;
        internal virtual Label lblDescription {
            get {
                return _lblDescription;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                _lblDescription = value;
            }
        }

        private ToolStripStatusLabel _SelectedObjectLabel;
        internal virtual ToolStripStatusLabel SelectedObjectLabel {
            get {
                return _SelectedObjectLabel;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                _SelectedObjectLabel = value;
            }
        }

        private TableLayoutPanel _TableLayoutPanel1;
        internal virtual TableLayoutPanel TableLayoutPanel1 {
            get {
                return _TableLayoutPanel1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                _TableLayoutPanel1 = value;
            }
        }

        private Button _OK_Button;
        /// <summary>
        /// Assigning this property attaches OK_Button_Click, the only place RecipientObjectsInfo is
        /// filled.
        /// </summary>
        internal virtual Button OK_Button {
            get {
                return _OK_Button;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                System.EventHandler OK_ButtonClickEventHandler = new System.EventHandler(OK_Button_Click);
                if (_OK_Button != null) {
                    _OK_Button.Click -= OK_ButtonClickEventHandler;
                }
                _OK_Button = value;
                if (_OK_Button != null) {
                    _OK_Button.Click += OK_ButtonClickEventHandler;
                }
            }
        }

        private Button _Cancel_Button;
        /// <summary>
        /// Click is wired to Cancel_Button_Click, which stops the search before closing; the
        /// designer also gives this button DialogResult.Cancel.
        /// </summary>
        internal virtual Button Cancel_Button {
            get {
                return _Cancel_Button;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                System.EventHandler Cancel_ButtonClickEventHandler = new System.EventHandler(Cancel_Button_Click);
                if (_Cancel_Button != null) {
                    _Cancel_Button.Click -= Cancel_ButtonClickEventHandler;
                }
                _Cancel_Button = value;
                if (_Cancel_Button != null) {
                    _Cancel_Button.Click += Cancel_ButtonClickEventHandler;
                }
            }
        }

        private ToolStripProgressBar _ProgressBar;
        internal virtual ToolStripProgressBar ProgressBar {
            get {
                return _ProgressBar;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                _ProgressBar = value;
            }
        }

        private StatusStrip _StatusStrip1;
        internal virtual StatusStrip StatusStrip1 {
            get {
                return _StatusStrip1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                _StatusStrip1 = value;
            }
        }

        private Panel _DescriptionPanel;
        internal virtual Panel DescriptionPanel {
            get {
                return _DescriptionPanel;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                _DescriptionPanel = value;
            }
        }

        private PictureBox _PictureBox1;
        internal virtual PictureBox PictureBox1 {
            get {
                return _PictureBox1;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                _PictureBox1 = value;
            }
        }

        private ImageList _imgListReports;
        public virtual ImageList imgListReports {
            get {
                return _imgListReports;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                _imgListReports = value;
            }
        }

        /// <summary>
        /// Disposes the designer container, which owns imgListReports, and then always runs the
        /// base disposal, even if the container throws.
        /// </summary>
        [DebuggerNonUserCode()] protected override void Dispose(bool disposing)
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
		/// Builds and lays out every control through the property setters, so the event handlers
		/// above are attached here. Layout is suspended while sizes and children are set and
		/// resumed at the end. The image list is filled from resources, and its key names are what
		/// ResultFound matches through ImageKey.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough()] private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecipientPickerDialog));
			this.RecipientsListview = new System.Windows.Forms.ListView();
			this.ProgressLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.lblDescription = new System.Windows.Forms.Label();
			this.SelectedObjectLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.TableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.OK_Button = new System.Windows.Forms.Button();
			this.Cancel_Button = new System.Windows.Forms.Button();
			this.ProgressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.StatusStrip1 = new System.Windows.Forms.StatusStrip();
			this.DescriptionPanel = new System.Windows.Forms.Panel();
			this.GroupBox1 = new System.Windows.Forms.GroupBox();
			this.ToolStrip1 = new System.Windows.Forms.ToolStrip();
			this.SearchLabel = new System.Windows.Forms.ToolStripLabel();
			this.SearchTextbox = new System.Windows.Forms.ToolStripTextBox();
			this.FindNowButton = new System.Windows.Forms.ToolStripButton();
			this.ClearButton = new System.Windows.Forms.ToolStripButton();
			this.PictureBox1 = new System.Windows.Forms.PictureBox();
			this.imgListReports = new System.Windows.Forms.ImageList(this.components);
			this.NoDataLabel = new System.Windows.Forms.Label();
			this.TableLayoutPanel1.SuspendLayout();
			this.StatusStrip1.SuspendLayout();
			this.DescriptionPanel.SuspendLayout();
			this.ToolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.PictureBox1).BeginInit();
			this.SuspendLayout();
			//
			//RecipientsListview
			//
			this.RecipientsListview.FullRowSelect = true;
			this.RecipientsListview.HideSelection = false;
			this.RecipientsListview.Location = new System.Drawing.Point(4, 82);
			this.RecipientsListview.Name = "RecipientsListview";
			this.RecipientsListview.Size = new System.Drawing.Size(503, 194);
			this.RecipientsListview.TabIndex = 12;
			this.RecipientsListview.UseCompatibleStateImageBehavior = false;
			this.RecipientsListview.View = System.Windows.Forms.View.Details;
			//
			//ProgressLabel
			//
			this.ProgressLabel.AutoSize = false;
			this.ProgressLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.ProgressLabel.Name = "ProgressLabel";
			this.ProgressLabel.Size = new System.Drawing.Size(210, 17);
			this.ProgressLabel.Spring = true;
			this.ProgressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			//
			//lblDescription
			//
			this.lblDescription.BackColor = System.Drawing.Color.Transparent;
			this.lblDescription.Location = new System.Drawing.Point(67, 9);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(426, 32);
			this.lblDescription.TabIndex = 0;
			this.lblDescription.Text = "Select the desired recipient objects for which report has to be generated.";
			//
			//SelectedObjectLabel
			//
			this.SelectedObjectLabel.AutoSize = false;
			this.SelectedObjectLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.SelectedObjectLabel.Name = "SelectedObjectLabel";
			this.SelectedObjectLabel.Size = new System.Drawing.Size(180, 17);
			this.SelectedObjectLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			//
			//TableLayoutPanel1
			//
			this.TableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.TableLayoutPanel1.ColumnCount = 2;
			this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.0f));
			this.TableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.0f));
			this.TableLayoutPanel1.Controls.Add(this.OK_Button, 0, 0);
			this.TableLayoutPanel1.Controls.Add(this.Cancel_Button, 1, 0);
			this.TableLayoutPanel1.Location = new System.Drawing.Point(358, 283);
			this.TableLayoutPanel1.Name = "TableLayoutPanel1";
			this.TableLayoutPanel1.RowCount = 1;
			this.TableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50.0f));
			this.TableLayoutPanel1.Size = new System.Drawing.Size(146, 29);
			this.TableLayoutPanel1.TabIndex = 10;
			//
			//OK_Button
			//
			this.OK_Button.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.OK_Button.Location = new System.Drawing.Point(3, 3);
			this.OK_Button.Name = "OK_Button";
			this.OK_Button.Size = new System.Drawing.Size(67, 23);
			this.OK_Button.TabIndex = 0;
			this.OK_Button.Text = "OK";
			//
			//Cancel_Button
			//
			this.Cancel_Button.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.Cancel_Button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel_Button.Location = new System.Drawing.Point(76, 3);
			this.Cancel_Button.Name = "Cancel_Button";
			this.Cancel_Button.Size = new System.Drawing.Size(67, 23);
			this.Cancel_Button.TabIndex = 1;
			this.Cancel_Button.Text = "Cancel";
			//
			//ProgressBar
			//
			this.ProgressBar.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.ProgressBar.AutoSize = false;
			this.ProgressBar.Name = "ProgressBar";
			this.ProgressBar.Size = new System.Drawing.Size(100, 16);
			this.ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			//
			//StatusStrip1
			//
			this.StatusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.SelectedObjectLabel,
				this.ProgressLabel,
				this.ProgressBar
			});
			this.StatusStrip1.Location = new System.Drawing.Point(0, 315);
			this.StatusStrip1.Name = "StatusStrip1";
			this.StatusStrip1.Size = new System.Drawing.Size(507, 22);
			this.StatusStrip1.SizingGrip = false;
			this.StatusStrip1.TabIndex = 13;
			this.StatusStrip1.Text = "StatusStrip1";
			//
			//DescriptionPanel
			//
			this.DescriptionPanel.BackColor = System.Drawing.SystemColors.Window;
			this.DescriptionPanel.BackgroundImage = ((System.Drawing.Image)resources.GetObject("DescriptionPanel.BackgroundImage"));
			this.DescriptionPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.DescriptionPanel.Controls.Add(this.GroupBox1);
			this.DescriptionPanel.Controls.Add(this.ToolStrip1);
			this.DescriptionPanel.Controls.Add(this.PictureBox1);
			this.DescriptionPanel.Controls.Add(this.lblDescription);
			this.DescriptionPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.DescriptionPanel.Location = new System.Drawing.Point(0, 0);
			this.DescriptionPanel.Name = "DescriptionPanel";
			this.DescriptionPanel.Size = new System.Drawing.Size(507, 76);
			this.DescriptionPanel.TabIndex = 11;
			//
			//GroupBox1
			//
			this.GroupBox1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.GroupBox1.Location = new System.Drawing.Point(0, 49);
			this.GroupBox1.Name = "GroupBox1";
			this.GroupBox1.Size = new System.Drawing.Size(507, 2);
			this.GroupBox1.TabIndex = 3;
			this.GroupBox1.TabStop = false;
			//
			//ToolStrip1
			//
			this.ToolStrip1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ToolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.ToolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.SearchLabel,
				this.SearchTextbox,
				this.FindNowButton,
				this.ClearButton
			});
			this.ToolStrip1.Location = new System.Drawing.Point(0, 51);
			this.ToolStrip1.Name = "ToolStrip1";
			this.ToolStrip1.Size = new System.Drawing.Size(507, 25);
			this.ToolStrip1.TabIndex = 2;
			this.ToolStrip1.Text = "ToolStrip1";
			//
			//SearchLabel
			//
			this.SearchLabel.Name = "SearchLabel";
			this.SearchLabel.Size = new System.Drawing.Size(44, 22);
			this.SearchLabel.Text = "&Search:";
			//
			//SearchTextbox
			//
			this.SearchTextbox.Name = "SearchTextbox";
			this.SearchTextbox.Size = new System.Drawing.Size(100, 25);
			//
			//FindNowButton
			//
			this.FindNowButton.Image = ((System.Drawing.Image)resources.GetObject("FindNowButton.Image"));
			this.FindNowButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.FindNowButton.Name = "FindNowButton";
			this.FindNowButton.Size = new System.Drawing.Size(71, 22);
			this.FindNowButton.Text = "Fi&nd Now";
			//
			//ClearButton
			//
			this.ClearButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.ClearButton.Image = ((System.Drawing.Image)resources.GetObject("ClearButton.Image"));
			this.ClearButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ClearButton.Name = "ClearButton";
			this.ClearButton.Size = new System.Drawing.Size(36, 22);
			this.ClearButton.Text = "Cl&ear";
			//
			//PictureBox1
			//
			this.PictureBox1.Image = ((System.Drawing.Image)resources.GetObject("PictureBox1.Image"));
			this.PictureBox1.Location = new System.Drawing.Point(4, 1);
			this.PictureBox1.Name = "PictureBox1";
			this.PictureBox1.Size = new System.Drawing.Size(59, 47);
			this.PictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.PictureBox1.TabIndex = 1;
			this.PictureBox1.TabStop = false;
			//
			//imgListReports
			//
			this.imgListReports.ImageStream = ((System.Windows.Forms.ImageListStreamer)resources.GetObject("imgListReports.ImageStream"));
			this.imgListReports.TransparentColor = System.Drawing.Color.FromArgb(192, 192, 192);
			this.imgListReports.Images.SetKeyName(0, "SiteConnector");
			this.imgListReports.Images.SetKeyName(1, "Check_CR");
			this.imgListReports.Images.SetKeyName(2, "Uncheck_CR");
			this.imgListReports.Images.SetKeyName(3, "AdminGroup");
			this.imgListReports.Images.SetKeyName(4, "Policies");
			this.imgListReports.Images.SetKeyName(5, "AddressList");
			this.imgListReports.Images.SetKeyName(6, "Contact_old");
			this.imgListReports.Images.SetKeyName(7, "Mailbox-Enabled User_old");
			this.imgListReports.Images.SetKeyName(8, "Mail-Enabled User_old");
			this.imgListReports.Images.SetKeyName(9, "Mail-Enabled Group_old");
			this.imgListReports.Images.SetKeyName(10, "Report");
			this.imgListReports.Images.SetKeyName(11, "CReport1");
			this.imgListReports.Images.SetKeyName(12, "CReport");
			this.imgListReports.Images.SetKeyName(13, "Uncheck");
			this.imgListReports.Images.SetKeyName(14, "Check");
			this.imgListReports.Images.SetKeyName(15, "Favorites");
			this.imgListReports.Images.SetKeyName(16, "InformationStore");
			this.imgListReports.Images.SetKeyName(17, "PublicIS");
			this.imgListReports.Images.SetKeyName(18, "SA");
			this.imgListReports.Images.SetKeyName(19, "MTA");
			this.imgListReports.Images.SetKeyName(20, "Connector");
			this.imgListReports.Images.SetKeyName(21, "Newsfeed");
			this.imgListReports.Images.SetKeyName(22, "Server");
			this.imgListReports.Images.SetKeyName(23, "Site");
			this.imgListReports.Images.SetKeyName(24, "Configuration");
			this.imgListReports.Images.SetKeyName(25, "Mail-Enabled User");
			this.imgListReports.Images.SetKeyName(26, "Mail-Enabled Group");
			this.imgListReports.Images.SetKeyName(27, "Contact");
			this.imgListReports.Images.SetKeyName(28, "Mailbox-Enabled User");
			this.imgListReports.Images.SetKeyName(29, "Public Folder");
			this.imgListReports.Images.SetKeyName(30, "Servers");
			this.imgListReports.Images.SetKeyName(31, "Connections");
			this.imgListReports.Images.SetKeyName(32, "CR");
			this.imgListReports.Images.SetKeyName(33, "DL");
			this.imgListReports.Images.SetKeyName(34, "MB");
			this.imgListReports.Images.SetKeyName(35, "Organization");
			this.imgListReports.Images.SetKeyName(36, "Protocols");
			this.imgListReports.Images.SetKeyName(37, "Recipients");
			//
			//NoDataLabel
			//
			this.NoDataLabel.BackColor = System.Drawing.SystemColors.Window;
			this.NoDataLabel.Location = new System.Drawing.Point(158, 113);
			this.NoDataLabel.Name = "NoDataLabel";
			this.NoDataLabel.Size = new System.Drawing.Size(162, 18);
			this.NoDataLabel.TabIndex = 14;
			this.NoDataLabel.Text = "There are no objects to select.";
			this.NoDataLabel.Visible = false;
			//
			//RecipientPickerDialog
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(507, 337);
			this.Controls.Add(this.DescriptionPanel);
			this.Controls.Add(this.TableLayoutPanel1);
			this.Controls.Add(this.StatusStrip1);
			this.Controls.Add(this.RecipientsListview);
			this.Controls.Add(this.NoDataLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RecipientPickerDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Recipient Picker";
			this.TableLayoutPanel1.ResumeLayout(false);
			this.StatusStrip1.ResumeLayout(false);
			this.StatusStrip1.PerformLayout();
			this.DescriptionPanel.ResumeLayout(false);
			this.DescriptionPanel.PerformLayout();
			this.ToolStrip1.ResumeLayout(false);
			this.ToolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.PictureBox1).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
		#region "WebUI Control"

		private ToolStripLabel _SearchLabel;
		internal virtual ToolStripLabel SearchLabel {
			get {
				return _SearchLabel;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_SearchLabel = value;
			}
		}

		private ToolStripTextBox _SearchTextbox;
		/// <summary>
		/// Wires KeyPress so that Enter in the search box runs the same path as Find Now.
		/// </summary>
		internal virtual ToolStripTextBox SearchTextbox {
			get {
				return _SearchTextbox;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				System.Windows.Forms.KeyPressEventHandler SearchTextbox_KeyPressEventHandler = new System.Windows.Forms.KeyPressEventHandler(SearchTextbox_KeyPress);
				if (_SearchTextbox != null) {
					_SearchTextbox.KeyPress -= SearchTextbox_KeyPressEventHandler;
				}
				_SearchTextbox = value;
				if (_SearchTextbox != null) {
					_SearchTextbox.KeyPress += SearchTextbox_KeyPressEventHandler;
				}
			}
		}

		private ToolStripButton _FindNowButton;
		internal virtual ToolStripButton FindNowButton {
			get {
				return _FindNowButton;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler FindNowButton_ClickEventHandler = new EventHandler(FindNowButton_Click);
				if (_FindNowButton != null) {
					_FindNowButton.Click -= FindNowButton_ClickEventHandler;
				}
				_FindNowButton = value;
				if (_FindNowButton != null) {
					_FindNowButton.Click += FindNowButton_ClickEventHandler;
				}
			}
		}

		private ToolStripButton _ClearButton;
		/// <summary>
		/// The Clear button doubles as a Stop button: EnableDisableControls swaps its text, and
		/// ClearButton_Click branches on that text.
		/// </summary>
		internal virtual ToolStripButton ClearButton {
			get {
				return _ClearButton;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				EventHandler ClearButton_ClickEventHandler = new EventHandler(ClearButton_Click);
				if (_ClearButton != null) {
					_ClearButton.Click -= ClearButton_ClickEventHandler;
				}
				_ClearButton = value;
				if (_ClearButton != null) {
					_ClearButton.Click += ClearButton_ClickEventHandler;
				}
			}
		}

		private ToolStrip _ToolStrip1;
		internal virtual ToolStrip ToolStrip1 {
			get {
				return _ToolStrip1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_ToolStrip1 = value;
			}
		}

		private GroupBox _GroupBox1;
		internal virtual GroupBox GroupBox1 {
			get {
				return _GroupBox1;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_GroupBox1 = value;
			}
		}

		private Label _NoDataLabel;
		internal virtual Label NoDataLabel {
			get {
				return _NoDataLabel;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			set {
				_NoDataLabel = value;
			}
		}

		#endregion
        #region " Enumerate "
        private RecipientSearcher _bkgSearch;
        /// <summary>
        /// The searcher's two events arrive on the search thread, so both handlers forward to the
        /// UI thread. Re-assigning the property moves the subscriptions to the new instance.
        /// </summary>
        private RecipientSearcher bkgSearch {
            get {
                return _bkgSearch;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            set {
                RecipientSearcher.SearchCompletedEventHandler SearchCompleted = new RecipientSearcher.SearchCompletedEventHandler(bkgSearch_SearchCompleted);
                RecipientSearcher.ResultFoundEventHandler ResultFound = new RecipientSearcher.ResultFoundEventHandler(bkgSearch_ResultFound);
                if (_bkgSearch != null) {
                    _bkgSearch.SearchCompleted -= SearchCompleted;
                    _bkgSearch.ResultFound -= ResultFound;
                }

                _bkgSearch = value;
                if (_bkgSearch != null) {
                    _bkgSearch.SearchCompleted += SearchCompleted;
                    _bkgSearch.ResultFound += ResultFound;
                }
            }
        }
        #endregion
        #region " Private Vaiables "
        /// <summary>
        /// Filled only by OK_Button_Click; stays null if the dialog is cancelled or closed before
        /// OK.
        /// </summary>
        private Collection<RecipientSelectionInfo> _RecipientObjectsInfo;
        private string _ServerNameWithPortNo;
        /// <summary>
        /// Ensures the first search runs only on the first Activated event, since Activated fires
        /// every time the dialog regains focus.
        /// </summary>
        private bool IsFormActivated;
        private string _OrganizationName;
        private string _RecipientObjectClassName;
        private string _UserName;
        private string _Password;
        private string _Specification;
        private string _PickerDialogText;
        private string _PickerDialogDesc;
        private string _ADsPath;
        private string _ADsPathFilter;
        /// <summary>
        /// Buffer of results not yet added to the list view; null whenever no batch is pending.
        /// </summary>
        private ListViewItem[] _Items;
        /// <summary>
        /// Thread running the current StartSearch; a new thread is created for every enumeration.
        /// </summary>
        private System.Threading.Thread _SearchThread;
        #endregion
        /// <summary>
        /// The searcher is assigned before InitializeComponent so its event handlers are attached,
        /// and the form events are hooked before any can fire. Only the connection values are
        /// stored here; the search itself starts on first activation.
        /// </summary>
        public RecipientPickerDialog(string strServerNameWithPortNo, string strOrganizationName, string strRecipientObjectClassName, string strUserName, string strPassword, long lngHandle)
        {
            this.FormClosing += RecipientPickerDialog_FormClosing;
            this.Load += RecipientPickerDialog_Load;
            this.Activated += RecipientPickerDialog_Activated;
            this.bkgSearch = new RecipientSearcher();

            this.InitializeComponent();
            this._ServerNameWithPortNo = strServerNameWithPortNo;
            this._OrganizationName = strOrganizationName;
            this._RecipientObjectClassName = strRecipientObjectClassName;
            this._UserName = strUserName;
            this._Password = strPassword;
        }
        /// <summary>
        /// Same setup as the shorter constructor, plus stored text, specification and ADs path
        /// values.
        /// </summary>
        public RecipientPickerDialog(string strServerNameWithPortNo, string strOrganizationName, string strRecipientObjectClassName, string strUserName, string strPassword, string strSpecification, string strPickerDialogText, string strPickerDialogDesc, long lngHandle, string strAdsPath = null, string strAdsPathFilter = null)
        {
            this.FormClosing += RecipientPickerDialog_FormClosing;
            this.Load += RecipientPickerDialog_Load;
            this.Activated += RecipientPickerDialog_Activated;
            this.bkgSearch = new RecipientSearcher();

            this.InitializeComponent();
            this._ServerNameWithPortNo = strServerNameWithPortNo;
            this._OrganizationName = strOrganizationName;
            this._RecipientObjectClassName = strRecipientObjectClassName;
            this._UserName = strUserName;
            this._Password = strPassword;
            this._Specification = strSpecification;
            this._PickerDialogText = strPickerDialogText;
            this._PickerDialogDesc = strPickerDialogDesc;
            this._ADsPath = strAdsPath;
            this._ADsPathFilter = strAdsPathFilter;
        }

        #region " Public Member"
        /// <summary>
        /// After OK, holds one entry per selected row, in the list view's selection order.
        /// </summary>
        public Collection<RecipientSelectionInfo> RecipientObjectsInfo {
            get {
                return _RecipientObjectsInfo;
            }
            set {
                _RecipientObjectsInfo = value;
            }
        }
        #endregion

        #region " Private Procedures "
        /// <summary>
        /// With nothing selected it only shows a message and the dialog stays open. Otherwise a
        /// fresh collection replaces any earlier one. Each row's Text becomes Name and its second
        /// column, the distinguishedName, becomes ObjectPath. DialogResult is set before Close so
        /// ShowDialog returns OK.
        /// </summary>
        private void OK_Button_Click(object e, EventArgs o)
        {
            RecipientSelectionInfo objInfo;
            ListViewItem lvwItm;

            if (RecipientsListview.SelectedItems.Count > 0) {
                _RecipientObjectsInfo = null;
                _RecipientObjectsInfo = new Collection<RecipientSelectionInfo>();
                foreach (ListViewItem lvwItm_loopVariable in RecipientsListview.SelectedItems) {
                    lvwItm = lvwItm_loopVariable;
                    objInfo = new RecipientSelectionInfo();
                    objInfo.Name = lvwItm.Text;
                    objInfo.ObjectPath = lvwItm.SubItems[1].Text;
                    _RecipientObjectsInfo.Add(objInfo);
                    objInfo = null;
                }
                this.DialogResult = DialogResult.OK;
                StopSearch();
                this.Close();
            } else {
                MessageBox.Show("Select atleast one object to proceed", "Recipient Picker", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Raises the stop flag first, so the search thread can see it before the form closes.
        /// </summary>
        private void Cancel_Button_Click(object e, EventArgs o)
        {
            StopSearch();
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Runs the unfiltered enumeration once, after the form is shown, so the progress bar and
        /// list are on screen while the search runs.
        /// </summary>
        private void RecipientPickerDialog_Activated(object sender, EventArgs e)
        {
            if (IsFormActivated == false) {
                IsFormActivated = true;
                this.ProgressBar.Visible = true;
                EnumerateRecipients(string.Empty);
            }
        }

        /// <summary>
        /// Called from Load, before the first search, so the columns exist when results arrive.
        /// Clearing Columns lets it be called again without duplicating them. The SmallImageList
        /// lets ResultFound pick an icon by the object class name used as ImageKey.
        /// </summary>
        private void SetupRecipientListView()
        {
            ListView lvwRecipients = this.RecipientsListview;
            lvwRecipients.Items.Clear();
            lvwRecipients.Columns.Clear();
            lvwRecipients.View = View.Details;
            lvwRecipients.LabelEdit = false;
            lvwRecipients.HideSelection = false;
            lvwRecipients.FullRowSelect = true;
            lvwRecipients.MultiSelect = true;
            lvwRecipients.SmallImageList = this.imgListReports;
            lvwRecipients.Columns.Add("", "Name", 150);
            lvwRecipients.Columns.Add("", "Organizational Unit", 200);
            lvwRecipients = null;
        }

        /// <summary>
        /// Builds the LDAP filter, resolves the search root and starts a background search. An
        /// empty string means all objects of the class. Any exception is logged and shown, not
        /// rethrown. If the rootDSE bind fails or the naming context is empty, no search starts and
        /// the controls are left as they were.
        /// </summary>
        private void EnumerateRecipients(string strFilterExpression)
        {
                System.DirectoryServices.DirectoryEntry objDEntry;
                string strADPath;
                string strDefaultNamingContext;
                string strFilter = string.Empty;
                strADPath = string.Empty;
                strDefaultNamingContext = string.Empty;
                objDEntry = null;

                try {
                    if (string.IsNullOrEmpty(_RecipientObjectClassName)) {
                        MessageBox.Show("ReceipientObjectClassName can not be Empty", ActivationInfo.gstrProductLongName + " - ER", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return;
                    }

                    // The extra expression is inserted just before the filter's last character.
                    // For a filter ending in a closing parenthesis, such as (&(x)), adding
                    // (cn=ab*) gives (&(x)(cn=ab*)), so both terms are ANDed.
                    strFilter = ActivationInfo.GetLDAPFilterString(_RecipientObjectClassName);
                    if (!string.IsNullOrEmpty(strFilterExpression)) {
                        strFilter = strFilter.Insert(strFilter.Length - 1, strFilterExpression);
                    }

                    if (!string.IsNullOrEmpty(strFilter)) {
                        // The search root is first taken from rootDSE's defaultNamingContext. The
                        // search then binds to that naming context on the same server and port.
                        strADPath = "LDAP://" + _ServerNameWithPortNo + "/rootDSE";

                        if (ActivationInfo.OpenDirectoryEntryObject(strADPath, _UserName, _Password, System.DirectoryServices.AuthenticationTypes.Secure, ref objDEntry)) {
                            strDefaultNamingContext = objDEntry.Properties["defaultNamingContext"][0].ToString();
                            if (!string.IsNullOrEmpty(strDefaultNamingContext)) {
                                strADPath = "LDAP://" + _ServerNameWithPortNo + "/" + strDefaultNamingContext;

                                objDEntry.Close();
                                objDEntry = null;

                                RecipientSearcher with_2 = this.bkgSearch;
                                with_2.RootPath = strADPath;
                                with_2.FilterString = strFilter;

                                // Explicit credentials are passed to the searcher only when a user
                                // name was given; otherwise its own defaults apply.
                                if (!string.IsNullOrEmpty(this._UserName)) {
                                    with_2.UserID = this._UserName;
                                    with_2.Password = this._Password;
                                    with_2.IntegratedAuthentication = true;
                                }

                                // Old results and the selection count are cleared before the new
                                // search, so the two searches never mix in the list.
                                this.RecipientsListview.Items.Clear();
                                this.SelectedObjectLabel.Text = string.Empty;
                                with_2.PageSize = 1000;
                                with_2.PropertiesToLoad = new string[] {
                                    "distinguishedName",
                                    "name",
                                    "cn",
                                    "ADsPath"
                                };

                                // The stop flag is raised for any previous search on this shared
                                // searcher and then cleared, so the new thread does not see it and
                                // quit at once.
                                EnableDisableControls(false);
                                StopSearch();
                                this.bkgSearch.ISThreadStoped = false;
                                this._SearchThread = new System.Threading.Thread(with_2.StartSearch);
                                this._SearchThread.Start();
                            }
                        }
                    }
                } catch (Exception ex) {
                    Microsoft.VisualBasic.CompilerServices.ProjectData.SetProjectError(ex);
                    ActivationInfo.WriteToLogFile(ActivationInfo.gstrProductLogFilePath, Microsoft.VisualBasic.Information.Err().Number, ex.Message, "RecipientPickerDialog", "EnumerateRecipients");
                    MessageBox.Show(ex.Message, ActivationInfo.gstrProductLongName + " - ER", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    Microsoft.VisualBasic.CompilerServices.ProjectData.ClearProjectError();
                } finally {
                }
        }

        /// <summary>
        /// Passing false enters the running state: search input is locked, Clear turns into Stop,
        /// and the progress bar shows. Passing true reverses this but leaves ProgressLabel text as
        /// it was.
        /// </summary>
        private void EnableDisableControls(bool blnValue)
        {
            SearchTextbox.Enabled = blnValue;
            FindNowButton.Enabled = blnValue;
            if (!blnValue) {
                ClearButton.Text = "Stop";
                ProgressLabel.Text = "Enumerating...";
                ProgressBar.Visible = true;
            } else {
                ClearButton.Text = "Clear";
                ProgressBar.Visible = false;
            }
        }

        /// <summary>
        /// Runs on the search thread. Results without both cn and distinguishedName are skipped. If
        /// the first cn value is empty the name falls back to the name attribute. Invoke blocks
        /// until the UI thread has buffered the row.
        /// </summary>
        private void bkgSearch_ResultFound(System.DirectoryServices.SearchResult objResult)
        {
            var lvwItm = new ListViewItem();
            string strObjName = string.Empty;
            string strObjPath = string.Empty;

            if (objResult.Properties.Contains("cn") & objResult.Properties.Contains("distinguishedName")) {
                if (!string.IsNullOrEmpty(objResult.Properties["cn"][0].ToString())) {
                    strObjName = objResult.Properties["cn"][0].ToString();
                } else {
                    strObjName = objResult.Properties["name"][0].ToString();
                }

                strObjPath = objResult.Properties["distinguishedName"][0].ToString();

                Invoke(new AddRecipientHandler(this.ResultFound), strObjName, strObjPath);
            }
        }

        /// <summary>
        /// Grows _Items by one on each call and flushes it to the list view when its upper bound
        /// reaches 299, that is every 300 results, updating the count label. For example, the 300th
        /// result adds 300 rows and shows "300 object(s) found." Any remainder under 300 is flushed
        /// by SearchCompleted. The first branch starts a new one-element batch and never flushes.
        /// </summary>
        private void ResultFound(string ObjectName, string ObjectPath)
        {
            ListViewItem lvwItm = new ListViewItem();

            if (this._Items == null) {
                this._Items = (ListViewItem[])Microsoft.VisualBasic.CompilerServices.Utils.CopyArray((Array)_Items, new ListViewItem[1]);
                lvwItm.Text = ObjectName;
                // The object class name is the key into imgListReports, so the icon depends on a
                // matching key name.
                lvwItm.ImageKey = _RecipientObjectClassName;
                lvwItm.SubItems.Add(ObjectPath);
                this._Items[this._Items.GetUpperBound(0)] = lvwItm;
            } else {
                this._Items = (ListViewItem[])Microsoft.VisualBasic.CompilerServices.Utils.CopyArray((Array)_Items, new ListViewItem[this._Items.GetUpperBound(0) + 1 + 1]);
                lvwItm.Text = ObjectName;
                lvwItm.ImageKey = _RecipientObjectClassName;
                lvwItm.SubItems.Add(ObjectPath);
                this._Items[this._Items.GetUpperBound(0)] = lvwItm;

                if (this._Items.GetUpperBound(0) >= 299) {
                    this.RecipientsListview.Items.AddRange(this._Items);
                    this.ProgressLabel.Text = Microsoft.VisualBasic.CompilerServices.Conversions.ToString(this.RecipientsListview.Items.Count) + " object(s) found.";
                    this._Items = null;
                }
            }
            lvwItm = null;
        }

        /// <summary>
        /// Runs on the UI thread, from the searcher's event or from Stop. It flushes the last
        /// partial batch. With no rows it shows NoDataLabel over the list. Otherwise it selects the
        /// first row, which fires SelectedIndexChanged and so updates the count label and enables
        /// OK.
        /// </summary>
        private void SearchCompleted()
        {
            this.ProgressBar.Visible = false;
            if (this._Items != null) {
                this.RecipientsListview.Items.AddRange(this._Items);
                this.ProgressLabel.Text = Microsoft.VisualBasic.CompilerServices.Conversions.ToString(this.RecipientsListview.Items.Count) + " object(s) found.";
                this._Items = null;
            }
            if (this.RecipientsListview.Items.Count == 0) {
                NoDataLabel.Visible = true;
                NoDataLabel.BringToFront();
                this.ProgressLabel.Text = string.Empty;
            } else {
                RecipientsListview.Items[0].Selected = true;
                NoDataLabel.Visible = false;
                NoDataLabel.SendToBack();
            }
            this.EnableDisableControls(true);
        }

        /// <summary>
        /// Every way of closing the dialog raises the stop flag, including the title-bar close.
        /// </summary>
        private void RecipientPickerDialog_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            this.StopSearch();
        }

        private void RecipientPickerDialog_Load(object sender, EventArgs e)
        {
            this.SetupRecipientListView();
        }

        /// <summary>
        /// OK is enabled only while at least one row is selected.
        /// </summary>
        private void RecipientsListview_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SelectedObjectLabel.Text = Microsoft.VisualBasic.CompilerServices.Conversions.ToString(this.RecipientsListview.SelectedItems.Count) + " object(s) selected.";
            this.OK_Button.Enabled = RecipientsListview.SelectedItems.Count > 0;
        }

        /// <summary>
        /// The searcher raises this on its own thread; Invoke runs SearchCompleted on the UI thread
        /// before returning.
        /// </summary>
        private void bkgSearch_SearchCompleted()
        {
            this.Invoke(new SearchCompletedHandler(this.SearchCompleted));
        }

        #endregion

        #region " WebUI Control private "
        /// <summary>
        /// Used with Invoke to carry a found object's name and distinguishedName to the UI thread.
        /// </summary>
        private delegate void AddRecipientHandler(string ObjectName, string ObjectPath);
        private delegate void SearchCompletedHandler();


        /// <summary>
        /// An empty search box runs the full enumeration. Otherwise it becomes a prefix match on
        /// cn, for example "ab " gives (cn=ab*). The empty check is done before Trim, so text of
        /// only spaces still gives (cn=*).
        /// </summary>
        private void FindNowButton_Click(object e, EventArgs o)
        {
            string strFilterExpression = string.Empty;

            this.StopSearch();

            NoDataLabel.Visible = false;

            if (!string.IsNullOrEmpty(SearchTextbox.Text)) {
                strFilterExpression = "(cn=" + EscapeLdapFilterValue(SearchTextbox.Text.Trim()) + "*)";
                ProgressBar.Visible = true;
            }

            EnumerateRecipients(strFilterExpression);
        }

        /// <summary>
        /// Replaces backslash first so the backslashes added by later replacements are not escaped
        /// again. For example, a(b becomes a\28b; if backslash were replaced last, it would become
        /// a\5c28b.
        /// </summary>
        private static string EscapeLdapFilterValue(string strValue)
        {
            return strValue.Replace("\\", "\\5c").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        /// <summary>
        /// Key code 13 is Enter; pressing it runs Find Now.
        /// </summary>
        private void SearchTextbox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == 13) {
                this.FindNowButton_Click(FindNowButton, new System.EventArgs());
            }
        }

        /// <summary>
        /// In Stop mode it raises the stop flag and shows whatever has been found so far through
        /// SearchCompleted. In Clear mode it empties the search box and reruns the unfiltered
        /// search.
        /// </summary>
        private void ClearButton_Click(object e, EventArgs o)
        {
            if (ClearButton.Text.ToLower() == "Stop".ToLower()) {
                this.StopSearch();
                this.SearchCompleted();
                this.EnableDisableControls(true);
            } else {
                SearchTextbox.Clear();
                this.FindNowButton_Click(FindNowButton, new System.EventArgs());
            }
        }

        /// <summary>
        /// Only sets the searcher's flag; it does not wait for the search thread to end.
        /// </summary>
        private void StopSearch()
        {
            this.bkgSearch.ISThreadStoped = true;
        }
        #endregion
    }
}
