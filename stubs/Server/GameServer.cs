// Stand-in for the game server behind NetConfig.ServerURL (stubs/Server): accounts, tokens and the rules of every /red/** path, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

/// <summary>
/// Carries a numeric code beside the message: 400 for a missing device code, 401 for a missing,
/// unknown or expired token, 404 for an unknown path, 601 for withdrawal without WeChat, and 1001
/// and up for game-rule failures.
/// </summary>
class ApiError : Exception
{
    public int Code;

    public ApiError(int code, string message) : base(message)
    {
        Code = code;
    }
}

/// <summary>
/// One row of task_config.json; Type is 0 daily, 1 achievement or 2 special, and decides both how
/// Progress counts and whether NewDay clears the claim.
/// </summary>
class TaskDef
{
    public int Id, Type, Target, VideoGain, AwardType, AwardNum;
    public string Name, Info;
}

/// <summary>
/// Type is the award type handed to Give on purchase (0 gold, 1 cash), PayType picks the balance
/// that pays Price, and Bought makes a second purchase fail with 1031.
/// </summary>
class ShopItem
{
    public int Id, Type, Num, PayType, Price;
    public string Name, Image;
    public bool Bought;
}

/// <summary>
/// Money is in hundredths of a yuan, copied from the tier; MerchId is the tier index plus one.
/// </summary>
class Withdrawal
{
    public int Id, UserId, MerchId, Money, Status;
    public string OrderId, Time;
}

/// <summary>
/// All state of one device, kept in memory for the server's lifetime; an empty WxId means no WeChat
/// authorisation, which blocks withdrawals with 601.
/// </summary>
class Account
{
    public int Id;
    public string Device, WxId = "", Name;
    public int Gold, Cash, Life = 5;
    // totals: rounds, wins, songs played, videos, sign-ins, win streak now and best
    public int Rounds, Wins, Songs, Videos, Signs, Streak, BestStreak;
    // today's counters (reset when Day changes)
    public string Day;
    /// <summary>
    /// SpecialWins and SpecialRounds grow only while Now is before SpecialEnd, so they count just
    /// inside the day's special window.
    /// </summary>
    public int RoundsToday, WinsToday, SongsToday, VideosToday, SpecialWins, SpecialRounds;
    /// <summary>
    /// Unix milliseconds, set by NewDay to 30 minutes after the first request of each day.
    /// </summary>
    public long SpecialEnd;
    /// <summary>
    /// Set when Songs hands out a round and cleared by Report, so each song fetch allows exactly
    /// one report.
    /// </summary>
    public bool RoundOpen;
    /// <summary>
    /// Ids of claimed tasks; NewDay drops daily and special ones each day but keeps achievements
    /// (Type 1), so an achievement pays out once.
    /// </summary>
    public HashSet<int> Claimed = new HashSet<int>();
    /// <summary>
    /// Count of sign-in days taken in the current five-day cycle (0 to 5); missed days do not reset
    /// it.
    /// </summary>
    public int SignLast;
    public DateTime? SignTime;
    /// <summary>
    /// OnlineIndex points into OnlineRewards; OnlineDue is the Unix millisecond time the next
    /// reward opens, or -1 once all are taken.
    /// </summary>
    public int OnlineIndex;
    public long OnlineDue;
    public List<ShopItem> Shop = new List<ShopItem>();
    public int ShopRefreshLeft;
    public long ShopNext;
    /// <summary>
    /// ShopNext, ChipRoundEnd and the other long fields hold Unix milliseconds from Now;
    /// LotteryLeft is reset to LotteryPerDay daily.
    /// </summary>
    public int LotteryLeft;
    public long ChipRoundEnd;
    /// <summary>
    /// Chip kind (1 or 2, matching ChipKinds index plus one) to count held; cleared when the weekly
    /// round ends.
    /// </summary>
    public Dictionary<int, int> Chips = new Dictionary<int, int>();
    public int[,] Records = new int[6, 2]; // [music type 1..5, 0 success / 1 error]
    /// <summary>
    /// Tier indexes Tiers and stops at the last one; WithdrawSum totals paid money in hundredths of
    /// a yuan.
    /// </summary>
    public int Tier, WithdrawSum;
    /// <summary>
    /// One-use token from WithdrawInfo that WithdrawDo must echo; it is cleared after a successful
    /// withdrawal.
    /// </summary>
    public string PlayToken;
    public List<Withdrawal> Withdrawals = new List<Withdrawal>();
}

