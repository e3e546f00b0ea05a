using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Configuration;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The SMTP server of the report e-mail tests: a listener on this machine, on the port of the test
    /// program's mail setting (App.config), that takes one session and keeps its commands and message.
    /// The client always asks for STARTTLS, so the listener answers with a self-signed certificate.
    /// </summary>
    public sealed class SmtpListener
    {
        const string Certificate = "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIyPWzOFczCR0CAggAgIIDaBdxG+3JqrnmEFOxG0WSWwGiuRH2Rf2pPyOo3GIWD6y0Qp6NqwNVBQ4H0ignjg1ApW0A6QjlTu1okaHyO3shd6uUjJxg3mqOzHRFOGwCAa2GC51z3xI+JHRU8jfgREwzK9J8AsFsx06d64MiJIHVw9/2RePc54H9ruqx4G2do9PTcSugvVGV5fibBHsUwhOETfk6tWwATEDeWKVigC63Z93bo4mo5iQMeWsh0eWexYVwnmb7sC3lGA4TRUjcglgPz4Ld43AphHe7pdOf02KkStBSmXLTM955+6taHPW7NKxUILekBAsgP/Fxo0qQ7i69H1OrVYibRFuKZWc4O294YTNce5vJo8NlymIzdOu/50APEMWj7WnQeN+iIhW2EXo9jIvCWSsrEmyf0nKy3R3wUxMe7jHiUgGwNR+mOLy7tnkWrSbgS73JjidNXLzifh5Se7P+XZfl4gt6A7O0VIy2UT7hByj2gXldl25WKsQYr0JRcykNMkAKaTZLWHaldD0U3w0sYKyEVffT6XxO+hfDlzsRTAyf0Il1MjyA122z1GK5CLr73nSrcgORTR2p5eJNit6tEimyrN4x2nysNT5mPcQ8NnwuyrGY+dQ2secDwrTjaCF1T1B/2eJj7NYclS0E+y/3ueRiYLMje3BChkbI7miJexw2CTMd7sy0/q47bIy3n1mB7VGd3HpqW04wAXG8A/ZiLuN9pEBTuY7jsPvRGJh92hkCsgTpvRy8E1VodYY+G9gKqZrxHtZRN/MgWzk4PAOFiLVcQnRXZ+2QgdPq15O0LXC9B+jo1ne0ZxkZkAkoE0It+HRETrTlVzZU41pInwAYY7cuT19qc4MsQUAvxIa2Z9/t0EELK4QNHyrqJkjf/CAf3lCWVGTWFtGe1ZU0iMIkbe6p7BaKf/EWpbVj1A/qZSDoFKcJEK0pQMKz/PMxmGaVO3u6wyfCQTNeNi137hygDh4cpV3HFkz7pJ59qLBgcwwUIBtVzFvCOQuvSdRorVc44sfMRRaJCYk6OO4c7wYFrjLQAY4u5XO13w0e9B1aPPTVfjWavUr0oWOCDI0Wdf4XCN1e0lig+645NfnkHb5xiYiwi3H+qhad3FNQ8uwwGsEtX+ABQ3VplIMQ4FdPyndF+g5ELoBNQwnw35/InqlF8+ilbKaMMIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECLe288DYBHE5AgIIAASCBMgG/22XvWUDWK4nZ0KYD65dOZIyJiUrIb467he2oeKjLTemmsB9akjZdDVJUJx5/IZGp7QUN+u/k/NsAi0HKOqe/2hekZK9JAPxUg9L8fJY66XcMZqAzAqMHNfmg4d2ijd1B4+14KrTmAwtoXszxqeqiKVMpL+REZAweBAZ54i9BAJbWWQSvAzBDFvCNRNoBOhR6EH/6WWsVEAl0uWtSVRZj2ish1Ooiz4bxGnlgZ875b/yR67PCDIeVdSQ1SKwaWqX5HaJgCvOI3JTgEZJB+hoYjJhbH66sf7gwyNJicmYNn+kkUOjpSpMfGhi8blul1HmRocG2LxzAkykKZSg/nzyL4TMhYh1a/iHrWoa5Gr1Y5+ai1+MeNoEAkZijbcxDpgtgbLgo8l8vdG6tP06uaiacYVepqapOY8Kqrvdez0/sQ5lmLzAf1M5z62U4Jyroq2EShsulTa4hoe3/G/P4ujxRIXBbrrhWC0DDB+EjwX598JuZfKGOItSXQyr4gHkzaz3JF6m2dm8u7ZQnUONP48TJznva0pKVkNeZJQsBibHqA+Xm8BLn2E6fpdQsLt6mDzo0XOHyDSmZfMuZ71zkhPFxV5pEootvCx2lish6kPw3DZrlGwaLDjGKj+vg8t/LrBWbi2gKNP1tAA3jaAXc8iKmcZROwkrC4cXvDg38h+4SepdldgrEzjYSvZdYFy7sM+HvcKiItAGim3o4bm6vtQCqMi/SrP98ZhZUQB0vpXY+6eEv6DOsFNs19DEXMNBnAzkzyGPqfIA+s+oEzha+N2SxtA0v9Xs40+wLQDf7tt6oYfhLcxMoGgq3DECmLE0mN2ZrzjKMbTqZT0rcfhvx9v+xkk0LU2fEIrg+L+RPIzl0C1rGBInGfTOjwy5Jku7pwk46jmP4jjbi0/VWMkN18eOvhFsw1lJyFXEjc+xdhR0bAuZ2JZDlhCbZTQGJWznV5C3FI/UFIYxUkcFM8DSXq0W7pqpt55h5A9Dpivv6mKSzc6zYrfhSKzFLPSPez+aohfAJ58MThDtwEsqlRvDHP4KV8t/FlLAnGfWiARWsOHFB5AJ4DLM7/cdBMLfRGkhz3DokTKVGP9gMWI4kEt8OuCZQDxg4ga6d7wDPBFYvfUvuKQL1mJesx/G8TJFxsewGCEloMhUgjw7+reBJbzP6KCUFdRW2JtXo1L1zNvXUSMQTyK6EQzy5TS1DQbt8SHEG7iuCjvKCeZVwxk3MCiRmEjpmw9NcnE62fN03luqxcmo1q0xWWX5IIIbCIq0Z9NoO8ebpT2DsUjjOIViVlwzppajdH4o4LwmfmPLg4TgwG0qfeK4ilqf8THs+s7PcXJSkSqbD7MSSD6REjIU/l/PjZHZdfcpK2z10fTktrdy+jrzAu13KsQdD1NEL5iu6PyJOvQu3CrTuPOCeE6UZlMRZw7cPk718pJMvb4EIPjklS9KKHcL4d2dvydNg6gLfp0YIDA4n8c9z3hQ/QjiPcZYsGN0QoxRRBbEEJwyQqzD9MIXeg5xAsjJw7PpC783QOcyQOU0lulc9CHAftENAq9jHZ/QeJ+YG6ZZ79eA2p+1cg20LrCHA+sbuiNlpgnljl4f40pMRNzBPzYSOBi61nBQp1C1G2WJ8skNmNIxJTAjBgkqhkiG9w0BCRUxFgQUlhZJPCrJnNit5+86IYFcVEU3z68wMTAhMAkGBSsOAwIaBQAEFJwQJ6vX94RjfDAEaYT8PeYINOX/BAgJa1SxfmuZYgICCAA=";

        public readonly List<string> Commands = new List<string>();
        readonly StringBuilder message = new StringBuilder();

        public string Message { get { return message.ToString(); } }

        /// <summary>Runs the send (a dialog's Send) with the listener up, then waits for its session to end.</summary>
        public void Receive(Action send)
        {
            int port = ((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp")).Network.Port;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread server = new Thread(() => Serve(listener));
            server.Start();
            RemoteCertificateValidationCallback validation = ServicePointManager.ServerCertificateValidationCallback;
            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;
            // A failed send shows a message box: close it rather than wait.
            System.Windows.Forms.Timer guard = new System.Windows.Forms.Timer { Interval = 30000 };
            guard.Tick += (s, e) => { foreach (Form open in new List<Form>(Application.OpenForms.Cast<Form>())) open.Close(); };
            guard.Start();
            try
            {
                send();
            }
            finally
            {
                guard.Dispose();
                listener.Stop();
                ServicePointManager.ServerCertificateValidationCallback = validation;
            }
            Assert.True(server.Join(30000));
        }

        /// <summary>The text of the attached file whose name starts so, base64 in the message.</summary>
        public string Attachment(string name)
        {
            string mail = Message;
            int at = mail.IndexOf("name=\"" + name, StringComparison.Ordinal);
            Assert.True(at > 0, mail);
            string part = mail.Substring(mail.IndexOf("\r\n\r\n", at, StringComparison.Ordinal) + 4);
            part = part.Substring(0, part.IndexOf("--", StringComparison.Ordinal));
            return Encoding.UTF8.GetString(Convert.FromBase64String(part.Replace("\r\n", "")));
        }

        void Serve(TcpListener listener)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (SocketException)
            {
                return;
            }
            using (client)
            {
                Stream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream);
                StreamWriter writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost");
                string line;
                bool data = false;
                while ((line = reader.ReadLine()) != null)
                {
                    if (data)
                    {
                        if (line == ".") { data = false; writer.WriteLine("250 queued"); }
                        else message.Append(line).Append("\r\n");
                        continue;
                    }
                    Commands.Add(line);
                    if (line.StartsWith("EHLO")) writer.WriteLine("250-localhost\r\n250 STARTTLS");
                    else if (line == "STARTTLS")
                    {
                        writer.WriteLine("220 ready");
                        SslStream tls = new SslStream(stream);
                        tls.AuthenticateAsServer(new X509Certificate2(Convert.FromBase64String(Certificate), ""));
                        stream = tls;
                        reader = new StreamReader(stream);
                        writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
                    }
                    else if (line == "DATA") { data = true; writer.WriteLine("354 go on"); }
                    else if (line == "QUIT") { writer.WriteLine("221 bye"); break; }
                    else writer.WriteLine("250 ok");
                }
            }
        }
    }
}
