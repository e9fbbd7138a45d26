using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using com.callalio.unityproject;
using com.tencent.mta;
using JPush;
using UnityEngine;
using Xunit;

// M6, M7 (empty slot), M8 (start and lifecycle), H3: the game booted by the Player against the server stand-in.
public class SdkJobTests
{
    /// <summary>
    /// Splits output on each "&gt; screen\n" marker, drops the text before the first marker, and
    /// cuts every dump at the next "\n&gt; " prompt; for "a&gt; screen\nX\n&gt; tap" it returns
    /// ["X"].
    /// </summary>
    static string[] Screens(string output) => output.Split("> screen\n").Skip(1).Select(s => s.Split("\n> ")[0]).ToArray();

    // The WeChat user the game received from /sns/userinfo, as Main.LoginByWX logs it.
    static JsonNode WeChatUser(string log) => JsonNode.Parse(log.Split('\n').First(l => l.StartsWith("Main ==> LoginByWX ==> {")).Substring(23));

    /// <summary>
    /// Logs in through WeChat, then starts the game again with the same data directory to check
    /// that the saved user is reused.
    /// </summary>
    [Fact]
    public void M6_WeChatLogin_ShowsTheNickname_AndTheSavedUserLogsInAgain()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        // The first Player and the later restart share this data directory, which is how the
        // second start finds the saved login.
        string data = GameProcess.NewData();
        JsonNode user;
        // The first Player is disposed at the end of this block, before the restart begins.
        using (var p = GameProcess.Player(data, server.Url))
        {
            // Waits until the button shows in a screen dump, because tapping earlier would miss
            // it.
            p.Poll("btn1 [button]");
            p.Send("tap btn1");
            // WaitFor returns the log up to the user update request, and the logged WeChat user is
            // parsed from that log.
            user = WeChatUser(p.WaitFor("/red/user/update"));
            // The game's output must carry the WeChat openid as the "weixin" field.
            Assert.Contains("\"weixin\":\"" + user["openid"] + "\"", p.Output);
            p.Poll("text \"" + user["nickname"] + "\"");
        }
        // A later start reaches the server on another port; the saved head image is still fetched.
        using var relay = new Relay(server.Url);
        using var again = GameProcess.Player(data, relay.Url);
        string log = again.Poll("text \"" + user["nickname"] + "\"");
        Assert.Contains("\"weixin\":\"" + user["openid"] + "\"", log);
        // No login view in the log means the saved user logged in without being asked.
        Assert.DoesNotContain("loginview", log);
        // Checks the relay's paths every 200 ms and fails once 15 seconds pass without the head
        // image request.
        for (var sw = Stopwatch.StartNew(); !relay.Paths.Contains("/wx/head/" + user["openid"] + ".png"); Thread.Sleep(200))
            Assert.True(sw.Elapsed.TotalSeconds < 15, "head image not fetched: " + string.Join(", ", relay.Paths));
    }

    [Fact]
    public void H3_WithdrawalWithoutWeChat_PromptsThenAuthorises()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        string data = GameProcess.NewData();
        using var p = GameProcess.Player(data, server.Url);
        // Waiting for the start screen makes sure the game has written device_id.txt before it is
        // read.
        p.Poll("btn2 [button]");
        // The guest's account holds the first tier's cash before the game logs it in.
        using (var http = new HttpClient())
        {
            // The guest login uses the device id as its code, so the test logs in as the same
            // account the game will use.
            string device = File.ReadAllText(Path.Combine(data, "device_id.txt")).Trim();
            var login = new StringContent("{\"code\":\"" + device + "\",\"token\":\"\",\"type\":1,\"weixin\":\"\"}", Encoding.UTF8, "application/json");
            // The session token is the "data" field of the login response.
            string token = JsonNode.Parse(http.PostAsync(server.Url + "/red/auth/login", login).Result.Content.ReadAsStringAsync().Result)["data"].ToString();
            var cash = new HttpRequestMessage(HttpMethod.Post, server.Url + "/red/game/update/user/cash") { Content = new StringContent("{\"rewardCashNum\":3000}", Encoding.UTF8, "application/json") };
            // TryAddWithoutValidation sends the bare token exactly as given, without parsing it as
            // a scheme and value.
            cash.Headers.TryAddWithoutValidation("Authorization", token);
            // HttpClient.Send is synchronous, so the cash is credited before the game is told to
            // log in.
            http.Send(cash).Dispose();
        }
        p.Send("tap btn2");
        p.Poll("gameview(Clone)");
        p.Send("tap cash/button");
        p.Poll("可以提现了");
        p.Send("tap WithdrawBtn");
        p.Poll("提现需要微信授权,点击确定授权");
        // Confirming the prompt starts WeChat authorisation, which ends in the user update request
        // awaited next.
        p.Send("tap confirmview(Clone)/btn1");
        JsonNode user = WeChatUser(p.WaitFor("/red/user/update"));
        p.Poll("text \"" + user["nickname"] + "\"");
        // Finish ends the Player and returns its output; the last screen dump must show neither
        // dialog.
        string screen = Screens(p.Finish()).Last();
        Assert.DoesNotContain("confirmview", screen);
        Assert.DoesNotContain("withdrawview", screen);
    }

    [Fact]
    public void M7_EmptyRewardSlot_GameSaysTheVideoFailed()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        // Blanks the first channel's reward slot in this run's copied config only, so the video
        // load fails.
        string data = GameProcess.NewData(), asset = Path.Combine(data, "Resources", "SharaConfig", "AndroidConfig.asset");
        JsonNode config = JsonNode.Parse(File.ReadAllText(asset));
        config["channels"][0]["RewardAdCodeId"] = "";
        File.WriteAllText(asset, config.ToJsonString());
        using var p = GameProcess.Player(data, server.Url);
        p.Poll("btn2 [button]");
        p.Send("tap btn2");
        p.Poll("addBtn [button]");
        p.Send("tap power/addBtn");
        p.Poll("是否观看视频增加体力");
        p.Send("tap confirmview(Clone)/btn1");
        p.Poll("视频拉取失败,请稍后再试");
    }

    [Fact]
    public void M8_SdksStartWithTheGame_UmengFollowsPauseResumeQuit()
    {
        // No server answers at this URL; the test checks only the SDK start and lifecycle log.
        using var p = GameProcess.Player(GameProcess.NewData(), GameProcess.DeadUrl());
        p.Send("pause\nresume");
        string log = p.Finish();
        // The expected arguments come from the repository's config, which the game also reads.
        JsonNode config = JsonNode.Parse(File.ReadAllText(Path.Combine(GameProcess.Repo, "002_DalroRen", "Resources", "SharaConfig", "AndroidConfig.asset")));
        string[] expected =
        {
            "Unity ShareAd InitSdk\n", "Umeng StartWithAppKeyAndChannelId(" + config["Umeng_AppKey"] + ", " + config["channels"][0]["ChannelName"] + ")\n",
            "MTA InitMtaSdk(" + config["Mta_Appkey"] + ", " + config["channels"][0]["ChannelName"] + ", " + (bool)config["DebugEnable"] + ")\n",
            "Pangolin Init(" + config["Pangolin_AppKey"] + ", " + config["Pangolin_AppName"] + ", " + (bool)config["DebugEnable"] + ")\n",
            "JPush Init JPushManager\n", "Umeng onPause()\n", "Umeng onResume()\n", "Umeng onKillProcess()\n",
        };
        // Each search starts where the last match began, so the lines must appear in this order. A
        // line that is missing makes IndexOf return -1, and the assert fails with the full log.
        int at = 0;
        foreach (string line in expected)
        {
            at = log.IndexOf(line, at, StringComparison.Ordinal);
            Assert.True(at >= 0, "missing in order: " + line + log);
        }
    }
}

