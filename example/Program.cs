using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: dotnet run --project example -- SCENE [--gps on|off|never|fail] [--apps a,b] [--data DIR]
/// then commands on standard input, one a line (a file can be piped in).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0 || !Host.SceneNames.Contains(args[0]))
        {
            Console.WriteLine("usage: SCENE [--gps on|off|never|fail] [--apps a,b] [--data DIR]; scenes: " + string.Join(", ", Host.SceneNames));
            return 2;
        }
        var host = new Host();
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--data": Application.persistentDataPath = args[i + 1]; break;
                case "--apps": AndroidJavaObject.installedPackages = args[i + 1].Split(',').ToList(); break;
                case "--gps": host.Gps = args[i + 1]; break;
            }
        }
        host.Start(args[0]);
        string line;
        while ((line = Console.ReadLine()) != null) host.Execute(line);
        return 0;
    }
}
