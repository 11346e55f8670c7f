/*
 * Shows game popups one at a time from a queue of game names filled by AddPopup. StartShowingPopup
 * and both buttons call ShowNextPopup, which skips names with no matching game data and hides the
 * panel once the queue is empty.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PopupManager : MonoBehaviour
{
    public GameObject popupPanel;
    public TMP_Text popupTitle;

    private readonly Queue<string> popupQueue = new Queue<string>();
    private GameData currentGame;

    public void AddPopup(string gameName)
    {
        popupQueue.Enqueue(gameName);
    }

    public void StartShowingPopup()
    {
        ShowNextPopup();
    }

    private void ShowNextPopup()
    {
        currentGame = null;
        // Until the game list has loaded, every queued name is dropped, since none can resolve.
        while (currentGame == null && popupQueue.Count > 0)
        {
            var gameName = popupQueue.Dequeue();
            if (GameManager.Instance.gameDataList?.games != null)
                currentGame = GameManager.Instance.FindGameData(gameName);
            if (currentGame == null)
                Debug.Log("Aucun jeu trouvé pour la popup : " + gameName);
        }
        popupPanel.SetActive(currentGame != null);
        if (currentGame != null)
            popupTitle.text = currentGame.display_name;
    }

    // Bouton de confirmation : joue si le jeu est installé, sinon le télécharge comme sa tuile
    public void Confirm()
    {
        // Relies on currentGame being set, which holds while the panel is shown.
        var gameLink = GameManager.Instance.FindGameLink(currentGame);
        if (Download.IsDownloaded(currentGame).Item1 == State.NoNeed)
            gameLink.PlayGame();
        else
            gameLink.DownloadGame();
        ShowNextPopup();
    }

    // Bouton de fermeture : passe à la popup suivante
    public void Close()
    {
        ShowNextPopup();
    }
}
