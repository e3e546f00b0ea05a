// Stand-in for the PST writer library (Pelvera.PSTWriter): the Outlook data file format and its writer
// can't be had here. As the Outlook stand-in keeps a data file, a PST at "x\archive.pst" is the folder
// "x\archive"; the PST's folders are its subfolders, and each message is one MIME file (<guid>.eml) in
// its folder, in the form the EWS stand-in reads (stubs/README.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Pelvera.PSTWriter
{
    /// <summary>Adds messages handed over as MIME content.</summary>
    public class Parser
    {
        /// <summary>Writes the MIME content as it is into the PST's top folder; flags and overwrite are not used here.</summary>
        public static void AddMIMEMessageXPST(byte[] mimeContent, string pstPath, int flags, bool overwrite)
        {
            string folder = PstFolder.Of(pstPath, null);
            File.WriteAllBytes(Path.Combine(folder, Guid.NewGuid().ToString("N") + ".eml"), mimeContent);
        }
    }

    public class Writer
    {
        /// <summary>Writes messages from their fields into a PST's folder.</summary>
        public class WriterClass
        {
            private string openPst;

            /// <summary>Opens (creates where missing) the PST and its folder of that path ("\Inbox\Projects").</summary>
            public void PstWriterNew(string pstPath, string displayPath, string status, string errorLogPath, bool unicode, string folderPath)
            {
                openPst = pstPath;
                PstFolder.Of(pstPath, folderPath);
            }

            /// <summary>Writes one message into the folder of that path: its headers, body and attached files.</summary>
            public void mainValue(string pstPath, string messageClass, string subject, bool isRead, int importance, int flags, int sensitivity,
                List<string> senderNames, List<string> senderAddresses, List<string> toNames, List<string> toAddresses,
                List<string> ccNames, List<string> ccAddresses, List<string> bccNames, List<string> bccAddresses,
                FILETIME created, FILETIME submitted, FILETIME modified, FILETIME received, FILETIME sent, string body,
                string folderPath, List<KeyValuePair<string, string>> attachments, string status, string errorLogPath, bool unicode)
            {
                string folder = PstFolder.Of(pstPath ?? openPst, folderPath);
                string boundary = "----=_Part_" + Guid.NewGuid().ToString("N");
                bool html = (body ?? string.Empty).TrimStart().StartsWith("<", StringComparison.Ordinal);
                StringBuilder mime = new StringBuilder();
                mime.Append("From: ").Append(Addresses(senderNames, senderAddresses)).Append("\r\n");
                if (toAddresses.Count > 0) mime.Append("To: ").Append(Addresses(toNames, toAddresses)).Append("\r\n");
                if (ccAddresses.Count > 0) mime.Append("Cc: ").Append(Addresses(ccNames, ccAddresses)).Append("\r\n");
                if (bccAddresses.Count > 0) mime.Append("Bcc: ").Append(Addresses(bccNames, bccAddresses)).Append("\r\n");
                mime.Append("Subject: ").Append(subject).Append("\r\n");
                if (Ticks(sent) != 0) mime.Append("Date: ").Append(DateTime.FromFileTimeUtc(Ticks(sent)).ToString("r")).Append("\r\n");
                if (Ticks(received) != 0) mime.Append("X-Received-Date: ").Append(DateTime.FromFileTimeUtc(Ticks(received)).ToString("r")).Append("\r\n");
                mime.Append("X-Item-Class: ").Append(messageClass).Append("\r\n");
                mime.Append("X-Is-Read: ").Append(isRead ? "true" : "false").Append("\r\n");
                mime.Append("Importance: ").Append(importance == 0 ? "Low" : importance == 2 ? "High" : "Normal").Append("\r\n");
                mime.Append("Sensitivity: ").Append(new[] { "Normal", "Personal", "Private", "Company-Confidential" }[Math.Max(0, Math.Min(3, sensitivity))]).Append("\r\n");
                mime.Append("MIME-Version: 1.0\r\n");
                string text = "Content-Type: text/" + (html ? "html" : "plain") + "; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n"
                    + Convert.ToBase64String(Encoding.UTF8.GetBytes(body ?? string.Empty), Base64FormattingOptions.InsertLineBreaks) + "\r\n";
                if (attachments == null || attachments.Count == 0)
                {
                    mime.Append(text);
                }
                else
                {
                    mime.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n");
                    mime.Append("--").Append(boundary).Append("\r\n").Append(text);
                    foreach (KeyValuePair<string, string> attachment in attachments)
                    {
                        mime.Append("--").Append(boundary).Append("\r\n");
                        mime.Append("Content-Type: application/octet-stream; name=\"").Append(attachment.Value).Append("\"\r\n");
                        mime.Append("Content-Disposition: attachment; filename=\"").Append(attachment.Value).Append("\"\r\n");
                        mime.Append("Content-Transfer-Encoding: base64\r\n\r\n");
                        mime.Append(Convert.ToBase64String(File.ReadAllBytes(PstFolder.Local(attachment.Key)), Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
                    }
                    mime.Append("--").Append(boundary).Append("--\r\n");
                }
                File.WriteAllText(Path.Combine(folder, Guid.NewGuid().ToString("N") + ".eml"), mime.ToString());
            }

            /// <summary>Closes the PST: what was written stays on disk.</summary>
            public void CPstWriterUnint()
            {
                openPst = null;
            }

            private static string Addresses(List<string> names, List<string> addresses)
            {
                return string.Join(", ", addresses.Select((a, i) => i < names.Count && names[i] != a ? "\"" + names[i] + "\" <" + a + ">" : a));
            }

            private static long Ticks(FILETIME time)
            {
                return ((long)(uint)time.dwHighDateTime << 32) | (uint)time.dwLowDateTime;
            }
        }
    }

    internal static class PstFolder
    {
        /// <summary>A path as the callers write it (Windows separators), on this machine.</summary>
        internal static string Local(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>The folder that holds the PST at that path, and in it the folder of that path (made where missing).</summary>
        internal static string Of(string pstPath, string folderPath)
        {
            string pst = Local(pstPath);
            string folder = Path.Combine(Path.GetDirectoryName(pst) ?? string.Empty, Path.GetFileNameWithoutExtension(pst));
            foreach (string part in Local(folderPath ?? string.Empty).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries))
                folder = Path.Combine(folder, part);
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
