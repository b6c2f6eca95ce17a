/*
 * Sends encrypted JSON requests to the service at GlobalParamet.sServiceUrl and hands the results
 * to coroutine callbacks supplied by the caller. Each request method builds its JSON by hand,
 * encrypts it and starts PostConnect. PostConnect posts the text, decrypts a successful body and
 * starts the callback with the plain JSON and the caller's remark; on failure the callback gets
 * null or a built {"Code":-1,"Msg":...} object. The scroll notice request instead stores the first
 * notice title in scrollNews for ScrollTextBG to read. The object survives scene loads.
 */
using System;
using System.Collections;
using BelnoTia.Common.DEncrypt;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;

public class NetManager : MonoSingleton<NetManager>
{
    public static string scrollNews;

    /// <summary>
    /// These endpoint paths are relative and get appended to GlobalParamet.sServiceUrl.
    /// </summary>
    private static readonly string sLoginFun = "api/Index/User3DLogin";
    private static readonly string sVersionCheckFun = "api/Index/CheckVersion";
    private static readonly string sClassInfoFun = "api/Index/GetCourse3DInfoList";
    private static readonly string sNoticeNews = "api/Index/GetNoticeNews";

    public static string registerURL = "http://www.edu-portal.example/portal-sc/huodong/yx-3dke/index.html";
    public static string feedBackURL = "https://jinshuju.net/f/KWNRoD";
    public static string buyURL = "http://www.course-shop.example/zhuanti/yixiao/cpy/#zsjz";

    // Use this for initialization
    void Start()
    {
        DontDestroyOnLoad(gameObject);
        GetScrollNotice("mainpage");
    }

    /// <summary>
    /// 登录
    /// </summary>
    public void Login(string userName, string passWord, int classid, string Version, Func<string, string, IEnumerator> callback, string remark = "")
    {
        // Platform is written as a JSON number and every other field as a string. The hardware
        // values need HardwareMgr.Awake to have run already; sIP can still be null at this point,
        // and string.Format then writes an empty string.
        string str = string.Format("\"UserName\":\"{0}\",\"Password\":\"{1}\",\"Platform\":{2},\"VersionNum\":\"{3}\",\"MAC\":\"{4}\",\"CPU\":\"{5}\",\"Mainboard\":\"{6}\",\"GraphicsCard\":\"{7}\",\"DiskId\":\"{8}\",\"MemoryCapacity\":\"{9}\",\"OSName\":\"{10}\",\"Ip\":\"{11}\"",
            userName,
            passWord, classid, Version, HardwareMgr.hardwareInfo.sMac, HardwareMgr.hardwareInfo.sCPU, HardwareMgr.hardwareInfo.sMainBoard, HardwareMgr.hardwareInfo.sDiscreteGraphics,
            HardwareMgr.hardwareInfo.sHardDisk, HardwareMgr.hardwareInfo.sMemoryDisk, HardwareMgr.hardwareInfo.sOperateSystem, HardwareMgr.hardwareInfo.sIP);
        // The outer braces are added after Format, because braces inside a format string would
        // have to be doubled.
        str = "{" + str + "}";

        string content = AesManagedHelper.EncryptAES3D(str);

        StartCoroutine(PostConnect(content, sLoginFun, callback, remark));
    }

    /// <summary>
    /// 检查版本
    /// </summary>
    public void CheckVersion(int classid, string Version, Func<string, string, IEnumerator> callback, string remark = "")
    {
        // For example, classid 3 and Version "1.0" give {"VersionCode":"1.0","Platform":3} before
        // encryption.
        string str = string.Format("\"VersionCode\":\"{0}\",\"Platform\":{1}", Version, classid);
        str = "{" + str + "}";

        string content = AesManagedHelper.EncryptAES3D(str);

        StartCoroutine(PostConnect(content, sVersionCheckFun, callback, remark));
    }

    /// <summary>
    /// 获取课程信息
    /// </summary>
    public void GetClassInfoList(string key, Func<string, string, IEnumerator> callback, string remark = "")
    {
        string str = "{\"UserKey\":\"" + key + "\"}";

        string content = AesManagedHelper.EncryptAES3D(str);
        StartCoroutine(PostConnect(content, sClassInfoFun, callback, remark));
    }

    /// <summary>
    /// 获取公告滚动信息
    /// </summary>
    public void GetScrollNotice(string name)
    {
        string str = "{\"Code\":\"" + name + "\"}";
        string content = AesManagedHelper.EncryptAES3D(str);

        StartCoroutine(PostGetScrollNotice(content, sNoticeNews));
    }


