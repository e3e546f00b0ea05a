// Stand-in for the remote PowerShell sessions that the project's code drives (Exchange Online, on-premises
// Exchange, MSOnline, Group Policy): these servers can't be had here, so a runspace runs the cmdlets and
// the script texts the code sends over the local tenant folder (TENANT_STANDIN_DIR, stubs/README.md).
// A Get- reads the folder, a change cmdlet writes it; an unknown cmdlet or identity fails as PowerShell
// does (terminating: an exception; otherwise an error record in the error stream).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Text;
using Newtonsoft.Json.Linq;
using TenantStandIn;

namespace System.Management.Automation
{
    internal sealed partial class TenantSession
    {
        private readonly bool remote, exchange;
        private bool msolConnected;
        internal readonly Dictionary<string, object> Variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> modules = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <param name="remote">a session on a server (WSMan), else a local one</param>
        /// <param name="exchange">an Exchange session (shell Microsoft.Exchange): it serves the Exchange cmdlets,
        /// and a local or Windows PowerShell session the modules' ones (MSOnline, GroupPolicy)</param>
        internal TenantSession(bool remote, bool exchange)
        {
            this.remote = remote;
            this.exchange = exchange;
            Variables["true"] = true;
            Variables["false"] = false;
            Variables["null"] = null;
        }

        internal void ImportModule(string name) => modules.Add(name);

        /// <summary>Runs commands as one pipeline: each command's output is the next one's input.</summary>
        internal Collection<PSObject> Run(IEnumerable<Command> commands, List<ErrorRecord> errors)
        {
            List<PSObject> flow = null;
            foreach (Command command in commands)
            {
                if (command.IsScript)
                    flow = RunScript(command.CommandText, errors, null);
                else
                {
                    var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (CommandParameter p in command.Parameters) parameters[p.Name] = p.Value;
                    flow = Invoke(command.CommandText.Trim(), parameters, flow, errors);
                }
            }
            return new Collection<PSObject>(flow ?? new List<PSObject>());
        }

        private List<PSObject> Invoke(string name, Dictionary<string, object> parameters, List<PSObject> input, List<ErrorRecord> errors)
        {
            var call = new Call(this, name, parameters, input ?? new List<PSObject>(), errors);
            if (!Cmdlets.TryGetValue(name, out var cmdlet) || (!Everywhere.Contains(name) && exchange != !Modules.Contains(name)))
            {
                string message = "The term '" + name + "' is not recognized as the name of a cmdlet, function, script file, or operable program. Check the spelling of the name, or if a path was included, verify that the path is correct and try again.";
                var record = new ErrorRecord(new CommandNotFoundException(message), "CommandNotFoundException", ErrorCategory.ObjectNotFound, name);
                throw Terminating(record);
            }
            return cmdlet(call).ToList();
        }

        internal RuntimeException Terminating(ErrorRecord record)
        {
            if (remote) return new RemoteException(record);
            var ex = record.Exception as RuntimeException ?? new RuntimeException(record.Exception.Message, record.Exception);
            ex.ErrorRecord = record;
            return ex;
        }

        /// <summary>One cmdlet call: its parameters, pipeline input and error stream.</summary>
        internal sealed class Call
        {
            internal readonly TenantSession Session;
            internal readonly string Name;
            internal readonly Dictionary<string, object> Parameters;
            internal readonly List<PSObject> Input;
            internal readonly List<ErrorRecord> Errors;

            internal Call(TenantSession session, string name, Dictionary<string, object> parameters, List<PSObject> input, List<ErrorRecord> errors)
            {
                Session = session; Name = name; Parameters = parameters; Input = input; Errors = errors;
            }

            internal bool Has(string name) => Parameters.ContainsKey(name);

            internal string Str(string name)
            {
                if (!Parameters.TryGetValue(name, out object v) || v == null) return null;
                return v is PSObject ps && !(ps.BaseObject is IEnumerable) ? ps.ToString() : ValueText(v);
            }

            internal List<string> List(string name, bool flags = false)
            {
                if (!Parameters.TryGetValue(name, out object v) || v == null) return new List<string>();
                return Values(v, flags).ToList();
            }

            internal bool Switch(string name) => Parameters.TryGetValue(name, out object v) && !(v is bool b && !b) && !"false".Equals(v?.ToString(), StringComparison.OrdinalIgnoreCase);

            internal int? Int(string name)
            {
                string s = Str(name);
                return int.TryParse(s, out int n) ? n : (int?)null;
            }

            /// <summary>A non-terminating error; terminating under -ErrorAction Stop.</summary>
            internal void Fail(string message, ErrorCategory category, object target)
            {
                var record = new ErrorRecord(new InvalidOperationException(message), Name, category, target, Name);
                if ("Stop".Equals(Str("ErrorAction"), StringComparison.OrdinalIgnoreCase))
                {
                    var ex = Session.Terminating(record);
                    ex.StopsScript = true;
                    throw ex;
                }
                Errors.Add(record);
            }

            internal void NotFound(string identity) =>
                Fail("The operation couldn't be performed because object '" + identity + "' couldn't be found on '" + TenantName() + "'.", ErrorCategory.ObjectNotFound, identity);

            internal void Required(string parameter)
            {
                if (!Has(parameter))
                    throw Session.Terminating(new ErrorRecord(new ParameterBindingException("Cannot process command because of one or more missing mandatory parameters: " + parameter + "."), "MissingMandatoryParameter," + Name, ErrorCategory.InvalidArgument, null, Name));
            }
        }

        internal static string ValueText(object v)
        {
            if (v is string s) return s;
            if (v is PSObject ps) return ps.ToString();
            if (v is DateTime d) return d.ToString("o", CultureInfo.InvariantCulture);
            if (v is IEnumerable e) return string.Join(",", e.Cast<object>().Select(ValueText));
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        /// <summary>The values of a parameter: a list's items; a string is one value, or, for a flags
        /// parameter (AccessRights, RecipientTypeDetails, …), its comma-separated names.</summary>
        internal static IEnumerable<string> Values(object v, bool flags = false)
        {
            if (v is PSObject ps) v = ps.BaseObject;
            if (v == null) return new string[0];
            if (v is string s) return flags ? s.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0) : new[] { s };
            if (v is IEnumerable e && !(v is IDictionary)) return e.Cast<object>().SelectMany(x => Values(x, flags));
            return new[] { ValueText(v) };
        }

        internal static string TenantName()
        {
            var tenant = TenantFolder.Tenant();
            return (string)tenant["Name"] ?? (string)tenant["name"] ?? "tenant";
        }
    }
}
