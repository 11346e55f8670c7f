/*
 * Runs the launcher's network work as coroutines started on GameManager.Instance: game and
 * launcher downloads with progress rows, small data files, images and the launcher version check.
 * DownloadGame marks its key as running before the coroutine starts. IDownloadGame then polls the
 * request, feeds the speed graph and GameManager.targetValue, writes the file, unpacks a zip into
 * a folder and hands the final path to onCompleted. RunningDownloads is the shared state:
 * IsDownloading reads it, and the dropdown and download button are switched off only once it is
 * empty. Installed games are recognised by folders named "{name} {version}" under
 * persistentDataPath/{name}.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public static class Download
{
    // Téléchargements en cours (nom du jeu, "" pour le launcher) et leur progression en %
    private static readonly Dictionary<string, float> RunningDownloads = new Dictionary<string, float>();

    /// <summary>
    /// A null gameData maps to "", the launcher's key; there is one entry per key, so a second
    /// download of the same game overwrites the entry instead of adding one.
    /// </summary>
    private static string Key(GameData gameData) => gameData?.name ?? "";

    public static void DownloadGame(string subdir, string fileName, GameData gameData, Action<string> onCompleted = null)
    {
        // Marqué en cours dès maintenant : GameLink le demande juste après
        RunningDownloads[Key(gameData)] = 0;
        // The coroutine belongs to GameManager, so it stops if that object is destroyed or
        // deactivated.
        GameManager.Instance.StartCoroutine(IDownloadGame(subdir, fileName, gameData, onCompleted));
    }

    private static IEnumerator IDownloadGame(string subdir, string fileName, GameData gameData, Action<string> onCompleted)
    {
        var gm = GameManager.Instance;
        var key = Key(gameData);
        // Each download gets its own row, instantiated from the prefab into the dropdown list.
        var downloadDataLink = Object.Instantiate(gm.downloadDataPrefab, gm.downloadDataContainer).GetComponent<DownloadDataLink>();
        var downloadData = new DownloadData { downloadGameData = gameData, downloadDataLink = downloadDataLink };
        downloadData.Setup();

        gm.downloadButton.interactable = true;
        gm.SetDownloadDropdown(true);
        // Clear runs on every start, so a second download also wipes the graph drawn for the
        // first.
        gm.downloadSpeedGraph.Clear();

        // Updates the row, this key's entry and GameManager.targetValue, the mean of all running
        // entries: the launcher at 50 and a game at 0 give 25.
        void SetProgress(float progress)
        {
            downloadData.SetDownloadProgress(progress);
            RunningDownloads[key] = progress;
            gm.targetValue = RunningDownloads.Values.Average();
        }

        // URL and path share subdir and fileName: subdir "Foo" and "Foo 1.0.zip" are saved to
        // persistentDataPath/Foo/Foo 1.0.zip.
        var url = GameManager.BASE_DOWNLOAD_URL + subdir + "/" + fileName;
        var path = Path.Combine(Application.persistentDataPath, subdir, fileName);
        using (var webRequest = UnityWebRequest.Get(url))
        {
            var operation = webRequest.SendWebRequest();
            long totalSize = 0;
            ulong lastBytes = 0;
            var lastTime = Time.realtimeSinceStartup;

            while (!operation.isDone)
            {
                // Content-Length is read once, after the first bytes arrive; when it is missing or
                // not a number TryParse leaves 0, and progress stays 0 until the final
                // SetProgress(100).
                if (totalSize == 0 && webRequest.downloadedBytes > 0)
                    long.TryParse(webRequest.GetResponseHeader("Content-Length"), out totalSize);
                // 2,500,000 of 10,000,000 bytes gives 25.
                SetProgress(totalSize > 0 ? (float)webRequest.downloadedBytes / totalSize * 100f : 0);

                // Vitesse en octets par seconde depuis le dernier relevé
                var now = Time.realtimeSinceStartup;
                // The guard avoids dividing by zero when two readings share a timestamp; 500,000
                // new bytes over 0.1 s plot 5,000,000 bytes per second.
                if (now > lastTime)
                {
                    gm.downloadSpeedGraph.AddSpeedPoint((webRequest.downloadedBytes - lastBytes) / (now - lastTime));
                    lastBytes = webRequest.downloadedBytes;
                    lastTime = now;
                }

                // Zero means poll every frame; otherwise wait that many seconds of scaled time.
                if (gm.downloadProgressUpdateRate == 0) yield return null;
                else yield return new WaitForSeconds(gm.downloadProgressUpdateRate);
            }

            // The key is removed first so IsDownloading turns false; onCompleted is not called,
            // and Fail only reports.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                RunningDownloads.Remove(key);
                Fail("DownloadGame()", url, webRequest.error, subdir, fileName, onCompleted);
                yield break;
            }

            SetProgress(100);
            // The directory is created first so a subdir that does not exist yet still works.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, webRequest.downloadHandler.data);
        }

        // ToLower makes ".ZIP" match too.
        if (Path.GetExtension(fileName).ToLower() == ".zip")
        {
            // Extraction entrée par entrée dans le dossier du nom de l'archive ; ExtractToFile garde les droits Unix
            var extractPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(fileName));
            Directory.CreateDirectory(extractPath);
            using (var archive = ZipFile.OpenRead(path))
            {
                var entries = archive.Entries;
                for (var i = 0; i < entries.Count; i++)
                {
                    var destination = Path.Combine(extractPath, entries[i].FullName);
                    // An entry with an empty Name is a directory entry, so only the folder is
                    // created.
                    if (entries[i].Name.Length == 0)
                        Directory.CreateDirectory(destination);
                    else
                    {
                        // Parent folders are created because an archive need not list a directory
                        // entry before its files.
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));
                        // Passing true overwrites files left from an earlier extraction into the
                        // same folder.
                        entries[i].ExtractToFile(destination, true);
                    }
                    // One entry per frame; with 4 entries the bar reads 25, 50, 75 and 100.
                    downloadDataLink.SetExtractProgress((i + 1) * 100f / entries.Count);
                    yield return null;
                }
            }
            // The archive is deleted once unpacked, and onCompleted gets the folder, which is the
            // one IsDownloaded looks for when the archive is named "{name} {lower-case
            // version}.zip".
            File.Delete(path);
            path = extractPath;
        }
        Debug.Log("Téléchargement terminé : " + path);

        // onCompleted runs while the key is still registered, so IsDownloading is still true
        // inside it.
        onCompleted?.Invoke(path);
        RunningDownloads.Remove(key);
        // StartDestroy gets true only for the last running download.
        downloadDataLink.StartDestroy(RunningDownloads.Count == 0);
        if (RunningDownloads.Count == 0)
        {
            gm.SetDownloadDropdown(false);
            gm.downloadButton.interactable = false;
        }
        // The key is already gone here, so IsDownloading is false for this game when the view
        // refreshes.
        gm.RefreshView();
    }

    // Un téléchargement échoué : journal, rapport de bug et écran d'erreur, comme ErrorManager
    private static void Fail(string method, string url, string error, string subdir, string fileName, Action<string> onCompleted)
    {
        // Three log lines, then Utilities.Error with the same details formatted as bold and
        // underlined lines; the callback is reported by method name and never invoked.
        Debug.LogError("Erreur lors du téléchargement: " + error);
        Debug.LogError("subdir -> " + subdir);
        Debug.LogError("fileName -> " + fileName);
        Utilities.Error(error, new[]
        {
            "<b>" + method + "</b>",
            "<u>url:</u> `" + url + "`",
            "<u>error:</u> " + error,
            "<u>subdir:</u> " + subdir,
            "<u>fileName:</u> " + fileName,
            "<u>onCompleted:</u> " + (onCompleted != null ? onCompleted.Method.Name : "null"),
        });
    }

    public static bool IsDownloading(GameData gameData)
    {
        return RunningDownloads.ContainsKey(Key(gameData));
    }

    // Dossiers installés d'un jeu : "{nom} {version}" sous persistentDataPath/{nom}
    private static string[] GetInstalledFolders(string gameName)
    {
        // A missing game folder gives an empty array rather than an exception.
        var gameFolder = Path.Combine(Application.persistentDataPath, gameName);
        if (!Directory.Exists(gameFolder))
            return Array.Empty<string>();
        // Only subfolders whose name starts with "{name} " count, so image files in that folder
        // are ignored and "FooBar 1.0" does not match "Foo".
        return Directory.GetDirectories(gameFolder).Where(folder => Path.GetFileName(folder).StartsWith(gameName + " ")).ToArray();
    }

    public static (State, string, string) IsDownloaded(GameData gameData)
    {
        // The version is lower-cased: name "Foo" and version "1.2B" expect "Foo 1.2b". The result
        // is (state, installed folder, expected folder).
        var expectedFolder = gameData.name + " " + gameData.version.ToLower();
        if (Directory.Exists(Path.Combine(Application.persistentDataPath, gameData.name, expectedFolder)))
            return (State.NoNeed, expectedFolder, expectedFolder);
        // Takes whichever matching folder GetDirectories lists first: NeedUpdate with that folder,
        // or NeedDownload with a null installed folder.
        var installedFolder = GetInstalledFolders(gameData.name).Select(Path.GetFileName).FirstOrDefault();
        return (installedFolder != null ? State.NeedUpdate : State.NeedDownload, installedFolder, expectedFolder);
    }

    /// <summary>
    /// The game name is everything before the last space: "My Game 1.0" gives "My Game"; a name
    /// with no space makes LastIndexOf return -1 and Substring throw.
    /// </summary>
    public static void DeleteGame(string folderName)
    {
        // Supprime toutes les versions installées, les images restent
        var gameName = folderName.Substring(0, folderName.LastIndexOf(' '));
        foreach (var folder in GetInstalledFolders(gameName))
        {
            // Deletes recursively, with all the folder's contents.
            Directory.Delete(folder, true);
            Debug.Log("Dossier supprimé : " + folder);
        }
    }

    public static void DownloadInstantData(string subdir, string fileName, Action<string> onCompleted)
    {
        GameManager.Instance.StartCoroutine(IDownloadInstantData(subdir, fileName, onCompleted));
    }

    private static IEnumerator IDownloadInstantData(string subdir, string fileName, Action<string> onCompleted)
    {
        var url = GameManager.BASE_DOWNLOAD_URL + subdir + "/" + fileName;
        using var webRequest = UnityWebRequest.Get(url);
        yield return webRequest.SendWebRequest();

        // On failure Fail reports and onCompleted is not invoked.
        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Fail("DownloadInstantData()", url, webRequest.error, subdir, fileName, onCompleted);
            yield break;
        }

        var path = Path.Combine(Application.persistentDataPath, subdir, fileName);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // A non-JSON file is saved as bytes and the callback gets its path, while a JSON file
        // gives the callback the response text itself.
        if (Path.GetExtension(fileName).ToLower() != ".json")
        {
            File.WriteAllBytes(path, webRequest.downloadHandler.data);
            onCompleted?.Invoke(path);
            yield break;
        }

        // Une réponse qui n'est pas du JSON ne remplace pas la copie gardée pour le hors ligne
        var text = webRequest.downloadHandler.text;
        if (IsJson(text))
            File.WriteAllText(path, text);
        else
            Debug.LogWarning("Réponse non JSON, copie locale conservée : " + fileName);
        // The callback gets the text whether or not it parsed, so it also receives a non-JSON
        // body.
        onCompleted?.Invoke(text);
    }

    /// <summary>
    /// Any exception from parsing counts as not JSON.
    /// </summary>
    private static bool IsJson(string text)
    {
        try
        {
            JToken.Parse(text);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Returns the enumerator, which the caller must start as a coroutine. The game folder is not
    /// created here, so it must already exist; on failure the old file stays and action is not
    /// called.
    /// </summary>
    public static IEnumerator BackgroundUpdateImage(string gameName, string fileName, Action<string> action)
    {
        using var webRequest = UnityWebRequest.Get(GameManager.BASE_DOWNLOAD_URL + gameName + "/" + fileName);
        yield return webRequest.SendWebRequest();

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning($"Mise à jour de l'image {fileName} impossible, l'ancienne est gardée : {webRequest.error}");
            yield break;
        }

        var path = Path.Combine(Application.persistentDataPath, gameName, fileName);
        File.WriteAllBytes(path, webRequest.downloadHandler.data);
        action?.Invoke(path);
    }

    public static IEnumerator CheckLauncherVersion(Action<bool> callback)
    {
        // Offline and failed checks both report true, so the launcher counts as current when it
        // cannot ask.
        if (!GameManager.IsOnline)
        {
            callback(true);
            yield break;
        }

        using var webRequest = UnityWebRequest.Get(GameManager.BASE_DOWNLOAD_URL + "darklauncher/version.txt");
        yield return webRequest.SendWebRequest();

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning("Vérification de la version du launcher impossible : " + webRequest.error);
            callback(true);
            yield break;
        }

        // Trim drops a trailing newline, so "1.0.0\n" matches "1.0.0"; any other difference, "1.0"
        // included, gives false.
        var serverVersion = webRequest.downloadHandler.text.Trim();
        Debug.Log($"Version du serveur : {serverVersion}, version actuelle : {Application.version}");
        callback(serverVersion == Application.version);
    }
}
