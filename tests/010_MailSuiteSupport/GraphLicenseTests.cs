using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MailSuite.Support;
using Pelvera.Office.Application.Logging;
using Xunit;

namespace Tests.MailSuiteSupport
{
    // The pickers' licence and user lists read Graph over HTTP (subscribedSkus, beta/users page by page):
    // here from the web endpoints stand-in over a tenant folder of two SKUs and more users than one page.
    // The tenant folder, the settings and the error log are process-wide: the tests share the collection.
    [Collection("ErrorLog")]
    public class GraphLicenseTests : IDisposable
    {
        const string Pack = "6fd2c87f-b296-42f0-b197-1e91e994b900", Teams = "57ff2da0-773e-42df-b2af-ffb7a2317929",
            Exchange = "efb87545-963c-4e0d-99df-69c6916d9eb0", Mail = "4b9405b0-7788-4568-add1-99614e613b69";

        readonly string tenant = Path.Combine(Path.GetTempPath(), "tenant-" + Guid.NewGuid().ToString("N"));
        readonly WebEndpointsServer server;

        public GraphLicenseTests()
        {
            Directory.CreateDirectory(tenant);
            File.WriteAllText(Path.Combine(tenant, "tenant.json"), "{\"AccountSkus\":["
                + "{\"AccountSkuId\":\"contoso:ENTERPRISEPACK\",\"SkuPartNumber\":\"ENTERPRISEPACK\",\"SkuId\":\"" + Pack + "\",\"ActiveUnits\":25,\"ServiceStatus\":["
                + Plan("TEAMS1", Teams, "TeamspaceAPI") + "," + Plan("EXCHANGE_S_ENTERPRISE", Exchange, "Exchange") + "]},"
                + "{\"AccountSkuId\":\"contoso:EXCHANGESTANDARD\",\"SkuPartNumber\":\"EXCHANGESTANDARD\",\"SkuId\":\"" + Mail + "\",\"ActiveUnits\":5,\"ServiceStatus\":["
                + Plan("EXCHANGE_S_STANDARD", "9aaf7827-d63c-4b61-89c3-182f06f82e5c", "Exchange") + "]}]}");
            // Two licensed users, then a hundred without a licence: three pages of a hundred.
            var users = new List<string>
            {
                "{\"UserPrincipalName\":\"alexw@contoso.example\",\"DisplayName\":\"Alex Wilber\",\"Department\":\"Sales\",\"Licenses\":[{\"AccountSkuId\":\"contoso:ENTERPRISEPACK\",\"ServiceStatus\":["
                    + "{\"ServicePlan\":{\"ServiceName\":\"TEAMS1\"},\"ProvisioningStatus\":\"Success\"},{\"ServicePlan\":{\"ServiceName\":\"EXCHANGE_S_ENTERPRISE\"},\"ProvisioningStatus\":\"Disabled\"}]}]}",
                "{\"UserPrincipalName\":\"meganb@contoso.example\",\"DisplayName\":\"Megan Bowen\",\"Licenses\":[{\"AccountSkuId\":\"contoso:ENTERPRISEPACK\"}]}",
            };
            for (int i = 0; i < 100; i++)
                users.Add("{\"UserPrincipalName\":\"user" + i.ToString("000") + "@contoso.example\",\"DisplayName\":\"User " + i.ToString("000") + "\"}");
            File.WriteAllText(Path.Combine(tenant, "users.json"), "[" + string.Join(",", users) + "]");
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", tenant);
            ErrorLogWriter log = ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            log.ErrorLogPath = Path.Combine(tenant, "Log");
            server = new WebEndpointsServer();
        }

        public void Dispose()
        {
            server.Dispose();
            Environment.SetEnvironmentVariable("TENANT_STANDIN_DIR", null);
            ErrorLog.CreateErrorLogWriter(LogFileType.TextFile);
            FetchUsers.userInfoColl.Clear();
            Directory.Delete(tenant, true);
        }

        static string Plan(string name, string id, string type)
        {
            return "{\"ServicePlan\":{\"ServiceName\":\"" + name + "\",\"ServicePlanId\":\"" + id + "\",\"ServiceType\":\"" + type + "\",\"TargetClass\":\"User\"}}";
        }

        [Fact]
        public void TheTenantsLicencePacksAreReadWithTheirServicePlans()
        {
            using (var fetch = new FetchLicense())
            {
                List<FetchLicense.OrganizationInformation> packs = fetch.GetLicenseInfoOrganization();
                Assert.Equal(new[] { "ENTERPRISEPACK", "EXCHANGESTANDARD" }, packs.Select(p => p.PartNumber));
                // The SKU id lands in AccountName, the part number in AccountId, as the code sets them.
                Assert.Equal(Pack, packs[0].AccountName);
                Assert.Equal("ENTERPRISEPACK", packs[0].AccountId);
                Assert.Equal(new[] { "TEAMS1", "EXCHANGE_S_ENTERPRISE" }, packs[0].ServiceInformation.Select(s => s.ServiceName));
                Assert.Equal(Teams, packs[0].ServiceInformation[0].AccountSKUId);
                Assert.Equal("User", packs[0].ServiceInformation[0].TargetClass);
                Assert.Single(packs[1].ServiceInformation);
            }
        }

        [Fact]
        public void EveryPageOfUsersIsReadWithTheServicePlansOfTheirLicences()
        {
            using (var fetch = new FetchUsers())
            {
                List<UsersInformation> users = fetch.GetLicenseInfoUsers();
                Assert.Equal(102, users.Count);
                Assert.Equal("user099@contoso.example", (string)users.Last().EmailAddress);

                UsersInformation alex = users.Single(u => (string)u.EmailAddress == "alexw@contoso.example");
                Assert.Equal("Yes", (string)alex.Licensed);
                Assert.Equal("Sales", (string)alex.Department);
                // The plan a licence disables shows as Disabled; each row names its pack.
                Assert.Equal(new[] { "TEAMS1:Success", "EXCHANGE_S_ENTERPRISE:Disabled" }, alex.ServiceInformation.Select(s => s.ServiceName + ":" + s.ServiceStatus));
                Assert.All(alex.ServiceInformation, s => Assert.Equal("ENTERPRISEPACK", s.AccountSKUId));
                // A licence that disables nothing enables every plan of its pack.
                UsersInformation megan = users.Single(u => (string)u.EmailAddress == "meganb@contoso.example");
                Assert.Equal(new[] { "Success", "Success" }, megan.ServiceInformation.Select(s => s.ServiceStatus));

                UsersInformation other = users.Single(u => (string)u.EmailAddress == "user050@contoso.example");
                Assert.Equal("No", (string)other.Licensed);
                Assert.Equal("", other.ServiceInformation.Single().ServiceName);
            }
        }
    }
}
