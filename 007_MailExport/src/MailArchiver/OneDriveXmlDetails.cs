/*
 * Holds the choices for one OneDrive task: the task type, the user name, the document type, the
 * export location and the task name, plus a flag for a time-stamped export. It has no logic of its
 * own, and callers set and read its values.
 */
namespace MailArchiver
{
    using System;

    /// <summary>
    /// Every member is an auto-property without an initializer, so the strings start null and
    /// ExportToTimeStamped starts false until a caller sets them.
    /// </summary>
    public class OneDriveXmlDetails
    {
        /// <summary>
        /// Gets or sets the selected task type.
        /// </summary>
        /// <value>The selected task type.</value>
        public string SelectedTaskType { get; set; }
        /// <summary>
        /// Gets or sets the name of the online user.
        /// </summary>
        /// <value>The name of the online user.</value>
        public string OnlineUserName { get; set; }
        /// <summary>
        /// Gets or sets the Document Type.
        /// </summary>
        /// <value>The Document Type.</value>
        public string DocumentType { get; set; }
        /// <summary>
        /// Gets or sets the export location.
        /// </summary>
        /// <value>The export location.</value>
        public string ExportLocation { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [export to time stamped].
        /// </summary>
        /// <value><c>true</c> if [export to time stamped]; otherwise, <c>false</c>.</value>
        public bool ExportToTimeStamped { get; set; }
        /// <summary>
        /// Gets or sets the name of the task.
        /// </summary>
        /// <value>The name of the task.</value>
        public string TaskName { get; set; }
    }
}
