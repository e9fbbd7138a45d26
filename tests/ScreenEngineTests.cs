using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using com.callalio.unityproject;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// In-process, where the Player cannot go: H7's round rules and result screens (the 3D scene is missing, so the round is
// followed from GameState1.InitScene), H5's video not watched to the end, H11's prize preview (the wheel's slots are prefab
// content), H15's spinner and music. The hot-fix part runs on the packed bundles; its requests go through a Relay to a
// server stand-in process.
[Collection("engine")]
public class ScreenEngineTests
{
    static void Until(Func<bool> done, string what)
    {
        for (int i = 0; !done(); i++)
        {
            Assert.True(i < 1500, "timed out: " + what);
            FrameDriver.Step(0.05f);
            Thread.Sleep(2);
        }
    }

    // The active object at a path under the Canvas, found without materialising anything.
    static GameObject Ui(string path)
    {
        Transform t = GameObject.Find("Canvas").transform;
        foreach (string name in path.Split('/'))
        {
            t = t.Cast<Transform>().FirstOrDefault(c => c.name == name && c.gameObject.activeSelf);
            if (t == null)
                return null;
        }
        return t.gameObject;
    }

    static void Click(string path) => Ui(path).GetComponent<Button>().onClick.Invoke();

    // GameMgr keeps its behaviour (the timers' clock) across FrameDriver.Init; another engine test may have made it.
    static void ForgetGameMgr() => typeof(GameMgr).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

    static int[] Ints(JsonNode a) => a.AsArray().Select(x => (int)x).ToArray();

    // The daily task list's rows, active or not.
    static List<Transform> Rows() => Ui("UILayer/dailytaskview(Clone)/ListPanel/DailyTaskList/Viewport/Content").transform
        .Cast<Transform>().Where(t => t.name.EndsWith("(Clone)")).ToList();

