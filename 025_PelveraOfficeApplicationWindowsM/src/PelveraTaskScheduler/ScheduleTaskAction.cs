namespace PelveraTaskScheduler
{
    /// <summary>
    /// The program a scheduled task starts: a task runner and its arguments (the task name).
    /// </summary>
    public class ScheduleTaskAction
    {
        /// <summary>
        /// Full path of the task runner's exe.
        /// </summary>
        public string ScheduleTaskRunnerAbsolutePath { get; set; }

        /// <summary>
        /// Command line given to the runner.
        /// </summary>
        public string ScheduleTaskRunnerArguments { get; set; }
    }
}
