/*
 * Two loader event handlers show progress on this status form, each running its label and
 * progress-bar updates on the form's UI thread through Invoke.
 */
using System;
using System.Data.SQLite;
using System.Windows.Forms;
using MailSuite.Support;
using Microsoft.Exchange.WebServices.Data;

namespace Mail_Analytics
{
    public partial class FrmAnalyticsStatus : Form
    {
        private void AnalyticsLoaderStatus_CollectionMeta(string currentObject, string ObjectName, int iCount)
        {
            MethodInvoker method = delegate
            {
                lblCurrentObject.Text = string.Format("Current {0}: {1}", currentObject, ObjectName);
                // The folder label is reset to a placeholder here until a folder event reports a
                // real folder.
                lblCurrentFolder.Text = string.Format("Current {0}: {1}", "folder", "collecting folders...");
                lblProgress.Text = string.Format("Processing {0}: {1} in {2}", currentObject, iCount, Valuestore.RecipientCollection.Count);
                // iCount must stay within the bar's Minimum and Maximum, or setting Value throws.
                progressBar.Value = iCount;
            };
            // Invoke runs the delegate synchronously on the form's thread, so the loader waits
            // until the update is done.
            Invoke(method);
        }

        private void VsMetaLoaderStatus_FolderMeta(FolderId folderId, Folder folder, long iCount)
        {
            MethodInvoker method = delegate
            {
                // Only the folder's display name is shown; folderId and iCount are not used.
                lblCurrentFolder.Text = string.Format("Current {0}: {1}", "folder", folder.DisplayName);
            };
            Invoke(method);
        }
    }
}
