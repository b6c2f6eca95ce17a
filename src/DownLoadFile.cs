/*
 * Runs file downloads through UnityWebRequest on one lazily created component, tracking each
 * active request in listRequest by URL. StartDownLoad builds a DownLoadHandle for the target file,
 * sends a ranged GET and registers the request. Update polls every frame, disposing and
 * unregistering finished requests. StopDownLoad and OnApplicationQuit end requests early, calling
 * the handle's OnDispose before disposing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using System.IO;
using System;

/// <summary>
/// 下载文件
/// </summary>
public class DownLoadFile : MonoBehaviour
{
    private static DownLoadFile instance = null;

    public static DownLoadFile Instance
    {
        get
        {
            if (instance == null)
            {
                // The first access builds a GameObject named "DownLoad" carrying this component,
                // so Update can poll the requests.
                instance = new GameObject("DownLoad").AddComponent<DownLoadFile>();
            }
            return instance;
        }
    }


    /// <summary>
    /// 当前下载列表
    /// </summary>
    public Dictionary<string, UnityWebRequest> listRequest = new Dictionary<string, UnityWebRequest>();

    /// <summary>
    /// 开始下载
    /// </summary>
    /// <param name="url"></param>
    /// <param name="savePath"></param>
    public DownLoadHandle StartDownLoad(string url, string savePath)
    {
        // Only one request per URL may run at a time, so a repeat call returns null and callers
        // must check the result.
        if (listRequest.ContainsKey(url))
        {
            Debug.Log("下载列表已经存在==>" + url);
            return null;
        }

        if (!Directory.Exists(savePath))
        {
            Directory.CreateDirectory(savePath);
        }

        // The text after the last slash or backslash is used, e.g. ".../files/a.zip" gives
        // "a.zip", joined onto savePath.
        string fileName = GetFileNameByPath(url);
        DownLoadHandle downLoadHandle = new DownLoadHandle(savePath + "/" + fileName);

        UnityWebRequest _unityWeb = UnityWebRequest.Get(url);
        _unityWeb.chunkedTransfer = true;
        _unityWeb.disposeDownloadHandlerOnDispose = true;
        // Asks for bytes from the handle's downedLength onward, so a handle reporting an existing
        // length resumes the file instead of restarting it.
        _unityWeb.SetRequestHeader("Range", "bytes=" + downLoadHandle.downedLength + "-");
        _unityWeb.downloadHandler = downLoadHandle;
        _unityWeb.SendWebRequest();
        listRequest.Add(url, _unityWeb);

        return downLoadHandle;
    }

    /// <summary>
    /// 停止下载
    /// </summary>
    /// <param name="url"></param>
    public void StopDownLoad(string url)
    {
        UnityWebRequest _unityWeb = null;
        if (!listRequest.TryGetValue(url, out _unityWeb))
        {
            Debug.Log("不存在下载连接==>" + url);
            return;
        }
        // The entry is removed first so that Update never reaches a request that has been aborted
        // and disposed.
        listRequest.Remove(url);
        (_unityWeb.downloadHandler as DownLoadHandle).OnDispose();
        _unityWeb.Abort();
        _unityWeb.Dispose();
    }

    /// <summary>
    /// 刷新
    /// </summary>
    private void Update()
    {
        // Finished keys are collected first, because removing from a Dictionary while enumerating
        // its Keys throws.
        List<string> removeList = new List<string>();
        foreach (var key in listRequest.Keys)
        {
            UnityWebRequest _unityWeb = listRequest[key];
            if (_unityWeb.isDone)
            {
                Debug.Log(_unityWeb.responseCode);
                _unityWeb.Dispose();
                removeList.Add(key);
            }
        }

        for (int i = 0; i < removeList.Count; i++)
        {
            listRequest.Remove(removeList[i]);
        }
        removeList.Clear();
    }

    private void OnApplicationQuit()
    {
        foreach (var key in listRequest.Keys)
        {
            (listRequest[key].downloadHandler as DownLoadHandle).OnDispose();
            listRequest[key].Dispose();
        }
        listRequest.Clear();
    }

    private string GetFileNameByPath(string pathName)
    {
        int _startIndex = 0;
        _startIndex = pathName.Length - 1;
        for (; _startIndex > 0; --_startIndex)
        {
            if (pathName[_startIndex] == '/' || pathName[_startIndex] == '\\')
            {
                break;
            }
        }

        return pathName.Substring(_startIndex + 1, pathName.Length - _startIndex - 1);
    }
}
