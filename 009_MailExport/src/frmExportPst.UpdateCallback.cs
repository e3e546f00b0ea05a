/*
 * Adds a nested parameterless, void delegate type to the partial export form.
 */
using System.Windows.Forms;

namespace MailExport
{
  public partial class frmExportPst : Form
  {
    public delegate void UpdateCallback();
  }
}
