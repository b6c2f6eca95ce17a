/*
 * Drives the main course screen: a header with the user name and window controls, the course item
 * list, a left detail panel, and a bottom bar that shows one of download, unzip, authorization or
 * start. Start shows LoginView.sName and wires up the top and bottom controls. GenerateClassUI
 * builds one item per course and starts an image coroutine for each; the first course's image,
 * once loaded, fills the left panel. The bottom controls act on ClassItem.currItem, and outside
 * code calls the Update methods to show state and progress.
 */
using BelnoTia.Common.DEncrypt;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 注意：创建窗体类，继承Singleton.cs的父类For Script Management
/// </summary>
public class MainView : MonoSingleton<MainView>
{
    public GameObject objClassItemPrefab;
    public Transform classParent;

    private Transform objBottom;

    public Button getAuthenticBtn;
    public GameObject buyTip;
    public Button buyTipCloseBtn;

    public GameObject configureInfo;
    public Button configureYes;

    /// <summary>
    /// 1. Find Components
    /// </summary>
    private void Start()
    {
        transform.Find("TopPanel/UserInfo/Text").GetComponent<Text>().text = LoginView.sName;

        InitTop();
        InitBottom();
    }

    /// <summary>
    /// 生成课程UI
    /// </summary>
    public void GenerateClassUI(List<ClassItemLocalInfo> classInfo)
    {
        // The counter marks the first course in list order. The images load asynchronously, so the
        // left panel is filled whenever that course's image arrives, whichever download finishes
        // first. If that load fails, the panel stays empty.
        int i = 0;
        foreach (var item in classInfo)
        {
            GameObject objClassItem = Instantiate<GameObject>(objClassItemPrefab);
            objClassItem.name = item.Platform.ToString();
            // SetParent keeps world position and scale by default, so local scale is reset to one
            // afterwards.
            objClassItem.transform.SetParent(classParent);
            objClassItem.transform.localScale = Vector3.one;

            ClassItem tItem = objClassItem.GetComponent<ClassItem>();

            // Each course's ClassOpenPath is created as soon as its item is built, before anything
            // is put into it.
            if (!Directory.Exists(item.ClassOpenPath))
            {
                Directory.CreateDirectory(item.ClassOpenPath);
            }

            StartCoroutine(LoadImg(item, objClassItem.transform.Find("MinImg/img").GetComponent<Image>(), i++));
            objClassItem.transform.Find("Name").GetComponent<Text>().text = item.PlatformName;
        }
    }

    /// <summary>
    /// 加载图片，并初始化
    /// </summary>
    private IEnumerator LoadImg(ClassItemLocalInfo info, Image minImg, int nIndex)
    {
        string sUrl = info.ImageUrl;

        WWW www = new WWW(sUrl);
        yield return www;

        if (www.isDone && www.error == null)
        {
            Texture2D texture = www.texture;
            // The sprite covers the whole texture, and its pivot is the bottom-left corner
            // (Vector2.zero).
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            minImg.sprite = sprite;
            // The image is saved to ImgPathName only when no file exists there, so an existing
            // copy is never refreshed from a newer download.
            if (!File.Exists(info.ImgPathName))
            {
                FileStream fs = new FileStream(info.ImgPathName, FileMode.Create);
                fs.Write(www.bytes, 0, www.bytes.Length);
                fs.Flush();
                fs.Close();
            }
            info.Img = sprite;
            if (nIndex == 0)
            {
                UpdateLeftClassInfo(info);
            }
        }
    }

    /// <summary>
    /// 初始化Top
    /// </summary>
    private void InitTop()
    {
        // When on, this sets a windowed 1920x1080 resolution, maximizes through Win32Manager and
        // records the state in GameState.bIsFullScreen. When off, it returns to 1280x720 and
        // restores the window.
        transform.Find("TopPanel/togFullScreen").GetComponent<Toggle>().onValueChanged.AddListener(delegate (bool value)
        {
            if (value)
            {
                Screen.SetResolution(1920, 1080, false);
                Win32Manager.Maximize();
                GameState.bIsFullScreen = true;
            }
            else
            {
                Screen.SetResolution(1280, 720, false);
                Win32Manager.Restore();
                GameState.bIsFullScreen = false;
            }
        });

        transform.Find("TopPanel/btnMin").GetComponent<Button>().onClick.AddListener(() =>
        {
            Win32Manager.Minimize();
        });

        // This button opens the quit confirmation view rather than maximizing.
        transform.Find("TopPanel/btnMax").GetComponent<Button>().onClick.AddListener(() =>
        {
            transform.parent.Find("QuitView").gameObject.SetActive(true);
        });

        transform.parent.Find("QuitView/Image/btnQuit").GetComponent<Button>().onClick.AddListener(() =>
        {
            // Quitting shrinks and minimizes the window and then exits after one second. Invoke
            // finds DelayClose by its name string, so renaming that method breaks the quit
            // silently.
            Screen.SetResolution(480, 330, false);
            Win32Manager.Minimize();
            Invoke("DelayClose", 1f);
        });
    }

