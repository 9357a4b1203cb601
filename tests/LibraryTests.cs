/*
 * Calls the wishTool library directly: shell commands, logging switches, the download queue,
 * hashing, file helpers, the network check, and CSV and XML parsing. Folder gives each test its
 * own temporary directory, and Wait polls a condition so that work the library finishes on its own
 * threads can be checked. Download tests route requests through local listeners set as the default
 * web proxy, which puts the server's answers under the test's control.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Net.NetworkInformation;
using System.Threading;
using UnityEngine;
using wishTool.Command;
using wishTool.DownLoad;
using wishTool.Encryption;
using wishTool.FileControl;
using wishTool.Internet;
using wishTool.Parse.CSV;
using wishTool.Parse.XML;
using Xunit;
using Debuger = wishTool.Debuger.Debuger;

// J20-J27: the wishTool library, called as a caller would.
public class LibraryTests
{
    static string Folder()
    {
        var d = Path.Combine(Path.GetTempPath(), "wish-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }

    static void Wait(Func<bool> condition)
    {
        // Polls up to 200 times at 50 ms, about 10 s, then asserts once more so that a timeout
        // fails on the condition's final value.
        for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
        Assert.True(condition());
    }

    [Fact]
    public void CommandRunsTheLinesItIsFed()
    {
        var dir = Folder();
        var command = new Command();
        command.initCommand();
        // The two lines must run in order, with the second appending to the first's output. The
        // file is polled because the commands finish asynchronously.
        command.executableCommand("echo hello > " + dir + "/out.txt");
        command.executableCommand("echo again >> " + dir + "/out.txt");
        command.closeCommand();
        Wait(() => File.Exists(dir + "/out.txt") && File.ReadAllText(dir + "/out.txt") == "hello\nagain\n");
    }

    [Fact]
    public void DebugerLogsOnlyWhileEnabled()
    {
        // Log writes the bare text and LogWarning adds a Warning: prefix. While EnableLog is off,
        // neither errors nor warnings are written.
        Debuger.Log("wish-on");
        Debuger.EnableLog = false;
        Debuger.LogError("wish-off");
        Debuger.LogWarning("wish-off");
        Debuger.EnableLog = true;
        Debuger.LogWarning("wish-warn");
        Assert.Contains("wish-on", Host.Log);
        Assert.Contains("Warning: wish-warn", Host.Log);
        Assert.DoesNotContain(Host.Log, l => l.Contains("wish-off"));
    }

    [Fact]
    public void DownloadsQueueResumeAndRenameWithProgress()
    {
        var dir = Folder();
        var served = File.ReadAllBytes(Path.Combine(Headsets.Repo, "stubs/servers/files/sample.bin"));
        // first.wish holds the first 1000 bytes, a partial download that resume=true must continue
        // and rename to first.bin. second.bin already exists, so the second download, not resumed
        // and given the extension with a dot, lands in second(1).bin and leaves the old file
        // untouched.
        File.WriteAllBytes(dir + "/first.wish", served.Take(1000).ToArray());
        File.WriteAllBytes(dir + "/second.bin", new byte[] { 1 });
        DownLoad.downLoadStart("http://vr.platform.example/files/sample.bin", dir, true, "first", "bin");
        DownLoad.downLoadStart("http://vr.platform.example/files/sample.bin", dir, false, "second", ".bin");
        Wait(() => File.Exists(dir + "/second(1).bin"));
        Assert.Equal(served, File.ReadAllBytes(dir + "/first.bin"));
        Assert.Equal(served, File.ReadAllBytes(dir + "/second(1).bin"));
        Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(dir + "/second.bin"));
        Assert.False(File.Exists(dir + "/first.wish"));
        // Once the queue is empty, the file name reports the idle text.
        Wait(() => DownLoad.getLocalDownLoadFileName() == "当前无文件在下载");

    }

    [Fact]
    public void DownloadReportsItsNameSizeAndProgressWhileItRuns()
    {
        var dir = Folder();
        // A one-shot HTTP server on an ephemeral loopback port, used as the default proxy so the
        // download reaches it. It reads headers up to the blank line and sends 600000 of the
        // 1048576 bytes. It then holds until released or until 10 s pass.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var release = new ManualResetEventSlim();
        new Thread(() =>
        {
            using (var client = listener.AcceptTcpClient())
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream);
                while (reader.ReadLine() != "") { }
                var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1048576\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(new byte[600000], 0, 600000);
                release.Wait(10000);
                stream.Write(new byte[448576], 0, 448576);
            }
        }).Start();
        var proxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        try
        {
            DownLoad.downLoadStart("http://vr.platform.example/files/slow.bin", dir, true, "slow", "bin");
            // While paused, the download writes to slow.wish and shows progress of 600000/1048576,
            // about 57%, so it starts with 5. The size of 1 MiB reads as 1.00MB.
            Wait(() => DownLoad.getLocalDownLoadFileName() == "slow.wish" && DownLoad.getLocalDownLoadProgress().StartsWith("5"));
            Assert.Equal("1.00MB", DownLoad.getLocalDownLoadFileSize());
        }
        finally
        {
            // Releasing sends the remaining 448576 bytes. The proxy is restored even if a wait
            // fails.
            release.Set();
            WebRequest.DefaultWebProxy = proxy;
        }
        Wait(() => File.Exists(dir + "/slow.bin"));
        listener.Stop();
    }

    [Fact]
    public void DownloadStartsOverWhenTheRangeIsIgnoredAndAnIncompleteOneLetsTheQueueGoOn()
    {
        var dir = Folder();
        var whole = new string('w', 3000);
        File.WriteAllText(dir + "/whole.wish", new string('x', 1000));
        // The answers are listed in the order the three downloads are queued. whole.wish holds
        // 1000 bytes, but the server answers 200 with the full 3000, so the download must start
        // over rather than append. part has no length and its connection closes, so it stays as
        // part.wish while the queue still goes on to next.
        using (new RawProxy("HTTP/1.1 200 OK\r\nContent-Length: 3000\r\nConnection: close\r\n\r\n" + whole,
            "HTTP/1.1 200 OK\r\nConnection: close\r\n\r\npart",
            "HTTP/1.1 200 OK\r\nContent-Length: 4\r\nConnection: close\r\n\r\nnext"))
        {
            DownLoad.downLoadStart("http://vr.platform.example/files/whole.bin", dir, true, "whole", "bin");
            DownLoad.downLoadStart("http://vr.platform.example/files/part.bin", dir, true, "part", "bin");
            DownLoad.downLoadStart("http://vr.platform.example/files/next.bin", dir, true, "next", "bin");
            Wait(() => File.Exists(dir + "/next.bin"));
        }
        Assert.Equal(whole, File.ReadAllText(dir + "/whole.bin"));
        Assert.True(File.Exists(dir + "/part.wish") && !File.Exists(dir + "/part.bin"));
    }

    [Fact]
    public void EncryptionIsTheTwiceShuffledDigest()
    {
        // Fixed outputs for fixed inputs; any change to the hashing or its shuffling changes them.
        Assert.Equal("2FCE47440F2A3DC8CCE6896F9C0497E5", Encryption.encryption("123456"));
        Assert.Equal("E2BDB5A6F36E873FEC62AF7C19BF3EB2", Encryption.userCheckCodeEncryption("A1B2", "123456"));
    }

    [Fact]
    public void FileControlCreatesListsMovesReadsAndNumbersDuplicates()
    {
        // dir ends with a slash, so paths are built by plain concatenation. Folder listings are
        // sorted because their order is not fixed.
        var dir = Folder() + "/";
        FileControl.checkFolderAndCreate(dir + "a");
        FileControl.createNewFolder(dir + "b");
        Assert.True(FileControl.checkFolder(dir + "a") && !FileControl.checkFolder(dir + "c"));
        Assert.Equal(new[] { dir + "a", dir + "b" }, FileControl.getPathAllFolderPath(dir.TrimEnd('/')).OrderBy(p => p));
        Assert.Equal(new[] { "a", "b" }, FileControl.getPathAllFolderName(dir).OrderBy(p => p));

        FileControl.setFileContent(dir + "x.txt", "一", false);
        // Append false writes and append true adds. A missing file reads as empty and logs an
        // error.
        FileControl.setFileContent(dir + "x.txt", "二", true);
        Assert.Equal("一二", FileControl.getFileContent(dir + "x.txt"));
        Assert.Equal("", FileControl.getFileContent(dir + "none.txt"));
        Assert.Contains("Error: 读取的文件不存在", Host.Log);
        File.WriteAllText(dir + "y.csv", "");
        // The extension filter works with or without a dot, and * matches both files but no
        // folders. The name list drops the extension when asked to.
        Assert.Equal(new[] { dir + "x.txt" }, FileControl.getPathAllFilePath(dir, "txt"));
        Assert.Equal(2, FileControl.getPathAllFilePath(dir, "*").Count);
        Assert.Equal(new[] { "y" }, FileControl.getPathAllFileName(dir, ".csv", false));
        Assert.Equal(new[] { "x.txt", "y.csv" }, FileControl.getPathAllFileName(dir, "*", true).OrderBy(n => n));

        // repeatFileName counts up from (1) to the first free name: x(1) while it is free, x(2)
        // once it exists.
        Assert.Equal(dir + "x(1).txt", FileControl.repeatFileName(dir + "x.txt"));
        File.WriteAllText(dir + "x(1).txt", "");
        Assert.Equal(dir + "x(2).txt", FileControl.repeatFileName(dir + "x.txt"));
        FileControl.MoveFile(dir + "x.txt", dir + "a/x.txt");
        Assert.True(FileControl.checkFile(dir + "a/x.txt") && !FileControl.checkFile(dir + "x.txt"));
        FileControl.deleteFile(dir + "a/x.txt");
        Assert.False(FileControl.checkFile(dir + "a/x.txt"));
    }

    [Fact]
    public void InternetIsConnectedWhenAnInterfaceOtherThanLoopbackIsUp()
    {
        // Computes the same rule here: any interface that is up and is not loopback.
        bool up = NetworkInterface.GetAllNetworkInterfaces()
            .Any(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.OperationalStatus == OperationalStatus.Up);
        Assert.Equal(up, CheckInternet.IsConnectInternet());
    }

    [Fact]
    public void CsvRowsAfterTheHeaderSplitArraysAndSkipBlankLines()
    {
        // The header is skipped, a cell with / becomes an array and a single value stays a string.
        // The empty line between the \r\n and \n endings is dropped, which leaves 3 rows.
        var rows = CsvParse.csvParse("name,tags\r\n电路,a/b\r\n光,c\r\n\nkept,x\n");
        Assert.Equal(3, rows.Count);
        Assert.Equal("电路", rows[0][0]);
        Assert.Equal(new[] { "a", "b" }, rows[0][1]);
        Assert.Equal("c", rows[1][1]);
        Assert.Equal("kept", rows[2][0]);
    }

    [Fact]
    public void XmlFormatIsCheckedForWellFormedness()
    {
        Assert.True(XmlParse.checkXMLFormat("<a><b x=\"1\"/></a>"));
        Assert.False(XmlParse.checkXMLFormat("<a><b></a>"));
        Assert.False(XmlParse.checkXMLFormat("plain text"));
    }
}
