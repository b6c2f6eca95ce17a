/*
 * Presents one course tile in a scrolling list: it reflects the course's saved state, downloads
 * the archive, unzips it on a worker thread and launches the extracted program on a double-click.
 * The item's GameObject name is parsed as an int and used as the platform ID to fetch its
 * ClassItemLocalInfo from ClassInfoMgr, so a non-numeric name throws in Start. Download callbacks
 * update progress bars directly, while the unzip callbacks only write fields that Update polls on
 * the main thread and applies to the UI. The static currItem marks the selected tile across all
 * instances and decides which one also drives the MainView progress and bottom panels.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine.EventSystems;
using System.Threading;
using System.Diagnostics;
using DG.Tweening;
using DG;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Implements ZipUtility.UnzipCallback so it can pass itself to UnzipFile in CallToChildThread,
/// which receives entry, size and finish notifications.
/// </summary>
public class ClassItem : MonoBehaviour, ZipUtility.UnzipCallback
{
    /// <summary>
    /// The selected tile, shared by every ClassItem; PointClick replaces it and un-highlights the
    /// previous holder first.
    /// </summary>
    public static ClassItem currItem;
    [SerializeField]
    private Sprite unLockSprite;
    [SerializeField]
    private Sprite LockSprite;

    /// <summary>
    /// True after StartDownLoad and false after StopDownLoad; passed to MainView.UpdateBottomInfo
    /// on click.
    /// </summary>
    private bool bIsLoading;
    private string sName;
    /// <summary>
    /// Passed to UpdateBottomInfo on the first click only, then cleared.
    /// </summary>
    private bool bIsFirst = true;
    /// <summary>
    /// Download size in bytes from OnTotalSize(int); starting at 1 keeps the title text at "0M"
    /// before the real length arrives.
    /// </summary>
    private int nClassSize = 1;

    /// <summary>
    /// The next group is written by the unzip callbacks and read in Update: start means a total
    /// size or a result has arrived, UnFinish means OnFinished ran, Finish makes the completion
    /// block in Update run only once, and UnZipOk holds the result.
    /// </summary>
    private bool bIsUnZipStart;
    /// <summary>
    /// Byte counters for the unzip fraction; nZipSize starting at 1 keeps the division in Update
    /// away from zero, and OnComplete resets nCurrUnZipSize to 1.
    /// </summary>
    private long nCurrUnZipSize = 1;
    private long nZipSize = 1;
    private bool bIsUnFinish;
    private bool bIsFinish;
    private bool bIsUnZipOk;

    /// <summary>
    /// Unzip worker; a null value is what lets SetState or OnComplete start a new one.
    /// </summary>
    private Thread thread;

    /// <summary>
    /// Static, so the first item to run Start finds the parent ScrollRect and every item reuses it.
    /// </summary>
    static ScrollRect sr;
    private bool bIsDrag;
    /// <summary>
    /// Time of the last click on a downloaded item, 0 meaning no pending first click of a
    /// double-click.
    /// </summary>
    private float fClictTime;

    void Awake()
    {
        // An EventTrigger handles drag and scroll events itself, so they stop at this item; the
        // drag handlers below forward them to the shared ScrollRect so the list still scrolls when
        // dragged from a tile.
        UITool.AddTriggersListener(gameObject, EventTriggerType.PointerEnter, PointEnter);
        UITool.AddTriggersListener(gameObject, EventTriggerType.PointerExit, PointExit);
        UITool.AddTriggersListener(gameObject, EventTriggerType.PointerClick, PointClick);

        UITool.AddTriggersListener(gameObject, EventTriggerType.Drag, PointDrag);
        UITool.AddTriggersListener(gameObject, EventTriggerType.BeginDrag, PointBeginDrag);
        UITool.AddTriggersListener(gameObject, EventTriggerType.EndDrag, PointEndDrag);
        UITool.AddTriggersListener(gameObject, EventTriggerType.Scroll, PointScroll);
    }

    void Start()
    {
        sName = name;
        ClassItemLocalInfo item = ClassInfoMgr.GetClassInfoByPlatformID(int.Parse(sName));
        // Restores the saved state; with 更新中 this also restarts the download and with 解压中 it
        // starts the unzip thread.
        SetState(item.state);

        if (sr == null)
        {
            sr = GetComponentInParent<ScrollRect>();
        }
    }

    void Update()
    {
        // Polled every frame because Unity UI may only be changed on the main thread, while these
        // flags are written from the unzip thread.
        if (bIsUnZipStart)
        {
            if (!bIsUnFinish)
            {
                if (currItem == this)
                {
                    // Integer division of bytes into whole megabytes, e.g. 52,428,800 of
                    // 104,857,600 gives "50M/100M".
                    string settitle = (nCurrUnZipSize / 1024 / 1024).ToString("0") + "M/" + (nZipSize / 1024 / 1024).ToString("0") + "M";
                    MonoSingleton<MainView>.Instance.UpdateUnZipProgress((float)nCurrUnZipSize / (float)nZipSize, settitle);
                }
                UpdateCurrClassUnZip((float)nCurrUnZipSize / (float)nZipSize);
            }
            else
            {
                if (!bIsFinish)
                {
                    bIsFinish = true;

                    ClassItemLocalInfo item = ClassInfoMgr.GetClassInfoByPlatformID(int.Parse(sName));
                    // A failed unzip returns the item to 未下载 so it can be downloaded again.
                    item.state = bIsUnZipOk ? ClassItemState.已下载 : ClassItemState.未下载;
                    SetState(item.state);

                    if (currItem == this)
                    {
                        MonoSingleton<MainView>.Instance.UpdateBottomInfo(item, false, false);
                    }
                    ClassInfoMgr.SaveConfig();

                    // The downloaded archive is deleted after unzipping, whether the unzip
                    // succeeded or not.
                    if (File.Exists(item.ClassCachePathName))
                    {
                        File.Delete(item.ClassCachePathName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Aborts a running unzip and lets the ZipUtility clear its file when the tile goes away.
    /// </summary>
    void OnDestroy()
    {
        if (thread != null)
        {
            thread.Abort();
        }
        ClassItemLocalInfo item = ClassInfoMgr.GetClassInfoByPlatformID(int.Parse(sName));
        if (item != null && item.zip != null)
        {
            item.zip.ClearFile();
        }
    }

    /// <summary>
    /// Each state shows one combination of children found by path under LoadState and
    /// AuthorityState, so renaming those objects breaks the lookups; unlisted states hide both
    /// groups.
    /// </summary>
    void SetState(ClassItemState state)
    {
        if (state == ClassItemState.开发中)
        {
            transform.Find("LoadState").gameObject.SetActive(false);
            transform.Find("AuthorityState").gameObject.SetActive(false);
            transform.Find("AuthorityState/togLoad").gameObject.SetActive(false);
            transform.Find("AuthorityState/UnAuthority").gameObject.SetActive(false);
            transform.Find("AuthorityState/Loading").gameObject.SetActive(false);

            // 开发中 tiles take no clicks or hover, because the CanvasGroup stops raycasts.
            transform.GetComponent<CanvasGroup>().interactable = false;
            transform.GetComponent<CanvasGroup>().blocksRaycasts = false;
        }
        else if (state == ClassItemState.Authority)
        {
            transform.Find("LoadState").gameObject.SetActive(false);
            transform.Find("AuthorityState").gameObject.SetActive(true);
            transform.Find("AuthorityState/togLoad").gameObject.SetActive(false);
            transform.Find("AuthorityState/UnAuthority").gameObject.SetActive(true);
            transform.Find("AuthorityState/Loading").gameObject.SetActive(false);
            GetComponent<Image>().sprite = unLockSprite;
        }
        else if (state == ClassItemState.下载中)
        {
            transform.Find("LoadState").gameObject.SetActive(true);
            transform.Find("LoadState/togLoadFinish").gameObject.SetActive(false);
            transform.Find("LoadState/togUnLoad").gameObject.SetActive(false);
            transform.Find("LoadState/Loading").gameObject.SetActive(true);
            transform.Find("LoadState/UnZip").gameObject.SetActive(false);
            transform.Find("LoadState/Updateing").gameObject.SetActive(false);
            transform.Find("AuthorityState").gameObject.SetActive(true);
            transform.Find("AuthorityState/togLoad").gameObject.SetActive(false);
            transform.Find("AuthorityState/UnAuthority").gameObject.SetActive(false);
            transform.Find("AuthorityState/Loading").gameObject.SetActive(true);
            GetComponent<Image>().sprite = unLockSprite;
        }
        else if (state == ClassItemState.已下载)
        {
            transform.Find("LoadState").gameObject.SetActive(true);
            transform.Find("LoadState/togLoadFinish").gameObject.SetActive(true);
            transform.Find("LoadState/togUnLoad").gameObject.SetActive(false);
            transform.Find("LoadState/Loading").gameObject.SetActive(false);
            transform.Find("LoadState/UnZip").gameObject.SetActive(false);
            transform.Find("LoadState/Updateing").gameObject.SetActive(false);
            transform.Find("AuthorityState").gameObject.SetActive(false);
            // Only the selected tile gets the highlighted label colour and a checked finish
            // toggle.
            if (currItem == this)
            {
                transform.Find("LoadState/togLoadFinish/Label").GetComponent<Text>().color = new Color(66f / 255f, 139f / 255f, 1);
                transform.Find("LoadState/togLoadFinish").GetComponent<Toggle>().isOn = true;
            }
            GetComponent<Image>().sprite = unLockSprite;
        }
        else if (state == ClassItemState.未下载)
        {
            transform.Find("LoadState").gameObject.SetActive(true);
            transform.Find("LoadState/togLoadFinish").gameObject.SetActive(false);
            transform.Find("LoadState/togUnLoad").gameObject.SetActive(true);
            transform.Find("LoadState/Loading").gameObject.SetActive(false);
            transform.Find("LoadState/UnZip").gameObject.SetActive(false);
            transform.Find("LoadState/Updateing").gameObject.SetActive(false);
            transform.Find("AuthorityState").gameObject.SetActive(true);
            transform.Find("AuthorityState/togLoad").gameObject.SetActive(true);
            transform.Find("AuthorityState/UnAuthority").gameObject.SetActive(false);
            transform.Find("AuthorityState/Loading").gameObject.SetActive(false);
            GetComponent<Image>().sprite = unLockSprite;
        }
        else if (state == ClassItemState.解压中)
        {
            transform.Find("LoadState").gameObject.SetActive(true);
            transform.Find("LoadState/togLoadFinish").gameObject.SetActive(false);
            transform.Find("LoadState/togUnLoad").gameObject.SetActive(false);
            transform.Find("LoadState/Loading").gameObject.SetActive(false);
            transform.Find("LoadState/UnZip").gameObject.SetActive(true);
            transform.Find("LoadState/Updateing").gameObject.SetActive(false);
            transform.Find("AuthorityState").gameObject.SetActive(true);
            transform.Find("AuthorityState/togLoad").gameObject.SetActive(false);
            transform.Find("AuthorityState/UnAuthority").gameObject.SetActive(false);
            transform.Find("AuthorityState/Loading").gameObject.SetActive(true);

            // Starts the unzip worker only once; OnComplete clears thread before calling here, so
            // a new download does unzip again.
            if (thread == null)
            {
                thread = new Thread(new ThreadStart(CallToChildThread));
                thread.IsBackground = true;
                thread.Start();
                transform.Find("AuthorityState/Loading/Text").GetComponent<Text>().text = "解压中，请稍后...";
            }
        }
        else if (state == ClassItemState.更新中)
        {
            transform.Find("LoadState").gameObject.SetActive(true);
            transform.Find("LoadState/togLoadFinish").gameObject.SetActive(false);
            transform.Find("LoadState/togUnLoad").gameObject.SetActive(false);
            transform.Find("LoadState/Loading").gameObject.SetActive(false);
            transform.Find("LoadState/UnZip").gameObject.SetActive(false);
            transform.Find("LoadState/Updateing").gameObject.SetActive(true);
            transform.Find("AuthorityState").gameObject.SetActive(true);
            transform.Find("AuthorityState/togLoad").gameObject.SetActive(false);
            transform.Find("AuthorityState/UnAuthority").gameObject.SetActive(false);
            transform.Find("AuthorityState/Loading").gameObject.SetActive(true);

            ClassItemLocalInfo item = ClassInfoMgr.GetClassInfoByPlatformID(int.Parse(name));
            transform.Find("AuthorityState/Loading/Text").GetComponent<Text>().text = "更新中，请稍后...";
            // Entering 更新中 immediately starts a fresh download of the item's DownUrl.
            StartDownLoad(item);
        }
        else
        {
            transform.Find("LoadState").gameObject.SetActive(false);
            transform.Find("AuthorityState").gameObject.SetActive(false);
        }
    }

    public void UpdateCurrClassProgress(float fProgress)
    {
        transform.Find("LoadState/Loading/Slider").GetComponent<Slider>().value = fProgress;
    }

    public void UpdateCurrClassUnZip(float fProgress)
    {
        transform.Find("LoadState/UnZip/Slider").GetComponent<Slider>().value = fProgress;
    }

    public void UpdateCurrClassUpdateing(float fProgress)
    {
        transform.Find("LoadState/Updateing/Slider").GetComponent<Slider>().value = fProgress;
    }

    void PointDrag(BaseEventData data)
    {
        // The casts assume pointer events, which is what these trigger types deliver.
        sr.OnDrag((PointerEventData)data);
    }
    void PointBeginDrag(BaseEventData data)
    {
        sr.OnBeginDrag((PointerEventData)data);
        // Marks a drag so a click arriving while it is set is treated as the end of a scroll
        // rather than a selection.
        bIsDrag = true;
    }
    void PointEndDrag(BaseEventData data)
    {
        sr.OnEndDrag((PointerEventData)data);
        bIsDrag = false;
    }
    void PointScroll(BaseEventData data)
    {
        sr.OnScroll((PointerEventData)data);
    }

    private void PointEnter(BaseEventData data)
    {
        Toggle_Extend[] ary = transform.GetComponentsInChildren<Toggle_Extend>();
        foreach (Toggle_Extend tog in ary)
        {
            tog.isOn = true;
        }

        transform.Find("Shadow").gameObject.SetActive(true);
        // DOKill stops the running scale tween first so enter and exit tweens do not fight over
        // the image scale.
        transform.Find("MinImg/img").DOKill();
        transform.Find("MinImg/img").DOScale(1.1f, 1.0f);
    }

    private void PointExit(BaseEventData data)
    {
        Toggle_Extend[] ary = transform.GetComponentsInChildren<Toggle_Extend>();
        foreach (Toggle_Extend tog in ary)
        {
            tog.isOn = false;
        }
        // The selected tile keeps its shadow after the pointer leaves.
        if (currItem != this)
        {
            transform.Find("Shadow").gameObject.SetActive(false);
        }

        transform.Find("MinImg/img").DOKill();
        transform.Find("MinImg/img").DOScale(1, 0.5f);
    }

    private void PointClick(BaseEventData data)
    {
        // The swallowed click also clears the flag, so the next click selects normally.
        if (bIsDrag)
        {
            bIsDrag = false;
            return;
        }

        // Un-highlights the previous selection: toggles off and texts grey, skipping the four
        // status messages so their own colour is kept. When the same tile is clicked again this
        // runs on itself and is undone below.
        if (currItem != null)
        {
            Toggle[] ary = currItem.transform.GetComponentsInChildren<Toggle>();
            foreach (Toggle tog in ary)
            {
                tog.isOn = false;
            }
            Text[] txtAry = currItem.transform.GetComponentsInChildren<Text>();
            Color col = new Color(0.4f, 0.4f, 0.4f);
            foreach (Text txt in txtAry)
            {
                if (txt.text == "下载中，请稍后..." || txt.text == "已暂停..." || txt.text == "更新中，请稍后..." || txt.text == "解压中，请稍后...")
                {
                    continue;
                }
                txt.color = col;
            }
        }

        currItem = this;
        ClassItemLocalInfo item = ClassInfoMgr.GetClassInfoByPlatformID(int.Parse(name));
        // Clicking a not-downloaded tile starts its download right away.
        if (item.state == ClassItemState.未下载)
        {
            transform.Find("LoadState/Loading/togLoad/Label").GetComponent<Text>().text = "下载中";
            transform.Find("AuthorityState/Loading").GetComponent<Animator>().enabled = true;
            transform.Find("AuthorityState/Loading/Text").GetComponent<Text>().text = "下载中，请稍后...";
            item.state = ClassItemState.下载中;
            StartDownLoad(item);
        }
        else if (item.state == ClassItemState.已下载)
        {
            // Double-click detection: first click at 5.0 s stores 5.0; a second at 5.2 s differs
            // by 0.2 < 0.3, so the program starts and the timer resets; a second at 5.6 s just
            // becomes the new first click.
            if (fClictTime == 0)
            {
                fClictTime = Time.time;
            }
            else if (Time.time - fClictTime < 0.3f)
            {
                fClictTime = 0;
                StartExe();
            }
            else
            {
                fClictTime = Time.time;
            }
        }
        SetState(item.state);
        MonoSingleton<MainView>.Instance.UpdateBottomInfo(item, bIsLoading, bIsFirst);
        bIsFirst = false;

        MonoSingleton<MainView>.Instance.UpdateLeftClassInfo(item);

        {
            // Highlights this tile's texts in blue and turns its toggles on, again skipping the
            // status messages.
            Text[] txtAry = transform.GetComponentsInChildren<Text>();
            Color col = new Color(66f / 255f, 139f / 255f, 1);
            foreach (Text txt in txtAry)
            {
                if (txt.text == "下载中，请稍后..." || txt.text == "已暂停..." || txt.text == "更新中，请稍后..." || txt.text == "解压中，请稍后...")
                {
                    continue;
                }
                txt.color = col;
            }

            Toggle[] ary = transform.GetComponentsInChildren<Toggle>();
            foreach (Toggle tog in ary)
            {
                tog.isOn = true;
            }
        }
    }

    /// <summary>
    /// A null info is looked up from the tile's name. Callbacks are attached only when DownLoadFile
    /// returns a handle, but bIsLoading is set either way.
    /// </summary>
    public void StartDownLoad(ClassItemLocalInfo info = null)
    {
        if (info == null)
        {
            info = ClassInfoMgr.GetClassInfoByPlatformID(int.Parse(name));
        }
        // Downloads DownUrl toward ClassOpenPath; the path passed to OnComplete becomes the cached
        // archive that is unzipped.
        DownLoadHandle handle = DownLoadFile.Instance.StartDownLoad(info.DownUrl, info.ClassOpenPath);
        if (handle != null)
        {
            info.dlHandle = handle;
            info.dlHandle.RegisterProgressCB(OnProgress);
            info.dlHandle.RegisterReceiveTotalLengthCB(OnTotalSize);
            info.dlHandle.RegisterCompleteCB(OnComplete);
        }
        bIsLoading = true;

    }

    public void StartLoadStateUI()
    {
        transform.Find("LoadState/Loading/togLoad/Label").GetComponent<Text>().text = "下载中";
        transform.Find("AuthorityState/Loading").GetComponent<Animator>().enabled = true;
        transform.Find("AuthorityState/Loading/Text").GetComponent<Text>().text = "下载中...";
    }

    /// <summary>
    /// Stops by URL, so it matches the download started with the same info.DownUrl, and shows the
    /// paused labels.
    /// </summary>
    public void StopDownLoad(ClassItemLocalInfo info = null)
    {
        if (info == null)
        {
            info = ClassInfoMgr.GetClassInfoByPlatformID(int.Parse(name));
        }
        DownLoadFile.Instance.StopDownLoad(info.DownUrl);
        bIsLoading = false;

        transform.Find("LoadState/Loading/togLoad/Label").GetComponent<Text>().text = "已暂停";
        transform.Find("AuthorityState/Loading").GetComponent<Animator>().enabled = false;
        transform.Find("AuthorityState/Loading/Text").GetComponent<Text>().text = "已暂停...";
    }

    public void StartExe(ClassItemLocalInfo info = null)
    {
        if (info == null)
        {
            info = ClassInfoMgr.GetClassInfoByPlatformID(int.Parse(name));
        }
        // ExePathName is filled by OnExeName during unzip; without an existing file only a log
        // line is written.
        if (!File.Exists(info.ExePathName))
        {
            UnityEngine.Debug.Log("StartError  Path is not exist！");
            return;
        }
        RunProcess(info.ExePathName);
    }

    void RunProcess(string command)
    {
        Process process = new Process();
        process.StartInfo.FileName = command;
        process.StartInfo.CreateNoWindow = true;
        // With shell execute the OS opens the path by its file association; when Start returns
        // false or throws, Application.OpenURL is tried with the same path.
        process.StartInfo.UseShellExecute = true;
        try
        {
            if (!process.Start())
            {
                UnityEngine.Application.OpenURL(command);
            }
        }
        catch
        {
            UnityEngine.Application.OpenURL(command);
        }
        process.Dispose();
    }

    private void OnProgress(float progress)
    {
        if (currItem == this)
        {
            // progress times total bytes gives bytes received, e.g. 0.5 × 104,857,600 shows
            // "50M/100M"; the total is integer-divided into whole megabytes.
            string settitle = (progress * nClassSize / 1024 / 1024).ToString("0") + "M/" + (nClassSize / 1024 / 1024).ToString("0") + "M";
            MonoSingleton<MainView>.Instance.UpdateLoadingProgress(progress, settitle);
        }

        UpdateCurrClassProgress(progress);
        // Both the downloading and updating bars get the same value, since either may be visible.
        UpdateCurrClassUpdateing(progress);
    }

    private void OnTotalSize(int totalLength)
    {
        nClassSize = totalLength;
    }

    /// <summary>
    /// Download finished: resets the unzip flags and counter, records the archive path, switches to
    /// 解压中 and saves the config.
    /// </summary>
    private void OnComplete(string path)
    {
        thread = null;
        bIsUnZipStart = bIsUnFinish = bIsFinish = false;
        nCurrUnZipSize = 1;
        ClassItemLocalInfo item = ClassInfoMgr.GetClassInfoByPlatformID(int.Parse(sName));
        item.state = ClassItemState.解压中;
        item.ClassCachePathName = path;
        transform.Find("AuthorityState/Loading/Text").GetComponent<Text>().text = "解压中，请稍后...";
        // SetState with 解压中 starts the worker because thread was just cleared, so the check
        // further down finds it already running.
        SetState(item.state);

        if (currItem == this)
        {
            MonoSingleton<MainView>.Instance.UpdateBottomInfo(item, false, false);
            Text[] txtAry = transform.GetComponentsInChildren<Text>();
            Color col = new Color(66f / 255f, 139f / 255f, 1);
            foreach (Text txt in txtAry)
            {
                if (txt.text == "下载中，请稍后..." || txt.text == "已暂停..." || txt.text == "更新中，请稍后..." || txt.text == "解压中，请稍后...")
                {
                    continue;
                }
                txt.color = col;
            }
        }

        ClassInfoMgr.SaveConfig();

        if (thread == null)
        {
            thread = new Thread(new ThreadStart(CallToChildThread));
            thread.IsBackground = true;
            thread.Start();
        }
    }

    /// <summary>
    /// Runs on the worker thread; it stores the ZipUtility on the item so OnDestroy can clear it,
    /// and passes this object as the callback.
    /// </summary>
    private void CallToChildThread()
    {
        ClassItemLocalInfo item = ClassInfoMgr.GetClassInfoByPlatformID(int.Parse(sName));
        item.zip = new ZipUtility();
        item.zip.UnzipFile(item.ClassCachePathName, item.ClassOpenPath, (string)null, this);
    }

    public bool OnPreUnzip(ZipEntry _entry)
    {
        return true;
    }
    public void OnPostUnzip(ZipEntry _entry)
    {

    }
    /// <summary>
    /// Adds each unpacked size to the running byte total that Update turns into a fraction.
    /// </summary>
    public void OnPostUnzip(long size)
    {
        nCurrUnZipSize += size;
    }
    /// <summary>
    /// Setting bIsUnZipStart too makes Update reach the completion block even if no total size was
    /// reported.
    /// </summary>
    public void OnFinished(bool _result)
    {
        bIsUnZipOk = _result;
        bIsUnZipStart = bIsUnFinish = true;
    }
    /// <summary>
    /// The long overload is the unzip callback; the int overload above takes the download length.
    /// </summary>
    public void OnTotalSize(long nSize)
    {
        bIsUnZipStart = true;
        nZipSize = nSize;
    }
    /// <summary>
    /// Stores the program path that StartExe later checks and runs.
    /// </summary>
    public void OnExeName(string exeName)
    {
        ClassItemLocalInfo item = ClassInfoMgr.GetClassInfoByPlatformID(int.Parse(sName));
        item.ExePathName = exeName;
        UnityEngine.Debug.Log(item.ExePathName);
    }
}