    private void DelaySetWindowSize()
    {
        Win32Manager.SetWindwSize(1280, 720, false);
    }

    private void DelayClose()
    {
        Win32Manager.ExitProgress();
    }

    public void UpdateLeftClassInfo(ClassItemLocalInfo info)
    {
        transform.Find("CenterPanel/CenterLeft/ShowImg").GetComponent<Image>().sprite = info.Img;
        transform.Find("CenterPanel/CenterLeft/ClassName").GetComponent<Text>().text = info.PlatformName;
        transform.Find("CenterPanel/CenterLeft/Describe").GetComponent<Text>().text = info.Introduction;
    }

    /// <summary>
    /// 初始化Bottom
    /// </summary>
    private void InitBottom()
    {
        objBottom = transform.Find("BottomPanel");

        // The toggle being on means paused: turning it on stops the current item's download, and
        // turning it off restarts it and its loading display. Both handlers need
        // ClassItem.currItem to be set.
        objBottom.Find("Loading/togPause").GetComponent<Toggle>().onValueChanged.AddListener(delegate (bool value)
        {
            if (value)
            {
                ClassItem.currItem.StopDownLoad();
            }
            else
            {
                ClassItem.currItem.StartDownLoad();
                ClassItem.currItem.StartLoadStateUI();
            }
        });

        objBottom.Find("LoadFinish/btnStart").GetComponent<Button>().onClick.AddListener(() =>
        {
            ClassItem.currItem.StartExe();
        });
    }

    /// <summary>
    /// 更新Bottom底部信息
    /// </summary>
    public void UpdateBottomInfo(ClassItemLocalInfo info, bool bIsLoading, bool bIsAutoLoad = false)
    {
        if (info == null)
        {
            return;
        }
        // Each handled state shows exactly one of the four bottom panels. A state that matches
        // none of the branches leaves the panels as they were.
        if (info.state == ClassItemState.已下载)
        {
            objBottom.Find("LoadFinish").gameObject.SetActive(true);
            objBottom.Find("Loading").gameObject.SetActive(false);
            objBottom.Find("UnZip").gameObject.SetActive(false);
            objBottom.Find("LoadAuthority").gameObject.SetActive(false);
        }
        else if (info.state == ClassItemState.下载中 || info.state == ClassItemState.未下载 || info.state == ClassItemState.更新中)
        {
            objBottom.Find("LoadFinish").gameObject.SetActive(false);
            objBottom.Find("Loading").gameObject.SetActive(true);
            objBottom.Find("UnZip").gameObject.SetActive(false);
            objBottom.Find("LoadAuthority").gameObject.SetActive(false);
            // Setting isOn to a different value fires the pause handler above, which stops or
            // starts ClassItem.currItem's download. Auto-load forces the running state; otherwise
            // the toggle shows paused exactly when bIsLoading is false.
            if (bIsAutoLoad)
            {
                objBottom.Find("Loading/togPause").GetComponent<Toggle>().isOn = false;
            }
            else
            {
                objBottom.Find("Loading/togPause").GetComponent<Toggle>().isOn = !bIsLoading;
            }
        }
        else if (info.state == ClassItemState.未授权)
        {
            objBottom.Find("LoadFinish").gameObject.SetActive(false);
            objBottom.Find("Loading").gameObject.SetActive(false);
            objBottom.Find("UnZip").gameObject.SetActive(false);
            objBottom.Find("LoadAuthority").gameObject.SetActive(true);
        }
        else if (info.state == ClassItemState.解压中)
        {
            objBottom.Find("LoadFinish").gameObject.SetActive(false);
            objBottom.Find("Loading").gameObject.SetActive(false);
            objBottom.Find("UnZip").gameObject.SetActive(true);
            objBottom.Find("LoadAuthority").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 更新下载进度
    /// </summary>
    public void UpdateLoadingProgress(float fProgress, string value)
    {
        // The progress value is taken in the slider's own configured range, and the text is shown
        // as passed in.
        objBottom.Find("Loading/Slider").GetComponent<Slider>().value = fProgress;
        objBottom.Find("Loading/Info").GetComponent<Text>().text = value;
    }

    /// <summary>
    /// 更新解压进度
    /// </summary>
    public void UpdateUnZipProgress(float fProgress, string value)
    {
        objBottom.Find("UnZip/Slider").GetComponent<Slider>().value = fProgress;
        objBottom.Find("UnZip/Info").GetComponent<Text>().text = value;
    }

    public void OnOpenBuyTip()
    {
        buyTip.SetActive(true);
    }

    public void OnBuyTipCloseBtnClick()
    {
        buyTip.SetActive(false);
    }

    public void OpenBuyClass()
    {
        OnBuyTipCloseBtnClick();
    }

    public void OpenFeedBack()
    {
        // Opens the feedback page from NetManager in the system browser.
        Application.OpenURL(NetManager.feedBackURL);
    }

    public void OpenConfigureInfo()
    {
        configureInfo.SetActive(true);
    }

    public void OnConfigureInfoBtnClick()
    {
        configureInfo.SetActive(false);
    }
}
