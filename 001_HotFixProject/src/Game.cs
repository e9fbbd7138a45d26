using System;
using System.Collections.Generic;
using DG.Tweening;
using LitJson;
using UnityEngine;


public class Game
{
    private static int _curGame;
    private static readonly List<IGame> Games = new List<IGame>();
    private static GameReportRequest _gameRepor;

    // 游戏结果,游戏id,true是成功,false失败
    public static void GameResult(int musicId, bool win)
    {
        GameResult(musicId, win, -1);
    }

    public static void GameResult(int musicId, bool win, int gold)
    {
        if (_gameRepor == null) return;

        if (win)
            _gameRepor.successIds.Add(musicId);
        else
            _gameRepor.errorIds.Add(musicId);
        if (gold >= 0)
            _gameRepor.rewardGoldNum = gold;

        _gameRepor.gameResult = win ? 1 : 2;

        if (win)
        {
            _gameRepor.subjectIds.Add(1);
            _gameRepor.subjectIds.Add(3);
            if (_gameRepor.gameLevel == 2)
                _gameRepor.subjectIds.Add(4);
        }
        else
        {
            _gameRepor.subjectIds.Add(8);
        }
    }

    public static int RewardGoldNum()
    {
        if (_gameRepor == null) return 0;
        return _gameRepor.rewardGoldNum;
    }

    public static void RewardGoldNum(int gold)
    {
        if (_gameRepor != null)
        {
            _gameRepor.gameLevel = 1;
            _gameRepor.rewardGoldNum = gold;
        }
    }

    public static void GameLevel(int level)
    {
        _gameRepor.gameLevel = level;
    }

    public static void Report(Action success = null, Action fail = null)
    {
        if (_gameRepor != null)
            Request.ReportGame(_gameRepor, success, fail);
        _gameRepor = null;
    }

    public static void AddSpaceAction(int i)
    {
        if (_gameRepor != null)
            _gameRepor.specialAction.Add(i);
    }

    public static void AddVideo()
    {
        if (_gameRepor != null)
        {
            _gameRepor.videoLookNum++;
            _gameRepor.subjectIds.Add(6);
            _gameRepor.subjectIds.Add(13);
        }
    }


    public static void Enter(params object[] parameters)
    {
        var anim = parameters.Length != 0 && (bool)parameters[0];
        // 如果有动画,就播放门动画
        Request.GetMusic(delegate(List<int> data)
        {
            _gameRepor = new GameReportRequest()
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

            Action a = delegate
            {
                ViewMgr.Instance.CloseView<GameView>(true);
                ViewMgr.Instance.OpenView2<GameInView>(ViewLayer.Base);

                var gameState1 = new GameState1();
                Games.Add(gameState1);
                gameState1.Enter(false, data, !anim);
            };
            if (anim)
                Timer.Start(3.5f, a);
            else
                a();
        }, delegate(JsonData data)
        {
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
        Clear();
        Enter();
    }

    public static void Restart()
    {
        _gameRepor.videoLookNum++;
        _gameRepor.specialAction.Add(3);
        var gs1 = (GameState1) Games[0];
        if (_curGame == 0)
            Games[_curGame].Enter(true);
        else
            Games[_curGame].Enter(gs1.musics, gs1.otherPlayers, gs1.player);
    }

    public static void Next()
    {
        _gameRepor.gameLevel = 2;
        _curGame = 1;
        IGame gameState2 = new GameState2();
        var gs1 = (GameState1) Games[0];
        gameState2.Enter(gs1.musics, gs1.otherPlayers, gs1.player);
        Games.Add(gameState2);
    }

    public static void Clear()
    {
        Games.ForEach(delegate(IGame item) { item.Clear(); });
        Games.Clear();
        _curGame = 0;
        for (int i = 0; i <= 4; i++)
        {
            var obj = GameObject.Find("LeadingDancer" + i);
            if (obj != null)
            {
                UnityEngine.Object.Destroy(obj);
            }
        }
    }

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

        Timer.Start(1, delegate { ViewMgr.Instance.OpenView2<GameView>(ViewLayer.Base); });
        Clear();
    }
}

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

