namespace Pelvera.Office.Application.Logging
{
    /// <summary>
    /// How an error log writer names its file. The programs name the same kind in several ways;
    /// those names are aliases of one member.
    /// </summary>
    public enum LogFileType
    {
        /// <summary>One text file, "&lt;ProductName&gt;ErrorLog.txt", in ErrorLogPath.</summary>
        TextFile = 0,
        Txt = TextFile,
        General = TextFile,
        SingleFile = TextFile,
        ErrorLog = TextFile,
        ActivityLogFile = TextFile,

        /// <summary>One text file a day, the date added to the file name.</summary>
        DailyLogFile = 1,

        /// <summary>One text file for each writer, named with the time the writer was created.</summary>
        TimestampAsFileName = 2
    }
}
