/*
 * Builds a course browser from the data in usLoadkejian.jsonList. refresh first calls showKeList,
 * which sorts the shared category array, picks the category titles that have data, and converts
 * each record into an ExplorerInfo. It then calls setContent, which rebuilds the title toggles and
 * the item objects from those lists. Each title toggle, when switched on, rebuilds only its own
 * category's items through setContent(string). pagination is a variant that builds one page per
 * title and hands the toggles to a PageView. deselect shows the info panel of a single item,
 * chosen by its source index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Display record for one entry. filePath holds the package name, icon holds the picture's file
/// name, and index is the record's position in the original data list.
/// </summary>
public class ExplorerInfo
{
    public string name;
    public string filePath;
    public int fileType;
    public int index;
    public string icon;
    public string describe;
    public string titleType;
}
public class Explorer : MonoBehaviour
{
    /// <summary>
    /// Static handle assigned in Start. It stays null until this component's Start has run.
    /// </summary>
    public static Explorer explorer;
    public GameObject basePlayListItem;
    public GameObject titleobj;
    public GameObject pageobj;
    public GameObject contentPanel;
    public PageView pageView;
    List<ExplorerInfo> localFile = new List<ExplorerInfo>();
    List<GameObject> playListitems = new List<GameObject>();
    List<string> titletypes = new List<string>();
    List<Toggle> toggles = new List<Toggle>();
    void Start()
    {
        explorer = this;
    }
    public void refresh()
    {
        showKeList(usLoadkejian.jsonList.data);
        setContent();
    }

    void showKeList(List<usLoadkejian.json> data)
    {
        localFile.Clear();
        titletypes.Clear();
        // With null data both lists stay cleared, so the following setContent only destroys the
        // old objects and builds nothing.
        if (data == null)
        {
            return;
        }
        // Bubble sort, in place on the shared jsonList.type array, descending by sort. For
        // example, sorts 1, 3, 2 become 3, 2, 1. An array of length 0 or 1 is left as is.
        for (int i = 0; i < usLoadkejian.jsonList.type.Length - 1; i++)
        {
            for (int j = 0; j < usLoadkejian.jsonList.type.Length - 1 - i; j++)
            {
                if (usLoadkejian.jsonList.type[j].sort < usLoadkejian.jsonList.type[j + 1].sort)
                {
                    usLoadkejian.Type temp = usLoadkejian.jsonList.type[j];
                    usLoadkejian.jsonList.type[j] = usLoadkejian.jsonList.type[j + 1];
                    usLoadkejian.jsonList.type[j + 1] = temp;
                }
            }
        }
        // A category becomes a title only if some record's type equals its title text, and "其他"
        // never does. Items are created only under a title, so records of that category, or of
        // types absent from the array, are never shown.
        foreach (var item in usLoadkejian.jsonList.type)
        {
            bool isExist = false;
            for (int i = 0; i < data.Count; i++)
            {
                if (item.title == data[i].type)
                {
                    isExist = true;
                    break;
                }
            }
            if (isExist)
            {
                if (item.title != "其他")
                {
                    titletypes.Add(item.title);
                }
            }
        }
        for (int i = 0; i < data.Count; i++)
        {
            // Records whose packageName contains either of these two identifiers are left out of
            // the list.
            if (!data[i].packageName.Contains("com.welsaza.vrcontrol") && !data[i].packageName.Contains("com.picovrtob.vrlauncher"))
            {
                ExplorerInfo explorerInfo = new ExplorerInfo();
                explorerInfo.name = data[i].name;
                explorerInfo.filePath = data[i].packageName;
                // For example, a pic value of "img/a*b.png" gives the icon "a_b.png".
                explorerInfo.icon = Path.GetFileName(data[i].pic).Replace("*", "_");
                explorerInfo.fileType = int.Parse(data[i].devType);
                // index is the position in data, not in localFile, so skipped records leave gaps.
                // deselect matches items by this value.
                explorerInfo.index = i;
                // Strips the paragraph tags and turns &quot;…&quot; pairs into curly quotes, then
                // turns any lone &quot;, &ldquo; and &rdquo; into quote marks. For example,
                // "<p>&quot;Hi&quot;</p>" becomes "“Hi”".
                explorerInfo.describe = System.Text.RegularExpressions.Regex.Replace(data[i].describe.Replace("<p>", "").Replace("</p>", ""), "&quot;(.*?)&quot;", "“$1”")
                    .Replace("&quot;", "“").Replace("&ldquo;", "“").Replace("&rdquo;", "”");
                explorerInfo.titleType = data[i].type;
                localFile.Add(explorerInfo);
            }
        }
    }
    void setContent()
    {
        // Destroys the previous items and title toggles before rebuilding, so repeated refresh
        // calls don't pile up objects.
        foreach (var item in playListitems)
        {
            Destroy(item);
        }
        playListitems.Clear();
        foreach (var item in toggles)
        {
            Destroy(item.gameObject);
        }
        toggles.Clear();
        // Releases assets that are no longer referenced and forces a collection after the old
        // items are destroyed.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        int count = 0;
        foreach (var item in titletypes)
        {
            // Clones the inactive titleobj template under the template's own parent. The template
            // itself stays in place, and only the clones are activated.
            GameObject titleobjTemp = Instantiate(titleobj, titleobj.transform.parent);
            titleobjTemp.GetComponentInChildren<Text>().text = item;
            titleobjTemp.SetActive(true);
            // item is the foreach variable, which C# creates fresh for each iteration, so each
            // toggle's handler rebuilds its own category.
            titleobjTemp.GetComponent<Toggle>().onValueChanged.AddListener(delegate (bool b)
            {
                if (b)
                {
                    setContent(item);
                }
            });
            toggles.Add(titleobjTemp.GetComponent<Toggle>());
            count++;
            foreach (var playeritem in localFile)
            {
                if (item == playeritem.titleType)
                {
                    GameObject playListItemTemp = Instantiate(basePlayListItem, contentPanel.transform);
                    playListItemTemp.SetActive(true);
                    playListItemTemp.GetComponent<PlayListItem>().index = playeritem.index;
                    playListItemTemp.GetComponent<PlayListItem>().describe.text = playeritem.describe;
                    playListItemTemp.GetComponent<PlayListItem>().path = playeritem.icon;
                    playListItemTemp.GetComponent<PlayListItem>().Name = playeritem.name;
                    playListItemTemp.GetComponent<PlayListItem>().packageName = playeritem.filePath;
                    playListItemTemp.GetComponent<PlayListItem>().type = playeritem.fileType;
                    playListItemTemp.GetComponent<PlayListItem>().showImage(playeritem.fileType);
                    playListItemTemp.GetComponent<PlayListItem>().setVideoName();
                    playListItemTemp.GetComponent<PlayListItem>().titletype = playeritem.titleType;
                    playListitems.Add(playListItemTemp);
                }
            }
        }
        // Turns on the first new toggle in the title bar. Each toggle's handler then shows only the
        // items of its category.
        if (toggles.Count > 0)
        {
            toggles[0].isOn = true;
        }
        // Each title is 200 wide with a 38.6 gap. For example, 4 titles need 800 + 3 × 38.6 =
        // 915.8. If that fits the viewport (the bar's parent), the bar takes the viewport width;
        // otherwise it takes 915.8 so it can scroll. With 0 titles the total is -38.6, so the
        // viewport width is used.
        if (200 * count + (count - 1) * 38.6f <= titleobj.transform.parent.parent.GetComponent<RectTransform>().rect.size.x)
        {
            titleobj.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(titleobj.transform.parent.parent.GetComponent<RectTransform>().rect.size.x, 143); 
        }
        else
        {
            titleobj.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2((200 * count + (count - 1) * 38.6f), 143); 
        }
    }
    /// <summary>
    /// Rebuilds only the items whose titleType equals type and keeps the title toggles as they are.
    /// The toggle handlers call this method.
    /// </summary>
    void setContent(string type)
    {
        foreach (var item in playListitems)
        {
            Destroy(item);
        }
        playListitems.Clear();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        foreach (var playeritem in localFile)
        {
            if (type == playeritem.titleType)
            {
                GameObject playListItemTemp = Instantiate(basePlayListItem, contentPanel.transform);
                playListItemTemp.SetActive(true);
                playListItemTemp.GetComponent<PlayListItem>().index = playeritem.index;
                playListItemTemp.GetComponent<PlayListItem>().describe.text = playeritem.describe;
                playListItemTemp.GetComponent<PlayListItem>().path = playeritem.icon;
                playListItemTemp.GetComponent<PlayListItem>().Name = playeritem.name;
                playListItemTemp.GetComponent<PlayListItem>().packageName = playeritem.filePath;
                playListItemTemp.GetComponent<PlayListItem>().type = playeritem.fileType;
                playListItemTemp.GetComponent<PlayListItem>().showImage(playeritem.fileType);
                playListItemTemp.GetComponent<PlayListItem>().setVideoName();
                playListItemTemp.GetComponent<PlayListItem>().titletype = playeritem.titleType;
                playListitems.Add(playListItemTemp);
            }
        }
    }
    /// <summary>
    /// Shows the info panel of every item whose index matches and hides the rest. An index with no
    /// match hides them all.
    /// </summary>
    public void deselect(int index)
    {
        for (int i = 0; i < playListitems.Count; i++)
        {
            if (playListitems[i].GetComponent<PlayListItem>().index != index)
            {
                playListitems[i].GetComponent<PlayListItem>().info.SetActive(false);
            }
            else
            {
                playListitems[i].GetComponent<PlayListItem>().info.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Same rebuild as setContent, except that each title also gets a page cloned from pageobj,
    /// sized to the page area's rect, and that title's items go into the page's ScrollRect content.
    /// The toggles list is then passed to pageView before init runs.
    /// </summary>
    void pagination()
    {
        foreach (var item in playListitems)
        {
            Destroy(item);
        }
        playListitems.Clear();
        foreach (var item in toggles)
        {
            Destroy(item.gameObject);
        }
        toggles.Clear();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
        int count = 0;
        foreach (var item in titletypes)
        {
            GameObject titleobjTemp = Instantiate(titleobj, titleobj.transform.parent);
            titleobjTemp.GetComponentInChildren<Text>().text = item;
            titleobjTemp.SetActive(true);
            titleobjTemp.GetComponent<Toggle>().onValueChanged.AddListener(delegate (bool b)
            {
                if (b)
                {
                    setContent(item);
                }
            });
            toggles.Add(titleobjTemp.GetComponent<Toggle>());
            count++;
            GameObject pageObjTemp = Instantiate(pageobj, pageobj.transform.parent);
            pageObjTemp.SetActive(true);
            pageObjTemp.transform.GetComponent<RectTransform>().sizeDelta = pageObjTemp.transform.parent.parent.GetComponent<RectTransform>().rect.size;
            foreach (var playeritem in localFile)
            {
                if (item == playeritem.titleType)
                {
                    GameObject playListItemTemp = Instantiate(basePlayListItem, pageObjTemp.GetComponentInChildren<ScrollRect>().content);
                    playListItemTemp.SetActive(true);
                    playListItemTemp.GetComponent<PlayListItem>().index = playeritem.index;
                    playListItemTemp.GetComponent<PlayListItem>().describe.text = playeritem.describe;
                    playListItemTemp.GetComponent<PlayListItem>().path = playeritem.icon;
                    playListItemTemp.GetComponent<PlayListItem>().Name = playeritem.name;
                    playListItemTemp.GetComponent<PlayListItem>().packageName = playeritem.filePath;
                    playListItemTemp.GetComponent<PlayListItem>().type = playeritem.fileType;
                    playListItemTemp.GetComponent<PlayListItem>().showImage(playeritem.fileType);
                    playListItemTemp.GetComponent<PlayListItem>().setVideoName();
                    playListItemTemp.GetComponent<PlayListItem>().titletype = playeritem.titleType;
                    playListitems.Add(playListItemTemp);
                }
            }
        }
        if (toggles.Count > 0)
        {
            toggles[0].isOn = true;
        }
        if (200 * count + (count - 1) * 38.6f <= titleobj.transform.parent.parent.GetComponent<RectTransform>().rect.size.x)
        {
            titleobj.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(titleobj.transform.parent.parent.GetComponent<RectTransform>().rect.size.x, 143);
        }
        else
        {
            titleobj.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2((200 * count + (count - 1) * 38.6f), 143);
        }
        pageView.toggleArray = toggles;
        pageView.init();
    }

}
