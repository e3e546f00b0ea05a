using System.Reflection;
using System.Windows.Forms;
using MailSuite.Support;
using TaskRunner;
using Xunit;

namespace Tests.TaskRunner
{
    // TaskRunner.exe is started with the task name; the form's load asks the licence evaluator first,
    // which refuses, so the form closes there and no export starts.
    [Collection("ErrorLog")]
    public class TaskRunnerStartTests
    {
        [Fact]
        public void StartOverATaskNameEndsAtTheRefusedLicenceCheck()
        {
            Valuestore.ExportMailBoxLimit = 5;

            MethodInfo main = typeof(frmMailExportTaskRunner).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            main.Invoke(null, new object[] { new[] { "Weekly export" } });

            // Main returned: the form closed. The task name was taken as given.
            Assert.Equal("Weekly export", typeof(frmMailExportTaskRunner).GetField("_TaskName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            Assert.True(global::SPOnlineReporter.SPProduct.gblnEvalExpired);
            // The export module's limits were read from the refusing evaluator: none.
            Assert.Equal(0, Valuestore.ExportMailBoxLimit);
        }

        [Fact]
        public void TheLoadStopsBeforeTheTaskIsShownOrTheWorkerStarts()
        {
            using (frmMailExportTaskRunner form = new frmMailExportTaskRunner())
            {
                Application.Run(form);
                TextBox task = (TextBox)typeof(frmMailExportTaskRunner).GetField("TaskValueTextBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Assert.Equal(string.Empty, task.Text);
                Assert.True(form.IsDisposed);
            }
        }
    }
}