/// <summary>
/// Handle is the only entry: it resolves the token to an Account, runs NewDay on it, then
/// dispatches by path; every rule reads and writes that Account and the shared tables, with no
/// persistence.
/// </summary>
class GameServer
{
    // online rewards of a day: award type (0 gold, 1 cash, 2 power), amount, video gain, minutes to the next one
    static readonly int[][] OnlineRewards = { new[] { 0, 100, 0, 5 }, new[] { 1, 200, 0, 10 }, new[] { 2, 1, 1, 15 }, new[] { 0, 300, 9, 30 }, new[] { 1, 500, 0, 60 } };
    // sign-in days: award type (0 gold, 1 cash, 2 power), amount, video gain (9 plain only, 1 video only, 0 either)
    static readonly int[][] SignDays = { new[] { 0, 100, 0 }, new[] { 1, 300, 0 }, new[] { 2, 2, 9 }, new[] { 0, 300, 0 }, new[] { 1, 1000, 1 } };
    // shop pool: name, award type (0 gold, 1 cash), amount, pay type (0 gold, 1 cash), price
    static readonly (string, int, int, int, int)[] ShopPool =
    {
        ("小袋金币", 0, 200, 1, 300), ("一箱金币", 0, 1000, 1, 1200), ("金币宝箱", 0, 3000, 1, 3000), ("金币罐", 0, 500, 1, 600),
        ("现金币", 1, 100, 0, 500), ("现金币包", 1, 500, 0, 2000), ("现金币箱", 1, 2000, 0, 6000), ("现金红包", 1, 50, 0, 200),
    };
    // turntable: award name, type (1 power, 2 cash, 3 gold, 4 chip), amount, chip kind, image, probability
    static readonly (string, int, int, int, string, int)[] Wheel =
    {
        ("金币", 3, 100, 0, "turntable_gold", 20), ("现金币", 2, 200, 0, "turntable_cash", 10), ("体力", 1, 1, 0, "turntable_power", 15),
        ("耳机碎片", 4, 1, 1, "turntable_chip", 10), ("金币", 3, 300, 0, "turntable_gold", 10), ("现金币", 2, 500, 0, "turntable_cash", 5),
        ("体力", 1, 2, 0, "turntable_power", 8), ("手机碎片", 4, 1, 2, "turntable_chip", 5), ("金币", 3, 1000, 0, "turntable_gold", 5),
        ("现金币", 2, 2000, 0, "turntable_cash", 2), ("体力", 1, 5, 0, "turntable_power", 5), ("耳机碎片", 4, 2, 1, "turntable_chip", 5),
    };
    // chip kinds: chip name, goods, worth, chips needed, image
    static readonly (string, string, string, int, string)[] ChipKinds = { ("耳机碎片", "蓝牙耳机", "199元", 10, "turntable_chip"), ("手机碎片", "智能手机", "1999元", 30, "turntable_chip") };
    // withdraw tiers: money in hundredths of a yuan, cash coins needed (10000 = 1 yuan), condition
    static readonly (int, int, string, Func<Account, bool>)[] Tiers =
    {
        (30, 3000, null, null), (100, 10000, "累计胜利5局", a => a.Wins >= 5),
        (500, 50000, "累计签到3天", a => a.Signs >= 3), (2000, 200000, "累计胜利50局", a => a.Wins >= 50),
    };
    /// <summary>
    /// LotteryPerDay and ShopRefreshPerDay are the daily allowances NewDay restores; VideosPerDraw
    /// is the videos watched today a draw needs; SongsPerRound caps the ids per round.
    /// </summary>
    const int LotteryPerDay = 5, VideosPerDraw = 3, ShopRefreshPerDay = 3, SongsPerRound = 5;

    /// <summary>
    /// Song id to music type 1 to 5, filled once from the music config.
    /// </summary>
    readonly Dictionary<int, int> songTypes = new Dictionary<int, int>();
    readonly List<TaskDef> tasks = new List<TaskDef>();
    readonly Dictionary<string, Account> byDevice = new Dictionary<string, Account>();
    /// <summary>
    /// Token to its account and expiry; expired tokens stay here, so /red/auth/refer can still
    /// exchange them.
    /// </summary>
    readonly Dictionary<string, (Account, DateTime)> tokens = new Dictionary<string, (Account, DateTime)>();
    readonly Random rnd = new Random();
    readonly TimeSpan tokenTtl;
    /// <summary>
    /// Account ids start at 10001 and item and withdrawal ids at 1; they are shared by all
    /// accounts.
    /// </summary>
    int nextAccount = 10001, nextItem = 1, nextWithdrawal = 1;

