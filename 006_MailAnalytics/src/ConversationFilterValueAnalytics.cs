using System;


namespace Mail_Analytics
{
    /// <summary>
    /// Conversation Filter Value set
    /// </summary>
    public class ConversationFilterValueAnalytics
    {
        /// <summary>
        /// Field Name
        /// </summary>
        public String FieldName { get; set; }
        /// <summary>
        /// Field Value
        /// </summary>
        public String FieldValue { get; set; }
        /// <summary>
        /// Field Date
        /// </summary>
        public String FieldDate { get; set; }
    }
}
