using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// A server account with a device id the test picks, so a test can prepare it over HTTP before the game logs in and read
// the server's state afterwards.
class Account
{
    readonly string api, device;
    readonly HttpClient http = new HttpClient();

    public Account(string url, string device = null)
    {
        api = url;
        this.device = device ?? Guid.NewGuid().ToString("N");
        Api("/red/home");
    }

    public string Device => device;

    // One game API call as this account (logged in afresh, so a short token lifetime never gets in the way); returns data.
    public JsonNode Api(string path, string body = "")
    {
        string token = Send("/red/auth/login", "{\"code\":\"" + device + "\",\"weixin\":\"\"}", null)["data"].ToString();
        JsonNode reply = Send(path, body, token);
        Assert.True((int)reply["code"] == 1, path + ": " + reply);
        return reply["data"];
    }

    JsonNode Send(string path, string body, string token)
    {
        var m = new HttpRequestMessage(HttpMethod.Post, api + path) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        if (token != null)
            m.Headers.TryAddWithoutValidation("Authorization", token);
        return JsonNode.Parse(http.Send(m).Content.ReadAsStringAsync().Result);
    }

    public JsonNode User => Api("/red/home")["user"];
    public int Gold => (int)User["goldAmount"];
    public int Cash => (int)User["cashAmount"];
    public int Life => (int)User["lifeAmount"];

    // Plays a round on the server with the given result and gold, as the game reports it.
    public void Round(bool win, int gold = 0, string success = "", string error = "")
    {
        Api("/red/game/song/ids");
        Api("/red/game/result/report", $"{{\"gameResult\":{(win ? 1 : 2)},\"rewardGoldNum\":{gold},\"successIds\":[{success}],\"errorIds\":[{error}]}}");
    }
}

// The game in the Player (a separate process), logged in as the account's guest.
sealed class Session : Account, IDisposable
{
    public readonly GameProcess P;
    int marks;

    public Session(string url, Action<Account> prepare = null, string playerUrl = null) : base(url)
    {
        string data = GameProcess.NewData();
        File.WriteAllText(Path.Combine(data, "device_id.txt"), Device);
        prepare?.Invoke(this);
        P = GameProcess.Player(data, playerUrl ?? url);
        P.Poll("btn2 [button]", 40);
        P.Send("tap btn2");
        P.Poll("gameview(Clone)");
    }

    public void Tap(params string[] paths) => P.Send(string.Join("\n", paths.Select(p => "tap " + p)));

    // Types `screen` until a screen holds the text; returns that whole screen.
    public string Until(string text, int seconds = 20)
    {
        int from = P.Output.Length;
        P.Poll(text, seconds);
        string mark = "mark" + ++marks;
        P.Send(mark);
        return P.WaitFor("unknown command " + mark).Substring(from).Split("> screen\n").Skip(1)
            .Select(s => s.Split("\n> ")[0]).Last(s => s.Contains(text));
    }

    // The screen right after the taps (taps and `screen` run in the same frame).
    public string After(params string[] paths)
    {
        string mark = "mark" + ++marks;
        int from = P.Output.Length;
        Tap(paths);
        P.Send("screen\n" + mark);
        return P.WaitFor("unknown command " + mark).Substring(from).Split("> screen\n").Last().Split("\n> ")[0];
    }

    public void Expect(Func<bool> done, string what)
    {
        for (var sw = Stopwatch.StartNew(); !done(); Thread.Sleep(200))
            Assert.True(sw.Elapsed.TotalSeconds < 15, "timed out: " + what + "; output:\n" + P.Output);
    }

    public void Gone(string text) => Expect(() => !After().Contains(text), text + " closes");

    public void Dispose() => P?.Dispose();
}

// Stands between the game and the server stand-in: forwards every request and keeps each path and what was posted; while Down, it drops
// each answer half way (the device's network failing).
sealed class Relay : IDisposable
{
    public readonly string Url = GameProcess.DeadUrl();
    public readonly ConcurrentQueue<(string Path, string Body)> Posted = new ConcurrentQueue<(string, string)>();
    public readonly ConcurrentQueue<string> Paths = new ConcurrentQueue<string>();
    public volatile bool Down;
    readonly HttpListener listener;
    readonly HttpClient http = new HttpClient();

