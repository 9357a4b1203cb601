/*
 * Holds the shared login state (user, password, token, user id) as statics and builds the HTTP
 * requests the login controller sends. These are form posts for login, the course list and device
 * binding, a raw JSON post, and a WebClient JSON post that reports through a callback. The result
 * classes describe JSON replies parsed with JsonUtility, and each returns null when parsing fails.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class resultUtiBean
{

    public string code;
    public string msg;
    public List<Data> data;
    public bool success;
    
    public static resultUtiBean CreateResultUtiBean(string text)
    {
        try
        {
            return JsonUtility.FromJson<resultUtiBean>(text);
        }
        catch
        {
            Debug.Log("解析失败");
        }
        return null;
    }
    [Serializable]
    public class Data {
        public string coursename;//课件名称
        public string programname;//课件目录
        public string packageName;
        public string ver;
        public bool isupdate;//强制更新
        public string devtype;//设备类型
        public string versionContent;//版本内容

    }
}
/// <summary>
/// data carries either a status word or an end date, read by usLoginController.reg.
/// </summary>
[Serializable]
public class resultUtiBean0
{

    public string code;
    public string msg;
    public string data;
    public bool success;

    public static resultUtiBean0 CreateResultUtiBean(string text)
    {
        try
        {
            return JsonUtility.FromJson<resultUtiBean0>(text);
        }
        catch
        {
            Debug.Log("解析失败");
            Debug.Log(text);
        }
        return null;
    }

}
public class webRequestTest  {
    public static string Domain = "vr.platform.example";
    public static string user;
    public static string pass;
    public static int uid;
    public static string XAUTHTOKEM;
    public static string consoleIP;
    public static string ip =null;
    /// <summary>
    /// Returns Domain and also stores it in ip.
    /// </summary>
    public static string IP
    {
        get
        {
            try
            {
                ip =Domain;
            }
            catch
            {

            }
            return ip;
        }   
    }
    public static UnityWebRequest login()
    {
        string url = "http://"+IP+"/vrLogin/in";
        WWWForm form = new WWWForm();//表单提交方式
        form.AddField("userName", user);
        form.AddField("password", pass);
        return UnityWebRequest.Post(url, form);
    }


    public static UnityWebRequest getsubjectlist()
    {
        string url = "http://"+IP+"/vrCourse/getVrCourseList";
        WWWForm form = new WWWForm();//表单提交方式
        form.AddField("uid",uid);
        form.AddField("code",SystemInfo.deviceUniqueIdentifier);
        return UnityWebRequest.Post(url, form);
    }
    /// <summary>
    /// 获取课件列表
    /// </summary>
    /// <returns></returns>
    public static UnityWebRequest getcouselist()
    {
        // Port 19527 is the same course service that _getsubjectlist posts to.
        string url = "http://"+IP+":19527/vr/VrGetInfo";
        string type ="1";

        // The JSON is built by hand, and all three values are sent as strings.
        string json1 = "{ \"type\":\"" + type + "\",\"uid\":\"" + uid + "\", \"code\":\"" +SystemInfo.deviceUniqueIdentifier + "\"}";
        UnityWebRequest request = new UnityWebRequest(url, "POST");
        UploadHandler uploader = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(json1));
        uploader.contentType = "application/json";
        request.uploadHandler = uploader;
        request.downloadHandler = new DownloadHandlerBuffer();

        return request;
    }
  
    /// <summary>
    /// Starts an asynchronous JSON post and returns the WebClient at once. action later receives
    /// the reply text, or an empty string when reading e.Result throws because the request failed
    /// or was cancelled.
    /// </summary>
    public static WebClient _getsubjectlist(Action<string> action)
    {
        string url = "http://" + IP + ":19527/vr/VrGetInfo";
        WebClient w = new WebClient();
        System.Collections.Generic.Dictionary<string, string> _dic = new System.Collections.Generic.Dictionary<string, string>();
        _dic.Add("uid",uid+"");
        _dic.Add("code",SystemInfo.deviceUniqueIdentifier);
        _dic.Add("type", "1");
        // The header has to be in place before UploadStringAsync starts the request.
        w.Headers.Add("Content-Type", "application/json;charset=utf-8");

        try
        {
            w.UploadStringCompleted += (sender, e) =>
            {
                try
                {
                    if (action!=null)
                    {
                        action(e.Result);
                    }
            
                }
                catch
                {
                    action("");
                }
            };
            w.UploadStringAsync(new Uri(url),"POST",JsonMapper.ToJson(_dic));
            return w;
        }
        catch
        {
            return null;
        }

    }
    /// <summary>
    /// 用户注册
    /// </summary>
    public static UnityWebRequest regist()
    {
        string softwarename = "com.welsaza.vrcontrol";
        // Without a token there is nothing to bind, so callers get null and must check for it.
        if (XAUTHTOKEM == null)
        {
            return null;
        }
        string url = "http://"+IP+"/vrUsDeviceBind/getInfo";
        WWWForm form = new WWWForm();//表单提交方式
        form.AddField("code", SystemInfo.deviceUniqueIdentifier);
        form.AddField("subject", softwarename);
        form.AddField("token", XAUTHTOKEM);
        return UnityWebRequest.Post(url, form);
    }



}
