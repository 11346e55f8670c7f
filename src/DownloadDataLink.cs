/*
 * Displays one download row, easing its two sliders toward target values and fading the row out on
 * removal. The progress setters store a target and write rounded text at once, and Update moves
 * each slider part of the way there every frame. StartDestroy marks the row; unless it is the last
 * row, the row fades out and then destroys itself. A marked row is also destroyed when it is
 * disabled or re-enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DownloadDataLink : MonoBehaviour
{
    [Space(10)]
    public float lerpSpeed;
    [HideInInspector]
    public float downloadTargetValue;
    [HideInInspector]
    public float extractTargetValue;
    
    [Space(10)]
    public CanvasGroup canvasGroup;
    public Image downloadGameImage;
    public TMP_Text downloadGameName;
    [Space(10)]
    public Slider downloadSlider;
    public TMP_Text downloadText;
    [Space(10)]
    public Slider extractSlider;
    public TMP_Text extractText;
    
    private bool needsDestroy;

    private void Update()
    {
        // The step is lerpSpeed times deltaTime, so with lerpSpeed 5 at 60 fps each slider covers
        // about 8% of the remaining gap per frame. Mathf.Lerp clamps a factor above 1, so the
        // slider then snaps to the target.
        downloadSlider.value = Mathf.Lerp(downloadSlider.value, downloadTargetValue, lerpSpeed * Time.deltaTime);
        extractSlider.value = Mathf.Lerp(extractSlider.value, extractTargetValue, lerpSpeed * Time.deltaTime);
    }

    public void SetDownloadProgress(float value)
    {
        downloadTargetValue = value;
        // The text skips the easing, so 42.6 shows "43" while the slider is still moving.
        downloadText.text = Mathf.RoundToInt(value).ToString();
    }
    public void SetExtractProgress(float value)
    {
        extractTargetValue = value;
        extractText.text = Mathf.RoundToInt(value).ToString();
    }

    public void StartDestroy(bool isLast)
    {
        needsDestroy = true;
        if (!isLast)
            StartCoroutine(FadeOutAndDestroy());
    }
    
    private System.Collections.IEnumerator FadeOutAndDestroy()
    {
        var elapsedTime = 0f;
        while (elapsedTime < 0.5f)
        {
            elapsedTime += Time.deltaTime;
            // The alpha goes from 1 to 0 over 0.5 seconds of frame time.
            canvasGroup.alpha = Mathf.Lerp(1f, 0f, elapsedTime / 0.5f);
            yield return null;
        }
        canvasGroup.alpha = 0f;
        Destroy(gameObject);
    }
    private void OnDisable()
    {
        if (needsDestroy) Destroy(gameObject);
    }
    private void OnEnable()
    {
        if (needsDestroy) Destroy(gameObject);
    }
}
