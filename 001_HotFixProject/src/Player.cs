/*
 * Holds the logged-in player's state as a lazily created singleton and notifies listeners whenever
 * a value changes. Every public setter except Id and UserDeviceId stores its value and then calls
 * DispatchDataUpdate. That call dispatches a PlayerChangeEvent with no payload, so a handler must
 * read the values it needs back from the player. A string indexer exposes five of the fields by
 * name, routing through the notifying properties.
 */
using System.Collections.Generic;
using UnityEngine;

public class Player : EventDispatcher
{
    /// <summary>
    /// Created on the first read of Instance and never replaced afterwards.
    /// </summary>
    static Player _Instance;


    private int _id;

    private string _userDeviceId;

    private string _nickName;

    private string _iconUrl;

    private int _lv;

    private int _powerRestoreTime;

    private int _loginTime;


    private int _todayLastLotteryNum;

    private int _power;

    private int _gold;

    private int _cash;



    /// <summary>
    /// Sign-in state: whether signing is allowed now, the sign id and the count of signed days,
    /// each exposed through a notifying property.
    /// </summary>
    private bool _canSign;

    private bool _awardTask;

    private bool _ShuiGuojiAward;

    private int _signId;

    private int _signDayNum;
    #region 在线奖励
    /// <summary>
    /// Online-reward state: the next claim time, the award amount, the award type and the video
    /// multiplier.
    /// </summary>
    private long _onlineNextTime;

    private int _onlineAwardNum;

    private int _onlineAwardType;

    private int _onlineVideoGain;
    #endregion



    /// <summary>
    /// Starts as an empty Shop, so readers get a non-null value before any shop data is assigned.
    /// </summary>
    Shop _shop = new Shop();


    /// <summary>
    /// Starts empty. Assigning TaskList replaces the whole list and raises a change event, while
    /// adding to the list in place raises none.
    /// </summary>
    List<Task> _taskList = new List<Task>();

    /// <summary>
    /// Fills placeholder profile and currency values. Four values go through properties and raise
    /// one change event each, while _nickName is written directly and raises none.
    /// </summary>
    public void InitTest()
    {
        _nickName = "测试用户";
        IconUrl = "https://dss0.bdstatic.com/70cFvHSh_Q1YnxGkpoWK1HF6hhy/it/u=3741733804,1966033566&fm=26&gp=0.jpg";
        Power= 5;
        Gold = 1000;
        Cash = 1000;
    }

    public static Player Instance
    {
        get
        {
            if (_Instance == null)
                _Instance = new Player();
            return _Instance;
        }
    }

    #region 在线奖励
    /// <summary>
    /// 在线奖励数量
    /// </summary>
    public int OnlineAwardNum
    {
        get => _onlineAwardNum;
        set
        {
            _onlineAwardNum = value;
            DispatchDataUpdate();
        }
    }

    /// <summary>
    /// 在线奖励类型
    /// </summary>
    public int OnlineAwardType
    {
        get => _onlineAwardType;
        set
        {
            _onlineAwardType = value;
            DispatchDataUpdate();
        }
    }

    /// <summary>
    /// 在线奖励视频翻倍倍数
    /// </summary>
    public int OnlineVideoGain
    {
        get { return _onlineVideoGain; }
        set
        {
            _onlineVideoGain = value;
            DispatchDataUpdate();
        }
    }

    /// <summary>
    /// 下次可领在线奖励倒计时时间
    /// </summary>
    public long OnlineTime
    {
        get { return _onlineNextTime; }
        set
        {
            _onlineNextTime = value;
            DispatchDataUpdate();
        }
    }
    #endregion

    /// <summary>
    /// Current and maximum progress pairs for each music category; every pair has public properties
    /// that raise a change event.
    /// </summary>
    private int _curDouyinMusic;

    private int _maxDouyinMusic;


    private int _curLiuxingMusic;

    private int _maxLiuxingMusic;


    private int _curLaoMusic;

    private int _maxLaoMusic;

