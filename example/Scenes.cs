// La part de l'hôte : les scènes « MainMenu » et « Error » telles que l'éditeur Unity les aurait enregistrées
// (champs sérialisés, préfabriqués, boutons câblés), construites avec les vraies classes du projet.
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.U2D;
using UnityEngine.UI;

/// <summary>
/// Builds the two scenes in code: each builder creates the objects, adds the project's components
/// and fills their serialized fields directly, and the small helpers at the end size every object
/// through its RectTransform and add labels, buttons and sliders.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Program calls this before LoadScene("MainMenu"), so the names registered here must match the
    /// ones it loads; Download.CheckLauncherVersion compares this version exactly with the trimmed
    /// version.txt, so "1.0" or "v1.0.0" on the server would count as a different launcher.
    /// </summary>
    public static void Register()
    {
        // Réglage du lecteur (le version.txt du serveur d'exemple dit 1.0.0)
        Application.version = "1.0.0";
        Engine.RegisterScene("MainMenu", BuildMainMenu);
        Engine.RegisterScene("Error", BuildError);
    }

    static void BuildMainMenu()
    {
        // SettingsManager and LoginManager set their static Instance in Awake, and Download
        // reaches GameManager through GameManager.Instance, so this root is where those look-ups
        // land.
        var root = Make("Lanceur", null, 1920, 1080);
        var gm = root.AddComponent<GameManager>();
        root.AddComponent<SettingsManager>();
        root.AddComponent<LoginManager>();
        root.AddComponent<ConsoleToGUI>();
        var t = root.transform;
        // ErrorData is built with no parent, so it sits beside the root instead of under it.
        Make("ErrorData").AddComponent<ErrorData>();

        var bar = Make("Barre", t, 1920, 60).transform;
        // Both headers are ButtonAnim buttons with no click listener.
        gm.profileHeaders = new[] { Anim("Profil", bar), Anim("Amis", bar) };
        gm.currentVersionText = Text("Version", bar);
        gm.offlineIndicator = Text("Hors ligne", bar, "Hors ligne").gameObject;
        gm.offlineIndicator.SetActive(false);
        Btn("Quitter", bar, GameManager.Quit);

        var nav = Make("Navigation", t, 80, 800).transform;
        // No listener is wired to this button, and it starts hidden like the update category
        // below.
        gm.updateButton = Btn("Mise à jour", nav, null);
        gm.updateButton.gameObject.SetActive(false);
        gm.categoryButtonContainer = Make("Catégories", nav, 80, 700).transform;

        // The "Contenu" object is both the ScrollRect content and gameCategoryContainer, and its
        // VerticalLayoutGroup stacks children 10 units apart.
        gm.scrollRect = Add<ScrollRect>("Défilement", t, 1200, 800);
        var content = Make("Contenu", gm.scrollRect.transform, 1200, 800);
        content.AddComponent<VerticalLayoutGroup>().spacing = 10;
        gm.scrollRect.content = (RectTransform)content.transform;
        gm.gameCategoryContainer = content.transform;
        // The update banner is created before any category, so it is the first child of the
        // content.
        gm.updateCategory = Make("Nouvelle version", content.transform, 1200, 100);
        Text("Titre", gm.updateCategory.transform, "Une nouvelle version du lanceur est disponible");
        Btn("Installer la mise à jour", gm.updateCategory.transform, gm.UpdateLauncher);
        gm.updateCategory.SetActive(false);
        gm.gamePageImage = Add<Image>("Page du jeu", t, 1200, 675);

        // Downloads returns the row prefab, the row list, the toggle button, the total slider and
        // the panel's Animator, in that order.
        var (entry, list, button, sum, anim) = Downloads(t, gm.SwitchDownloadDropdown);
        // Download.IDownloadGame waits this many seconds between progress readings; 0 would make
        // it read every frame.
        gm.downloadProgressUpdateRate = 0.1f;
        gm.downloadDataPrefab = entry;
        gm.downloadDataContainer = list;
        gm.downloadButton = button;
        gm.downloadSumSlider = sum;
        gm.lerpSpeed = 5;
        gm.downloadDropdownAnim = anim;
        // The speed graph is a child of the dropdown panel, the object that carries the dropdown
        // Animator.
        var graph = Add<DownloadSpeedGraph>("Débit", anim.transform, 400, 100);
        graph.spriteShapeController = Add<SpriteShapeController>("Courbe", graph.transform, 400, 100);
        graph.downloadSpeedMax = Text("Débit max", graph.transform);
        graph.size = new Vector2(2, 1);
        graph.pointsCount = 100;
        gm.downloadSpeedGraph = graph;

        gm.gameNoNeed = new Color(0.3f, 0.9f, 0.4f);
        gm.gameNeedUpdate = new Color(1, 0.6f, 0.1f);
        gm.gameNeedDownload = new Color(0.3f, 0.6f, 1);
        gm.gameDisabled = new Color(0.5f, 0.5f, 0.5f);
        // Blank gives each state a distinct named 1x1 sprite rather than artwork.
        gm.noNeedImage = Blank("Installé");
        gm.needUpdateImage = Blank("À mettre à jour");
        gm.needDownloadImage = Blank("À télécharger");
        gm.disabledImage = Blank("Désactivé");

        // The category, tile, category-button and filler objects are built with no parent and
        // passed to Engine.Prefab before being stored in the gm fields as templates.
        var category = Make("Catégorie", null, 1200, 450);
        var link = category.AddComponent<CategoryLink>();
        link.categoryTitle = Text("Titre", category.transform);
        var grid = Make("Jeux", category.transform, 1200, 400);
        // Cells are 380 by 220, the size Tile gives a tile's root, with 10 units between cells set
        // on the GridLayoutUpdater.
        grid.AddComponent<GridLayoutGroup>().cellSize = new Vector2(380, 220);
        grid.AddComponent<GridLayoutUpdater>().spaceBetweenCells = new Vector2(10, 10);
        link.gameContainer = grid.transform;
        gm.gameCategoryPrefab = Engine.Prefab(category);
        gm.gamePrefab = Engine.Prefab(Tile());
        gm.categoryButtonPrefab = Engine.Prefab(Anim("Catégorie", null).gameObject);
        var filler = Make("Vide", null, 1200, 0);
        Add<Image>("Image", filler.transform, 1200, 0);
        gm.emptyFillerPrefab = Engine.Prefab(filler);

        // The popup panel starts hidden; PopupManager.ShowNextPopup activates it only when a
        // queued name resolves to a game, and both buttons end by calling ShowNextPopup.
        var popups = Add<PopupManager>("Popup", t, 600, 300);
        popups.popupPanel = Make("Fenêtre", popups.transform, 600, 300);
        var panel = popups.popupPanel.transform;
        popups.popupTitle = Text("Titre", panel);
        Btn("Confirmer", panel, popups.Confirm);
        Btn("Fermer", panel, popups.Close);
        popups.popupPanel.SetActive(false);
        // CommandLineHandler and this scene's loading screen share the one PopupManager; the Error
        // scene's loading screen gets none.
        root.AddComponent<CommandLineHandler>().popupManager = popups;
        Loading(t).popupManager = popups;
    }

    static void BuildError()
    {
        // ErrorManager gets the same download UI as GameManager, wired to its own
        // SwitchDownloadDropdown, plus update and restart buttons.
        var root = Make("Erreur", null, 1920, 1080);
        var em = root.AddComponent<ErrorManager>();
        var t = root.transform;
        em.titleErrorText = Text("Titre", t, "Une erreur est survenue : ");
        em.debugErrorText = Text("Détails", t);
        // Here updateButton is a ButtonAnim, while GameManager's is a plain Button.
        em.updateButton = Anim("Mettre à jour", t, em.UpdateLauncher);
        Btn("Redémarrer", t, em.RestartLauncher);
        var (entry, list, button, sum, anim) = Downloads(t, em.SwitchDownloadDropdown);
        em.downloadProgressUpdateRate = 0.1f;
        em.downloadDataPrefab = entry;
        em.downloadDataContainer = list;
        em.downloadButton = button;
        em.downloadSumSlider = sum;
        em.lerpSpeed = 5;
        em.downloadDropdownAnim = anim;
        Loading(t);
    }

    // Tuile d'un jeu : chaque bouton appelle la tuile copiée, un clic sur la tuile ouvre sa page.
    static GameObject Tile()
    {
        var go = Make("Jeu", null, 380, 220);
        var game = go.AddComponent<GameLink>();
        go.AddComponent<Animator>();
        go.AddComponent<Button>().onClick.AddPersistentListener(game.OpenGamePage);
        var t = go.transform;
        game.gameBigImage = Add<Image>("Fond", t, 380, 220);
        game.gameImage = Add<Image>("Image", t, 120, 120);
        game.gameTitles = new[] { Text("Titre", t), Text("Titre survolé", t) };
        game.gameDescription = Text("Description", t);
        game.gameState = Add<Image>("État", t, 24, 24);
        game.gamePlay = Btn("Jouer", t, game.PlayGame);
        game.gameDelete = Btn("Supprimer", t, game.DeleteGame);
        game.gameFolder = Btn("Dossier", t, game.OpenGameFolder);
        game.gameDownload = Btn("Télécharger", t, game.DownloadGame);
        game.gameUpdate = Btn("Mettre à jour", t, game.UpdateGame);
        // This button has no listener, so clicking it does nothing.
        game.gameDownloading = Btn("Téléchargement…", t, null);
        return go;
    }

    // Bouton et panneau déroulant des téléchargements, avec le préfabriqué d'une ligne.
    static (GameObject, Transform, Button, Slider, Animator) Downloads(Transform parent, UnityAction toggle)
    {
        // The toggle starts non-interactable; IDownloadGame enables it when a download starts and
        // disables it again when the last running download ends.
        var button = Btn("Téléchargements", parent, toggle);
        button.interactable = false;
        var panel = Make("Panneau", parent, 400, 500);
        var sum = Bar("Total", panel.transform);
        var list = Make("Liste", panel.transform, 400, 400).transform;

        // The row template has no parent; its prefab is what IDownloadGame instantiates under
        // downloadDataContainer for each download.
        var entry = Make("Téléchargement", null, 380, 60);
        var data = entry.AddComponent<DownloadDataLink>();
        data.lerpSpeed = 5;
        data.canvasGroup = entry.AddComponent<CanvasGroup>();
        data.downloadGameImage = Add<Image>("Image", entry.transform, 60, 60);
        data.downloadGameName = Text("Nom", entry.transform);
        // Both row sliders run from 0 to 100 (see Bar), matching the percentages IDownloadGame
        // sends: 25 MB of 100 MB received gives 25, and the third of four zip entries gives 75.
        data.downloadSlider = Bar("Réception", entry.transform);
        data.downloadText = Text("Reçu %", entry.transform);
        data.extractSlider = Bar("Extraction", entry.transform);
        data.extractText = Text("Extrait %", entry.transform);
        // The Animator goes on the panel that holds the total slider and the list, so the dropdown
        // animation drives that whole panel.
        return (Engine.Prefab(entry), list, button, sum, panel.AddComponent<Animator>());
    }

    static LoadingScreen Loading(Transform parent)
    {
        // A full-screen 1920 by 1080 object carrying its own Animator and Image.
        var screen = Add<LoadingScreen>("Chargement", parent, 1920, 1080);
        screen.gameObject.AddComponent<Animator>();
        screen.gameObject.AddComponent<Image>();
        return screen;
    }

    /// <summary>
    /// Every object built in this class goes through here: optional parent, then width w and height
    /// h through sizeDelta, 100 by 30 when not given.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, float w = 100, float h = 30)
    {
        var go = new GameObject(name);
        // With worldPositionStays false the child keeps its local position, rotation and scale
        // instead of being adjusted to stay put in world space.
        if (parent != null)
            go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
        return go;
    }

    static T Add<T>(string name, Transform parent, float w = 100, float h = 30) where T : Component, new()
    {
        return Make(name, parent, w, h).AddComponent<T>();
    }

    static TMP_Text Text(string name, Transform parent, string text = "")
    {
        // Labels are 200 wide and 30 high, and the text defaults to empty.
        var label = Add<TextMeshProUGUI>(name, parent, 200);
        label.text = text;
        return label;
    }

    static Button Btn(string name, Transform parent, UnityAction call)
    {
        // Every button gets an Image and a child label named "Texte" showing the button's own
        // name; a null call leaves onClick without a listener.
        var button = Add<Button>(name, parent);
        button.gameObject.AddComponent<Image>();
        Text("Texte", button.transform, name);
        if (call != null)
            button.onClick.AddPersistentListener(call);
        return button;
    }

    static ButtonAnim Anim(string name, Transform parent, UnityAction call = null)
    {
        var button = Btn(name, parent, call);
        var anim = button.gameObject.AddComponent<ButtonAnim>();
        anim.button = button;
        // GetComponentInChildren checks the button object first, which has no TMP_Text, so this
        // finds the "Texte" label made by Btn.
        anim.text = button.GetComponentInChildren<TMP_Text>();
        // The icon is a 30 by 30 child added after the label.
        anim.image = Add<Image>("Icône", button.transform, 30, 30);
        anim.lerpMinMaxText = new Vector2(30, 36);
        anim.lerpMinMaxImage = new Vector2(1, 1.1f);
        return anim;
    }

    static Slider Bar(string name, Transform parent)
    {
        // 300 by 20 with a range of 0 to 100, so progress percentages fill it directly.
        var slider = Add<Slider>(name, parent, 300, 20);
        slider.minValue = 0;
        slider.maxValue = 100;
        return slider;
    }

    static Sprite Blank(string name)
    {
        // A 1x1 texture, a rect covering all of it and a centred pivot; only the name tells the
        // four state sprites apart.
        var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }
}
