using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pelvera.Office.Application.UI
{
    /// <summary>
    /// The page holder of a wizard: a TabControl whose tab headers show only in the designer, so
    /// the pages are changed by the wizard's Back and Next buttons (SelectedIndex).
    /// </summary>
    public class WizardTabControl : TabControl
    {
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!DesignMode)
            {
                Appearance = TabAppearance.FlatButtons;
                ItemSize = new Size(0, 1);
                SizeMode = TabSizeMode.Fixed;
            }
        }
    }
}