    public override void Enter(params object[] parameters)
    {
        // 初始状态
        gameState = GameState.None;
        time = GameConfig.Instance.gameTime;

        musics = (List<SystemMusic>) parameters[0];
        otherPlayers = (List<PlayerMono>) parameters[1];
        player = (PlayerMono) parameters[2];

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

        rightSelected = Utils.Random(0, WayCount - 1);

        var has = new List<string>();
        for (int i = 0; i < WayCount; i++)
        {
            if (i == rightSelected)
                texts.Insert(i, music.singer);
            else
            {
                var all = new List<string>();
                music.jam_answer.singer.ForEach(delegate(string s)
                {
                    if (has.IndexOf(s) < 0 && !string.IsNullOrEmpty(s))
                        all.Add(s);
                });
                if (all.Count <= 0)
                    musics.ForEach(delegate(SystemMusic s)
                    {
                        if (!string.IsNullOrEmpty(s.singer) && has.IndexOf(s.singer) < 0 && s.singer != music.singer)
                            all.Add(s.singer);
                    });

                var ss = all[Utils.Random(0, all.Count - 1)];
                while (has.IndexOf(ss) >= 0)
                    ss = all[Utils.Random(0, all.Count - 1)];
                texts.Insert(i, ss);
                has.Add(ss);
            }
        }

        hasClick = false;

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

        if (gameAnim == null)
        {
            var spop = new List<PlayerMono>(otherPlayers.ToArray()) {player};
            gameAnim = new GameAnim1(spop, texts, selectes);
        }

        Selected = -1;
        SoundMgr.Instance.PlayBGM("gamestart");
        MonoSingleton<NetMgr>.Instance.GetAudioClip(GameConfig.Instance.ossUrl + music.music,
            delegate(AudioClip ac)
            {
                audioClip = ac;
                StartGame();
            }, AudioType.MPEG);
        //开始游戏动画
        gameAnim.StartAnim2(delegate
        {
            var randomway = new List<string>();
            otherPlayers.ForEach(delegate(PlayerMono p)
            {
                if (p.isDown || !p.wayPlayer) return;

                p.Reset();
                var ways = -1;
                while (true)
                {
                    ways = Utils.Random(0, WayCount - 1);
                    var bound = Find("PlayerPoints/" + (ways + 1)).transform;
                    var range = Utils.Random(0, bound.childCount - 1);
                    var key = ways + "_" + range;
                    if (randomway.FindIndex(delegate(string s) { return s == key; }) < 0)
                    {
                        randomway.Add(key);
                        p.wayIndex = ways;
                        p.initWayIndex = ways;
                        p.wayCount = WayCount;
                        var pos = bound.GetChild(range).position;
                        pos.y = 2.5f;
                        p.transform.name = key;
                        p.Jump(pos, 4, 0.3f, p.Dance);

                        break;
                    }
                }
            });

            var selected = player.wayIndex;
            while (selected == player.wayIndex)
                selected = Utils.Random(0, WayCount - 1);

            this.selected = selected;
            var pP = Find("Player" + (this.selected + 1)).transform.position;
            player.wayIndex = this.selected;
            player.wayCount = WayCount;
            player.Jump(pP, 4, 0.3f, delegate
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

    protected override void Ready()
    {
        _loaded++;
        if (_loaded < 2) return;


        SoundMgr.Instance.PlayBGM(audioClip);
        EventMgr.Instance.Dispatch(null, new GameMusicEvent(2));


        gameState = GameState.Start;
        player.initWayIndex = selected;
        player.wayIndex = selected;
        GameMgr.Instance.mono.updateAction += Update;
        otherPlayers.ForEach(delegate(PlayerMono p) { p.Start(ways); });
    }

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
                    var strs = go.name.Split('_');
                    var s = int.Parse(strs[strs.Length - 1]) - 1;
                    var has = false;
                    for (var i = 0; i < ways.Count; i++)
                    {
                        if (ways[i] != s) continue;

                        has = true;
                        break;
                    }

                    if (!has) return;

                    if (!hasClick)
                    {
                        efShuzi01.gameObject.SetActive(true);
                        efShuzi01.SetInteger(Number, 1);
                        efShuziBg.gameObject.SetActive(true);
                        Timer.Start(1, delegate { SoundMgr.Instance.PlayEff("time"); }, 5);
                        EventMgr.Instance.Dispatch(null, new GameTimeStartEvent());
                    }

                    hasClick = true;
                    selected = s;
                    player.Jump(s, delegate { Selected = s; }, true);
                }
            }
        }

        if (hasClick)
        {
            time -= Time.deltaTime;
            if (time <= 0) EndGame();
        }
    }