// M7, M8 (analytics), M9 in-process: the facades' public calls reaching the SDK stand-ins, frames driven by hand.
[Collection("engine")]
public class SdkJobTestsEngine
{
    /// <summary>
    /// Gives each test a fresh temp root and copies every Resources file under it, keeping relative
    /// paths.
    /// </summary>
    static void Engine()
    {
        string root = GameProcess.NewTemp("sdk");
        FrameDriver.Init(root);
        string from = Path.Combine(GameProcess.Repo, "002_DalroRen", "Resources");
        foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string dest = Path.Combine(root, "Resources", Path.GetRelativePath(from, f));
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.Copy(f, dest);
        }
    }

    /// <summary>
    /// Runs at most 50 frames of 0.02 s, which is one simulated second, and stops early once done
    /// holds. The final assert fails if it still does not.
    /// </summary>
    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 50 && !done(); i++)
        {
            FrameDriver.Step(0.02f);
        }
        Assert.True(done());
    }

    [Fact]
    public void M7_AdsThroughShareAd()
    {
        Engine();
        PangolinManager android = PangolinManager.getInstance();
        bool? loaded = null, completed = null;
        ShareAd.LoadRewardAd(b => loaded = b, b => completed = b);
        Until(() => loaded == true);
        int shows = android.RewardShows;
        ShareAd.ShowRewardAd();
        Until(() => completed == true);
        completed = null;
        // The auto-show load is the second show, which is why the count must be the baseline plus
        // 2.
        ShareAd.LoadAutoShowRewardAd(null, b => completed = b);
        Until(() => completed == true);
        Assert.Equal(shows + 2, android.RewardShows);

        // Two loads overlap and the first fails: the second's ad is still loaded and later loads reach it.
        Channel channel = ShareConfig.Instance.CurrentChannel;
        string slot = channel.RewardAdCodeId;
        // The slot is blank only while the first load starts and is restored before the second
        // load.
        channel.RewardAdCodeId = "";
        ShareAd.LoadRewardAd(b => loaded = b, null);
        channel.RewardAdCodeId = slot;
        bool second = false;
        ShareAd.LoadRewardAd(b => second = b, null);
        // Waits for both loads to finish: the first reports failure and the second reports
        // success.
        Until(() => loaded == false && second);
        completed = null;
        ShareAd.LoadAutoShowRewardAd(null, b => completed = b);
        Until(() => completed == true);

        bool banner = false;
        ShareAd.LoadAutoShowBanner(b => banner = b);
        Until(() => banner);
        Assert.True(ShareAd.BannerLoaded && android.BannerShowing);
        ShareAd.ClearBanner();
        Assert.False(ShareAd.BannerLoaded || android.BannerShowing);

        bool info = false;
        ShareAd.LoadShowInfoStreamAd(b => info = b, 0, 300, 120);
        Until(() => info);
        Assert.True(ShareAd.InfoStreamLoaded && android.InfoStreamShowing);
        Assert.Equal(120, android.InfoStreamBottom);
        ShareAd.ClearInfoStreamAd();
        Assert.False(ShareAd.InfoStreamLoaded || android.InfoStreamShowing);

        bool? splash = null;
        bool closed = false;
        // Waits for the close callback, then checks that the splash reported success.
        ShareAd.ShowSplashAd(b => splash = b, () => closed = true, 3);
        Until(() => closed);
        Assert.True(splash);
    }

    [Fact]
    public void M6_FailedTokenExchange_AsksForNoUserInfo()
    {
        Engine();
        var paths = new List<string>();
        // The old redirect value is kept so the finally block can restore it for later tests.
        string url = GameProcess.DeadUrl(), redirect = Environment.GetEnvironmentVariable("UNITY_NET_REDIRECT");
        // Answers every request with status 500 and "{}", and records its path under a lock
        // because the listener callback runs on another thread.
        using var wechat = GameProcess.Listen(url, c =>
        {
            lock (paths) paths.Add(c.Request.Url.AbsolutePath);
            c.Response.StatusCode = 500;
            c.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{}"));
            c.Response.Close();
        });
        Environment.SetEnvironmentVariable("UNITY_NET_REDIRECT", url);
        try
        {
            // Calls the private onCode handler as the WeChat callback would, with a dummy code.
            typeof(WXAPI).GetMethod("onCode", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(WXAPI.Instance, new object[] { "code" });
            // 100 frames with 5 ms sleeps give the failed request time to come back and be
            // handled.
            for (int i = 0; i < 100; i++, Thread.Sleep(5))
                FrameDriver.Step(0.02f);
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_NET_REDIRECT", redirect);
        }
        // Only the token exchange may be requested; a failure must not lead to a user info
        // request.
        lock (paths) Assert.Equal(new[] { "/sns/oauth2/access_token" }, paths);
    }

    [Fact]
    public void M8_AnalyticsReachUmengAndMta()
    {
        Engine();
        // The call lists are shared and only grow, so only the entries after these counts are
        // compared.
        int umeng = Umeng.Analytics.Calls.Count, mta = MtaService.Calls.Count;
        var kv = new Dictionary<string, string> { ["song"] = "7" };
        ShareAd.TrackBeginPage("Shop");
        ShareAd.TrackEndPage("Shop");
        ShareAd.TrackCustomKVEvent("Click", kv);
        ShareAd.TrackCustomBeginKVEvent("Load", kv);
        ShareAd.TrackCustomEndKVEvent("Load", kv);
        ShareAd.StartLevel("3");
        ShareAd.EndLevel("3");
        ShareAd.SetUpdateLevel(4);
        ShareAd.SetPurchase(null, "gift", 2, "wxpay", 600);
        ShareAd.SetRegister("weixin");
        MtaService.CustomProperties["ad_rate"] = "0.5";
        Assert.Equal("0.5", ShareAd.GetCustomProperty("ad_rate"));
        // Umeng gets only the first seven calls; the KV begin and end become events with the
        // suffixes "_Beging" and "_Ended".
        Assert.Equal(new[]
        {
            "PageBegin(Shop)", "PageEnd(Shop)", "Event(Click, {song=7})", "Event(Load_Beging, {song=7})", "Event(Load_Ended, {song=7})",
            "StartLevel(3)", "FinishLevel(3)",
        }, Umeng.Analytics.Calls.Skip(umeng));
        // MTA gets every call. The level start and end become "Start_3" begin and end events, and
        // the level update, purchase and register become KV events.
        Assert.Equal(new[]
        {
            "TrackBeginPage(Shop)", "TrackEndPage(Shop)", "TrackCustomKVEvent(Click, {song=7})", "TrackCustomBeginKVEvent(Load, {song=7})",
            "TrackCustomEndKVEvent(Load, {song=7})", "TrackCustomBeginKVEvent(Start_3, {})", "TrackCustomEndKVEvent(Start_3, {})",
            "TrackCustomKVEvent(UpdataLevel, {Level=4})", "TrackCustomKVEvent(Purchase, {content_id=gift, payment_channel=wxpay, content_num=2, currenc_amount=600})",
            "TrackCustomKVEvent(register, {Channel=weixin})", "GetCustomProperty(ad_rate) = 0.5",
        }, MtaService.Calls.Skip(mta));
    }

    [Fact]
    public void M9_JPushManagerAfterTheFirstScene_CallbacksRaiseItsEvents()
    {
        Engine();
        var logs = new List<string>();
        // Collects log messages so the test can check that the registration id was logged during
        // start.
        Application.LogCallback log = (condition, trace, type) => logs.Add(condition);
        Application.logMessageReceived += log;
        try
        {
            // As the engine does after the first scene loads.
            foreach (MethodInfo m in typeof(JPushManager).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            {
                // Invokes only methods marked to run after the scene loads, as the engine would.
                if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.AfterSceneLoad)
                {
                    m.Invoke(null, null);
                }
            }
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
        Assert.Contains(JPushBinding.GetRegistrationId(), logs);
        JPushManager push = GameObject.Find("JPushManager").GetComponent<JPushManager>();
        var raised = new Dictionary<string, string>();
        EventInfo[] events = typeof(JPushManager).GetEvents();
        Assert.Equal(7, events.Length);
        foreach (EventInfo e in events)
        {
            e.AddEventHandler(push, (Action<string>)(s => raised[e.Name] = s));
            // Each callback name is "On" plus the event name with its first letter in upper case;
            // an event named "abc" gets "OnAbc". The payload names the event.
            JPushBinding.SendCallback("On" + char.ToUpperInvariant(e.Name[0]) + e.Name.Substring(1), "{\"n\":\"" + e.Name + "\"}");
        }
        // Callbacks are raised during later frames, so the test steps until every event has fired.
        Until(() => raised.Count == events.Length);
        Assert.All(events, e => Assert.Equal("{\"n\":\"" + e.Name + "\"}", raised[e.Name]));
    }
}