    [Fact]
    public void H7_RoundRulesAndResultScreens_H5_UnfinishedVideo_H11_PrizePreview_H15_SpinnerAndMusic()
    {
        using var server = GameProcess.Server(GameProcess.Packed);
        using var relay = new Relay(server.Url);
        string root = GameProcess.NewTemp("screens"), resources = Path.Combine(GameProcess.Packed, "player", "Resources");
        FrameDriver.Init(root);
        ForgetGameMgr();
        ZipFile.ExtractToDirectory(Path.Combine(GameProcess.Packed, "player", "StreamingAssets", "Android.zip"), ResPathTool.Instance.LocalFilePath());
        foreach (string f in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
        {
            string dest = Path.Combine(root, "Resources", Path.GetRelativePath(resources, f));
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.Copy(f, dest);
        }
        // Four rounds won already: this round's win is the fifth.
        var account = new Account(server.Url, SystemInfo.deviceUniqueIdentifier);
        for (int i = 0; i < 4; i++)
            account.Round(true, 10);
        string redirect = Environment.GetEnvironmentVariable("UNITY_NET_REDIRECT");
        Environment.SetEnvironmentVariable("UNITY_NET_REDIRECT", relay.Url);
        try
        {
            GameConfig.Instance.Load();
            GameMgr.Instance.Login(null);
            Until(() => GameView.Instance != null, "the main screen");
            // H4: the sign-in badge shows while today's sign-in is still open.
            Assert.NotNull(Ui("BaseLayer/gameview(Clone)/buttonParent/signBtn/has"));

            // H15: the main screen plays the background music; the spinner shows while a request is out.
            AudioSource bgm = GameObject.Find("SoundMgr").GetComponents<AudioSource>()[0];
            Assert.True(bgm.isPlaying && bgm.clip.name.Contains("bgm"));
            Request.SignInfo(null, null);
            Assert.NotNull(Ui("TopLayer/waitview(Clone)"));
            Until(() => Ui("TopLayer/waitview(Clone)") == null, "the spinner hides");

            // H5: a video closed before its end gives no power and says so.
            Click("BaseLayer/gameview(Clone)/power/addBtn");
            Click("UILayer/confirmview(Clone)/btn1");
            FieldInfo loaded = typeof(PangolinManager).GetField("rewardAd", BindingFlags.NonPublic | BindingFlags.Instance);
            var video = (AndroidJavaProxy)loaded.GetValue(PangolinManager.getInstance());
            loaded.SetValue(PangolinManager.getInstance(), null);
            Until(() => Ui("TopLayer/waitview(Clone)") == null, "the video shows");
            video.Invoke("onSkipping", new object[0]);
            Until(() => Ui("TopLayer").transform.Cast<Transform>().Any(t => t.name == "tips(Clone)" && t.gameObject.activeSelf && t.Find("text").GetComponent<Text>().text == "必须完整看完视频哦"), "the tip");

            // H6/H7 followed: the round spends the power and shows GameInView, then stops where the 3D scene is missing.
            Game.Enter(false);
            Until(() => GameInView.Instance != null, "the round");
            Assert.Equal(0, account.Life);
            // The end animation runs to its end also when no player on the stage is the player's own.
            bool ended = false;
            var stage = Enumerable.Range(1, 3).Select(i => new GameObject("stage_xuanZhong_" + i).transform).ToList();
            new GameAnim1(new List<PlayerMono>(), new List<string> { "a", "b", "c" }, stage).EndAnim(0, () => ended = true);
            Until(() => ended, "the end animation");
            // The rules the result screens apply: the result's gold, the level, and compensation's gold at level one.
            Game.GameResult(1, true, 40);
            Game.GameLevel(2);
            Assert.Equal(40, Game.RewardGoldNum());
            Game.RewardGoldNum(30);
            // The win screen's video doubles and reports the round; the fifth win opens the red packet, whose video adds cash.
            // With no online reward left, the win screen's buttons that come next leave the online button out.
            Player.Instance.OnlineTime = -1;
            ViewMgr.Instance.OpenView<GameWin1>(30);
            Click("UILayer/gamewin1(Clone)/btn2");
            Until(() => Ui("UILayer/hongbaoview(Clone)/btn1") != null, "the red packet");
            Assert.True(Ui("UILayer/gamewin1(Clone)/cash") != null && Ui("UILayer/gamewin1(Clone)/onlineBtn") == null);
            Click("UILayer/hongbaoview(Clone)/btn1");
            Until(() => GameView.Instance != null && relay.Posted.Any(p => p.Path == "/red/game/update/user/cash"), "back home");
            var (_, body) = Assert.Single(relay.Posted, p => p.Path == "/red/game/result/report");
            JsonNode report = JsonNode.Parse(body);
            Assert.Equal((1, 30, 1, 1), ((int)report["gameResult"], (int)report["rewardGoldNum"], (int)report["gameLevel"], (int)report["videoLookNum"]));
            Assert.Equal(new[] { 1 }, Ints(report["successIds"]));
            Assert.Equal(new[] { 2 }, Ints(report["specialAction"]));
            Assert.Equal(new[] { 1, 3, 6, 13 }, Ints(report["subjectIds"]));
            int cash = (int)JsonNode.Parse(relay.Posted.Single(p => p.Path == "/red/game/update/user/cash").Body)["rewardCashNum"];
            Assert.InRange(cash, GameConfig.Instance.gameWinDown, GameConfig.Instance.gameWinUp);
            Assert.Equal((70, cash), (account.Gold, account.Cash));

            // H8: a reloaded list with fewer tasks keeps no stale rows; a row that showed a claimed task shows an open one plainly.
            ViewMgr.Instance.OpenView<DailyTaskView>();
            Until(() => Ui("UILayer/dailytaskview(Clone)/ListPanel/DailyTaskList/Viewport/Content") != null && Rows().Count > 1, "the daily tasks");
            var tasksView = ((IDictionary)typeof(ViewMgr).GetField("_allUiViews", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ViewMgr.Instance)).Values.OfType<DailyTaskView>().Single();
            Task task = Player.Instance.TaskList.First(t => t.taskType == (int)DailyTaskView.TaskType.DAILYTASK);
            foreach (int state in new[] { (int)DailyTaskView.TaskState.GETED, (int)DailyTaskView.TaskState.TOCONTINUE })
            {
                task.taskState = state;
                Player.Instance.TaskList = new List<Task> { task };
                typeof(DailyTaskView).GetMethod("GetModel", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tasksView, null);
                typeof(DailyTaskView).GetMethod("RefreshTaskList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tasksView, null);
                FrameDriver.Step(0.05f);
                Transform row = Assert.Single(Rows());
                Assert.Equal(state == (int)DailyTaskView.TaskState.GETED, row.Find("GetedBtn").gameObject.activeSelf);
            }
            ViewMgr.Instance.CloseView<DailyTaskView>();

            // H11: a wheel slot's button previews its prize; confirming a preview draws nothing.
            var slot = new GameObject("slot");
            object item = Activator.CreateInstance(typeof(GameView).Assembly.GetType("TurnItem"), new object[] { slot });
            item.GetType().GetProperty("Data").SetValue(item, new RedLotteryAwardModel { awardChineseName = "体力", awardNum = 2, awardImage = "turntable_power" });
            slot.transform.Find("Item").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("体力 x 2", Ui("UILayer/turntableconfirmview(Clone)/GetDescribeText").GetComponent<Text>().text);
            Click("UILayer/turntableconfirmview(Clone)/ConfirmBtn");
            Assert.Null(Ui("UILayer/turntableconfirmview(Clone)"));
            Assert.DoesNotContain(relay.Posted, p => p.Path == "/red/turntable/lottery");
        }
        finally
        {
            ForgetGameMgr();
            Environment.SetEnvironmentVariable("UNITY_NET_REDIRECT", redirect);
        }
    }
}
