using System;

namespace IxneVio
{
    /// <summary>
    /// Each property is typed as Object, so values keep whatever type the source gave, including
    /// null or DBNull.
    /// </summary>
    public class UserProperty
    {
        public Object Identity { get; set; }
        public Object RecipientDetails { get; set; }
        public Object RecipientTypo { get; set; }
        public Object WhenChanged { get; set; }
        public Object AccountDisabled { get; set; }
        public Object Notes { get; set; }
        public Object Manager { get; set; }
        public Object Company { get; set; }
        public Object WhenCreated { get; set; }
    }
}