    /// <summary>
    /// Both configs are JSON objects whose RECORDS array holds one object per song or task; a
    /// missing task_config.json beside the music config leaves the task list empty.
    /// </summary>
    public GameServer(string musicConfig, TimeSpan tokenTtl)
    {
        this.tokenTtl = tokenTtl;
        foreach (JsonNode r in Records(musicConfig))
        {
            // A record whose id is missing or not an integer stops construction with an exception.
            int id = int.Parse(r["id"].ToString());
            int type = 0;
            // The first key present whose value parses as an integer ends the search, even when
            // that value lies outside 1 to 5; a key that fails to parse leaves type 0 and the
            // search goes on.
            foreach (string k in new[] { "question_bank_type_id", "questionBankTypeId", "music_type", "type" })
                if (r[k] != null && int.TryParse(r[k].ToString(), out type))
                    break;
            // Out-of-range types fall back to spreading ids over the five types: id 7 gives (6 +
            // 5000) % 5 + 1 = 2, id 1 gives 1; the added 5000 keeps the remainder non-negative for
            // small or negative ids.
            songTypes[id] = type >= 1 && type <= 5 ? type : (id - 1 + 5000) % 5 + 1;
        }
        string taskConfig = Path.Combine(Path.GetDirectoryName(musicConfig), "task_config.json");
        if (File.Exists(taskConfig))
        {
            foreach (JsonNode r in Records(taskConfig))
            {
                // Target is raised to at least 1, so a task with a missing or zero target still
                // needs some progress before it can be claimed.
                tasks.Add(new TaskDef
                {
                    Id = Num(r, "id"), Type = Num(r, "task_type"), Name = Str(r, "task_name"), Info = Str(r, "task_info"),
                    Target = Math.Max(1, Num(r, "target_num")), VideoGain = Num(r, "video_gain"),
                    AwardType = Num(r, "award_type"), AwardNum = Num(r, "award_num"),
                });
            }
        }
    }

    public int SongCount => songTypes.Count;

    static JsonArray Records(string file)
    {
        // Throws when the file is not JSON or has no RECORDS array.
        return JsonNode.Parse(File.ReadAllText(file))["RECORDS"].AsArray();
    }

    static string Str(JsonNode o, string key)
    {
        // A null object or missing key gives ""; surrounding quote characters are trimmed, so
        // numbers stored as JSON strings or as numbers read the same.
        return o?[key] == null ? "" : o[key].ToString().Trim('"');
    }

    static int Num(JsonNode o, string key, int def = 0)
    {
        // Anything that is not a whole number gives def: "3.5", "" and a missing key all give 0 by
        // default.
        return int.TryParse(Str(o, key), out int v) ? v : def;
    }

    /// <summary>
    /// Unix milliseconds in local-clock terms; every stored deadline is compared against this
    /// value.
    /// </summary>
    static long Now => DateTimeOffset.Now.ToUnixTimeMilliseconds();

