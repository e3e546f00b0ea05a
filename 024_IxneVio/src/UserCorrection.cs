namespace IxneVio
{
    /// <summary>
    /// The corrections of the user rows that the bulk edit view reads back from Exchange Online; the view
    /// makes one per read and uses no member of it.
    /// </summary>
    public class UserCorrection
    {
    }
}
