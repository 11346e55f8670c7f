/*
 * Animates a UI button each frame. Hovering eases the label's font size and an image's scale
 * toward their hover values. SetInteraction fades the label and tints the button's own Image
 * between their normal and disabled looks. Pointer events and SetInteraction only set two flags,
 * and Update reads those flags to pick every target.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonAnim : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// x is the resting value and y the hover value: font size here, and uniform scale for the
    /// image.
    /// </summary>
    public Vector2 lerpMinMaxText;
    public Vector2 lerpMinMaxImage;

    [Space(10f)]

    public Button button;
    public TMP_Text text;
    public Image image;

    [Space(10f)]
    public float lerpSpeed = 10;

    private bool isOver = false;
    private bool isActive = true;

    private Image buttonImage;
    /// <summary>
    /// Captured in Start so that re-enabling the button eases back to its original tint.
    /// </summary>
    private Color startButtonColor;

    /// <summary>
    /// button must be assigned before Start runs, or GetComponent fails.
    /// </summary>
    void Start()
    {
        // Récupérer l'image du bouton
        buttonImage = button.GetComponent<Image>();
        if (buttonImage)
            startButtonColor = buttonImage.color; // Sauvegarder la couleur d'origine
    }

    void Update()
    {
        if (text != null)
        {
            // The fraction is frame-based, so each frame closes part of the remaining gap: at 60
            // fps and lerpSpeed 10, about 1/6 of it.
            text.fontSize = Mathf.Lerp(text.fontSize, isOver ? lerpMinMaxText.y : lerpMinMaxText.x, Time.deltaTime * lerpSpeed);

            text.color = Color.Lerp(text.color, isActive ? Color.white : new Color(1, 1, 1, 0.1f), Time.deltaTime * lerpSpeed);
            // The button tint animates only inside this block, so only while text is assigned.
            if (buttonImage)
                buttonImage.color = Color.Lerp(buttonImage.color, isActive ? startButtonColor : new Color(0, 0, 0, 1f), Time.deltaTime * lerpSpeed);
        }
        if (image != null)
        {
            Vector3 targetImageScale = isOver ? Vector3.one * lerpMinMaxImage.y : Vector3.one * lerpMinMaxImage.x;
            image.rectTransform.localScale = Vector3.Lerp(image.rectTransform.localScale, targetImageScale, Time.deltaTime * lerpSpeed);
        }
    }

    public void SetInteraction(bool newActive){
        isActive = newActive;
        button.interactable = newActive;
    }

    public void OnPointerEnter(PointerEventData eventData) => isOver = true;
    public void OnPointerExit(PointerEventData eventData) => isOver = false;
}
