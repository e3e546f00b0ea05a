namespace MailReports
{
    /// <summary>One group of a size summary: the group's key and the total of its sizes.</summary>
    public class SizeTotal<TKey, TValue>
    {
        public SizeTotal(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; }

        public TValue Value { get; }
    }
}
