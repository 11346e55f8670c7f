/*
 * Keeps the network error and its detail lines on a static Instance that survives scene loads.
 */
using UnityEngine;

public class ErrorData : MonoBehaviour
{
    [HideInInspector]
    public string networkError;
    [HideInInspector]
    public string[] errorMessages;
    public static ErrorData Instance;
    
    private void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
