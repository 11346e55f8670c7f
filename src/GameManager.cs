/*
 * Builds the launcher's game list at startup. Start pings the server, and OnPingFinished either
 * downloads the game data JSON or, when offline, falls back to the copy saved on disk.
 * OnGameDataDownloadComplete parses that JSON, creates one section and one jump button per
 * distinct category, then one GameLink per game coloured by its download state. Each game adds two
 * images to a shared countdown. When the countdown reaches zero, FinishLoading checks the launcher
 * version, sizes the bottom filler, hides the loading screen and rechecks cached images in the
 * background. Category buttons call GoToGameCategory, which eases the scroll view to the chosen
 * section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;

// ReSharper disable EnforceForeachStatementBraces
// ReSharper disable EnforceIfStatementBraces

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// One entry per game, filled in OnGameDataDownloadComplete; FindGameLink and the image
    /// appliers search it by game name.
    /// </summary>
    private readonly List<GameLink> gameLinkList = new();
    /// <summary>
    /// Category names that already have a section, so each distinct category is instantiated once
    /// even when several games share it.
    /// </summary>
    private readonly List<string> gameCategories = new();
    /// <summary>
    /// Section components in creation order; CreateEmptyFiller reads the last one to size the
    /// filler.
    /// </summary>
    private readonly List<CategoryLink> gameCategoryLinksContainers = new();
    /// <summary>
    /// Category buttons kept so the gradient setting can be toggled on them later.
    /// </summary>
    private readonly List<ButtonAnim> categoryButtonAnims = new();

    /// <summary>
    /// Set in Awake and OnValidate; other components reach this manager through it.
    /// </summary>
    public static GameManager Instance;

    /// <summary>
    /// Each endpoint can be overridden by an environment variable read once when the class is first
    /// used; otherwise the built-in default applies.
    /// </summary>
    public static readonly string API_BASE_URL = Environment.GetEnvironmentVariable("API_BASE_URL") ?? "https://launcher-server.example/api";
    public static readonly string BASE_DOWNLOAD_URL = Environment.GetEnvironmentVariable("BASE_DOWNLOAD_URL") ?? "https://launcher-server.example/data/";
    public static readonly string BUG_REPORT_WEBHOOK_URL = Environment.GetEnvironmentVariable("BUG_REPORT_WEBHOOK_URL") ?? "https://discord.com/api/webhooks/WEBHOOK_ID/WEBHOOK_TOKEN";

    /// <summary>
    /// Set by OnPingFinished and cleared by SwitchToOfflineMode; it decides whether the update and
    /// download buttons are shown and whether images are fetched.
    /// </summary>
    public static bool IsOnline;

    [Header("Debug")] 
    public bool offlineMode;
    /// <summary>
    /// In a debug build, makes the launcher use games_data.json instead of the preview file.
    /// </summary>
    public bool publishedMode;

    [Header("Settings")] 
    public GameDataList gameDataList;
    [Space(10)]
    public Color gameNoNeed;
    public Color gameNeedUpdate, gameNeedDownload, gameDisabled;
    [Space(10)]
    public Sprite noNeedImage;
    public Sprite needUpdateImage, needDownloadImage, disabledImage;

    [Header("References")]
    public Transform gameCategoryContainer;
    public GameObject gameCategoryPrefab;
    public GameObject gamePrefab;
    public Transform categoryButtonContainer;
    public GameObject categoryButtonPrefab, emptyFillerPrefab;
    [Space(10)]
    public ScrollRect scrollRect;
    [Space(10)]
    public GameObject updateCategory;
    public Button updateButton;
    public TMP_Text currentVersionText;
    [Space(10)]
    public ButtonAnim[] profileHeaders;
    [Space(10)]
    public Image gamePageImage;
    public GameObject offlineIndicator;
    /// <summary>
    /// Games whose images were already on disk; after loading finishes, ProcessBackgroundImageQueue
    /// rechecks them one by one.
    /// </summary>
    private readonly Queue<(string gameName, string fileName, bool isBigImage)> backgroundImageQueue = new Queue<(string, string, bool)>();

    [Space(10)] 
    public float downloadProgressUpdateRate;
    public GameObject downloadDataPrefab;
    public Transform downloadDataContainer;
    public Button downloadButton;
    public Slider downloadSumSlider;
    public float lerpSpeed;
    [HideInInspector]
    public float targetValue;
    public Animator downloadDropdownAnim;
    public DownloadSpeedGraph downloadSpeedGraph;
    private bool isDownloadDropdownOpen;
    public AnimationCurve scrollEasingCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    /// <summary>
    /// Blocks a new category jump while SmoothScrollToPosition is running.
    /// </summary>
    private bool isScrolling;
    private const float scrollDuration = 0.5f;
    private static readonly int IsOpen = Animator.StringToHash("isOpen");
    
    /// <summary>
    /// Counts down twice per game, once for the small image and once for the big one; reaching zero
    /// starts FinishLoading.
    /// </summary>
    private int remainingImagesToProcess;
    // ReSharper disable once NotAccessedField.Local
    private int totalImagesToProcess;

    /// <summary>
    /// Cache of the local game data text, filled on the first successful read.
    /// </summary>
    private string localData;

    private void Awake()
    {
        Instance = this;
    }
    
    private void Start()
    {
        Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
        updateButton.onClick.AddListener(() => GoToGameCategory(updateCategory));
        // Keeps the gradients on category titles and buttons in sync when the setting changes.
        SettingsManager.Instance.SubscribeToSettingChange("aestheticEnabled", OnAestheticEnabledChanged);

        // Offline mode goes through the failed-ping path, so the saved data file is used.
        if (offlineMode)
        {
            OnPingFinished(false);
            return;
        }

        // PingServer calls OnPingFinished with the result when it completes.
        StartCoroutine(AccountManager.PingServer(OnPingFinished));
    }

    /// <summary>
    /// Reads the game data file saved under the persistent data folder. It picks the preview file
    /// in debug builds unless publishedMode is set, and returns null when the file is missing or
    /// unreadable.
    /// </summary>
    private string GetLocalData()
    {
        if (!string.IsNullOrEmpty(localData)) return localData; // Retourne la version en cache si disponible.
        
        var jsonFileName = Debug.isDebugBuild && !publishedMode ? "games_data preview.json" : "games_data.json";
        var filePath = Path.Combine(Application.persistentDataPath, "darklauncher", jsonFileName);

        if (!File.Exists(filePath))
        {
            Debug.LogWarning($"Données locales introuvables : {filePath}");
            return null;
        }

        try
        {
            localData = File.ReadAllText(filePath);
            return localData;
        }
        catch (Exception e)
        {
            Debug.LogError($"Impossible de lire les données locales : {e.Message}");
            return null;
        }
    }
    
    /// <summary>
    /// Hides downloading and disables the profile headers; used both for a failed ping and for data
    /// that cannot be parsed.
    /// </summary>
    private void SwitchToOfflineMode()
    {
        IsOnline = false;
        downloadButton.gameObject.SetActive(false);
        offlineIndicator.SetActive(true);
        foreach (var header in profileHeaders)
            header.SetInteraction(false);
    }
    
    /// <summary>
    /// With a working server, downloads the data file for the build type. Otherwise it switches
    /// offline and loads the local copy, or, when there is none, only hides the loading screen.
    /// </summary>
    private void OnPingFinished(bool success)
    {
        if (success)
        {
            IsOnline = true;
            LoginManager.Instance.OnPingFinished();

            if (Debug.isDebugBuild && !publishedMode)
            {
                Debug.Log("Mode Development Build détecté.");
                // The return keeps the normal build file from also being requested.
                Download.DownloadInstantData("darklauncher", "games_data preview.json", OnGameDataDownloadComplete);
                return;
            }
            
            Debug.Log("Mode Build normal détecté.");
            Download.DownloadInstantData("darklauncher", "games_data.json", OnGameDataDownloadComplete);
            return;
        }
        
        SwitchToOfflineMode();
        
        var localData = GetLocalData();
        if (localData != null)
        {
            OnGameDataDownloadComplete(localData);
            return;
        }
        
        LoadingScreen.Instance.Hide();
    }

    private void Update()
    {
        // Lerp with a per-frame factor closes a share of the remaining gap each frame, e.g.
        // lerpSpeed 5 at 60 fps closes about 8% per frame.
        downloadSumSlider.value = Mathf.Lerp(downloadSumSlider.value, targetValue, lerpSpeed * Time.deltaTime);
    }

    private void OnValidate()
    {
        // Keeps Instance set while the object is edited in the editor.
        Instance = this;
    }

    public void UpdateLauncher()
    {
        // Hides the update prompt before fetching the updater executable; the handler below runs
        // it.
        updateCategory.SetActive(false);
        updateButton.gameObject.SetActive(false);
        Download.DownloadGame("darklauncher", "Update DarkLauncher.exe", null, OnUpdateLauncherDownloadComplete);
    }

    /// <summary>
    /// Runs the downloaded updater with admin rights, passing the folder above the executable's
    /// folder, quoted, as its argument; e.g. A\B\app.exe gives A. The launcher quits only if the
    /// process started, and keeps running when any path is missing.
    /// </summary>
    private static void OnUpdateLauncherDownloadComplete(string filePath)
    {
        var appExePath = Process.GetCurrentProcess().MainModule?.FileName;
        var appDirectory = string.Empty;
        var hasStarted = false;
        
        // Vérifie si le chemin de l'exécutable n'est pas null
        if (appExePath != null)
        {
            // Extrait le répertoire parent
            appDirectory = Path.GetDirectoryName(appExePath);
        }

        // Vérifie si le chemin du répertoire parent n'est pas null
        if (appDirectory != null)
        {
            // Obtient DirectoryInfo pour le répertoire parent
            var parentDirectoryInfo = Directory.GetParent(appDirectory);

            // Vérifie si le répertoire parent n'est pas null
            if (parentDirectoryInfo != null)
            {
                var parentDirectory = parentDirectoryInfo.FullName;
                Debug.Log($"Le chemin du dossier parent de l'exécutable est : {parentDirectory}");
                hasStarted = Utilities.StartProcessAsAdmin(filePath, $"\"{parentDirectory}\"");
            }
        }
        
        if (hasStarted)
            Utilities.Quit();
    }
    
    public void RefreshView()
    {
        // Recomputes the state icon and colours of every game from what is on disk.
        RefreshVersions();
    }

    public GameLink FindGameLink(GameData gameData)
    {
        // Matches by name and returns the first link found, or null.
        foreach (var link in gameLinkList)
            if (link.gameData.name == gameData.name)
                return link;
        return null;
    }
    
    public GameData FindGameData(string gameName)
    {
        foreach (var gameData in gameDataList.games)
            if (gameData.name == gameName)
                return gameData;
        return null;
    }
    
    private void RefreshVersions()
    {
        // Applies the same colouring as OnGameDataDownloadComplete to links that already exist;
        // disabled games get a null state and the disabled look whatever files exist.
        foreach (var gameData in gameDataList.games)
        {
            var gameLink = FindGameLink(gameData);
            if (!gameData.enabled)
            {
                gameLink.gameState.sprite = disabledImage;
                gameLink.gameState.color = gameDisabled;
                gameLink.SetGameTitleColor(gameDisabled);
                gameLink.SetGameState(null);
                continue;
            }
            
            // IsDownloaded returns a tuple; only the state is used here.
            var (state, _, _) = Download.IsDownloaded(gameData);
            gameLink.SetGameState(state);
            switch (state)
            {
                case State.NoNeed:
                    gameLink.gameState.sprite = noNeedImage;
                    gameLink.gameState.color = gameNoNeed;
                    gameLink.SetGameTitleColor(gameNoNeed);
                    break;
                case State.NeedUpdate:
                    gameLink.gameState.sprite = needUpdateImage;
                    gameLink.gameState.color = gameNeedUpdate;
                    gameLink.SetGameTitleColor(gameNeedUpdate);
                    break;
                case State.NeedDownload:
                    gameLink.gameState.sprite = needDownloadImage;
                    gameLink.gameState.color = gameNeedDownload;
                    gameLink.SetGameTitleColor(gameNeedDownload);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Parses the JSON, builds the category and game UI, then starts image loading. Categories and
    /// links are appended to the lists, not cleared, so each successful call adds to what is shown.
    /// </summary>
    private void OnGameDataDownloadComplete(string data)
    {
        // Read once so every new title and button starts with the current gradient setting.
        var aestheticEnabled = SettingsManager.Instance.GetSettingValue<bool>("aestheticEnabled");
        try
        {
            gameDataList = JsonUtility.FromJson<GameDataList>(data);
        }
        // Thrown when data received isn't JSON.
        catch (Exception e)
        {
            Debug.Log(e);
            SwitchToOfflineMode();

            var localData = GetLocalData();
            // Retries with the local file only when it differs from the text that just failed,
            // which stops endless recursion when the local file itself is the bad input.
            if (localData != null && localData != data)
            {
                OnGameDataDownloadComplete(localData);
                return;
            }

            LoadingScreen.Instance.Hide();
            return;
        }

        foreach (var game in gameDataList.games)
        {
            // Creates a section and a button the first time each category name is seen, so
            // sections follow the order of each category's first game.
            if (gameCategories.Contains(game.category)) continue;
            // Instantiates categories
            gameCategories.Add(game.category);
            var newCategory = Instantiate(gameCategoryPrefab, gameCategoryContainer).transform;
            newCategory.name = game.category;
            var newCategoryLink = newCategory.GetComponent<CategoryLink>();
            newCategoryLink.categoryTitle.text = game.category;
            // Gradient colours come from the matching entry in categories; a category without an
            // entry keeps the prefab's title style.
            foreach (var categoryData in gameDataList.categories)
            {
                if (categoryData.name != game.category) continue;
                newCategoryLink.categoryTitle.enableVertexGradient = aestheticEnabled;
                newCategoryLink.categoryTitle.colorGradient = Utilities.ParseVertexGradient(categoryData.colors);
                break;
            }
            gameCategoryLinksContainers.Add(newCategoryLink);
            var newCategoryButton = Instantiate(categoryButtonPrefab, categoryButtonContainer).transform;
            newCategoryButton.name = game.category;
            var buttonAnim = newCategoryButton.GetComponent<ButtonAnim>();
            // The button shows only the category's first character, e.g. "Action" gives "A".
            buttonAnim.text.text = game.category[0].ToString();
            foreach (var categoryData in gameDataList.categories)
            {
                if (categoryData.name != game.category) continue;
                buttonAnim.text.enableVertexGradient = aestheticEnabled;
                buttonAnim.text.colorGradient = Utilities.ParseVertexGradient(categoryData.colors);
                break;
            }
            // Copied to a local so each button's listener scrolls to its own section.
            var categoryContainer = newCategory.gameObject;
            buttonAnim.button.onClick.AddListener(() => GoToGameCategory(categoryContainer));
            categoryButtonAnims.Add(buttonAnim);
        }

        // Two images per game, e.g. 3 games give 6; each image callback or direct load decrements
        // it once.
        remainingImagesToProcess = gameDataList.games.Length * 2;
        totalImagesToProcess = remainingImagesToProcess;
        foreach (var game in gameDataList.games)
        {
            // Finds the section by the object name set above, which equals the category.
            var categoryContainer = gameCategoryLinksContainers.FirstOrDefault(newContainer => newContainer.name == game.category).gameContainer;
            var gameLink = Instantiate(gamePrefab, categoryContainer).GetComponent<GameLink>();
            gameLink.gameData = game;
            gameLink.SetGameTitleText(game.display_name);
            gameLink.gameDescription.text = game.description;
            // Update and download buttons are shown only when online.
            gameLink.gameUpdate.gameObject.SetActive(IsOnline);
            gameLink.gameDownload.gameObject.SetActive(IsOnline);
            
            if (game.enabled == false)
            {
                gameLink.gameState.sprite = disabledImage;
                gameLink.gameState.color = gameDisabled;
                gameLink.SetGameTitleColor(gameDisabled);
                gameLink.SetGameState(null);
            }
            else
            {
                var (state, _, _) = Download.IsDownloaded(game);
                gameLink.SetGameState(state);
                
                switch (state)
                {
                    case State.NoNeed:
                        gameLink.gameState.sprite = noNeedImage;
                        gameLink.gameState.color = gameNoNeed;
                        gameLink.SetGameTitleColor(gameNoNeed);
                        break;
                    case State.NeedUpdate:
                        gameLink.gameState.sprite = needUpdateImage;
                        gameLink.gameState.color = gameNeedUpdate;
                        gameLink.SetGameTitleColor(gameNeedUpdate);
                        break;
                    case State.NeedDownload:
                        gameLink.gameState.sprite = needDownloadImage;
                        gameLink.gameState.color = gameNeedDownload;
                        gameLink.SetGameTitleColor(gameNeedDownload);
                        break;
                }
            }
            gameLinkList.Add(gameLink);

            // Online, an image already on disk is applied at once and queued for a later
            // background check, while a missing one is downloaded and applied by its callback.
            // Offline, both paths are applied directly, whether or not the files exist.
            if (IsOnline)
            {
                var gameImagePath = Path.Combine(Application.persistentDataPath, game.name, $"{game.name}.png");
                var gameBigImagePath = Path.Combine(Application.persistentDataPath, game.name, $"{game.name} big.png");
                
                if (File.Exists(gameImagePath))
                {
                    OnGameImageDownloadComplete(gameImagePath);
                    backgroundImageQueue.Enqueue((game.name, game.name + ".png", false));
                }
                else
                {
                    Download.DownloadInstantData(game.name, game.name + ".png", OnGameImageDownloadComplete);
                }

                if (File.Exists(gameBigImagePath))
                {
                    OnGameBigImageDownloadComplete(gameBigImagePath);
                    backgroundImageQueue.Enqueue((game.name, game.name + " big.png", true));
                }
                else
                {
                    Download.DownloadInstantData(game.name, game.name + " big.png", OnGameBigImageDownloadComplete);
                }
            }
            else
            {
                OnGameImageDownloadComplete(Path.Combine(Application.persistentDataPath, game.name, $"{game.name}.png"));
                OnGameBigImageDownloadComplete(Path.Combine(Application.persistentDataPath, game.name, $"{game.name} big.png"));
            }
        }
    }
    
    private void ApplyGameImage(string filePath)
    {
        // The file name without extension is the game name, e.g. Foo.png matches the game Foo.
        var fileName = Path.GetFileNameWithoutExtension(filePath);
        var links = gameLinkList.Where(gl => gl.gameData.name == fileName);
        foreach (var link in links)
            Utilities.LoadImage(filePath, link.gameImage);
    }
    
    private void ApplyGameBigImage(string filePath)
    {
        // Drops the last space-separated word, so "My Game big.png" gives "My Game".
        var fileName = string.Join(" ", Path.GetFileNameWithoutExtension(filePath).Split(" ").SkipLast(1));
        var links = gameLinkList.Where(gl => gl.gameData.name == fileName);
        foreach (var link in links)
            link.SetBackgroundImage(filePath);
    }
    
    private void OnGameImageDownloadComplete(string filePath)
    {
        ApplyGameImage(filePath);
        OnImageProgress();
    }
    
    private void OnGameBigImageDownloadComplete(string filePath)
    {
        ApplyGameBigImage(filePath);
        OnImageProgress();
    }

    private void OnImageProgress()
    {
        // Decremented once per image, whether it was applied from disk or downloaded; the last one
        // starts FinishLoading.
        remainingImagesToProcess--;
        if (remainingImagesToProcess > 0)
            return;
        StartCoroutine(FinishLoading());
    }
    
    /// <summary>
    /// Waits for the version check before showing or hiding the update prompt, then builds the
    /// filler and hides the loading screen. Background image checks start only after that.
    /// </summary>
    private IEnumerator FinishLoading()
    {
        var isUpToDate = false;
        
        yield return StartCoroutine(Download.CheckLauncherVersion(result => { isUpToDate = result; }));
        updateCategory.SetActive(!isUpToDate);
        updateButton.gameObject.SetActive(!isUpToDate);
        currentVersionText.text = $"Version actuelle: {Application.version}";

        CreateEmptyFiller();

        LoadingScreen.Instance.Hide();
        
        if (backgroundImageQueue.Count > 0)
            StartCoroutine(ProcessBackgroundImageQueue()); // Lancer la coroutine pour traiter les images dans le fond
    }

    // Coroutine pour traiter la file des images à télécharger en arrière-plan
    private IEnumerator ProcessBackgroundImageQueue()
    {
        // Images are handled one at a time, each waiting for its coroutine plus one extra frame.
        while (backgroundImageQueue.Count > 0)
        {
            var (gameName, fileName, isBigImage) = backgroundImageQueue.Dequeue();
            // The cast gives the conditional a delegate type; it picks the applier for the image
            // kind.
            var action = isBigImage ? (Action<string>)ApplyGameBigImage : ApplyGameImage;

            yield return StartCoroutine(Download.BackgroundUpdateImage(gameName, fileName, action));
            
            yield return null;
        }
    }
    
    /// <summary>
    /// Adds a spacer after the last category, sized so that section can scroll to the top. Its
    /// height is the viewport height minus the last section's height minus the layout spacing, e.g.
    /// 800 - 300 - 20 = 480.
    /// </summary>
    private void CreateEmptyFiller()
    {
        // Forcer Unity à recalculer la réforme des éléments de l'interface utilisateur immédiatement.
        Canvas.ForceUpdateCanvases();
        
        var category = Instantiate(emptyFillerPrefab, gameCategoryContainer).transform;
        var emptyFiller = category.GetComponentInChildren<Image>();
        var emptyRectTransform = emptyFiller.GetComponent<RectTransform>();

        var scrollRectHeight = scrollRect.GetComponent<RectTransform>().rect.height;
        var lastElementHeight = gameCategoryLinksContainers[^1].GetComponent<RectTransform>().rect.height;
        var verticalLayoutSpacing = gameCategoryContainer.GetComponent<VerticalLayoutGroup>().spacing;
        
        var newHeight = scrollRectHeight - lastElementHeight - verticalLayoutSpacing;
        
        // Mise à jour de la hauteur de l'élément vide
        emptyRectTransform.sizeDelta = new Vector2(emptyRectTransform.sizeDelta.x, newHeight);
    }
    
    private void GoToGameCategory(GameObject categoryContainer)
    {
        // Ignored while a scroll is running, so repeated clicks don't start overlapping
        // animations.
        if (isScrolling)
            return;
        
        // Forcer Unity à recalculer la réforme des éléments de l'interface utilisateur immédiatement.
        Canvas.ForceUpdateCanvases();

        var contentRect = scrollRect.content;
        // If the section's pivot is centred, the target is its top edge less a 15 unit margin,
        // e.g. localPosition.y -400 and height 200 give 400 - 100 - 15 = 285.
        var targetRect = categoryContainer.GetComponent<RectTransform>();

        // Calculer la position Y cible
        var targetPositionY = -targetRect.localPosition.y - targetRect.rect.height / 2 - 15f;

        // Démarrer la transition
        StartCoroutine(SmoothScrollToPosition(contentRect, targetPositionY));
    }

    /// <summary>
    /// Eases the content's y position from its current value to the target over scrollDuration, 0.5
    /// s, following scrollEasingCurve.
    /// </summary>
    private IEnumerator SmoothScrollToPosition(RectTransform contentRect, float targetPositionY)
    {
        isScrolling = true;
        var elapsedTime = 0f;
        var startY = contentRect.anchoredPosition.y;

        while (elapsedTime < scrollDuration)
        {
            elapsedTime += Time.deltaTime;
            // t can exceed 1 on the last frame, so the exact target is set again after the loop.
            var t = elapsedTime / scrollDuration;

            // Évaluer la position lissée en fonction de la courbe d'animation
            var smoothValue = scrollEasingCurve.Evaluate(t);
            var newPositionY = Mathf.Lerp(startY, targetPositionY, smoothValue);

            // Appliquer la nouvelle position avec lissage
            contentRect.anchoredPosition =
                new Vector2(contentRect.anchoredPosition.x, newPositionY);
            yield return null;
        }

        // Assurez-vous que la position finale est précise
        contentRect.anchoredPosition = new Vector2(contentRect.anchoredPosition.x, targetPositionY);
        isScrolling = false;
    }

    public void SwitchDownloadDropdown()
    {
        // The field mirrors the Animator bool so each toggle knows the current state.
        isDownloadDropdownOpen = !isDownloadDropdownOpen;
        downloadDropdownAnim.SetBool(IsOpen, isDownloadDropdownOpen);
    }
    
    public void SetDownloadDropdown(bool value)
    {
        isDownloadDropdownOpen = value;
        downloadDropdownAnim.SetBool(IsOpen, isDownloadDropdownOpen);
    }
    
    /// <summary>
    /// Loads the big image from disk and sizes it so it covers the area. The axis with the smaller
    /// sprite-to-area ratio is matched and the other overflows, e.g. a 1920x1080 sprite in 1000x500
    /// gives ratios 1.92 and 2.16, so the size becomes 1000x562.5.
    /// </summary>
    public void SetGamePage(GameData gameData)
    {
        var spritePath = Path.Combine(Application.persistentDataPath, gameData.name, $"{gameData.name} big.png");
        var sprite = Utilities.GetSprite(spritePath);

        gamePageImage.sprite = sprite;

        // Obtenir les dimensions des parents
        var parentSize = gamePageImage.GetComponent<RectTransform>().rect.size;

        // Calculer les ratios pour ajuster les dimensions
        var widthRatio = sprite.rect.width / parentSize.x;
        var heightRatio = sprite.rect.height / parentSize.y;

        // Comparer les ratios pour déterminer comment ajuster
        if (widthRatio <= heightRatio)
        {
            // Ajuster la largeur en premier
            var newWidthScalingFactor = parentSize.x / sprite.rect.width;
            var newHeight = sprite.rect.height * newWidthScalingFactor;
            gamePageImage.rectTransform.sizeDelta = new Vector2(parentSize.x, newHeight);
        }
        else
        {
            // Ajuster la hauteur en premier
            var newHeightScalingFactor = parentSize.y / sprite.rect.height;
            var newWidth = sprite.rect.width * newHeightScalingFactor;
            gamePageImage.rectTransform.sizeDelta = new Vector2(newWidth, parentSize.y);
        }

        gamePageImage.rectTransform.anchoredPosition = Vector2.zero;
    }

    private void OnAestheticEnabledChanged(object value)
    {
        // The value arrives as object and is cast to bool, then applied to every title and button
        // made so far.
        foreach (var buttonAnim in categoryButtonAnims)
            buttonAnim.text.enableVertexGradient = (bool)value;
        foreach (var categoryLink in gameCategoryLinksContainers)
            categoryLink.categoryTitle.enableVertexGradient = (bool)value;
    }
    
    public static void Quit()
    {
        Utilities.Quit();
    }
}
