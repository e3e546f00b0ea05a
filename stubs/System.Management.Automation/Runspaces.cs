// Stand-in for PowerShell's System.Management.Automation (see stubs/README.md): runspaces, their
// connection settings, pipelines and commands. A runspace (local, or remote to Exchange Online / on-premises
// Exchange over WSMan) runs its commands through the tenant stand-in (TenantSession.cs) over the local
// tenant folder (TENANT_STANDIN_DIR); a remote one that can't reach the tenant fails to open as an
// unreachable server does.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation.Remoting;

namespace System.Management.Automation.Runspaces
{
    public enum RunspaceState { BeforeOpen, Opening, Opened, Closed, Closing, Broken, Disconnecting, Disconnected, Connecting }

    public enum PipelineState { NotStarted, Running, Stopping, Stopped, Completed, Failed, Disconnected }

    public enum AuthenticationMechanism { Default, Basic, Negotiate, NegotiateWithImplicitCredential, Credssp, Digest, Kerberos }

    public sealed class RunspaceStateInfo
    {
        internal RunspaceStateInfo(RunspaceState state, Exception reason) { State = state; Reason = reason; }
        public RunspaceState State { get; }
        public Exception Reason { get; }
        public override string ToString() => State.ToString();
    }

    public abstract class RunspaceConnectionInfo
    {
        public PSCredential Credential { get; set; }
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
        public int OpenTimeout { get; set; } = 180000;
        public int OperationTimeout { get; set; } = 180000;
    }

    public sealed class WSManConnectionInfo : RunspaceConnectionInfo
    {
        public WSManConnectionInfo() { }

        public WSManConnectionInfo(Uri uri, string shellUri, PSCredential credential)
        {
            ConnectionUri = uri;
            ShellUri = shellUri;
            Credential = credential;
        }

        public WSManConnectionInfo(bool useSsl, string computerName, int port, string appName, string shellUri, PSCredential credential)
            : this(new Uri((useSsl ? "https://" : "http://") + computerName + ":" + port + appName), shellUri, credential) { }

        public Uri ConnectionUri { get; set; }
        public string ShellUri { get; set; }
        public string ComputerName => ConnectionUri?.Host;
        public int MaximumConnectionRedirectionCount { get; set; } = 5;
        public ProxyAccessType ProxyAccessType { get; set; }
        public bool SkipCACheck { get; set; }
        public bool SkipCNCheck { get; set; }
        public bool SkipRevocationCheck { get; set; }
    }

    public class InitialSessionState
    {
        internal readonly List<string> Modules = new List<string>();
        public static InitialSessionState CreateDefault() => new InitialSessionState();
        public void ImportPSModule(string[] name) => Modules.AddRange(name);
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace() => new Runspace(null, InitialSessionState.CreateDefault());
        public static Runspace CreateRunspace(InitialSessionState initialSessionState) => new Runspace(null, initialSessionState);
        public static Runspace CreateRunspace(RunspaceConnectionInfo connectionInfo) => new Runspace(connectionInfo, null);
    }

    public class Runspace : IDisposable
    {
        internal readonly TenantSession Session;

        internal Runspace(RunspaceConnectionInfo connectionInfo, InitialSessionState state)
        {
            ConnectionInfo = connectionInfo;
            InitialSessionState = state;
            Session = new TenantSession(connectionInfo != null,
                ((connectionInfo as WSManConnectionInfo)?.ShellUri ?? string.Empty).EndsWith("Microsoft.Exchange", StringComparison.OrdinalIgnoreCase));
            RunspaceStateInfo = new RunspaceStateInfo(RunspaceState.BeforeOpen, null);
        }

        public RunspaceConnectionInfo ConnectionInfo { get; }
        public InitialSessionState InitialSessionState { get; }
        public RunspaceStateInfo RunspaceStateInfo { get; private set; }
        public SessionStateProxy SessionStateProxy => new SessionStateProxy(Session);

        public void Open()
        {
            if (RunspaceStateInfo.State != RunspaceState.BeforeOpen)
                throw new InvalidRunspaceStateException("Cannot open the runspace: its state is " + RunspaceStateInfo.State + ".");
            if (ConnectionInfo != null)
            {
                try { string root = TenantStandIn.TenantFolder.Root; }
                catch (InvalidOperationException ex)
                {
                    var uri = (ConnectionInfo as WSManConnectionInfo)?.ConnectionUri;
                    var failure = new PSRemotingTransportException("Connecting to remote server " + uri?.Host + " failed with the following error message : " + ex.Message);
                    RunspaceStateInfo = new RunspaceStateInfo(RunspaceState.Broken, failure);
                    throw failure;
                }
                // tenant.json Admins, where it is there, lists the accounts that may open a session.
                var admins = TenantStandIn.TenantFolder.Tenant()["Admins"] as Newtonsoft.Json.Linq.JArray;
                string user = ConnectionInfo.Credential?.UserName;
                if (admins != null && !admins.Any(a => string.Equals((string)a, user, StringComparison.OrdinalIgnoreCase)))
                {
                    var uri = (ConnectionInfo as WSManConnectionInfo)?.ConnectionUri;
                    var denied = new PSRemotingTransportException("Connecting to remote server " + uri?.Host + " failed with the following error message : Access is denied.") { ErrorCode = 5 };
                    RunspaceStateInfo = new RunspaceStateInfo(RunspaceState.Broken, denied);
                    throw denied;
                }
            }
            foreach (string module in InitialSessionState?.Modules ?? new List<string>())
                Session.ImportModule(module);
            RunspaceStateInfo = new RunspaceStateInfo(RunspaceState.Opened, null);
        }