    /// <summary>
    /// 当前影视乐曲
    /// </summary>
    private int _curYingshiMusic;

    private int _maxYingshiMusic;

    /// <summary>
    /// 海外当前乐曲
    /// </summary>
    private int _curHaiwaiMusic;

    /// <summary>
    /// 海外最大乐曲
    /// </summary>
    private int _maxHaiwaiMusic;

    private int _totalWinNum;

    /// <summary>
    /// Setting Id raises no change event.
    /// </summary>
    public int Id
    {
        get => _id;
        set
        {
            this._id = value;
        }
    }

    public string NickName
    {
        get => _nickName;
        set
        {
            _nickName = value;
            DispatchDataUpdate();
        }
    }

    public string IconUrl
    {
        get => _iconUrl;
        set
        {
            _iconUrl = value;
            DispatchDataUpdate();
        }
    }

    public int Power
    {
        get => _power;
        set
        {
            _power = value;
            DispatchDataUpdate();
        }
    }

    public int Gold
    {
        get => _gold;
        set
        {
            _gold = value;
            DispatchDataUpdate();
        }
    }

    public int Cash
    {
        get => _cash;
        set
        {
            _cash = value;
            DispatchDataUpdate();
        }
    }

    public int SignDayNum
    {
        get => _signDayNum;
        set
        {
            _signDayNum = value;
            DispatchDataUpdate();
        }
    }

    public bool CanSign
    {
        get => _canSign;
        set
        {
            _canSign = value;
            DispatchDataUpdate();
        }
    }

    public int SignId
    {
        get => _signId;
        set
        {
            _signId = value;
            DispatchDataUpdate();
        }
    }

    public int CurDouyinMusic
    {
        get => _curDouyinMusic;
        set
        {
            _curDouyinMusic = value;
            DispatchDataUpdate();
        }
    }

    public int MaxDouyinMusic
    {
        get => _maxDouyinMusic;
        set
        {
            _maxDouyinMusic = value;
            DispatchDataUpdate();
        }
    }

    public int CurLiuxingMusic
    {
        get => _curLiuxingMusic;
        set
        {
            _curLiuxingMusic = value;
            DispatchDataUpdate();
        }
    }

    public int MaxLiuxingMusic
    {
        get => _maxLiuxingMusic;
        set
        {
            _maxLiuxingMusic = value;
            DispatchDataUpdate();
        }
    }

    public int CurLaoMusic
    {
        get => _curLaoMusic;
        set
        {
            _curLaoMusic = value;
            DispatchDataUpdate();
        }
    }

    public int MaxLaoMusic
    {
        get => _maxLaoMusic;
        set
        {
            _maxLaoMusic = value;
            DispatchDataUpdate();
        }
    }

    /// <summary>
    /// 当前影视乐曲
    /// </summary>
    public int CurYingshiMusic
    {
        get => _curYingshiMusic;
        set
        {
            _curYingshiMusic = value;
            DispatchDataUpdate();
        }
    }

    public int MaxYingshiMusic
    {
        get => _maxYingshiMusic;
        set
        {
            _maxYingshiMusic = value;
            DispatchDataUpdate();
        }
    }

    public int CurHaiwaiMusic
    {
        get => _curHaiwaiMusic;
        set
        {
            _curHaiwaiMusic = value;
            DispatchDataUpdate();
        }
    }

    public int MaxHaiwaiMusic
    {
        get => _maxHaiwaiMusic;
        set
        {
            _maxHaiwaiMusic = value;
            DispatchDataUpdate();
        }
    }

    int _totalTixian;

    public int TotalTixian
    {
        get => _totalTixian;
        set
        {
            _totalTixian = value;
            DispatchDataUpdate();
        }
    }


    /// <summary>
    /// Null until assigned, so readers of TixianItems must handle a missing list.
    /// </summary>
    List<TixianItem> _tixianItems;

    public List<TixianItem> TixianItems
    {
        get => _tixianItems;
        set
        {
            _tixianItems = value;
            DispatchDataUpdate();
        }
    }

