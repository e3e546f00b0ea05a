/*
 * Pairs a shown event name with an internal one, as two settable strings that start as null.
 */
namespace IxneVio.Audit
{
    public class ListBoxItems
    {
        #region Declaration

        public string EventDisplayName
        {
            get; set;
        }

        public string EventInternalName
        {
            get;set;
        }
        #endregion

    }
}
