using System;
using System.Windows.Forms;

namespace ManagerTaskRunner
{
    static class Program
    {
        /// <summary>
        /// The form reads its task name from the command line itself (the task scheduler passes it
        /// quoted); its load checks the licence first and closes the form when it is refused.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new ManagerTaskRunner());
        }
    }
}
