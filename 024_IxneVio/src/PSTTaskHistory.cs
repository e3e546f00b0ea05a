namespace IxneVio
{
    /// <summary>
    /// The runs of a PST export task: PSTTaskRunner writes each run's TaskHistory.xml in the task's
    /// "Task Settings\Mail Export\&lt;task&gt;\Task History\&lt;run&gt;" folder, as the mail export runner does.
    /// </summary>
    public class PSTTaskHistory : SPOnlineReporter.TaskHistory
    {
        public PSTTaskHistory(string taskName) : base(taskName, "export")
        {
        }
    }
}