    protected override void EndGame()
    {
        otherPlayers.ForEach(delegate(PlayerMono p) { p.End(); });

        SoundMgr.Instance.PlayEff("timeEnd");
        gameState = GameState.EndAnim;
        GameMgr.Instance.mono.updateAction -= Update;
        SoundMgr.Instance.StopBGM();
        gameAnim.EndAnim(rightSelected, Exit);
    }


    public override void Exit()
    {
        gameState = GameState.End;
        if (Selected == rightSelected)
        {
            SoundMgr.Instance.PlayEff("win");
            //计算奖励
            var a = Utils.Random(GameConfig.Instance.game2AwardDown, GameConfig.Instance.game2AwardUp);
            //游戏结果
            Game.GameResult(music.id, true, a);
            // 游戏胜利
            ViewMgr.Instance.OpenView<GameWin2>(a);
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

    protected static readonly int Number = Animator.StringToHash("number");
    public PlayerMono player;
    public List<PlayerMono> otherPlayers = new List<PlayerMono>();

    protected readonly List<Transform> selectes = new List<Transform>();
    public List<SystemMusic> musics = new List<SystemMusic>();
    protected readonly List<string> texts = new List<string>();
    protected Animator efShuzi01;
    protected Transform efShuziBg;

    protected float time;
    protected SystemMusic music;
    protected IGameAnim gameAnim;
    protected int rightSelected;
    protected int selected;
    protected AudioClip audioClip;
    protected int _loaded;
    protected bool hasClick;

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

    protected List<int> ways = new List<int>();

    // 获取物体的全路径
    protected GameObject Find(string name)
    {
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

    protected static string[] AllStateRootNames
    {
        get => new[]
        {
            "state_1",
            "state_2",
        };
    }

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

        Transform all = Find("PlayerPoints").transform;
        List<Transform> als = new List<Transform>();
        for (int i = 0; i < all.childCount; i++)
        {
            Transform t = all.GetChild(i);
            for (int j = 0; j < t.childCount; j++)
                als.Add(t.GetChild(j));
        }

        var otherCount = Utils.Random(als.Count - 4, als.Count - 1);
        //添加其他玩家
        for (int i = 0; i < otherCount; i++)
        {
            var index = Utils.Random(0, als.Count - 1);
            Transform child = als[index];

            var otherPlayer = new PlayerMono(
                false,
                WayCount,
                int.Parse(child.parent.name) - 1,
                child.position,
                true);

            otherPlayers.Add(otherPlayer);
            als.RemoveAt(index);
        }

        // 卡位的NPC
        for (int i = 1; i <= 3; i++)
        {
            Transform all2 = GameObject.Find("dancers/" + i).transform;
            for (int j = 0; j < all2.childCount; j++)
            {
                var otherPlayer = new PlayerMono(
                    false,
                    WayCount,
                    i - 1,
                    all2.GetChild(j).position,
                    false);
                otherPlayers.Add(otherPlayer);
            }
        }

        player = new PlayerMono(true, WayCount, 1, Find("Player2").transform.position, true);

        efShuzi01 = GameObject.Find("ef_shuzi_01").GetComponent<Animator>();
        efShuziBg = GameObject.Find("eff_particle/6").transform;
    }


    public virtual void Enter(params object[] parameters)
    {
        // 初始状态
        gameState = GameState.None;
        var restart = parameters.Length != 0 && (bool)parameters[0];
        if (!restart)
        {
            InitScene();

            var musicIds = (List<int>)parameters[1];
            //获取题目
            foreach (var id in musicIds)
            {
                SystemMusic s = GameConfig.Instance.musics.Find(item => item.id == id);
                if (s != null)
                    musics.Add(s);
            }

            var musicRandom = Utils.Random(0, musics.Count - 1);
            music = musics[musicRandom];
            musics.RemoveAt(musicRandom);

            rightSelected = Utils.Random(0, WayCount - 1);
            var has = new List<string>();
            for (int i = 0; i < WayCount; i++)
            {
                if (i == rightSelected)
                    texts.Insert(i, music.song_title);
                else
                {
                    var all = new List<string>();
                    music.jam_answer.title.ForEach(delegate(string s)
                    {
                        if (has.IndexOf(s) < 0 && !string.IsNullOrEmpty(s))
                            all.Add(s);
                    });
                    if (all.Count <= 0)
                        musics.ForEach(delegate(SystemMusic s)
                        {
                            if (!string.IsNullOrEmpty(s.song_title) && has.IndexOf(s.song_title) < 0 && s.song_title != music.song_title)
                                all.Add(s.song_title);
                        });

                    var ss = all[Utils.Random(0, all.Count - 1)];
                    while (has.IndexOf(ss) >= 0)
                        ss = all[Utils.Random(0, all.Count - 1)];
                    texts.Insert(i, ss);
                    has.Add(ss);
                }
            }

            var spop = new List<PlayerMono>(otherPlayers.ToArray());
            spop.Insert(5, player);
            gameAnim = new GameAnim1(spop, texts, selectes);
        }

        bool c = true;
        if (parameters.Length > 2) c = (bool)parameters[2];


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
            var nomalWay = ways[Utils.Random(0, ways.Count - 1)];
            DOTween.Kill(player.transform);
            player.transform.position = Find("fuhuoPoint").transform.position;
            player.Jump(Find("Player" + (nomalWay + 1)).transform.position, 8, 2, delegate
            {
                selected = nomalWay;
                player.Dance();
                StartGame();
            });
        }
        else
            gameAnim.StartAnim(StartGame, c);
    }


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
        player.initWayIndex = selected;
        player.wayIndex = selected;
        GameMgr.Instance.mono.updateAction += Update;
        otherPlayers.ForEach(delegate(PlayerMono p) { p.Start(ways); });
    }

