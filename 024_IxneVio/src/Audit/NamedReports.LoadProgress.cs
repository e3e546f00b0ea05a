/*
 * Handles the database-load status updater's events for the reports control: a start named
 * "LoadTable" queries the database with the selected events, tables and time range, and a cancel
 * marks the process as ended.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.SQLite;
using Pelvera.Office.Application;
using Pelvera.Office.Application.Logging;
using static Pelvera.Office.Application.Logging.ErrorLog;
using Pelvera.Office.Application.UI;


namespace IxneVio.Audit
{
    public partial class NamedReports : UserControl
    {
        private void objStatusUpdaterloaddb_ProcessStart(object sender, Pelvera.Office.Application.UI.ProcessStartEventArgs e)
        {
            try
            {
                // Set before the query so the updater stays in marquee mode for the whole load.
                this.objStatusUpdaterloaddb.MarqueeStyle = true;
                // Any other process name falls through without action.
                switch (e.ProcessName)
                {
                    case "LoadTable":
                        getvaluesfromdb(selectedEvents, sqlTableList, selectedStartTime, selectedEndDateTime);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Load failures are logged under the handler name instead of propagating to the
                // updater.
                ActiveErrorLogWriter.WriteToLog(ModuleName, "objStatusUpdaterloaddb_ProcessStart", ex.Message);
            }
        }
        private void objStatusUpdaterloaddb_ProcessCancel(object sender, Pelvera.Office.Application.UI.ProcessCancelEventArgs e)
        {

            // Only the flag is set here; nothing in this handler interrupts a load already
            // running.
            isProcessEnded = true;
        }
    }
}
