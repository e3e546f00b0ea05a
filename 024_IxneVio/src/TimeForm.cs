using System.Drawing;
using System.Windows.Forms;

namespace IxneVio
{
    /// <summary>
    /// The working hours' time pickers, from and to, on one panel that the WPF date windows host
    /// (DateConversation, pgdateselectioncomparison place panel1 in a WindowsFormsHost).
    /// </summary>
    public class TimeForm : Form
    {
        public Panel panel1 = new Panel();
        public DateTimePicker startpicker = new DateTimePicker();
        public DateTimePicker endpicker = new DateTimePicker();

        public TimeForm()
        {
            Label from = new Label { Text = "From", Location = new Point(3, 9), Size = new Size(40, 13) };
            Label to = new Label { Text = "To", Location = new Point(160, 9), Size = new Size(25, 13) };
            foreach (DateTimePicker picker in new[] { startpicker, endpicker })
            {
                picker.Format = DateTimePickerFormat.Time;
                picker.ShowUpDown = true;
                picker.Size = new Size(100, 21);
            }
            startpicker.Location = new Point(48, 5);
            endpicker.Location = new Point(190, 5);
            panel1.Size = new Size(320, 35);
            panel1.Controls.AddRange(new Control[] { from, startpicker, to, endpicker });
            Controls.Add(panel1);
        }
    }
}