    protected virtual void StartGame()
    {
        Ready();
    }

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
                    var strs = go.name.Split('_');
                    var s = int.Parse(strs[strs.Length - 1]) - 1;
                    var has = false;
                    for (var i = 0; i < ways.Count; i++)
                    {
                        if (ways[i] != s) continue;
                        has = true;
                        break;
                    }

                    if (!has) return;
                    if (!hasClick)
                    {
                        efShuzi01.gameObject.SetActive(true);
                        efShuzi01.SetInteger(Number, 1);
                        efShuziBg.gameObject.SetActive(true);
                        Timer.Start(1, delegate { SoundMgr.Instance.PlayEff("time"); }, 5);
                        EventMgr.Instance.Dispatch(null, new GameTimeStartEvent());
                    }

                    hasClick = true;
                    selected = s;
                    player.Jump(s, delegate { Selected = s; }, true);
                }
            }
        }

        if (hasClick)
        {
            time -= Time.deltaTime;
            if (time <= 0) EndGame();
        }
    }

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

        if (rightSelected == player.wayIndex)
        {
            SoundMgr.Instance.PlayEff("win");
            //计算奖励
            var a = Utils.Random(GameConfig.Instance.game1AwardDown, GameConfig.Instance.game1AwardUp);

            //游戏结果
            Game.GameResult(music.id, true, a);
            // 游戏胜利
            ViewMgr.Instance.OpenView<GameWin1>(a);
        }
        else
        {
            SoundMgr.Instance.PlayEff("fail");
            //计算奖励
            var a = Utils.Random(GameConfig.Instance.game1AwardDown, GameConfig.Instance.game1AwardUp);

            ViewMgr.Instance.OpenView<GameFail1>();
            // 游戏失败
            Game.GameResult(music.id, false, 0);

            for (var i = 0; i < ways.Count; i++)
            {
                if (ways[i] != player.wayIndex) continue;
                ways.RemoveAt(i);
                break;
            }
        }
    }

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
