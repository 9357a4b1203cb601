/*
 * Resizes the grid's cells whenever OnGUI runs, so that colNum columns exactly fill the width and
 * each cell keeps the width/height ratio aspect.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridLayoutGroupUitl : MonoBehaviour
{
    public GridLayoutGroup gridLayoutGroup;
    public float aspect;
    float x = 0;
    public float colNum;
    void OnGUI()
    {
        float width = gridLayoutGroup.GetComponent<RectTransform>().rect.size.x;
        // For example, a width of 1000 with 20 + 20 padding, spacing 10 and 4 columns gives (1000
        // − 40 − 30) / 4 = 232.5, and an aspect of 1.5 gives a height of 155.
        x = (width - gridLayoutGroup.padding.left - gridLayoutGroup.padding.right - (colNum - 1) * gridLayoutGroup.spacing.x) / colNum;
        gridLayoutGroup.cellSize = new Vector2(x, x / aspect);
    }
}
