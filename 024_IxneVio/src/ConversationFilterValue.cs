/*
 * Holds one filter condition for a conversation as a field name, a value and a date, each kept as
 * text.
 */
namespace IxneVio
{
    public class ConversationFilterValue
    {
        public string FieldName
        {
            get;
            set;
        }
        public string FieldValue
        {
            get;
            set;
        }

        public string FieldDate
        {
            get;
            set;
        }
    }
}
