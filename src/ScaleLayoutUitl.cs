/*
 * On every GUI pass, sets bottomPanel's height to its parent's height minus topPanel's, anchored
 * to the bottom edge.
 */
using UnityEngine;

public class ScaleLayoutUitl : MonoBehaviour
{
    public RectTransform topPanel;
    public RectTransform bottomPanel;
    void OnGUI()
    {
        bottomPanel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, bottomPanel.parent.GetComponent<RectTransform>().rect.size.y - topPanel.rect.size.y);


    }
}
