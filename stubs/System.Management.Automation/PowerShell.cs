// Stand-in for PowerShell's System.Management.Automation (see stubs/README.md): the PowerShell command
// object, its streams and the errors that cmdlets raise. Commands run through the runspace's tenant
// stand-in (TenantSession.cs); without a runspace, a local one of its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Threading.Tasks;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private PowerShell() { }

        public static PowerShell Create() => new PowerShell();

        public PSCommand Commands { get; set; } = new PSCommand();
        public Runspace Runspace { get; set; }
        public PSDataStreams Streams { get; } = new PSDataStreams();
        public bool HadErrors { get; private set; }

        public PowerShell AddCommand(string cmdlet) { Commands.AddCommand(cmdlet); return this; }
        public PowerShell AddCommand(Command command) { Commands.AddCommand(command); return this; }
        public PowerShell AddParameter(string parameterName, object value) { Commands.AddParameter(parameterName, value); return this; }
        public PowerShell AddParameter(string parameterName) { Commands.AddParameter(parameterName); return this; }
        public PowerShell AddParameters(IDictionary parameters)
        {
            foreach (DictionaryEntry e in parameters) Commands.AddParameter(e.Key.ToString(), e.Value);
            return this;
        }
        public PowerShell AddScript(string script) { Commands.AddScript(script); return this; }

        public Collection<PSObject> Invoke()
        {
            if (Runspace == null)
            {
                Runspace = RunspaceFactory.CreateRunspace();
                Runspace.Open();
            }
            Runspace.EnsureOpened();
            var errors = new List<ErrorRecord>();
            try
            {
                return Runspace.Session.Run(Commands.Commands, errors);
            }
            finally
            {
                foreach (var e in errors) Streams.Error.Add(e);
                HadErrors = Streams.Error.Count > 0;
            }
        }

        public Collection<T> Invoke<T>()
        {
            var list = new Collection<T>();
            foreach (PSObject o in Invoke()) list.Add(o.BaseObject is T t ? t : (T)(object)o);
            return list;
        }

        public IAsyncResult BeginInvoke() => Task.Run(() => Invoke());

        public PSDataCollection<PSObject> EndInvoke(IAsyncResult asyncResult)
        {
            var output = new PSDataCollection<PSObject>();
            foreach (PSObject o in ((Task<Collection<PSObject>>)asyncResult).GetAwaiter().GetResult()) output.Add(o);
            return output;
        }

        public void Stop() { }
        public void Dispose() { }
    }

    public sealed class PSCommand
    {
        public CommandCollection Commands { get; } = new CommandCollection();

        public PSCommand AddCommand(string command) { Commands.Add(new Command(command)); return this; }
        public PSCommand AddCommand(Command command) { Commands.Add(command); return this; }
        public PSCommand AddScript(string script) { Commands.Add(new Command(script, true)); return this; }

        public PSCommand AddParameter(string parameterName, object value)
        {
            Last().Parameters.Add(new CommandParameter(parameterName, value));
            return this;
        }

        public PSCommand AddParameter(string parameterName)
        {
            Last().Parameters.Add(new CommandParameter(parameterName));
            return this;
        }

        public void Clear() => Commands.Clear();

        private Command Last()
        {
            if (Commands.Count == 0) throw new InvalidOperationException("A command is required to add a parameter. A command must be added to the PowerShell instance before adding a parameter.");
            return Commands[Commands.Count - 1];
        }
    }

    public sealed class PSDataStreams
    {
        public PSDataCollection<ErrorRecord> Error { get; } = new PSDataCollection<ErrorRecord>();
        public PSDataCollection<object> Warning { get; } = new PSDataCollection<object>();
    }

    public class PSDataCollection<T> : Collection<T>, IDisposable
    {
        public Collection<T> ReadAll()
        {
            var all = new Collection<T>();
            foreach (T item in this) all.Add(item);
            Clear();
            return all;
        }

        public void Dispose() { }
    }

    public enum ErrorCategory
    {
        NotSpecified, OpenError, CloseError, DeviceError, DeadlockDetected, InvalidArgument, InvalidData,
        InvalidOperation, InvalidResult, InvalidType, MetadataError, NotImplemented, NotInstalled,
        ObjectNotFound, OperationStopped, OperationTimeout, SyntaxError, ParserError, PermissionDenied,
        ResourceBusy, ResourceExists, ResourceUnavailable, ReadError, WriteError, FromStdErr,
        SecurityError, ProtocolError, ConnectionError, AuthenticationError, LimitsExceeded,
        QuotaExceeded, NotEnabled
    }

    public class ErrorCategoryInfo
    {
        internal ErrorCategoryInfo(ErrorCategory category, string activity, object target)
        {
            Category = category;
            Activity = activity;
            TargetName = target?.ToString() ?? string.Empty;
        }

        public ErrorCategory Category { get; }
        public string Activity { get; }
        public string Reason => Category.ToString();
        public string TargetName { get; }
        public override string ToString() => Category + ": (" + TargetName + ":) [" + Activity + "], " + Reason;
    }

    public class ErrorRecord
    {
        public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
        {
            Exception = exception;
            FullyQualifiedErrorId = errorId;
            TargetObject = targetObject;
            CategoryInfo = new ErrorCategoryInfo(errorCategory, null, targetObject);
        }

        internal ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject, string activity)
            : this(exception, errorId, errorCategory, targetObject)
        {
            CategoryInfo = new ErrorCategoryInfo(errorCategory, activity, targetObject);
        }

        public Exception Exception { get; }
        public string FullyQualifiedErrorId { get; }
        public object TargetObject { get; }
        public ErrorCategoryInfo CategoryInfo { get; }
        public override string ToString() => Exception.Message;
    }

    public class RuntimeException : Exception
    {
        private ErrorRecord errorRecord;
        /// <summary>Raised by -ErrorAction Stop: ends a whole script, not only its statement.</summary>
        internal bool StopsScript;
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(string message, Exception innerException) : base(message, innerException) { }

        public virtual ErrorRecord ErrorRecord
        {
            get => errorRecord ?? (errorRecord = new ErrorRecord(this, GetType().Name, ErrorCategory.NotSpecified, null));
            internal set => errorRecord = value;
        }
    }

    /// <summary>An error that a remote session raised, as the client sees it.</summary>
    public class RemoteException : RuntimeException
    {
        public RemoteException(string message) : base(message) { }

        internal RemoteException(ErrorRecord record) : base(record.Exception.Message)
        {
            ErrorRecord = record;
        }

        public PSObject SerializedRemoteException => new PSObject(ErrorRecord.Exception.Message);
    }

    public class CommandNotFoundException : RuntimeException
    {
        public CommandNotFoundException(string message) : base(message) { }
    }

    public class ParameterBindingException : RuntimeException
    {
        public ParameterBindingException(string message) : base(message) { }
    }

    public class ParseException : RuntimeException
    {
        public ParseException(string message) : base(message) { }
    }
}
