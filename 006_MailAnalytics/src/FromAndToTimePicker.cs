using System;
using System.Windows.Forms;

namespace Mail_Analytics
{
    /// <summary>
    /// The working-hours time range of the non-working-hours report: a from and a to time. Its
    /// panel (panel1) is shown inside the report window (a WindowsFormsHost), which reads
    /// startpicker and endpicker.
    /// </summary>
    public class FromAndToTimePicker : Form
    {
        public Panel panel1;
        public DateTimePicker startpicker;
        public DateTimePicker endpicker;

        public FromAndToTimePicker()
        {
            panel1 = new Panel { Width = 300, Height = 26 };
            startpicker = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 110, Left = 0, Value = DateTime.Today.AddHours(9) };
            endpicker = new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 110, Left = 140, Value = DateTime.Today.AddHours(18) };
            Label to = new Label { Text = "to", Left = 115, Width = 20, Top = 4 };
            panel1.Controls.Add(startpicker);
            panel1.Controls.Add(to);
            panel1.Controls.Add(endpicker);
            Controls.Add(panel1);
        }
    }
}
