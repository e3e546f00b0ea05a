using System.Collections.Generic;
using O365Planning.Common;
using Xunit;

namespace Tests.O365Planning
{
    // The progress dialog of the migration-planning collectors: it runs the collector's callback,
    // named in StatusUpdaterInfo, and closes when the collector closes it.
    public class StatusUpdaterTests
    {
        public class Collector
        {
            public StatusUpdater Updater;
            public List<string> Steps = new List<string>();

            public void CollectReport()
            {
                try
                {
                    Updater.ReportProgress("Collecting", "Mailboxes", 1);
                    Steps.Add(Updater.objfrmStatusUpdater.lblCurrentProgress.Text);
                }
                finally
                {
                    Updater.CloseDialog();
                }
            }
        }

        private static StatusUpdater Run(Collector collector, string callback)
        {
            StatusUpdater updater = new StatusUpdater();
            collector.Updater = updater;
            StatusUpdaterInfo info = new StatusUpdaterInfo();
            info.DataCollectorObject = collector;
            info.CallBackProcedureName = callback;
            info.StatusUpdaterType = Common.StatusUpdaterTypeEnum.ShowMarqueeOnly;
            info.IsCancelButtonNeeded = true;
            updater.StatusUpdaterInfo = info;
            updater.ShowDialog();
            return updater;
        }

        [Fact]
        public void DialogRunsTheNamedCallbackUntilTheCollectorClosesIt()
        {
            Collector collector = new Collector();
            Run(collector, "CollectReport");
            Assert.Equal(new List<string> { "Mailboxes" }, collector.Steps);
        }

        [Fact]
        public void DialogClosesWhenTheCallbackCannotRun()
        {
            Collector collector = new Collector();
            // ShowDialog returns: the form closed itself.
            StatusUpdater updater = Run(collector, "NoSuchReport");
            Assert.Empty(collector.Steps);
            Assert.False(updater.objfrmStatusUpdater.Visible);
        }
    }
}
