/*
 * End-to-end tests of the launcher, one for each feature. Each one opens a Launcher in a using
 * block, which resets the data folder, starts the in-process course server and loads the start
 * scene; disposing it stops the server. The statically imported helpers run player commands such
 * as click, type, key and point against scene paths, and they wait on the engine loop. Course
 * rights are granted on the server through the server alias before login. The checks read the
 * scene, PlayerPrefs, files under the streaming assets and course folders, and the console output
 * captured in launcher.Log.
 */
extern alias server;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using BelnoTia.Common.DEncrypt;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Launcher;

// One test a job, in the order of PROJECT.md's list, each through the scenes as the player builds them.
public class JobTests
{
    /// <summary>
    /// Prefixes with a trailing slash, so a child's name is appended directly.
    /// </summary>
    const string Top = "Canvas/MainView/TopPanel/";
    const string Bottom = "Canvas/MainView/BottomPanel/";

    [Fact]
    public void J01_StartShowsTheVersionCheckThenTheLoginView()
    {
        using (new Launcher())
        {
            // Read with no wait, so the start scene must show the version in the frame the
            // Launcher constructor loads.
            Assert.Equal("示例教育--V1.0.0", Text("Canvas/StartScene/version3"));
            // The version check answers asynchronously; Until runs frames until the condition
            // holds or 15 seconds pass, and fails the test otherwise.
            Until(() => Active("Canvas/VersionInfo"));
            Assert.StartsWith("示例教育 V1.1.0 已发布", Text("Canvas/VersionInfo/BottomPanel/Text"));
            Assert.Equal("http://www.edu-portal.example/download/launcher-1.1.0.zip", StartScene.sDownUrl);
            Until(() => Active(Form + "btnLogin"));
        }
    }

    [Fact]
    public void J02_HardwareAndAddressAreSentWithTheLogin()
    {
        using (Launcher launcher = new Launcher())
        {
            // Hardware data is gathered in the background, and sIP stays null until the address is
            // filled in.
            Until(() => HardwareMgr.hardwareInfo.sIP != null);
            HardwareInfo info = HardwareMgr.hardwareInfo;
            Assert.Equal("127.0.0.1", info.sIP);
            // Takes the second non-empty field of the first line of /proc/meminfo, so "MemTotal:
            // 16318412 kB" gives "16318412". The test therefore needs Linux.
            Assert.Contains(File.ReadAllText("/proc/meminfo").Split('\n')[0].Split(' ', System.StringSplitOptions.RemoveEmptyEntries)[1], info.sMemoryDisk);
            // Joining the four fields lets one check show that none of them holds "unknow".
            Assert.DoesNotContain("unknow", info.sCPU + info.sMac + info.sOperateSystem + info.sMainBoard);
            launcher.Login();
            Assert.Contains("login " + launcher.User + " MAC=" + info.sMac + " CPU=" + info.sCPU, launcher.Log.ToString());
            Assert.Contains("OSName=" + info.sOperateSystem + " Ip=127.0.0.1", launcher.Log.ToString());
        }
    }

    [Fact]
    public void J03_TheNoticeScrollsInTheMainView()
    {
        // The configured notice has a space that the checked text lacks, so the view must drop it.
        using (Launcher launcher = new Launcher(data => data["Notices"]["mainpage"] = "今日 公告"))
        {
            launcher.Login();
            Transform text = Player.Find(Top + "Notice/Text");
            Assert.Equal("今日公告", text.GetComponent<Text>().text);
            float x = text.localPosition.x;
            // A condition that is never true just runs the loop for 0.2 seconds; the result is
            // ignored.
            EngineLoop.RunUntil(() => false, 0.2f);
            Assert.True(text.localPosition.x < x);
        }
    }

