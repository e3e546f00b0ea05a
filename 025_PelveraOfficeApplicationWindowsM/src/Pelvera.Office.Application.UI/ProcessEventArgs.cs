using System;

namespace Pelvera.Office.Application.UI
{
    /// <summary>
    /// Passed to the ProcessStart handler: the name the process was started with, and its argument.
    /// </summary>
    public class ProcessStartEventArgs : EventArgs
    {
        public ProcessStartEventArgs(string processName, object argument)
        {
            ProcessName = processName;
            Argument = argument;
        }

        public string ProcessName { get; private set; }

        public object Argument { get; private set; }
    }

    /// <summary>
    /// Passed to the ProcessCancel handler when the user asks the running process to stop.
    /// </summary>
    public class ProcessCancelEventArgs : EventArgs
    {
        public ProcessCancelEventArgs(string processName)
        {
            ProcessName = processName;
        }

        public string ProcessName { get; private set; }
    }

    /// <summary>
    /// A status text the running process reports to its dialog.
    /// </summary>
    public class NotifyEventArgs : EventArgs
    {
        public NotifyEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