    static string Time(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss");

    // Handles one API request; returns the value for the envelope's data or throws ApiError.
    public JsonNode Handle(string path, string token, string raw)
    {
        // The body is parsed only when it looks like JSON; otherwise it stays null and every Num
        // or Str on it gives 0 or "", while paths that take plain text read t instead.
        JsonNode body = null;
        string t = raw?.Trim() ?? "";
        if (t.StartsWith("{") || t.StartsWith("["))
            body = JsonNode.Parse(t);
        // Login is the one path that needs no token.
        if (path == "/red/auth/login")
            return Login(body);
        if (string.IsNullOrEmpty(token) || !tokens.TryGetValue(token, out var entry))
            throw new ApiError(401, "登录已过期");
        Account a = entry.Item1;
        // Refresh comes before the expiry check, so an expired token can still be swapped: it is
        // removed and a fresh one returned inside {"data": token}.
        if (path == "/red/auth/refer")
        {
            tokens.Remove(token);
            return new JsonObject { ["data"] = NewToken(a) };
        }
        if (entry.Item2 < DateTime.Now)
            throw new ApiError(401, "登录已过期");
        // Runs before every other path, so daily resets, the chip round and the shop refill happen
        // on the first request after they fall due.
        NewDay(a);
        switch (path)
        {
            case "/red/home": return Home(a);
            case "/red/game/song/ids": return Songs(a);
            // Adds one life per call and returns the new count.
            case "/red/game/receive/life": a.Life++; return a.Life;
            case "/red/game/result/report": return Report(a, body);
            // A negative reward is clamped to 0, so this path can only add cash.
            case "/red/game/update/user/cash":
                a.Cash += Math.Max(0, Num(body, "rewardCashNum"));
                return Totals(a, "cashNum", "goldNum", "lifeNum");
            case "/red/user/task/list": return TaskList(a);
            case "/red/user/task/receive": return TaskClaim(a, Num(body, "taskId"), Num(body, "whetherVideo") == 1);
            case "/red/user/task/receive/award": return Online(a, Num(body, "pullOrReceiveMark") == 2, Num(body, "whetherVideo") == 1);
            case "/red/user/task/song/type/total": return MusicRecords(a);
            case "/red/user/traveler/list": return ShopList(a);
            case "/red/user/traveler/buy": return ShopBuy(a, Num(body, "merchandiseId"));
            case "/red/user/traveler/enforce/refresh/list": return ShopRefresh(a, Num(body, "whetherVideo") == 1);
            case "/red/turntable/list": return Turntable(a);
            case "/red/turntable/lottery": return Lottery(a, Num(body, "merchandiseId"));
            case "/red/user/chips": return Chips(a);
            case "/red/sign/info": return SignInfo(a);
            case "/red/sign/do": return SignDo(a, Num(body, "signId"), Num(body, "playVideo") == 1);
            case "/red/play/info": return WithdrawInfo(a);
            // The body is the play token itself, as plain text or a quoted string.
            case "/red/play/do": return WithdrawDo(a, t.Trim('"'));
            // Accepts either a bare tier number as the body or a JSON body with merchId.
            case "/red/play/status": return WithdrawStatus(a, int.TryParse(t.Trim('"'), out int m) ? m : Num(body, "merchId"));
            // Withdrawals are stored oldest first, so reversing lists the newest first.
            case "/red/play/history": return new JsonArray(a.Withdrawals.AsEnumerable().Reverse().Select(WithdrawalJson).ToArray());
            // Empty or missing fields leave the stored name or WeChat id unchanged.
            case "/red/user/update":
                if (Str(body, "userName") != "")
                    a.Name = Str(body, "userName");
                if (Str(body, "userWxId") != "")
                    a.WxId = Str(body, "userWxId");
                return null;
            case "/red/vide/report":
                // A missing, zero or negative number counts as one video; VideosToday feeds
                // CanDraw and the daily video tasks.
                int n = Math.Max(1, Num(body, "number", 1));
                a.Videos += n;
                a.VideosToday += n;
                return null;
        }
        throw new ApiError(404, "未知的接口 " + path);
    }

    JsonNode Login(JsonNode body)
    {
        // The device code is the account key: the same code always logs into the same account, and
        // each login adds a new token without removing older ones.
        string device = Str(body, "code");
        if (device == "")
            throw new ApiError(400, "缺少设备码");
        if (!byDevice.TryGetValue(device, out Account a))
        {
            a = new Account { Id = nextAccount++, Device = device };
            a.Name = "游客" + a.Id;
            byDevice[device] = a;
            // Sets up the day's counters, chip round and shop for a new account straight away.
            NewDay(a);
        }
        if (Str(body, "weixin") != "")
            a.WxId = Str(body, "weixin");
        return NewToken(a);
    }

    string NewToken(Account a)
    {
        string token = Guid.NewGuid().ToString("N");
        // Expiry is fixed when the token is issued; later requests do not extend it.
        tokens[token] = (a, DateTime.Now + tokenTtl);
        return token;
    }

    // Starts a new day's counters, the weekly chip round and the shop's timed refresh when due.
    void NewDay(Account a)
    {
        // The day is the local calendar date, so counters reset at local midnight on the first
        // request after it.
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        if (a.Day != today)
        {
            a.Day = today;
            a.RoundsToday = a.WinsToday = a.SongsToday = a.VideosToday = a.SpecialWins = a.SpecialRounds = 0;
            a.SpecialEnd = Now + 30 * 60 * 1000;
            // Claimed ids that match no loaded task are kept, because Any finds no task to test.
            a.Claimed.RemoveWhere(id => tasks.Any(d => d.Id == id && d.Type != 1));
            a.OnlineIndex = 0;
            // Setting the due time to now makes the first online reward of the day claimable at
            // once.
            a.OnlineDue = Now;
            a.ShopRefreshLeft = ShopRefreshPerDay;
            a.LotteryLeft = LotteryPerDay;
            // A finished five-day cycle restarts only at a day change, so day 1 comes back the day
            // after day 5 was signed.
            if (a.SignLast >= SignDays.Length)
                a.SignLast = 0;
        }
        // ChipRoundEnd starts at 0, so the first request sets up a round.
        if (Now >= a.ChipRoundEnd)
        {
            a.Chips.Clear();
            // The end is local midnight of the first Monday after today: on a Monday it is seven
            // days ahead, on a Sunday it is tomorrow.
            DateTime d = DateTime.Today.AddDays(1);
            while (d.DayOfWeek != DayOfWeek.Monday)
                d = d.AddDays(1);
            a.ChipRoundEnd = new DateTimeOffset(d).ToUnixTimeMilliseconds();
        }
        // ShopNext starts at 0, so the first request fills the shop; later refills every two hours
        // also clear Bought, as the items are replaced.
        if (Now >= a.ShopNext)
            FillShop(a);
    }

    /// <summary>
    /// Endpoints name the three totals differently, so callers pass the keys.
    /// </summary>
    static JsonObject Totals(Account a, string cash, string gold, string life)
    {
        return new JsonObject { [cash] = a.Cash, [gold] = a.Gold, [life] = a.Life };
    }

    // award types: 0 gold, 1 cash, 2 power
    static void Give(Account a, int type, int num)
    {
        // Any type other than 0 or 1 adds to Life.
        if (type == 0)
            a.Gold += num;
        else if (type == 1)
            a.Cash += num;
        else
            a.Life += num;
    }

    JsonNode Home(Account a)
    {
        var user = new JsonObject
        {
            ["id"] = a.Id, ["userName"] = a.Name, ["userDeviceId"] = a.Device, ["userWxId"] = a.WxId,
            ["goldAmount"] = a.Gold, ["cashAmount"] = a.Cash, ["lifeAmount"] = a.Life, ["lifeRestoreTime"] = 0,
            ["signTime"] = a.SignTime == null ? null : Time(a.SignTime.Value),
        };
        // isTask is true when any task is claimable; lifeRestoreTime is always 0.
        return new JsonObject { ["user"] = user, ["isTask"] = tasks.Any(d => TaskStatus(a, d) == 1), ["isAward"] = CanDraw(a) };
    }

    JsonNode Songs(Account a)
    {
        // Both checks come before the decrement, so a refused round costs no life.
        if (a.Life <= 0)
            throw new ApiError(1001, "体力不足");
        if (songTypes.Count == 0)
            throw new ApiError(1002, "没有歌曲");
        a.Life--;
        a.RoundOpen = true;
        // Shuffles all ids and takes five distinct ones, or every id when fewer than five are
        // loaded.
        var ids = songTypes.Keys.OrderBy(_ => rnd.Next()).Take(SongsPerRound).Select(id => (JsonNode)id).ToArray();
        return new JsonObject { ["lifeAmount"] = a.Life, ["totalWinNum"] = a.Wins, ["ids"] = new JsonArray(ids) };
    }

    JsonNode Report(Account a, JsonNode body)
    {
        // A report without an open round fails with 1003; the flag is cleared before the body is
        // read, so a failure further on still closes the round.
        if (!a.RoundOpen)
            throw new ApiError(1003, "没有进行中的游戏");
        a.RoundOpen = false;
        bool win = Num(body, "gameResult") == 1;
        // The gold reward comes from the client; a negative value is clamped to 0.
        a.Gold += Math.Max(0, Num(body, "rewardGoldNum"));
        a.Rounds++;
        a.RoundsToday++;
        bool special = Now < a.SpecialEnd;
        if (special)
            a.SpecialRounds++;
        if (win)
        {
            a.Wins++;
            a.WinsToday++;
            a.Streak++;
            a.BestStreak = Math.Max(a.BestStreak, a.Streak);
            if (special)
                a.SpecialWins++;
        }
        else
            a.Streak = 0;
        // Pass 0 reads successIds into Records column 0, pass 1 reads errorIds into column 1; ids
        // unknown to songTypes are skipped and do not count as songs played.
        for (int k = 0; k < 2; k++)
        {
            foreach (JsonNode id in body?[k == 0 ? "successIds" : "errorIds"]?.AsArray() ?? new JsonArray())
            {
                if (id != null && songTypes.TryGetValue(int.Parse(id.ToString()), out int type))
                {
                    a.Records[type, k]++;
                    a.Songs++;
                    a.SongsToday++;
                }
            }
        }
        // Returns the new gold total, not the round's reward.
        return a.Gold;
    }

    JsonNode MusicRecords(Account a)
    {
        var list = new JsonArray();
        // Row 0 of Records is never used; types 1 to 5 each give one entry.
        for (int type = 1; type <= 5; type++)
            list.Add(new JsonObject { ["id"] = type, ["userId"] = a.Id, ["successNum"] = a.Records[type, 0], ["errorNum"] = a.Records[type, 1], ["questionBankTypeId"] = type });
        return list;
    }

    // Progress from the task's own text: streak, video, win, song, sign-in, else rounds; daily (0) counts today,
    // achievement (1) all time, special (2) inside today's time window.
    int Progress(Account a, TaskDef d)
    {
        string s = d.Info + d.Name;
        // The streak check must come before the win check, since the streak text contains the win
        // text and would otherwise count wins; a streak task uses the best streak whatever its
        // type.
        if (s.Contains("连胜"))
            return a.BestStreak;
        if (s.Contains("视频"))
            return d.Type == 1 ? a.Videos : a.VideosToday;
        // A daily sign-in task counts 1 when the last sign-in is today and 0 otherwise.
        if (s.Contains("签到"))
            return d.Type == 1 ? a.Signs : a.SignTime?.Date == DateTime.Today ? 1 : 0;
        if (s.Contains("胜"))
            return d.Type == 2 ? a.SpecialWins : d.Type == 1 ? a.Wins : a.WinsToday;
        if (s.Contains("歌"))
            return d.Type == 1 ? a.Songs : a.SongsToday;
        return d.Type == 2 ? a.SpecialRounds : d.Type == 1 ? a.Rounds : a.RoundsToday;
    }

    // 0 in progress, 1 claimable, 2 claimed, 3 timed out
    int TaskStatus(Account a, TaskDef d)
    {
        // A claim outranks completion, and completion outranks the timeout, so a special task
        // finished inside its window stays claimable after the window closes.
        if (a.Claimed.Contains(d.Id))
            return 2;
        if (Progress(a, d) >= d.Target)
            return 1;
        return d.Type == 2 && Now >= a.SpecialEnd ? 3 : 0;
    }

    JsonNode TaskList(Account a)
    {
        var list = new JsonArray();
        foreach (TaskDef d in tasks)
        {
            list.Add(new JsonObject
            {
                ["id"] = d.Id, ["taskName"] = d.Info, ["taskType"] = d.Type, ["targetNum"] = d.Target,
                ["currentSchedule"] = Math.Min(d.Target, Progress(a, d)), ["taskStatus"] = TaskStatus(a, d),
                ["taskFrontId"] = 0, ["taskTime"] = d.Type == 2 ? 30 * 60 : 0, ["videoGain"] = d.VideoGain,
                ["awardType"] = d.AwardType, ["awardNum"] = d.AwardNum,
                ["taskTimeLimit"] = d.Type == 2 ? (JsonNode)a.SpecialEnd : null,
            });
        }
        return list;
    }

    JsonNode TaskClaim(Account a, int id, bool video)
    {
        TaskDef d = tasks.Find(x => x.Id == id);
        if (d == null)
            throw new ApiError(1010, "任务不存在");
        int status = TaskStatus(a, d);
        // Status 2 gives the already-claimed message; in-progress and timed-out tasks both give
        // the not-finished message.
        if (status != 1)
            throw new ApiError(1011, status == 2 ? "任务奖励已领取" : "任务尚未完成");
        if (d.VideoGain == 1 && !video)
            throw new ApiError(1012, "需要观看视频领取");
        // a video multiplies by the task's gain, at least doubling; a plain-only task (9) is never multiplied
        int gain = !video || d.VideoGain == 9 ? 1 : Math.Max(2, d.VideoGain);
        // Example: AwardNum 100, VideoGain 0, claimed with a video gives 200; VideoGain 3 gives
        // 300; VideoGain 9 gives 100.
        Give(a, d.AwardType, d.AwardNum * gain);
        a.Claimed.Add(d.Id);
        return Totals(a, "receiveCashNum", "receiveGoldNum", "receiveLifeNum");
    }

    JsonNode Online(Account a, bool claim, bool video)
    {
        // Without claim (pullOrReceiveMark other than 2) nothing changes and only the next reward
        // and its due time are reported.
        if (claim)
        {
            if (a.OnlineIndex >= OnlineRewards.Length)
                throw new ApiError(1020, "今日在线奖励已领完");
            if (Now < a.OnlineDue)
                throw new ApiError(1021, "还未到领取时间");
            int[] r = OnlineRewards[a.OnlineIndex];
            if (r[2] == 1 && !video)
                throw new ApiError(1022, "需要观看视频领取");
            // A video doubles the reward unless its video gain is 9: the third reward (power, gain
            // 1) must be watched and then gives 2 lives.
            Give(a, r[0], r[1] * (video && r[2] != 9 ? 2 : 1));
            a.OnlineIndex++;
            // Each reward's own minutes set the wait for the next one: after the first, the second
            // opens 5 minutes later; after the fifth, due becomes -1.
            a.OnlineDue = a.OnlineIndex < OnlineRewards.Length ? Now + r[3] * 60 * 1000L : -1;
        }
        // After the last reward a placeholder of nothing, plain only, is reported.
        int[] next = a.OnlineIndex < OnlineRewards.Length ? OnlineRewards[a.OnlineIndex] : new[] { 0, 0, 9, 0 };
        JsonObject result = Totals(a, "receiveCashNum", "receiveGoldNum", "receiveLifeNum");
        result["userTasks"] = new JsonObject { ["taskTime"] = a.OnlineDue, ["awardType"] = next[0], ["awardNum"] = next[1], ["videoGain"] = next[2] };
        return result;
    }

    void FillShop(Account a)
    {
        a.Shop.Clear();
        // Six of the eight pool entries in random order, each with a new id unique across
        // accounts; the image name is "type" plus the award type.
        foreach (var p in ShopPool.OrderBy(_ => rnd.Next()).Take(6))
            a.Shop.Add(new ShopItem { Id = nextItem++, Name = p.Item1, Type = p.Item2, Num = p.Item3, PayType = p.Item4, Price = p.Item5, Image = "type" + p.Item2 });
        a.ShopNext = Now + 2 * 3600 * 1000L;
    }

    JsonNode ShopList(Account a)
    {
        var items = new JsonArray();
        foreach (ShopItem s in a.Shop)
        {
            items.Add(new JsonObject
            {
                ["id"] = s.Id, ["merchandiseName"] = s.Name, ["merchandiseImage"] = s.Image, ["merchandiseType"] = s.Type,
                ["merchandiseNum"] = s.Num, ["consumeMoneyType"] = s.PayType, ["consumeMoneyNum"] = s.Price, ["isBuy"] = s.Bought ? 1 : 0,
            });
        }
        return new JsonObject
        {
            ["goldAmount"] = a.Gold, ["cashAmount"] = a.Cash, ["refreshNum"] = a.ShopRefreshLeft,
            ["nextRefreshTime"] = a.ShopNext, ["merchandiseList"] = items,
        };
    }

    JsonNode ShopBuy(Account a, int id)
    {
        ShopItem s = a.Shop.Find(x => x.Id == id);
        if (s == null)
            throw new ApiError(1030, "商品不存在");
        if (s.Bought)
            throw new ApiError(1031, "商品已购买");
        // Price is checked against the balance that PayType selects, so nothing is deducted on
        // refusal.
        if ((s.PayType == 0 ? a.Gold : a.Cash) < s.Price)
            throw new ApiError(1032, s.PayType == 0 ? "金币不足" : "现金币不足");
        if (s.PayType == 0)
            a.Gold -= s.Price;
        else
            a.Cash -= s.Price;
        Give(a, s.Type, s.Num);
        s.Bought = true;
        return new JsonObject { ["goldAmount"] = a.Gold, ["cashAmount"] = a.Cash };
    }

    JsonNode ShopRefresh(Account a, bool video)
    {
        // A refresh needs the video flag and one of today's refreshes; it also pushes the timed
        // refill two hours ahead.
        if (!video)
            throw new ApiError(1033, "观看视频才能刷新");
        if (a.ShopRefreshLeft <= 0)
            throw new ApiError(1034, "今日刷新次数已用完");
        a.ShopRefreshLeft--;
        FillShop(a);
        return null;
    }

    /// <summary>
    /// Example: with 3 videos today and 5 draws left a draw is allowed; at 2 videos or 0 draws it
    /// is not.
    /// </summary>
    bool CanDraw(Account a) => a.LotteryLeft > 0 && a.VideosToday >= VideosPerDraw;

    JsonNode Turntable(Account a)
    {
        var awards = new JsonArray();
        for (int i = 0; i < Wheel.Length; i++)
        {
            var w = Wheel[i];
            awards.Add(new JsonObject
            {
                ["id"] = i + 1, ["awardId"] = w.Item2 == 4 ? w.Item4 : w.Item2, ["awardChineseName"] = w.Item1,
                ["awardGrade"] = w.Item6 >= 10 ? 1 : w.Item6 >= 5 ? 2 : 3, ["awardImage"] = w.Item5, ["awardNum"] = w.Item3,
                ["awardType"] = w.Item2, ["drawProbability"] = w.Item6, ["videoGain"] = 0,
            });
        }
        return new JsonObject
        {
            ["currentVideoNum"] = a.VideosToday, ["lotteryAwardModels"] = awards, ["toDayLastLotteryNum"] = a.LotteryLeft,
            ["thisRoundEndTime"] = a.ChipRoundEnd, ["whetherLottery"] = CanDraw(a) ? 1 : 2,
        };
    }

    /// <summary>
    /// The prize is the wheel entry at the id the client sends; the probabilities are only listed
    /// and no random draw is made here.
    /// </summary>
    JsonNode Lottery(Account a, int id)
    {
        if (id < 1 || id > Wheel.Length)
            throw new ApiError(1040, "奖品不存在");
        if (!CanDraw(a))
            throw new ApiError(1041, a.LotteryLeft <= 0 ? "今日抽奖次数已用完" : "观看3次视频后才能抽奖");
        a.LotteryLeft--;
        var w = Wheel[id - 1];
        // Wheel type 4 adds chips to its kind; otherwise wheel types 3, 2 and 1 map to Give's 0
        // gold, 1 cash and 2 power. Example: id 4 adds one chip of kind 1.
        if (w.Item2 == 4)
            a.Chips[w.Item4] = a.Chips.GetValueOrDefault(w.Item4) + w.Item3;
        else
            Give(a, w.Item2 == 3 ? 0 : w.Item2 == 2 ? 1 : 2, w.Item3);
        JsonObject result = Totals(a, "cashNum", "goldNum", "lifeNum");
        result["awardId"] = id;
        result["toDayLastLotteryNum"] = a.LotteryLeft;
        return result;
    }

    JsonNode Chips(Account a)
    {
        var list = new JsonArray();
        for (int i = 0; i < ChipKinds.Length; i++)
        {
            var c = ChipKinds[i];
            list.Add(new JsonObject
            {
                ["chipName"] = c.Item1, ["exchangeName"] = c.Item2, ["awardWorth"] = c.Item3, ["exchangeNeedNum"] = c.Item4,
                ["awardImage"] = c.Item5, ["alreadyHaveNum"] = a.Chips.GetValueOrDefault(i + 1), ["lastExchangeNum"] = 100,
            });
        }
        return list;
    }

    JsonNode SignInfo(Account a)
    {
        var signs = new JsonArray();
        for (int i = 0; i < SignDays.Length; i++)
            signs.Add(new JsonObject { ["id"] = i + 1, ["awardType"] = SignDays[i][0], ["awardNum"] = SignDays[i][1], ["videoGain"] = SignDays[i][2] });
        bool signedToday = a.SignTime?.Date == DateTime.Today;
        // last is how many days of the cycle are signed; canSign is false after signing today or
        // after all five days.
        return new JsonObject { ["last"] = a.SignLast, ["canSign"] = !signedToday && a.SignLast < SignDays.Length, ["signs"] = signs };
    }

    JsonNode SignDo(Account a, int signId, bool video)
    {
        if (a.SignTime?.Date == DateTime.Today || a.SignLast >= SignDays.Length)
            throw new ApiError(1050, "今天已经签到过了");
        // Only the next day may be signed: with SignLast 2 the request must send 3, which pays
        // SignDays[2].
        if (signId != a.SignLast + 1)
            throw new ApiError(1051, "签到日期不对");
        int[] day = SignDays[a.SignLast];
        if (day[2] == 1 && !video)
            throw new ApiError(1052, "需要观看视频签到");
        // Example: day 3 (power 2, gain 9) gives 2 lives even with a video; day 5 (gain 1) must be
        // watched and gives 2000 cash.
        Give(a, day[0], day[1] * (video && day[2] != 9 ? 2 : 1));
        a.SignLast++;
        a.Signs++;
        a.SignTime = DateTime.Now;
        return Totals(a, "cashNum", "goldNum", "lifeNum");
    }

    JsonNode WithdrawInfo(Account a)
    {
        var plays = new JsonArray();
        for (int i = 0; i < Tiers.Length; i++)
            plays.Add(new JsonObject { ["id"] = i + 1, ["merchId"] = i + 1, ["cash"] = Tiers[i].Item2, ["money"] = Tiers[i].Item1, ["verity"] = 1 });
        var current = new JsonArray();
        var tier = Tiers[a.Tier];
        if (tier.Item3 != null)
            current.Add(new JsonObject { ["id"] = a.Tier + 1, ["taskName"] = tier.Item3, ["status"] = tier.Item4(a) ? 1 : 0 });
        // Each call issues a new play token, so any token from an earlier call stops working.
        a.PlayToken = Guid.NewGuid().ToString("N");
        return new JsonObject { ["plays"] = plays, ["current"] = current, ["merchId"] = a.Tier + 1, ["playToken"] = a.PlayToken, ["sum"] = a.WithdrawSum };
    }

    JsonNode WithdrawDo(Account a, string playToken)
    {
        // Checks run in order: token, WeChat id, tier condition, then balance; none changes state
        // until all pass.
        if (a.PlayToken == null || playToken != a.PlayToken)
            throw new ApiError(1060, "提现凭证无效，请刷新后再试");
        if (a.WxId == "")
            throw new ApiError(601, "提现需要微信授权");
        var tier = Tiers[a.Tier];
        if (tier.Item4 != null && !tier.Item4(a))
            throw new ApiError(1061, "请先完成 " + tier.Item3 + " !");
        if (a.Cash < tier.Item2)
            throw new ApiError(1062, "现金币不足");
        // Example: at tier 0, 3000 cash coins are taken and WithdrawSum grows by 30; the account
        // then moves to tier 1.
        a.Cash -= tier.Item2;
        a.WithdrawSum += tier.Item1;
        // the stand-in pays at once: the record is complete (status 1)
        a.Withdrawals.Add(new Withdrawal { Id = nextWithdrawal++, UserId = a.Id, MerchId = a.Tier + 1, Money = tier.Item1, Status = 1, OrderId = "wx" + Now, Time = Time(DateTime.Now) });
        // The last tier is repeated once reached.
        a.Tier = Math.Min(a.Tier + 1, Tiers.Length - 1);
        a.PlayToken = null;
        return new JsonObject { ["cashAmount"] = a.Cash };
    }

    JsonNode WithdrawStatus(Account a, int merchId)
    {
        // The newest withdrawal of that tier, if several.
        Withdrawal w = a.Withdrawals.LastOrDefault(x => x.MerchId == merchId);
        if (w == null)
            throw new ApiError(1063, "没有该档位的提现记录");
        return WithdrawalJson(w);
    }

    static JsonNode WithdrawalJson(Withdrawal w)
    {
        return new JsonObject
        {
            ["id"] = w.Id, ["merchId"] = w.MerchId, ["userId"] = w.UserId, ["wxOrderId"] = w.OrderId, ["money"] = w.Money,
            ["playTime"] = w.Time, ["procTime"] = w.Time, ["finalTime"] = w.Time, ["status"] = w.Status,
        };
    }
}
