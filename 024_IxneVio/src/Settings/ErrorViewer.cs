using System.Collections.Generic;

namespace IxneVio.Settings
{
    /// <summary>
    /// The settings window's connection errors in the error viewer: each entry of dicError (keyed by
    /// error code) holds the user name, the message, the resolution and the full text.
    /// </summary>
    public class ErrorViewer : SPOnlineReporter.frmErrorViewer
    {
        public Dictionary<int, string[]> dicError
        {
            set
            {
                dicerrors = new Dictionary<string, string[]>();
                foreach (string[] error in value.Values)
                {
                    dicerrors[error[0]] = new string[] { error[1], error[2] };
                }
            }
        }
    }
}
