using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>pyftpdlib on loopback (ftpserver.py), one for the whole run.</summary>
    sealed class FtpServer
    {
        public const string User = "rbuser", Password = "rbpass";
        public readonly string Root = Temp.Folder();
        public readonly string Host;
        public readonly int Port;

        static readonly Lazy<FtpServer> instance = new Lazy<FtpServer>(() => new FtpServer());
        public static FtpServer Instance { get { return instance.Value; } }

        FtpServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Host = "127.0.0.1:" + port;

            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ftpserver.py");
            Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                string.Format("\"{0}\" {1} \"{2}\" {3} {4}", script, port, Root, User, Password))
                { UseShellExecute = false });
            AppDomain.CurrentDomain.DomainUnload += delegate { server.Kill(); };
            AppDomain.CurrentDomain.ProcessExit += delegate { try { server.Kill(); } catch { } };

            DateTime end = DateTime.Now.AddSeconds(15);
            while (true)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { if (DateTime.Now > end) throw; Thread.Sleep(100); }
            }
        }
    }
}
