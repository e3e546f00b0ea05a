// Stand-in for the MSOnline module's assembly Microsoft.Online.Administration.Automation.PSModule (see
// stubs/README.md): the types of the objects its cmdlets return, as the project's code reads them. The
// MSOnline cmdlets themselves run in the PowerShell stand-in (stubs/System.Management.Automation) over the
// tenant folder, which fills these from users.json.
using System.Collections.Generic;

namespace Microsoft.Online.Administration
{
    public enum ProvisioningStatus { Disabled, PendingActivation, PendingInput, PendingProvisioning, Success, Error }

    public enum ServiceAccountType { User, Tenant }

    public class AccountSkuIdentifier
    {
        public string AccountName { get; set; }
        public string SkuPartNumber { get; set; }
    }

    public class ServicePlan
    {
        public string ServiceName { get; set; }
        public ServiceAccountType TargetClass { get; set; }
    }

    public class ServiceStatus
    {
        public ServicePlan ServicePlan { get; set; }
        public ProvisioningStatus ProvisioningStatus { get; set; }
    }

    /// <summary>One licence of a user (Get-MsolUser's Licenses).</summary>
    public class UserLicense
    {
        public string AccountSkuId { get; set; }
        public AccountSkuIdentifier AccountSku { get; set; }
        public List<ServiceStatus> ServiceStatus { get; set; } = new List<ServiceStatus>();
    }
}

namespace Microsoft.Online.Administration.Automation
{
    public class MicrosoftOnlineException : System.Exception
    {
        public MicrosoftOnlineException(string message) : base(message) { }
    }
}

namespace Microsoft.Online.Administration.Automation.PSModule
{
    /// <summary>The module's Connect-MsolService cmdlet class (the cmdlet runs in the PowerShell stand-in).</summary>
    public class ConnectMsolService { }
}
