/*
 * A TabControl that hides its tab strip at run time but keeps the tabs visible in the designer.
 */
using System;
using System.Windows.Forms;

namespace System.Windows.Forms
{
    public class WizardPages : TabControl
    {
        protected override void WndProc(ref Message m)
        {
            // Hide tabs by trapping the TCM_ADJUSTRECT message
            if (m.Msg == 0x1328 && !this.DesignMode) m.Result = (IntPtr)1;
            else
                base.WndProc(ref m);
        }
    }
}