    public Relay(string target)
    {
        listener = GameProcess.Listen(Url, c => ThreadPool.QueueUserWorkItem(_ => Forward(c, target)));
    }

    void Forward(HttpListenerContext c, string target)
    {
        if (Down)
        {
            // The answer breaks off after its first byte.
            c.Response.ContentLength64 = 2;
            c.Response.OutputStream.Write(new byte[1]);
            c.Response.OutputStream.Flush();
            c.Response.Abort();
            return;
        }
        Paths.Enqueue(c.Request.Url.AbsolutePath);
        string body = new StreamReader(c.Request.InputStream).ReadToEnd();
        var m = new HttpRequestMessage(new HttpMethod(c.Request.HttpMethod), target + c.Request.RawUrl);
        if (c.Request.HttpMethod == "POST")
        {
            Posted.Enqueue((c.Request.Url.AbsolutePath, body));
            m.Content = new StringContent(body, Encoding.UTF8, "application/json");
        }
        if (c.Request.Headers["Authorization"] != null)
            m.Headers.TryAddWithoutValidation("Authorization", c.Request.Headers["Authorization"]);
        using HttpResponseMessage r = http.Send(m);
        c.Response.StatusCode = (int)r.StatusCode;
        r.Content.ReadAsStream().CopyTo(c.Response.OutputStream);
        c.Response.Close();
    }

    public void Dispose() => listener.Close();
}

// H4-H16 through the game as it is joined: main screen, each screen's data and buttons, the request plumbing.
public class ScreenTests
{
    [Fact]
    public void H4_MainScreenShowsTheAccount_ItsButtonsOpenEachScreen_TheTabStripSwitches()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        using var s = new Session(server.Url, x =>
        {
            x.Round(true, 77);
            x.Api("/red/game/update/user/cash", "{\"rewardCashNum\":1234}");
        });
        string home = s.Until("立即领取");
        Assert.Contains("text \"" + s.User["userName"] + "\"", home);
        Assert.Contains("gold\n        text \"77\"", home);
        Assert.Contains("cash\n        text \"1234\"", home);
        Assert.Contains("power\n        text \"4/10\"", home);

        // Each button opens its screen, which its close button closes again.
        var screens = new (string Button, string View, string Close)[]
        {
            ("head", "accountinfoview(Clone)", "Content/CloseBtn"), ("cash/button", "withdrawview(Clone)", "Top/BackBtn"),
            ("buttonParent/signBtn", "sign2view(Clone)", "UpTitle/yinyue"), ("buttonParent/taskBtn", "dailytaskview(Clone)", "Bg/bdTop/CloseBtn"),
            ("buttonParent/shopBtn", "shopview(Clone)", "Top/CloseBtn"), ("buttonParent/shuiGuoJiBtn", "turntableview(Clone)", "BG/CloseBtn"),
            ("onlineBtn", "onlineview(Clone)", "closeBtn"),
        };
        foreach (var (button, view, close) in screens)
        {
            s.Tap("gameview(Clone)/" + button);
            s.Until(view);
            Assert.DoesNotContain(view, s.After(view + "/" + close));
        }

        // The tab strip beside sign-in, tasks and shop switches between them.
        s.Tap("gameview(Clone)/buttonParent/signBtn");
        Assert.Contains("buttonsview(Clone)", s.Until("sign2view(Clone)"));
        string tasks = s.After("buttonsview(Clone)/buttonParent/taskBtn");
        Assert.Contains("dailytaskview(Clone)", tasks);
        Assert.DoesNotContain("sign2view", tasks);
        string shop = s.After("buttonsview(Clone)/buttonParent/shopBtn");
        Assert.DoesNotContain("dailytaskview", shop);
        s.Until("RefNumText \"3\"");
        Assert.DoesNotContain("buttonsview", s.After("shopview(Clone)/Top/CloseBtn"));

