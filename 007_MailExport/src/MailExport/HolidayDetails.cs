namespace MailExport
{
    /// <summary>
    /// To store the holiday details
    /// </summary>
    public class HolidayDetails
    {
        /// <summary>
        /// Gets or sets the WeekOffdays.
        /// </summary>
        /// <value>
        /// The WeekOffdays.
        /// </value>
        public string WeekOff { get; set; }

        /// <summary>
        /// Gets or sets the StartHours.
        /// </summary>
        /// <value>
        /// The StartHours.
        /// </value>
        public string StartHours { get; set; }

        /// <summary>
        /// Gets or sets the EndHours.
        /// </summary>
        /// <value>
        /// The EndHours.
        /// </value>
        public string EndHours { get; set; }

        /// <summary>
        /// Gets or sets the ExceptionDates.
        /// </summary>
        /// <value>
        /// the ExceptionDates.
        /// </value>
        public string ExceptionDates { get; set; }
    }
}
