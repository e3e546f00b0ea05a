/*
 * Opens the ChangeNotification window as a modal dialog owned by the application's main window. If
 * the user confirms it, it copies the dialog's table, start value, chosen entries and end value
 * into this object's fields. It returns that table, or an empty one if the dialog was cancelled or
 * an exception was logged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace IxneVio
{
    class DisplayComparisonWizard
    {
        public string strEndObj = string.Empty;
        /// <summary>
        /// Static, so the start value from the most recent confirmed dialog is shared by every
        /// instance.
        /// </summary>
        public static string strFirstValue = string.Empty;
        /// <summary>
        /// Stays null until a dialog is confirmed.
        /// </summary>
        public List<string> lstComboSelected;
        public DataTable ShowWizard()
        {
            DataTable dtVal= new DataTable();
            try
            {
                var changeNotification = new ChangeNotification();
                System.Windows.Forms.Application.EnableVisualStyles();
                changeNotification.Owner = Application.Current.MainWindow;
                var result = changeNotification.ShowDialog();
                if (result == true)
                {
                    dtVal = changeNotification.dtAllRows;
                    strFirstValue = changeNotification.strComboStart;
                    lstComboSelected = changeNotification.lstAvailableDate;
                    strEndObj = changeNotification.strEndVal;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("DisplayComparisonWizard", "GetDialogPicker", ex.Message);
            }
            return dtVal;
        }
    }
}
