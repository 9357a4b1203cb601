/*
 * Drives the screen-casting settings UI: the local server address picked from this device's IP
 * list, the target screen address, the stream resolution and the multicast flag. These choices
 * persist in PlayerPrefs under "serverip", "fenbianlv" and "isMulCast", and Awake and Start
 * restore them. Changing the resolution or the multicast flag sends the current settings to the
 * master as "equipment#resolution#flag" through SocketMessage.loopsendMasterAction. The first
 * instance is kept in the static socketUDP so that other classes, such as usUDPServ, can read
 * serverip.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class SocketUDP : MonoBehaviour {
    public GameObject toupingInfo;
    private bool isshowInfo;
    public Text toupingAlarip;
    public Text toupingxinhao;

    public Toggle[] toggles;
    public Text fenbianlvButLabel;
    public InputField inputField;

    public string toupingIP = "";
    private string dapingip = "";
    public string toupingequipmentNum = "";
    public string fenbianlv = "960*540"; 
    public int isMulCast = 1;
    public string serverip = "";
    private List<GameObject> ls = new List<GameObject>();
    private bool isexit;
    private Thread t;

    private bool isdaping;
    /// <summary>
    /// Only the first instance to wake sets this, and later instances leave it pointing at the
    /// first.
    /// </summary>
    public static SocketUDP socketUDP;
    public Toggle ipListItem;
    public Toggle dapingma;
    public Toggle benji;
    public Text error;
    public Text shebeishuliang;
    public Text dapingmaText;
    public Text dizhi;
    public Toggle mulcastToggle;

    void Awake() {
        if (socketUDP == null) {
            socketUDP = this;
        }
        // Runs in Awake so that serverip and toupingIP are filled before the Start methods of
        // other scene components run.
        getIPList();
    }
    void Start() {
        if (PlayerPrefs.HasKey("isMulCast")) {
            isMulCast = PlayerPrefs.GetInt("isMulCast");
        }
        int l = 1;
        if (PlayerPrefs.HasKey("fenbianlv")) {
            // The saved index picks both the toggle and the resolution below. With no saved value,
            // index 1 (1280*720) is used. Nothing is sent to the master here.
            toggles[PlayerPrefs.GetInt("fenbianlv")].isOn = true;
            l = PlayerPrefs.GetInt("fenbianlv");
        } else {
            toggles[1].isOn = true;
            l = 1;
        }
        switch (l) {
            case 0:
                fenbianlv = "960*540";
                fenbianlvButLabel.text = "流畅";
                break;
            case 1:
                fenbianlv = "1280*720";
                fenbianlvButLabel.text = "标清";
                break;
            case 2:
                fenbianlv = "1440*810";
                fenbianlvButLabel.text = "高清";
                break;
        }
    }
    /// <summary>
    /// 获取选择屏幕的ID
    /// </summary>
    public void getTouPingIp() {
        // When the target equals the local server address, the "this device" option is shown as
        // selected; otherwise the screen-code option is.
        if (toupingIP == serverip) {
            benji.isOn = true;
        } else {
            dapingma.isOn = true;
        }
        error.text = "";
    }

    /// <summary>
    /// 设置屏幕id按钮
    /// </summary>
    /// <param name="s"></param>
    public void setTouPingIp(Text s) {
        if (dapingma.isOn) {
            if (s.text == "") {
                error.text = "请输入大屏码";
                error.transform.parent.parent.gameObject.SetActive(true);
                return;
            }
            string[] o = serverip.Split('.');
            toupingIP = o[0] + "." + o[1] + "." + o[2] + "." + s.text;
            Debug.Log(toupingIP);
            error.transform.parent.parent.gameObject.SetActive(false);
            return;
        }
        // With the screen-code option off, casting targets the local server address itself.
        toupingIP = serverip;
        error.transform.parent.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// 设置投屏分辨率
    /// </summary>
    /// <param name="index"></param>
    public void setToupingdpi(int index) {
        switch (index) {
            case 0:
                fenbianlv = "960*540";
                PlayerPrefs.SetInt("fenbianlv", 0);
                fenbianlvButLabel.text = "流畅";
                break;
            case 1:
                fenbianlv = "1280*720";
                PlayerPrefs.SetInt("fenbianlv", 1);
                fenbianlvButLabel.text = "标清";
                break;
            case 2:
                fenbianlv = "1440*810";
                PlayerPrefs.SetInt("fenbianlv", 2);
                fenbianlvButLabel.text = "高清";
                break;
        }
        // Sends action 200 with a payload such as "A1#1280*720#1" for equipment A1 at index 1 with
        // multicast on. An index outside 0–2 leaves fenbianlv and the label unchanged but still
        // sends.
        SocketMessage.loopsendMasterAction(200, 0, toupingequipmentNum + "#" + fenbianlv + "#" + isMulCast, true);
    }

    public void setMulCast(bool b) {
        if (b) {
            isMulCast = 1;
            PlayerPrefs.SetInt("isMulCast", 1);
        }
        else {
            isMulCast = 0;
            PlayerPrefs.SetInt("isMulCast", 0);
        }
        SocketMessage.loopsendMasterAction(200, 0, toupingequipmentNum + "#" + fenbianlv + "#" + isMulCast, true);
    }

    void close() {
        if (t != null)
            t.Abort();
    }

    /// <summary>
    /// 获取IPList
    /// </summary>
    public void getIPList() {
        List<string> list = UnitySocket.GetLocalIP();
        if (list.Count > 0) {
            foreach (GameObject item in ls) {
                // The earlier copies are destroyed first so that a repeated call does not
                // duplicate entries. The ipListItem template itself is never added to ls.
                DestroyImmediate(item);
            }
            ls.Clear();
            bool b = false;
            foreach (string item in list) {
                GameObject gameObj = Instantiate(ipListItem.gameObject, ipListItem.transform.parent) as GameObject;
                gameObj.SetActive(true);
                ls.Add(gameObj);
                gameObj.GetComponentInChildren<Text>().text = item;
                // The saved server address is selected again only if it is still among the current
                // local addresses.
                if (PlayerPrefs.HasKey("serverip") && item == PlayerPrefs.GetString("serverip")) {
                    serverip = item;
                    toupingIP = serverip;
                    gameObj.GetComponent<Toggle>().isOn = true;
                    b = true;
                }
            }
            // Falls back to the first address and saves it, so the next run selects it again.
            if (!b)
                if (ls.Count > 0) {
                    ls[0].GetComponent<Toggle>().isOn = true;
                    serverip = ls[0].GetComponentInChildren<Text>().text;
                    toupingIP = serverip;
                    PlayerPrefs.SetString("serverip", serverip);
                }
        }
    }

    public void getIpInfo() {
        foreach (Toggle item in ipListItem.transform.parent.GetComponentsInChildren<Toggle>()) {
            if (serverip == item.GetComponentInChildren<Text>().text) {
                item.isOn = true;
                break;
            }
        }
    }

    public void setServerIP() {
        foreach (Toggle item in ipListItem.transform.parent.GetComponentsInChildren<Toggle>()) {
            // The first toggle that is on wins: its label becomes serverip and is saved.
            if (item.isOn) {
                serverip = item.GetComponentInChildren<Text>().text;
                if (!isdaping) {
                    toupingIP = serverip;
                }
                Debug.Log("toupingip:" + serverip);
                PlayerPrefs.SetString("serverip", serverip);
                break;
            }
        }
    }
    public void setupinfo() {
        shebeishuliang.text = PlayerPrefs.GetInt("EquipCount") + "";
        if (socketUDP.toupingIP == PlayerPrefs.GetString("serverip")) {
            dapingmaText.text = "本机";
        } else {
            dapingmaText.text = socketUDP.toupingIP.Split('.')[3];
        }
        dizhi.text = PlayerPrefs.GetString("serverip");
        if (isMulCast != 0) {
            mulcastToggle.isOn = true;
        }
        else {
            mulcastToggle.isOn = false;
        }
    }
    void OnApplicationQuit() {
        isexit = true;
        close();
    }
}
