/*
 * Tests the self-update screen against the stub catalogue that World.Catalogue fetches.
 * dowloadList reads the catalogue entry's version and sets the version label, the button's state
 * and the release notes. openDialog then downloads the package and hands it to the install intent.
 * Entry edits the shared catalogue item, so a version or file name set in one step holds for later
 * calls.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// J13 self-update.
public class UpdateTests
{
    /// <summary>
    /// First throws if the fetched catalogue has no item for this package.
    /// </summary>
    static usLoadkejian.json Entry => usLoadkejian.jsonList.data.First(d => d.packageName == "com.welsaza.vrcontrol");

    [Fact]
    public void NewVersionIsDownloadedWholeAndHandedToTheInstallIntent()
    {
        World.Catalogue();
        var up = updater._updater;
        up.dowloadList();
        Assert.Equal("V 1.0.0  有新版本", up.verText1.text);
        Assert.True(up.verText1.transform.parent.GetComponent<UnityEngine.UI.Button>().interactable);
        Assert.Equal("修复投屏卡顿", up.versionContent.text);

        Host.Log.Clear();
        up.openDialog();
        // The logged startActivity comes only after the download is written, so the file
        // comparison can follow.
        World.Until(() => Host.Log.Any(l => l.Contains("startActivity")), 20);
        Assert.Equal(File.ReadAllBytes(Path.Combine(Headsets.Repo, "stubs/servers/oss/vrupdate/vrcontrol.apk")),
            File.ReadAllBytes(Application.persistentDataPath + "/vrcontrol.apk"));
        Assert.Equal("100%", up.per.text);
        Assert.Contains(Host.Log, l => l.Contains("setDataAndType") && l.Contains("application/vnd.android.package-archive"));
        // Setting per.text after closing and running one frame checks that nothing rewrites the
        // progress label.
        up.colse();
        up.per.text = "closed";
        World.Frames(1);
        Assert.Equal("closed", up.per.text);
    }

    [Fact]
    public void CurrentVersionIsLatestAndAMissingObjectFails()
    {
        World.Catalogue();
        var up = updater._updater;
        // With the installed version at 1.0.0, an equal entry disables the button and 1.0.1
        // enables it again.
        Entry.ver = "1.0.0";
        up.dowloadList();
        Assert.Equal("V 1.0.0  已是最新版本", up.verText1.text);
        Assert.False(up.verText1.transform.parent.GetComponent<UnityEngine.UI.Button>().interactable);
        Entry.ver = "1.0.1";
        up.dowloadList();
        Assert.Equal("V 1.0.0  有新版本", up.verText1.text);

        // The stub server has no such file, so the download fails and must leave no partial file
        // behind.
        Entry.ver = "1.0.1.2";
        Entry.programname = "vrupdate/missing.apk";
        up.dowloadList();
        up.openDialog();
        World.Until(() => up.Text.text == "下载失败，请重试", 20);
        Assert.False(File.Exists(Application.persistentDataPath + "/missing.apk"));
    }
}
