/*
 * Shows and hides a loading overlay by firing Animator triggers, while ShowAnim and HideAnim
 * switch the Image itself; the instant variants switch the Image at once as well.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{
    public static LoadingScreen Instance;
    
    public PopupManager popupManager;
    
    private Animator anim;
    private Image image;

    private void Awake()
    {
        Instance = this;
    }

    public void Show(bool instantaneous = false)
    {
        // The Animator and Image are fetched lazily, so these methods work even before they were
        // used once.
        if (!anim)
            anim = GetComponent<Animator>();
        anim.SetTrigger(instantaneous ? "Instant Show" : "Show");
        if (instantaneous)
            ShowAnim();
    }
    
    public void Hide(bool instantaneous = false)
    {
        // Hiding also tells the popup manager, if one is assigned, to start showing popups.
        if (popupManager)
            popupManager.StartShowingPopup();
        if (!anim)
            anim = GetComponent<Animator>();
        anim.SetTrigger(instantaneous ? "Instant Hide" : "Hide");
        if (instantaneous)
            HideAnim();
    }

    public void ShowAnim()
    {
        if (!image)
            image = GetComponent<Image>();
        image.enabled = true;
    }
    
    public void HideAnim()
    {
        if (!image)
            image = GetComponent<Image>();
        image.enabled = false;
    }
}
