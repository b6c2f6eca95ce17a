/*
 * xUnit tests covering a resumable download handle, zip extraction callbacks, course-list merging
 * after login, failed network requests and login form checks. Handle and Recorder are test
 * doubles: Handle pushes bytes through the download handle's receive steps, and Recorder logs each
 * unzip callback so that its order can be asserted. The scene tests start a Launcher and poll with
 * Until until the UI reaches the expected state. Parallel runs are turned off because these tests
 * change process-wide state such as HttpClient.DefaultProxy and files on disk.
 */
extern alias server;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Launcher;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RuleTests
{
    /// <summary>
    /// Gives tests access to the handle's receive pipeline so a download response can be replayed
    /// without a network.
    /// </summary>
    class Handle : DownLoadHandle
    {
        public Handle(string path) : base(path)
        {
        }

        /// <summary>
        /// Replays a response in order: content length, then the body, then completion. The test
        /// shows the reported total is the bytes already on disk plus this length, so 3 on disk
        /// plus 2 arriving gives 5.
        /// </summary>
        public void Arrive(int contentLength, byte[] data)
        {
            ReceiveContentLength(contentLength);
            ReceiveData(data, data.Length);
            CompleteContent();
        }
    }

    /// <summary>
    /// Returning false from OnPreUnzip for names that start with "skip" makes the utility leave
    /// that entry out, and no post call is logged for it.
    /// </summary>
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

        /// <summary>
        /// Adds up the sizes of extracted entries. In the test this is 3 for "exe" plus 5 for
        /// "hello", which gives 8; the skipped "no" is not counted.
        /// </summary>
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
        // The temp file starts empty, so writing three bytes makes the handle treat 3 bytes as
        // already downloaded.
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
        // The new bytes must be appended after the existing ones, not overwrite them.
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(path));
    }

    [Fact]
    public void ZipUtilityCallsBackInOrderWithSizesAndExe()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string zip = dir + "/c.zip";
        using (ZipArchive archive = System.IO.Compression.ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            // The non-ASCII name checks name handling. Because the entry is an .exe, OnExeName
            // should follow its post call with the full extracted path.
            Add(archive, "课程.exe", "exe");
            Add(archive, "data/a.txt", "hello");
            Add(archive, "skip.txt", "no");
        }
        Recorder recorder = new Recorder();

        new ZipUtility().UnzipFile(zip, dir + "/out/", null, recorder);

        string exe = Path.GetFullPath(dir + "/out/课程.exe");
        Assert.Equal(new[] { "total", "pre 课程.exe", "post 课程.exe", "exe " + exe, "pre data/a.txt", "post data/a.txt", "pre skip.txt", "finished True" }, recorder.calls);
        // The total covers every entry, skipped ones included: 3 + 5 + 2 = 10.
        Assert.Equal(10, recorder.total);
        Assert.Equal(8, recorder.unpacked);
        Assert.Equal("hello", File.ReadAllText(dir + "/out/data/a.txt"));
        Assert.False(File.Exists(dir + "/out/skip.txt"));

        // Once the file holds plain text it can no longer be opened as an archive, so the only
        // expected callback is a failed finish.
        File.WriteAllText(zip, "not a zip");
        recorder = new Recorder();
        new ZipUtility().UnzipFile(zip, dir + "/out/", null, recorder);
        Assert.Equal(new[] { "finished False" }, recorder.calls);
    }

    [Fact]
    public void MergeDropsLostAndRemovedCoursesAndStripsIntroductions()
    {
        using (Launcher launcher = new Launcher())
        {
            launcher.Download(101);
            string folder = Course(101).ClassOpenPath;
            // Removes the third course from the served data. After the merge, course 103, its
            // cache folder and its config entry are expected to be gone.
            launcher.Edit(data => data["Courses"].AsArray().RemoveAt(2));
            EngineLoop.LoadScene("StartScene");
            Until(() => Active(Form + "btnLogin"));
            EngineLoop.Frame();
            Run("type " + Form + "UserName student");
            Run("type " + Form + "Password 123456");
            Run("click " + Form + "btnLogin");
            Until(() => Active(Items + "102"));

            Assert.Equal(ClassItemState.无权限, Course(101).state);
            Assert.False(Directory.Exists(folder + "data"));
            Assert.Equal("搭建串联与并联电路，\n测量电流和电压。", Course(101).Introduction);
            Assert.Null(Course(103));
            Assert.False(Directory.Exists(FileMgr.Instance.GetClassCachePath() + "人体解剖"));
            Assert.Equal(2, JArray.Parse(FileMgr.Instance.GetConfigInfo()).Count);
        }
    }

    [Fact]
    public void AFailedRequestAnswersCodeMinusOneWithItsError()
    {
        using (new Launcher())
        {
            Until(() => Active(Form + "btnLogin"));
            // A proxy on a closed local port makes the request fail to connect. The answer should
            // be code -1 with the connection error as its message.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:1");
            string answer = null;
            // The callback takes the shape of a coroutine, so it stores the JSON and ends at once.
            IEnumerator Keep(string json, string remark)
            {
                answer = json;
                yield break;
            }
            NetManager.Instance.CheckVersion(GlobalParamet.nClassID, GlobalParamet.sVersion, Keep);
            Until(() => answer != null);
            Assert.Equal("-1", JObject.Parse(answer)["Code"].ToString());
            Assert.Equal("Cannot connect to destination host", JObject.Parse(answer)["Msg"].ToString());
        }
    }

    [Fact]
    public void LoginViewRefusesAnEmptyNameOrPassword()
    {
        using (new Launcher())
        {
            Until(() => Active(Form + "btnLogin"));
            // Empty fields should only set the tip text and must not open the warning panel.
            Run("click " + Form + "btnLogin");
            Assert.Equal("用户名不能为空!", Text(Form + "Tip"));
            Run("type " + Form + "UserName student");
            Run("click " + Form + "btnLogin");
            Assert.Equal("密码不能为空!", Text(Form + "Tip"));
            Assert.False(Active("Canvas/LoginView/Warning"));
        }
    }

    /// <summary>
    /// UTF8Encoding(false) writes no byte-order mark, so each entry's size equals its text length,
    /// which the size checks of 10 and 8 depend on.
    /// </summary>
    static void Add(ZipArchive archive, string name, string text)
    {
        using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open(), new UTF8Encoding(false)))
        {
            writer.Write(text);
        }
    }
}
