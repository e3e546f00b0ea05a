using System.Windows;

namespace IxneVio
{
    /// <summary>
    /// The main program's start: opens MainUI.
    /// </summary>
    public partial class App : Application
    {
    }
}
