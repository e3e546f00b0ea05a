namespace Pelvera.Office.Application.Logging
{
    /// <summary>
    /// Holds the error log writer of the program. Programs create it at their start
    /// (CreateErrorLogWriter), set its log folder and product names, and every class writes through
    /// ActiveErrorLogWriter.
    /// </summary>
    public static class ErrorLog
    {
        private static ErrorLogWriter activeErrorLogWriter;
        private static readonly object sync = new object();

        /// <summary>
        /// The writer that CreateErrorLogWriter made last; a plain text-file writer until one is made.
        /// </summary>
        public static ErrorLogWriter ActiveErrorLogWriter
        {
            get
            {
                lock (sync)
                {
                    if (activeErrorLogWriter == null)
                    {
                        activeErrorLogWriter = new ErrorLogWriter(LogFileType.TextFile);
                    }
                    return activeErrorLogWriter;
                }
            }
        }

        /// <summary>
        /// Creates a writer of the given kind and makes it the active one.
        /// </summary>
        public static ErrorLogWriter CreateErrorLogWriter(LogFileType logFileType)
        {
            ErrorLogWriter writer = new ErrorLogWriter(logFileType);
            lock (sync)
            {
                activeErrorLogWriter = writer;
            }
            return writer;
        }
    }
}
