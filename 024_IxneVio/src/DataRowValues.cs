using System.Collections.Generic;

namespace IxneVio
{
    /// <summary>
    /// One user row of the tenant user grid, read from the columns of the users table, with the
    /// licence checkboxes LicencePicker shows for it.
    /// </summary>
    public class DataRowValues
    {
        public string Guid { get; set; }
        public string DisplayName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailID { get; set; }
        public string Designation { get; set; }
        public string Department { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Location { get; set; }
        public List<CheckBoxLicences> CheckBoxVal { get; set; }
    }
}
