namespace IxneVio.Audit
{
    /// <summary>
    /// One point of an audit chart: the label (a user, day, week, month or hour) and its count.
    /// </summary>
    public class ChartData
    {
        public string Key { get; set; }
        public double Value { get; set; }
    }
}
