using System.IO;
using System.Linq;
using System.Net;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J3 course catalogue, J4 course browser, J5 recommendations, J6 mode.
public class CourseTests
{
    static string[] Titles() => World.Object("mainUI/Function/titleview/titlebar").GetComponentsInChildren<Toggle>().Select(t => t.GetComponentInChildren<Text>().text).ToArray();
    static PlayListItem[] Items() => World.Object("mainUI/Function/content").GetComponentsInChildren<PlayListItem>();
    static PlayListItem[] Listed() => World.Object("mainUI/tuijian/list").GetComponentsInChildren<PlayListItem>();
    static usLoadkejian.json Course(int id) => usLoadkejian.jsonList.data.First(c => c.id == id);

    static void Catalogue()
    {
        World.Catalogue();
        World.Until(() => Titles().Length == 3);
    }

    [Fact]
    public void CatalogueIsFetchedKeptAndListedAndOfflineTheKeptOneIsListed()
    {
        Catalogue();
        Assert.Equal(7, usLoadkejian.jsonList.data.Count);
        // The fetched list is kept in PlayerPrefs under "kejianlist", which the offline step below
        // relies on.
        Assert.Contains("\"电路实验\"", PlayerPrefs.GetString("kejianlist"));
        foreach (var request in new[] { webRequestTest.getsubjectlist(), webRequestTest.getcouselist() })
        {
            var op = request.SendWebRequest();
            World.Until(() => op.isDone);
            Assert.Contains("酸碱中和", request.downloadHandler.text);
        }

        var proxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
        try
        {
            World.SignIn("teacher", "123456");
            // Destroying the toggles first means the titles checked below must come from
            // getsubject rebuilding them out of the kept list.
            foreach (var t in World.Object("mainUI/Function/titleview/titlebar").GetComponentsInChildren<Toggle>()) Object.Destroy(t.gameObject);
            usLoginController.instance.getsubject();
        }
        finally { WebRequest.DefaultWebProxy = proxy; }
        Assert.Equal(new[] { "化学", "物理", "生物" }, Titles());
    }

    [Fact]
    public void BrowserListsCategoriesBySortAndTheCoursesOfTheChosenOne()
    {
        Catalogue();
        Explorer.explorer.refresh();
        Assert.Equal(new[] { "化学", "物理", "生物" }, Titles());
        Assert.Equal(new[] { "酸碱中和" }, Items().Select(i => i.Name));
        // The course image is 16 pixels wide, and once it loads the placeholder defause is hidden.
        World.Until(() => Items()[0].GetComponentInChildren<RawImage>().texture?.width == 16);
        Assert.False(Items()[0].defause.activeSelf);

        World.Object("mainUI/Function/titleview/titlebar").GetComponentsInChildren<Toggle>()[1].isOn = true;
        var items = Items();
        Assert.Equal(new[] { "电路实验", "光的折射" }, items.Select(i => i.Name));
        Assert.True(items[0].appImage.gameObject.activeSelf);
        Assert.True(items[1].videoImage.gameObject.activeSelf && !items[1].appImage.gameObject.activeSelf);
        Assert.Equal("串联与并联", items[0].describe.text);

        items[1].deselect();
        Assert.Equal(new[] { false, true }, items.Select(i => i.info.activeSelf));

        // In free mode playVideo only raises an alert while remembering the course. In controlled
        // mode it opens the device list and sets the title.
        usController.isfree = true;
        items[0].playVideo(true);
        Assert.True(items[0].alert.activeSelf);
        Assert.Same(Course(1), tuijian.GetTuijian.currentJson);

        usController.isfree = false;
        tuijian.GetTuijian.devlist.isOn = false;
        items[1].playVideo(true);
        Assert.True(tuijian.GetTuijian.devlist.isOn);
        Assert.Equal("光的折射", tuijian.GetTuijian.title.text);
    }