    [Fact]
    public void J04_TheLoginFormRestoresRemembersWarnsAndRegisters()
    {
        using (Launcher launcher = new Launcher())
        {
            // Written before the login form appears. The password is stored encrypted, as the
            // program stores it.
            PlayerPrefs.SetString(GlobalParamet.sRegPassword, AesManagedHelper.EncryptAES3D("secret"));
            PlayerPrefs.SetString(GlobalParamet.sRegRememberPassword, "1");
            PlayerPrefs.SetString(GlobalParamet.sRegUserName, "saved");
            Until(() => Active(Form + "btnLogin"));
            // One more frame lets the form fill its fields from the prefs.
            EngineLoop.Frame();
            Assert.Equal("saved", Player.Find(Form + "UserName").GetComponent<InputField>().text);
            Assert.Equal("secret", Player.Find(Form + "Password").GetComponent<InputField>().text);
            Assert.True(Player.Find(Form + "SavePassword").GetComponent<Toggle>().isOn);

            // The toggle starts on here, so the click turns remembering off; that writes "0" and
            // clears the stored password.
            Run("click " + Form + "SavePassword");
            Assert.Equal("0", PlayerPrefs.GetString(GlobalParamet.sRegRememberPassword));
            Assert.Equal(string.Empty, PlayerPrefs.GetString(GlobalParamet.sRegPassword));

            Run("key Tab");
            Assert.True(Player.Find(Form + "Password").GetComponent<InputField>().isFocused);
            // Return submits, and a warning dialog comes before anything is sent; btnNo closes it.
            Run("key Return");
            Assert.True(Active("Canvas/LoginView/Warning"));
            Run("click Canvas/LoginView/Warning/btnNo");
            Assert.False(Active("Canvas/LoginView/Warning"));

            Run("click " + Form + "RegisterBtn");
            // Opening a URL shows up only as a line in the captured log.
            Assert.Contains("OpenURL: " + NetManager.registerURL, launcher.Log.ToString());
        }
    }

    [Fact]
    public void J05_LoginRightWrongAndWithoutServer()
    {
        using (Launcher launcher = new Launcher())
        {
            Until(() => Active(Form + "btnLogin"));
            Run("type " + Form + "UserName " + launcher.User);
            Run("type " + Form + "Password wrong");
            Run("click " + Form + "btnLogin");
            Run("click Canvas/LoginView/Warning/btnYes");
            Until(() => Text(Form + "Tip") == "用户名或密码错误");

            // An empty WebProxy stops requests going through the in-process server, and the test
            // expects the network error tip. The proxy is restored afterwards for the real login
            // below.
            IWebProxy proxy = HttpClient.DefaultProxy;
            HttpClient.DefaultProxy = new WebProxy();
            Run("click " + Form + "btnLogin");
            Run("click Canvas/LoginView/Warning/btnYes");
            Until(() => Text(Form + "Tip") == "网络连接错误！ 0");
            HttpClient.DefaultProxy = proxy;

            // On a fresh data folder remembering starts off, so this click turns it on and the
            // login below stores the password.
            Run("click " + Form + "SavePassword");
            launcher.Login();
            Assert.Equal(launcher.User, Text(Top + "UserInfo/Text"));
            Assert.Equal(32, GameState.sKey.Length);
            // The stored value decrypts to the password but is not the password in plain text.
            Assert.Equal("pw", AesManagedHelper.DecryptAES3D(PlayerPrefs.GetString(GlobalParamet.sRegPassword)));
            Assert.NotEqual("pw", PlayerPrefs.GetString(GlobalParamet.sRegPassword));
        }
    }

    [Fact]
    public void J06_FullScreenMinimizeDragAndQuit()
    {
        using (Launcher launcher = new Launcher())
        {
            launcher.Login();
            Assert.Equal("user32: window maximized\n", Native(() => Run("click " + Top + "togFullScreen")));
            Assert.Equal(1920, Screen.width);
            // Pressing and releasing over nothing must call no window function.
            Assert.Equal("", Native(() => { Run("press"); Run("release"); }));
            // Clicking again turns full screen off before the minimize check.
            Run("click " + Top + "togFullScreen");
            Assert.Equal("user32: window minimized\n", Native(() => Run("click " + Top + "btnMin")));
            // Pressing a button must not start a window drag, while pressing the notice area of
            // the top panel does.
            Assert.Equal("", Native(() => { Run("press " + Top + "btnMin"); Run("release"); }));
            Assert.Contains("user32: window dragged", Native(() => { Run("press " + Top + "Notice"); Run("release"); }));

            Run("click " + Top + "btnMax");
            Run("click Canvas/QuitView/Image/btnQuit");
            Assert.Equal(480, Screen.width);
            // Quitting must finish within 3 seconds, not the default 15.
            Until(() => EngineLoop.quit, 3);
        }
    }

