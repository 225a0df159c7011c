// Stand-in for Microsoft SQL Server: accepts TDS clients on 127.0.0.1 and serves each on its own thread,
// with MariaDB doing the work behind it; not the real server.
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            int port = int.Parse(settings["Port"] ?? "1433");
            string mariaHost = settings["MariaDbHost"] ?? "127.0.0.1";
            int mariaPort = int.Parse(settings["MariaDbPort"] ?? "3306");

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, MariaDB at {mariaHost}:{mariaPort}");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                var session = new TdsSession(client, mariaHost, mariaPort);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }
}
