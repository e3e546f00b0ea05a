using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Windows;
using System.Windows.Controls;
using static Pelvera.Office.Application.Logging.ErrorLog;

namespace IxneVio.Provision_Users
{
    /// <summary>
    /// Picks the tenant user whose licences, permissions, groups or roles the new user copies:
    /// strUserSelection is "display name%user principal name" once OK is pressed on a user.
    /// </summary>
    public class ProvisionUserSelection : Window
    {
        public Label lblContent = new Label();
        public Label lblContentText = new Label();
        public string strUserSelection = string.Empty;

        private readonly ListBox lstUsers = new ListBox { Height = 250 };

        public ProvisionUserSelection(string title)
        {
            Title = title;
            Width = 420;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Button btnOK = new Button { Content = "OK", Width = 75, Margin = new Thickness(5), IsDefault = true };
            btnOK.Click += (sender, e) =>
            {
                if (lstUsers.SelectedItem is ListBoxItem user)
                {
                    strUserSelection = user.Content + "%" + user.Tag;
                    DialogResult = true;
                }
            };
            Button btnCancel = new Button { Content = "Cancel", Width = 75, Margin = new Thickness(5), IsCancel = true };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnOK);
            buttons.Children.Add(btnCancel);

            StackPanel content = new StackPanel { Margin = new Thickness(10) };
            content.Children.Add(lblContent);
            content.Children.Add(lblContentText);
            content.Children.Add(lstUsers);
            content.Children.Add(buttons);
            Content = content;
            Loaded += (sender, e) => LoadUsers();
        }

        private void LoadUsers()
        {
            Runspace runspace = null;
            try
            {
                runspace = ManageProvision.OpenExchangeRunspace();
                foreach (PSObject user in ManageProvision.RunCommand(runspace, "Get-User", new System.Collections.Generic.Dictionary<string, object> { { "ResultSize", "Unlimited" } }))
                {
                    lstUsers.Items.Add(new ListBoxItem { Content = Convert.ToString(user.Properties["DisplayName"]?.Value), Tag = Convert.ToString(user.Properties["UserPrincipalName"]?.Value) });
                }
            }
            catch (Exception ex)
            {
                ActiveErrorLogWriter.WriteToLog("ProvisionUserSelection", "LoadUsers", ex.Message);
            }
            finally
            {
                ManageProvision.CloseExchangeRunspace(runspace);
            }
        }
    }
}
