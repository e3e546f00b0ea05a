using System;
using System.Windows.Forms;

namespace TeamsTaskRunner
{
    static class Program
    {
        /// <summary>
        /// The form reads its task name from the command line itself (the main program and the task
        /// scheduler pass it quoted); its load checks the licence first and closes the form when it is refused.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new TeamsTaskRunner());
        }
    }
}
