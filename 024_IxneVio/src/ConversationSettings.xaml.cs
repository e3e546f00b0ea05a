/*
 * Window that builds conversation filter rules as name/value/attribute triples, kept in two
 * parallel lists, prnlContext and allContext. The sender-name button opens ConvNameColl and adds
 * one "Equals" entry per returned value, also showing it in the list view. The date button opens
 * ConvDateColl and parses two pipe-delimited strings into a different entry for each list. A row's
 * button removes the entry at the same index from both lists, so every add must append to both
 * lists together. OK records the radio choice in the static howMany and closes with DialogResult
 * true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio
{
    /// <summary>
    /// Interaction logic for ConversationSettings.xaml
    /// </summary>
    public partial class ConversationSettings : Window
    {
        private string ModuleName = "Conversation Settings";

        /// <summary>
        /// Static, so callers can still read it after the window closes: 0 when rbAll is checked,
        /// otherwise 1.
        /// </summary>
        public static int howMany;
        public List<AllRecordAccord> prnlContext = new List<AllRecordAccord>();
        public List<AllRecordAccord> allContext = new List<AllRecordAccord>();

        public ConversationSettings()
        {
            InitializeComponent();

            // Clears any application-wide cursor override so the normal cursor shows while this
            // window is open.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        private void btnSenderName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConvNameColl dlg = new ConvNameColl();
                dlg.Owner = this;
                dlg.ShowInTaskbar = false;

                Nullable<bool> result = dlg.ShowDialog();
                if(result == true)
                {
                    // Every returned pair shares dlg.DialogVal as its name; only the pair's Value
                    // is stored and the key is ignored.
                    foreach(KeyValuePair<string,string> item in dlg.UserCollection)
                    {
                        AllRecordAccord alRec = new AllRecordAccord();
                        alRec.ObjName = dlg.DialogVal;
                        alRec.ObjValue = item.Value;
                        alRec.ObjAttribute = "Equals";

                        // An identical name/value/attribute triple already in allContext is
                        // skipped, so repeated picks add no duplicate rows.
                        if (!allContext.Exists(c => c.ObjName == alRec.ObjName & c.ObjValue == alRec.ObjValue & c.ObjAttribute == alRec.ObjAttribute))
                        {
                            prnlContext.Add(alRec);
                            allContext.Add(alRec);
                            lvwSenderConversation.Items.Add(alRec);
                        }
                    }
                }              
            }
            catch (Exception ex)
            {
                // Errors are logged with the module and handler name and not rethrown, so the
                // window stays open.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnSenderName_Click", ex.Message);
            }
        }

        private void btnProperty_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button's Tag is expected to hold the ListViewItem of its own row.
                ListViewItem lvItem = (sender as Button).Tag as ListViewItem;
                AllRecordAccord currItem = lvItem.Content as AllRecordAccord;

                // Only "Equals" entries are shown in the list view, so only those rows are removed
                // from it.
                if (currItem.ObjAttribute == "Equals")
                {
                    lvwSenderConversation.Items.Remove(currItem);
                }
                
                if (currItem != null)
                {
                    // The index is looked up in allContext and then removed from both lists, which
                    // works only while both lists stay aligned entry for entry.
                    int index = allContext.FindIndex(a => a.ObjName == currItem.ObjName && a.ObjValue == currItem.ObjValue && a.ObjAttribute == currItem.ObjAttribute);
                    prnlContext.RemoveAt(index);
                    allContext.RemoveAt(index);
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnProperty_Click", ex.Message);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (rbAll.IsChecked == true)
            {
                howMany = 0;
            }
            else
            {
                howMany = 1;
            }

            this.DialogResult = true;
            this.Close();
        }

        private void btnDate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConvDateColl dlg = new ConvDateColl();
                dlg.Owner = this;
                dlg.ShowInTaskbar = false;

                Nullable<bool> result = dlg.ShowDialog();

                if (result == true)
                {
                            AllRecordAccord alRec = new AllRecordAccord();
                            // Each string is split on '|' with field 0 as the attribute, 1 as the
                            // value and 2 as the name; for example "A|B|C" gives attribute A,
                            // value B, name C.
                            alRec.ObjName = dlg.strGridDate.Split('|')[2];
                            alRec.ObjValue = dlg.strGridDate.Split('|')[1];
                            alRec.ObjAttribute = dlg.strGridDate.Split('|')[0];

                            AllRecordAccord nRec = new AllRecordAccord();
                            nRec.ObjName = dlg.strPersonalDate.Split('|')[2];
                            nRec.ObjValue = dlg.strPersonalDate.Split('|')[1];
                            nRec.ObjAttribute = dlg.strPersonalDate.Split('|')[0];

                            // The duplicate check uses only alRec, yet nRec is added to
                            // prnlContext at the same position, which keeps both lists the same
                            // length.
                            if (!allContext.Exists(c => c.ObjName == alRec.ObjName & c.ObjValue == alRec.ObjValue & c.ObjAttribute == alRec.ObjAttribute))
                            {
                                prnlContext.Add(nRec);
                                allContext.Add(alRec);
                            }
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog(ModuleName, "btnDate_Click", ex.Message);
            }
        }
    }

    /// <summary>
    /// One filter row: ObjName, ObjValue and the ObjAttribute that relates them, such as "Equals".
    /// </summary>
    public class AllRecordAccord
    {
        public string ObjName
        {
            get;
            set;
        }
        public string ObjAttribute
        {
            get;
            set;
        }
        public string ObjValue
        {
            get;
            set;
        }
  }
}