    /// <summary>
    /// Unlike PostConnect, this treats fun as a complete URL, sends a GET with no body, and passes
    /// the reply text to the callback without decrypting it.
    /// </summary>
    IEnumerator PostClassInfoList(string fun, Func<string, string, IEnumerator> callback, string remark)
    {
        UnityWebRequest request = new UnityWebRequest(fun, "GET");

        request.downloadHandler = new DownloadHandlerBuffer();

        request.SetRequestHeader("Content-Type", "application/json");
        yield return request.SendWebRequest();
        if (request.responseCode == 200)
        {
            string msg = request.downloadHandler.text;
            if (!string.IsNullOrEmpty(msg))
            {
                if (callback != null)
                {
                    StartCoroutine(callback(msg, remark));
                }
            }
            else
            {
                if (callback != null)
                {
                    StartCoroutine(callback(null, remark));
                }
            }
        }
        else
        {
            if (callback != null)
            {
                StartCoroutine(callback(null, remark));
            }
        }
    }

    IEnumerator PostConnect(string json, string fun, Func<string, string, IEnumerator> callback, string remark)
    {
        UnityWebRequest request = new UnityWebRequest(GlobalParamet.sServiceUrl + fun, "POST");

        byte[] postBytes = Encoding.Default.GetBytes(json);

        request.uploadHandler = new UploadHandlerRaw(postBytes);
        request.downloadHandler = new DownloadHandlerBuffer();

        request.SetRequestHeader("Content-Type", "application/json; charset=utf-8");

        yield return request.SendWebRequest();

        // Only status 200 counts as success. An empty body on success gives the callback null.
        if (request.responseCode == 200)
        {
            string msg = request.downloadHandler.text;
            Debug.Log("数据成功！");
            if (!string.IsNullOrEmpty(msg))
            {
                string jsonmsg = AesManagedHelper.DecryptAES3D(msg);
                Debug.Log("数据完成！");
                if (callback != null)
                {
                    StartCoroutine(callback(jsonmsg, remark));
                }
            }
            else
            {
                if (callback != null)
                {
                    StartCoroutine(callback(null, remark));
                }
            }
        }
        else
        {
            if (callback != null)
            {
                // The error text has its spaces removed and is lower-cased before matching. For
                // example, "Cannot resolve destination host" becomes
                // "cannotresolvedestinationhost" and matches the second case. The two known
                // network failures get a fixed message with the response code; any other error
                // passes its own text through.
                string error = request.error.Replace(" ", string.Empty).ToLower();
                string result = null;
                if (error.Contains("generic/unknownhttp"))
                {
                    result = "{\"Code\":" + (-1) + ",\"Msg\":\"" + "网络连接错误！ " + request.responseCode + "\"}";
                }
                else if (error.Contains("cannotresolve"))
                {
                    result = "{\"Code\":" + (-1) + ",\"Msg\":\"" + "网络连接错误！ " + request.responseCode + "\"}";
                }
                else
                {
                    result = "{\"Code\":" + (-1) + ",\"Msg\":\"" + request.error + "\"}";
                }
                StartCoroutine(callback(result, remark));
            }
        }
        // StartCoroutine runs the callback up to its first yield before returning, so that part
        // runs before the request is disposed.
        request.Dispose();
    }

    IEnumerator PostGetScrollNotice(string content, string url)
    {
        UnityWebRequest request = new UnityWebRequest(GlobalParamet.sServiceUrl + url, "POST");

        byte[] postBytes = new UTF8Encoding().GetBytes(content);

        request.uploadHandler = new UploadHandlerRaw(postBytes);
        request.downloadHandler = new DownloadHandlerBuffer();

        request.SetRequestHeader("Content-Type", "application/json");

        yield return request.SendWebRequest();

        if (request.responseCode == 200)
        {
            string msg = request.downloadHandler.text;
            if (!string.IsNullOrEmpty(msg))
            {
                string jsonmsg = AesManagedHelper.DecryptAES3D(msg);
                JsonData result = JsonMapper.ToObject(jsonmsg);
                // Code is compared as the string "1", and only the first Data entry's Title is
                // used. Carriage returns and all spaces are removed, so "Open  day\r" becomes
                // "Openday". On failure scrollNews keeps its previous value.
                if (result["Code"].ToString() == "1")
                {
                    string title = result["Data"][0]["Title"].ToString();
                    scrollNews = title.Replace("\r", string.Empty).Replace(" ", string.Empty);
                }
            }
        }
        else
        {
            Debug.Log(request.error + "  " + request.responseCode);
        }
        request.Dispose();
    }
}
