/*
 * STAND-IN, not the real sites: a console program that serves the exchanges' and the rate sites'
 * HTTP APIs on this machine from a JSON state file, for the example and by hand.
 *   mono ExchangeServer.exe [state.json] [port]
 * Then point the library at it with BRIVANEX_API_SERVER=http://127.0.0.1:<port>.
 */
using System;
using System.IO;
using System.Threading;

namespace BrivaNex.Stubs.ExchangeServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string stateFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "state.json");
            int port = args.Length > 1 ? int.Parse(args[1]) : 18080;
            using (StandInServer server = new StandInServer(File.ReadAllText(stateFile)))
            {
                Console.WriteLine("Exchange stand-in serving {0} on {1}", stateFile, server.Start(port));
                Console.WriteLine("Set BRIVANEX_API_SERVER to that address; stop with Ctrl+C.");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
