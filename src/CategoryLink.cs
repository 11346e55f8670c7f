/*
 * Holds a category's title text and the parent for its games.
 */
using TMPro;
using UnityEngine;

public class CategoryLink : MonoBehaviour
{
    public TMP_Text categoryTitle;
    public Transform gameContainer;
}
