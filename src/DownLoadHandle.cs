/*
 * Writes a downloaded body onto the end of a local file, keeping any bytes already there and
 * counting them as done. The constructor measures the existing file, ReceiveContentLength adds the
 * bytes still to come, ReceiveData appends each chunk and reports progress, and CompleteContent
 * closes the file before handing its path to the completion callback.
 */
using System;
using System.IO;
using UnityEngine.Networking;

/// <summary>
/// 下载句柄：追加写入本地文件，支持断点续传
/// </summary>
public class DownLoadHandle : DownloadHandlerScript
{
    private FileStream fs;
    private string sPath;
    private long totalLength;

    /// <summary>
    /// 本地已下载的长度
    /// </summary>
    public long downedLength;

    private Action<float> progressCB;
    private Action<int> receiveTotalLengthCB;
    private Action<string> completeCB;

    public DownLoadHandle(string path)
    {
        sPath = path;
        fs = new FileStream(path, FileMode.Append, FileAccess.Write);
        downedLength = fs.Length;
    }

    public void RegisterProgressCB(Action<float> cb)
    {
        progressCB = cb;
    }

    public void RegisterReceiveTotalLengthCB(Action<int> cb)
    {
        receiveTotalLengthCB = cb;
    }

    public void RegisterCompleteCB(Action<string> cb)
    {
        completeCB = cb;
    }

    protected override void ReceiveContentLength(int contentLength)
    {
        // The announced length covers only what is still to come, so 3,000 bytes on disk plus
        // 7,000 announced gives a total of 10,000, and progress starts at 0.3.
        totalLength = downedLength + contentLength;
        if (receiveTotalLengthCB != null)
        {
            receiveTotalLengthCB((int)totalLength);
        }
    }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        if (data == null || dataLength == 0)
        {
            // Returning false makes UnityWebRequest abort the transfer.
            return false;
        }
        fs.Write(data, 0, dataLength);
        downedLength += dataLength;
        if (progressCB != null)
        {
            progressCB(GetProgress());
        }
        return true;
    }

    protected override float GetProgress()
    {
        if (totalLength == 0)
        {
            return 0;
        }
        return (float)downedLength / totalLength;
    }

    protected override void CompleteContent()
    {
        // The file is closed before the callback runs, so the callback gets a path to a file that
        // is no longer held open.
        OnDispose();
        if (completeCB != null)
        {
            completeCB(sPath);
        }
    }

    /// <summary>
    /// 关闭文件，保留已下载的部分
    /// </summary>
    public void OnDispose()
    {
        if (fs != null)
        {
            fs.Close();
            fs = null;
        }
    }
}
