/*
 * Keeps two disk locations for the launcher: an encrypted configuration text file under the
 * streaming assets folder, and a hidden cache folder under the data folder. The lazy Instance
 * getter fills both static paths and creates the folders, so the other methods rely on Instance
 * having been read first. The configuration is written and read as text encrypted and decrypted by
 * the AES helper's 3D pair. DeleteDirectory empties a folder tree but leaves the top folder in
 * place.
 */
using BelnoTia.Common.DEncrypt;
using System;
using System.IO;
using UnityEngine;

public class FileMgr
{
    //存储小游戏本地信息路径
    private static string sClassInfoLocalPathName;
    //存储小游戏路径
    private static string sClassCachePath;

    private static FileMgr instance;

    public static FileMgr Instance
    {
        get
        {
            // Both static paths are filled in only here, on the first read of Instance, and stay
            // null until then.
            if (instance == null)
            {
                instance = new FileMgr();
                sClassInfoLocalPathName = Application.streamingAssetsPath + "/ClassInfo.txt";
                if (!Directory.Exists(Application.streamingAssetsPath))
                {
                    Directory.CreateDirectory(Application.streamingAssetsPath);
                }
                sClassCachePath = Application.dataPath + "/ClassCache/";
                if (!Directory.Exists(sClassCachePath))
                {
                    Directory.CreateDirectory(sClassCachePath);
                    // Hidden is set on both branches, so a cache folder that already exists is
                    // marked hidden again on first access.
                    File.SetAttributes(sClassCachePath, FileAttributes.Hidden);
                }
                else
                {
                    File.SetAttributes(sClassCachePath, FileAttributes.Hidden);
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// 获取课程存储路径
    /// </summary>
    public string GetClassCachePath()
    {
        return sClassCachePath;
    }

    /// <summary>
    /// 获取配置文件
    /// </summary>
    public string GetConfigInfo()
    {
        if (File.Exists(sClassInfoLocalPathName))
        {
            string str = File.ReadAllText(sClassInfoLocalPathName);
            // A missing file and a decrypt result that is null or empty both end in string.Empty,
            // so callers cannot tell them apart.
            string jsonInfo = AesManagedHelper.DecryptAES3D(str);
            if (!string.IsNullOrEmpty(jsonInfo))
            {
                return jsonInfo;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// 保存配置文件
    /// </summary>
    public void SaveConfigInfo(string info)
    {
        string str = AesManagedHelper.EncryptAES3D(info);
        if (File.Exists(sClassInfoLocalPathName))
        {
            // The old file is marked Hidden by the previous save, and Windows can refuse to
            // overwrite a hidden file in place. Deleting it first means the write starts from a
            // new file.
            File.Delete(sClassInfoLocalPathName);
        }

        File.WriteAllText(sClassInfoLocalPathName, str);
        // SetAttributes replaces the file's attribute set with Hidden alone.
        File.SetAttributes(sClassInfoLocalPathName, FileAttributes.Hidden);
    }

    /// <summary>
    /// 删除指定文件夹及子目录和文件
    /// </summary>
    /// <param name="path"></param>
    public void DeleteDirectory(string path)
    {
        try
        {
            // Only the contents are removed: each subfolder is emptied recursively and then
            // deleted, and the folder at path itself remains. Any exception is swallowed, so a
            // failure partway silently leaves the rest in place.
            if (Directory.Exists(path))
            {
                //删除文件夹下所有文件
                DirectoryInfo dir = new DirectoryInfo(path);
                foreach (FileInfo i in dir.GetFiles())
                {
                    File.Delete(i.DirectoryName + "/" + i.Name);      //删除指定文件
                }

                //删除所有子目录
                DirectoryInfo[] info = dir.GetDirectories();
                foreach (var item in info)
                {
                    DeleteDirectory(item.FullName);
                    Directory.Delete(item.FullName);
                }
            }
        }
        catch (Exception)
        {
        }
    }
}
