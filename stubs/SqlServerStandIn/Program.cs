// Stand-in for SQL Server (not the real product): starts the stand-in server.
// Usage: SqlServerStandIn.exe [--port N] [--seed path]; the port defaults to $SQLSTANDIN_PORT, else 1433,
// the seed to seed.sql beside the exe. Prints "listening on 127.0.0.1:PORT" when ready, logs batches to stderr.
using System;
using System.IO;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        static int Main(string[] args)
        {
            string env = Environment.GetEnvironmentVariable("SQLSTANDIN_PORT");
            int port = string.IsNullOrEmpty(env) ? 1433 : int.Parse(env);
            string seed = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.sql");
            for (int i = 0; i < args.Length; i += 2)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[i + 1]);
                else if (args[i] == "--seed" && i + 1 < args.Length) seed = args[i + 1];
                else
                {
                    Console.Error.WriteLine("usage: SqlServerStandIn.exe [--port N] [--seed path]");
                    return 2;
                }
            }
            var server = new TdsServer(new Engine.Server(seed), port);
            server.Start();
            Console.WriteLine("listening on 127.0.0.1:" + server.Port);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
