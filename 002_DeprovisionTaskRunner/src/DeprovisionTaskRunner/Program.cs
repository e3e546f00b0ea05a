using System;
using System.Windows.Forms;

namespace DeprovisionTaskRunner
{
    static class Program
    {
        /// <summary>
        /// The form reads its task name from the command line itself (the main program and the
        /// task scheduler pass it quoted). A form that its licence check closed has nothing to run.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            DeprovisionTaskRunner form = new DeprovisionTaskRunner();
            if (!form.IsDisposed)
            {
                Application.Run(form);
            }
        }
    }
}
