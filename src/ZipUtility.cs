/*
 * Extracts a zip archive, with an optional password, into a folder and reports to a callback
 * object: the total uncompressed size first, then for each entry a pre-check that may skip it and
 * two post notifications, the path of any extracted .exe, and at the end success or failure. The
 * open archive sits in a field so ClearFile can close it on both outcomes.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// 解压工具
/// </summary>
public class ZipUtility
{
    /// <summary>
    /// 解压回调
    /// </summary>
    public interface UnzipCallback
    {
        bool OnPreUnzip(ZipEntry _entry);
        void OnPostUnzip(ZipEntry _entry);
        void OnPostUnzip(long size);
        void OnFinished(bool _result);
        void OnTotalSize(long nSize);
        void OnExeName(string exeName);
    }

    private ZipFile zipFile;

    /// <summary>
    /// 解压文件到指定目录
    /// </summary>
    public void UnzipFile(string zipPath, string outPath, string password, UnzipCallback callback)
    {
        try
        {
            zipFile = new ZipFile(zipPath);
            zipFile.Password = password;
            long nTotalSize = 0;
            // This first pass only sums sizes, so the callback knows the total before any byte is
            // written.
            foreach (ZipEntry entry in zipFile)
            {
                nTotalSize += entry.Size;
            }
            callback.OnTotalSize(nTotalSize);

            foreach (ZipEntry entry in zipFile)
            {
                if (!callback.OnPreUnzip(entry))
                {
                    continue;
                }
                string path = Path.GetFullPath(Path.Combine(outPath, entry.Name));
                if (entry.IsDirectory)
                {
                    Directory.CreateDirectory(path);
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (Stream input = zipFile.GetInputStream(entry))
                    using (FileStream output = File.Create(path))
                    {
                        input.CopyTo(output);
                    }
                }
                // A skipped entry gets no post calls, so sizes summed from OnPostUnzip(long) end
                // below the total when OnPreUnzip rejects any entry.
                callback.OnPostUnzip(entry.Size);
                callback.OnPostUnzip(entry);
                if (entry.IsFile && path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    callback.OnExeName(path);
                }
            }
            ClearFile();
            callback.OnFinished(true);
        }
        catch (Exception)
        {
            ClearFile();
            callback.OnFinished(false);
        }
    }

    /// <summary>
    /// 关闭打开的压缩文件
    /// </summary>
    public void ClearFile()
    {
        if (zipFile != null)
        {
            zipFile.Close();
            zipFile = null;
        }
    }
}
