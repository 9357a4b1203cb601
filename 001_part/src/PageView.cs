using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 分页视图: 每个分类一页, 打开某个分类的开关时滚动到那一页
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
