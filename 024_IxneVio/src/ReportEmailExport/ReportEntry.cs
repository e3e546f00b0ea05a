/*
 * Pairs a report's display name with its tag text.
 */
namespace ReportEmailExport
{
    internal class ReportEntry
    {
        public string ReportName { get; set; }
        public string ReportTag { get; set; }
    }
}
