/*
 * Draws a polyline under this object: it clears earlier segments, then instantiates one prefab per
 * consecutive pair of points, giving each the shared color and size through its LineFromImage
 * component.
 */
using UnityEngine;
using System.Collections.Generic;

public class UILineRenderer : MonoBehaviour
{
    public GameObject prefab;
    public Color color;
    public float size;

    public Vector3[] positions { get; set; }

    public void Draw(List<Vector3> positions)
    {
        Clear();

        // n points give n-1 segments, so fewer than two points draw nothing.
        for (int i = 0; i < positions.Count - 1; i++)
        {
            GameObject line = Instantiate(prefab, gameObject.transform, false);
            LineFromImage lineHandler = line.GetComponent<LineFromImage>();

            lineHandler.Color = color;
            lineHandler.Size = size;
            lineHandler.Draw(positions[i], positions[i + 1]);
        }
    }

    private void Clear()
    {
        if (gameObject != null && gameObject.transform != null)
        {
            foreach (Transform i in gameObject.transform)
            {
                Destroy(i.gameObject);
            }
        }
    }
}
