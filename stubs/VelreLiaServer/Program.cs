// Stand-in of the VelreLia server (which can't be had here): command line start on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace VelreLia.StandIn.Server
{
    /// <summary>
    /// Reads the arguments as option-value pairs (a trailing unpaired argument is skipped), exits
    /// with 2 on an unknown option or when key or secret is missing, then starts the server with
    /// those options and sleeps the main thread indefinitely while it listens.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// VelreLiaServer.exe --key KEY --secret SECRET [--url http://127.0.0.1:5080/] [--data DIR] [--token-lifetime SECONDS]
        /// [--link-expiration D.HH:MM:SS] [--languages en,de] [--reject-addresses A,B] [--reject-extensions .exe,.bat] [--keys FILE]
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
                    case "--link-expiration": options.LinkExpiration = TimeSpan.Parse(args[i + 1]); break;
                    case "--languages": options.Languages = List(args[i + 1]); break;
                    case "--reject-addresses": options.RejectedAddresses = List(args[i + 1]); break;
                    case "--reject-extensions": options.RejectedExtensions = List(args[i + 1]); break;
                    case "--keys":
                        // one address a line: its public key as "N,E" in Base64, or "pending"
                        foreach (var line in File.ReadAllLines(args[i + 1]).Select(l => l.Trim().Split(new[] { ' ', '\t' }, 2)).Where(l => l.Length == 2))
                            options.PublicKeys[line[0]] = line[1].Trim();
                        break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if (string.IsNullOrEmpty(options.ApiKey) || string.IsNullOrEmpty(options.ApiSecret))
            {
                Console.Error.WriteLine("usage: VelreLiaServer.exe --key KEY --secret SECRET [--url http://127.0.0.1:5080/] [--data DIR] [--token-lifetime SECONDS]" +
                                        " [--link-expiration D.HH:MM:SS] [--languages en,de] [--reject-addresses A,B] [--reject-extensions .exe,.bat] [--keys FILE]");
                return 2;
            }

            using (var server = StandInServer.Start(options))
            {
                Console.WriteLine($"VelreLia server stand-in on {server.Url} (API: {server.ApiUrl}), data in {server.State.DataFolder}");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        private static List<string> List(string commaSeparated) => commaSeparated.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
    }
}
