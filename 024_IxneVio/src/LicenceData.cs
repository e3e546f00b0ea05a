/*
 * Plain data classes for an account and its users. Both OrganizationInformation and
 * UsersInformation can carry a list of ServiceDetails, each naming one service with its type,
 * status and target class. Every member is an auto-property, with no logic or validation.
 */
using System;
using System.Collections.Generic;

namespace IxneVio
{
    public class OrganizationInformation
    {
        public string AccountId { get; set; }

        public string AccountName { get; set; }

        public string PartNumber { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until a caller assigns a list.
        /// </summary>
        public List<ServiceDetails> ServiceInformation { get; set; }
    }

    public class ServiceDetails
    {
        public string ServiceName { get; set; }

        public string ServiceType { get; set; }

        public string ServiceStatus { get; set; }

        public string TargetClass { get; set; }
    }

    /// <summary>
    /// One user of a picker's user list, read from the columns of the mailbox table; a user with
    /// several service plans stands once per plan, with ServiceName, ServiceType and ServiceStatus.
    /// </summary>
    public class UsersInformation
    {
        public string DisplayName { get; set; }
        public string ObjectId { get; set; }
        public string DistingName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string Department { get; set; }
        public string Title { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string UsageLocation { get; set; }
        public string AccountSKUId { get; set; }
        public string Licensed { get; set; }
        public string ServiceName { get; set; }
        public string ServiceType { get; set; }
        public string ServiceStatus { get; set; }
        /// <summary>
        /// These non-nullable DateTime values default to DateTime.MinValue when left unset, so a
        /// missing value cannot be told apart by null.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public DateTime LastPasswordChange { get; set; }
        public DateTime LastLogonTime { get; set; }
        public List<ServiceDetails> ServiceInformation { get; set; }
    }
}