        public void Close()
        {
            if (RunspaceStateInfo.State == RunspaceState.Opened || RunspaceStateInfo.State == RunspaceState.Broken)
                RunspaceStateInfo = new RunspaceStateInfo(RunspaceState.Closed, null);
        }

        public void Dispose()
        {
            RunspaceStateInfo = new RunspaceStateInfo(RunspaceState.Closed, null);
        }

        public Pipeline CreatePipeline() => new Pipeline(this);

        public Pipeline CreatePipeline(string command)
        {
            var pipeline = new Pipeline(this);
            pipeline.Commands.AddScript(command);
            return pipeline;
        }

        internal void EnsureOpened()
        {
            if (RunspaceStateInfo.State != RunspaceState.Opened)
                throw new InvalidRunspaceStateException("The runspace is not open: its state is " + RunspaceStateInfo.State + ".");
        }
    }

    public class SessionStateProxy
    {
        private readonly TenantSession session;
        internal SessionStateProxy(TenantSession session) { this.session = session; }
        public void SetVariable(string name, object value) => session.Variables[name] = value;
        public object GetVariable(string name) => session.Variables.TryGetValue(name, out object v) ? v : null;
    }

    public class Pipeline : IDisposable
    {
        private readonly Runspace runspace;
        private bool invoked;

        internal Pipeline(Runspace runspace) { this.runspace = runspace; }

        public CommandCollection Commands { get; } = new CommandCollection();
        public PipelineReader<object> Error { get; private set; } = new PipelineReader<object>(new List<object>());
        public bool HadErrors { get; private set; }
        public Runspace Runspace => runspace;

        public Collection<PSObject> Invoke()
        {
            if (invoked) throw new InvalidPipelineStateException("The pipeline was already invoked: a pipeline runs once.");
            invoked = true;
            runspace.EnsureOpened();
            var errors = new List<ErrorRecord>();
            try
            {
                return runspace.Session.Run(Commands, errors);
            }
            finally
            {
                HadErrors = errors.Count > 0;
                Error = new PipelineReader<object>(errors.Cast<object>().ToList());
            }
        }

        public void Dispose() { }
    }

    /// <summary>What a pipeline wrote to one of its streams, read once.</summary>
    public class PipelineReader<T>
    {
        private readonly Queue<T> items;
        internal PipelineReader(IEnumerable<T> items) { this.items = new Queue<T>(items); }
        public int Count => items.Count;
        public bool EndOfPipeline => items.Count == 0;
        public T Read() => items.Count > 0 ? items.Dequeue() : default(T);

        public Collection<T> ReadToEnd()
        {
            var all = new Collection<T>();
            while (items.Count > 0) all.Add(items.Dequeue());
            return all;
        }
    }

    public class Command
    {
        public Command(string command) : this(command, false) { }

        public Command(string command, bool isScript)
        {
            CommandText = command;
            IsScript = isScript;
        }

        public string CommandText { get; }
        public bool IsScript { get; }
        public CommandParameterCollection Parameters { get; } = new CommandParameterCollection();
        public override string ToString() => CommandText;
    }

    public sealed class CommandParameter
    {
        public CommandParameter(string name) : this(name, true) { }

        public CommandParameter(string name, object value)
        {
            // Callers write the name with or without its leading dash.
            Name = name?.TrimStart('-');
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public sealed class CommandParameterCollection : Collection<CommandParameter>
    {
        public void Add(string name) => Add(new CommandParameter(name));
        public void Add(string name, object value) => Add(new CommandParameter(name, value));
    }

    public sealed class CommandCollection : Collection<Command>
    {
        public void Add(string command) => Add(new Command(command));
        public void AddScript(string scriptContents) => Add(new Command(scriptContents, true));
    }

    public class PSSnapInException : RuntimeException
    {
        public PSSnapInException(string message) : base(message) { }
    }

    public class InvalidRunspaceStateException : Exception
    {
        public InvalidRunspaceStateException(string message) : base(message) { }
    }

    public class InvalidPipelineStateException : Exception
    {
        public InvalidPipelineStateException(string message) : base(message) { }
    }
}

namespace System.Management.Automation.Remoting
{
    public enum ProxyAccessType { None = 0, IEConfig = 1, WinHttpConfig = 2, AutoDetect = 4, NoProxyServer = 8 }

    public class PSRemotingTransportException : RuntimeException
    {
        public PSRemotingTransportException(string message) : base(message) { TransportMessage = message; }
        public int ErrorCode { get; set; }
        public string TransportMessage { get; set; }
    }
}
