/*
 * Keeps a static Instance set in Awake. After OnPingFinished, AutoLogin polls the account task
 * each frame and stores the returned username, which is null when no saved credentials are valid.
 * A faulted or cancelled task is only logged and leaves ClientUsername unchanged.
 */
using System.Collections;
using UnityEngine;

public class LoginManager : MonoBehaviour
{
    public static LoginManager Instance;

    private void Awake()
    {
        Instance = this;
    }

    public void OnPingFinished()
    {
        StartCoroutine(AutoLogin());
    }

    private IEnumerator AutoLogin()
    {
        // Connexion avec les identifiants sauvegardés
        var task = DarkLauncherAccounts.TryAutoLoginAsync();
        yield return new WaitUntil(() => task.IsCompleted);
        if (!task.IsCompletedSuccessfully)
        {
            Debug.LogError("Échec de la connexion automatique : " + task.Exception?.GetBaseException().Message);
            yield break;
        }
        AccountManager.ClientUsername = task.Result;
        Debug.Log(task.Result != null ? "Connecté en tant que " + task.Result : "Aucun identifiant sauvegardé valide.");
    }
}
