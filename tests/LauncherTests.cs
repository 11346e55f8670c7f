// Un test par tâche du launcher, à travers les scènes de example/ et le serveur de remplacement.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Harness;

public class LauncherTests : IDisposable
{
    public LauncherTests() => Fresh();

    public void Dispose()
    {
        foreach (var daemon in Daemons())
            daemon.Kill();
        Assert.DoesNotContain(Logs, log => log.type == LogType.Exception);
    }

    [Fact]
    public void OnlineStartShowsEachGameStateAndTheUpdateEntryWhenOutdated()
    {
        Install("Astra", "1.0", "astra", Played);
        Install("Sentinel", "0.9", "bin/sentinel", Daemon);
        File.WriteAllText(Local("Astra", "Astra.png"), "ancienne");
        Start();
        var gm = GameManager.Instance;
        Assert.True(GameManager.IsOnline);
        Assert.Same(gm.noNeedImage, Tile("Astra").gameState.sprite);
        Assert.True(Tile("Astra").gamePlay.gameObject.activeSelf);
        Assert.Same(gm.needUpdateImage, Tile("Sentinel").gameState.sprite);
        Assert.True(Tile("Sentinel").gameUpdate.gameObject.activeSelf);
        Assert.Same(gm.disabledImage, Tile("Relic").gameState.sprite);
        Assert.Equal("Astra.png", Tile("Astra").gameImage.sprite.name);
        Assert.True(File.Exists(Local("Relic", "Relic big.png")));
        Assert.True(File.Exists(Local("darklauncher", "games_data.json")));
        var button = gm.categoryButtonContainer.GetChild(0).GetComponent<ButtonAnim>();
        Assert.Equal("A", button.text.text);
        Assert.True(button.text.enableVertexGradient);
        Assert.Equal((1f, 1f, 1f), (button.text.colorGradient.bottomLeft.r, button.text.colorGradient.topLeft.g, button.text.colorGradient.topRight.b));
        Assert.Equal("Version actuelle: 1.0.0", gm.currentVersionText.text);
        Assert.False(gm.updateCategory.activeSelf);
        RunUntil(() => File.ReadAllBytes(Local("Astra", "Astra.png")).SequenceEqual(File.ReadAllBytes(Path.Combine(Data, "Astra", "Astra.png"))));

        Write("darklauncher/version.txt", "1.1.0");
        Start();
        Assert.True(GameManager.Instance.updateCategory.activeSelf);
        Assert.True(GameManager.Instance.updateButton.gameObject.activeSelf);
    }

    [Fact]
    public void OfflineStartAndAListThatIsNotJsonUseTheKeptCopy()
    {
        Start();
        Server.StopAsync().Wait();
        try
        {
            Start();
        }
        finally
        {
            StartServer();
        }
        var gm = GameManager.Instance;
        Assert.True(gm.offlineIndicator.activeSelf);
        Assert.False(gm.downloadButton.gameObject.activeSelf);
        Assert.All(gm.profileHeaders, header => Assert.False(header.button.interactable));
        Assert.Equal("Astra", Tile("Astra").gameTitles[0].text);
        Assert.False(Tile("Astra").gameDownload.gameObject.activeSelf);

        Write("darklauncher/games_data.json", "<html>panne</html>");
        Start();
        Assert.NotNull(Tile("Sentinel"));
        Assert.True(GameManager.Instance.offlineIndicator.activeSelf);
        Assert.Contains("Sentinel", File.ReadAllText(Local("darklauncher", "games_data.json")));
    }

    [Fact]
    public void DownloadFromATileExtractsStartsTheDaemonAndRefreshesTheTile()
    {
        Start();
        var gm = GameManager.Instance;
        var sentinel = Tile("Sentinel");
        Click(sentinel.gameDownload);
        Assert.True(sentinel.gameDownloading.gameObject.activeSelf);
        Assert.True(gm.downloadDropdownAnim.GetBool("isOpen"));
        RunUntil(() => sentinel.gamePlay.gameObject.activeSelf);
        Assert.True(File.Exists(Local("Sentinel", "Sentinel 1.0", "bin", "sentinel")));
        Assert.False(File.Exists(Local("Sentinel", "Sentinel 1.0.zip")));
        Assert.NotEmpty(Daemons());
        var link = gm.downloadDataContainer.GetChild(0).GetComponent<DownloadDataLink>();
        Assert.Equal(("100", "100"), (link.downloadText.text, link.extractText.text));
        Assert.Equal(100, gm.targetValue);
        Assert.False(gm.downloadDropdownAnim.GetBool("isOpen"));
    }

