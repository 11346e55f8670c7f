/*
 * Holds four launcher settings with typed defaults, loads saved values from settings.json under
 * persistentDataPath in Awake, and rewrites the whole file on every change. SetSettingValue
 * converts the value to the default's type, saves, then calls the delegates registered for that
 * key through SubscribeToSettingChange.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class SettingsManager : MonoBehaviour
{
    public static SettingsManager Instance;

    // Valeurs par défaut : leur type est celui de chaque paramètre
    private readonly Dictionary<string, object> settings = new Dictionary<string, object>
    {
        { "afterGameStart", 0 },
        { "gamesDisplay", 0 },
        { "highResolutionEnabled", false },
        { "aestheticEnabled", true }
    };
    private readonly Dictionary<string, Action<object>> subscribers = new Dictionary<string, Action<object>>();
    private string settingsPath;

    private void Awake()
    {
        Instance = this;
        settingsPath = Path.Combine(Application.persistentDataPath, "settings.json");
        LoadSettings();
    }

    private void LoadSettings()
    {
        if (!File.Exists(settingsPath)) return;
        try
        {
            // Le JSON relit les entiers en long : on les remet au type de la valeur par défaut
            var saved = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(settingsPath));
            // Keys not among the defaults are skipped; a value that fails to convert throws and
            // ends the loop, keeping the keys already read and the defaults for the rest.
            foreach (var (key, value) in saved)
                if (settings.ContainsKey(key))
                    settings[key] = Convert.ChangeType(value, settings[key].GetType());
        }
        catch (Exception e)
        {
            Debug.LogWarning("Paramètres illisibles, valeurs par défaut utilisées : " + e.Message);
        }
    }

    public T GetSettingValue<T>(string key)
    {
        // T must be the stored type: GetSettingValue<int>("gamesDisplay") works, while <long>
        // throws; an unknown key throws KeyNotFoundException.
        return (T)settings[key];
    }

    public void SetSettingValue(string key, object value)
    {
        // A string "1" from the host's set command becomes int 1 and "true" becomes a bool; an
        // unknown key throws before anything is saved.
        settings[key] = Convert.ChangeType(value, settings[key].GetType());
        File.WriteAllText(settingsPath, JsonConvert.SerializeObject(settings, Formatting.Indented));
        if (subscribers.TryGetValue(key, out var action))
            action(settings[key]);
    }

    public void SubscribeToSettingChange(string key, Action<object> action)
    {
        subscribers.TryGetValue(key, out var existing);
        // Delegates are chained, so every subscriber runs; with no earlier entry, null plus action
        // is just action.
        subscribers[key] = existing + action;
    }
}
