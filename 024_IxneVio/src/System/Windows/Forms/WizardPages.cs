/*
 * Tab control that, at run time, answers one window message with result 1 instead of passing it to
 * the base control.
 */
using System;
using System.Windows.Forms;


namespace System.Windows.Forms
{
    public class WizardPages: TabControl
    {

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x1328 && this.DesignMode == false)
            {
                m.Result = (IntPtr)1;
            }
            else
            {
                base.WndProc(ref m);
            }
        }
    }
}
