// Stand-in for the Microsoft Graph SDK (v4 style): authentication and errors. The service calls of
// GraphServiceClient work on the local tenant folder (TenantStandIn, stubs/README.md), which stands for
// the signed-in service: the client asks its provider for no token.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    /// <summary>The error a Graph call answers with (code and message).</summary>
    public class Error
    {
        public string Code { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return "Code: " + Code + Environment.NewLine + "Message: " + Message;
        }
    }

    public class ServiceException : Exception
    {
        public Error Error { get; private set; }

        public ServiceException(Error error, Exception innerException = null)
            : base(error != null ? error.ToString() : null, innerException)
        {
            Error = error;
        }
    }
}
