/*
 * Manages helper executables that belong to installed games. It registers or removes them under
 * the current user's Windows Run key so they start at logon, launches them elevated through
 * Utilities, and kills running copies by process name. Executable paths are rebuilt from the
 * game's install folder under persistentDataPath.
 */
using System.Diagnostics;
using System;
using Microsoft.Win32;
using System.IO;

public static class DaemonManager
{
    /// <summary>
    /// Relative to HKEY_CURRENT_USER; Windows launches each value's command when this user logs on.
    /// The value name is the game name.
    /// </summary>
    private const string StartupRegistryKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    public static void AddToStartup(GameData game)
    {
        string exePath = GetExePath(game);
        try
        {
            using (var key = Registry.CurrentUser.OpenSubKey(StartupRegistryKey, true))
            {
                // The path is quoted so that the space inside the install folder name does not
                // split the command.
                key?.SetValue(game.name, $"\"{exePath}\"");
                UnityEngine.Debug.Log($"Daemon {game.name} ajouté au démarrage : {exePath}");
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError($"Impossible d'ajouter {game.name} au démarrage : {ex.Message}");
        }
    }

    public static void RemoveFromStartup(GameData game)
    {
        try
        {
            using (var key = Registry.CurrentUser.OpenSubKey(StartupRegistryKey, true))
            {
                // The delete only runs when the value exists, since DeleteValue throws for a
                // missing name.
                if (key?.GetValue(game.name) != null)
                {
                    key.DeleteValue(game.name);
                    UnityEngine.Debug.Log($"Daemon {game.name} retiré du démarrage.");
                }
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError($"Impossible de retirer {game.name} du démarrage : {ex.Message}");
        }
    }

    public static void KillDaemon(GameData game)
    {
        // The last exe_path element is the file name; for example ["bin", "helper.exe"] gives the
        // process name "helper". Every running process with that name is matched.
        string exeName = Path.GetFileNameWithoutExtension(game.exe_path[^1]);
        foreach (var process in Process.GetProcessesByName(exeName))
        {
            try
            {
                process.Kill();
                // Waits at most 3000 ms for the process to exit before moving on.
                process.WaitForExit(3000);
                UnityEngine.Debug.Log($"Daemon {exeName} arrêté.");
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError($"Impossible d'arrêter {exeName} : {ex.Message}");
            }
        }
    }

    public static void StartDaemon(GameData game)
    {
        string exePath = GetExePath(game);
        Utilities.StartProcessAsAdmin(exePath, "");
        UnityEngine.Debug.Log($"Daemon {game.name} démarré : {exePath}");
    }

    /// <summary>Construit le chemin de l'exe depuis les données du jeu.</summary>
    private static string GetExePath(GameData game)
    {
        // Example: name "Game" and version "V1.2" give persistentDataPath/Game/Game v1.2, and then
        // each exe_path part is appended in order.
        string path = Path.Combine(UnityEngine.Application.persistentDataPath, game.name, game.name + " " + game.version.ToLower());
        foreach (string pathPart in game.exe_path) path = Path.Combine(path, pathPart);
        return path;
    }
}