    [Fact]
    public void UpdateStopsTheDaemonAndReplacesTheOldInstall()
    {
        using var old = Process.Start(Install("Sentinel", "0.9", "bin/sentinel", Daemon));
        Start();
        Click(Tile("Sentinel").gameUpdate);
        Assert.True(old.HasExited);
        Assert.False(Directory.Exists(Local("Sentinel", "Sentinel 0.9")));
        RunUntil(() => Tile("Sentinel").gamePlay.gameObject.activeSelf);
        Assert.True(File.Exists(Local("Sentinel", "Sentinel 1.0", "bin", "sentinel")));
    }

    [Fact]
    public void DeleteRemovesTheInstallAndStopsTheDaemon()
    {
        using var daemon = Process.Start(Install("Sentinel", "1.0", "bin/sentinel", Daemon));
        Start();
        Click(Tile("Sentinel").gameDelete);
        Assert.True(daemon.HasExited);
        Assert.False(Directory.Exists(Local("Sentinel", "Sentinel 1.0")));
        Assert.True(File.Exists(Local("Sentinel", "Sentinel.png")));
        Assert.True(Tile("Sentinel").gameDownload.gameObject.activeSelf);
    }

    [Fact]
    public void PlayStartsTheGameThenQuits()
    {
        Install("Astra", "1.0", "astra", Played);
        Start();
        Click(Tile("Astra").gamePlay);
        Assert.True(Engine.Quitting);
        RunUntil(() => File.Exists(Local("Astra", "Astra 1.0", "played.txt")));
    }

    [Fact]
    public void TileOpensTheGamePageAndTheFolder()
    {
        Install("Astra", "1.0", "astra", Played);
        Start();
        Click(Tile("Astra"));
        var page = GameManager.Instance.gamePageImage;
        Assert.Equal("Astra big.png", page.sprite.name);
        Assert.Equal(1200, page.rectTransform.sizeDelta.x);
        Click(Tile("Astra").gameFolder);
    }

    [Fact]
    public void CategoryButtonScrollsToItsSection()
    {
        Start();
        var gm = GameManager.Instance;
        Click(gm.categoryButtonContainer.GetChild(1).GetComponent<Button>());
        RunUntil(() => gm.scrollRect.content.anchoredPosition.y == -240);
    }

    [Fact]
    public void LauncherUpdateDownloadsTheUpdateProgramAndTriesToStartIt()
    {
        Write("darklauncher/version.txt", "1.1.0");
        Start();
        var gm = GameManager.Instance;
        Click(gm.updateButton);
        RunUntil(() => gm.scrollRect.content.anchoredPosition.y == -65);
        Click(gm.updateCategory.GetComponentInChildren<Button>());
        Assert.False(gm.updateCategory.activeSelf);
        RunUntil(() => Logged("Impossible de démarrer"));
        Assert.True(File.Exists(Local("darklauncher", "Update DarkLauncher.exe")));
        Assert.False(Engine.Quitting);
    }

    private static ErrorManager FailDownload()
    {
        Start();
        File.Delete(Path.Combine(Data, "Astra", "Astra 1.0.zip"));
        Click(Tile("Astra").gameDownload);
        RunUntil(() => ErrorManager.Instance && ErrorManager.Instance.debugErrorText.text != "");
        return ErrorManager.Instance;
    }

    [Fact]
    public void FailedDownloadReachesTheWebhookAndTheErrorScreen()
    {
        var error = FailDownload();
        Assert.True(Logged("Message envoyé à Discord avec succès !"));
        Assert.Contains("HTTP/1.1 404 Not Found", error.titleErrorText.text);
        Assert.Contains("DownloadGame()", error.debugErrorText.text);
    }

