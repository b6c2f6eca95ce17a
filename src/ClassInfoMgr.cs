/*
 * Keeps a local list of courses in step with the course list the server returns, and saves that
 * list as the local config. Start sets the zip code page and asks NetManager for the list; the
 * callback then reloads the saved config, merges in server entries, drops entries the server no
 * longer lists, saves, and passes the list to MainView to build the UI. The merge sets each
 * course's ClassItemState from its authorization value and version. It deletes course folders when
 * access is lost, when a course is removed or when a newer version replaces downloaded content,
 * but only for paths inside the class cache folder.
 */
#region 命名空间
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;

using System;
#endregion

#region 服务器数据
/// <summary>
/// Server reply for the course list: Code "1" means the Data list is processed, any other code only
/// logs Msg.
/// </summary>
public class ClassServerInfo
{
    public string Code;
    public string Msg;
    public List<ClassItemInfo> Data;

}

public class ClassItemInfo
{
    /// <summary>
    /// Course key: local and server entries are matched on this value alone.
    /// </summary>
    public int Platform;
    public string PlatformName;
    public string ExamUrl;
    public string ImageUrl;
    public string Introduction;
    /// <summary>
    /// 1 means the course can be downloaded, 0 means no permission, -1 means in development; any
    /// other value leaves a new entry at the default state.
    /// </summary>
    public int IsAuthorization;
    /// <summary>
    /// Parsed with System.Version when updating, so it must be a dotted numeric string such as
    /// "1.10".
    /// </summary>
    public string VersionNum;
    public string DownUrl;
}
#endregion

#region 本地课程

/// <summary>
/// Server course data plus the local state and paths that are written to the config file.
/// </summary>
public class ClassItemLocalInfo : ClassItemInfo
{
    public ClassItemState state;

    public string ImgPathName;
    public string ClassCachePathName;
    /// <summary>
    /// Built as the cache path plus PlatformName plus "/"; ImgPathName and ClassCachePathName are
    /// both derived from it.
    /// </summary>
    public string ClassOpenPath;
    public string ExePathName;

    /// <summary>
    /// This field and the three below hold runtime objects for the download, the UI row, the image
    /// and the zip.
    /// </summary>
    [NonSerialized]
    public DownLoadHandle dlHandle;

    [NonSerialized]
    public Transform objClassItemUI;

    [NonSerialized]
    public Sprite Img;

    [NonSerialized]
    public ZipUtility zip;
}
#endregion

public class ClassInfoMgr : MonoBehaviour
{

    /// <summary>
    /// Static and shared by GetClassInfoByPlatformID and SaveConfig; it stays null until a config
    /// is loaded or a server reply is merged.
    /// </summary>
    private static List<ClassItemLocalInfo> classItemLocalInfo;


    private void Start()
    {
        System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("gb2312");
        // The code page is a static SharpZipLib default, so it is set here before the course list
        // is requested and any zip work starts.
        ZipConstants.DefaultCodePage = encoding.CodePage; //是zip有中文出问题的地方

        NetManager.Instance.GetClassInfoList(GameState.sKey, ClassInfoCallBack, string.Empty);
    }

    IEnumerator ClassInfoCallBack(string info, string mark)
    {
        yield return new WaitForEndOfFrame();
        if (!string.IsNullOrEmpty(info))
        {
            // Line breaks are turned into spaces and the text is trimmed before the JSON is
            // parsed.
            ClassServerInfo serverInfo = JsonConvert.DeserializeObject<ClassServerInfo>(info.Replace('\r', ' ').Replace('\n',' ').Trim());
            if (serverInfo != null && serverInfo.Code == "1")
            {
                // Order matters: the saved list is loaded first so the merge updates existing
                // entries, and deletion runs after the merge, checking the local list against the
                // same server Data.
                ParseLocalClassInfo();
                UpdateAddClass(serverInfo);
                DeleteClass(serverInfo);
                serverInfo = null;
                SaveConfig();
                MainView.Instance.GenerateClassUI(classItemLocalInfo);
            }
            else if (serverInfo != null)
            {
                Debug.Log(serverInfo.Msg);
            }
        }
    }

