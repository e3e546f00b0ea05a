/*
 * Prompts for a search query name, rejects blank input and certain names that contain characters
 * not allowed in file names, and on OK publishes the trimmed name through a static property before
 * closing. Also declares an XML-serializable holder for a list of search attribute mappings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace ManagerbyRules
{
    /// <summary>
    /// Interaction logic for QueryName.xaml
    /// </summary>
    public partial class QueryName : Window
    {
        public static string SearchQueryName { get; set; }
        public QueryName()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Trimming first means whitespace-only input counts as empty.
            if (QueryNameBox.Text.Trim() == "")
            {
                MessageBox.Show("Search Query name cannot be empty", "Query Name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            else if (QueryNameBox.Text.Trim().IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1 && !QueryNameBox.Text.Trim().Contains('.'))
            {
                MessageBox.Show("Search Query name contains some invalid characters. Remove them and click 'OK'", "Query Name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The property is static, so the caller can read the result after the dialog closes;
            // Cancel leaves whatever value an earlier OK stored.
            SearchQueryName = QueryNameBox.Text.Trim();
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }

    /// <summary>
    /// XmlSerializer writes this as a LicenseItemMapping root with a Mappings element that holds
    /// one Attribute element per entry.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("LicenseItemMapping")]
    public class SearchAttributeList
    {
        [System.Xml.Serialization.XmlArray("Mappings"), System.Xml.Serialization.XmlArrayItem("Attribute", typeof(SearchAttributeMapping))]
        public List<SearchAttributeMapping> mappingDetails;

        public SearchAttributeList()
        {
            // Starting with an empty list keeps the field non-null when no mappings exist.
            mappingDetails = new List<SearchAttributeMapping>();
        }

    }
}
