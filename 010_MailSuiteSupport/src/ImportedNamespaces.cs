// Namespaces of this library that the program's files import (using, or an alias) but take nothing
// from: they are declared here so that those imports resolve. Nothing is declared in them.
namespace MailSuite.Support.Authentication { }
namespace MailSuite.Support.ComboProvider { }
namespace MailSuite.Support.CommonPath { }
namespace MailSuite.Support.Components { }
namespace MailSuite.Support.Controller { }
namespace MailSuite.Support.ExchangeEWS.Management { }
namespace MailSuite.Support.GraphAPI.Management { }
namespace MailSuite.Support.Helper { }
namespace MailSuite.Support.Helpers { }
namespace MailSuite.Support.Local { }
namespace MailSuite.Support.Logging { }
namespace MailSuite.Support.Manager { }
namespace MailSuite.Support.MessageBoxAssistant { }
namespace MailSuite.Support.Methods { }
namespace MailSuite.Support.Outlook.Management { }
namespace MailSuite.Support.Properties { }
namespace MailSuite.Support.Security { }
namespace MailSuite.Support.Settings.Helper { }
namespace MailSuite.Support.TasksHandler { }
namespace MailSuite.Support.Uc_dbconnection { }
namespace MailSuite.Support.Utility.AudioRecording { }
namespace MailSuite.Support.Utility.CustomProperties { }
namespace MailSuite.Support.Utility.Regularexprssions { }
namespace MailSuite.Support.Utility.WPF_UserControl.DateControl { }
namespace MailSuite.Support.Utility.WPF_UserControl.UserPicker { }
namespace MailSuite.Support.Views { }
