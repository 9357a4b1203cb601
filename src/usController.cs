/*
 * Drives a control panel for connected VR devices, keeping a free/controlled mode flag and the
 * held package name as static state and turning clicks into numbered actions sent through
 * SocketMessage. Start forces controlled mode, assigns the default package, opens the socket, then
 * calls setMode, whose flip leaves the panel in free mode and reports it. A button stores a
 * command key with setCom; openAler shows a confirmation for it, and sendCom sends it to the
 * checked devices or to currentPN. OnGUI enables or greys out buttons on every GUI event from the
 * online count, the mode and the selected key.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
public class usController : MonoBehaviour
{
    /// <summary>
    /// Set to the running instance in Start; null until then.
    /// </summary>
    public static usController uscontroller;
    public Text modeText;
    public Animator huakuai;
    public Text updaterText;
    public Text shutdownText;
    public Text rebootText;
    public Text volText;
    public Text pauseText;
    public Text pauseMenuText;
    public Text comalerinfo;
    public Text modeAler;
    public GameObject settingUI;
    public GameObject playlistUI;
    /// <summary>
    /// Static flags shared with other classes: exited is raised on quit, isfree is true in free
    /// mode and false in controlled mode, and isPause follows the last pause or resume sent.
    /// </summary>
    public static bool exited = false;
    public static bool isfree = true;
    public static bool isPause = false;
    public GameObject controlinfo;
    public GameObject you; public GameObject wu;
    public GameObject you1; public GameObject wu1;
    public GameObject bar;
    public Transform controlPanel;
    public Transform controlPanel1;
    public Transform controlPanel2;
    public Slider slider;
    public GameObject backmenuinfo;
    public GameObject modeinfo;
    public GameObject audioAlert;
    public Toggle modebut;
    public RawImage valUI;
    public Texture isvalUI;
    public Texture novalUI;
    /// <summary>
    /// Text form of isfree, sent with action 20 in setMode.
    /// </summary>
    private string Msgname = "False";
    /// <summary>
    /// Selected command key set by setCom. The empty string means nothing is selected and lets
    /// every panel button stay active.
    /// </summary>
    private string com = "";
    private static string mholdapp;
    /// <summary>
    /// True between sliderStartDrag and sliderEndDrag, so a drag sends only once.
    /// </summary>
    private bool isStartDrag;
    public static string holdapp
    {
        get { return mholdapp; }                 // 获取当前值
        set              // 设置新值
        {
            // Sends only when the value actually changes and the panel is in controlled mode: it
            // clears isPause, sends action 31 and then action 11 with the new package name. In
            // free mode the value is stored without sending.
            if(mholdapp != value)
            {
                if (usController.isfree == false)
                {
                    isPause = false;
                    SocketMessage.loopsendMasterAction(31, 0, "", false);
                    SocketMessage.loopsendMasterAction(11, 0, value, true);
                }
            }
            mholdapp = value;
        }
    }
    public string currentPN;
    void Awake()
    {

    }
    // Use this for initialization
    void Start()
    {
        //设备屏幕常亮
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        uscontroller = this;
        exited = false;
        // isfree must be false here: the holdapp assignment below then takes the setter's send
        // path, and setMode's flip leaves the panel in free mode, which action 20 then reports.
        isfree = false;
        isPause = false;
        holdapp = "com.picovrtob.vrlauncher";
        SocketMessage.linkSocket();
        setMode();
        SocketMessage.loopsendMasterAction(20,0, usController.isfree.ToString(), true);
    }
    private void OnDisable()
    {
        // Stopping the countdown coroutines here leaves shutdownText or rebootText on the last
        // number shown.
        StopAllCoroutines();
    }
    private void OnGUI()
    {
        // With no device online or in free mode, every control is disabled and the selection is
        // cleared, so a later switch to controlled mode starts with no command chosen.
        if (OnLineState.onLineState.onlineCount() == 0 || usController.isfree)
        {
            com = "";
            foreach (Button button in controlPanel.GetComponentsInChildren<Button>())
            {
                button.interactable = false;
                button.GetComponentInChildren<Text>().color = new Color(1, 1, 1, 0.2f);
            }
            foreach (Button button in controlPanel2.GetComponentsInChildren<Button>())
            {
                button.interactable = false;
            }
            foreach(GameObject go in buttons)
            {
                go.SetActive(false);
            }
        }
        else
        {
            foreach (Button button in controlPanel.GetComponentsInChildren<Button>())
            {
                // When a command is selected, only buttons whose selectState key equals it stay
                // active at alpha 0.5, and the rest fade to 0.2. For example, after
                // setCom("reset") only the matching button can be pressed until com changes.
                if (com == "" || button.GetComponent<selectState>().com == com)
                {
                    button.interactable = true;
                    button.GetComponentInChildren<Text>().color = new Color(1, 1, 1, 0.5f);
                }
                else
                {
                    button.interactable = false;
                    button.GetComponentInChildren<Text>().color = new Color(1, 1, 1, 0.2f);
                }

            }
            // controlPanel1 buttons are enabled in controlled mode whatever the selection.
            foreach (Button button in controlPanel1.GetComponentsInChildren<Button>())
            {
                button.interactable = true;
                button.GetComponentInChildren<Text>().color = new Color(1, 1, 1, 0.5f);
            }
            foreach (Button button in controlPanel2.GetComponentsInChildren<Button>())
            {
                if (com == "" || button.GetComponent<selectState>().com == com)
                {
                    button.interactable = true;
                }
                else
                {
                    button.interactable = false;
                }
            }
        }
    }

    /// <summary>
    /// Sends action 301 ten times with the given code and the user and pass values joined by a
    /// comma. The first send is immediate; curTime then restarts at 1 and must reach 5, so sends
    /// are about four seconds apart.
    /// </summary>
    private System.Collections.IEnumerator sendupdater(int par)
    {
        float curTime = 0;
        int total = 0;
        while(total <10)
        {
            if(curTime == 0 || curTime >= 5)
            {
                curTime = 1;
                SocketMessage.sendMasterAction(301,par,webRequestTest.user+","+webRequestTest.pass);
                total++;
            }
            else
            {
                curTime+=Time.deltaTime;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Sends action 300 with code 1 seven times: the first at once, then about one second apart,
    /// since curTime restarts at 1 and must reach 2.
    /// </summary>
    private System.Collections.IEnumerator sendshutdown()
    {
        float curTime = 0;
        int total = 0;
        while (total <=6)
        {
            if (curTime == 0 || curTime >= 2)
            {
                curTime = 1;
                SocketMessage.sendMasterAction(300, 1,"");
                total++;
                // The label counts 5, 4 … 0 after the first six sends. On the seventh, total is 7
                // and the label briefly becomes -1, then is replaced by the button text before the
                // loop breaks.
                shutdownText.text = (6-total) + "";
                Debug.Log(total);
                if (total > 6)
                {
                    shutdownText.text = "关闭头盔";
                    break;
                }
            }
            else
            {
                curTime += Time.deltaTime;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Same timing and countdown as sendshutdown, but with action code 0 and rebootText.
    /// </summary>
    private System.Collections.IEnumerator sendreboot()
    {
        float curTime = 0;
        int total = 0;
        while (total <= 6)
        {
            if (curTime == 0 || curTime >= 2)
            {
                curTime = 1;
                SocketMessage.sendMasterAction(300, 0,"");
                total++;
                rebootText.text = (6-total) + "";
                if (total > 6)
                {
                    rebootText.text = "重启头盔";
                    break;
                }
            }
            else
            {
                curTime += Time.deltaTime;
            }
            yield return null;
        }
    }

    public void reboot()
    {
        // Setting the default package first can trigger the holdapp setter's sends in controlled
        // mode before the countdown starts. The coroutine is started by name, so the string must
        // match the method name.
        holdapp = "com.picovrtob.vrlauncher";
        StartCoroutine("sendreboot");
    }

    public void shutdown()
    {
        holdapp = "com.picovrtob.vrlauncher";
         StartCoroutine("sendshutdown");
    }

    public void updataAPPs()
    {
        // These four buttons send action 301 with codes 1, 0, 2 and 3, with no target list.
        SocketMessage.sendMasterAction(301, 1,"");
    }
    public void closeupdataAPPs()
    {
        SocketMessage.sendMasterAction(301, 0,"");
    }

    public void outlineupdataAPPs()
    {
        SocketMessage.sendMasterAction(301, 2, "");
    }
    public void closeoutlineupdataAPPs()
    {
        SocketMessage.sendMasterAction(301, 3, "");
    }

    /// <summary>
    /// Pausing sends action 31 with code 0, and resuming sends action 32. pauseMenu differs: it
    /// pauses with code 1 and resumes with action 31 code 0.
    /// </summary>
    public void pause(bool pause)
    {
        if (pause)
        {
            isPause = true;
            pauseText.text = "继续课程";
            //暂停
            SocketMessage.loopsendMasterAction(31, 0, "", true);
        }
        else
        {
            isPause = false;
            pauseText.text = "暂停课程";
            //继续播放
            SocketMessage.loopsendMasterAction(32, 0, "", true);
        }
    }

    public void pauseMenu(bool pause)
    {
        if (pause)
        {
            isPause = true;
            pauseMenuText.text = "继续课程";
            //暂停
            SocketMessage.loopsendMasterAction(31, 1, "", true);
        }
        else
        {
            isPause = false;
            pauseMenuText.text = "暂停课程";
            SocketMessage.loopsendMasterAction(31, 0, "", true);
        }
    }

    public void reset()
    {
        SocketMessage.sendMasterAction(302,0,"");
    }
    public void setvolume(BaseEventData eventData)
    {
        // The int cast truncates the slider value, so 37.8 sends 37 while the label shows 37.8.
        SocketMessage.sendMasterAction(303,(int)slider.value,"");
        volText.text = slider.value.ToString();
    }
    #region 用户登陆登出选择不同的登陆方式
    public void setUserLogin()
    {
        SocketMessage.sendMasterAction(306,0,"");
    }

    public void setUserLoginout()
    {
        SocketMessage.sendMasterAction(307,0,"");
    }
    #endregion
    #region 选择设备设置
    /// <summary>
    /// Same as pause and pauseMenu, but passes pn as the target string instead of an empty one.
    /// </summary>
    public void Apause(bool pause,string pn)
    {
        if (pause)
        {
            isPause = true;
            pauseText.text = "继续课程";
            //暂停
            SocketMessage.loopsendMasterAction(31, 0, pn, true);
        }
        else
        {
            isPause = false;
            pauseText.text = "暂停课程";
            //继续播放
            SocketMessage.loopsendMasterAction(32, 0, pn, true);
        }
    }

    public void ApauseMenu(bool pause,string pn)
    {
        if (pause)
        {
            isPause = true;
            pauseMenuText.text = "继续课程";
            //暂停
            SocketMessage.loopsendMasterAction(31, 1, pn, true);
        }
        else
        {
            isPause = false;
            pauseMenuText.text = "暂停课程";
            SocketMessage.loopsendMasterAction(31, 0, pn, true);
        }

    }

    public void equreset(string pn)
    {
        SocketMessage.sendMasterAction(302, 0, pn);
    }

    /// <summary>
    /// Started from sendCom. Makes the same seven sends about one second apart as sendreboot,
    /// addressed to pn, without touching any label.
    /// </summary>
    public IEnumerator Asendreboot(string pn)
    {
        float curTime = 0;
        int total = 0;
        while (total <= 6)
        {
            if (curTime == 0 || curTime >= 2)
            {
                curTime = 1;
                SocketMessage.sendMasterAction(300, 0, pn);
                total++;
                if (total > 6)
                {
                    break;
                }
            }
            else
            {
                curTime += Time.deltaTime;
            }
            yield return null;
        }
    }

    public IEnumerator Asendshutdown(string pn)
    {
        float curTime = 0;
        int total = 0;
        while (total <= 6)
        {
            if (curTime == 0 || curTime >= 2)
            {
                curTime = 1;
                SocketMessage.sendMasterAction(300, 1, pn);
                total++;
                Debug.Log(total);
                if (total > 6)
                {
                    break;
                }
            }
            else
            {
                curTime += Time.deltaTime;
            }
            yield return null;
        }
    }
    /// <summary>
    /// Only updates the display: the label gets a percent sign, and the icon switches to novalUI at
    /// exactly 0 and to isvalUI otherwise.
    /// </summary>
    public void Asetvolume(float a)
    {
        volText.text = a+"%";
        if(a==0)
        {
            valUI.texture = novalUI;
        }
        else
        {
            valUI.texture = isvalUI;
        }
    }
    public void sliderStartDrag()
    {
        isStartDrag = true;
    }
    public void sliderEndDrag()
    {
        // sendCom runs before the flag is cleared, and it dispatches whatever key is selected, not
        // only a volume key.
        sendCom();
        isStartDrag = false;
    }
    public void clickSlider(Slider slider)
    {
        // A click during a drag sends nothing, leaving the single send to sliderEndDrag.
        if(!isStartDrag)
        {
            sendCom();
        }
    }
    public void AsendVolume(string pn)
    {
        SocketMessage.sendMasterAction(303, (int)slider.value, pn);
    }
    public void AsetUserLogin(int com, string pn)
    {
        SocketMessage.sendMasterAction(306, com, pn);
    }
    #endregion

    void OnApplicationQuit()
    {
        // On quit, the mode is reported as free, any running cast is ended, and exited is raised
        // for other classes.
        SocketMessage.loopsendMasterAction(20, 0, "True",true);
        getSceneImage(null);
        exited = true;
    }

    public void initModeAler(bool b)
    {
        // b is the toggle's new state: true selects the text for entering controlled mode, false
        // the text for leaving it.
        if(b)
        {
            modeAler.text = "切换到管控模式后，学员将无法选择课件，" + "\n" + "确定切换吗?";
        }
        else
        {
            modeAler.text = "关闭管控模式后，学员将无法使用管控功能，" + "\n" + "确定切换吗?";
        }
    }

    public void canelModeAler()
    {
        // When the prompt is cancelled, puts the toggle back to match the current mode: off in
        // free mode, on in controlled mode.
        if (usController.isfree)
        {
            modebut.isOn = false;
        }
        else
        {
            modebut.isOn = true;
        }
       
    }

    public void setMode()
    {
        // Each call flips the mode, so two calls restore it. The new state goes out as action 20,
        // then action 11 is sent with the default package, and the UI shows controlled mode when
        // isfree is now false.
        usController.isfree = !usController.isfree;
        Msgname = usController.isfree.ToString();
        SocketMessage.loopsendMasterAction(20, 0, Msgname, false);
        SocketMessage.loopsendMasterAction(11, 0, "com.picovrtob.vrlauncher", true);
        setModeUI(!usController.isfree);
        
    }

    private void setModeUI(bool b)
    {
        
        // The controlled branch only swaps you1 and wu1. you, wu and bar change only in the free
        // branch, which also closes the course state in tuijian.
        if (b)
        {
            you1.SetActive(true);
            wu1.SetActive(false);
            modebut.isOn = true;
            tuijian.GetTuijian.getAllList(true);
        }
        else
        {
            you.SetActive(false);
            wu.SetActive(true);
            you1.SetActive(false);
            wu1.SetActive(true);
            tuijian.GetTuijian.closeCourseState();
            bar.SetActive(false);
            modebut.isOn = false;
            tuijian.GetTuijian.getAllList(false);
        }
        
    }

    public void setbar()
    {
        // The bar toggles only while a cast is running or a non-default package is held; otherwise
        // it is forced hidden.
        if(OnLineState.toupingId!=-1 || usController.holdapp != "com.picovrtob.vrlauncher")
        {
            bar.SetActive(!bar.activeSelf);
        }
        else
        {
            bar.SetActive(false);
        }
    }

    //选择了对应的按钮
    public void setCom(string _com)
    {
        com = _com;
    }
    public GameObject[] buttons;
    //开启提示框
    public void openAler()
    {
        if (com == "")
        {
            return;
        }
        // Keys without a capital A need at least one checked device, so "reset" with nothing
        // checked shows the warning. A-keys such as "Areset" target currentPN and skip this check.
        // The match is case-sensitive, so "valume" also needs a selection.
        if (!com.Contains("A") && OnLineState.onLineState.getCheck().Count == 0)
        {
            comalerinfo.text = "请选择至少一个VR设备后重新尝试！";
            comalerinfo.transform.parent.parent.gameObject.SetActive(true);
            return;
        }
        // Most keys fill the confirmation text and open its grandparent panel, while volume keys
        // open audioAlert instead. Login and logout warn differently while a non-default package
        // is held in controlled mode.
        switch (com)
        {
            case "login":
                if(!usController.isfree && usController.holdapp!="com.picovrtob.vrlauncher")
                {
                    comalerinfo.text = "课程播放中，请结束播放后重新尝试!";
                }
                else
                {
                    comalerinfo.text = "点击确定后，学员在设备端需重新进行登录，确定要进行登录管控吗?";
                }
                comalerinfo.transform.parent.parent.gameObject.SetActive(true);
                break;
            case "fuwei":
                comalerinfo.text = "确定复位头盔视角?";
                comalerinfo.transform.parent.parent.gameObject.SetActive(true);
                break;
            case "valume":
                audioAlert.SetActive(true);
                break;
            case "reset":
                comalerinfo.text = "确定重启头盔?";
                comalerinfo.transform.parent.parent.gameObject.SetActive(true);
                break;
            case "shut":
                comalerinfo.text = "确定关闭头盔?";
                comalerinfo.transform.parent.parent.gameObject.SetActive(true);
                break;
            case "Alogin":
                if (!usController.isfree && usController.holdapp != "com.picovrtob.vrlauncher")
                {
                    comalerinfo.text = "课程播放中，请结束播放后重新尝试!";
                }
                else
                {
                    comalerinfo.text = "点击确定后，学员在设备端需重新进行登录，确定要进行登录管控吗?";
                }
                    comalerinfo.transform.parent.parent.gameObject.SetActive(true);
                break;
            case "logout":
            case "Alogout":
                if (!usController.isfree && usController.holdapp != "com.picovrtob.vrlauncher")
                {
                    comalerinfo.text = "课程播放中，确定要退出登录吗?";
                }
                else
                {
                    comalerinfo.text = "点击确定后，学员在设备端需重新进行登录，确定要进行退出登录吗?";
                }
                comalerinfo.transform.parent.parent.gameObject.SetActive(true);
                break;
            case "Avalume":
                audioAlert.SetActive(true);
                break;
            case "Afuwei":
                comalerinfo.text = "确定复位头盔视角?";
                comalerinfo.transform.parent.parent.gameObject.SetActive(true);
                break;
            case "Areset":
                comalerinfo.text = "确定重启头盔?";
                comalerinfo.transform.parent.parent.gameObject.SetActive(true);
                break;
            case "Ashut":
                comalerinfo.text = "确定关闭头盔?";
                comalerinfo.transform.parent.parent.gameObject.SetActive(true);
                break;
            default:
                break;
        }
    }
    //发送消息
    public void sendCom()
    {
        if (com == "")
        {
            return;
        }
        List<string> s = OnLineState.onLineState.getCheck();
        // Checked device ids are joined with commas, so ["3","5"] becomes "3,5". A-keys ignore
        // this list and use currentPN. Login keys pass 0 and logout keys pass 1 to AsetUserLogin.
        string str = string.Join(",", s.ToArray());
        switch (com)
        {
            case "valume":
                AsendVolume(str);
                break;
            case "login":
                AsetUserLogin(0, str);
                break;
            case "logout":
                AsetUserLogin(1, str);
                break;
            case "fuwei":
                equreset(str);
                break;
            case "reset":
                StartCoroutine(Asendreboot(str));
                break;
            case "shut":
                StartCoroutine(Asendshutdown(str));
                break;
            case "Alogin":
                AsetUserLogin(0, currentPN);
                break;
            case "Alogout":
                AsetUserLogin(1, currentPN);
                break;
            case "Avalume":
                AsendVolume(currentPN);
                break;
            case "Afuwei":
                equreset(currentPN);
                break;
            case "Areset":
                StartCoroutine(Asendreboot(currentPN));
                break;
            case "Ashut":
                StartCoroutine(Asendshutdown(currentPN));
                break;
            default:
                break;
        }
    }
    //结束全部播发
    public void getSceneImage(GameObject bar)
    {
        // Does nothing unless a cast is active, that is, toupingId is not -1. It sends action 200
        // with code 1 for the casting device number and clears the cast state in OnLineState and
        // usUDPServ. When bar is given, it also hides three bar buttons found by child name.
        if (OnLineState.toupingId != -1)
        {
            SocketMessage.loopsendMasterAction(200, 1, SocketUDP.socketUDP.toupingequipmentNum, true);
            OnLineState.toupingId = -1;
            usUDPServ.instance.iscast = false;
            if (bar != null)
            {
                bar.transform.Find("分辨率按钮").gameObject.SetActive(false);
                bar.transform.Find("关闭投屏按钮").gameObject.SetActive(false);
                bar.transform.Find("全屏按钮").gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// When boo is true, controlinfo and modeText are hidden. The info text is chosen from the mode
    /// and the held package, and Invoke hides it after two seconds, looking the method up by name.
    /// </summary>
    private void showcontrolinfo(bool boo)
    {
        controlinfo.SetActive(!boo);
        modeText.gameObject.SetActive(!boo);
        modeinfo.SetActive(true);
        if (boo)
        {
            if(usController.isfree && usController.holdapp != "com.picovrtob.vrlauncher")
            {
                modeinfo.GetComponentInChildren<Text>().text = "请首先结束课程";
            }
            else
            {
                modeinfo.GetComponentInChildren<Text>().text = "控制所有设备";
            }
            
        }
        else
        {
            modeinfo.GetComponentInChildren<Text>().text = "所有设备不被控制";
        }
        //关闭提示按钮
        Invoke("closecontrolinfo", 2f);
    }

    private void closecontrolinfo()
    {
        modeinfo.SetActive(false);
    }

    public void showbackmeuninfo()
    {
        backmenuinfo.SetActive(false);
    }

    public void setuser()
    {
        // Sends action 400 with the user and pass values joined by '#'.
        SocketMessage.sendMasterAction(400,0, webRequestTest.user+"#"+webRequestTest.pass);
    }

    public void setting(bool b)
    {
        // Shows either the settings UI or the playlist, not both.
        settingUI.SetActive(b);
        playlistUI.SetActive(!b);
    }

    private int currentPageIndex;
    public Toggle zhongkong;
    public Toggle kecheng;
    public void setCurrentPageIndex(int i)
    {
        // The page index is recorded only while one of the two toggles is on, so closeSetupPage
        // can turn that toggle back on. Indexes other than 0 and 1 restore nothing.
        if (zhongkong.isOn || kecheng.isOn)
        {
            currentPageIndex = i;
        }
    }
    public void closeSetupPage()
    {
        if(currentPageIndex == 0)
        {
            zhongkong.isOn = true;
        }
        else if(currentPageIndex == 1)
        {
            kecheng.isOn = true;
        }
    }
}
