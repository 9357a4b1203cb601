using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One start of the program for the whole run: the player's scene, with HOME (PlayerPrefs, persistent data)
/// in a folder of its own and the ping pointed at this machine.
/// </summary>
public static class World
{
    public static readonly GameObject Canvas;

    static World()
    {
        var home = Path.Combine(Path.GetTempPath(), "vrc-tests-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("HOME", home);
        PlayerPrefs.SetString("pingip", "127.0.0.1");
        Canvas = SceneBuilder.Build();
        Canvas.SetActive(true);
        Host.Frame();
    }

    public static T Get<T>(string path) => Canvas.transform.Find(path).GetComponent<T>();
    public static GameObject Object(string path) => Canvas.transform.Find(path).gameObject;

    public static void Until(Func<bool> condition, double seconds = 10)
    {
        if (!Host.RunUntil(condition, seconds)) throw new TimeoutException("condition not met in " + seconds + " s");
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Host.Frame();
    }

    /// <summary>Signs in through the login screen as the user does; the licence answer comes back.</summary>
    public static void SignIn(string user, string password)
    {
        usLoginController.authorize = -1;
        Get<InputField>("loginUI/username").text = user;
        Get<InputField>("loginUI/password").text = password;
        Get<Button>("loginUI/login").onClick.Invoke();
        Until(() => usLoginController.authorize != -1 && usLoginController.authorize != 0
            || Get<Text>("loginUI/info").text != "正在登录中...");
        Frames(1);
    }

    /// <summary>Behind the licence check: signs in (refused), then opens the main screen as the tests do.</summary>
    public static void MainScreen()
    {
        if (Object("mainUI").activeSelf) return;
        SignIn("teacher", "123456");
        Object("mainUI").SetActive(true);
        Until(() => Host.Log.Any(l => l.StartsWith("设置ip接收为")));
    }

    /// <summary>On the main screen, fetches the course catalogue with its pictures.</summary>
    public static void Catalogue()
    {
        MainScreen();
        SignIn("teacher", "123456");
        PlayerPrefs.DeleteKey("kejianlist");
        // Pictures kept by an earlier fetch would end the wait below while this fetch still rewrites them.
        var pictures = new[] { "acid", "cell", "circuit", "light" }.Select(n => Application.persistentDataPath + "/resource/" + n + ".png").ToArray();
        foreach (var picture in pictures.Where(File.Exists)) File.Delete(picture);
        usLoginController.instance.getsubject();
        Until(() => PlayerPrefs.HasKey("kejianlist"));
        Until(() => pictures.All(File.Exists));
    }
}

/// <summary>
/// A proxy on 127.0.0.1 that answers each request in turn with one of the given raw HTTP answers, then
/// closes the connection; web requests go through it until it is disposed.
/// </summary>
public sealed class RawProxy : IDisposable
{
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly IWebProxy saved = WebRequest.DefaultWebProxy;

    public RawProxy(params string[] answers)
    {
        listener.Start();
        new Thread(() =>
        {
            foreach (var answer in answers)
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream);
                    int body = 0, read = 1;
                    for (string line; !string.IsNullOrEmpty(line = reader.ReadLine());)
                        if (line.StartsWith("Content-Length:")) body = int.Parse(line.Substring(15));
                    for (var buffer = new char[body]; body > 0 && read > 0; body -= read) read = reader.Read(buffer, 0, body);
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    stream.Write(bytes, 0, bytes.Length);
                }
        }) { IsBackground = true }.Start();
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
    }

    public void Dispose()
    {
        WebRequest.DefaultWebProxy = saved;
        listener.Stop();
    }
}
