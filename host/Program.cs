using System;
using System.Text;
using UnityEngine;

/// <summary>
/// The start: `dotnet run --project host -- [--save DIR] [--seed N] [--platform windows]`, then one
/// command a line on standard input (tap NAME, drag NAME NAME, swipe X1 Y1 X2 Y2, rclick NAME, key KEY,
/// type TEXT, wait SECONDS, pause, resume, show, quit).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string save = "save";
        int seed = 1;
        RuntimePlatform platform = RuntimePlatform.Android;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--save")
            {
                save = args[i + 1];
            }
            else if (args[i] == "--seed" && int.TryParse(args[i + 1], out int n))
            {
                seed = n;
            }
            else if (args[i] == "--platform" && args[i + 1] == "windows")
            {
                platform = RuntimePlatform.WindowsPlayer;
            }
            else
            {
                Console.Error.WriteLine("usage: Host [--save DIR] [--seed N] [--platform windows]");
                return 2;
            }
        }
        Console.OutputEncoding = Encoding.UTF8;
        GameHost host = new GameHost(save, seed, platform);
        Console.Write(host.Flush());
        string line;
        while (!host.ended && (line = Console.ReadLine()) != null)
        {
            Console.Write(host.Do(line));
        }
        return 0;
    }
}
