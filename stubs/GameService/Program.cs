// Stand-in for the game service's servers, as a console program:
// dotnet run --project stubs/GameService -- [--port 8931]
// Serves on 127.0.0.1 only and reads operator commands from standard input until EOF or "quit".
using System;

namespace GameService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8931;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else
                {
                    Console.Error.WriteLine("usage: GameService [--port 8931]");
                    return 2;
                }
            }
            using (Service service = new Service(null))
            {
                service.Start(port, 0);
                Console.WriteLine("Game service stand-in running. Use NORVEFEN_API=" + service.ApiUrl);
                Console.WriteLine("Commands: relogin, dpquit (the DP to every game on the main channel), quit");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line == "quit")
                    {
                        break;
                    }
                    if (line.Length > 0 && !service.Command(line))
                    {
                        Console.WriteLine("unknown command: " + line);
                    }
                }
            }
            return 0;
        }
    }
}