    //更新&&新增
    void UpdateAddClass(ClassServerInfo serverInfo)
    {
        if (classItemLocalInfo == null)
        {
            classItemLocalInfo = new List<ClassItemLocalInfo>();
        }
        // Updates each course the server lists, or adds it if it is new.
        foreach (ClassItemInfo info in serverInfo.Data)
        {
            ClassItemLocalInfo local = classItemLocalInfo.Find((ClassItemLocalInfo c) =>
            {
                return c.Platform == info.Platform;
            });
            if (local == null)//初始化场景
            {
                ClassItemLocalInfo newLocal = new ClassItemLocalInfo();
                newLocal.Platform = info.Platform;
                newLocal.PlatformName = info.PlatformName;
                newLocal.ExamUrl = info.ExamUrl;
                newLocal.ImageUrl = info.ImageUrl;
                // Carriage returns and every space are stripped from the introduction text.
                newLocal.Introduction = info.Introduction.Replace("\r", string.Empty).Replace(" ",string.Empty);
                newLocal.IsAuthorization = info.IsAuthorization;
                newLocal.VersionNum = info.VersionNum;
                newLocal.DownUrl = info.DownUrl;

                newLocal.ClassOpenPath = FileMgr.Instance.GetClassCachePath() + newLocal.PlatformName + "/";
                // A PlatformName that resolves outside the cache folder (for example one
                // containing "..") makes the course skipped entirely, so it never enters the list.
                if (!IsInsideCachePath(newLocal.ClassOpenPath))
                {
                    continue;
                }
                newLocal.ImgPathName = newLocal.ClassOpenPath + "img.jpg";
                newLocal.ClassCachePathName = newLocal.ClassOpenPath;
                if (newLocal.IsAuthorization == 1)
                {
                    newLocal.state = ClassItemState.未下载;
                }
                else if (newLocal.IsAuthorization == 0)
                {
                    newLocal.state = ClassItemState.无权限;

                }
                else if (newLocal.IsAuthorization == -1)
                {
                    newLocal.state = ClassItemState.开发中;
                }
                classItemLocalInfo.Add(newLocal);
            }
            else//非第一次运行
            {
                // The old authorization is kept so that content downloaded while it was 1 can be
                // removed if access is now 0 or -1.
                int isAuthor = local.IsAuthorization;
                local.IsAuthorization = info.IsAuthorization;
                local.PlatformName = info.PlatformName;
                local.Introduction = info.Introduction.Replace("\r", string.Empty).Replace(" ", string.Empty);
                local.ImageUrl = info.ImageUrl;
                local.DownUrl = info.DownUrl;
                local.ExamUrl = info.ExamUrl;
                //1 有权限
                if (local.IsAuthorization == 1)
                {
                    if (info.VersionNum != null)
                    {
                        // Versions are compared as versions, so 1.10 is newer than 1.9; a null local
                        // version never triggers an update.
                        if (local.VersionNum != null && new Version(info.VersionNum).CompareTo(new Version(local.VersionNum)) > 0)//有更新
                        {
                            local.VersionNum = info.VersionNum;

                            // Only content that was downloaded, partly downloaded or being
                            // extracted is wiped and marked for update; a course still in 未下载
                            // keeps its state but takes the new version number.
                            if (local.state == ClassItemState.解压中
                                || local.state == ClassItemState.已下载
                                || local.state == ClassItemState.下载中
                                || local.state == ClassItemState.更新中)
                            {//之前下载过一点然后解压了
                                if (IsInsideCachePath(local.ClassOpenPath))
                                {
                                    FileMgr.Instance.DeleteDirectory(local.ClassOpenPath);
                                }
                                local.state = ClassItemState.更新中;
                            }

                        }
                        else//是否之前下载不完整
                        {
                            // Same version: a state left over from an unfinished session, such as
                            // 下载中, falls back to 未下载, while 已下载, 解压中 and 更新中 are kept.
                            if (local.state != ClassItemState.已下载
                                && local.state != ClassItemState.解压中
                                && local.state != ClassItemState.更新中)
                                local.state = ClassItemState.未下载;
                            else if (local.state == ClassItemState.开发中)
                            {
                                local.state = ClassItemState.未下载;
                            }
                        }
                    }
                }
                else if (local.IsAuthorization == 0)
                {
                    // The state changes whatever the old value was; the folder is removed only if
                    // the course was authorized before.
                    local.state = ClassItemState.无权限;
                    if ((isAuthor == 1) && Directory.Exists(local.ClassOpenPath) && IsInsideCachePath(local.ClassOpenPath))
                    {
                        FileMgr.Instance.DeleteDirectory(local.ClassOpenPath);
                        Directory.Delete(local.ClassOpenPath);
                    }

                }
                else if (local.IsAuthorization == -1)
                {
                    local.state = ClassItemState.开发中;
                    if ((isAuthor == 1) && Directory.Exists(local.ClassOpenPath) && IsInsideCachePath(local.ClassOpenPath))
                    {
                        FileMgr.Instance.DeleteDirectory(local.ClassOpenPath);
                        Directory.Delete(local.ClassOpenPath);
                    }
                }
            }
        }
    }

