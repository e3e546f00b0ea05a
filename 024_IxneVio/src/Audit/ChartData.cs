namespace IxneVio.Audit
{
    /// <summary>
    /// One point of a named-report chart: the period or name shown on the axis and its count.
    /// </summary>
    public class ChartData
    {
        public string Key { get; set; }
        public double Value { get; set; }
    }
}
