// Stand-in for PowerShell's System.Management.Automation (see stubs/README.md): the namespaces that the
// project's files name in using directives without calling into them, each with one type of the real
// assembly so that the namespace exists.
namespace System.Management.Automation.Host
{
    public abstract class PSHost { }
}

namespace System.Management.Automation.Language
{
    public interface IScriptExtent { }
}

namespace System.Management.Automation.Provider
{
    public abstract class CmdletProvider { }
}

namespace System.Management.Automation.Tracing
{
    public enum PowerShellTraceLevel { }
}

namespace Microsoft.PowerShell
{
    public enum ExecutionPolicy { Unrestricted, RemoteSigned, AllSigned, Restricted, Default, Bypass, Undefined }
}

namespace Microsoft.PowerShell.Commands
{
    public class ModuleSpecification { }
}
