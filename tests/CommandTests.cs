using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Headsets;

// J9 headset commands, through the stand-in headset in the headsets namespace.
public class CommandTests
{
    static usController Uc => usController.uscontroller;

    [Fact]
    public void CommandsReachTheCheckedHeadsetsOrTheOneShown()
    {
        World.MainScreen();
        using (var headset = new StandInHeadset("6:PA0006"))
        {
            World.Until(() => Tile(6).linked, 15);
            var ols = OnLineState.onLineState;
            // With no headset checked, openAler shows the no-device message instead of a
            // confirmation.
            ols.closeCheck(false);
            Uc.setCom("reset");
            Uc.openAler();
            Assert.Equal("请选择至少一个VR设备后重新尝试！", Uc.comalerinfo.text);
            Assert.True(World.Object("mainUI/control/comalert").activeSelf);

            ols.closeCheck(true);
            Uc.openAler();
            Assert.Equal("确定重启头盔?", Uc.comalerinfo.text);
            Uc.setCom("logout");
            Uc.openAler();
            Assert.Contains("退出登录吗?", Uc.comalerinfo.text);
            Uc.setCom("valume");
            Uc.openAler();
            Assert.True(Uc.audioAlert.activeSelf);
            // 40.7 reaches the headset as 40, so the volume is cut to a whole number, not rounded.
            Uc.slider.value = 40.7f;
            Uc.sendCom();
            Uc.setCom("logout");
            Uc.sendCom();
            Uc.setCom("fuwei");
            Uc.sendCom();
            World.Until(() => headset.Count("action 303 param 40 ") == 1 && headset.Count("action 306 param 1 ") == 1 && headset.Count("action 302 param 0 ") == 1);
            // Each of the three sent commands names the headset, so the count is three above a
            // baseline of one.
            Assert.Equal(3, headset.Count("PA0006") - 1);

            // setinfo makes headset 6 the shown one, so Alogin still reaches it with nothing
            // checked, and its serial appears in the line.
            Tile(6).setinfo();
            World.Frames(1);
            Assert.Equal("PA0006", Uc.currentPN);
            ols.closeCheck(false);
            usController.holdapp = "com.picovrtob.vrlauncher";
            Uc.setCom("Alogin");
            Uc.openAler();
            Assert.Equal("点击确定后，学员在设备端需重新进行登录，确定要进行登录管控吗?", Uc.comalerinfo.text);
            Uc.sendCom();
            World.Until(() => headset.Count("action 306 param 0 PA0006") == 1);
            ols.showInfo = false;

            // The online app refresh sends param 1 and the offline one sends param 2. setuser
            // sends the signed-in user and password joined by '#'.
            Uc.updataAPPs();
            Uc.outlineupdataAPPs();
            Uc.setuser();
            World.Until(() => headset.Count("action 301 param 1") == 1 && headset.Count("action 301 param 2") == 1
                && headset.Count("action 400 param 0 " + webRequestTest.user + "#" + webRequestTest.pass) == 1);

            Uc.reboot();
            // The reboot label returns to its resting text after 260 frames.
            World.Frames(260);
            Assert.Equal("重启头盔", Uc.rebootText.text);
            World.Until(() => headset.Count("action 300 param 0") == 7);
            Uc.setCom("");
            // shutdown shows a countdown starting at 5, the headset goes offline, and the label is
            // restored after 260 frames.
            Uc.shutdown();
            World.Frames(2);
            Assert.Equal("5", Uc.shutdownText.text);
            World.Until(() => !Tile(6).linked);
            World.Frames(260);
            Assert.Equal("关闭头盔", Uc.shutdownText.text);
        }
    }