    [Fact]
    public void J07_TheCourseListIsMergedSavedAndShown()
    {
        using (Launcher launcher = new Launcher())
        {
            launcher.Login();
            // Waits both for course 103's image to be saved and for the first course to be shown
            // in the center panel.
            Until(() => File.Exists(Course(103).ImgPathName) && Text("Canvas/MainView/CenterPanel/CenterLeft/ClassName") == "电路实验");
            Assert.Equal("化学实验", Text(Items + "102/Name"));
            Assert.Equal("64x64", Player.Find(Items + "101/MinImg/img").GetComponent<Image>().sprite.name);
            // Course images are cached under the cache path, in a folder named after the course.
            Assert.Equal(FileMgr.Instance.GetClassCachePath() + "电路实验/img.jpg", Course(101).ImgPathName);
            // No grant was made, so 101 has no rights, and 103 is marked 开发中 by the server data.
            Assert.Equal(ClassItemState.无权限, Course(101).state);
            Assert.Equal(ClassItemState.开发中, Course(103).state);

            // The saved list is encrypted, so the course name is absent from the file but present
            // once decrypted. It is ordered by Platform, and each state is stored as the enum's
            // number.
            string saved = File.ReadAllText(Application.streamingAssetsPath + "/ClassInfo.txt");
            JArray config = JArray.Parse(AesManagedHelper.DecryptAES3D(saved));
            Assert.DoesNotContain("电路实验", saved);
            Assert.Equal(new[] { 101, 102, 103 }, config.Select(c => (int)c["Platform"]));
            Assert.Equal((int)ClassItemState.开发中, (int)config[2]["state"]);
        }
    }

    [Fact]
    public void J08_HoverHighlightsAndClickSelects()
    {
        using (Launcher launcher = new Launcher())
        {
            // Granted before login, so the course list reports the rights.
            server::CourseServer.Grant(launcher.User, 101);
            launcher.Login();
            // point fires the item's event trigger entry of the given type.
            Run("point " + Items + "101 PointerEnter");
            Assert.True(Active(Items + "101/Shadow"));
            Assert.True(Player.Find(Items + "101/AuthorityState/togLoad").GetComponent<Toggle>().isOn);
            // After 1.1 seconds of hover the image scale should reach 1.1; the comparison rounds
            // to 2 decimal places.
            EngineLoop.RunUntil(() => false, 1.1f);
            Assert.Equal(1.1f, Player.Find(Items + "101/MinImg/img").localScale.x, 2);
            Run("point " + Items + "101 PointerExit");
            Assert.False(Active(Items + "101/Shadow"));

            Run("click " + Items + "102");
            Assert.Equal("化学实验", Text("Canvas/MainView/CenterPanel/CenterLeft/ClassName"));
            Assert.Equal("在虚拟实验室中配制溶液，观察酸碱中和反应。", Text("Canvas/MainView/CenterPanel/CenterLeft/Describe"));
            // Selection is kept in the static currItem.
            Assert.Same(Player.Find(Items + "102").GetComponent<ClassItem>(), ClassItem.currItem);
        }
    }

