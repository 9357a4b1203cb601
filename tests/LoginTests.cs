/*
 * Exercises sign-in, the licence result, offline start-up, restart with saved credentials and
 * log-out, through the login screen and usLoginController's static state. World.SignIn and
 * World.Until drive the screen, and the Info and Alert getters read the two messages shown. In two
 * tests a proxy set as the default web proxy decides what the server answers.
 */
using System.IO;
using System.Net;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J1 log in and the licence check, J2 log out.
public class LoginTests
{
    static string Info => World.Get<Text>("loginUI/info").text;
    static string Alert => World.Get<Text>("loginUI/alart/text").text;

    [Fact]
    public void RightAccountIsKeptThenTheLicenceRefusesThisDevice()
    {
        // A valid account is authorized to level 4, yet this device is refused. The uid, a
        // 32-character token, the school's name and the logo address are kept, the token is not
        // saved, and the logo is fetched into resource.
        World.SignIn("teacher", "123456");
        Assert.Equal(4, usLoginController.authorize);
        Assert.Equal("此设备未授权，请登录授权账户", Alert);
        Assert.True(World.Object("loginUI/alart").activeSelf);
        Assert.Equal(7, webRequestTest.uid);
        Assert.Equal(32, webRequestTest.XAUTHTOKEM.Length);
        Assert.Equal("示范学校", PlayerPrefs.GetString("gongsi"));
        Assert.Equal("http://vr.platform.example/files/logo.png", PlayerPrefs.GetString("icon"));
        Assert.False(PlayerPrefs.HasKey("token"));
        World.Until(() => File.Exists(Application.persistentDataPath + "/resource/logo.png"));
    }

    [Fact]
    public void WrongPasswordShowsTheServersMessage()
    {
        World.SignIn("teacher", "wrong");
        Assert.Equal("用户名或密码错误", Info);
        Assert.True(World.Object("loginUI/alart").activeSelf);
    }

    [Fact]
    public void AnAnswerThatIsNotJsonShowsTheFailure()
    {
        using (new RawProxy("HTTP/1.1 200 OK\r\nContent-Length: 8\r\nConnection: close\r\n\r\nnot json"))
            World.SignIn("teacher", "123456");
        Assert.Equal("网络连接失败", Info);
        Assert.True(World.Object("loginUI/alart").activeSelf);
    }

    [Fact]
    public void NoServerMeansOfflineAndOfflineWithoutDatesIsUnlicensed()
    {
        var proxy = WebRequest.DefaultWebProxy;
        // Every request goes to port 9 on loopback, which the test expects nothing to answer.
        // Sign-in therefore fails as offline and authorize becomes 2.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
        try
        {
            usLoginController.authorize = -1;
            World.Get<Button>("loginUI/login").onClick.Invoke();
            World.Until(() => Info == "网络连接失败");
        }
        finally { WebRequest.DefaultWebProxy = proxy; }
        Assert.Equal(2, usLoginController.authorize);
        World.Frames(1);
        Assert.Equal("此设备未授权", Alert);

        // reg is checked as soon as StartCoroutine returns, with both dates in the past. It must
        // clear both dates and keep the device unlicensed.
        PlayerPrefs.SetString("olddate", System.DateTime.Now.AddDays(-30).ToString());
        PlayerPrefs.SetString("enddate", System.DateTime.Now.AddDays(-1).ToString());
        usLoginController.authorize = -1;
        usLoginController.instance.StartCoroutine(usLoginController.instance.reg());
        Assert.Equal(2, usLoginController.authorize);
        Assert.False(PlayerPrefs.HasKey("enddate") || PlayerPrefs.HasKey("olddate"));
    }

    [Fact]
    public void RestartWithTheSavedAccountPingsAndSignsInAgain()
    {
        // A saved user, password and token make Start, called through reflection, connect and sign
        // in again. It also restores the user name into the emptied field.
        PlayerPrefs.SetString("user", "teacher");
        PlayerPrefs.SetString("password", "123456");
        PlayerPrefs.SetString("token", "from-the-last-run");
        World.Get<InputField>("loginUI/username").text = "";
        usLoginController.authorize = -1;
        Host.Log.Clear();
        typeof(usLoginController).GetMethod("Start", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(usLoginController.instance, null);
        World.Until(() => usLoginController.authorize == 4);
        Assert.Contains(Host.Log, l => l.StartsWith("连接成功"));
        Assert.Equal("teacher", World.Get<InputField>("loginUI/username").text);
        World.Frames(1);
        Assert.Equal("此设备未授权，请登录授权账户", Alert);
    }

    [Fact]
    public void LogoutForgetsTheAccountAndShowsTheLoginScreen()
    {
        World.SignIn("teacher", "123456");
        // kejianlist is set so that log-out can be shown to remove it along with the account keys.
        PlayerPrefs.SetString("kejianlist", "{}");
        var login = usLoginController.instance;
        login.getgongsiname();
        Assert.Equal("示范学校", World.Get<Text>("mainUI/setting/gongsi").text);
        Assert.Equal("teacher", World.Get<Text>("mainUI/setting/user").text);
        login.logout();
        Assert.Equal(0, usLoginController.authorize);
        Assert.Equal(-1, webRequestTest.uid);
        Assert.True(World.Object("loginUI").activeSelf);
        foreach (var key in new[] { "user", "password", "token", "kejianlist" }) Assert.False(PlayerPrefs.HasKey(key));
    }
}
