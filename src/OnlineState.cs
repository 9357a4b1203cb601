/*
 * Keeps a per-seat headset status table, olsi, in step with a grid of headset entries cloned from
 * the equip template, and updates it from status messages. The seat count comes from the
 * PlayerPrefs key "EquipCount" (20 when unset) or from setEquipCount, and createEquips rebuilds
 * both the clones and olsi to that size. Status JSON arrives through
 * MasterActionDisposeMessage.doSetEquipmentAndIP, which OnEnable and Start subscribe to and
 * OnDisable drops. doSetEquipment writes each message into the olsi entry for its seat and
 * remembers serial-to-seat pairs in findId. The other methods read or set the clones' selection
 * toggles.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class OnLineState : MonoBehaviour
{
    static object thisLock = new object();
    public Equipment equip;
    public Equipment equip1;
    public InputField equipInput;

    /// <summary>
    /// Static, so the table outlives this component; index i holds seat i+1, and the writes shown
    /// here all hold lock(olsi).
    /// </summary>
    public static List<OnLineStateInfo> olsi = new List<OnLineStateInfo>();//设备状态
    /// <summary>
    /// Live clones made by createEquips; they are destroyed and rebuilt on each call.
    /// </summary>
    List<GameObject> equipList = new List<GameObject>();
    List<GameObject> equipList1 = new List<GameObject>();
    /// <summary>
    /// 已经安装的设备列表 key线控账号 value 设备ID
    /// </summary>
    Dictionary<string, string> findId = new Dictionary<string, string>();
    public Transform content1;
    bool isEditing = false;
    public Text onlineNumText;
    /// <summary>
    /// Current seat count, kept equal to the value saved under "EquipCount" by the callers of
    /// createEquips.
    /// </summary>
    public static int EquipCount;
    /// <summary>
    /// -1 means no cast headset; otherwise it is the seat id whose clone gets isruntouping set in
    /// createEquips.
    /// </summary>
    public static int toupingId = -1;//投屏头盔

    public GameObject setlist1;
    public GameObject setlist2;
    public bool isShowInfo = false;
    /// <summary>
    /// Write-only: only false has an effect, hiding devinfoui and clearing isShowInfo; true is
    /// ignored.
    /// </summary>
    public bool showInfo// 头盔详情显示
    {
        set
        {
            if (value == false)
            {
                devinfoui.SetActive(false);
                isShowInfo = false;
            }

        }
    }
    public GameObject devinfoui;
    /// <summary>
    /// Holds the most recently enabled instance for static access.
    /// </summary>
    public static OnLineState onLineState;
    public HeartBeatTimer heart;
    private void OnEnable()//开机时
    {
        onLineState = this;
        int len = 20;
        //读取设备数量
        if (PlayerPrefs.HasKey("EquipCount"))
        {
            len = PlayerPrefs.GetInt("EquipCount");//设备数量
        }
        EquipCount = len;
        // Writing the value back stores the default 20 on first run.
        PlayerPrefs.SetInt("EquipCount", len);

        // olsi is emptied first so createEquips refills it with fresh offline entries for every
        // seat, ids "1" to len.
        lock (olsi)
        {
            olsi.Clear();
        }

        createEquips(len);//创建设备
        setDevNumText();
        registerEventHandler();
    }

    public void setDevNumText()
    {
        equipInput.text = EquipCount + "";

    }



    void Start()
    {
        // OnEnable has already subscribed; removing before adding leaves exactly one
        // doSetEquipment handler instead of two.
        unRegisterEventHandler();
        registerEventHandler();
        // Created here and stopped in OnApplicationQuit.
        heart =new HeartBeatTimer();

    }

    private void OnDisable()
    {
        unRegisterEventHandler();
    }

    void Update()
    {




    }

    private void OnApplicationQuit()
    {
        heart.stop();
    }

    public void closeInfo()
    {

        isShowInfo = false;
    }

    /// <summary>
    /// 统计当前在线设备数量
    /// </summary>
    public int onlineCount()
    {
        int s = 0;
        // Counts entries whose onLineState is true; doSetEquipment sets it on a status message and
        // clears it on "close".
        foreach (var o in olsi)
        {
            if (o.onLineState)
            {
                s++;
            }

        }

        return s;

    }

    /// <summary>
    /// 创建设备
    /// </summary>
    /// <param name="len"></param>
    public void createEquips(int len)
    {

        // Old clones are destroyed first, so equipList holds only this call's len clones.
        foreach (var s in equipList)
        {
            Destroy(s);
        }
        equipList.Clear();
        for (int i = 0; i < len; i++)
        {
            // The template's fields are set before each Instantiate, so the clone is made carrying
            // seat number i+1 and an empty equipmentNum.
            equip.id = i + 1;
            equip.equipmentNum = "";

            equip.equipmentIDText.text = (i + 1) + "";
            // The template's flag is reset for each clone, so only the cast headset's clone is marked.
            equip.isruntouping = false;
            if (toupingId != -1)
            {
                if (equip.id == toupingId)//投屏头盔
                {
                    equip.isruntouping = true;
                }
            }

            var go = Instantiate(equip.gameObject, equip.transform.parent, false);
            go.SetActive(true);
            equipList.Add(go);

        }

        // Grows or shrinks olsi to len, keeping existing entries and their status. Example: 20
        // entries and len 25 adds offline entries with ids "21" to "25"; len 10 removes entries 11
        // to 20 through RemoveRange(10, 10).
        lock (olsi)
        {
            var s1 = olsi.Count;
            if (s1 < len)
            {
                for (int i = 1; i <= len; i++)
                {
                    if (i > s1)
                    {
                        OnLineStateInfo info = new OnLineStateInfo();
                        info.onLineState = false;
                        info.over = false;
                        info.equipmentID = (i).ToString();
                        olsi.Add(info);

                    }
                }
            }
            else
            {
                olsi.RemoveRange(len, s1 - len);
            }
        }




    }
    //创建新设备
    public void createdev(bool b)
    {
        // Only a true argument acts: it reloads the saved count (20 if none) and rebuilds the
        // seats as OnEnable does, but without clearing olsi first, so existing status entries are
        // kept.
        if (b)
        {
            int len = 20;

            if (PlayerPrefs.HasKey("EquipCount"))
            {
                len = PlayerPrefs.GetInt("EquipCount");//设备数量
            }
            EquipCount = len;
            PlayerPrefs.SetInt("EquipCount", len);//保存设备数量
            createEquips(len);




        }
    }

    /// <summary>
    /// 根据空间算出位置
    /// </summary>
    public void disEnableLayout()
    {
        // After one second closeLayout turns off content1's ContentSizeFitter and GridLayoutGroup,
        // so the positions laid out by then stay fixed.
        Invoke("closeLayout", 1);
    }


    /// <summary>
    /// 关闭已经选中的状态 全选反选
    /// </summary>
    public void closeCheck(bool b)
    {
        // Only linked entries change; b true checks them all and false unchecks them.
        foreach (var s in equipList)
        {
            if (s.GetComponent<Equipment>().linked)
                s.GetComponent<Equipment>().toggle.GetComponent<Toggle>().isOn = b;
        }
    }

    /// <summary>
    /// 返回当前选中的设备账号
    /// </summary>
    /// <returns>The check.</returns>
    public List<string> getCheck()
    {
        List<string> list = new List<string>();
        foreach (var s in equipList)
        {
            // An entry counts when its toggle is on and it has an equipmentNum; clones start with
            // an empty one from createEquips.
            if (s.GetComponent<Equipment>().toggle.GetComponent<Toggle>().isOn && s.GetComponent<Equipment>().equipmentNum != "")
            {
                list.Add(s.GetComponent<Equipment>().equipmentNum);//返回选中的头盔账号-
            }
        }
        return list;
    }

    /// <summary>
    /// 展示多选框;
    /// </summary>
    public void showCheck(bool b)
    {
        foreach (var s in equipList)
        {
            // Only linked entries show or hide their toggle; the others keep their current
            // visibility.
            if (s.GetComponent<Equipment>().linked)
                s.GetComponent<Equipment>().toggle.SetActive(b);
        }
    }

    /// <param name="rt">Relative transform.</param>
    public void setDevListUISize(RectTransform rt)
    {
        // Zero offsets make the rect fill its anchor area exactly.
        rt.offsetMax = new Vector2(0, 0);
        rt.offsetMin = new Vector2(0, 0);
    }

    #region 不用看
    private void closeLayout()
    {
        content1.GetComponent<ContentSizeFitter>().enabled = false;
        content1.GetComponent<GridLayoutGroup>().enabled = false;
    }
    private void registerEventHandler()
    {
        // doSetEquipment runs once per subscription, so registration is kept to one (see Start).
        MasterActionDisposeMessage.doSetEquipmentAndIP += doSetEquipment; //监听反馈参数

    }

    private void unRegisterEventHandler()
    {
        MasterActionDisposeMessage.doSetEquipmentAndIP -= doSetEquipment;
    }

    private void doDeviceStatusList()
    {

    }


    /// <summary>
    /// Parses one status JSON and marks its seat online with serial, power, app, user, wear, state,
    /// time, model, part and ip. The seat comes from the "id" field, or from findId by serial when
    /// "id" is empty; the id "未分配" skips the update. wear 3 leaves the stored wear unchanged. A
    /// "close" message then marks the seat offline.
    /// </summary>
    private void doSetEquipment(int wear, string value)
    {
        // Messages containing '#' are dropped without any change.
        if (value.Contains("#"))
        {
            return;
        }

        JsonData deviceMessageJson = JsonMapper.ToObject(value);
        string open = deviceMessageJson["open"].ToString(); //close shutdown
        string num = deviceMessageJson["sn"].ToString();
        string app = deviceMessageJson["productname"].ToString();
        string usernamex = deviceMessageJson["username"].ToString();
        // power stays "0" when the field is null.
        string power = "0";
        if (deviceMessageJson["power"] != null)
        {
            power = deviceMessageJson["power"].ToString();
        }
        string part = deviceMessageJson["part"].ToString();
        string idd = deviceMessageJson["id"].ToString();
        string time = deviceMessageJson["time"].ToString();
        string model = deviceMessageJson["model"].ToString();

        string stateDev = deviceMessageJson["state"].ToString();

        string ip = "";
        if (deviceMessageJson.Keys.Contains("ip"))
        {
            ip = deviceMessageJson["ip"].ToString();

        }

        if (idd != "未分配")
        {
            int id = 0;
            // An empty id is looked up by serial; with no known serial id stays 0, and the range
            // check below returns from the method, which also skips the close handling.
            if (idd == "")
            {
                if (findId.ContainsKey(num))
                {
                    id = int.Parse(findId[num]);
                }
            }
            else
            {
                id = int.Parse(idd);
                // Only the first valid seat seen for a serial is remembered; later ids for the
                // same serial do not replace it.
                if (id >= 1 && id <= olsi.Count && !findId.ContainsKey(num))
                {
                    findId.Add(num, id + "");
                }
            }

            lock (olsi)
            {
                if (id < 1 || id > olsi.Count)
                {
                    return;
                }

                olsi[id - 1].onLineState = true;
                olsi[id - 1].equipmentNum = num;
                olsi[id - 1].equipmentPower = power;
                if (!string.IsNullOrEmpty(app))
                    olsi[id - 1].equipmentApp = app;
                olsi[id - 1].equipmentUsername = usernamex;
                if (wear != 3)
                {
                    olsi[id - 1].equipmentWear = wear;
                }
                // Every accepted message resets outtime to 0.
                olsi[id - 1].outtime = 0;
                olsi[id - 1].equipmentState = stateDev;
                olsi[id - 1].equipmentTime = time;
                olsi[id - 1].equipmentModel = model;
                olsi[id - 1].equipmentPart = part;
                // ip is optional; an empty value keeps the previously stored equipmentIP.
                if (ip != "")
                {
                    olsi[id - 1].equipmentIP = ip;
                }
            }

        }

        if (open == "close")
        {
            // An empty or "未分配" id takes the seat known for the serial, if there is one.
            int closeId;
            // Example: idd "" with findId["A1"] = "4" closes seat 4; with no entry, TryParse
            // leaves closeId at 0 and nothing changes.
            if (!int.TryParse(idd, out closeId) && findId.ContainsKey(num))
            {
                closeId = int.Parse(findId[num]);
            }
            lock (olsi)
            {
                if (closeId >= 1 && closeId <= olsi.Count)
                {
                    olsi[closeId - 1].onLineState = false;
                }
            }

            return;

        }
    }
    #endregion

    /// <summary>
    /// 设置设备数量
    /// </summary>
    /// <param name="a">设备数量</param>
    public void setEquipCount(Text a)
    {

        // Accepts 0 to 99. Non-numeric text is ignored.
        int p;
        // Example: "25" rebuilds 25 seats and then saves 25; "120" or "-1" leave everything
        // unchanged.
        if (int.TryParse(a.text, out p) && p <= 99 && p >= 0)
        {
            createEquips(p);
            PlayerPrefs.SetInt("EquipCount", p);
            EquipCount = p;
        }


    }
}