    [Fact]
    public void PagesFollowTheCategoryToggles()
    {
        Catalogue();
        // pagination is private, so reflection runs it to build the pages. With three pages the
        // scroll position is index/(3-1), giving 0.5 and 1.
        typeof(Explorer).GetMethod("pagination", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(Explorer.explorer, null);
        Assert.Equal(3, World.Object("mainUI/Function/pages/pagelist").GetComponentsInChildren<ScrollRect>().Length);
        var scroll = World.Get<ScrollRect>("mainUI/Function/pages");
        Explorer.explorer.pageView.toggleArray[1].isOn = true;
        Assert.Equal(0.5f, scroll.horizontalNormalizedPosition);
        Explorer.explorer.pageView.toggleArray[2].isOn = true;
        Assert.Equal(1f, scroll.horizontalNormalizedPosition);
    }

    [Fact]
    public void RecommendationsRelateByTypeOrTagWithTheChosenOneFirstAndHighlighted()
    {
        Catalogue();
        var t = tuijian.GetTuijian;
        t.select(Course(1));
        var listed = Listed();
        // The chosen course is listed first and is the only one highlighted. Selecting it also
        // sets holdapp to its package and shows the course button.
        Assert.Equal(new[] { "电路实验", "光的折射", "酸碱中和", "启动器" }, listed.Select(i => i.Name));
        Assert.Equal(new[] { true, false, false, false }, listed.Select(i => i.transform.Find("bg1").gameObject.activeSelf));
        Assert.Equal("电路实验", t.title.text);
        Assert.Equal("com.lab.circuit", usController.holdapp);
        Assert.True(World.Object("mainUI/tuijian/playbar/toubut/kebut").activeSelf);
        World.Until(() => t.image.texture?.width == 16);
        // A missing file hides the image, and loading a present file shows it again.
        t.load("missing.png");
        World.Until(() => !t.image.gameObject.activeSelf);
        t.load("circuit.png");
        World.Until(() => t.image.gameObject.activeSelf);

        // Clicking an item opens its pop, and confirming moves both the highlight and holdapp to
        // that course. UpdateSelect closes the pop.
        listed[2].GetComponent<Button>().onClick.Invoke();
        Assert.True(listed[2].transform.Find("pop").gameObject.activeSelf);
        listed[2].transform.Find("pop/ok").GetComponent<Button>().onClick.Invoke();
        Assert.Equal("com.lab.acid", usController.holdapp);
        Assert.Equal(new[] { false, false, true, false }, Listed().Select(i => i.transform.Find("bg1").gameObject.activeSelf));
        t.UpdateSelect();
        Assert.False(listed[2].transform.Find("pop").gameObject.activeSelf);

        t.closeCourse();
        Assert.DoesNotContain(Listed(), i => i.transform.Find("bg1").gameObject.activeSelf);
        // With nothing selected, five courses are listed and the empty-state object wu is shown.
        t.select(null);
        Assert.Equal(5, Listed().Length);
        Assert.True(t.wu.activeSelf && !t.you.activeSelf);
    }

    [Fact]
    public void CourseStateClosesStopsAndSwitchesScreens()
    {
        Catalogue();
        var t = tuijian.GetTuijian;
        t.select(Course(3));
        t.playTool.SetActive(true);
        // Closing the course state hides the play tool, clears the course and returns holdapp to
        // the launcher.
        t.closeCourseState();
        Assert.False(t.playTool.activeSelf);
        Assert.Null(t.currentJson);
        Assert.Equal("com.picovrtob.vrlauncher", usController.holdapp);

        t.stop();
        Assert.Contains("|56-0-|", SocketMessage.command);
        t.getAllList(false);
        Assert.Equal("", t.title.text);

        var go = new GameObject("shown");
        go.SetActive(false);
        // A second setFullScreen below undoes this one.
        t.setFullScreen();
        t.toggleshow(go);
        Assert.True(go.activeSelf);
        t.setFullScreen();

        t.currentJson = Course(4);
        t.devlist.isOn = false;
        usController.isfree = false;
        // In controlled mode, selectCourse keeps isfree false, opens the device list and sets the
        // title.
        t.selectCourse();
        Assert.False(usController.isfree);
        Assert.True(t.devlist.isOn);
        Assert.Equal("细胞结构", t.title.text);
        t.clearSelectCourse();
        Assert.Null(t.currentJson);
    }

    [Fact]
    public void ControlledModeSendsTheModeAndTheHeldApp()
    {
        World.MainScreen();
        var uc = usController.uscontroller;
        // Ensures free mode first, because setMode toggles the mode.
        if (!usController.isfree) uc.setMode();
        Assert.Contains("|20-0-True|", SocketMessage.command);
        Assert.False(uc.modebut.isOn);

        uc.setMode();
        Assert.False(usController.isfree);
        Assert.Contains("|20-0-False|", SocketMessage.command);
        Assert.Contains("|11-0-com.picovrtob.vrlauncher|", SocketMessage.command);
        Assert.True(uc.modebut.isOn && uc.you1.activeSelf);

        // Assigning holdapp clears isPause and writes entry 11 with the package.
        usController.isPause = true;
        usController.holdapp = "com.lab.light";
        Assert.False(usController.isPause);
        Assert.Contains("|11-0-com.lab.light|", SocketMessage.command);

        uc.initModeAler(true);
        Assert.StartsWith("切换到管控模式后", uc.modeAler.text);
        uc.modebut.isOn = false;
        uc.canelModeAler();
        Assert.True(uc.modebut.isOn);
        // Restores the launcher and free mode for later tests.
        usController.holdapp = "com.picovrtob.vrlauncher";
        uc.setMode();
    }
}
