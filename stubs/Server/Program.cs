// Stand-in for the outside services (stubs/Server): the update/file server (/ttcg_app/**), the game API (/red/**) and WeChat's OAuth API (/sns/**), on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

/// <summary>
/// Reads option/value pairs from the command line, finds the music config, then serves three groups
/// of routes on the loopback address. Files are served from the root's ttcg_app folder. Two
/// WeChat-style OAuth endpoints share an in-memory token map. For each game API path, the body and
/// Authorization header go to one GameServer under a lock. Its answer, or an ApiError's code and
/// message, is wrapped in a code, message and data envelope.
/// </summary>
static class Program
{
    static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static readonly string[] ApiPaths =
    {
        "/red/auth/login", "/red/auth/refer", "/red/home", "/red/game/song/ids", "/red/game/receive/life",
        "/red/game/result/report", "/red/game/update/user/cash", "/red/user/task/list", "/red/user/task/receive",
        "/red/user/task/receive/award", "/red/user/task/song/type/total", "/red/user/traveler/list",
        "/red/user/traveler/buy", "/red/user/traveler/enforce/refresh/list", "/red/turntable/list",
        "/red/turntable/lottery", "/red/sign/info", "/red/sign/do", "/red/play/info", "/red/play/do",
        "/red/play/status", "/red/play/history", "/red/user/update", "/red/vide/report", "/red/user/chips",
    };

    // a 1x1 PNG: the head image of every WeChat user
    static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");

    static int Main(string[] args)
    {
        string root = ".", musicConfig = null;
        int port = 5080;
        double ttl = 7200;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--root": root = args[i + 1]; break;
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--music-config": musicConfig = args[i + 1]; break;
                case "--token-ttl": ttl = double.Parse(args[i + 1]); break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        musicConfig ??= FindMusicConfig();
        if (musicConfig == null || !File.Exists(musicConfig))
        {
            Console.Error.WriteLine("music_config.json not found: pass --music-config <file>");
            return 2;
        }
        root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root));
        var game = new GameServer(Path.GetFullPath(musicConfig), TimeSpan.FromSeconds(ttl));
        var wxTokens = new Dictionary<string, string>();

        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
        builder.Logging.ClearProviders();
        builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, port));
        var app = builder.Build();

        app.MapGet("/ttcg_app/{**path}", (string path) =>
        {
            string full = Path.GetFullPath(Path.Combine(root, "ttcg_app", path ?? ""));
            if (!full.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(full))
                return Results.NotFound();
            return Results.File(full, ContentType(full));
        });
        app.MapGet("/wx/head/{name}", () => Results.File(BlankPng, "image/png"));

        // WeChat: a code gives an access token and an openid derived from that code.
        app.MapGet("/sns/oauth2/access_token", (HttpRequest r) =>
        {
            string code = r.Query["code"];
            if (string.IsNullOrEmpty(code))
                return Json(new JsonObject { ["errcode"] = 41008, ["errmsg"] = "missing code" });
            // Unlike WeChat, where a code works once and soon expires, any non-empty code is
            // accepted every time here, and the same code always gives the same openid and
            // unionid.
            string openid = "o" + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(code))).ToLowerInvariant().Substring(0, 27);
            string token = Guid.NewGuid().ToString("N");
            // Tokens are never removed, so the expires_in of 7200 seconds is not enforced here,
            // unlike WeChat's access tokens.
            lock (wxTokens)
                wxTokens[token] = openid;
            return Json(new JsonObject
            {
                ["access_token"] = token, ["expires_in"] = 7200, ["refresh_token"] = Guid.NewGuid().ToString("N"),
                ["openid"] = openid, ["scope"] = "snsapi_userinfo", ["unionid"] = "u" + openid.Substring(1),
            });
        });
        app.MapGet("/sns/userinfo", (HttpRequest r) =>
        {
            string token = r.Query["access_token"], openid;
            lock (wxTokens)
                wxTokens.TryGetValue(token ?? "", out openid);
            if (openid == null || (r.Query["openid"].Count > 0 && r.Query["openid"] != openid))
                return Json(new JsonObject { ["errcode"] = 40001, ["errmsg"] = "invalid credential, access_token is invalid" });
            return Json(new JsonObject
            {
                ["openid"] = openid, ["nickname"] = "微信用户" + openid.Substring(openid.Length - 4), ["sex"] = 0,
                ["province"] = "", ["city"] = "", ["country"] = "CN", ["privilege"] = new JsonArray(),
                ["headimgurl"] = $"https://wx-head.example/wx/head/{openid}.png",
                ["unionid"] = "u" + openid.Substring(1),
            });
        });

        foreach (string api in ApiPaths)
        {
            string path = api;
            app.Map(path, async (HttpContext ctx) =>
            {
                string body;
                using (var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8))
                    body = await reader.ReadToEndAsync();
                var envelope = new JsonObject();
                try
                {
                    JsonNode data;
                    lock (game)
                        data = game.Handle(path, ctx.Request.Headers.Authorization.ToString(), body);
                    envelope["code"] = 1;
                    envelope["message"] = "ok";
                    envelope["data"] = data;
                }
                catch (ApiError e)
                {
                    envelope["code"] = e.Code;
                    envelope["message"] = e.Message;
                    envelope["data"] = null;
                }
                catch (Exception e) when (e is JsonException || e is FormatException || e is InvalidOperationException)
                {
                    envelope["code"] = 400;
                    envelope["message"] = "请求格式错误: " + e.Message;
                    envelope["data"] = null;
                }
                ctx.Response.ContentType = "application/json; charset=utf-8";
                await ctx.Response.WriteAsync(envelope.ToJsonString(JsonOptions));
            });
        }

        app.Lifetime.ApplicationStarted.Register(() =>
        {
            var addresses = app.Services.GetService(typeof(IServer)) is IServer server ? server.Features.Get<IServerAddressesFeature>() : null;
            string url = addresses?.Addresses.FirstOrDefault() ?? $"http://127.0.0.1:{port}";
            Console.WriteLine("listening on " + url);
        });
        app.Run();
        return 0;
    }

    static IResult Json(JsonObject o)
    {
        return Results.Text(o.ToJsonString(JsonOptions), "application/json; charset=utf-8");
    }

    static string ContentType(string file)
    {
        switch (Path.GetExtension(file).ToLowerInvariant())
        {
            case ".json": return "application/json";
            case ".txt": return "text/plain";
            case ".mp3": return "audio/mpeg";
            case ".png": return "image/png";
            case ".jpg": return "image/jpeg";
            default: return "application/octet-stream";
        }
    }

    // Walks up from the current directory to the folder holding 002_DalroRen/Assets/config/music_config.json.
    static string FindMusicConfig()
    {
        for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
        {
            string file = Path.Combine(dir.FullName, "002_DalroRen", "Assets", "config", "music_config.json");
            if (File.Exists(file))
                return file;
        }
        return null;
    }
}
