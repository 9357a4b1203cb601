/*
 * Checks whether a newer build of this app is listed in usLoadkejian.jsonList. If so, it downloads
 * that package from Aliyun OSS on a background thread and hands the finished file to the Android
 * package installer. Awake fixes the download folder, the package name and the current version.
 * dowloadList compares the matching list entry with that version and stores its programname in
 * filename, which dowloadInstall needs later. DownloadFile fills clent and iserror from the worker
 * thread, and Update polls both each frame to drive the slider and the percentage text, and to
 * start the install once progress reaches 1.
 */
using Aliyun.OSS;
using Aliyun.OSS.Common;
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class updater : MonoBehaviour {
    /// <summary>
    /// Set in Awake to the latest instance so other code can reach it statically.
    /// </summary>
    public static updater _updater;
    public Text Text;
    public Slider slider;
    string filename;
    string path;
    usOssClient clent;
    string pkg;
    public GameObject alert;
    string ver ;
    void Awake()
    {
        _updater = this;
        // The trailing slash matters because later paths are built by plain concatenation, as in
        // path + objectName.
        path = Application.persistentDataPath + "/";

        pkg = "com.welsaza.vrcontrol";
        ver = Application.version;
        verText.text = "V " + ver;
        verText1.text = "V " + ver+ "  已是最新版本";
        // The update button starts disabled and is only enabled by dowloadList when it finds a
        // newer entry.
        verText1.transform.parent.GetComponent<Button>().interactable = false;
    }
   bool isdown = false;
    void Update()
    {
        
        // isdown stops the install from being started again on later frames after progress hits 1;
        // DownloadFile resets it for each new attempt.
        if (clent != null &&!isdown)
        {
            slider.value = clent.progress;
            per.text = (slider.value * 100).ToString("f0") + "%";
            Text.text = "新版本正在努力的更新中，请稍等";
            if (clent.progress == 1)
            {
                isdown = true;
                // filename has the form bucket/object, and the part after the first slash is the
                // name DownloadFile saved under path.
                InstallAPK(path + filename.Split('/')[1]);
            }
        }
        // iserror is written by the download thread, and any non-empty value replaces the progress
        // message.
        if (iserror != "")
        {
            Text.text = iserror;
        }
    }
    public Text verText;
    public Text verText1;
    public Text versionContent;
    public void openDialog()
    {
        dowloadInstall();

    }
    public void dowloadList()
    {
        
        // With no list at all, the app is treated as up to date.
        if (usLoadkejian.jsonList.data == null)
        {

            verText1.text = "V " + ver + "  已是最新版本";
            verText1.transform.parent.GetComponent<Button>().interactable = false;
            return;
        }
        bool b = false;
        for (int i = 0; i < usLoadkejian.jsonList.data.Count; i++)
        {
            usLoadkejian.json datas = usLoadkejian.jsonList.data[i];
            string packageName = "";
            packageName = pkg;

            // Only the first entry whose packageName equals pkg is considered, because the loop
            // breaks right after it.
            if (datas.packageName==packageName)
            {
                b = true;
                // An entry marked "1" forces the update even when compareVersion finds nothing
                // newer; filename is then kept for dowloadInstall.
                if (datas.isupdate=="1"||compareVersion(datas.ver, ver))
                {
                    filename = datas.programname;
                    verText1.text = "V " + ver + "  有新版本";
                    verText1.transform.parent.GetComponent<Button>().interactable = true;
                    versionContent.text = datas.versionContent;
                }
                else
                {
                    verText1.text = "V " + ver + "  已是最新版本";
                    verText1.transform.parent.GetComponent<Button>().interactable = false;
                }
                break;
            }
        }
        // A list with no entry for this package also counts as up to date.
        if (!b)
        {
            verText1.text = "V " + ver + "  已是最新版本";
            verText1.transform.parent.GetComponent<Button>().interactable = false;
        }
    }
    private void setupdateinfo()
    {
        Text.text = "检查版本 ";
    }

    public void dowloadInstall()
    {
        // Does nothing until dowloadList has found an update and set filename.
        if (!string.IsNullOrEmpty(filename))
        {
            // The blocking OSS download runs on its own thread so frames keep rendering; Update
            // reads its progress through clent.
            new Thread(() => DownloadFile(filename)).Start();
        }
    }
    private void DownloadFile(string fileName)
    {
        try
        {
            // Expects "bucket/object"; a name without a slash throws IndexOutOfRangeException,
            // which the catch below turns into the download error text.
            string[] infosname = fileName.Split('/');
            string objectName = infosname[1];
            string bucketName = infosname[0];
            // Reset before clent is replaced so Update does not act on a finished state or error
            // left by an earlier attempt.
            isdown = false;
            iserror = "";
            clent = new usOssClient();

            // Splitting and rejoining the name and extension yields objectName's file name without
            // any directory part.
            string extension = System.IO.Path.GetExtension(path + objectName);
            string filenamewithotext = System.IO.Path.GetFileNameWithoutExtension(path + objectName);
            string objectf = "";
            objectf = filenamewithotext + extension;
            Debug.Log(path+ objectf);
            if (File.Exists(path + objectf))
            {
                File.Delete(path + objectf);
            }
            // The empty fourth argument becomes usOssClient.title; download returns false instead
            // of throwing on OSS or IO failures, and the partial file is then removed.
            if (!clent.download(bucketName, path, objectf ,""))
            {
                iserror = "下载失败，请重试";
                if (File.Exists(path + objectf))
                {
                    File.Delete(path + objectf);
                }
            }

        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
            iserror = "下载失败，请重试";
        }
    }
    /// <summary>
    /// Builds an ACTION_VIEW intent for the APK through Unity's Java bridge, using a FileProvider
    /// content URI with read permission granted, and starts it from the current activity.
    /// </summary>
    public void InstallAPK(string path)
    {
        Debug.Log(path);
        try
        {

            AndroidJavaClass jcs = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

            AndroidJavaObject context = jcs.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaClass intentclass = new AndroidJavaClass("android.content.Intent");

            string ACTION_VIEW = intentclass.GetStatic<string>("ACTION_VIEW");

            int FLAG_ACTIVITY_NEW_TASK = intentclass.GetStatic<int>("FLAG_ACTIVITY_NEW_TASK");
            int FLAG_GRANT_READ_URI_PERMISSION = intentclass.GetStatic<int>("FLAG_GRANT_READ_URI_PERMISSION");

            AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", ACTION_VIEW);


            AndroidJavaObject file = new AndroidJavaObject("java.io.File", path);

            AndroidJavaClass myFileProvider = new AndroidJavaClass("android.support.v4.content.FileProvider");
            //获取URI
            AndroidJavaObject  uri= myFileProvider.CallStatic<AndroidJavaObject>("getUriForFile", new object[]{
                context,
                  pkg +".fileprovider",
                file
            });

            intent.Call<AndroidJavaObject>("setFlags", FLAG_ACTIVITY_NEW_TASK);
            intent.Call<AndroidJavaObject>("addFlags", FLAG_GRANT_READ_URI_PERMISSION);
            intent.Call<AndroidJavaObject>("setDataAndType", uri, "application/vnd.android.package-archive");

            context.Call("startActivity", intent);

        }
        catch (Exception e)
        {

            // Failures are only logged, so the screen keeps its last download message.
            Debug.LogError(e.Message);

        }


    }
    /// <summary>
    /// Flags clent with isexit and drops the reference, so Update stops polling progress.
    /// </summary>
    public void colse()
    {
        if (clent != null)
        {
            clent.isexit = true;
            clent = null;
        }
    }
    /// <summary>
    /// 比较版本
    /// </summary>
    /// <param name="newv"></param>
    /// <param name="oldv"></param>
    /// <returns></returns>
    bool compareVersion(string newv,string oldv)
    {
        // A missing version on either side counts as newer, so the update is offered.
        if (string.IsNullOrEmpty(newv)||string.IsNullOrEmpty(oldv))
        {
            return true;
        }
        return getFloatV(newv) > getFloatV(oldv);
    }
    /// <summary>
    /// Turns a dotted version into one float by keeping the first dot and appending the later
    /// parts. For example, "2.0.1" becomes "2.01", and 2.01 &gt; 1.5 for "1.5". The string needs at
    /// least one dot.
    /// </summary>
    float getFloatV(string v)
    {
        string[] vs = v.Split('.');
        string a = vs[0] + "."+vs[1];
        for (int i = 0; i < vs.Length; i++)
        {
            if (i>1)
            {
                a += vs[i];
            }
        }
        return  float.Parse(a);
    }
    /// <summary>
    /// Empty means no error; only DownloadFile sets it.
    /// </summary>
    string iserror="";
    public Text per;
}
