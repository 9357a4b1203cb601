/*
 * Exercises the screen cast through static singletons shared with the rest of the app. Tile calls
 * change the cast state in OnLineState, SocketUDP and usUDPServ, and the tests check the entry
 * each step writes to the outgoing command table. A second test sends raw UDP chunks, built by
 * Chunk, to the receiver and watches the RawImage picture change width as frames are accepted or
 * dropped. Each test starts from World.MainScreen, and some reset shared fields such as toupingId
 * before acting.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Headsets;

// J11 screen cast.
public class CastTests
{
    /// <summary>
    /// The table is one string of "code-flag-param" entries joined by '|', so each check looks for
    /// a whole entry with its bounding pipes.
    /// </summary>
    static string Table => SocketMessage.command;

    [Fact]
    public void TileStartsAndStopsTheCastAndTheBarHidesAfterFiveSeconds()
    {
        World.MainScreen();
        Report(5, "SN5", "80");
        World.Until(() => Tile(5).linked);
        var tile = Tile(5);
        var bar = tile.bar.transform;
        // -1 is the value toupingId holds once a cast has stopped, as checked below, so the first
        // getSceneImage starts a cast rather than ending one.
        OnLineState.toupingId = -1;
        var udp = SocketUDP.socketUDP;

        tile.getSceneImage();
        Assert.Equal(5, OnLineState.toupingId);
        // The start entry carries the serial, then the current resolution and the multicast flag,
        // each after a '#'.
        Assert.Contains("|200-0-SN5#" + udp.fenbianlv + "#" + udp.isMulCast + "|", Table);
        Assert.Equal("SN5", udp.toupingequipmentNum);
        Assert.True(usUDPServ.instance.iscast);
        Assert.True(bar.Find("全屏按钮").gameObject.activeSelf && bar.parent.parent.gameObject.activeSelf);
        // Shows the bar's holder, then advances 5.1 seconds of frames, just past the five-second
        // limit, so the holder is hidden again while the cast view stays up.
        bar.parent.parent.parent.gameObject.SetActive(true);
        Host.Frame(5.1f);
        Assert.False(bar.parent.parent.parent.gameObject.activeSelf);
        Assert.True(tile.touping.activeSelf);

        // A second call on the same tile stops the cast, and its stop entry keeps a trailing '#'.
        tile.getSceneImage();
        Assert.Contains("|200-1-SN5#|", Table);
        Assert.Equal(-1, OnLineState.toupingId);
        Assert.False(bar.Find("分辨率按钮").gameObject.activeSelf || usUDPServ.instance.iscast);

        // Starting again and then stopping through the controller with the tile's bar writes the
        // stop entry without the '#'.
        tile.getSceneImage();
        usController.uscontroller.getSceneImage(tile.bar);
        Assert.Contains("|200-1-SN5|", Table);
        Assert.Equal(-1, OnLineState.toupingId);
        Assert.False(bar.Find("关闭投屏按钮").gameObject.activeSelf);
    }

    /// <summary>
    /// Each datagram is 16401 bytes: 16384 payload bytes, then slot, total frame length and chunk
    /// index as ints at 16384, 16388 and 16392. For a 20000-byte frame, index 0 carries bytes 0 to
    /// 16383 and index 1 carries the last 3616, with the rest of its payload left zero.
    /// </summary>
    static void Chunk(UdpClient u, byte[] frame, int slot, int index)
    {
        var chunk = new byte[16384 + 17];
        Buffer.BlockCopy(frame, index * 16384, chunk, 0, Math.Min(16384, frame.Length - index * 16384));
        BitConverter.GetBytes(slot).CopyTo(chunk, 16384);
        BitConverter.GetBytes(frame.Length).CopyTo(chunk, 16388);
        BitConverter.GetBytes(index).CopyTo(chunk, 16392);
        u.Send(chunk, chunk.Length, SocketUDP.socketUDP.serverip, 11014);
    }

    [Fact]
    public void FramesBecomeThePictureIncompleteOnesAreDroppedAndAHeadsetsCastArrives()
    {
        World.MainScreen();
        var jpeg = File.ReadAllBytes(Path.Combine(Repo, "stubs/headset/frame.jpg"));
        var frame = new byte[20000];
        jpeg.CopyTo(frame, 0);
        // Finds the JPEG SOF0 marker (FF C0). The image width is the big-endian pair six and seven
        // bytes after C0, so writing 640 there makes the decoded texture 640 wide, and that width
        // tells the test which frame is shown.
        int sof = Enumerable.Range(2, jpeg.Length - 2).First(i => jpeg[i - 1] == 0xFF && jpeg[i] == 0xC0);
        frame[sof + 6] = 640 >> 8;
        frame[sof + 7] = 640 & 0xFF;
        var picture = World.Get<RawImage>("mainUI/toupingscreen/picture");
        Host.Log.Clear();
        World.Frames(3);
        using (var u = new UdpClient())
        {
            Chunk(u, frame, 0, 0);
            Chunk(u, frame, 0, 1);
            Chunk(u, frame, 1, 1);
            Chunk(u, frame, 2, 0);
            Chunk(u, frame, 2, 1);
            Chunk(u, frame, 3, 0);
            Chunk(u, frame, 3, 1);
        }
        World.Until(() => picture.texture.width == 640);
        World.Until(() => Host.Log.Any(l => l.Contains("1:16384丢帧32768")));
        // A copy that is 480 wide shows when a frame from the second batch replaces the 640 one.
        var narrow = (byte[])frame.Clone();
        narrow[sof + 6] = 480 >> 8;
        narrow[sof + 7] = 480 & 0xFF;
        using (var u = new UdpClient())
        {
            Chunk(u, frame, 12, 0);
            Chunk(u, narrow, 4, 0);
            Chunk(u, narrow, 4, 1);
            Chunk(u, frame, 5, 0);
            Chunk(u, frame, 5, 1);
        }
        World.Until(() => picture.texture.width == 480);

        // Setting iscast directly shows the cast screen on the next frame, without a tile call.
        usUDPServ.instance.iscast = true;
        World.Frames(1);
        Assert.True(World.Object("mainUI/toupingscreen").activeSelf);
        using (var headset = new StandInHeadset("8:PA0008"))
        {
            World.Until(() => Tile(8).linked, 15);
            OnLineState.toupingId = -1;
            Tile(8).getSceneImage();
            World.Until(() => picture.texture.width == 320);
            Tile(8).getSceneImage();
        }
    }

    [Fact]
    public void ResolutionMulticastAndScreenCodeSetTheCastTarget()
    {
        World.MainScreen();
        var udp = SocketUDP.socketUDP;
        udp.toupingequipmentNum = "SN5";
        // Index 0 shows "流畅" on the label and sends 960*540, and index 2 sends 1440*810. Both the
        // index and the multicast choice are saved in PlayerPrefs.
        udp.setToupingdpi(0);
        Assert.Equal("流畅", udp.fenbianlvButLabel.text);
        Assert.Equal(0, PlayerPrefs.GetInt("fenbianlv"));
        udp.setMulCast(false);
        Assert.Equal(0, PlayerPrefs.GetInt("isMulCast"));
        Assert.Contains("|200-0-SN5#960*540#0|", Table);
        udp.setMulCast(true);
        udp.setToupingdpi(2);
        Assert.Contains("|200-0-SN5#1440*810#1|", Table);
        udp.setToupingdpi(1);

        udp.benji.isOn = false;
        // getTouPingIp turns the local-machine toggle back on.
        udp.getTouPingIp();
        Assert.True(udp.benji.isOn);
        udp.dapingma.isOn = true;
        var code = new GameObject("code").AddComponent<Text>();
        udp.setTouPingIp(code);
        Assert.Equal("请输入大屏码", udp.error.text);
        Assert.True(World.Object("mainUI/setting/errordialog").activeSelf);
        code.text = "25";
        udp.setTouPingIp(code);
        Assert.Equal(string.Join(".", udp.serverip.Split('.').Take(3)) + ".25", udp.toupingIP);
        Assert.False(World.Object("mainUI/setting/errordialog").activeSelf);
        // With the screen-code toggle off, the target falls back to serverip itself.
        udp.dapingma.isOn = false;
        udp.setTouPingIp(code);
        Assert.Equal(udp.serverip, udp.toupingIP);
    }

    [Fact]
    public void PictureGoesFullScreenAndBack()
    {
        World.MainScreen();
        var adjust = World.Get<usPicAdjust>("mainUI");
        adjust.par.offsetMax = new Vector2(-10, -10);
        Screen.orientation = ScreenOrientation.Portrait;
        // Resize toggles. The first call moves par under fullpar, goes full screen in landscape
        // and zeroes the offsets. The second returns par to sourcepar and restores the earlier
        // orientation and the -10 offset set above.
        adjust.Resize();
        Assert.Same(adjust.fullpar, adjust.par.parent);
        Assert.True(Screen.fullScreen);
        Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
        Assert.Equal(0, adjust.par.offsetMax.x);
        adjust.Resize();
        Assert.Same(adjust.sourcepar, adjust.par.parent);
        Assert.False(Screen.fullScreen);
        Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
        Assert.Equal(-10, adjust.par.offsetMax.x);
    }
}
