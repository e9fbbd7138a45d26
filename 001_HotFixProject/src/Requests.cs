/*
 * Wraps the game server's HTTP API for the client: each public method builds a JSON body, sends it
 * through Post or Get, copies fields of the reply's "data" element into Player.Instance and then
 * calls the caller's success or fail callback. Get and Post share the static Token. While a token
 * is needed but empty, they push the request onto the _items stack instead of sending it. The Wait
 * coroutine, started by Login, resends those items once a token exists. _Send runs each request
 * and handles network errors, HTTP errors, code 401 (token refresh and requeue), code 601 and any
 * code other than 1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

public class Request
{
    /// <summary>
    /// Requests held until a token is available. Because it is a stack, the most recently queued
    /// request is resent first. Wait drains it, and ReferToken's fail path empties it.
    /// </summary>
    private static Stack<RequestItem> _items = new Stack<RequestItem>();

    /// <summary>
    /// Sent as the Authorization header on every request. Empty or null means requests that need a
    /// token are queued, not sent. Login sets it, ReferToken's success sets it, and a 401 reply
    /// sets it to null.
    /// </summary>
    private static string Token = "";

    /// <summary>
    /// Posts the credentials with hasToken false so the login itself is never queued. On success
    /// the returned data becomes the Token and InitData loads the player. The Wait coroutine is
    /// started straight away, so anything queued earlier goes out once Token is set.
    /// </summary>
    public static void Login(LoginRequestData data, Action success, Action fail)
    {
        Debug.Log(JsonMapper.ToJson(data));
        Post(NetConfig.Login, JsonMapper.ToJson(data), delegate(JsonData result)
        {
            Token = result.ToString();
            InitData(success, fail);
        }, delegate { if(fail != null) fail(); }, false);
        MonoSingleton<CoroutineInstance>.Instance.DoCoroutine(Wait());
    }

    /// <summary>
    /// Fills Player.Instance from the index endpoint. It only runs after Login has set Token, so
    /// this Get is sent and not queued.
    /// </summary>
    static void InitData(Action success, Action fail, bool showErrMsg = true)
    {
        Get(NetConfig.Index, delegate(JsonData result)
        {
            JsonData user = result["user"];
            // Each missing user field falls back to "0" or "" before parsing, so an absent field
            // yields 0 instead of an exception. isTask and isAward further down have no such guard
            // and must be present.
            Player.Instance.Id = int.Parse(user["id"] == null ? "0" : user["id"].ToString());
            Player.Instance.NickName = user["userName"] == null ? "" : user["userName"].ToString();
            Player.Instance.Gold = int.Parse(user["goldAmount"] == null ? "0" : user["goldAmount"].ToString());
            Player.Instance.Cash = int.Parse(user["cashAmount"] == null ? "0" : user["cashAmount"].ToString());
            Player.Instance.Power = int.Parse(user["lifeAmount"] == null ? "0" : user["lifeAmount"].ToString());
            Player.Instance.PowerRestoreTime = int.Parse(user["lifeRestoreTime"] == null ? "0" : user["lifeRestoreTime"].ToString());
            // The fixed default only matters when signTime is missing: it is not today's date, so
            // CanSign comes out true.
            string signTime = "2012-02-02";
            if (user["signTime"] != null)
                signTime = DateTime.Parse(user["signTime"].ToString()).ToString("yyyy-MM-dd");
            string now = DateTime.Now.ToString("yyyy-MM-dd");
            // Compares calendar days as strings, so a signTime at any hour of today's local date
            // sets CanSign to false, and one from yesterday sets it to true.
            Player.Instance.CanSign = signTime != now;
            Player.Instance.AwardTask = bool.Parse(result["isTask"].ToString());
            Player.Instance.ShuiGuojiAward = bool.Parse(result["isAward"].ToString());
            // Refreshes the online-award fields without callbacks before the caller's success
            // runs. Its reply arrives later, so those fields may still hold old values when
            // success is called.
            GetOnlineAward(null, null);
            if (success != null)
                success();
        }, delegate { if (fail != null) fail(); }, showErrMsg);
    }

    public static void OnlineAward(bool whetherVideo, Action success, Action fail, bool showErrMsg = true)
    {
        RequestOnlineAward(false, whetherVideo, success, fail, showErrMsg);
    }

    public static void GetOnlineAward(Action success, Action fail, bool showErrMsg = true)
    {
        RequestOnlineAward(true, false, success, fail, showErrMsg);
    }

    /// <summary>
    /// Shared body for pulling (isGet true) and claiming (isGet false) the online award. The server
    /// uses 1 for yes and 2 for no. For example, GetOnlineAward sends pullOrReceiveMark 1 and
    /// whetherVideo 2, while OnlineAward(true, ...) sends 2 and 1. The unset taskId and receive
    /// fields serialize as 0.
    /// </summary>
    static void RequestOnlineAward(bool isGet, bool video, Action success, Action fail, bool showErrMsg = true)
    {
        TaskRequest data = new TaskRequest()
        {
            whetherVideo = video ? 1 : 2,
            pullOrReceiveMark = isGet ? 1 : 2
        };
        Post(NetConfig.OnlineAward, JsonMapper.ToJson(data), delegate (JsonData result)
        {
            // The reply values replace the player's gold, cash and power totals; they are not
            // added to them.
            Player.Instance.Gold = int.Parse(result["receiveGoldNum"].ToString());
            Player.Instance.Cash = int.Parse(result["receiveCashNum"].ToString());
            Player.Instance.Power = int.Parse(result["receiveLifeNum"].ToString());
            JsonData task = result["userTasks"];
            Player.Instance.OnlineTime = long.Parse(task["taskTime"].ToString());
            Player.Instance.OnlineAwardNum = int.Parse(task["awardNum"].ToString());
            Player.Instance.OnlineAwardType = int.Parse(task["awardType"].ToString());
            Player.Instance.OnlineVideoGain = int.Parse(task["videoGain"].ToString());
            if (success != null) success();
        }, delegate { if (fail != null) fail(); }, showErrMsg);
    }

    /// <summary>
    /// Uses showErrMsg false, so a server error code reaches fail with the full response and no tip
    /// is shown. The reply's ids array is turned into a list of ints for success.
    /// </summary>
    public static void GetMusic(Action<List<int>> success, Action<JsonData> fail)
    {
        Post(NetConfig.GetMusic, null, delegate (JsonData result)
        {
            Player.Instance.Power = int.Parse(result["lifeAmount"].ToString());
            Player.Instance.TotalWinNum = int.Parse(result["totalWinNum"].ToString());
            JsonData ids = result["ids"];
            List<int> list = new List<int>();
            foreach (var id in ids)
                list.Add(int.Parse(id.ToString()));
            if (success != null)
                success(list);
        }, delegate (JsonData data) { if (fail != null) fail(data); }, true, false);
    }

    public static void ReceivePower(Action success = null, Action fail = null)
    {
        Post(NetConfig.ReceivePower, null, delegate (JsonData data)
        {
            // The data element itself is the new power value, not an object with fields.
            Player.Instance.Power = int.Parse(data.ToString());
            if (success != null)
                success();
        }, delegate { if (fail != null) fail(); });
    }

    public static void ReportGame(GameReportRequest report, Action success, Action fail)
    {
        Post(NetConfig.ReportGame, JsonMapper.ToJson(report), delegate (JsonData data)
        {
            // The data element is the player's new gold total after the game report.
            Player.Instance.Gold = int.Parse(data.ToString());
            if (success != null)
                success();
        }, delegate { if (fail != null) fail(); });
    }

    /// <summary>
    /// Sends a GameReportRequest with only rewardCashNum set. The step logs show how far the
    /// parsing of cashNum, goldNum and lifeNum got if one of the int.Parse calls throws.
    /// </summary>
    public static void HongBao(int cash, Action success, Action fail)
    {
        GameReportRequest report = new GameReportRequest();
        report.rewardCashNum = cash;
        Debug.Log("Request => HongBao => " + cash);
        Post(NetConfig.HongBao, JsonMapper.ToJson(report), delegate (JsonData data)
        {
            Debug.Log("Request => HongBao => step1");
            Player.Instance.Cash = int.Parse(data["cashNum"].ToString());
            Debug.Log("Request => HongBao => step2");
            Player.Instance.Gold = int.Parse(data["goldNum"].ToString());
            Debug.Log("Request => HongBao => step3");
            Player.Instance.Power = int.Parse(data["lifeNum"].ToString());
            Debug.Log("Request => HongBao => Success");
            if (success != null)
                success();
        }, delegate { if (fail != null) fail(); });
    }

    /// <summary>
    /// Builds a fresh Shop from the reply and replaces Player.Instance.Shop only after every item
    /// has parsed, so a parse failure leaves the old shop in place.
    /// </summary>
    public static void ShopList(Action success, Action fail)
    {
        Post(NetConfig.ShopList, null, delegate (JsonData result)
        {
            Player.Instance.Gold = int.Parse(result["goldAmount"].ToString());
            Player.Instance.Cash = int.Parse(result["cashAmount"].ToString());
            Shop shop = new Shop();
            shop.RefreshNum = int.Parse(result["refreshNum"].ToString());
            shop.Time = long.Parse(result["nextRefreshTime"].ToString());

            JsonData merchandiseList = result["merchandiseList"];
            foreach (JsonData merchandise in merchandiseList)
            {
                ShopItem item = new ShopItem();
                item.Id = int.Parse(merchandise["id"].ToString());
                item.Name = merchandise["merchandiseName"].ToString();
                item.Icon = merchandise["merchandiseImage"].ToString();
                item.AwardType = int.Parse(merchandise["merchandiseType"].ToString());
                item.AwardNum = int.Parse(merchandise["merchandiseNum"].ToString());
                item.BuyType = int.Parse(merchandise["consumeMoneyType"].ToString());
                item.BuyNum = int.Parse(merchandise["consumeMoneyNum"].ToString());
                // isBuy is sent as a number; only 1 counts as bought.
                item.IsBuy = int.Parse(merchandise["isBuy"].ToString()) == 1;
                shop.Items.Add(item);
            }
            Player.Instance.Shop = shop;
            if (success != null)
                success();

        }, delegate { if (fail != null) fail(); });
    }

    public static void ShopBuy(int id, Action success, Action fail)
    {
        ShopRequest data = new ShopRequest()
        {
            merchandiseId = id,
        };
        Post(NetConfig.ShopBuy, JsonMapper.ToJson(data), delegate (JsonData result)
        {
            if (success != null)
                success();
        }, delegate { if (fail != null) fail(); });
    }

    /// <summary>
    /// Same 1/2 convention as the other video flags: video true sends 1, false sends 2.
    /// </summary>
    public static void RefreshShop(bool video, Action success, Action fail)
    {
        RefreshShop data = new RefreshShop()
        {
            whetherVideo = !video ? 2 : 1,
        };
        Post(NetConfig.ShopRefresh, JsonMapper.ToJson(data), delegate (JsonData result)
        {
            if (success != null)
                success();
        }, delegate { if (fail != null) fail(); });
    }

    /// <summary>
    /// Rebuilds Player.Instance.TaskList from the reply array and also hands the raw reply to
    /// success.
    /// </summary>
    public static void TaskList(Action<JsonData> success, Action<JsonData> fail = null)
    {
        Post(NetConfig.TaskList, null, delegate (JsonData result)
        {
            List<Task> list = new List<Task>();
            for (int i = 0; i < result.Count; i++)
            {
                JsonData data = result[i];
                // Entries without awardType are skipped entirely, so they never reach TaskList.
                if (data["awardType"] == null)
                    continue;
                Task task = new Task();
                task.rewardNum = int.Parse(data["awardNum"].ToString());
                task.rewardType = int.Parse(data["awardType"].ToString());
                task.taskNum = int.Parse(data["currentSchedule"].ToString());
                task.id = int.Parse(data["id"].ToString());
                task.targetNum = int.Parse(data["targetNum"].ToString());
                task.taskFrontID = int.Parse(data["taskFrontId"].ToString());
                task.taskDescribe = data["taskName"].ToString();
                task.taskState = int.Parse(data["taskStatus"].ToString());
                task.taskTime = int.Parse(data["taskTime"].ToString());
                task.taskType = int.Parse(data["taskType"].ToString());
                task.videoGain = int.Parse(data["videoGain"].ToString());
                // taskTimeLimit is optional and becomes 0 when absent. Every other field is
                // required.
                task.taskTimeLimit = data["taskTimeLimit"] == null ? 0 : long.Parse(data["taskTimeLimit"].ToString());
                list.Add(task);
            }
            Player.Instance.TaskList = list;
            // AwardTask is true when at least one kept task is in the TOGET state, so the flag set
            // by InitData is overwritten here.
            Player.Instance.AwardTask = list.Find(t => t.taskState == (int)DailyTaskView.TaskState.TOGET) != null;
            if (success != null) success(result);
        }, delegate (JsonData data) { if (fail != null) fail(data); });
    }

    public static void TaskAward(int taskId, bool whetherVideo, Action<JsonData> success, Action<JsonData> fail)
    {
        TaskRequest data = new TaskRequest()
        {
            taskId = taskId,
            whetherVideo = whetherVideo ? 1 : 2,
        };
        Post(NetConfig.TaskAward, JsonMapper.ToJson(data), delegate (JsonData result)
        {
            Player.Instance.Cash = int.Parse(result["receiveCashNum"].ToString());
            Player.Instance.Gold = int.Parse(result["receiveGoldNum"].ToString());
            Player.Instance.Power = int.Parse(result["receiveLifeNum"].ToString());
            if (success != null) success(result);
        }, delegate (JsonData data) { if (fail != null) fail(data); });
    }

    /// <summary>
    /// Hands success the reply re-serialized as a JSON string, not the parsed JsonData.
    /// </summary>
    public static void SignInfo(Action<string> success, Action fail)
    {
        Get(NetConfig.SignInfo, delegate (JsonData result)
         {
             if (success != null) success(JsonMapper.ToJson(result));
         }, delegate (JsonData res) { if (fail != null) fail(); });
    }

    public static void SignDo(int signId, int playVideo, Action success, Action fail)
    {
        SignRequest data = new SignRequest()
        {
            signId = signId,
            playVideo = playVideo,
        };
        Post(NetConfig.SignDo, JsonMapper.ToJson(data), delegate (JsonData result)
        {
            Player.Instance.Cash = int.Parse(result["cashNum"].ToString());
            Player.Instance.Gold = int.Parse(result["goldNum"].ToString());
            Player.Instance.Power = int.Parse(result["lifeNum"].ToString());
            if (success != null)
                success();
        }, delegate (JsonData result) { if (fail != null) fail(); });
    }


    /// <summary>
    /// Both callbacks receive JSON strings. On an HTTP error fail receives the serialization of
    /// null.
    /// </summary>
    public static void TurntableList(Action<string> success, Action<string> fail)
    {
        Post(NetConfig.TurntableList, null, delegate (JsonData result)
         {
             var str = JsonMapper.ToJson(result);
             if (success != null) success(str);
         }, delegate (JsonData result) { if (fail != null) fail(JsonMapper.ToJson(result)); });
    }

    /// <summary>
    /// The request always carries the single subject id added below. useId is left at 0.
    /// </summary>
    public static void TurntableLottery(long merchandiseId, Action<string> success, Action<string> fail)
    {
        var turnTableRequest = new TurnTableRequest();
        turnTableRequest.merchandiseId = merchandiseId;
        turnTableRequest.subjectIds.Add(7);
        Post(NetConfig.TurntableLottery, JsonMapper.ToJson(turnTableRequest), delegate (JsonData result)
        {
            Debug.Log(string.Format("Gold{0},Cash{1},Power{2}", int.Parse(result["goldNum"].ToString()), int.Parse(result["cashNum"].ToString()), int.Parse(result["lifeNum"].ToString())));
            Player.Instance.Gold = int.Parse(result["goldNum"].ToString());
            Player.Instance.Cash = int.Parse(result["cashNum"].ToString());
            Player.Instance.Power = int.Parse(result["lifeNum"].ToString());
            var str = JsonMapper.ToJson(result);
            if (success != null) success(str);
        }, delegate (JsonData result) { if (fail != null) fail(JsonMapper.ToJson(result)); });
    }

    /// <summary>
    /// Builds a new MusicRecord with one RecordItem per row. Missing ids and counts default to 0,
    /// but questionBankTypeId is required and is cast straight to MusicType.
    /// </summary>
    public static void RequestMusicRecord(Action success, Action fail)
    {
        Debug.Log("RequestMusicRecord");
        Post(NetConfig.MusicRecord, null, delegate(JsonData result)
        {
            MusicRecord record = new MusicRecord();
            foreach (JsonData row in result)
            {
                int id = row["id"] == null ? 0 : int.Parse(row["id"].ToString());
                int userId = row["userId"] == null ? 0 : int.Parse(row["userId"].ToString());
                int errorNum = row["errorNum"] == null ? 0 : int.Parse(row["errorNum"].ToString());
                int successNum = row["successNum"] == null ? 0 : int.Parse(row["successNum"].ToString());
                int type = int.Parse(row["questionBankTypeId"].ToString());
                RecordItem item = new RecordItem() { Id = id, userId = userId, ErrorNum = errorNum, 
                    SuccessNum = successNum, QuestionBankTypeId = (MusicType)type };
                record.Records.Add(item);
            }
            Player.Instance.MusicRecord = record;
            if (success != null) success();
        }, delegate { if (fail != null) fail(); });
    }

    /// <summary>
    /// Collects the withdrawal options from "plays", the merchant id, play token and total from the
    /// top level, and a blocking-condition message from "current".
    /// </summary>
    public static void RequestWithdrawInfos(Action<WithdrawData> success, Action fail)
    {
        Post(NetConfig.PayMentInfo, null, delegate(JsonData result)
        {
            // 提取提现的金额信息
            JsonData plays = result["plays"];
            List<WithdrawInfo> infos = new List<WithdrawInfo>();
            foreach (JsonData play in plays)
            {
                int id = play["id"] == null ? 0 : int.Parse(play["id"].ToString());
                int merchId = play["merchId"] == null ? 0 : int.Parse(play["merchId"].ToString());
                int cash = int.Parse(play["cash"].ToString());
                int money = int.Parse(play["money"].ToString());
                int verity = int.Parse(play["verity"].ToString());
                var info = new WithdrawInfo() { Id = id, MerchId = merchId, Cash = cash, Money = money, Verity = verity };
                infos.Add(info);
            }
            JsonData current = result["current"];
            WithdrawData withdraw = new WithdrawData()
            {
                MerchId = result["merchId"] == null ? 0 : int.Parse(result["merchId"].ToString()),
                PlayToken = result["playToken"] == null ? "" : result["playToken"].ToString(),
                WithdrawSum = result["sum"] == null ? 0 : float.Parse(result["sum"].ToString()),
                WithdrawInfos = infos
            };
            // Only the first condition whose status is 0 sets Condition; the null check skips
            // later ones. Condition stays null when every status is non-zero or missing.
            foreach (JsonData condition in current)
            {
                JsonData status = condition["status"];
                if (withdraw.Condition == null && status != null && int.Parse(status.ToString()) == 0)
                    withdraw.Condition = "请先完成 " + condition["taskName"].ToString() + " !";
            }
            if(success != null)
                success(withdraw);
        }, delegate { if(fail != null) fail(); });
    }

    /// <summary>
    /// The play token is posted as the raw body with a JSON content type, not wrapped in an object.
    /// </summary>
    public static void RequestWithdrawMoney(string playtoken, Action success, Action<string> fail)
    {
        Post(NetConfig.WithdrawMoney, playtoken, delegate(JsonData result)
        {
            Player.Instance.Cash = result["cashAmount"] == null ? 0 : int.Parse(result["cashAmount"].ToString());
            if (success != null) success();
        }, delegate(JsonData result)
        {
            // result is null after an HTTP error, so the null check keeps the built-in message for
            // that case.
            string msg = result == null || result["message"] == null ? "提现错误！" : result["message"].ToString();
            if (fail != null) fail(msg);
        });
    }

    /// <summary>
    /// Turns one withdrawal record into a WithdrawStatus and returns null for null input. Missing
    /// id, merchId and userId become -1, missing time and order strings stay null, and money and
    /// status are required.
    /// </summary>
    static WithdrawStatus ConvertToWithdrawStatus(JsonData data)
    {
        if (data == null)
            return null;
        long id = data["id"] == null ? -1 : long.Parse(data["id"].ToString());
        long merchId = data["merchId"] == null ? -1 : long.Parse(data["merchId"].ToString());
        long userId = data["userId"] == null ? -1 : long.Parse(data["userId"].ToString());
        string wxOrderId = data["wxOrderId"]?.ToString();
        string playTime = data["playTime"]?.ToString();
        string procTime = data["procTime"]?.ToString();
        string finalTime = data["finalTime"]?.ToString();
        float money = float.Parse(data["money"].ToString());
        int status = int.Parse(data["status"].ToString());
        return new WithdrawStatus()
        {
            Id = id,
            MerchId = merchId,
            UserId = userId,
            WxOrderId = wxOrderId,
            Money = money,
            PlayTime = playTime,
            ProcTime = procTime,
            FinalTime = finalTime,
            State = status,
        };
    }

    public static void RequestWithdrawState(int merchId, Action<WithdrawStatus> success, Action fail)
    {
        Debug.Log(string.Format("RequsetWithdrawState merchId:{0}", merchId));
        // The merchant id is posted as the whole body, as a bare number string.
        Post(NetConfig.WithdrawState, merchId.ToString(), delegate(JsonData result)
        {
            WithdrawStatus status = ConvertToWithdrawStatus(result);
            if(success != null)
                success(status);
        }, delegate(JsonData result)
        {
            if(fail != null)
                fail();
        });
    }

    /// <summary>
    /// Converts each history record; null entries are dropped before the array is passed to
    /// success.
    /// </summary>
    public static void RequestWithdrawHistory(Action<WithdrawStatus[]> success, Action fail)
    {
        Get(NetConfig.WithdrawHistory, delegate(JsonData result)
        {
            var list = new List<WithdrawStatus>();
            foreach (JsonData data in result)
            {
                var status = ConvertToWithdrawStatus(data);
                if(status != null)
                    list.Add(status);
            }
            if (success != null)
                success(list.ToArray());
        }, delegate(JsonData result)
        {
            if (fail != null)
                fail();
        });
    }

    /// <summary>
    /// Fire-and-forget: success does nothing and fail is null, so errors only show through _Send's
    /// tip. userPhone is always sent empty.
    /// </summary>
    public static void UpdateUser(string userDeviceId, string userWxId, string userName)
    {
        WXUserRequestData data = new WXUserRequestData()
        {
            userDeviceId = userDeviceId,
            userWxId = userWxId,
            userName = userName,
            userPhone = "",
        };
        Post(NetConfig.UpdateWXInfo, JsonMapper.ToJson(data), delegate(JsonData result)
        {

        }, null);
    }

    /// <summary>
    /// Reports one view of the given video type; the type is sent as its int value.
    /// </summary>
    public static void VideoReport(VideoType type)
    {
        var data = new VideoReport() { number = 1, type = (int)type };
        Post(NetConfig.VideoReport, JsonMapper.ToJson(data), null, null);
    }

    /// <summary>
    /// Values start at 1 and go up by one, so ShopRefresh is 17. Reordering members would change
    /// what the server receives.
    /// </summary>
    public enum VideoType
    {
        GameWin = 1,          //游戏胜利视频
        GameFailResurgence,     //游戏失败视频 （复活）
        GameFailBuchang,        //游戏失败视频（补偿）
        HongBao,    //红包视频
        DropAnswer, //排除视频
        ChangeMusic, //转换视频 答题
        RecoverPower, //体力恢复,
        SignDouble, //签到双倍
        SignCash, //签到提现
        OnlineDouble, //在线奖励翻倍
        OnlineCash, //在线奖励收现
        TaskDouble, //任务奖励翻倍
        TaskCash, //任务奖励提现
        TurnTableDouble, //转盘翻倍
        TurnTableCash, //转盘提现
        TurnTableDebris, //转盘碎片
        ShopRefresh, //商店刷新
    }

    /// <summary>
    /// Passes the raw data element or the raw failed response straight to the callbacks.
    /// </summary>
    public static void UserChips(Action<JsonData> success, Action<JsonData> fail)
    {
        Post(NetConfig.UserChips, null, delegate(JsonData data)
        {
            if (success != null) success(data);
        }, delegate(JsonData data)
        {
            if (fail != null) fail(data);
        });
    }

    #region 私有操作

    /// <summary>
    /// GETs never send a body. When queued, the item's data is an empty string.
    /// </summary>
    static void Get(string url, Action<JsonData> success, Action<JsonData> fail, bool hasToken = true, bool showErrMsg = true)
    {
        // Requests that need a token are parked on _items while Token is empty. Wait sends them
        // later with default flags, so a queued showErrMsg value is lost.
        if (hasToken && string.IsNullOrEmpty(Token))
        {
            _items.Push(new RequestItem(url, "GET", "", success, fail));
            return;
        }
        // Only relative paths get NetConfig.ServerURL prepended. Requeued items carry the full
        // uwr.url, so they are not prefixed a second time.
        if (url.IndexOf("https://", StringComparison.Ordinal) < 0 && url.IndexOf("http://", StringComparison.Ordinal) < 0)
        {
            url = NetConfig.ServerURL + url;
        }
        UnityWebRequest uwr = UnityWebRequest.Get(url);
        uwr.timeout = 30;
        uwr.SetRequestHeader("Authorization", Token);
        MonoSingleton<CoroutineInstance>.Instance.DoCoroutine(_Send(uwr, success, fail, showErrMsg));
    }

    /// <summary>
    /// Same queue and URL rules as Get. The body is sent as UTF-8 and labeled application/json.
    /// </summary>
    static void Post(string url, string body, Action<JsonData> success, Action<JsonData> fail, bool hasToken = true, bool showErrMsg = true)
    {
        if (hasToken && string.IsNullOrEmpty(Token))
        {
            _items.Push(new RequestItem(url, "POST", body, success, fail));
            return;
        }
        if (url.IndexOf("https://", StringComparison.Ordinal) < 0 && url.IndexOf("http://", StringComparison.Ordinal) < 0)
        {
            url = NetConfig.ServerURL + url;
        }
        UnityWebRequest uwr = new UnityWebRequest(url, "POST");
        uwr.timeout = 30;
        // A null or empty body attaches no upload handler. Both branches need a download handler
        // because _Send reads downloadHandler.text.
        if (!string.IsNullOrEmpty(body))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(body);
            uwr.uploadHandler = new UploadHandlerRaw(bodyRaw);
            uwr.downloadHandler = new DownloadHandlerBuffer();
        }
        else
        {
            uwr.downloadHandler = new DownloadHandlerBuffer();
        }
        uwr.SetRequestHeader("Content-Type", "application/json");
        // Only added when a token exists, so the login, sent with hasToken false, goes out without
        // an Authorization header.
        if (!string.IsNullOrEmpty(Token))
        {
            uwr.SetRequestHeader("Authorization", Token);
        }
        MonoSingleton<CoroutineInstance>.Instance.DoCoroutine(_Send(uwr, success, fail, showErrMsg));
    }

    /// <summary>
    /// Runs forever once started, resending at most one queued request per frame. It resends
    /// nothing while Token is empty, so items wait through a 401 refresh.
    /// </summary>
    static IEnumerator Wait()
    {
        while (true)
        {
            if (_items.Count > 0 && !string.IsNullOrEmpty(Token))
            {
                var item = _items.Pop();
                // Items whose method is anything other than "GET" are resent as POSTs.
                if (item.method == "GET")
                {
                    Get(item.url, item.success, item.fail);
                }
                else
                {
                    Post(item.url, item.data, item.success, item.fail);
                }
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Asks the server for a new token. It is called from _Send while Token is still set, so this
    /// Post is sent and not queued.
    /// </summary>
    static void ReferToken()
    {
        Post(NetConfig.ReferToken, null, delegate (JsonData result)
        {
            // result is already the reply's data element, so this reads its nested "data" field.
            Token = result["data"].ToString();
        }, delegate (JsonData result)
        {
            // The requests waiting for the new token are told that it failed.
            while (_items.Count > 0)
                _items.Pop().fail?.Invoke(result);
        });
    }
    #endregion

    static IEnumerator _Send(UnityWebRequest uwr, Action<JsonData> success, Action<JsonData> fail, bool showErrMsg)
    {
        // A request sent without a token (the login) is sent again without one after a network error.
        bool hadToken = !string.IsNullOrEmpty(Token);
        // WaitView.Hide is called on every exit path below. The one exception is an exception
        // thrown while parsing the response, which escapes before Hide runs.
        WaitView.Show();
        yield return uwr.SendWebRequest();
        // Everything needed later is copied out before Dispose, because the request object must
        // not be used after that.
        var url = uwr.url;
        var method = uwr.method;
        byte[] data = null;
        // A POST with a body keeps its bytes here, so a retry can rebuild the same body.
        if (uwr.uploadHandler != null)
            data = uwr.uploadHandler.data;
        var responseText = uwr.downloadHandler.text;
        var isNetworkError = uwr.isNetworkError;
        var isHttpError = uwr.isHttpError;
        uwr.Dispose();
        
        if (isNetworkError)
        {
            WaitView.Hide();
            // Nothing is resent unless the user confirms. Cancelling leaves both callbacks
            // uncalled.
            ConfirmView.ShowMsg("网络开了一个小差,是否重试?", delegate
            {
                // A request that had a token goes back on the queue for Wait to resend with
                // whatever Token is current. One without a token is posted again directly with
                // hasToken false.
                if (hadToken)
                    _items.Push(new RequestItem(url, method, data, success, fail));
                else
                    Post(url, new RequestItem(url, method, data, success, fail).data, success, fail, false, showErrMsg);
            }, null);
            yield break;
        }
        if (isHttpError)
        {
            WaitView.Hide();
            // HTTP errors reach fail with null and show no tip, whatever showErrMsg is.
            fail?.Invoke(null);
            yield break;
        }

        Debug.Log(url + "=> data =>" + responseText);

        JsonData response = JsonMapper.ToObject(responseText);
        WaitView.Hide();
        // A reply without a "code" field, or one that is not JSON, throws here instead of reaching
        // fail.
        int code = int.Parse(response["code"].ToString());
        if (code == 401)
        {
            // The order matters: ReferToken posts while Token is still valid, then the failed
            // request is queued, then Token is nulled. Nulling Token keeps Wait and new calls
            // holding requests until the refresh sets a new token.
            ReferToken();
            _items.Push(new RequestItem(url, method, data, success, fail));
            Token = null;
            yield break;
        }
        if (code == 601)
        {
            // Neither callback runs for 601. The only follow-up is ReqLogin on the WXAPI singleton
            // if the user confirms.
            ConfirmView.ShowMsg("提现需要微信授权,点击确定授权", delegate
            {
                MonoSingleton<WXAPI>.Instance.ReqLogin();
            }, null);
            yield break;
        }
        // Any code other than 1, 401 or 601 is a failure: the server's message is shown when
        // showErrMsg is set, and fail gets the whole response.
        if (code != 1)
        {
            if(showErrMsg)
                Tips.ShowMsg(response["message"].ToString());
            fail?.Invoke(response);
            yield break;
        }
        // success gets only the data element, so callers never see code or message.
        success?.Invoke(response["data"]);
    }
}

/// <summary>
/// A request held for later sending: the target URL, the method string and the body as text.
/// </summary>
class RequestItem
{
    public string url;
    public string method;
    public string data;
    public Action<JsonData> success;
    public Action<JsonData> fail;

    /// <summary>
    /// Used by _Send with the bytes from the upload handler. A null or empty array leaves data
    /// null, so the resent POST has no body.
    /// </summary>
    public RequestItem(string url, string method, byte[] data, Action<JsonData> success,
        Action<JsonData> fail)
    {
        this.url = url;
        this.method = method;
        if (data != null && data.Length > 0)
        {
            this.data = Encoding.UTF8.GetString(data);
        }
        this.success = success;
        this.fail = fail;
    }

    /// <summary>
    /// Used by Get and Post, which pass the body string directly. Get passes an empty string.
    /// </summary>
    public RequestItem(string url, string method, string data, Action<JsonData> success,
        Action<JsonData> fail)
    {
        this.url = url;
        this.method = method;
        this.data = data;
        this.success = success;
        this.fail = fail;
    }
}

/// <summary>
/// Body for the shop refresh; whetherVideo is 1 when a video was watched and 2 otherwise.
/// </summary>
class RefreshShop
{
    public int whetherVideo;
}

class ShopRequest
{
    public int merchandiseId;
}

public class SignRequest
{
    public int signId;
    public int playVideo;
}

/// <summary>
/// Shared body for the task-award and online-award calls; each fills only the fields it needs and
/// the rest serialize as 0.
/// </summary>
public class TaskRequest
{
    public int taskId;
    public int whetherVideo;
    public int pullOrReceiveMark;
    public int receiveCashNum;
    public int receiveGoldNum;
    public int receiveLifeNum;
}

/// <summary>
/// Body for a turntable draw. subjectIds starts as an empty list so TurntableLottery can add to it
/// directly.
/// </summary>
class TurnTableRequest
{
    public long merchandiseId;
    public int useId;
    public List<int> subjectIds = new List<int>();
}
