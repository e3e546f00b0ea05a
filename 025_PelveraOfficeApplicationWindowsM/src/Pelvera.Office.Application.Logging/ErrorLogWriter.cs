using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Pelvera.Office.Application.Logging
{
    /// <summary>
    /// Writes one line per entry (time, source, procedure, message) to a text file in ErrorLogPath.
    /// Writing never throws: it is called from catch blocks.
    /// </summary>
    public class ErrorLogWriter
    {
        private readonly object sync = new object();
        private readonly DateTime created = DateTime.Now;

        public ErrorLogWriter(LogFileType logFileType)
        {
            LogFileType = logFileType;
            ErrorLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            ProductName = string.Empty;
            ProductLongName = string.Empty;
            ProductVersion = string.Empty;
            GatewaySignalName = string.Empty;
        }

        /// <summary>
        /// The active writer of the program (ErrorLog.ActiveErrorLogWriter).
        /// </summary>
        public static ErrorLogWriter ActiveErrorLogWriter
        {
            get { return ErrorLog.ActiveErrorLogWriter; }
        }

        public LogFileType LogFileType { get; private set; }

        /// <summary>The folder of the log file; created at the first write.</summary>
        public string ErrorLogPath { get; set; }

        /// <summary>Starts the file name: "&lt;ProductName&gt;ErrorLog.txt".</summary>
        public string ProductName { get; set; }

        public string ProductLongName { get; set; }

        public string ProductVersion { get; set; }

        /// <summary>
        /// The name of the event that a gateway waits on; it is set after each entry when
        /// EnableSignaling is on and such an event exists.
        /// </summary>
        public string GatewaySignalName { get; set; }

        public bool EnableSignaling { get; set; }

        /// <summary>The full path of the file the next entry goes to.</summary>
        public string ErrorLogFile
        {
            get
            {
                string name = (ProductName ?? string.Empty) + "ErrorLog";
                switch (LogFileType)
                {
                    case LogFileType.DailyLogFile:
                        name += " " + DateTime.Now.ToString("yyyy-MM-dd");
                        break;
                    case LogFileType.TimestampAsFileName:
                        name += " " + created.ToString("yyyy-MM-dd HH-mm-ss");
                        break;
                }
                return Path.Combine(ErrorLogPath ?? string.Empty, name + ".txt");
            }
        }

        public void WriteToLog(string source, string procedure, string message)
        {
            try
            {
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}{4}", DateTime.Now, source, procedure, message, Environment.NewLine);
                lock (sync)
                {
                    string file = ErrorLogFile;
                    string folder = Path.GetDirectoryName(file);
                    if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                    File.AppendAllText(file, line, Encoding.UTF8);
                }
                Signal();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Writes an entry whose message is an object's text (an exception, a number, ...).</summary>
        public void WriteToLog(string source, string procedure, object message)
        {
            WriteToLog(source, procedure, message == null ? string.Empty : message.ToString());
        }

        /// <summary>
        /// Writes an entry whose message is a format with its arguments; a message without
        /// placeholders gets the arguments appended.
        /// </summary>
        public void WriteToLog(string source, string procedure, string message, params object[] args)
        {
            string text = message ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                text = text.Contains("{0}") ? string.Format(text, args) : text + " " + string.Join(" ", args);
            }
            WriteToLog(source, procedure, text);
        }

        /// <summary>Writes an entry without a procedure name.</summary>
        public void WriteToLog(string source, string message)
        {
            WriteToLog(source, string.Empty, message);
        }

        private void Signal()
        {
            EventWaitHandle signal;
            if (EnableSignaling && !string.IsNullOrEmpty(GatewaySignalName) && EventWaitHandle.TryOpenExisting(GatewaySignalName, out signal))
            {
                using (signal)
                {
                    signal.Set();
                }
            }
        }
    }
}
