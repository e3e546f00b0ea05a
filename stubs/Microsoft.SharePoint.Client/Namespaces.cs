// Stand-in for the SharePoint Online client object model (CSOM): namespaces of the real assembly that the
// project's files import (using) but take no type from; each holds only an internal marker so that it exists.
namespace Microsoft.SharePoint.Client.Portability { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Client.Publishing { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Client.Search.Portable { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Client.Sharing { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Client.Taxonomy { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Client.Utilities { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Client.WebParts { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint.Client.WorkflowServices { internal static class NamespaceMarker { } }
namespace Microsoft.SharePoint { internal static class NamespaceMarker { } }
