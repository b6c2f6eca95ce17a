// Stand-in of the Unity player: the two scenes, built as the editor laid them out, with their
// fields and the buttons' handlers wired as the editor would. Missing art is a blank sprite.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    static Dictionary<string, Transform> roots;

    public static void Register()
    {
        EngineLoop.RegisterScene("StartScene", BuildStart);
        EngineLoop.RegisterScene("MainScene", BuildMain);
    }

    // Makes the path's missing objects; the last gets these components.
    static GameObject Make(string path, params Type[] components)
    {
        string[] names = path.Split('/');
        Transform t;
        if (!roots.TryGetValue(names[0], out t))
        {
            t = new GameObject(names[0], typeof(RectTransform)).transform;
            roots[names[0]] = t;
        }
        for (int i = 1; i < names.Length; i++)
        {
            Transform child = t.Find(names[i]);
            if (child == null)
            {
                child = new GameObject(names[i], typeof(RectTransform)).transform;
                child.SetParent(t);
            }
            t = child;
        }
        foreach (Type type in components)
        {
            t.gameObject.AddComponent(type);
        }
        return t.gameObject;
    }

    static T Make<T>(string path) where T : Component
    {
        return (T)Make(path, typeof(T)).GetComponent(typeof(T));
    }

    static void Wire(object target, string field, object value)
    {
        // Sets the field by reflection, public or private, only after AddComponent has returned,
        // whereas Unity fills serialized fields from the scene file before the component's Awake
        // runs.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }

    static Sprite Blank()
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = "blank";
        return sprite;
    }

    static void BuildStart()
    {
        roots = new Dictionary<string, Transform>();
        Make("Canvas", typeof(Canvas)).tag = "MainCanvas";
        StartScene start = Make<StartScene>("Canvas/StartScene");
        for (int i = 1; i <= 4; i++)
        {
            Wire(start, "version" + i, Make<Text>("Canvas/StartScene/version" + i));
        }
        Make<Text>("Canvas/VersionInfo/BottomPanel/Text");
        start.objVersionInfo = roots["Canvas"].Find("VersionInfo");
        start.objVersionInfo.gameObject.SetActive(false);

        string bottom = "Canvas/LoginView/BottomPanel/";
        Make<Button>(bottom + "RegisterBtn");
        Make(bottom + "UserName", typeof(InputField), typeof(Image));
        Make(bottom + "Password", typeof(InputField), typeof(Image));
        Make<Text>(bottom + "Tip");
        Make<Toggle>(bottom + "SavePassword");
        Make<Button>(bottom + "btnLogin");
        Make<Button>("Canvas/LoginView/Warning/btnYes");
        Make<Button>("Canvas/LoginView/Warning/btnNo");
        LoginView login = Make<LoginView>("Canvas/LoginView");
        login.normal = Blank();
        login.error = Blank();
        login.objWarning = login.transform.Find("Warning");
        login.objWarning.gameObject.SetActive(false);
        start.objLoginView = login.gameObject;
        login.gameObject.SetActive(false);

        Make<HardwareMgr>("HardwareMgr");
        Make<DragWindow>("DragWindow");
    }

    static void BuildMain()
    {
        roots = new Dictionary<string, Transform>();
        Make("Canvas", typeof(Canvas)).tag = "MainCanvas";
        string top = "Canvas/MainView/TopPanel/";
        Make<Text>(top + "UserInfo/Text");
        Make<Toggle>(top + "togFullScreen");
        Make<Button>(top + "btnMin");
        Make<Button>(top + "btnMax");
        Make<ScrollTextBG>(top + "Notice").text = Make<Text>(top + "Notice/Text");

        string center = "Canvas/MainView/CenterPanel/";
        Make<Image>(center + "CenterLeft/ShowImg");
        Make<Text>(center + "CenterLeft/ClassName");
        Make<Text>(center + "CenterLeft/Describe");
        Make<ScrollRect>(center + "ClassList");

        string bottom = "Canvas/MainView/BottomPanel/";
        Make<Toggle>(bottom + "Loading/togPause");
        Make<Slider>(bottom + "Loading/Slider");
        Make<Text>(bottom + "Loading/Info");
        Make<Button>(bottom + "LoadFinish/btnStart");
        Make<Slider>(bottom + "UnZip/Slider");
        Make<Text>(bottom + "UnZip/Info");
        Make(bottom + "LoadAuthority");
        foreach (string panel in new[] { "Loading", "LoadFinish", "UnZip", "LoadAuthority" })
        {
            Make(bottom + panel).SetActive(false);
        }

        MainView view = Make<MainView>("Canvas/MainView");
        view.classParent = Make(center + "ClassList/Content").transform;
        view.getAuthenticBtn = Make<Button>(top + "getAuthenticBtn");
        // These are runtime listeners added in code, whereas handlers wired in the editor are
        // persistent ones, which RemoveAllListeners leaves in place while it removes these.
        view.getAuthenticBtn.onClick.AddListener(view.OnOpenBuyTip);
        Make<Button>(top + "feedback").onClick.AddListener(view.OpenFeedBack);
        Make<Button>(top + "configure").onClick.AddListener(view.OpenConfigureInfo);
        view.buyTip = Make("Canvas/MainView/buyTip");
        view.buyTipCloseBtn = Make<Button>("Canvas/MainView/buyTip/buyTipCloseBtn");
        view.buyTipCloseBtn.onClick.AddListener(view.OnBuyTipCloseBtnClick);
        Make<Button>("Canvas/MainView/buyTip/btnBuy").onClick.AddListener(view.OpenBuyClass);
        view.buyTip.SetActive(false);
        view.configureInfo = Make("Canvas/MainView/configureInfo");
        view.configureYes = Make<Button>("Canvas/MainView/configureInfo/configureYes");
        view.configureYes.onClick.AddListener(view.OnConfigureInfoBtnClick);
        view.configureInfo.SetActive(false);
        Make<Button>("Canvas/QuitView/Image/btnQuit");
        roots["Canvas"].Find("QuitView").gameObject.SetActive(false);

        Make<ClassInfoMgr>("ClassInfoMgr");
        Make<SocketService>("SocketService");

        // The item prefab lies outside the scene: under an inactive root, it never wakes.
        string item = "Prefabs/ClassItem/";
        Make<Text>(item + "LoadState/togLoadFinish/Label");
        Make<Toggle>(item + "LoadState/togLoadFinish");
        Make<Toggle_Extend>(item + "LoadState/togUnLoad");
        Make<Slider>(item + "LoadState/Loading/Slider");
        Make<Toggle>(item + "LoadState/Loading/togLoad");
        Make<Text>(item + "LoadState/Loading/togLoad/Label");
        Make<Slider>(item + "LoadState/UnZip/Slider");
        Make<Slider>(item + "LoadState/Updateing/Slider");
        Make<Toggle_Extend>(item + "AuthorityState/togLoad");
        Make(item + "AuthorityState/UnAuthority");
        Make<Animator>(item + "AuthorityState/Loading");
        Make<Text>(item + "AuthorityState/Loading/Text");
        Make(item + "Shadow").SetActive(false);
        Make<Image>(item + "MinImg/img");
        Make<Text>(item + "Name");
        GameObject prefab = Make("Prefabs/ClassItem", typeof(ClassItem), typeof(Image), typeof(CanvasGroup));
        Wire(prefab.GetComponent<ClassItem>(), "unLockSprite", Blank());
        Wire(prefab.GetComponent<ClassItem>(), "LockSprite", Blank());
        view.objClassItemPrefab = prefab;
        roots["Prefabs"].gameObject.SetActive(false);
    }
}
