// Stand-in of the course platform's server: the four API calls, the course files and the address
// look-up. It is reached as the client's HTTP proxy, so it answers for every host the client names.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using BelnoTia.Common.DEncrypt;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class CourseServer
{
    // Bought courses, as "user#platform". Only a test's own call to Grant adds to it.
    static HashSet<string> granted = new HashSet<string>();
    Dictionary<string, string> keys = new Dictionary<string, string>();
    Dictionary<string, string> zips = new Dictionary<string, string>();
    string dataPath;

    public static void Main(string[] args)
    {
        int port = int.Parse(args[Array.IndexOf(args, "--port") + 1]);
        Start(Path.Combine(AppContext.BaseDirectory, "data.json"), port).WaitForShutdown();
    }

    public static void Grant(string userName, int platform)
    {
        lock (granted)
        {
            granted.Add(userName + "#" + platform);
        }
    }

    // Zips each course folder, then serves on 127.0.0.1:port; data.json is read on each request.
    public static WebApplication Start(string dataPath, int port)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        CourseServer server = new CourseServer();
        server.dataPath = dataPath;
        string zipDir = Directory.CreateTempSubdirectory("courses").FullName;
        foreach (JsonNode course in server.Data()["Courses"].AsArray())
        {
            string zip = Path.Combine(zipDir, course["Platform"] + ".zip");
            // Entry names in GB2312, as a Chinese Windows zip tool writes them.
            ZipFile.CreateFromDirectory(server.DataFolder(course["Folder"].ToString()), zip, CompressionLevel.Optimal, false, Encoding.GetEncoding("gb2312"));
            server.zips[course["Platform"].ToString()] = zip;
        }
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls("http://127.0.0.1:" + port);
        WebApplication app = builder.Build();
        app.Run(server.Handle);
        app.Start();
        Console.WriteLine("server: listening on 127.0.0.1:" + port);
        return app;
    }

    JsonNode Data()
    {
        return JsonNode.Parse(File.ReadAllText(dataPath));
    }

    // A path relative to data.json's folder.
    string DataFolder(string path)
    {
        return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataPath)), path);
    }

    async Task Handle(HttpContext context)
    {
        string path = context.Request.Path.Value;
        if (context.Request.Host.Host == "icanhazip.com")
        {
            // Replies with the address the connection comes from, which is a loopback address for
            // a local client, whereas icanhazip.com gives the caller's public address.
            await context.Response.WriteAsync(context.Connection.RemoteIpAddress + "\n");
        }
        else if (path.StartsWith("/files/"))
        {
            await SendFile(context, path.Substring("/files/".Length));
        }
        else if (context.Request.Method == "POST" && path.Contains("/api/Index/"))
        {
            string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
            JsonNode request = JsonNode.Parse(AesManagedHelper.DecryptAES3D(body));
            JsonObject answer = Answer(path.Substring(path.LastIndexOf('/') + 1), request, "http://" + context.Request.Host + "/files/");
            await context.Response.WriteAsync(AesManagedHelper.EncryptAES3D(answer.ToJsonString()));
        }
        else
        {
            context.Response.StatusCode = 404;
        }
    }

    JsonObject Answer(string call, JsonNode request, string files)
    {
        JsonNode data = Data();
        switch (call)
        {
            case "CheckVersion":
                if (new Version(data["Launcher"]["Version"].ToString()) > new Version(request["VersionCode"].ToString()))
                {
                    return new JsonObject { ["Code"] = "1", ["Data"] = new JsonObject { ["Description"] = data["Launcher"]["Description"].ToString(), ["DownLoadUrl"] = data["Launcher"]["DownLoadUrl"].ToString() } };
                }
                return new JsonObject { ["Code"] = "0", ["Msg"] = "已是最新版本" };
            case "User3DLogin":
                Console.WriteLine("server: login " + request["UserName"] + " MAC=" + request["MAC"] + " CPU=" + request["CPU"] + " Mainboard=" + request["Mainboard"] + " GraphicsCard=" + request["GraphicsCard"]
                    + " DiskId=" + request["DiskId"] + " MemoryCapacity=" + request["MemoryCapacity"] + " OSName=" + request["OSName"] + " Ip=" + request["Ip"]);
                if (data["Accounts"].AsArray().Any(a => a["UserName"].ToString() == request["UserName"]?.ToString() && a["Password"].ToString() == request["Password"]?.ToString()))
                {
                    string key = Guid.NewGuid().ToString("N");
                    lock (keys)
                    {
                        keys[key] = request["UserName"].ToString();
                    }
                    return new JsonObject { ["Code"] = "1", ["Data"] = key };
                }
                return new JsonObject { ["Code"] = "0", ["Msg"] = "用户名或密码错误" };
            case "GetCourse3DInfoList":
                string user;
                lock (keys)
                {
                    if (!keys.TryGetValue(request["UserKey"]?.ToString() ?? string.Empty, out user))
                    {
                        return new JsonObject { ["Code"] = "0", ["Msg"] = "登录已过期，请重新登录" };
                    }
                }
                JsonArray list = new JsonArray();
                foreach (JsonNode course in data["Courses"].AsArray())
                {
                    int platform = (int)course["Platform"];
                    bool bought;
                    lock (granted)
                    {
                        bought = granted.Contains(user + "#" + platform);
                    }
                    list.Add(new JsonObject
                    {
                        ["Platform"] = platform,
                        ["PlatformName"] = course["PlatformName"].ToString(),
                        ["ExamUrl"] = course["ExamUrl"].ToString(),
                        ["ImageUrl"] = files + platform + ".png",
                        ["Introduction"] = course["Introduction"].ToString(),
                        ["IsAuthorization"] = (bool)course["InDevelopment"] ? -1 : bought ? 1 : 0,
                        ["VersionNum"] = course["VersionNum"].ToString(),
                        ["DownUrl"] = files + platform + ".zip"
                    });
                }
                return new JsonObject { ["Code"] = "1", ["Data"] = list };
            case "GetNoticeNews":
                JsonNode notice = data["Notices"][request["Code"]?.ToString() ?? string.Empty];
                if (notice != null)
                {
                    return new JsonObject { ["Code"] = "1", ["Data"] = new JsonArray(new JsonObject { ["Title"] = notice.ToString() }) };
                }
                return new JsonObject { ["Code"] = "0", ["Msg"] = "没有公告" };
        }
        return new JsonObject { ["Code"] = "0", ["Msg"] = "未知接口" };
    }

    // A course's zip or its image (a blank placeholder), with Range support; sent at about
    // 800 KB a second, as over a real link, so that a download can be paused.
    async Task SendFile(HttpContext context, string name)
    {
        string file;
        if (name.EndsWith(".png"))
        {
            file = DataFolder("courses/blank.png");
        }
        else if (!zips.TryGetValue(Path.GetFileNameWithoutExtension(name), out file))
        {
            context.Response.StatusCode = 404;
            return;
        }
        long length = new FileInfo(file).Length;
        long from = 0;
        string range = context.Request.Headers.Range;
        if (!string.IsNullOrEmpty(range))
        {
            // Only the first number of the Range header is read, so the reply always runs to the
            // end of the file, whereas an HTTP server following the standard stops at a stated
            // last byte and also accepts suffix and multi-part ranges.
            from = long.Parse(range.Substring("bytes=".Length).Split('-')[0]);
            if (from >= length)
            {
                context.Response.StatusCode = 416;
                return;
            }
            context.Response.StatusCode = 206;
            context.Response.Headers.ContentRange = "bytes " + from + "-" + (length - 1) + "/" + length;
        }
        context.Response.ContentLength = length - from;
        using (FileStream stream = File.OpenRead(file))
        {
            stream.Seek(from, SeekOrigin.Begin);
            byte[] buffer = new byte[16384];
            int count;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                await context.Response.Body.WriteAsync(buffer, 0, count, context.RequestAborted);
                await context.Response.Body.FlushAsync(context.RequestAborted);
                await Task.Delay(20, context.RequestAborted);
            }
        }
    }
}
