/*
 * Drives one game card. It shows the title and images, picks which action buttons are visible from
 * the game's State, its download status and online status, and passes each action to Download,
 * DaemonManager, Utilities or GameManager. Installed files are found at
 * persistentDataPath/name/"name version", with the version in lower case. The background image is
 * sized to cover the card and is sized again when the card is re-enabled.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class GameLink : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private static readonly int IsOver = Animator.StringToHash("isOver");
    [Space(10)]
    public TMP_Text[] gameTitles;
    public TMP_Text gameDescription;
    [Space(10)]
    public Image gameImage;
    public Image gameBigImage;
    public Image gameState;
    [Space(10)]
    public Button gamePlay;
    public Button gameDelete;
    public Button gameFolder;
    public Button gameDownload;
    public Button gameUpdate;
    public Button gameDownloading;
    [HideInInspector]
    public GameData gameData;
    
    private Animator anim;

    private void Start()
    {
        anim = GetComponent<Animator>();
    }

    public void SetGameTitleText(string title)
    {
        foreach (TMP_Text gameTitle in gameTitles)
            gameTitle.text = title;
    }
    
    public void SetGameTitleColor(Color color)
    {
        foreach (TMP_Text gameTitle in gameTitles)
            gameTitle.color = color;
    }
    
    public void SetGameState(State? state)
    {
        var isDownloading = Download.IsDownloading(gameData);
        // Play is also shown when an update is needed but the launcher is offline, so the
        // installed version stays playable. In that case Play, Delete and Folder show and Update
        // is hidden. With a null state every button is hidden except the downloading one, which
        // follows isDownloading alone.
        gamePlay.gameObject.SetActive((state is State.NoNeed && !isDownloading) || (state is State.NeedUpdate && !isDownloading && !GameManager.IsOnline));
        gameDelete.gameObject.SetActive(((state is State.NeedUpdate or State.NoNeed) && !isDownloading) || (state is State.NeedUpdate && !isDownloading && !GameManager.IsOnline));
        gameFolder.gameObject.SetActive(((state is State.NeedUpdate or State.NoNeed) && !isDownloading) || (state is State.NeedUpdate && !isDownloading && !GameManager.IsOnline));
        gameDownload.gameObject.SetActive((state is State.NeedDownload && !isDownloading && GameManager.IsOnline));
        gameUpdate.gameObject.SetActive((state is State.NeedUpdate && !isDownloading && GameManager.IsOnline));
        gameDownloading.gameObject.SetActive(isDownloading);
    }

    public void SetBackgroundImage(string filePath)
    {
        var newSprite = Utilities.GetSprite(filePath);
        gameBigImage.sprite = newSprite;
        UpdateBackgroundImage(newSprite);
    }

    /// <summary>
    /// Scales along the axis with the smaller ratio so the image covers the card and overflows on
    /// the other axis. For a 400x200 card and an 800x600 sprite, the ratios are 2 and 3, so the
    /// width is fitted: the scale is 0.5 and the size becomes 400x300.
    /// </summary>
    private void UpdateBackgroundImage(Sprite sprite)
    {
        var rt = GetComponent<RectTransform>();
        Vector2 containerSize = rt.rect.size;
        
        var widthRatio = sprite.rect.width / containerSize.x;
        var heightRatio = sprite.rect.height / containerSize.y;
            
        if (widthRatio <= heightRatio)
        {
            var scaleFactor = containerSize.x / sprite.rect.width;
            var newHeight = sprite.rect.height * scaleFactor;

            gameBigImage.rectTransform.sizeDelta = new Vector2(containerSize.x, newHeight);
        }
        else
        {
            var scaleFactor = containerSize.y / sprite.rect.height;
            var newWidth = sprite.rect.width * scaleFactor;

            gameBigImage.rectTransform.sizeDelta = new Vector2(newWidth, containerSize.y);
        }
        
        gameBigImage.rectTransform.anchoredPosition = Vector2.zero;
    }

    public void PlayGame()
    {
        // For name "Foo" and version "V1.2", the path is persistentDataPath/Foo/Foo v1.2, with
        // each exe_path segment added after it.
        var fullPath = Path.Combine(Application.persistentDataPath, gameData.name, gameData.name + " " + gameData.version.ToLower());
        foreach (var path in gameData.exe_path)
            fullPath = Path.Combine(fullPath, path);
        if (!Utilities.StartProcessAsAdmin(fullPath, "")) return;
        // If the process did not start, the launcher does nothing more. Otherwise a setting of 0
        // quits it and any other value minimizes it.
        if (SettingsManager.Instance.GetSettingValue<int>("afterGameStart") == 0)
            Application.Quit();
        else
            Utilities.MinimizeWindow();
    }

    public void UpdateGame()
    {
        // A running daemon is stopped before its install folder is deleted. The download callback
        // then adds it to startup again and starts it.
        if (gameData.is_daemon)
            DaemonManager.KillDaemon(gameData);
        Download.DeleteGame(gameData.name + " " + gameData.version.ToLower());
        Download.DownloadGame(gameData.name, gameData.name + " " + gameData.version.ToLower() + ".zip", gameData, _ =>
        {
            if (!gameData.is_daemon) return;
            DaemonManager.AddToStartup(gameData);
            DaemonManager.StartDaemon(gameData);
        });
        // The state is set at once. Whether the downloading button shows depends on what
        // Download.IsDownloading reports at that moment.
        SetGameState(State.NoNeed);
    }

    public void DownloadGame()
    {
        Download.DownloadGame(gameData.name, gameData.name + " " + gameData.version.ToLower() + ".zip", gameData, _ =>
        {
            if (!gameData.is_daemon) return;
            DaemonManager.AddToStartup(gameData);
            DaemonManager.StartDaemon(gameData);
        });
        SetGameState(State.NoNeed);
    }

    public void DeleteGame()
    {
        if (gameData.is_daemon)
        {
            DaemonManager.KillDaemon(gameData);
            DaemonManager.RemoveFromStartup(gameData);
        }
        Download.DeleteGame(gameData.name + " " + gameData.version.ToLower());

        SetGameState(State.NeedDownload);
    }

    public void OpenGameFolder()
    {
        Utilities.OpenFolder(gameData.name + " " + gameData.version.ToLower());
    }

    public void OpenGamePage()
    {
        GameManager.Instance.SetGamePage(gameData);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        anim.SetBool(IsOver, true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        anim.SetBool(IsOver, false);
    }

    private void OnEnable()
    {
        if (!gameBigImage.sprite) return;
        // Forces the layout first so the card's rect size is current before the background is
        // sized again.
        Canvas.ForceUpdateCanvases();
        UpdateBackgroundImage(gameBigImage.sprite);
    }
}