    [Fact]
    public void PauseAndVolumeControlsSetTheTableAndTheLabels()
    {
        World.MainScreen();
        // pause(true) writes flag 0 on entry 31, and pauseMenu(true) writes flag 1. The A-prefixed
        // variants put a serial in the param field.
        Uc.pause(true);
        Assert.True(usController.isPause);
        Assert.Equal("继续课程", Uc.pauseText.text);
        Assert.Contains("|31-0-|", SocketMessage.command);
        Uc.pause(false);
        Assert.False(usController.isPause);
        Assert.Equal("暂停课程", Uc.pauseText.text);
        Uc.pauseMenu(true);
        Assert.Contains("|31-1-|", SocketMessage.command);
        Uc.ApauseMenu(false, "PA0009");
        Assert.Contains("|31-0-PA0009|", SocketMessage.command);
        Uc.Apause(true, "PA0009");
        Assert.Equal("继续课程", Uc.pauseText.text);

        var pause = World.Get<toggleext>("mainUI/control/pausetoggle");
        // Turning the pause toggle on swaps its two graphics, sets the resume label and writes
        // "|31-1-|".
        pause.OnChanged(true);
        Assert.True(pause.two.activeSelf && !pause.one.activeSelf);
        Assert.Equal("继续课程", pause.lable.text);
        Assert.Contains("|31-1-|", SocketMessage.command);
        pause.OnChanged(false);
        Assert.Equal("暂停课程", pause.lable.text);

        // setvolume shows the bare slider value, while Asetvolume adds a percent sign and switches
        // to the mute icon at 0.
        Uc.slider.value = 55;
        Uc.setvolume(null);
        Assert.Equal("55", Uc.volText.text);
        Uc.Asetvolume(0);
        Assert.Same(Uc.novalUI, Uc.valUI.texture);
        Uc.Asetvolume(30);
        Assert.Equal("30%", Uc.volText.text);
        Assert.Same(Uc.isvalUI, Uc.valUI.texture);
    }

    [Fact]
    public void ScreensBarAndPagesFollowTheirRules()
    {
        World.MainScreen();
        usController.holdapp = "com.picovrtob.vrlauncher";
        OnLineState.toupingId = -1;
        Uc.bar.SetActive(true);
        // While holdapp is the launcher package, setbar hides the bar whatever its state.
        // Otherwise each call toggles it.
        Uc.setbar();
        Assert.False(Uc.bar.activeSelf);
        usController.holdapp = "com.lab.cell";
        Uc.setbar();
        Assert.True(Uc.bar.activeSelf);
        Uc.setbar();
        Assert.False(Uc.bar.activeSelf);
        usController.holdapp = "com.picovrtob.vrlauncher";

        Uc.setting(true);
        Assert.True(Uc.settingUI.activeSelf && !Uc.playlistUI.activeSelf);
        Uc.setting(false);

        Uc.zhongkong.isOn = false;
        Uc.kecheng.isOn = true;
        Uc.setCurrentPageIndex(1);
        Uc.kecheng.isOn = false;
        Uc.kecheng.isOn = false;
        Uc.setCurrentPageIndex(0);
        // Closing the setup page leaves the course page toggle on, even after it was switched off
        // twice.
        Uc.closeSetupPage();
        Assert.True(Uc.kecheng.isOn);
    }

    [Fact]
    public void SliderSendsOnceForADragAndOnceForAClick()
    {
        World.MainScreen();
        Uc.setCom("Avalume");
        Uc.currentPN = "PA0009";
        using (var headset = new StandInHeadset("9:PA0009"))
        {
            System.Threading.Thread.Sleep(1500);
            Uc.slider.value = 21;
            // A click during a drag sends nothing. Ending the drag sends 21 once, and the later
            // click sends 22.
            Uc.sliderStartDrag();
            Uc.clickSlider(Uc.slider);
            Uc.sliderEndDrag();
            Uc.slider.value = 22;
            Uc.clickSlider(Uc.slider);
            World.Until(() => headset.Count("action 303 param 22 PA0009") == 1);
            Assert.Equal(1, headset.Count("action 303 param 21 PA0009"));
        }
        Uc.setCom("");
    }

    [Fact]
    public void ButtonsAreOffWithoutHeadsetsAndOnlyTheChosenCommandStaysOn()
    {
        World.MainScreen();
        var panel = World.Object("mainUI/control/controlpanel").GetComponentsInChildren<Button>();
        // With every headset offline, no panel button is interactable.
        AllOffline();
        usController.isfree = false;
        Uc.setCom("reset");
        World.Frames(1);
        Assert.DoesNotContain(panel, b => b.interactable);

        OnLineState.olsi[0].onLineState = true;
        Uc.setCom("reset");
        World.Frames(1);
        // Once a headset is online, only the button whose selectState.com matches the chosen
        // command stays enabled. Clearing the command enables every button in both panels, and
        // free mode disables them all again.
        Assert.Equal(new[] { "reset" }, panel.Where(b => b.interactable).Select(b => b.GetComponent<selectState>().com));
        Uc.setCom("");
        World.Frames(1);
        Assert.All(panel, b => Assert.True(b.interactable));
        Assert.All(World.Object("mainUI/control/controlpanel2").GetComponentsInChildren<Button>(), b => Assert.True(b.interactable));
        usController.isfree = true;
        World.Frames(1);
        Assert.DoesNotContain(panel, b => b.interactable);
        // Puts back the shared online flag for later tests.
        OnLineState.olsi[0].onLineState = false;
    }
}
