using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConsoleToGUI : MonoBehaviour
{
    string logText = "";
    readonly Queue logQueue = new Queue();
    bool showGUI;

    void OnEnable()
    {
        Application.logMessageReceived += HandleLogMessage;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLogMessage;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F3))
        {
            showGUI = !showGUI;
        }
    }

    void HandleLogMessage(string message, string stackTrace, LogType logType)
    {
        string newLogMessage = $"\n [{logType}] : {message}";

        logQueue.Enqueue(newLogMessage);

        // Si c'est une exception, ajouter le stack trace
        if (logType == LogType.Exception)
        {
            string stackTraceMessage = "\n" + stackTrace;
            logQueue.Enqueue(stackTraceMessage);
        }

        // Mettre à jour le texte des logs en concaténant tous les messages de la queue
        logText = string.Empty;
        foreach (string log in logQueue)
        {
            logText += log;
        }
    }

    void OnGUI()
    {
        if (showGUI)
        {
            GUILayout.Label(logText);
        }
    }
}
