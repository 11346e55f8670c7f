/*
 * Sizes the cells of a GridLayoutGroup so a chosen number of columns fills the panel's width.
 * Start reads two settings, subscribes to their changes, waits one frame, then lays out. Change
 * handlers only store the new value and raise a flag, which OnEnable checks to recompute the
 * layout.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutUpdater : MonoBehaviour
{
    private const int OffsetGamesPerRow = 3;

    public float cellPerColumn;
    public bool highResolutionEnabled;
    public Vector2 spaceBetweenCells;
    private GridLayoutGroup gridLayoutGroup;
    private bool layoutNeedsUpdate;

    private IEnumerator Start()
    {
        gridLayoutGroup = GetComponent<GridLayoutGroup>();
        // The setting is offset by three, so a stored value of 2 gives 5 columns.
        cellPerColumn = SettingsManager.Instance.GetSettingValue<int>("gamesDisplay") + OffsetGamesPerRow;
        highResolutionEnabled = SettingsManager.Instance.GetSettingValue<bool>("highResolutionEnabled");
        SettingsManager.Instance.SubscribeToSettingChange("gamesDisplay", OnGamesPerRowChanged);
        SettingsManager.Instance.SubscribeToSettingChange("highResolutionEnabled", OnHighResolutionEnabledChanged);
        yield return null;
        UpdateLayout();
    }

    private void OnEnable()
    {
        if (!layoutNeedsUpdate)
            return;
        
        // Rebuilds canvases first so the rect width read in UpdateLayout is current.
        Canvas.ForceUpdateCanvases();
        UpdateLayout();
        layoutNeedsUpdate = false;
    }

    private void UpdateLayout()
    {
        var column = highResolutionEnabled ? cellPerColumn * 2f : cellPerColumn;
        gridLayoutGroup.spacing = spaceBetweenCells;
        var panelWidth = GetComponent<RectTransform>().rect.width;
        var totalSpacing = (column - 1) * spaceBetweenCells.x;
        // Example: width 1000, 5 columns, spacing 10 gives (1000 - 40) / 5 = 192; high resolution
        // doubles to 10 columns, (1000 - 90) / 10 = 91.
        var cellWidth = (panelWidth - totalSpacing) / column;
        
        // Only the width changes; the existing cell height is kept.
        gridLayoutGroup.cellSize = new Vector2(cellWidth, gridLayoutGroup.cellSize.y);
    }

    private void OnGamesPerRowChanged(object value)
    {
        cellPerColumn = (int)value + OffsetGamesPerRow;
        // No relayout here; the new count applies the next time the object is enabled.
        layoutNeedsUpdate = true;
    }
    
    private void OnHighResolutionEnabledChanged(object value)
    {
        highResolutionEnabled = (bool)value;
        layoutNeedsUpdate = true;
    }
}
