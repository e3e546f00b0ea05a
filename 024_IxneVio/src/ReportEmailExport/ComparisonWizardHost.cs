/*
 * Shows the change-date dialog modally over the WPF main window. Only when the user confirms it
 * does it copy the dialog's row table, start and end choices and date list into this object's
 * fields. On any error it logs and returns an empty table.
 */
using System;
using IxneVio;
using System.Collections.Generic;
using System.Data;

namespace ReportEmailExport
{
    class ComparisonWizardHost
    {
        public List<string> lstComboSelected;
        /// <summary>
        /// Static, so the start choice is shared by every instance and keeps the last confirmed
        /// value between calls.
        /// </summary>
        public static string strFirstValue = string.Empty;
        public string strEndObj = string.Empty;

        public DataTable ShowWizard()
        {
            DataTable dtValue = new DataTable();
            try
            {
                var mChangeDateDialog = new ChangeNotification();
                System.Windows.Forms.Application.EnableVisualStyles();
                mChangeDateDialog.Owner = System.Windows.Application.Current.MainWindow;
                var diagResult = mChangeDateDialog.ShowDialog();
                if (diagResult == true)
                {
                    dtValue = mChangeDateDialog.dtAllRows;
                    strFirstValue = mChangeDateDialog.strComboStart;
                    lstComboSelected = mChangeDateDialog.lstAvailableDate;
                    strEndObj = mChangeDateDialog.strEndVal;
                }
            }
            catch (Exception ex)
            {
                Pelvera.Office.Application.Logging.ErrorLog.ActiveErrorLogWriter.WriteToLog("DisplayComparisonWizard", "GetDialogPicker", ex.Message);
            }
            return dtValue;
        }


    }
}
