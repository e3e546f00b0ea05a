namespace IxneVio.Audit
{
    /// <summary>
    /// The element type of two collections that NamedReports declares; nothing reads a member of
    /// it.
    /// </summary>
    public class dictcollection
    {
    }
}
