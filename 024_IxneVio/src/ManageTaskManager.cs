using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;

namespace IxneVio
{
    /// <summary>
    /// MainUI's Office 365 Manager Manage Tasks tab: the scheduled manager report tasks that
    /// ManagerScheduler saves under Task Settings\Office365Manager of the data folder (each task a
    /// folder holding &lt;task&gt;.xml), created, edited, deleted and run with ManagerTaskRunner.
    /// </summary>
    public class ManageTaskManager : UserControl
    {
        private const string ModuleName = "ManageTaskManager";
        private readonly DataGrid lvTasks = new DataGrid { IsReadOnly = true, AutoGenerateColumns = false, CanUserAddRows = false, SelectionMode = DataGridSelectionMode.Single };

        /// <summary>One task as the list shows it.</summary>
        public class ManagerTask
        {
            public string TaskName { get; set; }
            public string ReportName { get; set; }
            public string ReportCategory { get; set; }
            public string UserName { get; set; }
            public string Description { get; set; }
        }

        public ManageTaskManager()
        {
            StackPanel toolbar = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var button in new[] { Tuple.Create("New Task", (RoutedEventHandler)btnNewTask_Click), Tuple.Create("Edit Task", (RoutedEventHandler)btnEditTask_Click),
                Tuple.Create("Delete Task", (RoutedEventHandler)btnDeleteTask_Click), Tuple.Create("Run Now", (RoutedEventHandler)btnRunNow_Click) })
            {
                Button item = new Button { Content = button.Item1, Margin = new Thickness(2) };
                item.Click += button.Item2;
                toolbar.Children.Add(item);
            }
            foreach (string column in new[] { "TaskName", "ReportName", "ReportCategory", "UserName", "Description" })
            {
                lvTasks.Columns.Add(new DataGridTextColumn { Header = column, Binding = new System.Windows.Data.Binding(column) });
            }
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(toolbar, Dock.Top);
            panel.Children.Add(toolbar);
            panel.Children.Add(lvTasks);
            Content = panel;
            LoadScheduledTasks();
        }

        /// <summary>Task Settings\Office365Manager of the data folder that settings.xml names.</summary>
        private static string TasksFolder()
        {
            string folder = string.Format(@"{0}\{1}\{2}\{3}", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Pelvera Office 365 Management Suite", "Task Settings", "Office365Manager");
            string settings = string.Format(@"{0}\{1}\{2}\{3}\{4}\settings.xml", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvera", "Pelvera Office 365 Management Suite", "6x", "Config");
            if (File.Exists(settings))
            {
                foreach (XElement location in XDocument.Load(settings).Descendants("AppdataFolder").Elements("Location"))
                {
                    folder = string.Format(@"{0}\{1}\{2}", location.Value, "Task Settings", "Office365Manager");
                }
            }
            return folder;
        }

        /// <summary>A task's settings, from the TaskProperties of its file (ManagerXmlDetails' properties by name).</summary>
        private static ManagerXmlDetails ReadTask(string taskName)
        {
            ManagerXmlDetails details = new ManagerXmlDetails();
            XElement task = XDocument.Load(string.Format(@"{0}\{1}\{1}.xml", TasksFolder(), taskName)).Descendants("TaskProperties").FirstOrDefault();
            foreach (PropertyInfo property in typeof(ManagerXmlDetails).GetProperties().Where(p => p.CanWrite))
            {
                XElement value = task == null ? null : task.Element(property.Name);
                try
                {
                    if (value != null && !string.IsNullOrEmpty(value.Value))
                    {
                        property.SetValue(details, Convert.ChangeType(value.Value, property.PropertyType, CultureInfo.InvariantCulture));
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "ReadTask", ex.Message);
                }
            }
            return details;
        }

        public void LoadScheduledTasks()
        {
            List<ManagerTask> tasks = new List<ManagerTask>();
            try
            {
                string folder = TasksFolder();
                if (Directory.Exists(folder))
                {
                    foreach (string taskFolder in Directory.GetDirectories(folder))
                    {
                        string taskName = Path.GetFileName(taskFolder);
                        if (File.Exists(Path.Combine(taskFolder, taskName + ".xml")))
                        {
                            ManagerXmlDetails details = ReadTask(taskName);
                            tasks.Add(new ManagerTask { TaskName = taskName, ReportName = details.ReportHeader, ReportCategory = details.ReportCategoryHeader, UserName = details.UserName, Description = details.Description });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "LoadScheduledTasks", ex.Message);
            }
            lvTasks.ItemsSource = tasks;
        }

        private ManagerTask SelectedTask()
        {
            ManagerTask task = lvTasks.SelectedItem as ManagerTask;
            if (task == null)
            {
                MessageBox.Show("Select a task.", "Manage Tasks", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            return task;
        }

        private void btnNewTask_Click(object sender, RoutedEventArgs e)
        {
            new ManagerScheduler(false, null, "", "", "", "", 1).ShowDialog();
            LoadScheduledTasks();
        }

        private void btnEditTask_Click(object sender, RoutedEventArgs e)
        {
            ManagerTask task = SelectedTask();
            if (task != null)
            {
                new ManagerScheduler(true, ReadTask(task.TaskName), task.TaskName, "", Valuestore.UserName, Valuestore.Password, 1).ShowDialog();
                LoadScheduledTasks();
            }
        }

        /// <summary>Deletes the task's scheduler entry, then its folder.</summary>
        private void btnDeleteTask_Click(object sender, RoutedEventArgs e)
        {
            ManagerTask task = SelectedTask();
            if (task == null || MessageBox.Show("Are you sure you want to delete the selected Task?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
            {
                return;
            }
            try
            {
                string folder = Path.Combine(TasksFolder(), task.TaskName);
                if (File.Exists(Path.Combine(folder, "ScheduleDetails.xml")))
                {
                    new PelveraTaskScheduler.ScheduleTaskSettings().DeleteTask(task.TaskName);
                }
                Directory.Delete(folder, true);
            }
            catch (Exception ex)
            {
                ErrorLog.ActiveErrorLogWriter.WriteToLog(ModuleName, "btnDeleteTask_Click", ex.Message);
            }
            LoadScheduledTasks();
        }

        private void btnRunNow_Click(object sender, RoutedEventArgs e)
        {
            ManagerTask task = SelectedTask();
            if (task != null)
            {
                Process.Start(System.Windows.Forms.Application.StartupPath + "\\ManagerTaskRunner.exe", "\"" + task.TaskName + "\"");
            }
        }
    }
}
