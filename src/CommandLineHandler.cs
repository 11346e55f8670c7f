using System;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class CommandLineHandler : MonoBehaviour
{
    public PopupManager popupManager;
    void Start()
    {
        string[] args = Environment.GetCommandLineArgs();
        Debug.Log("Arguments de ligne de commande : " + string.Join(", ", args));
        // args[0] is the executable path, so only args[1] is parsed and later arguments are
        // ignored.
        if (args.Length > 1)
        {
            string command = args[1];
            Debug.Log("Argument reçu : " + command);

            ParseAndHandleCommand(command);
        }
        else
            Debug.Log("Aucun argument reçu.");
    }

    void ParseAndHandleCommand(string command)
    {
        if (!command.StartsWith("darklauncher://"))
        {
            Debug.Log("Commande invalide : " + command);
            return;
        }
    
        // Retirer le préfixe "darklauncher://"
        string[] commandParts = command.Substring("darklauncher://".Length).Split("/");
    
        if (commandParts.Length == 0)
        {
            Debug.Log("Commande vide après darklauncher://.");
            return;
        }
    
        // Analyser la commande
        switch (commandParts[0])
        {
            // Example: "start/SomeGame" splits into ["start", "SomeGame"], and extra segments are
            // ignored. A trailing slash ("start/") passes an empty name. Unknown first segments
            // fall through without any log.
            case "start": 
                if(commandParts.Length > 1)
                {
                    StartCommand(commandParts[1]);
                    Debug.Log("Téléchargement du jeu : " + commandParts[1]);
                }
                else
                    Debug.Log("Aucun jeu spécifié pour le téléchargement.");
                break;
        }
    }
   
    /// <summary>
    /// popupManager must be assigned on the component, otherwise this call throws.
    /// </summary>
    void StartCommand(string gameName) => popupManager.AddPopup(gameName);
    
}
