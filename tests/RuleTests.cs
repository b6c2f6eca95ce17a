using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RuleTests
{
    class Handle : DownLoadHandle
    {
        public Handle(string path) : base(path)
        {
        }

        public void Arrive(int contentLength, byte[] data)
        {
            ReceiveContentLength(contentLength);
            ReceiveData(data, data.Length);
            CompleteContent();
        }
    }

    class Recorder : ZipUtility.UnzipCallback
    {
        public List<string> calls = new List<string>();
        public long total;
        public long unpacked;

        public bool OnPreUnzip(ZipEntry _entry)
        {
            calls.Add("pre " + _entry.Name);
            return !_entry.Name.StartsWith("skip");
        }

        public void OnPostUnzip(ZipEntry _entry)
        {
            calls.Add("post " + _entry.Name);
        }

        public void OnPostUnzip(long size)
        {
            unpacked += size;
        }

        public void OnFinished(bool _result)
        {
            calls.Add("finished " + _result);
        }

        public void OnTotalSize(long nSize)
        {
            total = nSize;
            calls.Add("total");
        }

        public void OnExeName(string exeName)
        {
            calls.Add("exe " + exeName);
        }
    }

    [Fact]
    public void DownLoadHandleResumesAfterTheBytesOnDisk()
    {
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
        Handle handle = new Handle(path);
        int total = 0;
        float progress = 0;
        string done = null;
        handle.RegisterReceiveTotalLengthCB(n => total = n);
        handle.RegisterProgressCB(p => progress = p);
        handle.RegisterCompleteCB(p => done = p);
        Assert.Equal(3, handle.downedLength);

        handle.Arrive(2, new byte[] { 4, 5 });

        Assert.Equal(5, total);
        Assert.Equal(1f, progress);
        Assert.Equal(path, done);
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(path));
    }

    [Fact]
    public void ZipUtilityCallsBackInOrderWithSizesAndExe()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string zip = dir + "/c.zip";
        using (ZipArchive archive = System.IO.Compression.ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            Add(archive, "课程.exe", "exe");
            Add(archive, "data/a.txt", "hello");
            Add(archive, "skip.txt", "no");
        }
        Recorder recorder = new Recorder();

        new ZipUtility().UnzipFile(zip, dir + "/out/", null, recorder);

        string exe = Path.GetFullPath(dir + "/out/课程.exe");
        Assert.Equal(new[] { "total", "pre 课程.exe", "post 课程.exe", "exe " + exe, "pre data/a.txt", "post data/a.txt", "pre skip.txt", "finished True" }, recorder.calls);
        Assert.Equal(10, recorder.total);
        Assert.Equal(8, recorder.unpacked);
        Assert.Equal("hello", File.ReadAllText(dir + "/out/data/a.txt"));
        Assert.False(File.Exists(dir + "/out/skip.txt"));

        File.WriteAllText(zip, "not a zip");
        recorder = new Recorder();
        new ZipUtility().UnzipFile(zip, dir + "/out/", null, recorder);
        Assert.Equal(new[] { "finished False" }, recorder.calls);
    }

    static void Add(ZipArchive archive, string name, string text)
    {
        using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open(), new UTF8Encoding(false)))
        {
            writer.Write(text);
        }
    }
}
