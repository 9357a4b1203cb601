using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code the objects the scene would hold: every object a field, a Find() name or a template
/// needs, named as the code names them. Templates are inactive; loginUI is active and mainUI inactive.
/// The root comes back inactive: activating it wakes the scene, as loading it would.
/// </summary>
public static class SceneBuilder
{
    /// <summary>
    /// Each object is parented before its active flag is set. SetParent with false keeps the local
    /// values rather than the world position.
    /// </summary>
    static GameObject Make(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// The component is added after SetActive. Under the inactive root it gets no Awake until the
    /// canvas is activated.
    /// </summary>
    static T Make<T>(string name, Transform parent, bool active = true) where T : Component, new() => Make(name, parent, active).AddComponent<T>();

    static Text Label(string name, Transform parent, string text = "")
    {
        var t = Make<Text>(name, parent);
        t.text = text;
        return t;
    }

    static Button Btn(string name, Transform parent, string text = "", string com = null)
    {
        var b = Make<Button>(name, parent);
        Label("Text", b.transform, text);
        // Only buttons given a com get a selectState. In the control panels the com is the same
        // string as the name.
        if (com != null) b.gameObject.AddComponent<selectState>().com = com;
        return b;
    }

    static Toggle Tgl(string name, Transform parent, string text = "", bool active = true)
    {
        var t = Make<Toggle>(name, parent, active);
        Label("Label", t.transform, text);
        return t;
    }

    static RectTransform Rect(GameObject go, float w, float h)
    {
        var rt = (RectTransform)go.transform;
        rt.sizeDelta = new Vector2(w, h);
        return rt;
    }

    /// <summary>A text whose grandparent is the dialog that shows it.</summary>
    static Text DialogText(string name, Transform parent)
    {
        // The dialog starts hidden, and the panel under it is active. The returned Text sits two
        // levels below the dialog.
        var dialog = Make(name, parent, false);
        return Label("text", Make("panel", dialog.transform).transform);
    }

    public static GameObject Build()
    {
        // The root stays inactive for the whole build, so no component wakes while its fields are
        // still being assigned. Program activates it once Build returns.
        var canvas = Make("Canvas", null, false);
        Rect(canvas, 1920, 1080);
        var root = canvas.transform;

        // Login screen.
        var loginUI = Make("loginUI", root);
        // The login controller sits on the canvas itself, not on loginUI, so it stays active when
        // loginUI is hidden.
        var login = canvas.AddComponent<usLoginController>();
        login.loginUI = loginUI;
        login.username = Make<InputField>("username", loginUI.transform);
        login.password = Make<InputField>("password", loginUI.transform);
        Btn("login", loginUI.transform, "登录").onClick.AddPersistentListener(login, "_login");
        login.infotext = Label("info", loginUI.transform);
        // The alert starts hidden, and infotext1 is its message.
        login.alart = Make("alart", loginUI.transform, false);
        login.infotext1 = Label("text", login.alart.transform);

        // Main screen.
        var mainUI = Make("mainUI", root, false);
        // mainUI is inactive. The components added to it below stay asleep after the canvas wakes,
        // until something activates mainUI.
        var main = mainUI.transform;
        login.mainUI = mainUI;
        mainUI.AddComponent<Alert>();
        mainUI.AddComponent<Dataset>();
        mainUI.AddComponent<usLoadkejian>();
        mainUI.AddComponent<runbat>();

        // Settings: company, user, icon, console address, cast screen, update.
        var setting = Make("setting", main, false);
        // The settings panel starts hidden under mainUI.
        login.gongsinameUI = Label("gongsi", setting.transform);
        login.usernameUI = Label("user", setting.transform);
        login.icon = Make("icon", setting.transform, false);
        Make<RawImage>("image", login.icon.transform);
        login.icon1 = Make("icon1", setting.transform);
        login.setupusericon = Make<RawImage>("usericon", setting.transform);
        Make<Image>("default", login.setupusericon.transform);

        var udp = mainUI.AddComponent<SocketUDP>();
        var ipList = Make("iplist", setting.transform);
        // The ipitem toggle is an inactive template inside iplist.
        udp.ipListItem = Tgl("ipitem", ipList.transform, "", false);
        udp.toggles = new[] { Tgl("流畅", setting.transform, "流畅"), Tgl("标清", setting.transform, "标清"), Tgl("高清", setting.transform, "高清") };
        udp.fenbianlvButLabel = Label("fenbianlv", setting.transform);
        udp.inputField = Make<InputField>("dapingcode", setting.transform);
        udp.toupingInfo = Make("toupinginfo", setting.transform, false);
        udp.toupingAlarip = Label("alarip", udp.toupingInfo.transform);
        udp.toupingxinhao = Label("xinhao", udp.toupingInfo.transform);
        udp.dapingma = Tgl("dapingma", setting.transform, "大屏码");
        udp.benji = Tgl("benji", setting.transform, "本机");
        // The error dialog starts hidden, and udp.error is the text two levels below it.
        udp.error = DialogText("errordialog", setting.transform);
        udp.shebeishuliang = Label("shebeishuliang", setting.transform);
        udp.dapingmaText = Label("dapingmaText", setting.transform);
        udp.dizhi = Label("dizhi", setting.transform);
        udp.mulcastToggle = Tgl("mulcast", setting.transform, "组播");

        var upd = mainUI.AddComponent<updater>();
        var update = Make("update", setting.transform);
        upd.verText = Label("ver", update.transform);
        // The update button is made with Make<Button>, not Btn, so it carries no selectState. Its
        // label becomes verText1.
        upd.verText1 = Label("Text", Make<Button>("updatebut", update.transform).transform);
        upd.versionContent = Label("content", update.transform);
        upd.alert = Make("updatealert", update.transform, false);
        upd.Text = Label("text", upd.alert.transform);
        upd.per = Label("per", upd.alert.transform);
        upd.slider = Make<Slider>("progress", upd.alert.transform);

        // Headset list: tile template, info panel and the cast bar.
        var olsUI = Make("devlist", main);
        // OnLineState lives on mainUI, while its UI objects sit under devlist.
        var ols = mainUI.AddComponent<OnLineState>();
        ols.equipInput = Make<InputField>("equipcount", olsUI.transform);
        ols.onlineNumText = Label("onlinenum", olsUI.transform);
        ols.setlist1 = Make("setlist1", olsUI.transform);
        ols.setlist2 = Make("setlist2", olsUI.transform, false);
        var content1 = Make("content", olsUI.transform);
        Rect(content1, 1000, 600);
        ols.content1 = content1.transform;
        content1.AddComponent<ContentSizeFitter>();
        var grid = content1.AddComponent<GridLayoutGroup>();
        var gridUtil = content1.AddComponent<GridLayoutGroupUitl>();
        gridUtil.gridLayoutGroup = grid;
        // The grid is told to use 5 columns with aspect 1 inside the 1000 by 600 content.
        gridUtil.colNum = 5;
        gridUtil.aspect = 1;

        // The info panel starts hidden. All tiles share it and the A buttons inside it.
        var info = ols.devinfoui = Make("devinfo", olsUI.transform, false);
        var castScreen = Make("toupingscreen", main, false);
        // The nesting is bar, then barbg, then barpanel, then castbar. Equipment shows the bar two
        // levels up from bar and hides it three levels up, so this depth must stay.
        var castBar = Make("bar", Make("barbg", Make("barpanel", Make("castbar", castScreen.transform).transform).transform).transform);
        // These three names must match the Find calls in Equipment.getSceneImage exactly. The
        // buttons start hidden until casting starts.
        Btn("分辨率按钮", castBar.transform, "分辨率").gameObject.SetActive(false);
        Btn("关闭投屏按钮", castBar.transform, "关闭投屏").gameObject.SetActive(false);
        Btn("全屏按钮", castBar.transform, "全屏").gameObject.SetActive(false);

        // The tile is an inactive template inside the grid content, and equip and equip1 point at
        // the same object.
        var tile = Make<Equipment>("equip", content1.transform, false);
        ols.equip = ols.equip1 = tile;
        var t = tile.transform;
        tile.equipmentIDText = Label("id", t);
        tile.equipmentError = Make("error", t);
        tile.equipmentLink = Make("link", t, false);
        tile.equipmentNormal = Make("normal", t, false);
        tile.toggle = Tgl("check", t, "", false).gameObject;
        tile.userloginstate = Make("userlogin", t, false);
        var power = Make("power", t, false);
        // All three battery images share the one power parent. Equipment shows and hides the whole
        // group through powerobj[0]'s parent.
        tile.powerobj = new[] { Make<Image>("p1", power.transform), Make<Image>("p2", power.transform), Make<Image>("p3", power.transform) };
        tile.touping = Make("touping", t, false);
        // Every tile copied from the template shares this one cast bar.
        tile.bar = castBar;
        tile.Afuwei = Btn("Afuwei", info.transform, "复位");
        tile.Alogin = Btn("Alogin", info.transform, "登录");
        tile.Alogout = Btn("Alogout", info.transform, "退出登录");
        tile.Atouping = Btn("Atouping", info.transform, "投屏");
        tile.Atouping1 = Btn("Atouping1", info.transform, "结束投屏");
        tile.Ashutdown = Btn("Ashutdown", info.transform, "关机");
        tile.Areset = Btn("Areset", info.transform, "重启");
        tile.Avalume = Btn("Avalume", info.transform, "音量");
        tile.model = Label("model", info.transform);
        tile.Adianliang = Label("dianliang", info.transform);
        tile.sn = Label("sn", info.transform);
        tile.State = Label("state", info.transform);
        tile.time = Label("time", info.transform);
        tile.devname = Label("devname", info.transform);

        // Cast picture.
        var serv = mainUI.AddComponent<usUDPServ>();
        serv.screen = castScreen;
        var picture = Make<RawImage>("picture", castScreen.transform);
        serv.clientRawImage = picture;
        var adjust = mainUI.AddComponent<usPicAdjust>();
        adjust.par = (RectTransform)picture.transform;
        adjust.sourcepar = castScreen.transform;
        // The fullscreen holder sits directly under the canvas, outside mainUI.
        adjust.fullpar = Make("fullscreen", root).transform;

        // Course browser: category bar, item template, pages.
        var function = Make("Function", main);
        var explorer = function.AddComponent<Explorer>();
        var titleView = Make("titleview", function.transform);
        Rect(titleView, 1200, 143);
        var titleBar = Make("titlebar", titleView.transform);
        Rect(titleBar, 1200, 143);
        // The category title toggle is an inactive template.
        explorer.titleobj = Tgl("title", titleBar.transform, "", false).gameObject;
        explorer.contentPanel = Make("content", function.transform);
        explorer.basePlayListItem = CourseItem(function.transform);
        var pages = Make("pages", function.transform);
        Rect(pages, 1200, 700);
        var pageList = Make("pagelist", pages.transform);
        // The outer ScrollRect scrolls the page list, and each page copied from the template
        // scrolls its own content.
        var pageScroll = pages.AddComponent<ScrollRect>();
        pageScroll.content = (RectTransform)pageList.transform;
        explorer.pageobj = Make("page", pageList.transform, false);
        var pageInner = explorer.pageobj.AddComponent<ScrollRect>();
        pageInner.content = (RectTransform)Make("content", explorer.pageobj.transform).transform;
        explorer.pageView = function.AddComponent<PageView>();
        explorer.pageView.scrollRect = pageScroll;

        // Recommendations and the course toolbar.
        var tj = mainUI.AddComponent<tuijian>();
        // The tuijian component is on mainUI, while its objects sit under the tuijian child.
        var tjUI = Make("tuijian", main);
        tj.you = Make("you", tjUI.transform, false);
        tj.wu = Make("wu", tjUI.transform);
        tj.jianjie = Label("jianjie", tj.you.transform);
        tj.info = Label("info", tj.you.transform);
        tj.image = Make<RawImage>("image", tj.you.transform);
        tj.title = Label("title", tjUI.transform);
        tj.devlist = Tgl("devlisttoggle", tjUI.transform, "设备列表");
        tj.playTool = Make("playtool", tjUI.transform, false);
        var playBar = Make("playbar", tjUI.transform, false);
        Btn("kebut", Make("toubut", playBar.transform).transform, "课程").gameObject.SetActive(false);
        tj.bar = playBar;
        var tjList = Make("list", tjUI.transform);
        tj.listitem = RecommendItem(tjList.transform);
        // This is set only here because tj.devlist is created after the course template. The
        // course items and the recommendations share that one toggle.
        explorer.basePlayListItem.GetComponent<PlayListItem>().devlist = tj.devlist;

        // Console controls.
        var uc = mainUI.AddComponent<usController>();
        // The control UI sits under mainUI/control, and its fields live on the usController on
        // mainUI.
        var ctl = Make("control", main).transform;
        uc.modeText = Label("modetext", ctl);
        uc.huakuai = Make<Animator>("huakuai", ctl);
        uc.updaterText = Label("updatertext", ctl);
        uc.shutdownText = Label("shutdowntext", ctl, "关闭头盔");
        uc.rebootText = Label("reboottext", ctl, "重启头盔");
        uc.volText = Label("voltext", ctl);
        uc.pauseText = Label("pausetext", ctl, "暂停课程");
        uc.pauseMenuText = Label("pausemenutext", ctl, "暂停课程");
        uc.comalerinfo = DialogText("comalert", ctl);
        uc.modeAler = Label("modealert", ctl);
        uc.settingUI = setting;
        uc.playlistUI = function;
        uc.controlinfo = Make("controlinfo", ctl);
        uc.you = tj.you;
        uc.wu = tj.wu;
        uc.you1 = Make("you1", ctl, false);
        uc.wu1 = Make("wu1", ctl);
        uc.bar = playBar;
        uc.controlPanel = Make("controlpanel", ctl).transform;
        // In each of these buttons, the name, the label and the com are the same string.
        foreach (var c in new[] { "login", "logout", "fuwei", "valume", "reset", "shut" }) Btn(c, uc.controlPanel, c, c);
        uc.controlPanel1 = Make("controlpanel1", ctl).transform;
        Btn("pause", uc.controlPanel1, "暂停课程");
        Btn("pausemenu", uc.controlPanel1, "暂停菜单");
        uc.controlPanel2 = Make("controlpanel2", ctl).transform;
        // This set differs from controlPanel by the A prefix, which is also the com each button
        // carries.
        foreach (var c in new[] { "Alogin", "Alogout", "Afuwei", "Avalume", "Areset", "Ashut" }) Btn(c, uc.controlPanel2, c, c);
        uc.slider = Make<Slider>("volume", ctl);
        uc.backmenuinfo = Make("backmenuinfo", ctl, false);
        uc.modeinfo = Make("modeinfo", ctl, false);
        Label("text", uc.modeinfo.transform);
        uc.audioAlert = Make("audioalert", ctl, false);
        uc.modebut = Tgl("modebut", ctl, "管控模式");
        uc.valUI = Make<RawImage>("volicon", ctl);
        uc.isvalUI = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        uc.novalUI = new Texture2D(1, 1, TextureFormat.ARGB32, false);
        // A one-element array holding a hidden morebuttons object.
        uc.buttons = new[] { Make("morebuttons", ctl, false) };
        uc.zhongkong = Tgl("zhongkong", ctl, "中控");
        uc.kecheng = Tgl("kecheng", ctl, "课程");

        // The pause toggle shows one and hides two at first.
        var pause = Make("pausetoggle", ctl).AddComponent<toggleext>();
        pause.one = Make("one", pause.transform);
        pause.two = Make("two", pause.transform, false);
        pause.lable = Label("label", pause.transform, "暂停课程");

        var layout = Make("layout", main);
        Rect(layout, 1920, 1080);
        var scale = layout.AddComponent<ScaleLayoutUitl>();
        scale.topPanel = Rect(Make("top", layout.transform), 1920, 200);
        // The bottom panel starts at zero height, and the top at 200 of the 1080.
        scale.bottomPanel = Rect(Make("bottom", layout.transform), 1920, 0);

        mainUI.AddComponent<ExecuteNetwork>();
        return canvas;
    }

    /// <summary>Course tile template for the browser.</summary>
    static GameObject CourseItem(Transform parent)
    {
        // Besides the name and thumb, every child of the course tile starts hidden.
        var item = Make<PlayListItem>("item", parent, false);
        var t = item.transform;
        item.videoNameText = Label("name", t);
        Make<RawImage>("thumb", t);
        item.defause = Make("default", t, false);
        item.videoImage = Make<Image>("video", t, false);
        item.appImage = Make<Image>("app", t, false);
        item.htcImage = Make<Image>("htc", t, false);
        item.info = Make("info", t, false);
        item.describe = Label("describe", item.info.transform);
        item.alert = Make("alert", t, false);
        return item.gameObject;
    }

    /// <summary>Recommendation item template: name, picture, highlight bg1 and the pop/ok confirmation.</summary>
    static GameObject RecommendItem(Transform parent)
    {
        var item = Make<PlayListItem>("item", parent, false);
        var t = item.transform;
        // In a recommendation, the whole item is clickable, not only its ok button.
        item.gameObject.AddComponent<Button>();
        item.videoNameText = Label("name", t);
        Make<RawImage>("thumb", t);
        item.defause = Make("default", t, false);
        Make("bg1", t, false);
        // The ok button sits inside a hidden pop and carries no com.
        Btn("ok", Make("pop", t, false).transform, "确定");
        return item.gameObject;
    }
}
