/*
 * Runs a two-stage music quiz round and records its outcome. The static Game class fetches the
 * question ids, builds a GameReportRequest, and creates GameState1 for the first stage, where the
 * player picks a lane by song title. Next starts GameState2 for the second stage, where the player
 * picks by singer, using the first stage's music list and players. Each stage loads its audio and
 * plays an intro animation, then lets the player jump between lanes until a countdown started by
 * the first click runs out. Each stage writes its result back through Game.GameResult. Report
 * sends the report and Clear or Done tear the round down.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UnityEngine;


/// <summary>
/// Static entry point for a round; every member works on the shared stage list and the single
/// pending report.
/// </summary>
public class Game
{
    /// <summary>
    /// Index into Games of the stage Restart re-enters: 0 for the first stage, set to 1 by Next.
    /// </summary>
    private static int _curGame;
    /// <summary>
    /// Stages of the current round, in creation order; Restart and Next read index 0 as GameState1.
    /// </summary>
    private static readonly List<IGame> Games = new List<IGame>();
    /// <summary>
    /// Report for the current round; it exists from a successful music fetch in Enter until Report
    /// sends it, and most methods do nothing without it.
    /// </summary>
    private static GameReportRequest _gameReport;

    // 游戏结果,游戏id,true是成功,false失败
    public static void GameResult(int musicId, bool win)
    {
        GameResult(musicId, win, -1);
    }

    /// <summary>
    /// A gold value below zero leaves rewardGoldNum unchanged, which is how the two-argument
    /// overload and the stage-two loss avoid touching it.
    /// </summary>
    public static void GameResult(int musicId, bool win, int gold)
    {
        if (_gameReport == null) return;

        if (win)
            _gameReport.successIds.Add(musicId);
        else
            _gameReport.errorIds.Add(musicId);
        if (gold >= 0)
            _gameReport.rewardGoldNum = gold;

        // A result is encoded as 1 for a win and 2 for a loss; a later call overwrites the earlier
        // one, while the id lists keep growing.
        _gameReport.gameResult = win ? 1 : 2;

        // The ids added here come from the win flag and gameLevel only; a win at level 2, set by
        // Next, adds one more id than a win at level 1.
        if (win)
        {
            _gameReport.subjectIds.Add(1);
            _gameReport.subjectIds.Add(3);
            if (_gameReport.gameLevel == 2)
                _gameReport.subjectIds.Add(4);
        }
        else
        {
            _gameReport.subjectIds.Add(8);
        }
    }

    /// <summary>
    /// Returns 0 when no report is pending, so callers cannot tell that case apart from a zero
    /// reward.
    /// </summary>
    public static int RewardGoldNum()
    {
        if (_gameReport == null) return 0;
        return _gameReport.rewardGoldNum;
    }

    /// <summary>
    /// Setting the reward also puts gameLevel back to 1.
    /// </summary>
    public static void RewardGoldNum(int gold)
    {
        if (_gameReport != null)
        {
            _gameReport.gameLevel = 1;
            _gameReport.rewardGoldNum = gold;
        }
    }

    public static void GameLevel(int level)
    {
        _gameReport.gameLevel = level;
    }

    /// <summary>
    /// Sends at most once per report, because the field is cleared after the request is made
    /// whether or not a report existed; success and fail go only to the request.
    /// </summary>
    public static void Report(Action success = null, Action fail = null)
    {
        if (_gameReport != null)
            Request.ReportGame(_gameReport, success, fail);
        _gameReport = null;
    }

    public static void AddSpecialAction(int action)
    {
        if (_gameReport != null)
            _gameReport.specialAction.Add(action);
    }

    /// <summary>
    /// Each call counts one more video view and adds two ids to subjectIds, so calling it twice
    /// adds four ids.
    /// </summary>
    public static void AddVideo()
    {
        if (_gameReport != null)
        {
            _gameReport.videoLookNum++;
            _gameReport.subjectIds.Add(6);
            _gameReport.subjectIds.Add(13);
        }
    }


    /// <summary>
    /// parameters[0], when present, must be a bool that turns on the door and camera intro; Enter()
    /// with no arguments skips it.
    /// </summary>
    public static void Enter(params object[] parameters)
    {
        var anim = parameters.Length != 0 && (bool)parameters[0];
        // 如果有动画,就播放门动画
        Request.GetMusic(delegate(List<int> data)
        {
            // The report is only created after the server returns the music ids, so reporting
            // calls made before that point are ignored.
            _gameReport = new GameReportRequest()
            {
                gameLevel = 1
            };
            if (anim)
            {
                // 播放门动画
                GameObject.Find("start_door").GetComponent<Animator>().SetInteger("open", 1);
                if (Camera.main != null)
                    Camera.main.GetComponent<Animator>().SetInteger("CameraState", 1);
            }

            EventMgr.Instance.Dispatch<GameStartEvent>(null);

            // Swaps GameView for GameInView and starts the first stage with restart false, the
            // fetched ids, and a camera intro only when the door intro did not play.
            Action startRound = delegate
            {
                ViewMgr.Instance.CloseView<GameView>(true);
                ViewMgr.Instance.OpenViewOnLayer<GameInView>(ViewLayer.Base);

                var gameState1 = new GameState1();
                Games.Add(gameState1);
                gameState1.Enter(false, data, !anim);
            };
            // With the door intro the first stage starts 3.5 seconds later, after the door and
            // camera animation; otherwise it starts at once.
            if (anim)
                Timer.Start(3.5f, startRound);
            else
                startRound();
        }, delegate(JsonData data)
        {
            // A failed fetch offers a rewarded ad; if it reports true, power is restored and Enter
            // retries with the same arguments, otherwise the round is closed through Done.
            ShareAdExt.LoadAutoShowRewardAd(delegate(bool b)
            {
                if (b)
                {
                    Request.VideoReport(Request.VideoType.RecoverPower);
                    Request.ReceivePower(delegate { Enter(parameters); }, delegate { Done(); });
                }
                else
                {
                    Done();
                }
            }, 1);
        });
    }

    //重新开始
    public static void ReGame()
    {
        // Tears down both stages before starting over without the door intro.
        Clear();
        Enter();
    }

    /// <summary>
    /// Needs a pending report and at least the first stage. The first stage re-enters in its
    /// restart mode, and the second re-enters with the first stage's music list and players.
    /// </summary>
    public static void Restart()
    {
        _gameReport.videoLookNum++;
        _gameReport.specialAction.Add(3);
        // Games[0] is always the GameState1 added by Enter, so this cast holds whatever stage is
        // current.
        var gs1 = (GameState1) Games[0];
        if (_curGame == 0)
            Games[_curGame].Enter(true);
        else
            Games[_curGame].Enter(gs1.musics, gs1.otherPlayers, gs1.player);
    }

    /// <summary>
    /// Moves to stage two: gameLevel 2 for reporting, _curGame 1 for Restart. The new stage gets
    /// the first stage's lists and player by reference, so its changes also show in Games[0].
    /// </summary>
    public static void Next()
    {
        _gameReport.gameLevel = 2;
        _curGame = 1;
        IGame gameState2 = new GameState2();
        var gs1 = (GameState1) Games[0];
        gameState2.Enter(gs1.musics, gs1.otherPlayers, gs1.player);
        Games.Add(gameState2);
    }

    /// <summary>
    /// Clears stages in list order. The first stage and the second share one otherPlayers list, so
    /// the second finds it already emptied.
    /// </summary>
    public static void Clear()
    {
        Games.ForEach(delegate(IGame item) { item.Clear(); });
        Games.Clear();
        _curGame = 0;
        // Removes objects named LeadingDancer0 through LeadingDancer4 from the scene if any are
        // present.
        for (int i = 0; i <= 4; i++)
        {
            var leadingDancer = GameObject.Find("LeadingDancer" + i);
            if (leadingDancer != null)
            {
                UnityEngine.Object.Destroy(leadingDancer);
            }
        }
    }

    /// <summary>
    /// Reports first, because Clear afterwards discards the stages, and Report always drops the
    /// pending report.
    /// </summary>
    public static void Done(bool report = true)
    {
        if (report)
        {
            Report();
        }

        ViewMgr.Instance.CloseView<GameInView>(true);
        Animator doorAnim = GameObject.Find("start_door").GetComponent<Animator>();
        doorAnim.SetInteger("open", 0);
        doorAnim.Play("start_door_idle", 0, 0.0f);
        if (Camera.main != null)
            Camera.main.GetComponent<Animator>()
                .SetInteger("CameraState", 0);

        // GameView returns after a one-second delay while Clear runs right away, which leaves time
        // for the door reset to play.
        Timer.Start(1, delegate { ViewMgr.Instance.OpenViewOnLayer<GameView>(ViewLayer.Base); });
        Clear();
    }
}

/// <summary>
/// Second stage: same lane game as GameState1, but under the state_2 root with four lanes, singer
/// answers, and players carried over from the first stage instead of spawned.
/// </summary>
public class GameState2 : GameState1
{
    protected override string RootName
    {
        get => "state_2";
    }

    protected override int WayCount
    {
        get => 4;
    }

    /// <summary>
    /// parameters must hold the first stage's music list, other players and player, in that order,
    /// as Next and Restart pass them.
    /// </summary>
    public override void Enter(params object[] parameters)
    {
        // 初始状态
        gameState = GameState.None;
        time = GameConfig.Instance.gameTime;

        // These are the first stage's own objects, not copies, so the RemoveAt below also takes
        // the question out of GameState1.musics.
        musics = (List<SystemMusic>) parameters[0];
        otherPlayers = (List<PlayerMono>) parameters[1];
        player = (PlayerMono) parameters[2];

        // Only roots named in AllStateRootNames are touched: state_2 is shown and state_1 hidden,
        // and other roots keep their state.
        GameObject[] roots = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();
        // 处理多个场景的enable
        for (var index = 0; index < AllStateRootNames.Length; index++)
        {
            for (int i = 0; i < roots.Length; i++)
            {
                if (roots[i].name == AllStateRootNames[index])
                    roots[i].SetActive(roots[i].name == RootName);
            }
        }

        //获取选项和路线
        for (int i = 1; i <= WayCount; i++)
        {
            selectes.Add(Find("stage_xuanZhong_" + i).transform);
            ways.Add(i - 1);
        }

        musics = (List<SystemMusic>) parameters[0];
        var musicRandom = Utils.Random(0, musics.Count - 1);
        music = musics[musicRandom];
        musics.RemoveAt(musicRandom);

        // rightSelected is the lane index, 0 to 3, whose label is the correct singer.
        rightSelected = Utils.Random(0, WayCount - 1);

        var usedAnswers = new List<string>();
        // Fills texts lane by lane. For example, with rightSelected 2 it becomes [distractor,
        // distractor, singer, distractor]. Distractors come from the question's own singer list,
        // falling back to the singers of the remaining musics, and none repeats.
        for (int i = 0; i < WayCount; i++)
        {
            if (i == rightSelected)
                texts.Insert(i, music.singer);
            else
            {
                var candidates = new List<string>();
                music.jam_answer.singer.ForEach(delegate(string s)
                {
                    if (usedAnswers.IndexOf(s) < 0 && !string.IsNullOrEmpty(s))
                        candidates.Add(s);
                });
                if (candidates.Count <= 0)
                    musics.ForEach(delegate(SystemMusic s)
                    {
                        if (!string.IsNullOrEmpty(s.singer) && usedAnswers.IndexOf(s.singer) < 0 && s.singer != music.singer)
                            candidates.Add(s.singer);
                    });

                var answer = candidates[Utils.Random(0, candidates.Count - 1)];
                while (usedAnswers.IndexOf(answer) >= 0)
                    answer = candidates[Utils.Random(0, candidates.Count - 1)];
                texts.Insert(i, answer);
                usedAnswers.Add(answer);
            }
        }

        hasClick = false;

        // This stage never runs InitScene, so the effect objects are looked up here the first
        // time.
        if (efShuzi01 == null)
        {
            efShuzi01 = GameObject.Find("ef_shuzi_01").GetComponent<Animator>();
        }

        efShuzi01.gameObject.SetActive(false);
        efShuzi01.SetInteger(Number, 0);

        if (efShuziBg == null)
        {
            efShuziBg = GameObject.Find("eff_particle/6").transform;
        }

        efShuziBg.gameObject.SetActive(false);

        // The animator gets the carried-over players with the player last, and it is built once
        // per instance.
        if (gameAnim == null)
        {
            var animPlayers = new List<PlayerMono>(otherPlayers.ToArray()) {player};
            gameAnim = new GameAnim1(animPlayers, texts, selectes);
        }

        // -1 matches no lane, so every highlight is switched off.
        Selected = -1;
        SoundMgr.Instance.PlayBGM("gamestart");
        // The clip download and the intro below each end in a call to Ready; _loaded makes the
        // stage start only after both.
        MonoSingleton<NetMgr>.Instance.GetAudioClip(GameConfig.Instance.ossUrl + music.music,
            delegate(AudioClip ac)
            {
                audioClip = ac;
                StartGame();
            }, AudioType.MPEG);
        //开始游戏动画
        gameAnim.StartAnim2(delegate
        {
            // Moves each carried-over player that is still up and has the wayPlayer flag to a
            // random free point. A point is keyed "way_point", so no two players get the same
            // point.
            var takenPoints = new List<string>();
            otherPlayers.ForEach(delegate(PlayerMono p)
            {
                if (p.isDown || !p.wayPlayer) return;

                p.Reset();
                var way = -1;
                while (true)
                {
                    way = Utils.Random(0, WayCount - 1);
                    var bound = Find("PlayerPoints/" + (way + 1)).transform;
                    var range = Utils.Random(0, bound.childCount - 1);
                    var key = way + "_" + range;
                    if (takenPoints.FindIndex(delegate(string s) { return s == key; }) < 0)
                    {
                        takenPoints.Add(key);
                        p.wayIndex = way;
                        p.initWayIndex = way;
                        p.wayCount = WayCount;
                        var pos = bound.GetChild(range).position;
                        // Height is fixed at 2.5 rather than taken from the marker, and the
                        // transform is renamed to its point key.
                        pos.y = 2.5f;
                        p.transform.name = key;
                        p.Jump(pos, 4, 0.3f, p.Dance);

                        break;
                    }
                }
            });

            // Forces the player onto a lane other than the one it ended stage one on, then waits
            // for the landing before counting the intro as done.
            var newWay = player.wayIndex;
            while (newWay == player.wayIndex)
                newWay = Utils.Random(0, WayCount - 1);

            this.selected = newWay;
            var playerPoint = Find("Player" + (this.selected + 1)).transform.position;
            player.wayIndex = this.selected;
            player.wayCount = WayCount;
            player.Jump(playerPoint, 4, 0.3f, delegate
                {
                    player.Dance();
                    Ready();
                }
            );
        });
    }

    protected override void StartGame()
    {
        Ready();
    }

    /// <summary>
    /// Unlike the base version, this does not restart gameAnim or reset the timer, and it keeps the
    /// lane picked in Enter instead of the middle one.
    /// </summary>
    protected override void Ready()
    {
        _loaded++;
        // The second call arms the stage: one comes from the audio download and one from the
        // player's landing, in either order.
        if (_loaded < 2) return;


        SoundMgr.Instance.PlayBGM(audioClip);
        EventMgr.Instance.Dispatch(null, new GameMusicEvent(2));


        gameState = GameState.Start;
        player.initWayIndex = selected;
        player.wayIndex = selected;
        GameMgr.Instance.mono.updateAction += Update;
        otherPlayers.ForEach(delegate(PlayerMono p) { p.Start(ways); });
    }

    /// <summary>
    /// Same input and timer logic as GameState1.Update, repeated here.
    /// </summary>
    protected override void Update()
    {
        if (gameState != GameState.Start)
            return;
        if (Input.GetMouseButtonDown(0))
        {
            if (Camera.main != null)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out var raycastHit, 1000,
                    LayerMask.GetMask("XuanZhong")))
                {
                    GameObject go = raycastHit.collider.gameObject;
                    Debug.Log("click object name is " + go.name);
                    var nameParts = go.name.Split('_');
                    var clickedWay = int.Parse(nameParts[nameParts.Length - 1]) - 1;
                    var isOpenWay = false;
                    for (var i = 0; i < ways.Count; i++)
                    {
                        if (ways[i] != clickedWay) continue;

                        isOpenWay = true;
                        break;
                    }

                    if (!isOpenWay) return;

                    if (!hasClick)
                    {
                        efShuzi01.gameObject.SetActive(true);
                        efShuzi01.SetInteger(Number, 1);
                        efShuziBg.gameObject.SetActive(true);
                        Timer.Start(1, delegate { SoundMgr.Instance.PlayEff("time"); }, 5);
                        EventMgr.Instance.Dispatch(null, new GameTimeStartEvent());
                    }

                    hasClick = true;
                    selected = clickedWay;
                    player.Jump(clickedWay, delegate { Selected = clickedWay; }, true);
                }
            }
        }

        if (hasClick)
        {
            time -= Time.deltaTime;
            if (time <= 0) EndGame();
        }
    }

    /// <summary>
    /// Removing Update from the update loop stops any further input and timer ticks, so EndGame
    /// runs once per round.
    /// </summary>
    protected override void EndGame()
    {
        otherPlayers.ForEach(delegate(PlayerMono p) { p.End(); });

        SoundMgr.Instance.PlayEff("timeEnd");
        gameState = GameState.EndAnim;
        GameMgr.Instance.mono.updateAction -= Update;
        SoundMgr.Instance.StopBGM();
        gameAnim.EndAnim(rightSelected, Exit);
    }


    /// <summary>
    /// The win test uses Selected, which changes only when a jump lands, so a jump still in the air
    /// when time runs out does not count.
    /// </summary>
    public override void Exit()
    {
        gameState = GameState.End;
        // A loss passes no gold, so the report keeps any reward set earlier.
        if (Selected == rightSelected)
        {
            SoundMgr.Instance.PlayEff("win");
            //计算奖励
            var gold = Utils.Random(GameConfig.Instance.game2AwardDown, GameConfig.Instance.game2AwardUp);
            //游戏结果
            Game.GameResult(music.id, true, gold);
            // 游戏胜利
            ViewMgr.Instance.OpenView<GameWin2>(gold);
        }
        else
        {
            SoundMgr.Instance.PlayEff("fail");
            //游戏结果
            Game.GameResult(music.id, false);
            ViewMgr.Instance.OpenView<GameFail2>();
        }
    }
}

/// <summary>
/// First stage, also the base for stage two. It builds the scene under its root, keeps the lane
/// labels and open lanes, runs the intro, input loop and countdown, and decides the result.
/// </summary>
public class GameState1 : IGame
{
    protected enum GameState
    {
        None,
        StartAnim,
        Start,
        EndAnim,
        End,
    }

    /// <summary>
    /// Cached hash of the animator parameter "number", used to drive the countdown effect.
    /// </summary>
    protected static readonly int Number = Animator.StringToHash("number");
    public PlayerMono player;
    public List<PlayerMono> otherPlayers = new List<PlayerMono>();

    /// <summary>
    /// Lane selection objects, indexed by lane; the highlight in Selected and the lane labels
    /// follow this order.
    /// </summary>
    protected readonly List<Transform> selectes = new List<Transform>();
    public List<SystemMusic> musics = new List<SystemMusic>();
    /// <summary>
    /// Label per lane, same order as selectes; the correct answer sits at rightSelected.
    /// </summary>
    protected readonly List<string> texts = new List<string>();
    protected Animator efShuzi01;
    protected Transform efShuziBg;

    protected float time;
    protected SystemMusic music;
    protected IGameAnim gameAnim;
    protected int rightSelected;
    protected int selected;
    protected AudioClip audioClip;
    /// <summary>
    /// Counts calls to Ready on this instance and is never reset, so after the first start every
    /// later Ready passes the gate at once.
    /// </summary>
    protected int _loaded;
    protected bool hasClick;

    /// <summary>
    /// Setting a lane turns on only that lane's JianBianPP_01 child; -1 turns all of them off.
    /// </summary>
    protected int Selected
    {
        get => selected;
        set
        {
            selected = value;
            for (var i = 0; i < selectes.Count; i++)
            {
                selectes[i].Find("JianBianPP_01").gameObject.SetActive(i == value);
            }
        }
    }

    protected GameState gameState { get; set; }

    /// <summary>
    /// Lanes still open. Lanes are added in InitScene, and a wrong answer removes the player's lane
    /// in Exit, so clicks and restarts only use the remaining lanes.
    /// </summary>
    protected List<int> ways = new List<int>();

    // 获取物体的全路径
    protected GameObject Find(string name)
    {
        // Paths are relative to the stage root, for example RootName "state_1" turns "Player2"
        // into "state_1/Player2".
        return GameObject.Find(RootName + "/" + name);
    }

    protected virtual string RootName
    {
        get => "state_1";
    }

    protected virtual int WayCount
    {
        get => 3;
    }

    /// <summary>
    /// Lists every stage root so a stage can hide the others; a new array is built on each read.
    /// </summary>
    protected static string[] AllStateRootNames
    {
        get => new[]
        {
            "state_1",
            "state_2",
        };
    }

    /// <summary>
    /// Runs only on a first entry. It shows this stage's root, registers the lanes, spawns the
    /// crowd and the blocking dancers, places the player, and caches the effects.
    /// </summary>
    protected virtual void InitScene()
    {
        GameObject[] rootsGameObjects = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects();

        // 显示可用的根节点,隐藏不可见
        foreach (string stateRootName in AllStateRootNames)
        {
            foreach (var rootsGameObject in rootsGameObjects)
                if (rootsGameObject.name == stateRootName)
                    rootsGameObject.SetActive(rootsGameObject.name == RootName);
        }

        //获取选项和路线
        for (int i = 1; i <= WayCount; i++)
        {
            selectes.Add(Find("stage_xuanZhong_" + i).transform);
            ways.Add(i - 1);
        }

        Transform pointRoot = Find("PlayerPoints").transform;
        List<Transform> points = new List<Transform>();
        // Gathers every child point of every lane group under PlayerPoints into one pool.
        for (int i = 0; i < pointRoot.childCount; i++)
        {
            Transform wayPoints = pointRoot.GetChild(i);
            for (int j = 0; j < wayPoints.childCount; j++)
                points.Add(wayPoints.GetChild(j));
        }

        // Leaves between one and four points empty. For example, 12 points give 8 to 11 crowd
        // players.
        var otherCount = Utils.Random(points.Count - 4, points.Count - 1);
        //添加其他玩家
        for (int i = 0; i < otherCount; i++)
        {
            var index = Utils.Random(0, points.Count - 1);
            Transform child = points[index];

            // The lane index comes from the point's parent name, so a point under a group named
            // "3" belongs to lane 2; each used point is removed from the pool, so no two players
            // share one.
            var otherPlayer = new PlayerMono(
                false,
                WayCount,
                int.Parse(child.parent.name) - 1,
                child.position,
                true);

            otherPlayers.Add(otherPlayer);
            points.RemoveAt(index);
        }

        // 卡位的NPC
        for (int i = 1; i <= 3; i++)
        {
            // Adds the dancers under dancers/1 to dancers/3 on lanes 0 to 2, with false as the
            // last constructor argument, unlike the crowd.
            Transform dancerRoot = GameObject.Find("dancers/" + i).transform;
            for (int j = 0; j < dancerRoot.childCount; j++)
            {
                var otherPlayer = new PlayerMono(
                    false,
                    WayCount,
                    i - 1,
                    dancerRoot.GetChild(j).position,
                    false);
                otherPlayers.Add(otherPlayer);
            }
        }

        // The player starts on lane 1, the middle of three, at the Player2 marker.
        player = new PlayerMono(true, WayCount, 1, Find("Player2").transform.position, true);

        efShuzi01 = GameObject.Find("ef_shuzi_01").GetComponent<Animator>();
        efShuziBg = GameObject.Find("eff_particle/6").transform;
    }


    /// <summary>
    /// parameters: [0] restart flag, [1] list of music ids (read only when not restarting), [2]
    /// whether to play the camera intro (defaults to true).
    /// </summary>
    public virtual void Enter(params object[] parameters)
    {
        // 初始状态
        gameState = GameState.None;
        var restart = parameters.Length != 0 && (bool)parameters[0];
        if (!restart)
        {
            InitScene();

            // Ids with no match in GameConfig.Instance.musics are skipped, so the list can end up
            // shorter than the one fetched.
            var musicIds = (List<int>)parameters[1];
            //获取题目
            foreach (var id in musicIds)
            {
                SystemMusic s = GameConfig.Instance.musics.Find(item => item.id == id);
                if (s != null)
                    musics.Add(s);
            }

            // The chosen question is removed from musics, which keeps it out of the fallback
            // distractors and out of stage two.
            var musicRandom = Utils.Random(0, musics.Count - 1);
            music = musics[musicRandom];
            musics.RemoveAt(musicRandom);

            // Same distractor logic as GameState2.Enter, but it uses song titles and the title
            // list of the question's answers.
            rightSelected = Utils.Random(0, WayCount - 1);
            var usedAnswers = new List<string>();
            for (int i = 0; i < WayCount; i++)
            {
                if (i == rightSelected)
                    texts.Insert(i, music.song_title);
                else
                {
                    var candidates = new List<string>();
                    music.jam_answer.title.ForEach(delegate(string s)
                    {
                        if (usedAnswers.IndexOf(s) < 0 && !string.IsNullOrEmpty(s))
                            candidates.Add(s);
                    });
                    if (candidates.Count <= 0)
                        musics.ForEach(delegate(SystemMusic s)
                        {
                            if (!string.IsNullOrEmpty(s.song_title) && usedAnswers.IndexOf(s.song_title) < 0 && s.song_title != music.song_title)
                                candidates.Add(s.song_title);
                        });

                    var answer = candidates[Utils.Random(0, candidates.Count - 1)];
                    while (usedAnswers.IndexOf(answer) >= 0)
                        answer = candidates[Utils.Random(0, candidates.Count - 1)];
                    texts.Insert(i, answer);
                    usedAnswers.Add(answer);
                }
            }

            // Insert at index 5 needs at least five other players in the list; the player is put
            // at that position for the animator.
            var animPlayers = new List<PlayerMono>(otherPlayers.ToArray());
            animPlayers.Insert(5, player);
            gameAnim = new GameAnim1(animPlayers, texts, selectes);
        }

        bool needCameraAnim = true;
        if (parameters.Length > 2) needCameraAnim = (bool)parameters[2];


        hasClick = false;


        Selected = -1;

        efShuzi01.gameObject.SetActive(false);
        efShuzi01.SetInteger(Number, 0);

        efShuziBg.gameObject.SetActive(false);

        time = GameConfig.Instance.gameTime;

        gameState = GameState.StartAnim;

        // 开场stinger
        SoundMgr.Instance.PlayBGM("gamestart");

        Debug.Log(music.song_title);
        Debug.Log(GameConfig.Instance.ossUrl + music.music);
        // A restart reuses the clip already downloaded; only the first entry fetches it and
        // reports to Ready.
        if (audioClip == null)
        {
            MonoSingleton<NetMgr>.Instance.GetAudioClip(GameConfig.Instance.ossUrl + music.music,
                delegate(AudioClip ac)
                {
                    audioClip = ac;
                    Ready();
                }, AudioType.MPEG);
        }

        //开始游戏动画

        if (restart)
        {
            // A restart drops the player at the revive point and jumps it onto a random open lane.
            // Because _loaded is already at least 2, the StartGame that follows leads straight
            // into play.
            var reviveWay = ways[Utils.Random(0, ways.Count - 1)];
            // Stops any tween still moving the player before the position is set, so an old tween
            // cannot pull it back.
            DOTween.Kill(player.transform);
            player.transform.position = Find("fuhuoPoint").transform.position;
            player.Jump(Find("Player" + (reviveWay + 1)).transform.position, 8, 2, delegate
            {
                selected = reviveWay;
                player.Dance();
                StartGame();
            });
        }
        else
            gameAnim.StartAnim(StartGame, needCameraAnim);
    }


    /// <summary>
    /// Arms the round once both the clip and the intro have finished, then starts the music, lane
    /// labels, timer and crowd movement.
    /// </summary>
    protected virtual void Ready()
    {
        _loaded++;
        if (_loaded < 2) return;
        hasClick = false;

        SoundMgr.Instance.PlayBGM(audioClip);
        EventMgr.Instance.Dispatch(null, new GameMusicEvent(1));


        gameAnim.StartGame();
        time = GameConfig.Instance.gameTime;

        gameState = GameState.Start;
        // 路线齐全时,从中间开始
        if (ways.Count >= WayCount)
            selected = 1;
        // The middle-lane reset above happens only while no lane has been removed; after a wrong
        // answer the lane chosen by the revive jump is kept.
        player.initWayIndex = selected;
        player.wayIndex = selected;
        GameMgr.Instance.mono.updateAction += Update;
        otherPlayers.ForEach(delegate(PlayerMono p) { p.Start(ways); });
    }

    protected virtual void StartGame()
    {
        Ready();
    }

    /// <summary>
    /// Runs every frame while subscribed. The countdown only runs after the first valid click, so
    /// before that the round has no time limit.
    /// </summary>
    protected virtual void Update()
    {
        if (gameState != GameState.Start)
            return;
        if (Input.GetMouseButtonDown(0))
        {
            if (Camera.main != null)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (Physics.Raycast(ray, out var raycastHit, 1000,
                    LayerMask.GetMask("XuanZhong")))
                {
                    GameObject go = raycastHit.collider.gameObject;
                    Debug.Log("click object name is " + go.name);
                    var nameParts = go.name.Split('_');
                    // The lane comes from the last underscore-separated part of the hit object's
                    // name, counted from 1; for example, a name ending in "_3" gives lane 2.
                    var clickedWay = int.Parse(nameParts[nameParts.Length - 1]) - 1;
                    var isOpenWay = false;
                    for (var i = 0; i < ways.Count; i++)
                    {
                        if (ways[i] != clickedWay) continue;
                        isOpenWay = true;
                        break;
                    }

                    if (!isOpenWay) return;
                    // Only the first click starts the countdown effects, the ticking sound timer
                    // and GameTimeStartEvent.
                    if (!hasClick)
                    {
                        efShuzi01.gameObject.SetActive(true);
                        efShuzi01.SetInteger(Number, 1);
                        efShuziBg.gameObject.SetActive(true);
                        Timer.Start(1, delegate { SoundMgr.Instance.PlayEff("time"); }, 5);
                        EventMgr.Instance.Dispatch(null, new GameTimeStartEvent());
                    }

                    hasClick = true;
                    selected = clickedWay;
                    player.Jump(clickedWay, delegate { Selected = clickedWay; }, true);
                }
            }
        }

        if (hasClick)
        {
            time -= Time.deltaTime;
            if (time <= 0) EndGame();
        }
    }

    /// <summary>
    /// Freezes the crowd, stops input and music, and lets the end animation reveal rightSelected
    /// before Exit decides the result.
    /// </summary>
    protected virtual void EndGame()
    {
        otherPlayers.ForEach(delegate(PlayerMono p) { p.End(); });

        SoundMgr.Instance.PlayEff("timeEnd");
        gameState = GameState.EndAnim;
        GameMgr.Instance.mono.updateAction -= Update;

        gameAnim.EndAnim(rightSelected, Exit);
        SoundMgr.Instance.StopBGM();
    }

    public virtual void Exit()
    {
        gameState = GameState.End;

        // Stage one judges by player.wayIndex, the lane the player is on, rather than Selected.
        if (rightSelected == player.wayIndex)
        {
            SoundMgr.Instance.PlayEff("win");
            //计算奖励
            var gold = Utils.Random(GameConfig.Instance.game1AwardDown, GameConfig.Instance.game1AwardUp);

            //游戏结果
            Game.GameResult(music.id, true, gold);
            // 游戏胜利
            ViewMgr.Instance.OpenView<GameWin1>(gold);
        }
        else
        {
            SoundMgr.Instance.PlayEff("fail");
            //计算奖励
            var gold = Utils.Random(GameConfig.Instance.game1AwardDown, GameConfig.Instance.game1AwardUp);

            ViewMgr.Instance.OpenView<GameFail1>();
            // 游戏失败
            Game.GameResult(music.id, false, 0);

            // Closes the lane the player lost on, so clicks and the revive jump on restart can no
            // longer use it.
            for (var i = 0; i < ways.Count; i++)
            {
                if (ways[i] != player.wayIndex) continue;
                ways.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Stops the stage and destroys the crowd and player objects; the effect objects are switched
    /// on again, not hidden.
    /// </summary>
    public void Clear()
    {
        otherPlayers.ForEach(delegate(PlayerMono p) { p.End(); });

        gameState = GameState.End;
        GameMgr.Instance.mono.updateAction -= Update;
        SoundMgr.Instance.StopBGM();
        //炸开
        gameAnim?.Clear();
        efShuzi01.gameObject.SetActive(true);
        efShuziBg.gameObject.SetActive(true);

        // Every object in the list is destroyed before the list is emptied, so no destroyed object
        // stays in it.
        otherPlayers?.ForEach(delegate(PlayerMono item)
        {
            UnityEngine.Object.Destroy(item.transform.gameObject);
        });
        otherPlayers?.Clear();
        if (player != null)
        {
            UnityEngine.Object.Destroy(player.transform.gameObject);
        }

        player = null;
    }
}
