/*
 * Declares a user control whose only code is the constructor loading its XAML-defined content; it
 * keeps no state and exposes no members of its own.
 */
using System.Windows;
using System.Windows.Controls;
using LicenseManager;
using MailSuite.Support;
using System.Xml.Serialization;
using Pelvera.Office.Application.Logging;

namespace ManagerbyRules
{
    /// <summary>
    /// Interaction logic for UserControlBlock.xaml
    /// </summary>
    public partial class UserControlBlock : UserControl
    {
        public UserControlBlock()
        {
            InitializeComponent();
        }

    }
}