    void DeleteClass(ClassServerInfo serverInfo)
    {
        // Removals are gathered first because removing from classItemLocalInfo inside its own
        // foreach would throw.
        List<ClassItemLocalInfo> delClassList = new List<ClassItemLocalInfo>();
        foreach (ClassItemLocalInfo info in classItemLocalInfo)
        {
            ClassItemInfo localInfo = serverInfo.Data.Find((ClassItemInfo c) =>
            {
                return c.Platform == info.Platform;
            });
            if (localInfo == null)//服务器上已经没有这个班级
            {
                delClassList.Add(info);
            }
        }
        foreach (var t in delClassList)
        {
            ClearClassInfo(t);
            classItemLocalInfo.Remove(t);
        }
        delClassList.Clear();
        delClassList = null;

    }
    private void ClearClassInfo(ClassItemLocalInfo info)
    {
        // Deletes the course folder only when it exists and lies inside the cache folder.
        if (Directory.Exists(info.ClassOpenPath) && IsInsideCachePath(info.ClassOpenPath))
        {
            FileMgr.Instance.DeleteDirectory(info.ClassOpenPath);
            Directory.Delete(info.ClassOpenPath);
        }

    }

    /// <summary>
    /// Returns true only for a path strictly below the class cache folder. Example: base "C:/cache"
    /// becomes "C:\cache\"; "C:/cache/Math/" becomes "C:\cache\Math\", which is longer and starts
    /// with the base, so true. The cache folder itself has equal length, so false. "C:\cache2\"
    /// does not match "C:\cache\" because of the added separator. Any exception from path
    /// resolution gives false.
    /// </summary>
    private static bool IsInsideCachePath(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }
        try
        {
            string basePath = FileMgr.Instance.GetClassCachePath();
            // An empty cache path falls back to the current directory.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            return full.Length > baseFull.Length && full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }

    void ParseLocalClassInfo()
    {
        // Cleared first so an empty config leaves null, which UpdateAddClass replaces with an
        // empty list.
        classItemLocalInfo = null;
        string strJsonInfo = FileMgr.Instance.GetConfigInfo();
        if (!string.IsNullOrEmpty(strJsonInfo))
        {
            classItemLocalInfo = JsonConvert.DeserializeObject<List<ClassItemLocalInfo>>(strJsonInfo);
        }

    }

    /// <summary>
    /// Returns the first course with this Platform, or null; the list must already be loaded.
    /// </summary>
    public static ClassItemLocalInfo GetClassInfoByPlatformID(int nID)
    {
        return classItemLocalInfo.Find((ClassItemLocalInfo c) =>
        {
            return c.Platform == nID;
        });
    }

    /// <summary>
    /// Serializes the whole shared list.
    /// </summary>
    public static void SaveConfig()
    {
        string strJson = JsonConvert.SerializeObject(classItemLocalInfo);
        FileMgr.Instance.SaveConfigInfo(strJson);
    }
}
