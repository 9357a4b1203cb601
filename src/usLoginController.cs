/*
 * Handles account login, device authorization and the follow-up loading of the company icon and
 * course list. Start restores saved credentials from PlayerPrefs. If the ping succeeds it logs in
 * again; otherwise it runs the offline check in reg. Login posts the credentials and stores the
 * token on success, then runs reg unless the server rejected the login. reg sets the static
 * authorize code. Update reacts once to each change of that code, either showing an alert or, on
 * 1, switching to the main UI and loading the icon and list. resultUtiBean2 is the JSON shape of
 * the login reply.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
/// <summary>
/// Login reply parsed with JsonUtility; the nested Data and sub hold the token, the user id and the
/// company details.
/// </summary>
public class resultUtiBean2
{

    public string code;
    public string msg;
    public Data data;
    public bool success;
    /// <summary>
    /// Returns null instead of throwing when the text is not valid JSON, so callers must check for
    /// null.
    /// </summary>
    public static resultUtiBean2 CreateResultUtiBean(string text)
    {
        try
        {
            return JsonUtility.FromJson<resultUtiBean2>(text);
        }
        catch (Exception)
        {
            Debug.Log("解析失败");
        }
        return null;
    }
    /// <summary>
    /// Serializable is needed for JsonUtility to fill these nested fields.
    /// </summary>
    [Serializable]
    public class Data
    {
        public int id;
        public string token;
        public sub subordinate;
    }
    [Serializable]
    public class sub
    {
        public string name;
        public string linkman;
        public string icon;

    }
}


public class usLoginController : MonoBehaviour {
    //UI
    public InputField username;
    public InputField password;
    /// <summary>
    /// 授权  0未登录 1已登录 2未授权 3过期
    /// </summary>
    public static int authorize = 0;

    public static usLoginController instance;
    [HideInInspector]
    public string[] subjectList = new string[0];

    void Awake()
    {
       
    }
    // Start is called before the first frame update
    void Start()
    {

        // Reset so the Update switch starts from the logged-out state.
        authorize = 0;
        instance = this;
        {
            // A saved non-empty token marks an earlier successful login, so its credentials are
            // reloaded into webRequestTest.
            if (PlayerPrefs.HasKey("token") && !string.IsNullOrEmpty(PlayerPrefs.GetString("token")))
            {
                webRequestTest.user = PlayerPrefs.GetString("user");
                webRequestTest.pass = PlayerPrefs.GetString("password");
                webRequestTest.XAUTHTOKEM = PlayerPrefs.GetString("token");
                if (webRequestTest.user != "" && webRequestTest.pass != "")
                {
                    // Pings blocks for up to about a second. When online, the path goes through
                    // Login, which then calls reg. When offline, it goes straight to reg with
                    // isonline false, which checks the cached dates.
                    if (Pings())
                    {
                        username.text = webRequestTest.user;
                        StartCoroutine(Login());
                    }
                    else
                    {
                        if (webRequestTest.XAUTHTOKEM != "")
                        {
                            //网络连接异常
                            isonline = false;
                            StartCoroutine(reg());
                        }
                    }


                }
            }
            else
            {
                // Without a token, any cached authorization window is discarded.
                PlayerPrefs.DeleteKey("olddate");
                PlayerPrefs.DeleteKey("enddate");
                PlayerPrefs.DeleteKey("token");
                //未登录
            }
            gongsinameUI.text = PlayerPrefs.GetString("gongsi");
            usernameUI.text = PlayerPrefs.GetString("user");
        }
        

    }
    bool b = false;
    public GameObject mainUI;
    public GameObject loginUI;
    public Text infotext,infotext1;
    public GameObject alart;
    // Update is called once per frame
    bool isrun = true;
    int temp = -1;
    bool isonline = false;
    void Update()
    {
        if (webRequestTest.consoleIP != null && !b)
        {
            b = true;
        }
        // temp holds the last authorize value seen; a change sets isrun, so each case below
        // applies its UI changes once per change rather than every frame.
        if (temp != authorize)
        {
            temp = authorize;
            isrun = true;
        }
        switch (authorize)
        {
            // Set by reg for a "nobuy" reply or for an unsuccessful bind reply.
            case 4:
                if (isrun)
                {
                    alart.SetActive(true);
                    infotext.text = "";
                    infotext1.text = "此设备未授权，请登录授权账户";
                    isrun = false;
                }
                break;
            // Set by reg when the offline dates are missing, expired or unparsable, or when the
            // bind request does not return 200.
            case 2:
                if (isrun)
                {
                    alart.SetActive(true);
                    infotext.text = "";
                    infotext1.text = "此设备未授权";
                    isrun = false;
                }
                break;
            // Set by reg when the server answers "outtime".
            case 3:
                if (isrun)
                {
                    alart.SetActive(true);
                    infotext.text = "";
                    infotext1.text = "版本已到期，请联系技术支持单位！";
                    isrun = false;
                }
                break;
            // On authorization, switches to the main UI and passes the user and password, joined
            // with '#', to SocketMessage.loopsendMasterAction. It then restores the cached course
            // list and loads the icon and the subject list.
            case 1:
                if (isrun)
                {
                    alart.SetActive(false);
                    infotext.text = "";
                    infotext1.text = "";
                    isrun = false;
                    loginUI.SetActive(false);
                    mainUI.SetActive(true);
                    SocketMessage.loopsendMasterAction(400, 0, webRequestTest.user + "#" + webRequestTest.pass, true);
                    // The cached list lets the main UI show courses even when getsubject cannot
                    // fetch a new one offline.
                    if (PlayerPrefs.HasKey("kejianlist"))
                    {
                        resultUtiBean1 r = JsonUtility.FromJson<resultUtiBean1>(PlayerPrefs.GetString("kejianlist"));
                        usLoadkejian.jsonList.data = r.data;
                        usLoadkejian.jsonList.type = r.type;
                    }
                    // LoadImg saved the icon under its URL file name with '*' replaced by '_', so
                    // the same name is rebuilt here.
                    getcompanyicon(Path.GetFileName(PlayerPrefs.GetString("icon")).Replace('*', '_'));
                    getsubject();
                }

                break;
        }

    }
    public void getsubject()
    {
        getsubjectlist();
    }
    /// <summary>
    /// Loads the saved icon from the local resource folder; on failure, icon1 is shown instead and
    /// the settings placeholder Image comes back.
    /// </summary>
    void getcompanyicon(string path)
    {
        StartCoroutine(loadwww(usLoadkejian.getSourcePath()+"/"+path,(obj)=> {
            if (obj!=null)
            {
                // The same texture serves as the main icon and the settings avatar, whose
                // placeholder Image is hidden.
                icon.GetComponentInChildren<RawImage>().texture = (obj as WWW).texture;
                icon.SetActive(true);
                icon1.SetActive(false);
                setupusericon.texture = (obj as WWW).texture;
                setupusericon.transform.GetComponentInChildren<Image>().enabled=false;
            }
            else
            {
                icon.GetComponentInChildren<RawImage>().gameObject.SetActive(false);
                setupusericon.transform.GetComponentInChildren<Image>().enabled = true;
                icon.SetActive(false);
                icon1.SetActive(true);
            }
        }));
    }
    public delegate void callback(object a);
    /// <summary>
    /// Copies the typed credentials before starting Login, whereas login() reuses whatever
    /// webRequestTest already holds.
    /// </summary>
    public void _login()
    {
        webRequestTest.user = username.text;
        webRequestTest.pass = password.text;
        StartCoroutine("Login");
    }
    public void login()
    {
       
        StartCoroutine("Login");
    }

    /// <summary>
    /// Calls back with the finished WWW on success or with null on any error, then disposes it, so
    /// callbacks must take what they need before returning.
    /// </summary>
    IEnumerator loadwww(string path, callback call)
    {
        WWW www = new WWW(path);
        yield return www;
        if (www.isDone && string.IsNullOrEmpty(www.error))
        {
            call(www);
        }
        else
        {
            call(null);

        }
        www.Dispose();
    }
    public RawImage setupusericon;
    IEnumerator Login()
    {

        alart.SetActive(false);
        infotext.text = "正在登录中...";
        using (UnityWebRequest request = webRequestTest.login())
        {
            // A three-second timeout keeps an unreachable server from holding the login screen for
            // long.
            request.redirectLimit = 1;
            request.timeout = 3;
            yield return request.SendWebRequest();
            if (request.responseCode == 200)
            {
                // Any 200 reply counts as online, even if the login itself is then refused.
                isonline = true;
                
                resultUtiBean2 r2 = resultUtiBean2.CreateResultUtiBean(request.downloadHandler.text);
                if (r2 != null && r2.success)
                {
                    
                    webRequestTest.XAUTHTOKEM = r2.data.token;
                    webRequestTest.uid= r2.data.id;
                    // If linkman contains '#', the text before the first '#' is used as gongsiname
                    // instead of the company name.
                    if (!r2.data.subordinate.linkman.Contains("#"))
                    {
                        gongsiname = r2.data.subordinate.name;
                    }
                    else
                    {
                        gongsiname = r2.data.subordinate.linkman.Split('#')[0];
                    }
                    // Downloads the company icon into the resource folder so getcompanyicon can
                    // load it when authorization succeeds.
                    StartCoroutine("LoadImg", r2.data.subordinate.icon);

                    // Saved so the next Start can log in again or fall back to the offline check.
                    PlayerPrefs.SetString("user", webRequestTest.user);
                    PlayerPrefs.SetString("password", webRequestTest.pass);
                    PlayerPrefs.SetString("token", webRequestTest.XAUTHTOKEM);
                    PlayerPrefs.SetString("gongsi", gongsiname);
                    PlayerPrefs.SetString("icon", r2.data.subordinate.icon);
                    password.text = "";

                }
                else
                {
                    // A reply that cannot be parsed is reported as a connection failure, and reg
                    // is skipped on this path.
                    string msg = r2 != null ? r2.msg : "网络连接失败";
                    Debug.Log(msg);
                    alart.SetActive(true);
                    infotext.text = msg;
                    yield break;
                }
            }
            else
            {
                // A network failure still goes on to reg, which then uses the offline date check
                // because isonline is false.
                isonline = false;
                Debug.Log(request.responseCode);
                alart.SetActive(true);
                infotext.text = "网络连接失败";
            }
        }
        // Reached after a successful login or a non-200 reply.
        StartCoroutine(reg());
    }
    public void logout()
    {
        authorize = 0;
        webRequestTest.uid = -1;
        loginUI.SetActive(true);
        alart.SetActive(false);
        infotext.text = "";
        PlayerPrefs.DeleteKey("kejianlist");
        PlayerPrefs.SetInt("login", 0);
        PlayerPrefs.DeleteKey("token");
        PlayerPrefs.DeleteKey("user");
        PlayerPrefs.DeleteKey("password");
        PlayerPrefs.DeleteKey("olddate");
        PlayerPrefs.DeleteKey("enddate");



    }
    string gongsiname = "";
    public Text gongsinameUI, usernameUI;
    public GameObject icon,icon1;
    public void getgongsiname()
    {
        gongsinameUI.text = PlayerPrefs.GetString("gongsi");
        usernameUI.text = PlayerPrefs.GetString("user");
    }
    /// <summary>
    /// When offline, only a cached list is shown. When online, the list is posted through
    /// webRequestTest._getsubjectlist and handled in its callback.
    /// </summary>
    void getsubjectlist()
    {
        
        if (!isonline)
        {
            if (PlayerPrefs.HasKey("kejianlist"))
            {
                GameObject.Find("Function").GetComponent<Explorer>().refresh();
            }
            return;
        }
        
        // An empty string means the request failed, and then the cached list is shown if there is
        // one.
        webRequestTest._getsubjectlist((s)=> {
            Debug.Log(s);
            if (s != "")
            {
                // A reply with data replaces the static list, is cached in PlayerPrefs for offline
                // use and starts LoadImg for each non-empty picture.
                usLoadkejian.kejianJson kj = JsonUtility.FromJson<usLoadkejian.kejianJson>(s);
                if (kj.data!=null)
                {
                    usLoadkejian.jsonList = new usLoadkejian.kejianJson();
                    usLoadkejian.jsonList.data = kj.data;
                    usLoadkejian.jsonList.type = kj.type;
                    PlayerPrefs.SetString("kejianlist", s);

                    foreach (usLoadkejian.json v in usLoadkejian.jsonList.data)
                    {
                        if (v.pic!="")
                        {
                            StartCoroutine("LoadImg", v.pic);
                        }
                     
                    }

                    GameObject.Find("Function").GetComponent<Explorer>().refresh();
                }
                else
                {
                    Debug.Log("data is null");
                }
            }
            else
            {
                if (PlayerPrefs.HasKey("kejianlist"))
                {
                    GameObject.Find("Function").GetComponent<Explorer>().refresh();
                }
            }             
        });
        
    }
  
    /// <summary>
    /// Saves the file at the given URL into the resource folder, named after the URL's last segment
    /// with '*' turned into '_'; replies other than 200 are ignored.
    /// </summary>
    IEnumerator LoadImg(string name)
    {
        if (name == null)
        {
            yield break;
        }
        UnityWebRequest m_webRequest = UnityWebRequest.Get(name);
        m_webRequest.timeout = 30;
        yield return m_webRequest.SendWebRequest();
        if (!m_webRequest.isNetworkError)
        {
            if (m_webRequest.responseCode == 200)
            {
                byte[] bytes = m_webRequest.downloadHandler.data;
                File.WriteAllBytes(usLoadkejian.CreateDirectoryRecursive("/resource/")+"/"+Path.GetFileName(name.Replace('*', '_')), bytes);
            }
        }
        else
        {
            Debug.Log(m_webRequest.isNetworkError);
        }
        m_webRequest.Dispose();
    }
    /// <summary>
    /// Busy-waits on the calling thread for up to about 1000 ms for a ping to the host saved under
    /// "pingip". A timeout or a time of -1 sets isonline to false and returns false.
    /// </summary>
    bool Pings()
    {
        var ping = new Ping(PlayerPrefs.GetString("pingip", "203.0.113.10"));
        double timeDiff = 0;
        DateTime tsNow = DateTime.Now;
        while (!ping.isDone)
        {
            if ((timeDiff = ExecDateDiff(tsNow, DateTime.Now)) > 1000)
            {
                Debug.Log("连接失败 : " + timeDiff);
                isonline = false;
                return false;
            }
        }
        if (ping.isDone)
        {
            if (ping.time == -1)
            {
                isonline = false;
                Debug.Log("连接失败 : " + ping.time);
                return false;
            }
            else
            {
                Debug.Log("连接成功:" + timeDiff);
                return true;
            }
        }
        else
        {
            ping.DestroyPing();
            return false;
        }
   
    }
    /// <summary>
    /// Absolute difference in milliseconds, whatever the argument order.
    /// </summary>
    double ExecDateDiff(DateTime dateBegin, DateTime dateEnd)
    {
        TimeSpan ts1 = new TimeSpan(dateBegin.Ticks);
        TimeSpan ts2 = new TimeSpan(dateEnd.Ticks);
        TimeSpan dtNow = ts2.Subtract(ts1).Duration();
        return dtNow.TotalMilliseconds;
    }
    /// <summary>
    /// Resets authorize to 0, then sets it from either the cached dates (offline) or the bind
    /// service (online).
    /// </summary>
    public IEnumerator reg()
    {
        authorize = 0;
        if (!isonline)//离线情况下验证使用
        {
            // Offline use is allowed only inside the saved window: olddate at or before now, and
            // enddate after now. For example, an olddate of yesterday and an enddate next month
            // give 1.
            if (PlayerPrefs.HasKey("olddate") && PlayerPrefs.HasKey("enddate") && (!string.IsNullOrEmpty(PlayerPrefs.GetString("enddate")) && !string.IsNullOrEmpty(PlayerPrefs.GetString("olddate"))))
            {//是否有有效时间
                Debug.Log(PlayerPrefs.GetString("enddate"));
                try
                {
                    if (DateTime.Parse(PlayerPrefs.GetString("olddate")) <= DateTime.Now && DateTime.Parse(PlayerPrefs.GetString("enddate")) > DateTime.Now)
                    {
                        // Moving olddate up to now means a clock later set back before this check
                        // fails the olddate <= now test.
                        PlayerPrefs.SetString("olddate", DateTime.Now.ToString());
                        Debug.Log(("已授权"));
                        authorize = 1;
                        yield break;
                    }
                    else
                    {
                        Debug.Log(("已经过期"));
                        authorize = 2;
                        PlayerPrefs.DeleteKey("olddate");
                        PlayerPrefs.DeleteKey("enddate");
                    }
                }
                catch (Exception)
                {
                    // An unparsable date counts as unauthorized and clears the window.
                    Debug.Log(("未授权"));
                    authorize = 2;
                    PlayerPrefs.DeleteKey("olddate");
                    PlayerPrefs.DeleteKey("enddate");
                }
            }
            else
            {
                Debug.Log(("未授权"));
                authorize = 2;
                PlayerPrefs.DeleteKey("olddate");
                PlayerPrefs.DeleteKey("enddate");
            }
            yield break;
        }
        // regist returns null when no token is held, and authorize then stays 0.
        using (UnityWebRequest request = webRequestTest.regist())
        {
            if (request == null)
            {
                yield break;
            }
            request.timeout = 3;
            yield return request.SendWebRequest();
            if (request.responseCode == 200)
            {

                // r.data is either a status word or, when authorized, the end date kept for later
                // offline checks.
                resultUtiBean0 r = resultUtiBean0.CreateResultUtiBean(request.downloadHandler.text);
                if (r.success)
                {
                    if (r.data == "outtime")//授权过期
                    {
                        Debug.Log("授权已过期");
                        PlayerPrefs.DeleteKey("olddate");
                        PlayerPrefs.DeleteKey("enddate");
                        PlayerPrefs.DeleteKey("token");
                        authorize = 3;
                    }
                    else if (r.data == "nobuy")
                    {
                        PlayerPrefs.DeleteKey("olddate");
                        PlayerPrefs.DeleteKey("enddate");
                        PlayerPrefs.DeleteKey("token");
                        Debug.Log("未授权");
                        authorize = 4;

                    }
                    else
                    {
                        Debug.Log("已授权");
                        PlayerPrefs.SetString("olddate", DateTime.Now.ToString());
                        // Stored as enddate, so it must be a value DateTime.Parse accepts for the
                        // offline check to pass later.
                        PlayerPrefs.SetString("enddate", r.data);
                        authorize = 1;
                    }
                }
                else
                {

                    if (authorize!=1)
                    {
                        authorize = 4;
                        PlayerPrefs.DeleteKey("olddate");
                        PlayerPrefs.DeleteKey("enddate");
                        PlayerPrefs.DeleteKey("token");
                    }

                }
            }
            else
            {
                // Any non-200 reply, including a timeout, is treated as unauthorized and also
                // clears the token.
                Debug.LogError(request);
                authorize = 2;
                PlayerPrefs.DeleteKey("olddate");
                PlayerPrefs.DeleteKey("enddate");
                PlayerPrefs.DeleteKey("token");
            }
        }
    }

}