    [Fact]
    public void ErrorScreenFollowsThePingUpdatesTheLauncherAndRestarts()
    {
        var error = FailDownload();
        Server.StopAsync().Wait();
        try
        {
            RunUntil(() => !error.updateButton.button.interactable);
        }
        finally
        {
            StartServer();
        }
        RunUntil(() => error.updateButton.button.interactable);
        Click(error.updateButton.button);
        RunUntil(() => File.Exists(Local("darklauncher", "Update DarkLauncher.exe")));
        Assert.True(Engine.Click(Engine.Find("Redémarrer")));
        RunUntil(() => GameManager.Instance && Tile("Astra"));
    }

    private static string Launch(string command, params (string waitFor, string input)[] steps)
    {
        var info = new ProcessStartInfo("dotnet", new[] { typeof(Scenes).Assembly.Location, command }) { RedirectStandardInput = true, RedirectStandardOutput = true };
        info.Environment["HOME"] = Home;
        using var launcher = Process.Start(info);
        var output = new StringBuilder();
        launcher.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        launcher.BeginOutputReadLine();
        string Output() { lock (output) return output.ToString(); }
        foreach (var (waitFor, input) in steps)
        {
            var watch = Stopwatch.StartNew();
            while (!Output().Contains(waitFor) && watch.Elapsed.TotalSeconds < 30)
            {
                launcher.StandardInput.WriteLine("screen");
                Thread.Sleep(300);
            }
            launcher.StandardInput.WriteLine(input);
        }
        launcher.StandardInput.WriteLine("quit");
        Assert.True(launcher.WaitForExit(10000));
        launcher.WaitForExit();
        return Output();
    }

    [Fact]
    public void CommandLineStartShowsThePopupThatDownloadsTheGame()
    {
        Launch("darklauncher://start/Astra", ("Fenêtre", "click Confirmer"), ("Téléchargement terminé", "screen"));
        Assert.True(File.Exists(Local("Astra", "Astra 1.0", "astra")));
    }

    [Fact]
    public void CommandLineThatIsNotOursOrNamesNoGameIsIgnored()
    {
        Assert.Contains("Commande invalide : http://ailleurs", Launch("http://ailleurs", ("Version actuelle", "screen")));
        var output = Launch("darklauncher://start/Inconnu", ("Version actuelle", "screen"));
        Assert.Contains("Aucun jeu trouvé pour la popup : Inconnu", output);
        Assert.DoesNotContain("Fenêtre", output);
    }

    [Fact]
    public void F3ShowsAndHidesTheLog()
    {
        Start();
        Engine.Press(KeyCode.F3);
        Engine.Frame();
        Assert.Contains("[Log] : Mode Build normal détecté.", Engine.Screen());
        Engine.Press(KeyCode.F3);
        Engine.Frame();
        Assert.DoesNotContain("[Log] : ", Engine.Screen());
    }

    [Fact]
    public void SettingsChangeTheGridTheGradientsAndTheAfterStartAndAreKept()
    {
        Install("Astra", "1.0", "astra", Played);
        Start();
        var grid = Tile("Astra").transform.parent.gameObject;
        Assert.Equal((1200 - 20) / 3f, grid.GetComponent<GridLayoutGroup>().cellSize.x, 3);
        SettingsManager.Instance.SetSettingValue("gamesDisplay", 1);
        SettingsManager.Instance.SetSettingValue("highResolutionEnabled", true);
        SettingsManager.Instance.SetSettingValue("aestheticEnabled", false);
        SettingsManager.Instance.SetSettingValue("afterGameStart", 1);
        grid.SetActive(false);
        grid.SetActive(true);
        Assert.Equal((1200 - 70) / 8f, grid.GetComponent<GridLayoutGroup>().cellSize.x, 3);
        Assert.False(GameManager.Instance.categoryButtonContainer.GetChild(0).GetComponent<ButtonAnim>().text.enableVertexGradient);
        Click(Tile("Astra").gamePlay);
        Assert.False(Engine.Quitting);

        Start();
        Assert.Equal((1200 - 70) / 8f, Tile("Astra").transform.parent.GetComponent<GridLayoutGroup>().cellSize.x, 3);
        Assert.False(Tile("Astra").transform.parent.parent.GetComponent<CategoryLink>().categoryTitle.enableVertexGradient);
    }

