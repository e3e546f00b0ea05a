/*
 * Holds thirteen string properties describing a task for display, such as its name, report, date
 * range, schedule and user, plus details and history text with their tags; it has no logic, and
 * each property starts as null.
 */
namespace IxneVio.Audit
{
    public class LoadTileViewDetails
    {
        public string taskName { get; set; }
        public string reportName { get; set; }
        public string reportCategory { get; set; }
        public string dateRange { get; set; }
        public string taskDescription { get; set; }
        public string taskDestination { get; set; }
        public string taskType { get; set; }
        public string scheduleType { get; set; }
        public string userName { get; set; }
        public string Details { get; set; }
        public string History { get; set; }
        public string detailTag { get; set; }
        public string historyTag { get; set; }
    }
}
