/*
 * Tests that boot the game in a separate Player process against a local server and check both its
 * log and its on-screen UI. Each test builds a server from a package, makes a fresh data directory
 * and starts the Player with the server's URL. It then drives the Player with newline-separated
 * text commands (`screen`, `wait 0`, `tap <path>`) through Send and waits on output text with
 * WaitFor or Poll. Finish or Output returns the collected output, and Screens cuts it into one
 * block per `screen` dump for the assertions. Some tests also read files under the data directory
 * or the server root, or query the server over HTTP.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

// M1-M3, H1, H2: the game booted by the Player (a separate process) against the server stand-in, watched through its log and `screen`.
public class BootTests
{
    static string Packed => GameProcess.Packed;

    // The blocks printed by each `screen` command.
    static string[] Screens(string output) => output.Split("> screen\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();

    /// <summary>
    /// Repeats a one-frame wait followed by a screen dump, so transient progress text is caught
    /// from frame to frame; for example, EveryFrame(2) gives "wait 0\nscreen\nwait 0\nscreen\n".
    /// </summary>
    static string EveryFrame(int frames) => string.Concat(Enumerable.Repeat("wait 0\nscreen\n", frames));

    // The server's view of the device's account (the game logs in with the device id kept in the data root).
    static JsonNode ServerUser(string url, string data)
    {
        using var http = new HttpClient();
        // The device id file is read from the same data directory the Player used, so the server
        // looks up the account the game itself created.
        string device = File.ReadAllText(Path.Combine(data, "device_id.txt")).Trim();
        var login = new StringContent("{\"code\":\"" + device + "\",\"token\":\"\",\"type\":1,\"weixin\":\"\"}", Encoding.UTF8, "application/json");
        // The login response's data field is the token, and the next request sends it as the raw
        // Authorization header value.
        string token = JsonNode.Parse(http.PostAsync(url + "/red/auth/login", login).Result.Content.ReadAsStringAsync().Result)["data"].ToString();
        var home = new HttpRequestMessage(HttpMethod.Get, url + "/red/home");
        home.Headers.TryAddWithoutValidation("Authorization", token);
        // Only the user object under data is returned; callers compare its fields against the text
        // on the game's screen.
        return JsonNode.Parse(http.Send(home).Content.ReadAsStringAsync().Result)["data"]["user"];
    }

    [Fact]
    public void M1_FirstStartReleasesTheZipWithProgress()
    {
        using var server = GameProcess.Server(Packed);
        string data = GameProcess.NewData();
        using var p = GameProcess.Player(data, server.Url);
        // The leading `screen` catches the state before any frame runs, and the 20 per-frame dumps
        // catch the release and unzip percentages as they change.
        p.Send("screen\n" + EveryFrame(20));
        p.WaitFor("无需更新");
        string[] screens = Screens(p.Finish());
        Assert.Contains(screens, s => s.Contains("正在释放文件0%"));
        Assert.Contains(screens, s => s.Contains("正在解压文件") && s.Contains("%"));
        using ZipArchive zip = ZipFile.OpenRead(Path.Combine(data, "StreamingAssets", "Android.zip"));
        // Each archive entry must come out at its uncompressed size; it is looked up by e.Name
        // alone, so it is expected flat in persistent/Android.
        Assert.True(zip.Entries.Count > 50);
        foreach (ZipArchiveEntry e in zip.Entries)
        {
            Assert.Equal(e.Length, new FileInfo(Path.Combine(data, "persistent", "Android", e.Name)).Length);
        }
    }

    [Fact]
    public void M2_NoUpdate_GoesToTheGame()
    {
        using var server = GameProcess.Server(Packed);
        using var p = GameProcess.Player(GameProcess.NewData(), server.Url);
        string log = p.WaitFor("场景AB");
        // These three log lines must appear together and in this order, and no update may be
        // announced.
        Assert.Contains("本地版本号：1.0.0\n远程版本号：1.0.0\n无需更新\n", log);
        Assert.DoesNotContain("需要更新", log);
    }

    [Fact]
    public void M2_NeedUpdate_DownloadsWithProgress_ThenNoUpdate()
    {
        // The package is built with a 1.1.0 version, so a fresh client at 1.0.0 has to download
        // the update.
        using var server = GameProcess.Server(GameProcess.Pack(GameProcess.NewTemp("update"), "--server-only", "--version", "1.1.0"));
        string data = GameProcess.NewData();
        using (var p = GameProcess.Player(data, server.Url))
        {
            p.Send(EveryFrame(200));
            p.WaitFor("更新配置完成", 30);
            string log = p.Finish();
            Assert.Contains("远程版本号：1.1.0\n需要更新\n", log);
            // At least one frame must show the 50% text and the slider at 0.5 in the same dump.
            Assert.Contains(Screens(log), s => s.Contains("正在加载配置50%") && s.Contains("[slider 0.5]"));
            Assert.Contains("场景AB", log);
        }
        string version = "a33439245b768993ec98b468472508d0.u3d";
        // The downloaded bundle must be byte-identical to the server's copy under
        // ttcg_app/update/Android.
        Assert.Equal(File.ReadAllBytes(Path.Combine(server.Root, "ttcg_app", "update", "Android", version)), File.ReadAllBytes(Path.Combine(data, "persistent", "Android", version)));
        // A second start with the same data directory must report 1.1.0 as the local version, so
        // the update was recorded, not just downloaded.
        using var again = GameProcess.Player(data, server.Url);
        Assert.Contains("本地版本号：1.1.0\n远程版本号：1.1.0\n无需更新\n", again.WaitFor("场景AB"));
    }

    [Fact]
    public void M2_NeedResetup_ConfirmOpensTheDownloadPageOrHides()
    {
        using var server = GameProcess.Server(GameProcess.Pack(GameProcess.NewTemp("major"), "--server-only", "--version", "2.0.0"));
        using var p = GameProcess.Player(GameProcess.NewData(), server.Url);
        p.WaitFor("需要重新下载安装包");
        // screens[0] is the dialog before any tap; screens[1] is taken after both buttons have
        // been tapped.
        p.Send("screen\ntap Confirm/Content/Btn1\ntap Confirm/Content/Btn2\nscreen");
        string log = p.Finish();
        string[] screens = Screens(log);
        Assert.Contains("有新版本更新，请重新下载安装包", screens[0]);
        Assert.Contains("Btn1 [button]", screens[0]);
        // The expected link is the download field of the server's version.json, which the game
        // must pass to Application.OpenURL.
        string download = JsonNode.Parse(File.ReadAllText(Path.Combine(server.Root, "ttcg_app", "update", "config", "Android", "version.json")))["download"].ToString();
        Assert.Contains("Application.OpenURL: " + download, log);
        Assert.DoesNotContain("Confirm", screens[1]);
        Assert.DoesNotContain("场景AB", log);
    }

    [Fact]
    public void M2_Fail_WhenTheServerIsUnreachable()
    {
        using var p = GameProcess.Player(GameProcess.NewData(), GameProcess.DeadUrl());
        p.WaitFor("获取远程版本号异常");
        p.Send("screen");
        Assert.Contains("获取配置失败，请检查您的网络", Screens(p.Finish())[0]);
    }

    [Fact]
    public void M3_EnterTheGame_RunsTheHotFixPart()
    {
        using var server = GameProcess.Server(Packed);
        using var p = GameProcess.Player(GameProcess.NewData(), server.Url);
        // The scene bundle is named by the lowercase hex MD5 of its path plus ".u3d", so the test
        // waits for exactly that bundle's load message.
        string scene = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("scene/game.unity"))).ToLowerInvariant();
        p.WaitFor("场景AB " + scene + ".u3d 加载完毕");
        string log = p.Poll("loginview(Clone)");
        Assert.DoesNotContain("加载热更DLL失败", log);
        Assert.DoesNotContain("[Exception]", log);
    }

    [Fact]
    public void H1_SecondStartLogsTheDeviceInAgain()
    {
        using var server = GameProcess.Server(Packed);
        string data = GameProcess.NewData();
        using (var first = GameProcess.Player(data, server.Url))
        {
            first.Poll("btn2 [button]");
            first.Send("tap btn2");
            first.Poll("gameview(Clone)"); // opened after the login saved the device code
        }
        using var second = GameProcess.Player(data, server.Url);
        string log = second.Poll("gameview(Clone)");
        string device = File.ReadAllText(Path.Combine(data, "device_id.txt")).Trim();
        // The second start's log has to contain a login request carrying the saved device code,
        // and no login view may appear.
        Assert.Contains("\"code\":\"" + device + "\"", log);
        Assert.DoesNotContain("loginview", log);
        // The configs are loaded: the power maximum comes from game_config.json.
        string max = JsonNode.Parse(File.ReadAllText(Path.Combine(GameProcess.Repo, "002_DalroRen", "Assets", "config", "game_config.json")))["RECORDS"][0]["life_top"].ToString();
        // The power display on the last screen ends in "/" plus the maximum from the first config
        // record, quoted as the screen prints text.
        Assert.Contains("/" + max + "\"", Screens(log).Last());
    }

    [Fact]
    public void H2_GuestLoginShowsTheServersAccount()
    {
        using var server = GameProcess.Server(Packed);
        string data = GameProcess.NewData();
        using var p = GameProcess.Player(data, server.Url);
        p.Poll("btn2 [button]");
        p.Send("tap btn2");
        p.Poll("gameview(Clone)");
        string screen = Screens(p.Finish()).Last();
        // The server is asked after the Player has finished, so the values shown must match what
        // the server holds for this device.
        JsonNode user = ServerUser(server.Url, data);
        Assert.Contains("\"" + user["userName"] + "\"", screen);
        // The indentation matches the nested layout of a `screen` dump, tying each amount to the
        // gold or cash node.
        Assert.Contains("gold\n        text \"" + user["goldAmount"] + "\"", screen);
        Assert.Contains("cash\n        text \"" + user["cashAmount"] + "\"", screen);
        Assert.Contains("text \"" + user["lifeAmount"] + "/", screen);
    }

    [Fact]
    public void H2_GuestLoginFailingRequestSaysSo()
    {
        // Only the URL from FilesOnly is given to the Player, so the guest login's request fails
        // and the game must say so.
        using var files = GameProcess.FilesOnly(Packed, out string url);
        using var p = GameProcess.Player(GameProcess.NewData(), url);
        p.Poll("btn2 [button]");
        p.Send("tap btn2");
        p.Poll("网络请求失败，请稍后再试");
    }

    [Fact]
    public void H2_GuestLoginWithoutAnswerOffersARetry()
    {
        using var server = GameProcess.Server(Packed);
        using var relay = new Relay(server.Url);
        using var p = GameProcess.Player(GameProcess.NewData(), relay.Url);
        p.Poll("btn2 [button]");
        // With the relay down, the guest login gets no answer, which is what brings up the retry
        // prompt.
        relay.Down = true;
        p.Send("tap btn2");
        p.Poll("网络开了一个小差,是否重试?");
        // `cancelled` is not a command; waiting for its error line makes sure the `screen` dump
        // before it is in the output.
        p.Send("tap confirmview(Clone)/btn2\nscreen\ncancelled");
        p.WaitFor("unknown command cancelled");
        Assert.DoesNotContain("confirmview", Screens(p.Output).Last());
        // Once the network is back, the retry logs in.
        p.Send("tap btn2");
        p.Poll("网络开了一个小差,是否重试?");
        // The relay comes back before btn1 is tapped, so this retry reaches the server and reaches
        // the game view.
        relay.Down = false;
        p.Send("tap confirmview(Clone)/btn1");
        p.Poll("gameview(Clone)");
    }
}