    private static string NewName() => "joueur" + Guid.NewGuid().ToString("N")[..8];

    [Fact]
    public async Task AccountsRegisterCheckLoginLinkListAndForget()
    {
        var name = NewName();
        Assert.True(await DarkLauncherAccounts.PingAsync());
        Assert.False(await DarkLauncherAccounts.CheckAsync(name));
        Assert.True((await DarkLauncherAccounts.RegisterAsync(name, "secret")).Status);
        Assert.True(await DarkLauncherAccounts.CheckAsync(name));
        Assert.Equal(name, await DarkLauncherAccounts.LoginAsync(name, "secret"));
        Assert.Equal(name, await DarkLauncherAccounts.TryAutoLoginAsync());
        Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode(Path.Combine(Home, ".local", "share", "ZendeRen", "DarkLauncher", "credentials.json")));
        Assert.True((await DarkLauncherAccounts.LinkDiscordAsync(name, "secret", "42")).Status);
        Assert.Contains(await DarkLauncherAccounts.GetAllAsync("cle-admin"), account => account.Username == name && account.DiscordId == "42");
        Assert.Null(await DarkLauncherAccounts.GetAllAsync("mauvaise"));
        DarkLauncherAccounts.ClearCredentials();
        Assert.Null(DarkLauncherAccounts.GetCredentials());
    }

    [Fact]
    public async Task FriendsAddListAndRemoveAfterAutoLogin()
    {
        var friend = NewName();
        var me = NewName();
        await DarkLauncherAccounts.RegisterAsync(friend, "a");
        await DarkLauncherAccounts.RegisterAsync(me, "b");
        Start();
        RunUntil(() => AccountManager.ClientUsername == me);
        Assert.True((await AccountManager.AddFriendAsync(friend)).Item1);
        Assert.Equal(new[] { friend }, await AccountManager.GetFriendsAsync());
        Assert.True((await AccountManager.RemoveFriendAsync(friend)).Item1);
        Assert.Empty(await AccountManager.GetFriendsAsync());
    }

    [Fact]
    public async Task AccountAndFriendCallsRefuseWhatTheServerRefuses()
    {
        var name = NewName();
        await DarkLauncherAccounts.RegisterAsync(name, "secret");
        Assert.False((await DarkLauncherAccounts.RegisterAsync(name, "autre")).Status);
        Assert.Null(await DarkLauncherAccounts.LoginAsync(name, "faux"));
        Assert.False((await DarkLauncherAccounts.LinkDiscordAsync(name, "faux", "42")).Status);
        Assert.False((await AccountManager.AddFriendAsync(NewName())).Item1);
        Assert.False((await AccountManager.AddFriendAsync(name)).Item1);
        Assert.False((await AccountManager.RemoveFriendAsync(NewName())).Item1);
    }

    [Fact]
    public void HoverDisabledLooksAndLoadingScreen()
    {
        Start();
        var tile = Tile("Astra");
        Assert.True(Engine.Hover(tile.gameObject, true));
        Assert.True(tile.GetComponent<Animator>().GetBool("isOver"));
        Engine.Hover(tile.gameObject, false);
        Assert.False(tile.GetComponent<Animator>().GetBool("isOver"));
        var header = GameManager.Instance.profileHeaders[0];
        Engine.Hover(header.gameObject, true);
        RunUntil(() => header.text.fontSize > 35.5f && header.image.rectTransform.localScale.x > 1.09f);
        Engine.Hover(header.gameObject, false);
        header.SetInteraction(false);
        RunUntil(() => header.text.fontSize < 30.5f && header.text.color.a < 0.15f);
        Assert.False(header.button.interactable);
        LoadingScreen.Instance.Show(true);
        Assert.True(LoadingScreen.Instance.GetComponent<Image>().enabled);
        LoadingScreen.Instance.Hide(true);
        Assert.False(LoadingScreen.Instance.GetComponent<Image>().enabled);
    }
}
