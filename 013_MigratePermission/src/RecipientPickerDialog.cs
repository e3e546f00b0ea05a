/*
 * A Windows Forms dialog that lists Exchange mailboxes and hands back the ones the user selects.
 * On load it disables search and starts a background worker. The worker opens a remote PowerShell
 * runspace over WS-Management with ServerName, UserName and Password, runs Get-Mailbox, and adds
 * one list row per mailbox by invoking onto the UI thread. When the worker finishes,
 * CompletedEnumeration updates the status strip and re-enables search. After OK,
 * Recipientcollection holds the selected rows keyed by email address.
 */
namespace MigratePermission
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.DirectoryServices;
    using System.Management.Automation;
    using System.Management.Automation.Runspaces;
    using System.Security;
    using System.Windows.Forms;
    using Pelvera.Office.Application.Logging;

    public class RecipientPickerDialog : Form
    {
        /// <summary>
        /// ServerName, UserName and Password are read by EnumerateRecipients when the form loads,
        /// so they must be set before the dialog is shown.
        /// </summary>
        public string ServerName;
        public string Password;
        public string UserName;
        public string ExchVersion;
        /// <summary>
        /// Holds the last row built by the worker. CompletedEnumeration treats non-null as the sign
        /// that rows were added since the last completion, and then resets it.
        /// </summary>
        private ListViewItem rowData;
        /// <summary>
        /// Filled only by the OK button. Each key is a primary SMTP address, and each value holds
        /// display name, distinguished name, alias and identity, in that order.
        /// </summary>
        public Dictionary<string, string[]> Recipientcollection;
        /// <summary>
        /// A value of 0 titles the form "Mailbox Picker" and 1 titles it "User Picker"; any other
        /// value keeps the designer title.
        /// </summary>
        public short Reports;
        private IContainer components;
        internal Panel DescriptionPanel;
        internal GroupBox GroupBox1;
        internal PictureBox PictureBox1;
        internal Label lblDescription;
        internal TableLayoutPanel TableLayoutPanel1;
        internal Button btnOK;
        internal Button Cancel_Button;
        internal ListView lvwRecipients;
        internal Label errorLabel;
        private ColumnHeader DisplayNameColumn;
        private ColumnHeader EmailAddressColumn;
        internal StatusStrip StatusStrip1;
        internal ToolStripStatusLabel selectedObjectLabel;
        internal ToolStripStatusLabel progressLabel;
        internal ToolStripProgressBar ProgressBar;
        private BackgroundWorker ListObjectbackgroundWorker;
        internal ToolStrip ToolStrip1;
        internal ToolStripLabel SearchLabel;
        internal ToolStripTextBox SearchTextbox;
        internal ToolStripButton ClearButton;
        public ImageList imgListReports;
        internal PictureBox pictureBox2;
        internal PictureBox pictureBox3;
        internal ToolStripButton FindNowButton;

        /// <summary>
        /// Points to the runspace made by the latest enumeration, which is closed and disposed in
        /// that method's finally block.
        /// </summary>
        public Runspace runspaceopen
        {
            get;
            set;
        }

        /// <summary>
        /// Runs on a worker thread, so every UI change inside EnumerateRecipients has to be
        /// marshalled with Invoke.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            this.EnumerateRecipients();
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Raised once EnumerateRecipients returns, whether it finished, was cancelled or caught an
        /// error.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.CompletedEnumeration();
        }

        /// <summary>
        /// Passing true enables search and labels the button "Clear". Passing false disables
        /// search, relabels it "Stop" and shows the progress bar; ClearButton_Click reads that
        /// label to choose between clearing and cancelling.
        /// </summary>
        private void DisableButton(bool value)
        {
            this.SearchTextbox.Enabled = value;
            this.FindNowButton.Enabled = value;
            if (!value)
            {
                this.ClearButton.Text = "Stop";
                this.progressLabel.Text = "Enumerating...";
                this.ProgressBar.Visible = true;
            }
            else
            {
                this.ClearButton.Text = "Clear";
                this.ProgressBar.Visible = false;
            }
        }

        private void EnumerateRecipients()
        {
            // Starts at 1 so that after the first row the label reads "1 mailbox(s).".
            int ObjCount = 1;
            this.VarifiedObjectLabel();
            SecureString PasswordInSecureString = new SecureString();
            foreach (char ch in this.Password)
            {
                PasswordInSecureString.AppendChar(ch);
            }
            Runspace runspace = null;
            PSCredential credential = new PSCredential(this.UserName, PasswordInSecureString);
            runspace = RunspaceFactory.CreateRunspace(new WSManConnectionInfo(new Uri("http://" + this.ServerName + "/powershell?serializationLevel=Full"), "http://schemas.microsoft.com/powershell/Microsoft.Exchange", credential));
            this.runspaceopen = runspace;
            PowerShell ps = PowerShell.Create();
            Command g_Mailbox = new Command("Get-Mailbox");
            // An unlimited result size returns every mailbox rather than the cmdlet's default cap.
            g_Mailbox.Parameters.Add("-ResultSize", "unlimited");
            Pipeline pipeLine = null;
            pipeLine = runspace.CreatePipeline();
            pipeLine.Commands.Add(g_Mailbox);
            try
            {
                runspace.Open();
                // Invoke gathers all results before the loop starts. Cancellation therefore stops
                // only the adding of rows, not the query, and a property whose value is null
                // throws here, which the catch logs and shows.
                foreach (PSObject result in pipeLine.Invoke())
                {
                    if ((!this.ListObjectbackgroundWorker.CancellationPending) && (result.Properties["DisplayName"].Value.ToString() != "Discovery Search Mailbox"))
                    {
                        // The sub-item order (SMTP address, distinguished name, alias, identity)
                        // is the set of indexes OK_Button_Click reads back; only the first two
                        // values appear as columns.
                        this.rowData = new ListViewItem(result.Properties["DisplayName"].Value.ToString());
                        this.rowData.SubItems.Add(result.Properties["primarysmtpaddress"].Value.ToString());
                        this.rowData.SubItems.Add(result.Properties["DistinguishedName"].Value.ToString());
                        this.rowData.SubItems.Add(result.Properties["Alias"].Value.ToString());
                        this.rowData.SubItems.Add(result.Properties["Identity"].Value.ToString());
                        // Invoke blocks until the UI thread has added the row, so rowData is not
                        // overwritten before it is used.
                        if (base.InvokeRequired)
                        {
                            base.Invoke(new MethodInvoker(delegate {
                                this.lvwRecipients.Items.Add(this.rowData);
                                this.progressLabel.Text = ObjCount + " mailbox(s).";
                            }));
                        }
                        else
                        {
                            this.lvwRecipients.Items.Add(this.rowData);
                            this.progressLabel.Text = ObjCount + " mailbox(s).";
                        }
                        ObjCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.LogClass, "EnumerateRecipients", ex.Message);
                // The message replaces the "no objects" text; CompletedEnumeration then shows it
                // only if the list is empty.
                base.Invoke(new MethodInvoker(delegate {
                    this.errorLabel.Text = ex.Message;
                }));
            }
            finally
            {
                // Cleanup errors are logged and swallowed, so the worker still completes and
                // RunWorkerCompleted fires.
                try
                {
                    if (runspace != null)
                    {
                        runspace.Close();
                        runspace.Dispose();
                        runspace = null;
                    }
                    ps.Dispose();
                    ps = null;
                    credential = null;
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(this.LogClass, "EnumerateRecipients", ex.Message);
                }
            }
        }

        private void lvwRecipients_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.selectedObjectLabel.Text = this.lvwRecipients.SelectedItems.Count + " mailbox(s) selected.";
            // OK stays enabled only while at least one row is selected.
            this.btnOK.Enabled = this.lvwRecipients.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Returns true once a DirectoryEntry has been constructed. A null or empty path returns
        /// false and leaves objDirEntry unchanged. An empty account uses the plain constructor,
        /// while a null account goes to the credentialed overload. Building a DirectoryEntry does
        /// not contact the directory, so true does not prove the bind works.
        /// </summary>
        private bool OpenDirectoryEntryObject(string BindingPath, string BindingAccount, string BindingAuthPwd, AuthenticationTypes bindingAuthentication, ref DirectoryEntry objDirEntry)
        {
            bool blnRetFlag = false;
            try
            {
                if (!string.IsNullOrEmpty(BindingPath))
                {
                    if (BindingAccount == "")
                    {
                        objDirEntry = new DirectoryEntry(BindingPath);
                    }
                    else
                    {
                        objDirEntry = new DirectoryEntry(BindingPath, BindingAccount, BindingAuthPwd, bindingAuthentication);
                    }
                    blnRetFlag = true;
                }
            }
            catch (Exception)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(this.LogClass, "OpenDirectoryEntryObject  Binding to the object path '" + BindingPath + "' using credential '" + BindingAccount + "'", new object[0]);
                blnRetFlag = false;
            }
            return blnRetFlag;
        }

        /// <summary>
        /// The title is set only through Invoke from another thread; called on the UI thread, the
        /// form keeps its current title.
        /// </summary>
        private void VarifiedObjectLabel()
        {
            if (this.Reports == 0)
            {
                if (base.InvokeRequired)
                {
                    base.Invoke(new MethodInvoker(delegate {
                        base.Text = "Mailbox Picker";
                    }));
                }
            }
            else if ((this.Reports == 1) && base.InvokeRequired)
            {
                base.Invoke(new MethodInvoker(delegate {
                    base.Text = "User Picker";
                }));
            }
        }

        /// <summary>
        /// Highlights the first item whose text or sub-item text begins with the search text,
        /// ignoring case, and scrolls to it. It then runs CompletedEnumeration, which hides the
        /// progress bar and re-enables search.
        /// </summary>
        private void btnFind_Click(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            this.errorLabel.Visible = false;
            if (!string.IsNullOrEmpty(this.SearchTextbox.Text))
            {
                this.ProgressBar.Visible = true;
                ListViewItem item = this.lvwRecipients.FindItemWithText(this.SearchTextbox.Text, true, 0);
                if (item != null)
                {
                    item.BackColor = System.Drawing.Color.Blue;
                    this.lvwRecipients.TopItem = item;
                }
                this.CompletedEnumeration();
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Runs on the UI thread. With 12 rows the status reads "12 mailbox(s) found." and the
        /// first row is selected. With none, errorLabel is brought forward and the progress text is
        /// cleared. If no row was added since the last call, the previous progress text stays.
        /// </summary>
        private void CompletedEnumeration()
        {
            this.ProgressBar.Visible = false;
            if (this.rowData != null)
            {
                this.progressLabel.Text = this.lvwRecipients.Items.Count + " mailbox(s) found.";
                this.rowData = null;
            }
            if (this.lvwRecipients.Items.Count == 0)
            {
                this.errorLabel.Visible = true;
                this.errorLabel.BringToFront();
                this.progressLabel.Text = string.Empty;
            }
            else
            {
                // Selecting the first row raises SelectedIndexChanged, which refreshes the
                // selection count label.
                this.lvwRecipients.Items[0].Selected = true;
                this.errorLabel.Visible = false;
                this.errorLabel.SendToBack();
                this.btnOK.Enabled = true;
            }
            this.DisableButton(true);
        }

        private void ClearButton_Click(object sender, EventArgs e)
        {
            // While enumerating, the button reads "Stop", so its text doubles as the busy flag.
            if (this.ClearButton.Text.ToLower() != "Stop".ToLower())
            {
                this.SearchTextbox.Clear();
                foreach (ListViewItem item in this.lvwRecipients.Items)
                {
                    try
                    {
                        item.BackColor = System.Drawing.Color.Transparent;
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerDialog", "ClearButton_Click", ex.Message);
                    }
                }
            }
            else
            {
                // CancelAsync only sets CancellationPending, so the worker keeps going until the
                // query returns. RunWorkerCompleted later calls CompletedEnumeration a second
                // time.
                this.cancelObjectComparison();
                this.CompletedEnumeration();
                this.DisableButton(true);
            }
        }

        private void cancelObjectComparison()
        {
            try
            {
                // This works because the worker is created with WorkerSupportsCancellation set to
                // true.
                this.ListObjectbackgroundWorker.CancelAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds Recipientcollection from the current selection. Two selected rows with the same
        /// SMTP address make Dictionary.Add throw ArgumentException before the form closes.
        /// </summary>
        private void OK_Button_Click(object sender, EventArgs e)
        {
            this.Recipientcollection = new Dictionary<string, string[]>();
            if (this.lvwRecipients.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in this.lvwRecipients.SelectedItems)
                {
                    this.Recipientcollection.Add(item.SubItems[1].Text, new string[] { item.Text, item.SubItems[2].Text, item.SubItems[3].Text, item.SubItems[4].Text });
                }
            }
            this.cancelObjectComparison();
            base.Close();
        }

        /// <summary>
        /// Closing comes from Cancel_Button's DialogResult, so Recipientcollection keeps whatever
        /// value it had before.
        /// </summary>
        private void Cancel_Button_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clears all highlights, then marks in light blue every row whose display name or email
        /// contains the trimmed search text, ignoring case. For example, "ann" matches "Joanne" and
        /// "ann@site". An empty search clears the highlights and still shows "No object found".
        /// </summary>
        private void FindNowButton_Click(object sender, EventArgs e)
        {
            try
            {
                List<ListViewItem> rowsToSelect = new List<ListViewItem>();
                string textToSearch = this.SearchTextbox.Text.Trim().ToLower();
                foreach (ListViewItem itemToSearch in this.lvwRecipients.Items)
                {
                    try
                    {
                        itemToSearch.BackColor = System.Drawing.Color.Transparent;
                        if (textToSearch != "")
                        {
                            if (itemToSearch.Text.ToLower().Contains(textToSearch))
                            {
                                rowsToSelect.Add(itemToSearch);
                            }
                            else if (itemToSearch.SubItems[1].Text.ToLower().Contains(textToSearch))
                            {
                                rowsToSelect.Add(itemToSearch);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerDialog", "btnFind_Click", ex.Message);
                    }
                }
                if (textToSearch != "")
                {
                    foreach (ListViewItem scan in rowsToSelect)
                    {
                        try
                        {
                            scan.BackColor = System.Drawing.Color.LightBlue;
                        }
                        catch (Exception exp)
                        {
                            ErrorLog.ActiveErrorLogWriter.WriteToLog("RecipientpickerDialog", "btnFind_Click", exp.Message);
                        }
                    }
                }
                if (rowsToSelect.Count == 0)
                {
                    MessageBox.Show("No object found", "Find", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog("recipientpickerDialog", "btnFind_Click", ex.Message);
            }
        }

        /// <summary>
        /// Search remains disabled until CompletedEnumeration calls DisableButton(true) once the
        /// worker ends.
        /// </summary>
        private void RecipientPickerDialog_Load(object sender, EventArgs e)
        {
            this.ProgressBar.Style = ProgressBarStyle.Marquee;
            this.selectedObjectLabel.Text = string.Empty;
            this.btnOK.Enabled = false;
            this.DisableButton(false);
            this.ListObjectbackgroundWorker.RunWorkerAsync();
        }

        public RecipientPickerDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Serves as the class name passed to the error log.
        /// </summary>
        private string LogClass { get; set; } = "RecipientPickerDialog";

        /// <summary>
        /// components owns the image list, so disposing it releases that list along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, lays them out and wires the handlers. The worker is set to support
        /// cancellation and progress, and only display name and email get list columns.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(RecipientPickerDialog));
            this.DescriptionPanel = new Panel();
            this.pictureBox3 = new PictureBox();
            this.pictureBox2 = new PictureBox();
            this.GroupBox1 = new GroupBox();
            this.ToolStrip1 = new ToolStrip();
            this.SearchLabel = new ToolStripLabel();
            this.SearchTextbox = new ToolStripTextBox();
            this.FindNowButton = new ToolStripButton();
            this.ClearButton = new ToolStripButton();
            this.PictureBox1 = new PictureBox();
            this.lblDescription = new Label();
            this.TableLayoutPanel1 = new TableLayoutPanel();
            this.btnOK = new Button();
            this.Cancel_Button = new Button();
            this.lvwRecipients = new ListView();
            this.DisplayNameColumn = new ColumnHeader();
            this.EmailAddressColumn = new ColumnHeader();
            this.errorLabel = new Label();
            this.StatusStrip1 = new StatusStrip();
            this.selectedObjectLabel = new ToolStripStatusLabel();
            this.progressLabel = new ToolStripStatusLabel();
            this.ProgressBar = new ToolStripProgressBar();
            this.ListObjectbackgroundWorker = new BackgroundWorker();
            this.imgListReports = new ImageList(this.components);
            this.DescriptionPanel.SuspendLayout();
            ((ISupportInitialize)this.pictureBox3).BeginInit();
            ((ISupportInitialize)this.pictureBox2).BeginInit();
            this.ToolStrip1.SuspendLayout();
            ((ISupportInitialize)this.PictureBox1).BeginInit();
            this.TableLayoutPanel1.SuspendLayout();
            this.StatusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // DescriptionPanel
            // 
            this.DescriptionPanel.BackColor = System.Drawing.SystemColors.Window;
            this.DescriptionPanel.BackgroundImageLayout = ImageLayout.Stretch;
            this.DescriptionPanel.Controls.Add(this.pictureBox3);
            this.DescriptionPanel.Controls.Add(this.pictureBox2);
            this.DescriptionPanel.Controls.Add(this.GroupBox1);
            this.DescriptionPanel.Controls.Add(this.ToolStrip1);
            this.DescriptionPanel.Controls.Add(this.PictureBox1);
            this.DescriptionPanel.Controls.Add(this.lblDescription);
            this.DescriptionPanel.Location = new System.Drawing.Point(2, 0);
            this.DescriptionPanel.Name = "DescriptionPanel";
            this.DescriptionPanel.Size = new System.Drawing.Size(447, 76);
            this.DescriptionPanel.TabIndex = 16;
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = (System.Drawing.Image)resources.GetObject("pictureBox3.Image");
            this.pictureBox3.Location = new System.Drawing.Point(1, 1);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(59, 47);
            this.pictureBox3.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pictureBox3.TabIndex = 22;
            this.pictureBox3.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Location = new System.Drawing.Point(0, 0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(59, 47);
            this.pictureBox2.SizeMode = PictureBoxSizeMode.AutoSize;
            this.pictureBox2.TabIndex = 21;
            this.pictureBox2.TabStop = false;
            // 
            // GroupBox1
            // 
            this.GroupBox1.Dock = DockStyle.Bottom;
            this.GroupBox1.Location = new System.Drawing.Point(0, 49);
            this.GroupBox1.Name = "GroupBox1";
            this.GroupBox1.Size = new System.Drawing.Size(447, 2);
            this.GroupBox1.TabIndex = 3;
            this.GroupBox1.TabStop = false;
            // 
            // ToolStrip1
            // 
            this.ToolStrip1.Dock = DockStyle.Bottom;
            this.ToolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            this.ToolStrip1.Items.AddRange(new ToolStripItem[] { this.SearchLabel, this.SearchTextbox, this.FindNowButton, this.ClearButton });
            this.ToolStrip1.Location = new System.Drawing.Point(0, 51);
            this.ToolStrip1.Name = "ToolStrip1";
            this.ToolStrip1.Size = new System.Drawing.Size(447, 25);
            this.ToolStrip1.TabIndex = 20;
            this.ToolStrip1.Text = "ToolStrip1";
            // 
            // SearchLabel
            // 
            this.SearchLabel.Name = "SearchLabel";
            this.SearchLabel.Size = new System.Drawing.Size(45, 22);
            this.SearchLabel.Text = "&Search:";
            // 
            // SearchTextbox
            // 
            this.SearchTextbox.Name = "SearchTextbox";
            this.SearchTextbox.Size = new System.Drawing.Size(100, 25);
            // 
            // FindNowButton
            // 
            this.FindNowButton.Image = (System.Drawing.Image)resources.GetObject("FindNowButton.Image");
            this.FindNowButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.FindNowButton.Name = "FindNowButton";
            this.FindNowButton.Size = new System.Drawing.Size(78, 22);
            this.FindNowButton.Text = "Fi&nd Now";
            this.FindNowButton.Click += new EventHandler(this.FindNowButton_Click);
            // 
            // ClearButton
            // 
            this.ClearButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.ClearButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ClearButton.Name = "ClearButton";
            this.ClearButton.Size = new System.Drawing.Size(38, 22);
            this.ClearButton.Text = "Cl&ear";
            this.ClearButton.Click += new EventHandler(this.ClearButton_Click);
            // 
            // PictureBox1
            // 
            this.PictureBox1.Location = new System.Drawing.Point(1, 1);
            this.PictureBox1.Name = "PictureBox1";
            this.PictureBox1.Size = new System.Drawing.Size(59, 47);
            this.PictureBox1.SizeMode = PictureBoxSizeMode.AutoSize;
            this.PictureBox1.TabIndex = 1;
            this.PictureBox1.TabStop = false;
            // 
            // lblDescription
            // 
            this.lblDescription.BackColor = System.Drawing.Color.Transparent;
            this.lblDescription.Location = new System.Drawing.Point(67, 9);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(359, 32);
            this.lblDescription.TabIndex = 0;
            this.lblDescription.Text = "Select the desired mailbox(s) for which action has to be performed.";
            // 
            // TableLayoutPanel1
            // 
            this.TableLayoutPanel1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.TableLayoutPanel1.ColumnCount = 2;
            this.TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.TableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.TableLayoutPanel1.Controls.Add(this.btnOK, 0, 0);
            this.TableLayoutPanel1.Controls.Add(this.Cancel_Button, 1, 0);
            this.TableLayoutPanel1.Location = new System.Drawing.Point(298, 249);
            this.TableLayoutPanel1.Name = "TableLayoutPanel1";
            this.TableLayoutPanel1.RowCount = 1;
            this.TableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.TableLayoutPanel1.Size = new System.Drawing.Size(146, 29);
            this.TableLayoutPanel1.TabIndex = 15;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = AnchorStyles.None;
            this.btnOK.Location = new System.Drawing.Point(3, 3);
            this.btnOK.Name = "OK_Button";
            this.btnOK.Size = new System.Drawing.Size(67, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "&OK";
            this.btnOK.Click += new EventHandler(this.OK_Button_Click);
            // 
            // Cancel_Button
            // 
            this.Cancel_Button.Anchor = AnchorStyles.None;
            this.Cancel_Button.DialogResult = DialogResult.Cancel;
            this.Cancel_Button.Location = new System.Drawing.Point(76, 3);
            this.Cancel_Button.Name = "Cancel_Button";
            this.Cancel_Button.Size = new System.Drawing.Size(67, 23);
            this.Cancel_Button.TabIndex = 1;
            this.Cancel_Button.Text = "&Cancel";
            this.Cancel_Button.Click += new EventHandler(this.Cancel_Button_Click);
            // 
            // lvwRecipients
            // 
            this.lvwRecipients.Columns.AddRange(new ColumnHeader[] { this.DisplayNameColumn, this.EmailAddressColumn });
            this.lvwRecipients.FullRowSelect = true;
            this.lvwRecipients.HideSelection = false;
            this.lvwRecipients.Location = new System.Drawing.Point(-1, 82);
            this.lvwRecipients.Name = "RecipientsListview";
            this.lvwRecipients.Size = new System.Drawing.Size(449, 164);
            this.lvwRecipients.TabIndex = 17;
            this.lvwRecipients.UseCompatibleStateImageBehavior = false;
            this.lvwRecipients.View = View.Details;
            this.lvwRecipients.SelectedIndexChanged += new EventHandler(this.lvwRecipients_SelectedIndexChanged);
            // 
            // DisplayNameColumn
            // 
            this.DisplayNameColumn.Text = "Display Name";
            this.DisplayNameColumn.Width = 161;
            // 
            // EmailAddressColumn
            // 
            this.EmailAddressColumn.Text = "Email Address";
            this.EmailAddressColumn.Width = 282;
            // 
            // errorLabel
            // 
            this.errorLabel.BackColor = System.Drawing.SystemColors.Window;
            this.errorLabel.Location = new System.Drawing.Point(153, 113);
            this.errorLabel.Name = "NoDataLabel";
            this.errorLabel.Size = new System.Drawing.Size(162, 18);
            this.errorLabel.TabIndex = 19;
            this.errorLabel.Text = "There are no objects to select.";
            this.errorLabel.Visible = false;
            // 
            // StatusStrip1
            // 
            this.StatusStrip1.Items.AddRange(new ToolStripItem[] { this.selectedObjectLabel, this.progressLabel, this.ProgressBar });
            this.StatusStrip1.Location = new System.Drawing.Point(0, 281);
            this.StatusStrip1.Name = "StatusStrip1";
            this.StatusStrip1.Size = new System.Drawing.Size(448, 22);
            this.StatusStrip1.SizingGrip = false;
            this.StatusStrip1.TabIndex = 21;
            this.StatusStrip1.Text = "StatusStrip1";
            // 
            // selectedObjectLabel
            // 
            this.selectedObjectLabel.AutoSize = false;
            this.selectedObjectLabel.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.selectedObjectLabel.Name = "SelectedObjectLabel";
            this.selectedObjectLabel.Size = new System.Drawing.Size(180, 17);
            this.selectedObjectLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // progressLabel
            // 
            this.progressLabel.AutoSize = false;
            this.progressLabel.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.progressLabel.Name = "ProgressLabel";
            this.progressLabel.Size = new System.Drawing.Size(151, 17);
            this.progressLabel.Spring = true;
            this.progressLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ProgressBar
            // 
            this.ProgressBar.Alignment = ToolStripItemAlignment.Right;
            this.ProgressBar.AutoSize = false;
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(100, 16);
            this.ProgressBar.Style = ProgressBarStyle.Marquee;
            // 
            // ListObjectbackgroundWorker
            // 
            this.ListObjectbackgroundWorker.WorkerReportsProgress = true;
            this.ListObjectbackgroundWorker.WorkerSupportsCancellation = true;
            this.ListObjectbackgroundWorker.DoWork += new DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.ListObjectbackgroundWorker.ProgressChanged += new ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.ListObjectbackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // imgListReports
            // 
            this.imgListReports.ColorDepth = ColorDepth.Depth8Bit;
            this.imgListReports.ImageSize = new System.Drawing.Size(16, 16);
            this.imgListReports.TransparentColor = System.Drawing.Color.FromArgb(192, 192, 192);
            // 
            // RecipientPickerDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(448, 303);
            this.Controls.Add(this.StatusStrip1);
            this.Controls.Add(this.DescriptionPanel);
            this.Controls.Add(this.TableLayoutPanel1);
            this.Controls.Add(this.lvwRecipients);
            this.Controls.Add(this.errorLabel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RecipientPickerDialog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Recipient Picker";
            this.Load += new EventHandler(this.RecipientPickerDialog_Load);
            this.DescriptionPanel.ResumeLayout(false);
            this.DescriptionPanel.PerformLayout();
            ((ISupportInitialize)this.pictureBox3).EndInit();
            ((ISupportInitialize)this.pictureBox2).EndInit();
            this.ToolStrip1.ResumeLayout(false);
            this.ToolStrip1.PerformLayout();
            ((ISupportInitialize)this.PictureBox1).EndInit();
            this.TableLayoutPanel1.ResumeLayout(false);
            this.StatusStrip1.ResumeLayout(false);
            this.StatusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
