// Stands in for the phone itself: starts the app on the phone stand-in and lets a person use it
// from the terminal, one command a line from standard input (which may be a file or a pipe).
//   dotnet run --project stubs/Host -- [--tablet] [--device-folder DIR]
using System;

namespace PhoneStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            bool tablet = false;
            string folder = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--tablet")
                    tablet = true;
                else if (args[i] == "--device-folder" && i + 1 < args.Length)
                    folder = args[++i];
                else if (args[i] == "--help" || args[i] == "-h")
                {
                    Console.WriteLine("usage: Host [--tablet] [--device-folder DIR]");
                    Console.WriteLine(PhoneHost.Help);
                    return 0;
                }
            }
            bool echo = Console.IsInputRedirected;
            using (var host = new PhoneHost(folder))
            {
                host.Start(tablet);
                Console.WriteLine("phone stand-in" + (tablet ? " (tablet)" : "") + ", device folder " + host.DeviceFolder + "; type help for the commands");
                Console.WriteLine(host.Screen());
                string line;
                while (!host.Quitting && (line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                        continue;
                    if (echo)
                        Console.WriteLine("> " + line);
                    Console.WriteLine(host.Run(line));
                }
            }
            return 0;
        }
    }
}
