// Stand-in of the VelreLia server (which can't be had here): command line start on this machine.
using System;
using System.Threading;

namespace VelreLia.StandIn.Server
{
    static class Program
    {
        /// <summary>
        /// VelreLiaServer.exe --key KEY --secret SECRET [--url http://127.0.0.1:5080/] [--data DIR] [--token-lifetime SECONDS]
        /// </summary>
        static int Main(string[] args)
        {
            var options = new ServerOptions();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--url": options.Url = args[i + 1]; break;
                    case "--key": options.ApiKey = args[i + 1]; break;
                    case "--secret": options.ApiSecret = args[i + 1]; break;
                    case "--data": options.DataFolder = args[i + 1]; break;
                    case "--token-lifetime": options.TokenLifetime = int.Parse(args[i + 1]); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if (string.IsNullOrEmpty(options.ApiKey) || string.IsNullOrEmpty(options.ApiSecret))
            {
                Console.Error.WriteLine("usage: VelreLiaServer.exe --key KEY --secret SECRET [--url http://127.0.0.1:5080/] [--data DIR] [--token-lifetime SECONDS]");
                return 2;
            }

            using (var server = StandInServer.Start(options))
            {
                Console.WriteLine($"VelreLia server stand-in on {server.Url} (API: {server.ApiUrl}), data in {server.State.DataFolder}");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
