/*
 * Finishes a background export run on this form. When the worker completes, the handler picks one
 * of three outcomes, shows it in the status label, logs it, stamps the end time and passes the
 * outcome text to the history writer before closing the form. The history writer packs the run's
 * counters and timestamps, which are form fields filled elsewhere, into a one-row table and saves
 * it as XML. It writes either to a fixed path under the common documents folder or to each
 * location listed in a settings file. Exceptions in either method are caught and logged to the Log
 * subfolder of logFolder instead of being rethrown.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml.Linq;
using System.Globalization;
using System.ComponentModel;
using Pelvera.Office.Application.Logging;


namespace TaskRunner
{
    public partial class frmMailExportTaskRunner : Form
    {
        /// <summary>
        /// Cancellation is tested before e.Error, so a cancelled run is reported as terminated even
        /// if the worker also threw. Only then does a worker exception become the error outcome,
        /// and anything else counts as complete.
        /// </summary>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string result = string.Empty;
            try
            {
                if (taskCancelled)
                {
                    // InvokeRequired is true when this runs off the thread that owns the label,
                    // and Invoke then runs the update on that thread.
                    if (StatusLabel.InvokeRequired)
                    {
                        StatusLabel.Invoke((MethodInvoker)delegate
                    {
                        StatusLabel.Text = "Export terminated.";
                    });
                    }
                    else
                    {
                        StatusLabel.Text = "Export terminated.";
                    }

                    // Every log write first points the shared writer at the Log subfolder of
                    // logFolder, so the path is right whatever it held before.
                    result = "Export terminated"; ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduledTask", "RunWorkerCompletedEventArgs()", "Task Canceled");
                }
                else if (e.Error != null)
                {
                    if (StatusLabel.InvokeRequired)
                    {
                        StatusLabel.Invoke((MethodInvoker)delegate
                        {
                            StatusLabel.Text = "Error while performing background operation.";
                        });
                    }
                    else
                    {
                        StatusLabel.Text = "Error while performing background operation.";
                    }

                    result = "Error while performing background operation"; ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduledTask", "RunWorkerCompletedEventArgs()", "Error while performing background operation");
                }
                else
                {
                    if (StatusLabel.InvokeRequired)
                    {
                        StatusLabel.Invoke((MethodInvoker)delegate
                        {
                            StatusLabel.Text = "Export Complete...";
                        });
                    }
                    else
                    {
                        StatusLabel.Text = "Export Complete...";
                    }

                    result = "Export Complete"; ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("ScheduledTask", "RunWorkerCompletedEventArgs()", "Task Completed");
                }

                // Invariant culture keeps slash separators and the 24-hour clock on any machine
                // locale. endTime must be set before WriteTaskHistory, which reads it.
                endTime = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                WriteTaskHistory(result);

                // Closing comes after the history write, so the record is saved before the form
                // goes away. Close is marshalled the same way as the label updates.
                if (this.InvokeRequired)
                {
                    this.Invoke((MethodInvoker)delegate
                    {
                        this.Close();
                    });
                }
                else
                {
                    this.Close();
                }
                // The flag is cleared last, so it reaches false only if every step above
                // succeeded; an exception leaves it set.
                taskCancelled = false;
            }
            catch (Exception ex)
            {
                // A failure at any earlier step is logged here and skips the rest, so the form can
                // stay open.
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "bgWork_RunWorkerCompleted", ex.Message);
            }
        }


        private void WriteTaskHistory(string result)
        {
            try
            {
                // Columns are added without a type, so each defaults to string and the numeric
                // counters are stored as text.
                DataTable dateTable = new DataTable("TaskHistory");
                DataRow taskRow = dateTable.NewRow();
                dateTable.Columns.Add("TaskName");
                dateTable.Columns.Add("StartTime");
                dateTable.Columns.Add("EndTime");
                dateTable.Columns.Add("TaskResult");
                dateTable.Columns.Add("totalRecords");
                dateTable.Columns.Add("RecordsTobeAdded");
                dateTable.Columns.Add("AddedRecords");
                dateTable.Columns.Add("SkippedRecords");
                dateTable.Columns.Add("RecordstobeModified");
                dateTable.Columns.Add("ModifiedRecords");
                dateTable.Columns.Add("RecordstobeDeleted");
                dateTable.Columns.Add("DeletedRecords");
                dateTable.Columns.Add("RecordstobeOverwritten");
                dateTable.Columns.Add("OverWrittenRecords");
                dateTable.Columns.Add("FoldersProcessed");

                taskRow["totalRecords"] = totalRecords;
                taskRow["RecordsTobeAdded"] = RecordsTobeAdded;
                taskRow["AddedRecords"] = AddedRecords;
                taskRow["SkippedRecords"] = SkippedRecords;
                taskRow["RecordstobeModified"] = RecordstobeModified;
                taskRow["ModifiedRecords"] = ModifiedRecords;
                taskRow["RecordstobeDeleted"] = RecordstobeDeleted;
                taskRow["DeletedRecords"] = DeletedRecords;
                taskRow["RecordstobeOverwritten"] = RecordstobeOverwritten;
                taskRow["OverWrittenRecords"] = OverWrittenRecords;
                taskRow["TaskName"] = _TaskName;
                taskRow["StartTime"] = startTime;
                taskRow["EndTime"] = endTime;
                taskRow["TaskResult"] = result;
                taskRow["FoldersProcessed"] = FoldersProcessed;
                // The table holds just this one row, so each file written describes only the
                // current run.
                dateTable.Rows.Add(taskRow);
                dateTable.AcceptChanges();

                // The config folder is created if absent, although only settings.xml inside it is
                // read below.
                string folderCreate = string.Format("{0}\\{1}\\{2}\\{3}\\{4}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
                if (!Directory.Exists(folderCreate))
                {
                    Directory.CreateDirectory(folderCreate);
                }
                string f = string.Format("{0}\\\\settings.xml", folderCreate);
                // Without settings.xml the history goes to a fixed path under the common documents
                // folder. With it, one copy is written per AppdataFolder element under that
                // element's Location value, and nothing is written if the file has no such
                // element.
                if (!System.IO.File.Exists(f))
                {
                    dateTable.WriteXml(string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}\\{6}\\{7}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
               "Pelvera Office 365 Management Suite", "Task Settings", "Mail Export", _TaskName, "Task History", historySubfolder, "TaskHistory.xml"));
                }
                else
                {
                    XDocument doc = XDocument.Load(f);
                    IEnumerable<XElement> elements = doc.Descendants("AppdataFolder");
                    foreach (XElement el in elements)
                    {
                        // The per-location try keeps one bad entry, such as a missing Location
                        // child or a directory that does not exist, from stopping writes to the
                        // rest. WriteXml replaces any existing file at the path.
                        try
                        {
                            dateTable.WriteXml(string.Format("{0}\\{1}\\{2}\\{3}\\{4}\\{5}\\{6}", el.Element("Location").Value, "Task Settings", "Mail Export", _TaskName, "Task History", historySubfolder, "TaskHistory.xml"));
                        }
                        catch (Exception e)
                        {
                            ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "AppDataFolderRead", e.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.ErrorLogPath = logFolder + "\\Log"; ErrorLog.ActiveErrorLogWriter.WriteToLog("scheduletaskrunner", "WriteTaskSettings", ex.Message);
            }
        }
    }


}