    [Fact]
    public void J09_DownloadAndUnzip()
    {
        using (Launcher launcher = new Launcher())
        {
            // Download grants 102 itself; this grant is for the click on 101 further down.
            server::CourseServer.Grant(launcher.User, 101);
            launcher.Download(102);
            ClassItemLocalInfo course = Course(102);
            Assert.Equal(Path.GetFullPath(course.ClassOpenPath + "chemistry.exe"), course.ExePathName);
            Assert.Contains("酚酞", File.ReadAllText(course.ClassOpenPath + "资料/实验说明.txt"));
            // The zip is deleted only after unzipping, so the wait needs its own condition.
            Until(() => !File.Exists(course.ClassOpenPath + "102.zip"));
            // Both sides turn "/" into "\/", so the path is found whether the config text escapes
            // slashes or not: "\/" becomes "\\/", which still contains "\/".
            Assert.Contains(course.ExePathName.Replace("/", "\\/"), FileMgr.Instance.GetConfigInfo().Replace("/", "\\/"));
            Assert.True(Active(Bottom + "LoadFinish"));
            Assert.False(Active(Bottom + "Loading"));
            Assert.True(Active(Items + "102/LoadState/togLoadFinish"));

            // A broken download left from before fails to unzip: the course is not downloaded, the
            // zip is gone, and the next click downloads and unzips it again.
            Directory.CreateDirectory(Course(101).ClassOpenPath);
            // Forty 'x' characters are not a valid zip archive.
            File.WriteAllText(Course(101).ClassOpenPath + "101.zip", new string('x', 40));
            Run("click " + Items + "101");
            Until(() => Course(101).state == ClassItemState.未下载);
            Assert.False(File.Exists(Course(101).ClassOpenPath + "101.zip"));
            Run("click " + Items + "101");
            Until(() => Course(101).state == ClassItemState.已下载);
            Assert.True(File.Exists(Course(101).ExePathName));
        }
    }

    [Fact]
    public void J10_PauseAndResume()
    {
        // 600000 random bytes compress poorly, so the zip stays large enough to pause
        // mid-transfer; seed 1 gives the same bytes on every run.
        string folder = Path.Combine(AppContext.BaseDirectory, "courses", "big");
        Directory.CreateDirectory(folder);
        byte[] content = new byte[600000];
        new Random(1).NextBytes(content);
        File.WriteAllBytes(folder + "/big.bin", content);
        // Only the first course entry is changed, and the test treats it as platform 101.
        using (Launcher launcher = new Launcher(data => data["Courses"][0]["Folder"] = "courses/big"))
        {
            server::CourseServer.Grant(launcher.User, 101);
            launcher.Login();
            string[] panels = { "Loading", "LoadFinish", "UnZip", "LoadAuthority" };
            Assert.DoesNotContain(panels, panel => Active(Bottom + panel));
            Run("click " + Items + "101");
            // A click shows the Loading panel and no other bottom panel.
            Assert.Equal(new[] { "Loading" }, panels.Where(panel => Active(Bottom + panel)));
            Slider slider = Player.Find(Items + "101/LoadState/Loading/Slider").GetComponent<Slider>();
            // Waiting past 10% makes the pause happen during the transfer.
            Until(() => slider.value > 0.1f);
            Run("click " + Bottom + "Loading/togPause");
            Assert.Equal("已暂停", Text(Items + "101/LoadState/Loading/togLoad/Label"));
            // If the zip size holds over 0.3 seconds, the download has stopped.
            long paused = new FileInfo(Course(101).ClassOpenPath + "101.zip").Length;
            EngineLoop.RunUntil(() => false, 0.3f);
            Assert.Equal(paused, new FileInfo(Course(101).ClassOpenPath + "101.zip").Length);

            // The same toggle resumes the download.
            Run("click " + Bottom + "Loading/togPause");
            Until(() => Course(101).state == ClassItemState.已下载);
            // Fetched through the same default proxy. An equal length shows that resuming neither
            // lost nor repeated bytes, and the extracted file must match byte for byte.
            byte[] served = new HttpClient().GetByteArrayAsync(Course(101).DownUrl).Result;
            Assert.Equal(served.Length, Course(101).dlHandle.downedLength);
            Assert.Equal(content, File.ReadAllBytes(Course(101).ClassOpenPath + "big.bin"));
        }
    }

