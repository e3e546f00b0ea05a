using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace IxneVio
{
    /// <summary>
    /// The members of one role group (ExchangeAdminUsers' "more users" link): the table it is given,
    /// in a read-only grid, under the group's name.
    /// </summary>
    public class GroupMoreUsers : Window
    {
        public GroupMoreUsers(DataTable members, string groupName)
        {
            Title = groupName;
            Width = 500;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = new DataGrid { ItemsSource = members.DefaultView, IsReadOnly = true };
        }
    }
}
