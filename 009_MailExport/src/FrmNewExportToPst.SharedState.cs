/*
 * Declares static state on the export form, shared by every instance, plus a small record type
 * pairing a name with an email.
 */
using MailArchiver;
using Microsoft.Exchange.WebServices.Data;
using System.Collections.Generic;
using System.IO.Compression;
using System.Management.Automation;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Pelvera.Office.Application;
using ExchangeMailExtractor;

namespace MailExport
{
    public partial class FrmNewExportToPst : Form
    {
        #region Global Declaration
        /// <summary>
        /// Being static, its entries persist across form instances until some code clears them.
        /// </summary>
        public static List<string> checkedNodes = new List<string>();
        public static string returnNameMask = string.Empty;
        /// <summary>
        /// Private, so only this class can read or set it; starts false.
        /// </summary>
        static bool IsPublicFolderExport = false;
        public class SelectedUsers
        {
            public string name { get; set; }
            public string email { get; set; }
        }
        #endregion
    }
}
