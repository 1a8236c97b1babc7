// The start: dotnet run --project host -- --api http://127.0.0.1:PORT [--prefs FILE] [--script FILE] [--no-iap]
// Reads commands, one a line, from the script or standard input and prints each command's output.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        HostOptions options = new HostOptions();
        string script = null;
        for (int i = 0; i < args.Length; i++)
        {
            bool hasValue = i + 1 < args.Length;
            switch (args[i])
            {
                case "--api" when hasValue: options.Api = args[++i]; break;
                case "--prefs" when hasValue: options.PrefsFile = args[++i]; break;
                case "--script" when hasValue: script = args[++i]; break;
                case "--no-iap": options.NoIap = true; break;
                default:
                    Console.Error.WriteLine("usage: Host --api http://127.0.0.1:PORT [--prefs FILE] [--script FILE] [--no-iap]");
                    return 2;
            }
        }

        GameHost host = new GameHost();
        host.Start(options);
        TextReader input = script != null ? File.OpenText(script) : Console.In;
        bool echo = script != null || Console.IsInputRedirected;
        string line;
        while (!host.QuitRequested && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                continue;
            if (echo)
                Console.WriteLine("> " + line);
            string output = host.Execute(line);
            if (output.Length > 0)
                Console.WriteLine(output);
        }
        // Unity writes PlayerPrefs to disk when the app quits.
        PlayerPrefs.Save();
        return 0;
    }
}