        // The online reward is due at once; claimed, the main screen counts down to the next (five minutes).
        s.Tap("gameview(Clone)/onlineBtn");
        s.Until("text \"+100\"");
        s.Tap("onlineview(Clone)/btn1");
        s.Expect(() => s.Gold == 177, "the plain online reward");
        Assert.Matches(new Regex("onlineBtn \\[button\\]\n        text \"4:[0-5][0-9]\""), s.Until("text \"4:"));
    }

    [Fact]
    public void H5_WithoutPowerStartPlaysAVideo_PlusAddsPowerByVideo()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        using var s = new Session(server.Url, x =>
        {
            for (int i = 0; i < 5; i++)
                x.Api("/red/game/song/ids");
        });
        s.Until("text \"0/10\"");
        // No power: start plays a video, the power it gives starts the round (and is spent by it).
        s.Tap("gameview(Clone)/startBtn");
        Assert.Contains("power\n        text \"0/10\"", s.Until("gameinview(Clone)"));
        Assert.Contains("/red/game/receive/life=> data =>{\"code\":1,\"message\":\"ok\",\"data\":1}", s.P.Output);
        Assert.Equal(1, (int)s.Api("/red/turntable/list")["currentVideoNum"]);
        s.Tap("gameinview(Clone)/back");
        s.Until("退出后无法得到奖励");
        s.Tap("confirmview(Clone)/btn1");
        s.Until("startBtn [button]");
        // "+": confirm, video, power shown.
        s.Tap("gameview(Clone)/power/addBtn");
        s.Until("是否观看视频增加体力");
        s.Tap("confirmview(Clone)/btn1");
        Assert.DoesNotContain("confirmview", s.Until("power\n        text \"1/10\""));
        Assert.Equal(1, s.Life);
    }

    [Fact]
    public void H6_StartSpendsPower_GameInViewBackConfirmsHome_NoPowerLeftOffersAVideo()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        using var s = new Session(server.Url);
        s.Tap("gameview(Clone)/startBtn");
        Assert.Contains("power\n        text \"4/10\"", s.Until("gameinview(Clone)"));
        Assert.Equal(4, s.Life);
        s.Tap("gameinview(Clone)/back");
        s.Until("退出后无法得到奖励");
        Assert.Contains("gameinview(Clone)", s.After("confirmview(Clone)/btn2"));
        s.Tap("gameinview(Clone)/back", "confirmview(Clone)/btn1");
        Assert.DoesNotContain("gameinview", s.Until("startBtn [button]"));

        // The server has no power left though the screen shows some: the refused round offers a video, then starts.
        for (int i = 0; i < 4; i++)
            s.Api("/red/game/song/ids");
        s.Tap("gameview(Clone)/startBtn");
        s.Until("gameinview(Clone)", 25);
        string log = s.P.Output;
        int refused = log.IndexOf("\"code\":1001,\"message\":\"体力不足\"", StringComparison.Ordinal);
        Assert.True(refused > 0 && log.IndexOf("/red/game/receive/life=>", refused, StringComparison.Ordinal) > refused, log);
        Assert.Equal(0, s.Life);
    }

    [Fact]
    public void H8_DailyTasks_ListsByType_ClaimsPlainVideoAndThroughThePopup_SpecialCountsDown()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        using var s = new Session(server.Url);
        s.Tap("gameview(Clone)/buttonParent/taskBtn");
        Assert.Contains("AdBtn [button, disabled]", s.Until("观看1次视频 0/1"));
        s.Tap("SpecialTaskBtn");
        // The special task's window closes thirty minutes after the day began on the server.
        Assert.Matches(new Regex("任务时间还剩 (29|30):[0-5][0-9]"), s.Until("任务时间还剩"));

        // A video and five won rounds: the video task, the three-round task and the five-win streak are done.
        s.Api("/red/vide/report", "{\"number\":1}");
        for (int i = 0; i < 5; i++)
            s.Round(true);
        s.Tap("buttonsview(Clone)/buttonParent/taskBtn");
        s.Until("观看1次视频 1/1");
        s.Tap("Item(Clone)/AdBtn");
        s.Expect(() => s.Cash == 100, "the video task pays double");
        // Claimed, the list is fetched again (a claim waits for it: the items are reused for the new list).
        s.Until("GetedBtn [button, disabled]");
        s.Tap("Item(Clone)/PopBtn");
        Assert.Contains("Describe \"完成3局游戏\"", s.Until("dailytaskconfirmview(Clone)"));
        s.Tap("dailytaskconfirmview(Clone)/Pop/AdGetBtn");
        s.Expect(() => s.Cash == 300, "the popup's video claim pays double");
        // With nothing left to claim in the daily list, the list shown turns to the achievements.
        s.Until("最高连胜5局 5/5");
        s.Tap("Item(Clone)/NormalBtn");
        s.Expect(() => s.Life == 20, "the plain claim");
        Assert.Equal(new[] { 1, 2, 3 }, s.Api("/red/user/task/list").AsArray().Where(t => (int)t["taskStatus"] == 2).Select(t => (int)t["id"]));
    }

    [Fact]
    public void H9_SignIn_PlainOrVideoThroughThePopup_SignedDisablesTheButton()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        foreach (bool video in new[] { false, true })
        {
            using var s = new Session(server.Url);
            s.Tap("gameview(Clone)/buttonParent/signBtn");
            Assert.Contains("SignBtn [button]", s.Until("DescribeText \"x100\""));
            s.Tap("sign2view(Clone)/SignBtn");
            s.Until("sign2confirmview(Clone)");
            s.Tap(video ? "sign2confirmview(Clone)/PopView/ConfirmBtn" : "sign2confirmview(Clone)/PopView/CancelBtn");
            s.Expect(() => s.Gold == (video ? 200 : 100), "day one's gold");
            s.Tap("sign2view(Clone)/UpTitle/yinyue", "gameview(Clone)/buttonParent/signBtn");
            string signed = s.Until("DescribeText \"x100\"");
            Assert.Contains("SignedBtn [button]", signed);
            Assert.DoesNotContain("SignBtn [button]", signed);
            Assert.Equal(1, (int)s.Api("/red/sign/info")["last"]);
        }
    }

    [Fact]
    public void H10_Shop_BuysThroughTheConfirmView_TooPoorFails_RefreshesWithAVideo()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        using var s = new Session(server.Url, x => x.Round(true, 100000));
        s.Tap("gameview(Clone)/buttonParent/shopBtn");
        s.Until("RefNumText \"3\"");
        JsonArray items = s.Api("/red/user/traveler/list")["merchandiseList"].AsArray();
        Assert.Equal(6, items.Count);
        // Paid in gold, the fewest cash coins; paid in cash coins, the dearest (still out of reach after the first buy).
        int paid = items.IndexOf(items.Where(i => (int)i["consumeMoneyType"] == 0).MinBy(i => (int)i["merchandiseNum"]));
        int poor = items.IndexOf(items.Where(i => (int)i["consumeMoneyType"] == 1).MaxBy(i => (int)i["consumeMoneyNum"]));

        s.Tap("shopview(Clone)/Content/Item" + paid);
        string confirm = s.Until("shopconfirmview(Clone)");
        Assert.Contains("NameText \"" + items[paid]["merchandiseName"] + "\"", confirm);
        Assert.Contains("TextCost \"" + items[paid]["consumeMoneyNum"] + "\"", confirm);
        s.Tap("shopconfirmview(Clone)/WindowContent/BuyBtn");
        s.Expect(() => s.Cash == (int)items[paid]["merchandiseNum"], "the bought cash coins");
        Assert.Equal(100000 - (int)items[paid]["consumeMoneyNum"], s.Gold);

        s.Gone("shopconfirmview");
        s.Tap("shopview(Clone)/Content/Item" + poor);
        s.Until("TextCost \"" + items[poor]["consumeMoneyNum"] + "\"");
        s.Tap("shopconfirmview(Clone)/WindowContent/BuyBtn");
        s.Until("text \"现金币不足\"");
        Assert.Equal(0, (int)s.Api("/red/user/traveler/list")["merchandiseList"][poor]["isBuy"]);

        s.Tap("shopconfirmview(Clone)/WindowContent/SkipBtn", "shopview(Clone)/Down/RefeshBtn");
        s.Until("RefNumText \"2\"");
        Assert.DoesNotContain(s.Api("/red/user/traveler/list")["merchandiseList"].AsArray(), i => (int)i["id"] == (int)items[0]["id"]);
    }

    [Fact]
    public void H11_Turntable_DrawsWeighted_ConfirmCollects_ExchangeListsChips()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        using var s = new Session(server.Url, x => x.Api("/red/vide/report", "{\"number\":3}"));
        s.Tap("gameview(Clone)/buttonParent/shuiGuoJiBtn");
        Assert.Contains("Count \"5\"", s.Until("今天观看视频为3/3,可以抽奖"));
        s.Tap("turntableview(Clone)/BG/StartDrawBtn");
        Match prize = Regex.Match(s.Until("恭喜获得: ", 30), "恭喜获得: (\\S+) x (\\d+)");
        s.Tap("turntableconfirmview(Clone)/ConfirmBtn");
        s.Until("Count \"4\"");
        JsonNode user = s.User;
        string name = prize.Groups[1].Value;
        int num = int.Parse(prize.Groups[2].Value);
        int got = name == "金币" ? (int)user["goldAmount"] : name == "现金币" ? (int)user["cashAmount"] : name == "体力" ? (int)user["lifeAmount"] - 5
            : (int)s.Api("/red/user/chips").AsArray().First(c => (string)c["chipName"] == name)["alreadyHaveNum"];
        Assert.Equal(num, got);

        s.Tap("turntableview(Clone)/BG/ExchangeBtn");
        string exchange = s.Until("Text \"智能手机\"");
        Assert.Contains("Text \"蓝牙耳机\"", exchange);
        Assert.Contains("Text \"" + (name == "耳机碎片" ? num : 0) + "x10\"", exchange);
        Assert.Contains("距离下次碎片刷新时间：", exchange);
    }

    // Once a countdown text shows, two readings 2.5 s apart differ (the first after the timer's first tick).
    static void Ticks(Session s, string pattern)
    {
        s.Expect(() => Regex.IsMatch(s.After(), pattern), "a countdown");
        Thread.Sleep(1500);
        string first = Regex.Match(s.After(), pattern).Groups[1].Value;
        Thread.Sleep(2500);
        string second = Regex.Match(s.After(), pattern).Groups[1].Value;
        Assert.True(second != "" && second != first, first + " then " + second);
    }

    [Fact]
    public void H12_OnlineReward_ClaimedWithAVideoWhenDue_EarlyClaimShowsTheWait()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        using var s = new Session(server.Url);
        s.Tap("gameview(Clone)/onlineBtn");
        Assert.Contains("icon1 [image]", s.Until("text \"+100\""));
        s.Tap("onlineview(Clone)/btn2");
        s.Expect(() => s.Gold == 200, "the doubled online reward");
        s.Gone("onlineview");
        // The countdown to the next reward ticks on the main screen and in the online view.
        Ticks(s, "onlineBtn \\[button\\]\n\\s*text \"(\\d+:\\d\\d)\"");
        s.Tap("gameview(Clone)/onlineBtn");
        s.Until("text \"+200\"");
        Ticks(s, "\n\\s*time \"(\\d+:\\d\\d)\"");
        s.Tap("onlineview(Clone)/btn1");
        Assert.Matches(new Regex("4:[0-5][0-9]后，才能领取哦"), s.Until("后，才能领取哦"));
        Assert.Equal(0, s.Cash);
    }

    [Fact]
    public void H13_H14_AccountShowsRecords_LinksTheAgreement_GoesToWithdraw_WithdrawShowsItsStatus()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        using var s = new Session(server.Url, x =>
        {
            x.Round(true, 0, "1,2", "3");
            x.Api("/red/game/update/user/cash", "{\"rewardCashNum\":2000}");
            x.Api("/red/user/update", "{\"userWxId\":\"o-withdraw\"}");
        });
        // H14: the records by music type, as the server counts them.
        JsonArray records = s.Api("/red/user/task/song/type/total").AsArray();
        string[] rows = { "DyRecord", "LyRecord", "HjRecord", "YsRecord", "HwRecord" };
        string[] shown = records.Select(r => rows[(int)r["questionBankTypeId"] - 1] + "\n            Value \"" + r["successNum"] + "/" + ((int)r["successNum"] + (int)r["errorNum"]) + "\"").ToArray();
        s.Tap("gameview(Clone)/head");
        string account = s.Until(shown[records.IndexOf(records.First(r => (int)r["errorNum"] > 0))]);
        foreach (string row in shown)
            Assert.Contains(row, account);
        Assert.Equal(3, records.Sum(r => (int)r["successNum"] + (int)r["errorNum"]));
        Assert.Contains("DalanceValue \"+2000\"", account);
        s.Tap("accountinfoview(Clone)/Content/Buttons/ServiceBtn");
        s.P.WaitFor("Application.OpenURL: http://www.studio.example/agreement.html");
        s.Tap("accountinfoview(Clone)/Content/Account/WithdrawBtn");

        // H13: the tiers and condition; too little cash is refused.
        string withdraw = s.Until("所需现金币3000");
        foreach (string tier in new[] { "0.3元", "1元", "5元", "20元" })
            Assert.Contains("Number \"" + tier + "\"", withdraw);
        Assert.Contains("Text \"可以提现了\"", withdraw);
        s.Tap("withdrawview(Clone)/Down/WithdrawBtn");
        s.Until("抱歉，现金币不够提现！");

        // With enough cash (the shop's list brings the balance), the withdrawal goes through to its status.
        s.Api("/red/game/update/user/cash", "{\"rewardCashNum\":7000}");
        s.Tap("withdrawview(Clone)/Top/BackBtn", "accountinfoview(Clone)/Content/CloseBtn", "gameview(Clone)/buttonParent/shopBtn");
        s.Until("RefNumText");
        s.Tap("shopview(Clone)/Top/CloseBtn", "gameview(Clone)/cash/button");
        Assert.Contains("当前现金币:9000", s.Until("所需现金币3000"));
        s.Tap("withdrawview(Clone)/Down/WithdrawBtn");
        string status = s.Until("0.3元提现申请已提交");
        Assert.Contains("Description \"支付完成\"", status);
        Assert.Contains("0.3元发放至您的微信，注意查收", status);
        Assert.Equal(6000, s.Cash);

        // The history's record opens the same status.
        s.Tap("withdrawinfoview(Clone)/Top/BackBtn", "gameview(Clone)/cash/button");
        s.Until("请先完成 累计胜利5局 !");
        s.Tap("withdrawview(Clone)/Top/Info/WithdrawRecordBtn");
        Assert.Contains("Text \"支付完成\"", s.Until("Text \"+￥0.3\""));
        s.Tap("Record(Clone)");
        s.Until("withdrawinfoview(Clone)");
        s.Until("0.3元提现申请已提交");

        // The condition met, the balance is checked against the server's current tier (the second), not the first.
        for (int i = 0; i < 4; i++)
            s.Round(true);
        s.Tap("withdrawinfoview(Clone)/Top/BackBtn", "withdrawhistoryview(Clone)/Top/BackBtn", "withdrawview(Clone)/Top/BackBtn", "gameview(Clone)/cash/button");
        s.Until("可以提现了");
        s.Tap("withdrawview(Clone)/Down/WithdrawBtn");
        s.Until("抱歉，现金币不够提现！");
    }

    [Fact]
    public void H16_Requests_401RefreshesAndRetries_NetworkErrorRetries_ErrorCodeShowsTheMessage()
    {
        using var server = GameProcess.Server(GameProcess.Packed, "--token-ttl", "4");
        string url = server.Url;
        using var relay = new Relay(url);
        using var s = new Session(url, playerUrl: relay.Url);

        // The token expires: the request gets 401, waits for the refreshed token and is sent again.
        Thread.Sleep(4500);
        s.Tap("gameview(Clone)/buttonParent/taskBtn");
        s.Until("观看1次视频 0/1");
        string log = s.P.Output;
        int expired = log.IndexOf("/red/user/task/list=> data =>{\"code\":401", StringComparison.Ordinal);
        int refreshed = log.IndexOf("/red/auth/refer=> data =>{\"code\":1", StringComparison.Ordinal);
        Assert.True(expired > 0 && refreshed > expired && log.IndexOf("/red/user/task/list=> data =>{\"code\":1", StringComparison.Ordinal) > refreshed, log);

        // The network fails: the game offers a retry, which sends the request again.
        s.Tap("dailytaskview(Clone)/Bg/bdTop/CloseBtn");
        relay.Down = true;
        s.Tap("gameview(Clone)/buttonParent/signBtn");
        s.Until("网络开了一个小差,是否重试?");
        relay.Down = false;
        s.Tap("confirmview(Clone)/btn1");
        s.Until("DescribeText \"x1000\"");

        // A code other than 1: the server's message is shown.
        s.Tap("sign2view(Clone)/UpTitle/yinyue", "gameview(Clone)/buttonParent/shopBtn");
        s.Until("RefNumText \"3\"");
        for (int i = 0; i < 3; i++)
            s.Api("/red/user/traveler/enforce/refresh/list", "{\"whetherVideo\":1}");
        s.Tap("shopview(Clone)/Down/RefeshBtn");
        s.Until("text \"今日刷新次数已用完\"");
    }
}
