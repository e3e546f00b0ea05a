using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MailSuite.Support;

namespace Tests
{
    /// <summary>
    /// The stand-in server of the Graph and Management Activity endpoints (stubs/WebEndpoints) on a free
    /// port, over the tenant folder that TENANT_STANDIN_DIR names when it starts, with Valuestore's two
    /// settings pointed at it. Its start and stop are timed out: a test never waits on it for good.
    /// </summary>
    public sealed class WebEndpointsServer : IDisposable
    {
        readonly Process process;
        readonly string graph = Valuestore.AzureResourceUrl, management = Valuestore.ManagementResourceUrl;

        public WebEndpointsServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebEndpoints.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + port)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
            });
            Task<string> started = process.StandardOutput.ReadLineAsync();
            if (!started.Wait(TimeSpan.FromSeconds(60)) || started.Result == null)
            {
                Stop();
                throw new TimeoutException("The web endpoints stand-in did not start.");
            }
            Valuestore.AzureResourceUrl = Valuestore.ManagementResourceUrl = "http://localhost:" + port;
        }

        public void Dispose()
        {
            Valuestore.AzureResourceUrl = graph;
            Valuestore.ManagementResourceUrl = management;
            Stop();
        }

        void Stop()
        {
            try
            {
                if (!process.HasExited) process.Kill();
                process.WaitForExit(10000);
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }
    }
}
