/*
 * Holds one assignee's name, principal type, inheritance source and list of definition names, with
 * no behaviour of its own.
 */
using System.Collections.Generic;


namespace SPOnlineReporter
{
    public class ListPermissions
    {
        public string AssigneeName { get; set; }

        public string InheritedFrom { get; set; }

        public List<string> AssigneeDefinitions { get; set; }
 
        public string PrincipalType { get; set; }
    }
}