    [Fact]
    public void J11_StartACourse()
    {
        string bin = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(bin + "/xdg-open", "#!/bin/sh\necho \"$1\" > " + bin + "/opened\n");
        File.SetUnixFileMode(bin + "/xdg-open", UnixFileMode.UserRead | UnixFileMode.UserExecute);
        string path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            using (Launcher launcher = new Launcher())
            {
                launcher.Download(101);
                Run("click " + Bottom + "LoadFinish/btnStart");
                Until(() => File.Exists(bin + "/opened"));
                Assert.Equal(Course(101).ExePathName + "\n", File.ReadAllText(bin + "/opened"));
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public void J12_ANewerVersionWipesTheCopyAndDownloadsAgain()
    {
        // "1.10" sorts below "1.9" as a string, so the update check must compare version parts as
        // numbers: 10 is greater than 9.
        using (Launcher launcher = new Launcher(data => data["Courses"][0]["VersionNum"] = "1.9"))
        {
            launcher.Download(101);
            File.WriteAllText(Course(101).ClassOpenPath + "old.txt", "old");
            launcher.Edit(data => data["Courses"][0]["VersionNum"] = "1.10");
            // Reloading the main scene makes the program read the course list again.
            EngineLoop.LoadScene("MainScene");
            // The course may be missing briefly while the scene reloads, hence the null check.
            Until(() => Course(101) != null && Course(101).state == ClassItemState.更新中);
            Assert.False(File.Exists(Course(101).ClassOpenPath + "old.txt"));
            Until(() => Course(101).state == ClassItemState.已下载);
            Assert.Equal("1.10", Course(101).VersionNum);
            Assert.True(File.Exists(Course(101).ExePathName));
        }
    }

    [Fact]
    public void J13_TheSocketServiceTellsWhoIsSignedIn()
    {
        using (Launcher launcher = new Launcher())
        {
            launcher.Login();
            using (TcpClient client = new TcpClient("127.0.0.1", 19225))
            {
                client.GetStream().Write(Encoding.ASCII.GetBytes("101"));
                byte[] buffer = new byte[512];
                int count = 0;
                // Polls until the reply has arrived, then reads it once.
                Until(() => (count = client.Available) > 0);
                count = client.GetStream().Read(buffer, 0, buffer.Length);
                // The reply is encrypted hex of the platform, user name and password joined by
                // '#'.
                Assert.Equal("101#" + launcher.User + "#pw", AesManagedHelper.DecryptAES3D(Encoding.ASCII.GetString(buffer, 0, count)));
            }
        }
    }

    [Fact]
    public void J14_BuyTipFeedbackAndConfigurationPanels()
    {
        using (Launcher launcher = new Launcher())
        {
            launcher.Login();
            Run("click " + Top + "getAuthenticBtn");
            Assert.True(Active("Canvas/MainView/buyTip"));
            Run("click Canvas/MainView/buyTip/btnBuy");
            Assert.False(Active("Canvas/MainView/buyTip"));
            Run("click " + Top + "configure");
            Assert.True(Active("Canvas/MainView/configureInfo"));
            Run("click Canvas/MainView/configureInfo/configureYes");
            Assert.False(Active("Canvas/MainView/configureInfo"));
            Run("click " + Top + "feedback");
            Assert.Contains("OpenURL: " + NetManager.feedBackURL, launcher.Log.ToString());
        }
    }

    [Fact]
    public void J15_AesAndXorRoundTrips()
    {
        string text = "{\"UserName\":\"学生 1\"}";
        string hex = AesManagedHelper.EncryptAES3D(text);
        // Encryption gives upper-case hex.
        Assert.Matches("^[0-9A-F]+$", hex);
        Assert.Equal(text, AesManagedHelper.DecryptAES3D(hex));
        // Input that is not hex comes back unchanged.
        Assert.Equal("not hex", AesManagedHelper.DecryptAES3D("not hex"));

        byte[] data = Encoding.UTF8.GetBytes(text);
        // The clone keeps data as it was, whatever the call does with its argument, so the two can
        // be compared.
        byte[] cipher = AesManagedHelper.EncryptionContent((byte[])data.Clone());
        Assert.NotEqual(data, cipher);
        Assert.Equal(data, AesManagedHelper.DecipheringContent(cipher));
    }
}
