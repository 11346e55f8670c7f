// Point d'entrée du serveur de remplacement : --urls, --data, --admin-key.
using System;
using System.Linq;
using System.Reflection;

string Option(string name, string fallback)
{
    var i = Array.IndexOf(args, name);
    return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var projectDir = typeof(LauncherServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ProjectDir").Value;
var url = Option("--urls", "http://127.0.0.1:5080");
var data = Option("--data", System.IO.Path.Combine(projectDir, "data"));
Console.WriteLine($"LauncherServer : {url} (données : {data})");
LauncherServer.Create(url, data, Option("--admin-key", "secret")).Run();
