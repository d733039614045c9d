// A stand-in for SQL Server used by this project's tests and example: it speaks TDS 7.4 to SqlClient
// and translates every statement and procedure call to PostgreSQL (through Npgsql).
// Usage: SqlServer --port <listen port> --pg-host <host> --pg-port <port> [--log]
using System.Net;
using System.Net.Sockets;

namespace SqlServerStandIn;

static class Program
{
    static int Main(string[] args)
    {
        var opt = new Options();
        for (int i = 0; i < args.Length; i++)
        {
            string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException($"{args[i]} needs a value");
            switch (args[i])
            {
                case "--port": opt.Port = int.Parse(Next()); break;
                case "--pg-host": opt.PgHost = Next(); break;
                case "--pg-port": opt.PgPort = int.Parse(Next()); break;
                case "--log": opt.Log = true; break;
                default:
                    Console.Error.WriteLine("usage: SqlServer --port <listen port> --pg-host <host> --pg-port <port> [--log]");
                    return 2;
            }
        }
        var listener = new TcpListener(IPAddress.Loopback, opt.Port);
        listener.Start();
        Console.WriteLine($"listening on 127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
        Console.Out.Flush();
        int sessions = 0;
        while (true)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); }
            catch (SocketException e) { Console.Error.WriteLine("accept failed: " + e.Message); continue; }
            client.NoDelay = true;
            var s = new Session(client, opt, Interlocked.Increment(ref sessions));
            new Thread(s.Run) { IsBackground = true, Name = "tds-session" }.Start();
        }
    }
}
