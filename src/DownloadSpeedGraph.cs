/*
 * Keeps a rolling window of at most pointsCount download-speed samples and draws them as a
 * SpriteShape line, scaling every point against the largest sample in the window, which is also
 * shown as text. Clear (run from Start) lays out pointsCount flat spline points centred on the
 * origin. Each AddSpeedPoint call updates the window and the max label, then rewrites all point
 * positions and rebakes the mesh.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.U2D;

public class DownloadSpeedGraph : MonoBehaviour
{
    public int pointsCount = 100;
    public float width = 1;
    public SpriteShapeController spriteShapeController;
    public TMP_Text downloadSpeedMax;
    public Vector2 size;

    private readonly List<float> downloadSpeeds = new List<float>();
    private float maxSpeed;

    void Start()
    {
        Clear();
    }
    public void Clear()
    {
        downloadSpeeds.Clear();
        spriteShapeController.spline.Clear();
        for (var i = 0; i < pointsCount; i++)
        {
            // Centres the line: with pointsCount 100 and size.x 0.1, point 0 sits at x = -5 and
            // point 99 at x = 4.9.
            spriteShapeController.spline.InsertPointAt(i, new Vector3((i - pointsCount / 2f) * size.x, 0, 0));
            spriteShapeController.spline.SetHeight(i, 0);
        }
    }

    public void AddSpeedPoint(float speed)
    {
        // Once full, dropping the oldest sample keeps the count at pointsCount, so every sample
        // shifts one spline point to the left.
        if (downloadSpeeds.Count >= pointsCount) 
            downloadSpeeds.RemoveAt(0); // Remove the oldest point
        else
        {
            var currentPointsCount = spriteShapeController.spline.GetPointCount();
            if (currentPointsCount < pointsCount)
                spriteShapeController.spline.InsertPointAt(currentPointsCount, new Vector3((currentPointsCount - pointsCount / 2f) * size.x, 0, 0));
        }

        downloadSpeeds.Add(speed);
        maxSpeed = downloadSpeeds.Max();
        downloadSpeedMax.text = Utilities.FormatBytes((long)maxSpeed) + "/s";
        UpdateSpriteShape();
    }

    private void UpdateSpriteShape()
    {
        for (var i = 0; i < downloadSpeeds.Count; i++)
        {
            // Height is speed/max times size.y squared: a 50 sample with max 100 and size.y 2
            // gives 0.5 * 4 = 2. A zero max keeps everything flat.
            var normalizedSpeed = maxSpeed > 0 ? (downloadSpeeds[i] / maxSpeed) * size.y * size.y : 0;
            spriteShapeController.spline.SetPosition(i, new Vector3((i - pointsCount / 2f) * size.x, normalizedSpeed, 0));
            // The newest point is skipped and keeps the height it already had.
            if (i < downloadSpeeds.Count - 1)
                spriteShapeController.spline.SetHeight(i, width);
        }

        spriteShapeController.BakeMesh();
    }
}
