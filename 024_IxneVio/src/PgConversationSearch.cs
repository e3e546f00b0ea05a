using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace IxneVio
{
    /// <summary>
    /// The conversation search and response time summary page of ConversationDialogWindow: the tenant's mailboxes to pick (lstFilterVal, name and address),
    /// for a search the subject words and how they match (stckPicker, ConversationInbox hidden), for
    /// a summary the date range and the response time limit (ResponsesummaryPanel, ConversationInbox).
    /// </summary>
    public class PgConversationSearch : Page
    {
        public List<ConversationFilterValue> lstFilterVal = new List<ConversationFilterValue>();
        public ProgressBar Userprogrssbar = new ProgressBar();
        public Label lblProgress = new Label();
        public Label lblUserCount = new Label();
        internal Label lblrefine = new Label { Content = "Refine the search by the subject of the mail:" };
        internal StackPanel stckPicker = new StackPanel();
        internal StackPanel ResponsesummaryPanel = new StackPanel();
        internal StackPanel ConversationInbox = new StackPanel();
        internal ComboBox cbUserChoice = new ComboBox { Width = 160, IsEditable = true, IsReadOnly = true };
        internal TextBox txtSearchInput = new TextBox { Width = 300 };
        internal ComboBox cbStart = new ComboBox { Width = 110, IsEditable = true, IsReadOnly = true };
        internal DatePicker PickerFromDate = new DatePicker();
        internal DatePicker PickerTodate = new DatePicker();
        internal TextBox txtNumeric = new TextBox { Text = "1", Width = 50 };
        internal ComboBox cbMonthly = new ComboBox { Width = 80, IsEditable = true, IsReadOnly = true };
        private readonly ListBox lstMailboxes = new ListBox { SelectionMode = SelectionMode.Multiple, Height = 200 };

        public PgConversationSearch()
        {
            foreach (string choice in new[] { "All of these words", "Any of these words", "The Exact Phrase", "None of these words" })
                cbUserChoice.Items.Add(choice);
            cbUserChoice.SelectedIndex = 0;
            foreach (ComboBoxItem range in PgConversationInitial.DateChoices().Items.Cast<ComboBoxItem>().ToList())
                cbStart.Items.Add(range.Content);
            cbStart.SelectedIndex = 2;
            foreach (string unit in new[] { "minutes", "hours", "days", "weeks" })
                cbMonthly.Items.Add(unit);
            cbMonthly.SelectedIndex = 1;
            lstMailboxes.DisplayMemberPath = "FieldName";
            lstMailboxes.SelectionChanged += (s, e) => lstFilterVal = lstMailboxes.SelectedItems.Cast<ConversationFilterValue>().ToList();
            stckPicker.Children.Add(lblrefine);
            stckPicker.Children.Add(PgConversationInitial.Row(cbUserChoice, txtSearchInput));
            ResponsesummaryPanel.Children.Add(PgConversationInitial.Row(new Label { Content = "Date range:" }, cbStart, PickerFromDate, PickerTodate));
            ConversationInbox.Children.Add(PgConversationInitial.Row(new Label { Content = "Response time limit:" }, txtNumeric, cbMonthly));
            StackPanel root = new StackPanel { Margin = new Thickness(5) };
            root.Children.Add(new Label { Content = "Mailboxes:" });
            root.Children.Add(lstMailboxes);
            root.Children.Add(stckPicker);
            root.Children.Add(ResponsesummaryPanel);
            root.Children.Add(ConversationInbox);
            Content = root;
            Loaded += (s, e) =>
            {
                if (lstMailboxes.Items.Count > 0)
                    return;
                List<ConversationFilterValue> mailboxes = PgConversationInitial.GetRecipients("Get-Mailbox", null);
                mailboxes.ForEach(m => lstMailboxes.Items.Add(m));
                lblUserCount.Content = string.Format("{0} mailbox(es)", mailboxes.Count);
            };
        }
    }
}
