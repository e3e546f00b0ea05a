using System.Windows.Forms;

namespace SPOnlineReporter
{
    /// <summary>
    /// The banner control at the top of the task wizard (TaskScheduler); the wizard declares it and
    /// sets nothing on it, so it is a plain panel.
    /// </summary>
    public class HeaderBanner : Panel
    {
    }
}
