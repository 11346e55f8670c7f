// Aide des tests : le serveur de remplacement dans ce processus avec les données écrites ici,
// et un démarrage neuf du launcher (dossier de données et HOME vides) dans les scènes de example/.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Harness
{
    public static readonly int Port = FreePort();
    public static readonly string Data = Directory.CreateTempSubdirectory("darklauncher-server-").FullName;
    public static readonly List<(string message, LogType type)> Logs = new();
    public static WebApplication Server;
    public static string Home;

    [ModuleInitializer]
    internal static void Init()
    {
        // Avant que GameManager ne lise ses adresses
        Environment.SetEnvironmentVariable("API_BASE_URL", $"http://127.0.0.1:{Port}/api");
        Environment.SetEnvironmentVariable("BASE_DOWNLOAD_URL", $"http://127.0.0.1:{Port}/data/");
        Environment.SetEnvironmentVariable("BUG_REPORT_WEBHOOK_URL", $"http://127.0.0.1:{Port}/api/webhooks/1/jeton");
        Application.logMessageReceived += (message, _, type) => Logs.Add((message, type));
        Scenes.Register();
        StartServer();
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static void StartServer()
    {
        Server = LauncherServer.Create($"http://127.0.0.1:{Port}", Data, "cle-admin");
        Server.StartAsync().Wait();
    }

    public static void Fresh()
    {
        Home = Directory.CreateTempSubdirectory("darklauncher-home-").FullName;
        Environment.SetEnvironmentVariable("HOME", Home);
        Application.persistentDataPath = Path.Combine(Home, ".config", "unity3d", "ZendeRen", "DarkLauncher");
        Logs.Clear();

        Directory.Delete(Data, true);
        Write("darklauncher/games_data.json", """
            { "games": [
              { "name": "Astra", "display_name": "Astra", "description": "Jeu", "exe_path": ["astra"], "category": "Aventure", "version": "1.0" },
              { "name": "Sentinel", "display_name": "Sentinel", "description": "Service", "exe_path": ["bin", "sentinel"], "category": "Outils", "version": "1.0", "is_daemon": true },
              { "name": "Relic", "display_name": "Relic", "description": "Bientôt", "exe_path": ["relic"], "category": "Aventure", "version": "1.0", "enabled": false } ],
              "categories": [
              { "name": "Aventure", "colors": { "bottom_left": [255, 0, 0], "middle": [0, 255, 0], "top_right": [0, 0, 255] } },
              { "name": "Outils", "colors": { "bottom_left": [0, 0, 0], "middle": [0, 0, 0], "top_right": [255, 255, 255] } } ] }
            """);
        Write("darklauncher/version.txt", "1.0.0");
        Write("darklauncher/Update DarkLauncher.exe", "programme Windows");
        foreach (var game in new[] { "Astra", "Sentinel", "Relic" })
        {
            Write($"{game}/{game}.png", Png(64, 64));
            Write($"{game}/{game} big.png", Png(320, 180));
        }
        Zip(Path.Combine(Data, "Astra", "Astra 1.0.zip"), "astra", Played);
        Zip(Path.Combine(Data, "Sentinel", "Sentinel 1.0.zip"), "bin/sentinel", Daemon);
    }

    public const string Played = "#!/bin/sh\necho joue >> \"$(dirname \"$0\")/played.txt\"\n";
    public const string Daemon = "#!/bin/sh\nwhile true; do sleep 1; done\n";

    public static void Write(string path, object content)
    {
        var full = Path.Combine(Data, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllBytes(full, content as byte[] ?? Encoding.UTF8.GetBytes((string)content));
    }

    // En-tête PNG seul : le moteur n'en lit que la taille
    private static byte[] Png(int width, int height) =>
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }
            .Concat(BitConverter.GetBytes(width).Reverse()).Concat(BitConverter.GetBytes(height).Reverse()).ToArray();

    private static void Zip(string path, string entryName, string script)
    {
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        var entry = zip.CreateEntry(entryName);
        entry.ExternalAttributes = Convert.ToInt32("100755", 8) << 16;
        using var writer = new StreamWriter(entry.Open());
        writer.Write(script);
    }

    // Un jeu déjà installé sur la machine
    public static string Install(string game, string version, string exe, string script)
    {
        var path = Path.Combine(Application.persistentDataPath, game, $"{game} {version}", exe);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, script);
        File.SetUnixFileMode(path, (UnixFileMode)Convert.ToInt32("755", 8));
        return path;
    }

    // Un nouveau lancement du programme
    public static void Start()
    {
        Engine.Reset();
        GameManager.IsOnline = false;
        AccountManager.ClientUsername = null;
        SceneManager.LoadScene("MainMenu");
        RunUntil(() => LoadingScreen.Instance && LoadingScreen.Instance.GetComponent<Animator>().GetBool("Hide"));
    }

    public static void RunUntil(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed.TotalSeconds < 20, "délai dépassé");
            Engine.Frame();
            Thread.Sleep(2);
        }
    }

    public static GameLink Tile(string game) => GameManager.Instance.FindGameLink(new GameData { name = game });

    public static void Click(Component component) => Assert.True(Engine.Click(component.gameObject));

    public static string Local(params string[] parts) => Path.Combine(parts.Prepend(Application.persistentDataPath).ToArray());

    public static bool Logged(string text) => Logs.Any(log => log.message.Contains(text));

    public static Process[] Daemons() => Process.GetProcessesByName("sentinel");
}
