/*
 * Checks the grid sizing helpers, the runbat PC tools working in a temporary directory, and
 * vermanger's version file. Each test sets up its own inputs, and the one that changes the working
 * directory restores it.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J15 layout helpers, J17 PC tools, J18 version file.
public class ToolTests
{
    [Fact]
    public void GridCellsFillTheWidthAndTheBottomPanelTheRest()
    {
        World.MainScreen();
        var util = World.Get<GridLayoutGroupUitl>("mainUI/devlist/content");
        util.gridLayoutGroup.padding.left = util.gridLayoutGroup.padding.right = 10;
        util.gridLayoutGroup.spacing = new Vector2(20, 0);
        util.colNum = 4;
        util.aspect = 2;
        World.Frames(1);
        // The width follows from 4×230 cells + 3×20 spacing + 10 + 10 padding = 1000, the content
        // width in this scene. The height is the width over aspect 2.
        Assert.Equal(230, util.gridLayoutGroup.cellSize.x);
        Assert.Equal(115, util.gridLayoutGroup.cellSize.y);
        Assert.Equal(880, World.Get<ScaleLayoutUitl>("mainUI/layout").bottomPanel.rect.size.y);
    }

    [Fact]
    public void PcToolsCleanCopyAndOpenWindowsPaths()
    {
        var dir = Path.Combine(Path.GetTempPath(), "pc-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir + "/tool/sub");
        File.WriteAllText(dir + "/tool/adb.txt", "adb");
        File.WriteAllText(dir + "/tool/sub/more.txt", "more");
        Directory.CreateDirectory(dir + "/lib/apks/old");
        File.WriteAllText(dir + "/lib/apks/a.apk", "a");
        var cwd = Environment.CurrentDirectory;
        // The test expects runbat to find tool and lib under the working directory, so it is
        // switched here and restored in finally.
        Environment.CurrentDirectory = dir;
        try
        {
            var tools = new GameObject("pc").AddComponent<runbat>();
            Host.Frame();
            // By the time apks is cleared, tool's tree has also been copied into lib, as
            // lib/sub/more.txt shows. CopyFolder takes backslash paths and returns 1 for both an
            // existing and a new target.
            tools.CleanDirectory("apks");
            Assert.Empty(Directory.GetFileSystemEntries(dir + "/lib/apks"));
            Assert.Equal("more", File.ReadAllText(dir + "/lib/sub/more.txt"));
            Assert.Equal(1, tools.CopyFolder(dir + "\\tool", dir + "\\lib"));
            Assert.Equal(1, tools.CopyFolder(dir + "\\tool", dir + "\\copy"));
            Assert.True(File.Exists(dir + "/copy/adb.txt"));
            Host.Errors.Clear();
            tools.ExplorePath();
            Assert.Empty(Host.Errors);
            // runBat fails to start its program here and logs an ExecuteProgram error instead of
            // throwing.
            tools.runBat();
            Assert.Contains(Host.Log, l => l.StartsWith("Error: ExecuteProgram:"));
            UnityEngine.Object.Destroy(tools.gameObject);
        }
        finally { Environment.CurrentDirectory = cwd; }
    }

    [Fact]
    public void VersionFileIsSavedAndLoadedOnTheDevicesStorage()
    {
        Directory.CreateDirectory("/storage/emulated/0");
        // Holds one package,version pair per line. A save and reload keeps the edited value and
        // both entries.
        File.WriteAllText("/storage/emulated/0/json1.json", "com.lab.circuit,1.0.2\ncom.lab.acid,2.1\n");
        vermanger.jsonList.Clear();
        vermanger.load();
        Assert.Equal("1.0.2", vermanger.jsonList["com.lab.circuit"]);
        vermanger.jsonList["com.lab.acid"] = "2.2";
        vermanger.save();
        vermanger.jsonList.Clear();
        vermanger.load();
        Assert.Equal("2.2", vermanger.jsonList["com.lab.acid"]);
        Assert.Equal(2, vermanger.jsonList.Count);
    }
}
