// Stand-in for the maker's cloud (backend): command line host of Backend.CloudServer.
// dotnet run --project stubs/Backend [-- --port N] [--data FILE] [--reports FOLDER]
// (or SOLVORO_BACKEND_DATA / SOLVORO_BACKEND_REPORTS); runs until killed.
using System;
using System.Threading;

namespace Backend {
    public static class Program {
        public static void Main(string[] args) {
            int port = 5080;
            string dataFile = Environment.GetEnvironmentVariable("SOLVORO_BACKEND_DATA");
            string reports = Environment.GetEnvironmentVariable("SOLVORO_BACKEND_REPORTS");
            for (int i = 0; i + 1 < args.Length; i += 2) {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") dataFile = args[i + 1];
                else if (args[i] == "--reports") reports = args[i + 1];
                else { Console.Error.WriteLine($"unknown option {args[i]}"); return; }
            }

            var server = new CloudServer(string.IsNullOrEmpty(dataFile) ? null : dataFile, string.IsNullOrEmpty(reports) ? null : reports) {
                Log = line => Console.WriteLine(line)
            };
            server.Start(port);
            Console.WriteLine($"Backend stand-in on {server.Url} (data: {server.DataFile})");
            Console.WriteLine($"Use: export SOLVORO_BACKEND_URL={server.Url}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
