using System.Collections.Generic;

namespace IxneVio
{
    /// <summary>
    /// Account details together with the service rows listed under it.
    /// </summary>
    public class OrganizationInformation
    {
        public string AccountId { get; set; }

        public string AccountName { get; set; }

        public string PartNumber { get; set; }

        public List<ServiceDetails> ServiceInformation { get; set; }
    }

    /// <summary>
    /// Name, type, status and target class of one service.
    /// </summary>
    public class ServiceDetails
    {
        public string ServiceName { get; set; }

        public string ServiceType { get; set; }

        public string ServiceStatus { get; set; }

        public string TargetClass { get; set; }
    }
}
