/*
 * Holds the game's tuning values and the music and task lists, shared through a lazily created
 * single instance. Load requests four JSON assets from the Config folder through ResLoader and
 * fills the fields inside each asset's callback. Every file is read from its RECORDS array: music
 * and task records each become one object in their list, while game and channel records overwrite
 * the scalar fields, so the last record wins. Until the callbacks have run, the fields keep the
 * defaults written here.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class GameConfig
{
    private static GameConfig _Instance;

    public static GameConfig Instance
    {
        get
        {
            if (_Instance == null)
            {
                _Instance = new GameConfig();
            }

            return _Instance;
        }
    }

    /// <summary>
    /// Folder prefix that Load adds in front of each config file name.
    /// </summary>
    protected static readonly string ConfigPath = "Config/";

    public string ossUrl = "https://assets.example/ttcg_app/music/";

    //单局游戏时间 单位：s
    public readonly int gameTime = 5;


    //休闲模式下每局最大奖励获得提现余额
    public int game1AwardUp = 0;

    //休闲模式下每局最小奖励获得提现余额
    public int game1AwardDown = 0;

    //快速最大奖励获得提现余额 
    public int game2AwardUp = 0;

    //快速最小奖励获得提现余额 
    public int game2AwardDown = 0;

    //游戏失败看视频增加生命个数
    public int videoAddPower = 0;

    //生命最大添加获取
    public int videoAddPowerUp = 0;

    //初始生命最大获取
    public int powerUp = 0;

    //通关奖励最多
    public int gameWinUp = 0;

    //获胜最少
    public int gameWinDown = 0;

    //是否展示转现按钮
    public bool showCashBtn = true;

    //是否展示广告
    public bool showAD = true;

    public readonly List<SystemMusic> musics = new List<SystemMusic>();
    public readonly List<SystemTask> tasks = new List<SystemTask>();


    /// <summary>
    /// Calling Load again appends every music and task record a second time, because the lists are
    /// never cleared.
    /// </summary>
    public void Load()
    {
        var musicConfigPath = ConfigPath + "music_config.json";
        var gameConfigPath = ConfigPath + "game_config.json";
        var taskConfigPath = ConfigPath + "task_config.json";
        var channelConfigPath = ConfigPath + "channel_config.json";

        ResLoader.Instance.Load(musicConfigPath, asset =>
        {
            var txt = (TextAsset) asset;
            var jsonData = JsonMapper.ToObject(txt.text);
            var jsonDataRecord = jsonData["RECORDS"];
            // Each record is handed whole to SystemMusic, which reads its fields by key.
            foreach (JsonData record in jsonDataRecord) musics.Add(new SystemMusic(record));
        });


        ResLoader.Instance.Load(taskConfigPath, asset =>
        {
            var txt = (TextAsset) asset;
            var jsonData = JsonMapper.ToObject(txt.text);
            var jsonDataRecord = jsonData["RECORDS"];
            foreach (JsonData record in jsonDataRecord) tasks.Add(new SystemTask(record));
        });


        ResLoader.Instance.Load(gameConfigPath, asset =>
        {
            var txt = (TextAsset) asset;
            var jsonData = JsonMapper.ToObject(txt.text);
            var jsonDataRecord = jsonData["RECORDS"];
            // Each record overwrites the same fields, so with several records only the values of
            // the last one remain.
            foreach (JsonData record in jsonDataRecord)
            {
                // int.Parse throws on empty or non-numeric values, so each of these keys needs a
                // whole number in the file.
                game1AwardDown = int.Parse(record["game_one_down"].ToString());
                game1AwardUp = int.Parse(record["game_one_top"].ToString());

                game2AwardDown = int.Parse(record["game_two_down"].ToString());
                game2AwardUp = int.Parse(record["game_two_top"].ToString());

                videoAddPower = int.Parse(record["life_video"].ToString());
                videoAddPowerUp = int.Parse(record["life_video_top"].ToString());

                gameWinDown = int.Parse(record["game_win_down"].ToString());
                gameWinUp = int.Parse(record["game_win_top"].ToString());

                powerUp = int.Parse(record["life_top"].ToString());
            }
        });

        //请求渠道配置
        ResLoader.Instance.Load(channelConfigPath, asset =>
        {
            var txt = (TextAsset) asset;
            var jsonData = JsonMapper.ToObject(txt.text);
            var jsonDataRecord = jsonData["RECORDS"];
            foreach (JsonData record in jsonDataRecord)
            {
                // bool.Parse accepts only "True" or "False" text, in any letter case.
                showCashBtn = bool.Parse(record["showCashBtn"].ToString());
                showAD = bool.Parse(record["showAD"].ToString());
            }
        });
    }
}

/// <summary>
/// Holds three lists of answer strings read from a nested JSON object with the keys title, singer
/// and age.
/// </summary>
public class SystemJamAnswer
{
    public List<string> age = new List<string>();
    public List<string> singer = new List<string>();

    public List<string> title = new List<string>();

    public SystemJamAnswer(JsonData jsonData)
    {
        // A null object leaves all three lists empty.
        if (jsonData == null) return;
        // Each key is optional; a missing key leaves its list empty and null entries are skipped.
        if (jsonData.Keys.Contains("title"))
            foreach (var answer in jsonData["title"])
            {
                if (answer != null)
                    title.Add(answer.ToString());
            }


        if (jsonData.Keys.Contains("singer"))
            foreach (var answer in jsonData["singer"])
            {
                if (answer != null)
                    singer.Add(answer.ToString());
            }


        if (jsonData.Keys.Contains("age"))
            foreach (var answer in jsonData["age"])
            {
                if (answer != null)
                    age.Add(answer.ToString());
            }
    }
}

/// <summary>
/// One song record from music_config.json.
/// </summary>
public class SystemMusic
{
    public string accompany;
    public string age;
    public int id;

    public string image_url;
    public SystemJamAnswer jam_answer;

    public string music;

    public string singer;

    //歌词
    public string song_title;

    public SystemMusic(JsonData data)
    {
        // Every field here is read by key without a presence check, so each record needs all of
        // these keys.
        id = int.Parse(data["id"].ToString());
        song_title = data["song_title"].ToString();
        singer = data["singer"].ToString();
        age = data["age"].ToString();
        accompany = data["accompany"].ToString();
        music = data["music"].ToString();
        image_url = data["image_url"].ToString();
        // jam_answer holds JSON stored as text, so it is parsed a second time to build the answer
        // lists.
        jam_answer = new SystemJamAnswer(JsonMapper.ToObject(data["jam_answer"].ToString()));
    }
}

/// <summary>
/// One task record from task_config.json.
/// </summary>
public class SystemTask
{
    public int AwardNum;
    public int AwardType;
    public int Id;

    public int TargetNum;


    // 任务类型
    public int TaskType;

    // 任务名称
    public string TaskName;

    // 任务描述
    public string TaskInfo;

    //完成次数，或者任务对应其他数值目标
    //视频任务为1
    //游戏总场次为 N
    //游戏当前比赛名次 为名次
    //游戏最高获胜连胜数
    //视频奖励翻倍
    //失败次数任务为3次
    //游戏总局数为 180
    //游戏休闲模式场次
    //游戏玩歌数

    //增加视频获取提现余额
    public int VideoGain;

    // 完成任务后获得奖励类型      1、提现余额    2、直接点击任务领取可提现余额

    public SystemTask(JsonData data)
    {
        Id = int.Parse(data["id"].ToString());
        TaskType = int.Parse(data["task_type"].ToString());
        TaskName = data["task_name"].ToString();
        TaskInfo = data["task_info"].ToString();
        // An empty value falls back to 0; any other value must parse as a whole number.
        TargetNum = string.IsNullOrEmpty(data["target_num"].ToString()) ? 0 : int.Parse(data["target_num"].ToString());
        VideoGain = string.IsNullOrEmpty(data["video_gain"].ToString()) ? 0 : int.Parse(data["video_gain"].ToString());
        AwardType = string.IsNullOrEmpty(data["award_type"].ToString()) ? 0 : int.Parse(data["award_type"].ToString());
        AwardNum = string.IsNullOrEmpty(data["award_num"].ToString()) ? 0 : int.Parse(data["award_num"].ToString());
    }
}
