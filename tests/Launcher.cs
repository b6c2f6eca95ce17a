extern alias server;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Starts the program as the player does, on a fresh data folder, against the server stand-in
// hosted in this process on a free port, with a new account of the test's own.
public class Launcher : IDisposable
{
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);
    public static readonly string DataFile = Path.Combine(AppContext.BaseDirectory, "test-data.json");
    public static int count;
    /// <summary>
    /// The shared counter gives each instance its own account name, such as user1 and then user2.
    /// </summary>
    public string User = "user" + ++count;
    public StringWriter Log = new StringWriter();
    WebApplication app;

    static Launcher()
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Application.dataPath = Path.Combine(Path.GetTempPath(), "launcher-tests");
        Environment.SetEnvironmentVariable("PATH", Root + "/stubs/bin:" + Environment.GetEnvironmentVariable("PATH"));
        Scenes.Register();
    }

    static string FindRoot(string dir)
    {
        // Walks up the parent folders until one holds Launcher.slnx.
        return File.Exists(Path.Combine(dir, "Launcher.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir));
    }

    public Launcher(Action<JsonNode> edit = null)
    {
        if (Directory.Exists(Application.dataPath))
        {
            Directory.Delete(Application.dataPath, true);
        }
        Directory.CreateDirectory(Application.streamingAssetsPath);
        Directory.CreateDirectory(FileMgr.Instance.GetClassCachePath());
        // The edit starts from data.json, not test-data.json, so one test's changes never reach
        // the next.
        Edit(data =>
        {
            data["Accounts"].AsArray().Add(new JsonObject { ["UserName"] = User, ["Password"] = "pw" });
            edit?.Invoke(data);
        }, Path.Combine(AppContext.BaseDirectory, "data.json"));
        // Port 0 lets the system pick a free port, and the listener is stopped so the server can
        // bind it.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // Synchronized because server threads write to the same log as the engine loop.
        Console.SetOut(TextWriter.Synchronized(Log));
        app = server::CourseServer.Start(DataFile, port);
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
        GameState.bIsFullScreen = false;
        EngineLoop.LoadScene("StartScene");
    }

    public void Edit(Action<JsonNode> edit, string from = null)
    {
        JsonNode data = JsonNode.Parse(File.ReadAllText(from ?? DataFile));
        edit(data);
        File.WriteAllText(DataFile, data.ToJsonString());
    }

    public void Dispose()
    {
        app.StopAsync().Wait();
    }

    public static void Run(string command)
    {
        Player.Run(command);
        EngineLoop.Frame();
    }

    public static void Until(Func<bool> condition, float seconds = 15)
    {
        Assert.True(EngineLoop.RunUntil(condition, seconds));
    }

    public static bool Active(string path)
    {
        try
        {
            // A missing object counts as inactive, whether Find returns null or throws
            // ArgumentException.
            return Player.Find(path) != null;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    public static string Text(string path)
    {
        return Player.Find(path).GetComponent<Text>().text;
    }

    public static ClassItemLocalInfo Course(int platform)
    {
        return ClassInfoMgr.GetClassInfoByPlatformID(platform);
    }

    public const string Form = "Canvas/LoginView/BottomPanel/";
    public const string Items = "Canvas/MainView/CenterPanel/ClassList/Content/";

    public void Login(string password = "pw")
    {
        Until(() => Active(Form + "btnLogin"));
        Run("type " + Form + "UserName " + User);
        Run("type " + Form + "Password " + password);
        Run("click " + Form + "btnLogin");
        Run("click Canvas/LoginView/Warning/btnYes");
        // Item 103 is the last course, so its presence means the whole list is built.
        Until(() => Active(Items + "103"));
        EngineLoop.Frame();
    }

    public void Download(int platform)
    {
        server::CourseServer.Grant(User, platform);
        Login();
        Run("click " + Items + platform);
        Until(() => Course(platform).state == ClassItemState.已下载);
    }

    [DllImport("libc.so.6")]
    static extern int dup(int fd);

    [DllImport("libc.so.6")]
    static extern int dup2(int fd, int fd2);

    // What native code (the user32 stand-in) prints during the action.
    public static string Native(Action action)
    {
        string file = Path.GetTempFileName();
        using (FileStream stream = new FileStream(file, FileMode.Create))
        {
            // Saves the real stdout, points descriptor 1 at the temp file for the action and then
            // restores it. Managed Console output already goes to Log, so only native writes land
            // in the file.
            int saved = dup(1);
            dup2((int)stream.SafeFileHandle.DangerousGetHandle(), 1);
            try
            {
                action();
            }
            finally
            {
                dup2(saved, 1);
            }
        }
        return File.ReadAllText(file);
    }
}
