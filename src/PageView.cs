using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One page per category: turning a category toggle on scrolls the view to that page.
/// </summary>
public class PageView : MonoBehaviour
{
    public ScrollRect scrollRect;
    public List<Toggle> toggleArray = new List<Toggle>();

    public void init()
    {
        for (int i = 0; i < toggleArray.Count; i++)
        {
            int page = i;
            toggleArray[i].onValueChanged.AddListener(delegate (bool b)
            {
                if (b)
                {
                    scrollRect.horizontalNormalizedPosition = toggleArray.Count > 1 ? page / (float)(toggleArray.Count - 1) : 0;
                }
            });
        }
    }
}
