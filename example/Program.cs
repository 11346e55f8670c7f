// La part de l'hôte : ce que fait le lecteur Unity. Charge « MainMenu », fait tourner les frames
// et lit les commandes tapées : click N, hover N, leave N, key F3, set CLÉ VALEUR, screen, quit.
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

Scenes.Register();
SceneManager.LoadScene("MainMenu");
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var command = line;
        Engine.Post(() => Run(command));
    }
}) { IsBackground = true }.Start();
Engine.Run(60);

static void Run(string line)
{
    var parts = line.Trim().Split(' ', 2);
    var verb = parts[0];
    var arg = parts.Length > 1 ? parts[1].Trim() : "";
    switch (verb)
    {
        case "":
            return;
        case "screen":
            Console.WriteLine(Engine.Screen());
            return;
        case "quit":
            Application.Quit();
            return;
        case "key":
            if (Enum.TryParse<KeyCode>(arg, true, out var key))
                Engine.Press(key);
            else
                Console.WriteLine($"Touche inconnue : {arg}");
            return;
        case "set" when SettingsManager.Instance && arg.Contains(' '):
            // Le panneau des paramètres de la scène : set gamesDisplay 1
            var setting = arg.Split(' ', 2);
            SettingsManager.Instance.SetSettingValue(setting[0], setting[1]);
            return;
        case "click" or "hover" or "leave":
            var go = Engine.Find(arg);
            if (go == null)
                Console.WriteLine($"Objet introuvable ou ambigu : {arg}");
            else if (!(verb == "click" ? Engine.Click(go) : Engine.Hover(go, verb == "hover")))
                Console.WriteLine($"Rien à {(verb == "click" ? "cliquer" : "survoler")} sur « {go.name} »");
            return;
    }
    Console.WriteLine($"Commande inconnue : {verb} (click, hover, leave, key, set, screen, quit)");
}
