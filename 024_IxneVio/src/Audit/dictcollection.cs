namespace IxneVio.Audit
{
    /// <summary>
    /// A value collected per key by the named reports (held in their tempValuesColl and sortedCol).
    /// </summary>
    public class dictcollection
    {
    }
}
