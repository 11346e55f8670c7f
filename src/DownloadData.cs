using System.IO;
using UnityEngine;

public class DownloadData
{
    public GameData downloadGameData;
    public DownloadDataLink downloadDataLink;

    public void Setup()
    {
        // Sans données de jeu, c'est la mise à jour du launcher : son nom et pas d'image
        downloadDataLink.downloadGameName.text = downloadGameData?.display_name ?? "DarkLauncher";
        if (downloadGameData != null)
            Utilities.LoadImage(Path.Combine(Application.persistentDataPath, downloadGameData.name, downloadGameData.name + ".png"), downloadDataLink.downloadGameImage);
        else
            downloadDataLink.downloadGameImage.enabled = false;
    }

    public void SetDownloadProgress(float value)
    {
        downloadDataLink.SetDownloadProgress(value);
    }
}
