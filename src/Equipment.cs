/*
 * Drives one device tile in a grid of tiles. Each frame, Update first advances a long-press state
 * machine that OnPointerDown and OnPointerUp feed through shared flags. It then calls updateEquip,
 * which finds this tile's entry in the shared OnLineState.olsi list by id, mirrors it into the
 * fields and indicators, and fills the shared info panel when this tile owns it. setinfo claims
 * that panel from sibling tiles and wires the cast button to getSceneImage. getSceneImage starts
 * or stops casting through SocketMessage and the static OnLineState.toupingId, so at most one tile
 * at a time is recorded as the casting one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System;
using System.Collections.Generic;

public class Equipment : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public Text equipmentIDText;
    public GameObject equipmentError;
    public GameObject equipmentLink;
    public GameObject equipmentNormal;
    public GameObject toggle;
    public GameObject userloginstate;
    public Image[] powerobj;
    public GameObject touping;
    public GameObject bar;
    public int id;

    public string equipmentNum;

    bool runInOtherApp = false;
    public bool isruntouping = false;
    public bool linked = false;
    public bool weared = false;
    /// <summary>
    /// True while this tile owns the shared info panel. setinfo clears it on every sibling under
    /// the same parent before setting it here.
    /// </summary>
    bool isShowInfo = false;
    public Button Afuwei;
    public Button Alogin;
    public Button Alogout;
    public Button Atouping;
    public Button Atouping1;
    public Button Ashutdown;
    public Button Areset;
    public Button Avalume;

    public string equipmentApp;
    public string equipmentUsername;
    public string equipmentState;
    public string equipmentPart;
    public string equipmentTime;
    public string equipmentModel;
    public string equipmentPower;
    public string ip;
    public Text model;
    public Text Adianliang;
    public Text sn;
    public Text State;
    public Text time;
    public Text devname;

    [Tooltip("长按中触发什么事件")]
    public UnityEvent onPressing;
    [Tooltip("长按多少秒触发时间")]
    public float intervalTime = 2.0f;
    [Tooltip("长按每次多久触发一次事件")]
    public float trrigerIntervalTime = 0.5f;
    [Tooltip("长按每次最短多久触发一次事件")]
    public float trrigerIntervalMinTime = 0.1f;
    [Tooltip("长按到触发间隔后只触发一次事件")]
    public UnityEvent onPressBegin;
    [Tooltip("长按触发事件间隔每次减少的时间")]
    public float trrigerReduceTime = 0.1f;
    [Tooltip("长按开始触发的事件")]
    public UnityEvent onStartPress;
    [Tooltip("退出长按时触发的事件")]
    public UnityEvent onEndPress;

    [HideInInspector]
    public bool isPressing { get; private set; } //是否正在长按 state   

    [Tooltip("是否可以触发")]
    public bool interactable = true; //是否可以触发

    bool m_IsPressingBegin = false; //是否触发了长按事件
    bool m_IsStartPress = false; //是否开始长按
    float m_CountTime; //多少秒触发触发一次事件计时
    float m_TriggerCountTime; //触发事件间隔计时

    /// <summary>
    /// Current repeat gap, in seconds. It starts at trrigerIntervalTime and shrinks by
    /// trrigerReduceTime after each repeat while it is still above trrigerIntervalMinTime.
    /// </summary>
    float m_TriggerReduceCountTime; //触发频率间隔
    /// <summary>
    /// Set by OnPointerDown to 1 when the right mouse button is held and to 2 otherwise. Update
    /// consumes the value 1 by firing onPressBegin at once and resetting it to 0. The value 2 is
    /// never reset here.
    /// </summary>
    int isButton = 0;

    void Start()
    {

    }
    void Update()
    {
        if (interactable)
        {
            //确定触发一次长按开始
            if (m_IsStartPress)
            {
                // Reset the timers at the start of each press, so a new press always waits the
                // full intervalTime before the first repeat.
                m_CountTime = intervalTime;
                m_TriggerReduceCountTime = trrigerIntervalTime;
                m_TriggerCountTime = 0;
                m_IsStartPress = false;

                if (onStartPress != null)
                    onStartPress.Invoke();
            }

            //触发长按间隔后只触发一次事件
            if (isButton == 1)
            {
                if (onPressBegin != null)
                    onPressBegin.Invoke();

                m_IsPressingBegin = true;
                isButton = 0;
            }

            //触发持续触发的事件
            if (isPressing)
            {
                // Worked example with intervalTime 2, trrigerIntervalTime 0.5 and
                // trrigerReduceTime 0.1: after 2 s the first onPressing fires on the same frame,
                // then the next ones follow gaps of about 0.5, 0.4, 0.3 and 0.2 s, rounded to
                // whole frames.
                m_CountTime -= Time.deltaTime;

                if (m_CountTime <= 0)
                {
                    if (m_TriggerCountTime > 0)
                    {
                        m_TriggerCountTime -= Time.deltaTime;
                    }
                    else
                    {
                        m_TriggerCountTime = m_TriggerReduceCountTime;
                        // The floor is checked before subtracting, so the gap can land one step
                        // below trrigerIntervalMinTime. For example, with a minimum of 0.15 and a
                        // step of 0.1, the gaps run 0.5, 0.4, 0.3, 0.2, 0.1.
                        if (m_TriggerReduceCountTime > trrigerIntervalMinTime)
                        {
                            m_TriggerReduceCountTime -= trrigerReduceTime;
                        }

                        //按下时间间隔到后触发的一个方法，调用下每次长按一下后什么时候触发持续触发的事件
                        if (!m_IsPressingBegin)
                        {
                            if (onPressBegin != null)
                                onPressBegin.Invoke();

                            m_IsPressingBegin = true;
                        }

                        //通过间隔持续触发方法
                        if (onPressing != null)
                            onPressing.Invoke();
                    }
                }
            }
        }

        // Runs every frame even when interactable is false. This is how a tile that went offline
        // notices its device again and sets interactable back to true.
        updateEquip(OnLineState.olsi);

    }
    /// <summary>
    /// Handles only the first entry whose equipmentID equals id as a string. If no entry matches,
    /// no fields change and the panel section below runs with the previous values.
    /// </summary>
    void updateEquip(List<OnLineStateInfo> onLineStateInfoList)
    {
        foreach (OnLineStateInfo onLineStateInfo in onLineStateInfoList)
        {
            if (onLineStateInfo.equipmentID == id.ToString())
            {
                if (onLineStateInfo.onLineState)
                {
                    linked = true;
                    equipmentLink.SetActive(true);
                    equipmentError.SetActive(false);
                    if (id == OnLineState.toupingId)
                    {
                        touping.SetActive(true);
                    }
                    else
                    {
                        touping.SetActive(false);
                    }
                    // A wear code of 3 leaves weared and its indicator as they were. A code of 0
                    // marks the device worn. Any other value, including the model's default of -1,
                    // marks it not worn.
                    if (onLineStateInfo.equipmentWear != 3)
                    {
                        if (onLineStateInfo.equipmentWear == 0)
                        {
                            weared = true;
                            equipmentNormal.SetActive(true);
                        }
                        else
                        {
                            weared = false;
                            equipmentNormal.SetActive(false);
                        }
                    }
                    if (!String.IsNullOrEmpty(onLineStateInfo.equipmentPower))
                    {
                        powerobj[0].transform.parent.gameObject.SetActive(true);
                        // Maps the percentage text to three levels: below 30 is 0, below 60 is 1,
                        // otherwise 2. For example, "45" gives 1. The string must parse as a
                        // float.
                        int power = float.Parse(onLineStateInfo.equipmentPower) < 30 ? 0 : float.Parse(onLineStateInfo.equipmentPower) < 60 ? 1 : 2;
                        if (power == 0)
                        {
                            // Level 0 dims the first two bars and colours only powerobj[2]. Level
                            // 1 lights powerobj[1] and powerobj[2]. Level 2 lights all three.
                            powerobj[0].color = new Color32(255, 255, 255, 102);
                            powerobj[1].color = new Color32(255, 255, 255, 102);
                            powerobj[2].color = new Color32(225, 93, 9, 255);
                        }
                        else if (power == 1)
                        {
                            powerobj[0].color = new Color32(255, 255, 255, 102);
                            powerobj[1].color = new Color32(108, 208, 0, 255);
                            powerobj[2].color = new Color32(108, 208, 0, 255);
                        }
                        else
                        {
                            powerobj[0].color = new Color32(108, 208, 0, 255);
                            powerobj[1].color = new Color32(108, 208, 0, 255);
                            powerobj[2].color = new Color32(108, 208, 0, 255);
                        }
                    }

                    equipmentNum = onLineStateInfo.equipmentNum;
                    equipmentApp = onLineStateInfo.equipmentApp;
                    // A value of "0" in the incoming record means keep the stored model, part,
                    // time or username. The number, app, power and state fields are always
                    // overwritten.
                    if (onLineStateInfo.equipmentModel != "0")
                    {
                        equipmentModel = onLineStateInfo.equipmentModel;
                    }
                    if (onLineStateInfo.equipmentPart != "0")
                    {
                        equipmentPart = onLineStateInfo.equipmentPart;
                    }
                    equipmentPower = onLineStateInfo.equipmentPower;
                    equipmentState = onLineStateInfo.equipmentState;
                    if (onLineStateInfo.equipmentTime != "0")
                    {
                        equipmentTime = onLineStateInfo.equipmentTime;
                    }
                    if (onLineStateInfo.equipmentUsername != "0")
                    {
                        equipmentUsername = onLineStateInfo.equipmentUsername;
                    }
                    interactable = true;
                    if (equipmentUsername != "")
                    {
                        userloginstate.gameObject.SetActive(true);
                    }
                    else
                    {
                        userloginstate.gameObject.SetActive(false);
                    }
                    ip = onLineStateInfo.equipmentIP;
                    // Registers the device IP in UnitySocket.remoteIpList once. The offline branch
                    // below removes it again when the device drops.
                    if (!String.IsNullOrEmpty(ip) && (!UnitySocket.remoteIpList.Contains(ip)))
                    {
                        UnitySocket.remoteIpList.Add(ip);
                    }
                }
                else
                {
                    // An offline entry acts only on the change from linked to unlinked. An already
                    // unlinked tile returns here and skips the info panel section entirely.
                    if (linked)
                    {
                        equipmentNormal.SetActive(false);
                        equipmentLink.SetActive(false);
                        touping.SetActive(false);
                        interactable = false;

                        equipmentNum = "";
                        linked = false;
                        equipmentError.SetActive(true);
                        equipmentApp = "";
                        equipmentModel = "";
                        equipmentPart = "";
                        equipmentPower = "";
                        equipmentState = "";
                        equipmentTime = "";
                        equipmentUsername = "";
                        powerobj[0].transform.parent.gameObject.SetActive(false);
                        toggle.GetComponent<Toggle>().isOn = false;
                        toggle.SetActive(false);
                        if (isShowInfo)
                        {
                            OnLineState.onLineState.showInfo = false;
                        }
                        userloginstate.gameObject.SetActive(false);
                        // If the device that dropped was the casting one, this sends the stop
                        // action (200 with param 1) for the stored cast device number and clears
                        // the shared cast state, mirroring the stop branch of getSceneImage.
                        if (id == OnLineState.toupingId)
                        {
                            SocketMessage.loopsendMasterAction(200, 1, SocketUDP.socketUDP.toupingequipmentNum, true);
                            OnLineState.toupingId = -1;
                            usUDPServ.instance.iscast = false;
                        }

                        if (!String.IsNullOrEmpty(ip) && (UnitySocket.remoteIpList.Contains(ip)))
                        {
                            UnitySocket.remoteIpList.Remove(ip);
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                break;
            }
        }
        // OnLineState.onLineState.isShowInfo is the panel-open flag that all tiles share. When it
        // is off, every tile gives up ownership and clears usController.uscontroller.currentPN.
        if (OnLineState.onLineState.isShowInfo)
        {
            if (isShowInfo)
            {
                usController.uscontroller.currentPN = equipmentNum;
                model.text = equipmentModel;
                Adianliang.text = equipmentPower + "%";
                State.text = equipmentUsername + "  " + equipmentPart;
                sn.text = equipmentNum;
                time.text = equipmentTime;
                // Pads single-digit ids with a zero: id 7 shows "设备07" and id 12 shows "设备12".
                if (id < 10)
                {
                    devname.text = "设备0" + id;
                }
                else
                {
                    devname.text = "设备" + id;
                }
                if (equipmentUsername == "")
                {
                    Alogin.gameObject.SetActive(true);
                    Alogout.gameObject.SetActive(false);
                    // setinfo runs every frame while this tile owns the panel. It removes
                    // listeners before adding one, so the repeated calls keep the buttons current
                    // without stacking handlers.
                    setinfo();
                }
                else
                {
                    Alogin.gameObject.SetActive(false);
                    Alogout.gameObject.SetActive(true);
                    setinfo();
                }
            }
        }
        else
        {
            isShowInfo = false;
            usController.uscontroller.currentPN = "";
        }
    }
    /// <summary>
    /// Toggles casting for this tile, and only while the device is linked. If this tile is the
    /// casting one, it sends stop (action 200, param 1) and hides the bar buttons. Otherwise it
    /// takes over toupingId and sends start (action 200, param 0) with the text
    /// "equipmentNum#fenbianlv#isMulCast".
    /// </summary>
    public void getSceneImage()
    {
        if (linked)
        {
            if (id == OnLineState.toupingId)
            {
                string indexs = "#";
                SocketMessage.loopsendMasterAction(200, 1, SocketUDP.socketUDP.toupingequipmentNum + indexs, true);
                OnLineState.toupingId = -1;
                usUDPServ.instance.iscast = false;
                bar.transform.Find("分辨率按钮").gameObject.SetActive(false);
                bar.transform.Find("关闭投屏按钮").gameObject.SetActive(false);
                bar.transform.Find("全屏按钮").gameObject.SetActive(false);
            }
            else
            {
                OnLineState.toupingId = id;
                string indexs = "#";
                SocketMessage.loopsendMasterAction(200, 0, equipmentNum + indexs + SocketUDP.socketUDP.fenbianlv + indexs + SocketUDP.socketUDP.isMulCast, true);
                SocketUDP.socketUDP.toupingequipmentNum = equipmentNum;
                usUDPServ.instance.iscast = true;
                bar.transform.parent.parent.gameObject.SetActive(true);
                bar.transform.Find("分辨率按钮").gameObject.SetActive(true);
                bar.transform.Find("关闭投屏按钮").gameObject.SetActive(true);
                bar.transform.Find("全屏按钮").gameObject.SetActive(true);
                // Schedules setBarActive in 5 s. That method hides the bar's great-grandparent,
                // while the line above shows its grandparent.
                Invoke("setBarActive", 5f);
            }
        }
    }
    void setBarActive()
    {
        bar.transform.parent.parent.parent.gameObject.SetActive(false);
    }
    /// <summary>
    /// Claims the shared info panel for this tile from the other tiles. Listeners are removed before
    /// one is added, so calling this every frame never stacks click handlers.
    /// </summary>
    public void setinfo()
    {
        // When this tile is not yet the owner, it clears isShowInfo on every Equipment under the
        // same parent, itself included, so only this tile ends up marked.
        if (!isShowInfo)
        {
            foreach (Equipment other in transform.parent.GetComponentsInChildren<Equipment>())
            {
                other.isShowInfo = false;
            }
        }
        isShowInfo = true;
        OnLineState.onLineState.isShowInfo = true;
        Atouping1.onClick.RemoveAllListeners();
        Atouping.onClick.RemoveAllListeners();
        // Shows one of two cast buttons, depending on whether this tile is the casting one. Both
        // call getSceneImage, which starts or stops casting accordingly.
        if (id != OnLineState.toupingId)
        {
            Atouping.gameObject.SetActive(true);
            Atouping1.gameObject.SetActive(false);
            Atouping.onClick.AddListener(delegate
            {
                getSceneImage();
            });
        }
        else
        {
            Atouping.gameObject.SetActive(false);
            Atouping1.gameObject.SetActive(true);
            Atouping1.onClick.AddListener(delegate
            {
                getSceneImage();
            });
        }
        // All device control buttons are disabled while usController.isfree is true.
        Afuwei.interactable = !usController.isfree;
        Ashutdown.interactable = !usController.isfree;
        Areset.interactable = !usController.isfree;
        Avalume.interactable = !usController.isfree;
        Alogin.interactable = !usController.isfree;
        Alogout.interactable = !usController.isfree;
    }
    /// <summary>
    /// 当按下时
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerDown(PointerEventData eventData)
    {
        // Begins a press. Update resets the timers on the next frame because m_IsStartPress is
        // set. m_IsPressingBegin is cleared so a quick release counts as a tap.
        m_IsStartPress = true;
        isPressing = true;
        m_IsPressingBegin = false;

        if (Input.GetMouseButton(1))
        {
            isButton = 1;
        }
        else
        {
            isButton = 2;
        }
    }
    /// <summary>
    /// 当抬起时
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerUp(PointerEventData eventData)
    {
        // Releasing before onPressBegin has fired counts as a tap and fires onEndPress. After a
        // long press has begun, release fires nothing.
        m_IsStartPress = false;
        isPressing = false;

        //按下时间间隔没有到
        if (!m_IsPressingBegin)
        {
            //调用一次方法
            if (onEndPress != null)
                onEndPress.Invoke();
        }
    }

}
