/*
 * Drives the console's headset screen through real UDP status reports and direct calls, then
 * checks tiles, counts, the broadcast and press events. Most tests start from World.MainScreen,
 * clear every slot with AllOffline, send reports with Report and poll with World.Until until a
 * tile changes, because reports are handled asynchronously and only show after frames run. The
 * tests share static state such as OnLineState.olsi, toupingId, PlayerPrefs, the console address
 * and UnitySocket.remoteIpList. Several of them put back what they change before they end.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Headsets;

// J7 headset monitor, J8 broadcast, J10 headset list, J12 console address, J14 tile long press.
public class HeadsetTests
{
    /// <summary>
    /// Bar colours the tiles are expected to show. At 25% the bars read Dim, Dim, Low. At 59.5 the
    /// middle bar turns Green while bar 0 stays Dim, and at 60 bar 0 turns Green too.
    /// </summary>
    static readonly Color Green = new Color32(108, 208, 0, 255), Dim = new Color32(255, 255, 255, 102), Low = new Color32(225, 93, 9, 255);

    [Fact]
    public void StatusReportsLightTheTileAndSilenceOrCloseTakeItOffline()
    {
        World.MainScreen();
        AllOffline();
        // Wear 0 with a user name should show the link marker, the normal-wear marker and the
        // logged-in marker.
        Report(3, "SN3", "25", wear: 0, user: "stu1");
        World.Until(() => Tile(3).linked);
        var tile = Tile(3);
        Assert.True(tile.equipmentLink.activeSelf && tile.equipmentNormal.activeSelf && tile.userloginstate.activeSelf);
        Assert.Equal(new[] { Dim, Dim, Low }, tile.powerobj.Select(p => p.color));
        Assert.Equal(1, OnLineState.onLineState.onlineCount());
        // setinfo fills the shared info panel from this tile, and one frame must pass before its
        // texts are set. The name pads the id to two digits, power gets a percent sign, and the
        // state joins the user and the report's part with two spaces.
        tile.setinfo();
        World.Frames(1);
        Assert.Equal("设备03", tile.devname.text);
        Assert.Equal("25%", tile.Adianliang.text);
        Assert.Equal("stu1  物理", tile.State.text);
        Assert.True(tile.Alogout.gameObject.activeSelf && !tile.Alogin.gameObject.activeSelf);
        // The chosen serial becomes usController's current one. showInfo is then cleared so the
        // panel does not stay open for the later steps.
        Assert.Equal("SN3", usController.uscontroller.currentPN);
        OnLineState.onLineState.showInfo = false;

        // A nonzero wear value hides the normal-wear marker. Waiting on both conditions avoids
        // reading the bars before the new report has been applied.
        Report(3, "SN3", "59.5", wear: 1);
        World.Until(() => tile.powerobj[1].color.Equals(Green) && !tile.equipmentNormal.activeSelf);
        Assert.Equal(Dim, tile.powerobj[0].color);
        Report(3, "SN3", "60", wear: 3);
        World.Until(() => tile.powerobj[0].color.Equals(Green));
        Assert.False(tile.equipmentNormal.activeSelf);


        // olsi is zero-based, so slot 2 belongs to headset 3. Setting its outtime to 15 must make
        // that slot drop offline within the short wait, and the tile then shows the error marker
        // instead of the link.
        OnLineState.olsi[2].outtime = 15;
        World.Until(() => !tile.linked, 3);
        Assert.True(tile.equipmentError.activeSelf && !tile.equipmentLink.activeSelf);

        // A fresh report links the tile again and clears the error marker.
        Report(3, "SN3", "60");
        World.Until(() => tile.linked);
        Assert.False(tile.equipmentError.activeSelf);
        // An open value of close takes the headset offline at once, which brings the online count
        // to 0.
        Report(3, "SN3", "60", open: "close");
        World.Until(() => !tile.linked);
        Assert.Equal(0, OnLineState.onLineState.onlineCount());
        Report(3, "SN3", "60");
        World.Until(() => tile.linked);
        // A close report with an empty id still reaches tile 3, so the close is matched through
        // the serial.
        Report("", "SN3", "60", open: "close");
        World.Until(() => !tile.linked);
    }

    [Fact]
    public void ReportsAreHandledAgainAfterTheListIsDisabledAndEnabled()
    {
        World.MainScreen();
        var ols = OnLineState.onLineState;
        foreach (var message in new[] { "OnDisable", "OnEnable" })
            typeof(OnLineState).GetMethod(message, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(ols, null);
        Report(2, "SN2", "80");
        World.Until(() => Tile(2).linked);
    }

    [Fact]
    public void BroadcastBindsAgainWhenTheConsoleAddressComesBackAfterAFailure()
    {
        World.MainScreen();
        var udp = SocketUDP.socketUDP;
        var old = udp.serverip;
        var spare = string.Join(".", old.Split('.').Take(3)) + ".9";
        Host.Log.Clear();
        udp.serverip = spare;
        try
        {
            World.Until(() => Host.Log.Any(l => l.Contains("网络异常，广播关闭")), 15);
            // Adds the spare address to the loopback device as a single-host /32 address. The
            // broadcast must then bind to it again on its own.
            System.Diagnostics.Process.Start("ip", "addr add " + spare + "/32 dev lo").WaitForExit();
            World.Until(() => Host.Log.Any(l => l.Contains("设置ip接收为" + spare)), 15);
        }
        finally
        {
            // The restore runs even when a wait fails. It puts the old address back and waits for
            // the rebind, sends the master action from it, and removes the spare address from
            // loopback.
            udp.serverip = old;
            World.Until(() => Host.Log.Any(l => l.Contains("设置ip接收为" + old)), 15);
            SocketMessage.loopsendMasterAction(0, 0, old, false);
            System.Diagnostics.Process.Start("ip", "addr del " + spare + "/32 dev lo").WaitForExit();
        }

        // Each address change binds the status receiver again, and the old one's thread ends by itself.
        var socket = (UnitySocket)typeof(SocketMessage).GetField("unitySocket", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        // Reads the private static socket through reflection and calls Receive many times. A
        // report must still light a tile afterwards.
        for (int i = 0; i < 300; i++) socket.Receive();
        AllOffline();
        Report(2, "SN2", "80");
        World.Until(() => Tile(2).linked);
    }

    [Fact]
    public void BroadcastSendsTheCommandTableToEachKnownHeadset()
    {
        World.MainScreen();
        var ip = SocketUDP.socketUDP.serverip;
        // Listens as a headset on the console's own address at port 11001. The 10-second timeout
        // makes Receive throw instead of hanging if nothing arrives.
        using (var headset = new UdpClient(new IPEndPoint(IPAddress.Parse(ip), 11001)))
        {
            headset.Client.ReceiveTimeout = 10000;
            // Puts this address among the console's send targets. It is removed in finally so
            // later tests do not keep receiving.
            UnitySocket.remoteIpList.Add(ip);
            try
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                // The datagram is read in order as an unsigned short, an int, an unchecked int and
                // a string. The string must open with two '|'-separated entries, the first
                // carrying the console address.
                var read = new ReadMsgConvert(TypeConvert.ReceiveBytes(headset.Receive(ref from)));
                Assert.Equal(1009, read.ReceiveUShort());
                Assert.Equal(1000, read.ReceiveInt());
                read.ReceiveInt();
                Assert.StartsWith("0-0-" + ip + "|11-0-", read.ReceiveString());
                Assert.Equal(ip, from.Address.ToString());
            }
            finally { UnitySocket.remoteIpList.Remove(ip); }
        }
    }

    /// <summary>
    /// Builds a throwaway Text holding s, which is the form setEquipCount takes the new count in.
    /// </summary>
    static Text TextOf(string s)
    {
        var t = new GameObject("count").AddComponent<Text>();
        t.text = s;
        return t;
    }

    [Fact]
    public void HeadsetCountStaysWithinZeroToNinetyNine()
    {
        World.MainScreen();
        var ols = OnLineState.onLineState;
        // A count of 5 rebuilds both the tiles under devlist/content and the olsi slots to 5.
        ols.setEquipCount(TextOf("5"));
        Assert.Equal(5, World.Object("mainUI/devlist/content").GetComponentsInChildren<Equipment>().Length);
        Assert.Equal(5, OnLineState.olsi.Count);
        // 100 is out of range, so the saved EquipCount stays at 5.
        ols.setEquipCount(TextOf("100"));
        Assert.Equal(5, PlayerPrefs.GetInt("EquipCount"));
        // Rebuilding and refreshing the input must show the saved 5 and tiles numbered 1 to 5 in
        // order.
        ols.createdev(true);
        ols.setDevNumText();
        Assert.Equal("5", ols.equipInput.text);
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, World.Object("mainUI/devlist/content").GetComponentsInChildren<Equipment>().Select(e => e.id));
        // toupingId is 3 while the count changes to 20, so only tile 3 is rebuilt with
        // isruntouping on. The id is reset right after the call so later code does not see it.
        OnLineState.toupingId = 3;
        ols.setEquipCount(TextOf("20"));
        OnLineState.toupingId = -1;
        Assert.Equal(20, OnLineState.olsi.Count);
        Assert.Equal(new[] { 3 }, World.Object("mainUI/devlist/content").GetComponentsInChildren<Equipment>().Where(e => e.isruntouping).Select(e => e.id));
    }

    [Fact]
    public void ChecksAndTheInfoPanelCoverOnlyLinkedHeadsets()
    {
        World.MainScreen();
        AllOffline();
        Report(1, "SN1", "80");
        Report(2, "SN2", "80");
        World.Until(() => Tile(1).linked && Tile(2).linked);
        var ols = OnLineState.onLineState;
        // Check boxes appear only on linked tiles, so tile 3, which got no report, stays without
        // one.
        ols.showCheck(true);
        Assert.True(Tile(1).toggle.activeSelf && !Tile(3).toggle.activeSelf);
        // closeCheck(true) leaves getCheck returning the serials of both linked tiles, in tile
        // order. closeCheck(false) leaves it empty.
        ols.closeCheck(true);
        Assert.Equal(new[] { "SN1", "SN2" }, ols.getCheck());
        ols.closeCheck(false);
        Assert.Empty(ols.getCheck());
        // Opening the panel for tile 2 and then tile 1 must leave it showing tile 1. Each setinfo
        // needs a frame before its texts are read.
        Tile(2).setinfo();
        World.Frames(1);
        Tile(1).setinfo();
        World.Frames(1);
        Assert.Equal("设备01", Tile(1).devname.text);
        Assert.Equal("SN1", usController.uscontroller.currentPN);
        ols.showInfo = false;

        // Clearing showInfo hides devinfoui and resets isShowInfo, and closeInfo resets isShowInfo
        // too.
        ols.devinfoui.SetActive(true);
        ols.isShowInfo = true;
        ols.showInfo = false;
        Assert.False(ols.devinfoui.activeSelf || ols.isShowInfo);
        ols.isShowInfo = true;
        ols.closeInfo();
        Assert.False(ols.isShowInfo);

        // setDevListUISize brings the right offset of the given rect from 5 to 0.
        var rt = (RectTransform)new GameObject("list").transform;
        rt.offsetMax = new Vector2(5, 5);
        ols.setDevListUISize(rt);
        Assert.Equal(0, rt.offsetMax.x);
        // After disEnableLayout and 40 frames, both the grid and the size fitter are off. Both are
        // switched back on so later tests keep the automatic layout.
        ols.disEnableLayout();
        World.Frames(40);
        Assert.False(ols.content1.GetComponent<GridLayoutGroup>().enabled || ols.content1.GetComponent<ContentSizeFitter>().enabled);
        ols.content1.GetComponent<GridLayoutGroup>().enabled = ols.content1.GetComponent<ContentSizeFitter>().enabled = true;
    }

    [Fact]
    public void ConsoleAddressComesFromTheHostAndTheBroadcastFollowsAChange()
    {
        World.MainScreen();
        var udp = SocketUDP.socketUDP;
        var list = udp.ipListItem.transform.parent;
        // The address list shows exactly the host addresses from GetLocalIP, in the same order.
        // The current console address is the one saved under serverip.
        Assert.Equal(UnitySocket.GetLocalIP(), list.GetComponentsInChildren<Text>().Select(t => t.text));
        var old = udp.serverip;
        Assert.Equal(old, PlayerPrefs.GetString("serverip"));

        var loopback = Object.Instantiate(udp.ipListItem.gameObject, list);
        loopback.SetActive(true);
        loopback.GetComponentInChildren<Text>().text = "127.0.0.1";
        foreach (var t in list.GetComponentsInChildren<Toggle>()) t.isOn = t.gameObject == loopback;
        udp.setServerIP();
        Assert.Equal("127.0.0.1", PlayerPrefs.GetString("serverip"));
        // setupinfo shows the address, the local-machine label for loopback and the saved headset
        // count.
        udp.setupinfo();
        Assert.Equal("127.0.0.1", udp.dizhi.text);
        Assert.Equal("本机", udp.dapingmaText.text);
        Assert.Equal(PlayerPrefs.GetInt("EquipCount") + "", udp.shebeishuliang.text);

        using (var headset = new UdpClient(new IPEndPoint(IPAddress.Loopback, 11001)))
        {
            headset.Client.ReceiveTimeout = 10000;
            UnitySocket.remoteIpList.Add("127.0.0.1");
            try
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                headset.Receive(ref from);
                Assert.Equal("127.0.0.1", from.Address.ToString());
                AllOffline();
                Report(4, "SN4", "70");
                World.Until(() => Tile(4).linked);
            }
            finally { UnitySocket.remoteIpList.Remove("127.0.0.1"); }
        }

        // With the clone destroyed and every toggle off, getIpInfo must not turn a toggle on by
        // itself. Ticking the first item and saving must bring serverip back to the old address.
        Object.Destroy(loopback);
        foreach (var t in list.GetComponentsInChildren<Toggle>()) t.isOn = false;
        udp.getIpInfo();
        Assert.True(list.GetComponentsInChildren<Toggle>().Any(t => t.isOn) == false);
        list.GetComponentsInChildren<Toggle>()[0].isOn = true;
        udp.setServerIP();
        udp.getIpInfo();
        Assert.Equal(old, udp.serverip);
        System.Threading.Thread.Sleep(4500);
    }

    [Fact]
    public void LongPressFiresBeginThenRepeatsFasterAndAShortPressEnds()
    {
        World.MainScreen();
        Report(1, "SN1", "80");
        World.Until(() => Tile(1).interactable);
        var tile = Tile(1);
        var events = new System.Collections.Generic.List<string>();
        tile.onStartPress.AddListener(() => events.Add("start"));
        tile.onPressBegin.AddListener(() => events.Add("begin"));
        // Each pressing event records Time.time to one decimal, so the intervals between repeats
        // can be compared.
        tile.onPressing.AddListener(() => events.Add("pressing@" + Time.time.ToString("F1")));
        tile.onEndPress.AddListener(() => events.Add("end"));

        // Holds the press for 45 frames of 0.1 s, about 4.5 s of game time, then releases.
        tile.OnPointerDown(null);
        var start = Time.time;
        for (int i = 0; i < 45; i++) Host.Frame(0.1f);
        tile.OnPointerUp(null);
        Assert.Equal("start", events[0]);
        Assert.Equal("begin", events[1]);
        // gaps holds the times of the pressing events, not their differences. The first must come
        // more than 1.95 s after the press, and the second interval must be shorter than the
        // first, so repeats speed up. A long press that has begun sends no end.
        var gaps = events.Skip(2).Select(e => float.Parse(e.Split('@')[1])).ToList();
        Assert.True(gaps.Count >= 4);
        Assert.True(gaps[0] - start > 1.95f);
        Assert.True(gaps[2] - gaps[1] < gaps[1] - gaps[0]);
        Assert.DoesNotContain("end", events);

        events.Clear();
        // A 0.1 s press never begins, so the release sends end right after start.
        tile.OnPointerDown(null);
        Host.Frame(0.1f);
        tile.OnPointerUp(null);
        Assert.Equal(new[] { "start", "end" }, events);
    }
}
