using System;
using System.Collections.Generic;
using System.Windows;
using Pelvera.Office.Application.Logging;
namespace IxneVio
{
    /// <summary>
    /// Sender names for the conversation filters of ConversationSettings: DialogVal is the field
    /// ("First Sender" or "Last Sender"), UserCollection the names typed in.
    /// </summary>
    public partial class ConvNameColl : Window
    {
        string ModuleName = "ConvNameColl";
        public string DialogVal = string.Empty;
        public Dictionary<string, string> UserCollection = new Dictionary<string, string>();

        public ConvNameColl()
        {
            InitializeComponent();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            string name = txtName.Text.Trim();
            if (name.Length != 0 && !UserCollection.ContainsKey(name.ToLower()))
            {
                UserCollection.Add(name.ToLower(), name);
                lstNames.Items.Add(name);
            }
            txtName.Text = string.Empty;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnAdd_Click(sender, e);
                DialogVal = rbFirstSender.IsChecked == true ? "First Sender" : "Last Sender";
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnOK_Click", ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
