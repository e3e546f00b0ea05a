using System.Collections.Generic;

namespace Pelvera.Office.Application.WindowsManagement
{
    /// <summary>The messages of this namespace's exceptions, by name.</summary>
    internal static class Strings
    {
        private static readonly Dictionary<string, string> messages = new Dictionary<string, string>
        {
            { "DuplicateTargetNameException.Message", "A credential with this target name and type already exists." }
        };

        public static string Get(string name)
        {
            string message;
            return messages.TryGetValue(name, out message) ? message : name;
        }
    }
}
