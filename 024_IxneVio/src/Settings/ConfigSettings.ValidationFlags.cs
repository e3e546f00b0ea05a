/*
 * Static state shared by all settings windows: three validity flags that start true, two cookie
 * fields, and a parameterless callback delegate type.
 */
using System.Windows;

namespace IxneVio.Settings
{
    public partial class ConfigSettings : Window
    {
        static bool SPValid = true;
        static bool ODValid = true;
        static bool SQLValid = true;
        static string _cookieString = string.Empty;
        static System.Net.CookieCollection _authCookie = null;
        public delegate void UpdateCallback();
    }
}
