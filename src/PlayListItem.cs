/*
 * Drives one playlist entry: it shows the entry's name and a thumbnail fetched with WWW from the
 * source path, marks its kind with one of three badge images, and passes play and deselect clicks
 * on to the recommendation panel and Explorer by the entry's index. The thumbnail load runs as a
 * coroutine that hands the finished request, or null on error, to a callback.
 */
using System.Collections;
using Aliyun.OSS;
using UnityEngine;
using UnityEngine.UI;

public class PlayListItem : MonoBehaviour
{
    public string path;//播放路径,图片是视频画面
    public string Name;
    public string packageName;//安卓包名
    public Text videoNameText;//视频名称
    public int type; //视频类型
    public Image videoImage;//视频标记
    public Image appImage;//应用标记
    public Image htcImage;//视频标记
    public string titletype;//在播放列表标注
    public int index;//第几个
    public Text describe;
    public GameObject defause;
    public Toggle devlist;
    public GameObject info;
    public GameObject alert;
    /// <summary> 视频/h</summary>
    public void setVideoName()
    {
        // Removes the literal two characters "/n", not newline characters.
        string s = Name.Replace("/n", "");
        videoNameText.text = s;
        try
        {
            if (path != null)//如果有视频有图片那么就去获取
            {
                // The URL is the source path, "/", then path; the callback puts the texture on the
                // child RawImage or, on failure, hides it and shows the defause placeholder.
                StartCoroutine(loadwww(usLoadkejian.getSourcePath() + "/" + path, delegate (object obj)
              {
                  if (obj != null)
                  {
                      GetComponentInChildren<RawImage>().texture = (obj as WWW).texture;
                      defause.SetActive(false);
                  }
                  else
                  {
                      GetComponentInChildren<RawImage>().gameObject.SetActive(false);
                      defause.SetActive(true);
                  }
              }));
            }
            else
            {
                GetComponentInChildren<RawImage>().gameObject.SetActive(false);
                defause.SetActive(true);
            }
        }
        catch (System.Exception)
        {

            throw;
        }

    }

    /// <summary>
    /// 置顶视频推荐设备并且播放
    /// </summary>
    /// <param name="b">If set to <c>true</c> b.</param>
    public void playVideo(bool b)
    {
        if (b)
        {
            // In free mode the item only stores its JSON and opens the alert; otherwise it ticks
            // devlist and selects the item at once. A false b does nothing.
            if (usController.isfree)
            {
                //是自由模式,确认界面跳转
                tuijian.GetTuijian.currentJson = usLoadkejian.jsonList.data[index];
                alert.SetActive(true);
                return;
            }
            devlist.isOn=true;
            tuijian.GetTuijian.select(usLoadkejian.jsonList.data[index]);
        }

    }

    /// <summary>
    /// 展示图片类型
    /// </summary>
    /// <param name="_type">Type.</param>
    public void showImage(int _type)
    {
        type = _type;
        // 1 shows the video badge, 2 the app badge, 3 the htc badge and 4 hides all three; any
        // other value still stores type but leaves the badges as they were.
        switch (type)
        {
            case 1:
                videoImage.gameObject.SetActive(true);
                appImage.gameObject.SetActive(false);
                htcImage.gameObject.SetActive(false);
                break;
            case 2:
                videoImage.gameObject.SetActive(false);
                appImage.gameObject.SetActive(true);
                htcImage.gameObject.SetActive(false);
                break;
            case 3:
                videoImage.gameObject.SetActive(false);
                appImage.gameObject.SetActive(false);
                htcImage.gameObject.SetActive(true);
                break;
            case 4:
                videoImage.gameObject.SetActive(false);
                appImage.gameObject.SetActive(false);
                htcImage.gameObject.SetActive(false);
                break;
            default:
                break;

        }



    }

    /// <summary>
    /// 获取网络图片
    /// </summary>
    /// <returns>The www.</returns>
    /// <param name="path">Path.</param>
    /// <param name="call">Call.</param>
    IEnumerator loadwww(string path, callback call)
    {
        WWW www = new WWW(path);
        yield return www;
        // The callback runs before Dispose, so it has to take the texture while inside the
        // callback.
        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            //请求成功   
            call(www);
        }
        else
        {
            call(null);
        }
        www.Dispose();
    }

    public delegate void callback(object a);

    /// <summary>
    /// 获取取消应用
    /// 将点击取消的应用视频取消选中;
    /// </summary>
    public void deselect()
    {
        Explorer.explorer.deselect(index);
    }



}
