/*
 * Runs the error screen. On start it shows the network error and its detail lines, and for known
 * errors it adds a hint and disables the update button. A repeating ping then enables or disables
 * that button as the server becomes reachable or not. UpdateLauncher downloads the launcher
 * installer through one shared coroutine, which adds a progress row and opens the download
 * dropdown. That coroutine saves the file under persistentDataPath/subdir/fileName, calls the
 * completion callback, and for .zip files extracts and deletes the archive. The downloading flag
 * blocks a second update until the coroutine resets the UI at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Path = System.IO.Path;

public class ErrorManager : MonoBehaviour
{
    public static ErrorManager Instance;

    [Header("References")]
    public TMP_Text titleErrorText;
    public TMP_Text debugErrorText;
    public ButtonAnim updateButton;
    [Space(10)]
    public float downloadProgressUpdateRate;
    public GameObject downloadDataPrefab;
    public Transform downloadDataContainer;
    public UnityEngine.UI.Button downloadButton;
    public Slider downloadSumSlider;
    public float lerpSpeed;
    [HideInInspector]
    public float targetValue;
    public Animator downloadDropdownAnim;
    
    private static readonly int IsOpen = Animator.StringToHash("isOpen");
    private static readonly int Downloading = Animator.StringToHash("isDownloading");
    private bool isDownloadDropdownOpen;
    private bool downloading;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Pings with a 3-second timeout. After a failure it pings again at once; after a success it
    /// waits 3 seconds first. Each pass enables or disables the update button to match the result,
    /// so the loop runs for the life of this component.
    /// </summary>
    private IEnumerator PingServer()
    {
        Debug.Log("Pinging server...");
        using UnityWebRequest webRequest = UnityWebRequest.Get(AccountManager.PingUrl);
        webRequest.timeout = 3;
        yield return webRequest.SendWebRequest();
        if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
            webRequest.result == UnityWebRequest.Result.ProtocolError ||
            webRequest.result == UnityWebRequest.Result.DataProcessingError)
        {
            Debug.Log("Ping failed: " + webRequest.error);
            updateButton.SetInteraction(false);
            StartCoroutine(PingServer());
        }
        else
        {
            Debug.Log("Ping successful!");
            updateButton.SetInteraction(true);
            yield return new WaitForSeconds(3);
            StartCoroutine(PingServer());
        }
    }
    
    private void Start()
    {
        // Only the text of the cases below is fixed; PingServer can enable the update button again
        // later.
        debugErrorText.text = string.Join("\n", ErrorData.Instance.errorMessages);
        titleErrorText.text += "\"<i>" + ErrorData.Instance.networkError + "</i>\"";
        switch (ErrorData.Instance.networkError)
        {
            case "Cannot connect to destination host":
                titleErrorText.text += "\nLe serveur est soit inaccessible, soit éteint.\nVérifiez votre connexion internet.";
                updateButton.SetInteraction(false);
                break;
            case "HTTP/1.1 503 Service Unavailable":
                titleErrorText.text += "\nLe serveur est soit inaccessible, soit éteint.";
                updateButton.SetInteraction(false);
                break;
            case "HTTP/1.1 403 Forbidden":
                titleErrorText.text += "\nVous essayez d'accéder à un fichier soit inaccessible, soit inexistant.";
                break;
        }
        StartCoroutine(PingServer());
        LoadingScreen.Instance.Hide();
    }

    private void Update()
    {
        // Eases the total slider toward targetValue in the same way as each row's sliders.
        downloadSumSlider.value = Mathf.Lerp(downloadSumSlider.value, targetValue, lerpSpeed * Time.deltaTime);
    }

    public void UpdateLauncher()
    {
        // The flag is cleared only at the end of IDownloadLauncherUpdate, whether the download
        // succeeded or failed.
        if (downloading) return;
        downloading = true;
        DownloadLauncherUpdate("darklauncher", "Update DarkLauncher.exe", null, OnUpdateLauncherDownloadComplete);
    }

    public void RestartLauncher()
    {
        SceneManager.LoadScene("MainMenu");
    }

    /// <summary>
    /// Runs the downloaded installer as admin, passing the parent of the running executable's
    /// folder as a quoted argument. For an executable at C:\Games\DarkLauncher\DarkLauncher.exe,
    /// the argument is "C:\Games". The launcher quits only if the process started.
    /// </summary>
    private static void OnUpdateLauncherDownloadComplete(string filePath)
    {
        // Récupérer le chemin du dossier parent de l'exécutable actuel
        var directoryPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName);
        var success = false;
        if (directoryPath != null)
        {
            // Récupérer le dossier parent
            var parentDirectoryInfo = Directory.GetParent(directoryPath);
            if (parentDirectoryInfo != null)
            {
                var parentDirectory = parentDirectoryInfo.FullName;
                Debug.Log("Le chemin du dossier parent de l'exécutable est : " + parentDirectory);
                success = Utilities.StartProcessAsAdmin(filePath, "\"" + parentDirectory + "\"");
            }
        }

        if (success)
            Utilities.Quit();
    }

    public void SwitchDownloadDropdown()
    {
        isDownloadDropdownOpen = !isDownloadDropdownOpen;
        downloadDropdownAnim.SetBool(IsOpen, isDownloadDropdownOpen);
    }

    private void SetDownloadDropdown(bool value)
    {
        isDownloadDropdownOpen = value;
        downloadDropdownAnim.SetBool(IsOpen, isDownloadDropdownOpen);
    }

    private void DownloadLauncherUpdate(string subdir, string fileName, GameData gameData, Action<string> onCompleted = null)
    {
        StartCoroutine(IDownloadLauncherUpdate(subdir, fileName, gameData, onCompleted));
    }

    private IEnumerator IDownloadLauncherUpdate(string subdir, string fileName, GameData gameData, Action<string> onCompleted = null)
    {
        // Each download gets its own row under the container, wrapped in a DownloadData object
        // with the game data, which is null for the launcher.
        var downloadDataLink = Instantiate(downloadDataPrefab, downloadDataContainer).GetComponent<DownloadDataLink>();
        var downloadData = new DownloadData { downloadGameData = gameData, downloadDataLink = downloadDataLink };
        downloadData.Setup();
        
        Debug.Log("Added");
        downloadButton.interactable = true;
        SetDownloadDropdown(true);
        downloadDropdownAnim.SetBool(Downloading, true);
        downloadSumSlider.value = 0;
        targetValue = 0;
        var url = GameManager.BASE_DOWNLOAD_URL + subdir + "/" + fileName;
        using (var webRequest = UnityWebRequest.Get(url))
        {
            webRequest.downloadHandler = new DownloadHandlerBuffer();
            var operation = webRequest.SendWebRequest();
            long totalSize = 0;

            while (!operation.isDone)
            {
                // Content-Length is read once, after the first bytes arrive. Until then totalSize
                // stays 0 and the progress shown is 0.
                if (webRequest.downloadedBytes > 0 && totalSize == 0 && long.TryParse(webRequest.GetResponseHeader("Content-Length"), out var contentLength))
                {
                    totalSize = contentLength;
                }

                var downloadedBytes = (long)webRequest.downloadedBytes;
                // Shown as a percentage: 2,500,000 of 10,000,000 bytes gives 25.
                var progress = totalSize > 0 ? (float)downloadedBytes / totalSize * 100f : 0;
                downloadData.SetDownloadProgress(progress);

                // A rate of 0 polls every frame; otherwise it polls every
                // downloadProgressUpdateRate seconds.
                if (downloadProgressUpdateRate == 0) yield return null;
                else yield return new WaitForSeconds(downloadProgressUpdateRate);
            }

            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Erreur lors du téléchargement: " + webRequest.error);
                Debug.LogError("subdir -> " + subdir);
                Debug.LogError("fileName -> " + fileName);
                Debug.LogError("onCompleted -> " + (onCompleted != null ? onCompleted.Method.Name : "null"));
                var messageFull = new []
                {
                    "<b>IDownloadData()</b>",
                    "<u>url:</u> `" + url + "`",
                    "<u>error:</u> " + webRequest.error,
                    "<u>subdir:</u> " + subdir,
                    "<u>fileName:</u> " + fileName,
                    "<u>onCompleted:</u> " + (onCompleted != null ? onCompleted.Method.Name : "null"),
                };
                // Hands the error and a formatted summary of the request to Utilities.Error.
                Utilities.Error(webRequest.error, messageFull);
            }
            else
            {
                yield return null;
                SaveToFile(webRequest.downloadHandler.data, subdir, fileName);
                // The callback gets the saved file path and runs before any extraction. The
                // launcher installer is not a .zip, so its row is not removed in this branch.
                onCompleted?.Invoke(Path.Combine(Application.persistentDataPath, subdir, fileName));
                if (Path.GetExtension(fileName).ToLower() == ".zip")
                {
                    yield return null;
                    // A file such as subdir/Game v1.zip is extracted into subdir/Game v1. Only
                    // then is its row destroyed.
                    UnzipFile(Path.Combine(Application.persistentDataPath, subdir, fileName));
                    Destroy(downloadDataLink.gameObject);
                }
            }
        }
        // Reached after success or failure alike, so the buttons, the dropdown and the downloading
        // flag always return to idle.
        downloadButton.interactable = false;
        SetDownloadDropdown(false);
        downloadDropdownAnim.SetBool(Downloading, false);
        downloading = false;
    }

    private static void SaveToFile(byte[] data, string subdir, string fileName)
    {
        var directoryPath = Path.Combine(Application.persistentDataPath, subdir);
        if (!Directory.Exists(directoryPath))
            Directory.CreateDirectory(directoryPath);
        var filePath = Path.Combine(directoryPath, fileName);
            
        // Overwrites any existing file with the same name.
        File.WriteAllBytes(filePath, data);
    }
    
    private static void UnzipFile(string zipPath)
    {
        if (File.Exists(zipPath))
        {
            // Récupérer le répertoire de destination
            var extractPath = Path.GetDirectoryName(zipPath);
            // Vous pouvez modifier extractPath si vous souhaitez un répertoire spécifique pour l'extraction
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(zipPath);
            if (extractPath != null)
            {
                var fullPath = Path.Combine(extractPath, fileNameWithoutExtension);
                Directory.CreateDirectory(fullPath);
                ZipFile.ExtractToDirectory(zipPath, fullPath);
            }

            // The archive is deleted after extraction, or without extraction if no directory name
            // could be derived.
            File.Delete(zipPath);
        }
        else
        {
            Debug.LogError("Le fichier zip n'existe pas : " + zipPath);
        }
    }
}