    /// <summary>
    /// Null until assigned, like the item list above.
    /// </summary>
    List<TixianRecord> _tixianRecords;

    public List<TixianRecord> TixianRecords
    {
        get => _tixianRecords;
        set
        {
            _tixianRecords = value;
            DispatchDataUpdate();
        }
    }

    /// <summary>
    /// Starts false, so BuyRet reads false until a value is assigned.
    /// </summary>
    private bool _buyRet;

    public int Lv
    {
        get => _lv;
        set
        {
            _lv = value;
            DispatchDataUpdate();
        }
    }

    /// <summary>
    /// Plain storage: unlike most setters here, this one raises no change event.
    /// </summary>
    public string UserDeviceId
    {
        get => _userDeviceId;
        set => _userDeviceId = value;
    }


    /// <summary>
    /// 体力恢复时间
    /// </summary>

    public int PowerRestoreTime
    {
        get => _powerRestoreTime;
        set
        {
            _powerRestoreTime = value;
            DispatchDataUpdate();
        }
    }

    public int LoginTime
    {
        get => _loginTime;
        set
        {
            _loginTime = value;
            DispatchDataUpdate();
        }
    }

    /// <summary>
    /// 今日剩余抽奖次数
    /// </summary>
    public int TodayLastLotteryNum
    {
        get => _todayLastLotteryNum;
        set
        {
            _todayLastLotteryNum = value;
            DispatchDataUpdate();
        }
    }

    public bool AwardTask
    {
        get => _awardTask;
        set
        {
            _awardTask = value;
            DispatchDataUpdate();
        }
    }

    public bool ShuiGuojiAward
    {
        get => _ShuiGuojiAward;
        set
        {
            _ShuiGuojiAward = value;
            DispatchDataUpdate();
        }
    }

    public Shop Shop
    {
        get => _shop;
        set
        {
            _shop = value;
            DispatchDataUpdate();
        }
    }

    public List<Task> TaskList
    {
        get => _taskList;
        set
        {
            _taskList = value;
            DispatchDataUpdate();
        }
    }

    public bool BuyRet
    {
        get => _buyRet;
        set
        {
            _buyRet = value;
            DispatchDataUpdate();
        }
    }

    /// <summary>
    /// Null until assigned.
    /// </summary>
    private MusicRecord _musicRecord;

    public MusicRecord MusicRecord
    {
        get => _musicRecord;
        set
        {
            _musicRecord = value;
            DispatchDataUpdate();
        }
    }

    public int TotalWinNum
    {
        get => _totalWinNum;
        set
        {
            _totalWinNum = value;
            DispatchDataUpdate();
        }
    }

    /// <summary>
    /// Maps five property names to their getters and setters. Writes cast the object directly, so
    /// Power, Gold and Cash need a boxed int and the other two need a string, or the cast throws.
    /// </summary>
    public object this[string name]
    {
        get
        {
            switch (name)
            {
                case "NickName":
                    return NickName;
                case "IconUrl":
                    return IconUrl;
                case "Power":
                    return Power;
                case "Gold":
                    return Gold;
                case "Cash":
                    return Cash;
                // Unknown names read as null rather than throwing.
                default: return null;
            }
        }
        set
        {
            // Unknown names are ignored on write, and no event is raised for them.
            switch (name)
            {
                case "NickName":
                    NickName = (string)value;
                    break;
                case "IconUrl":
                    IconUrl = (string)value;
                    break;
                case "Power":
                    Power = (int)value;
                    break;
                case "Gold":
                    Gold = (int)value;
                    break;
                case "Cash":
                    Cash = (int)value;
                    break;
            }
        }
    }

    /// <summary>
    /// Each notifying setter calls this, so a run of assignments sends one event per assignment;
    /// for example, InitTest sends four.
    /// </summary>
    public void DispatchDataUpdate()
    {
        // The null argument means the event carries no data.
        this.Dispatch<PlayerChangeEvent>(null);
    }
}
