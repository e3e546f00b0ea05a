/*
 * Carries two settable strings, ReportName and ReportTag, with no validation or other behavior.
 */
namespace IxneVio
{
    class FetchReportName
    {
        public string ReportName { get; set; }
        public string ReportTag { get; set; }
    }
}
