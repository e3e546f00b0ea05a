// Stand-in for the Microsoft Graph SDK (v4 style): authentication and errors. The service calls of
// GraphServiceClient work on the local tenant folder (TenantStandIn, stubs/README.md), which stands for
// the signed-in service: the client keeps its provider but asks it for no token.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public delegate Task AuthenticateRequestAsyncDelegate(HttpRequestMessage request);

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        public AuthenticateRequestAsyncDelegate AuthenticateRequestAsyncDelegate { get; set; }

        public DelegateAuthenticationProvider(AuthenticateRequestAsyncDelegate authenticateRequestAsyncDelegate)
        {
            AuthenticateRequestAsyncDelegate = authenticateRequestAsyncDelegate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            return AuthenticateRequestAsyncDelegate != null ? AuthenticateRequestAsyncDelegate(request) : Task.FromResult(0);
        }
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
        public HttpStatusCode StatusCode { get; set; }

        public ServiceException(Error error, Exception innerException = null)
            : base(error != null ? error.ToString() : null, innerException)
        {
            Error = error;
        }

        public bool IsMatch(string errorCode)
        {
            return Error != null && string.Equals(Error.Code, errorCode, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return Error != null ? Error.ToString() : base.ToString();
        }
    }
}
