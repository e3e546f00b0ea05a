namespace ManagerbyRules
{
    /// <summary>
    /// One search rule of a licence task: the user property, how it is compared and the value it is
    /// compared with; guid ties the rule to the licences chosen with it. Saved as an Attribute
    /// element of SearchAttributes.xml.
    /// </summary>
    public class SearchAttributeMapping
    {
        public string property { get; set; }
        public string condition { get; set; }
        public string value { get; set; }
        public string guid { get; set; }
    }
}
