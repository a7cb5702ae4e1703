// Stand-in of the orchestration (master) server, which commands other machines and can't be had here;
// it keeps its state in memory. This is the command line around MasterStandIn.
using System.Globalization;

namespace MasterServer
{
    public static class Program
    {
        private const string Usage =
            "MasterServer [--urls http://127.0.0.1:5080] [--user login:password]... [--task \"Name\"]...\n" +
            "             [--project <folder>]... [--packages <folder of .nupkg>]...\n" +
            "             [--api-version 2.0] [--queue-seconds 2] [--work-seconds 30]";

        /// <summary>Runs the stand-in until stopped (Ctrl+C or SIGTERM).</summary>
        public static async Task<int> Main(string[] args)
        {
            var options = new MasterStandInOptions();
            var url = "http://127.0.0.1:5080";
            try
            {
                for (var i = 0; i < args.Length; i++)
                {
                    if (args[i] is "-h" or "--help")
                    {
                        Console.WriteLine(Usage);
                        return 0;
                    }
                    if (i + 1 >= args.Length)
                        throw new ArgumentException($"{args[i]} needs a value.");
                    var value = args[++i];
                    switch (args[i - 1])
                    {
                        case "--urls": url = value; break;
                        case "--user":
                            var colon = value.IndexOf(':');
                            if (colon <= 0)
                                throw new ArgumentException("--user takes login:password.");
                            options.Users.Add((value[..colon], value[(colon + 1)..]));
                            break;
                        case "--task": options.Tasks.Add(value); break;
                        case "--project":
                            if (!Directory.Exists(value))
                                throw new ArgumentException($"No such folder: {value}");
                            options.ProjectFolders.Add(value);
                            break;
                        case "--packages":
                            if (!Directory.Exists(value))
                                throw new ArgumentException($"No such folder: {value}");
                            options.PackageFolders.Add(value);
                            break;
                        case "--api-version": options.ApiVersion = value; break;
                        case "--queue-seconds": options.QueueTime = Seconds(value); break;
                        case "--work-seconds": options.WorkTime = Seconds(value); break;
                        default: throw new ArgumentException($"Unknown option: {args[i - 1]}");
                    }
                }
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }
            if (options.Users.Count == 0)
                options.Users.Add(("admin", "admin"));

            await using var server = await MasterStandIn.StartAsync(options, url);
            Console.WriteLine($"Master stand-in listening on {server.Address}");
            await server.WaitForShutdownAsync();
            return 0;
        }

        private static TimeSpan Seconds(string value) =>
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var s) && s >= 0
                ? TimeSpan.FromSeconds(s)
                : throw new ArgumentException($"Not a number of seconds: {value}");
    }
}
