using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A small SMTP server on 127.0.0.1:25 that keeps what it receives and refuses every
    /// recipient whose address starts with "refused". It greets in two lines sent apart, and, as
    /// the standard asks, refuses MAIL and RCPT addresses without angle brackets.
    /// </summary>
    sealed class SmtpServer
    {
        public class Mail { public string From; public List<string> To = new List<string>(); public string Data; }

        public readonly List<Mail> Received = new List<Mail>();
        public int Quits;

        /// <summary>
        /// Lazy creates the one listener on first use; a second bind to port 25 would fail.
        /// </summary>
        static readonly Lazy<SmtpServer> instance = new Lazy<SmtpServer>(() => new SmtpServer());
        public static SmtpServer Instance { get { return instance.Value; } }

        SmtpServer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
            listener.Start();
            // Background threads let the test process exit while Accept still waits.
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220-localhost");
                // The pause splits the multi-line greeting across reads, so a client has to wait
                // for the final "220 " line.
                Thread.Sleep(300);
                writer.WriteLine("220 SMTP test server");
                Mail mail = new Mail();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Commands shorter than four characters are taken whole so Substring cannot
                    // throw.
                    string command = line.Length < 4 ? line.ToUpper() : line.Substring(0, 4).ToUpper();
                    if ((command == "MAIL" || command == "RCPT") && !line.Contains("<"))
                        writer.WriteLine("501 Syntax error in parameters");
                    else if (command == "MAIL")
                    {
                        // The sender keeps its angle brackets; recipients are stored without them.
                        mail.From = line.Substring(line.IndexOf(':') + 1).Trim();
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "RCPT")
                    {
                        string to = line.Substring(line.IndexOf(':') + 1).Trim().Trim('<', '>');
                        if (to.StartsWith("refused"))
                            writer.WriteLine("550 No such user");
                        else
                        {
                            mail.To.Add(to);
                            writer.WriteLine("250 OK");
                        }
                    }
                    else if (command == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        StringBuilder data = new StringBuilder();
                        // Only a line holding just "." ends the data; a closed connection ends it
                        // too.
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.AppendLine(line);
                        mail.Data = data.ToString();
                        // WaitFor reads the list from another thread.
                        lock (Received) Received.Add(mail);
                        // A new Mail lets a second message on the same connection start empty.
                        mail = new Mail();
                        writer.WriteLine("250 Queued");
                    }
                    else if (command == "QUIT")
                    {
                        // Connections run on separate threads, so the count is raised atomically.
                        Interlocked.Increment(ref Quits);
                        writer.WriteLine("221 Bye");
                        return;
                    }
                    else
                        writer.WriteLine("250 localhost");
                }
            }
        }

        /// <summary>The message whose data holds the text, waiting for it up to 10 s.</summary>
        public Mail WaitFor(string text)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (DateTime.Now < end)
            {
                lock (Received)
                {
                    // A mail joins the list only once its data is set, so Data is never null here.
                    Mail mail = Received.FirstOrDefault(m => m.Data.Contains(text));
                    if (mail != null)
                        return mail;
                }
                Thread.Sleep(50);
            }
            throw new Exception("no message with " + text);
        }
    }
}
