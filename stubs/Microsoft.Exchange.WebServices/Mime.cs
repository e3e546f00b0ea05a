// Stand-in support for the EWS Managed API stand-in (stubs/README.md): reads and writes the .eml files
// that hold a mailbox's items in the tenant folder. Only what the callers read: headers, addresses,
// dates, the text and HTML body and the attachments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Exchange.WebServices.Data
{
    internal class MimePart
    {
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public string Text;          // decoded text of a text/* leaf
        public byte[] Content;       // decoded bytes of any other leaf
        public List<MimePart> Parts = new List<MimePart>();

        public string Header(string name)
        {
            foreach (var h in Headers)
                if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) return h.Value;
            return null;
        }

        public void SetHeader(string name, string value)
        {
            Headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            if (value != null) Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public string ContentType { get { return (Header("Content-Type") ?? "text/plain").Split(';')[0].Trim().ToLowerInvariant(); } }

        public string Param(string header, string name)
        {
            string v = Header(header);
            if (v == null) return null;
            Match m = Regex.Match(v, ";\\s*" + name + "\\*?=\\s*(\"([^\"]*)\"|([^;\\s]*))", RegexOptions.IgnoreCase);
            if (!m.Success) return null;
            return Mime.DecodeWords(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
        }

        public string FileName { get { return Param("Content-Disposition", "filename") ?? Param("Content-Type", "name"); } }

        public bool IsAttachment
        {
            get
            {
                string d = Header("Content-Disposition");
                return Parts.Count == 0 && ((d != null && d.TrimStart().StartsWith("attachment", StringComparison.OrdinalIgnoreCase)) || FileName != null || ContentType == "message/rfc822");
            }
        }

        /// <summary>The leaves of the tree, depth first.</summary>
        public IEnumerable<MimePart> Leaves()
        {
            if (Parts.Count == 0) { yield return this; yield break; }
            foreach (MimePart p in Parts)
                foreach (MimePart l in p.Leaves()) yield return l;
        }
    }

    internal static class Mime
    {
        public static MimePart Parse(byte[] data)
        {
            return ParsePart(Encoding.GetEncoding(28591).GetString(data));
        }

        // The text is held as Latin-1, so that each char is one byte of the file.
        private static MimePart ParsePart(string raw)
        {
            var part = new MimePart();
            int split = raw.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            int skip = 4;
            int lf = raw.IndexOf("\n\n", StringComparison.Ordinal);
            if (split < 0 || (lf >= 0 && lf < split)) { split = lf; skip = 2; }
            string head = split < 0 ? raw : raw.Substring(0, split);
            string body = split < 0 ? "" : raw.Substring(split + skip);
            string name = null; var value = new StringBuilder();
            foreach (string line in head.Replace("\r\n", "\n").Split('\n'))
            {
                if (line.Length > 0 && (line[0] == ' ' || line[0] == '\t') && name != null) { value.Append(' ').Append(line.Trim()); continue; }
                if (name != null) part.Headers.Add(new KeyValuePair<string, string>(name, DecodeWords(Utf8(value.ToString()))));
                int colon = line.IndexOf(':');
                if (colon <= 0) { name = null; continue; }
                name = line.Substring(0, colon).Trim(); value.Clear().Append(line.Substring(colon + 1).Trim());
            }
            if (name != null) part.Headers.Add(new KeyValuePair<string, string>(name, DecodeWords(Utf8(value.ToString()))));

            string boundary = part.ContentType.StartsWith("multipart/") ? part.Param("Content-Type", "boundary") : null;
            if (boundary != null)
            {
                string[] chunks = body.Split(new[] { "--" + boundary }, StringSplitOptions.None);
                for (int i = 1; i < chunks.Length; i++)
                {
                    string c = chunks[i];
                    if (c.StartsWith("--")) break;
                    c = c.StartsWith("\r\n") ? c.Substring(2) : c.TrimStart('\n');
                    part.Parts.Add(ParsePart(c));
                }
                return part;
            }
            byte[] bytes;
            string cte = (part.Header("Content-Transfer-Encoding") ?? "").Trim().ToLowerInvariant();
            if (cte == "base64") bytes = Convert.FromBase64String(Regex.Replace(body, "[^A-Za-z0-9+/=]", ""));
            else if (cte == "quoted-printable") bytes = QuotedPrintable(body);
            else bytes = Encoding.GetEncoding(28591).GetBytes(body);
            if (part.ContentType.StartsWith("text/") && !part.IsAttachment) part.Text = Charset(part.Param("Content-Type", "charset")).GetString(bytes);
            else part.Content = bytes;
            return part;
        }

        /// <summary>8-bit header text, read as Latin-1, is UTF-8.</summary>
        private static string Utf8(string s)
        {
            return s.Any(c => c > 127) ? Encoding.UTF8.GetString(Encoding.GetEncoding(28591).GetBytes(s)) : s;
        }

        private static Encoding Charset(string name)
        {
            try { return string.IsNullOrEmpty(name) ? Encoding.UTF8 : Encoding.GetEncoding(name); }
            catch (ArgumentException) { return Encoding.UTF8; }
        }

        private static byte[] QuotedPrintable(string s)
        {
            var o = new MemoryStream();
            s = s.Replace("=\r\n", "").Replace("=\n", "");
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '=' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
                { o.WriteByte(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2; }
                else o.WriteByte((byte)s[i]);
            }
            return o.ToArray();
        }

        /// <summary>RFC 2047 encoded words (=?charset?B|Q?text?=).</summary>
        public static string DecodeWords(string s)
        {
            if (s == null || s.IndexOf("=?", StringComparison.Ordinal) < 0) return s;
            s = Regex.Replace(s, "\\?=\\s+=\\?", "?==?");
            return Regex.Replace(s, "=\\?([^?]+)\\?([BbQq])\\?([^?]*)\\?=", m =>
            {
                byte[] b = m.Groups[2].Value.ToUpperInvariant() == "B"
                    ? Convert.FromBase64String(m.Groups[3].Value)
                    : QuotedPrintable(m.Groups[3].Value.Replace('_', ' '));
                return Charset(m.Groups[1].Value).GetString(b);
            });
        }

        /// <summary>"Name &lt;a@b&gt;, c@d" as (name, address) pairs.</summary>
        public static List<EmailAddress> Addresses(string value)
        {
            var list = new List<EmailAddress>();
            if (string.IsNullOrWhiteSpace(value)) return list;
            foreach (Match m in Regex.Matches(value, "\\s*(\"[^\"]*\"|[^,;<\"]*)?\\s*(<([^>]*)>)?\\s*[,;]?"))
            {
                if (m.Length == 0) continue;
                string name = m.Groups[1].Value.Trim().Trim('"');
                string addr = m.Groups[3].Success ? m.Groups[3].Value.Trim() : null;
                if (addr == null) { if (name.Length == 0) continue; addr = name; name = null; }
                list.Add(new EmailAddress(string.IsNullOrEmpty(name) ? addr : name, addr));
            }
            return list;
        }

        public static string FormatAddresses(IEnumerable<EmailAddress> list)
        {
            return string.Join(", ", list.Select(a => string.IsNullOrEmpty(a.Name) || a.Name == a.Address ? a.Address : "\"" + a.Name + "\" <" + a.Address + ">"));
        }

        public static DateTime ParseDate(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return DateTime.MinValue;
            s = Regex.Replace(s, "\\s*\\([^)]*\\)\\s*$", "").Trim();
            s = Regex.Replace(s, "^[A-Za-z]{3},\\s*", "");
            DateTimeOffset d;
            string[] forms = { "d MMM yyyy HH:mm:ss zzz", "d MMM yyyy HH:mm zzz", "d MMM yyyy HH:mm:ss", "o" };
            string t = Regex.Replace(s, "([+-]\\d\\d)(\\d\\d)$", "$1:$2");
            if (DateTimeOffset.TryParseExact(t, forms, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out d)) return d.LocalDateTime;
            if (DateTimeOffset.TryParse(t, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out d)) return d.LocalDateTime;
            return DateTime.MinValue;
        }

        public static string FormatDate(DateTime d)
        {
            return d.ToString("ddd, d MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture) + d.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "");
        }

        private static string Encode(string v)
        {
            return v.Any(c => c > 126 || c < 32) ? "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(v)) + "?=" : v;
        }

        /// <summary>Writes a message: its headers, a text or HTML body, and the attachments (name, content type,
        /// bytes) as base64 parts, an attached message as it is.</summary>
        public static byte[] Write(MimePart msg, bool html, string body, IList<Tuple<string, string, byte[]>> attachments)
        {
            var sb = new StringBuilder();
            foreach (var h in msg.Headers)
                if (!h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase) && !h.Key.Equals("MIME-Version", StringComparison.OrdinalIgnoreCase))
                    sb.Append(h.Key).Append(": ").Append(Encode(h.Value)).Append("\r\n");
            sb.Append("MIME-Version: 1.0\r\n");
            string textPart = "Content-Type: text/" + (html ? "html" : "plain") + "; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n"
                + Wrap(Convert.ToBase64String(Encoding.UTF8.GetBytes(body ?? ""))) + "\r\n";
            if (attachments == null || attachments.Count == 0)
                sb.Append(textPart);
            else
            {
                string b = "----=_Part_" + Guid.NewGuid().ToString("N");
                sb.Append("Content-Type: multipart/mixed; boundary=\"" + b + "\"\r\n\r\n");
                sb.Append("--" + b + "\r\n" + textPart);
                foreach (var a in attachments)
                {
                    sb.Append("--" + b + "\r\nContent-Type: " + (a.Item2 ?? "application/octet-stream") + "; name=\"" + Encode(a.Item1) + "\"\r\nContent-Disposition: attachment; filename=\"" + Encode(a.Item1) + "\"\r\n");
                    if (a.Item2 == "message/rfc822") sb.Append("\r\n" + Encoding.GetEncoding(28591).GetString(a.Item3) + "\r\n");
                    else sb.Append("Content-Transfer-Encoding: base64\r\n\r\n" + Wrap(Convert.ToBase64String(a.Item3 ?? new byte[0])) + "\r\n");
                }
                sb.Append("--" + b + "--\r\n");
            }
            return Encoding.GetEncoding(28591).GetBytes(sb.ToString());
        }

        private static string Wrap(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i += 76) sb.Append(s, i, Math.Min(76, s.Length - i)).Append("\r\n");
            return sb.ToString().TrimEnd();
        }
    }
}
