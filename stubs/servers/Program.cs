// Stand-in servers for runs and tests (not part of Mandatos):
//   mono StandInServers.exe sessionnet <port> <data folder>   SessionNet on http://127.0.0.1:<port>/
//   mono StandInServers.exe webdav <port> <folder>            WebDAV (PUT) on http://127.0.0.1:<port>/
using System;
using System.Threading;

namespace StandInServers
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3 || (args[0] != "sessionnet" && args[0] != "webdav"))
            {
                Console.Error.WriteLine("usage: StandInServers.exe sessionnet|webdav <port> <folder>");
                return 2;
            }
            var port = int.Parse(args[1]);
            StandInServer server = args[0] == "sessionnet"
                ? (StandInServer)new SessionNetServer(port, args[2])
                : new WebDavServer(port, args[2]);
            server.Start();
            Console.WriteLine("{0} stand-in listening on {1}", args[0], server.Prefix);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
