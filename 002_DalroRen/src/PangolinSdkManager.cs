/*
 * Wraps a Java-side PangolinManager object behind static C# calls, and ShareAd adds load-state
 * bookkeeping and analytics fan-out on top of it. Ads work in two steps. A Load call hands Java a
 * set of callbacks, wrapped in PVideoAdHandler or PAdHandler. ShareAd then makes the matching Show
 * call only after a callback has marked that ad loaded. ShareAd keeps one loaded flag and one
 * handler per ad kind in static fields, and clears them on show, failure or close. The tracking
 * methods send the same page, event, level and purchase data to Umeng, MTA, MtaService and
 * JillionSdkManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PangolinSdkManager {

    static AndroidJavaObject _mgrInstance;
    /// <summary>
    /// The first call fetches the Java manager and caches it, and every later ad call reuses that
    /// reference.
    /// </summary>
    static AndroidJavaObject GetMgrInstance()
    {
        if (_mgrInstance != null)
        {
            return _mgrInstance;
        }
        // An instance of the Java class is constructed so that CallStatic can reach its static
        // getInstance, and the object that call returns is what gets cached.
        _mgrInstance = new AndroidJavaObject("com.callalio.unityproject.PangolinManager").CallStatic<AndroidJavaObject>("getInstance");
        return _mgrInstance;
    }
    
    public static void Init(string appKey, string appName, bool debugEnable)
    {
        PangolinSdkManager.GetMgrInstance().Call("Init", appKey, appName, debugEnable);
    }

    //video
    public static void LoadRewardAd(string codeId, int orientation, VideoAdHandler handler)
    {
        // The handler is wrapped before crossing to Java; orientation passes through unchanged,
        // and ShareAd defaults it to 1.
        PangolinSdkManager.GetMgrInstance().Call("LoadRewardAd", codeId, orientation, new PVideoAdHandler(handler));
    }

    public static void ShowRewardAd()
    {
        PangolinSdkManager.GetMgrInstance().Call("ShowRewardAd");
    }

    //banner
    public static void LoadBannerAd(string codeId, int width, int height, AdHandler handler)
    {
        // These C# names map onto the Java express banner methods. Width and height are sent as
        // given, after ShareAd has replaced a zero width with Screen.width.
        PangolinSdkManager.GetMgrInstance().Call("LoadExpressBannerAd", codeId, width, height, new PAdHandler(handler));
    }

    public static void ShowBannerAd()
    {
        PangolinSdkManager.GetMgrInstance().Call("ShowExpressBannerAd");
    }

    public static void HideBannerAd()
    {
        PangolinSdkManager.GetMgrInstance().Call("HideExpressBannerAd");
    }

    public static void CloseBannerAd()
    {
        PangolinSdkManager.GetMgrInstance().Call("CloseExpressBannerAd");
    }

    public static bool HasShowBannerAd()
    {
        // This asks Java directly, which is separate from ShareAd.BannerLoaded, since that
        // property only reflects state kept in C#.
        return PangolinSdkManager.GetMgrInstance().Call<bool>("HasShowExpressBannerAd");
    }

    //infoStream
    public static void LoadInfoStreamAd(string codeId, int width, int height, AdHandler handler)
    {
        PangolinSdkManager.GetMgrInstance().Call("LoadInfoStreamAd", codeId, width, height, new PAdHandler(handler));
    }

    public static void ShowInfoStreamAd(int height)
    {
        // The height goes to Java as given; ShareAd passes its bottom argument here.
        PangolinSdkManager.GetMgrInstance().Call("ShowInfoStreamAd", height);
    }

    public static void HideInfoStreamAd()
    {
        PangolinSdkManager.GetMgrInstance().Call("HideInfoStreamAd");
    }

    public static void CloseInfoStream()
    {
        PangolinSdkManager.GetMgrInstance().Call("CloseInfoStreamAd");
    }

    //splash
    public static void LoadSplashAd(string codeId, int timeOut, VideoAdHandler handler)
    {
        // Splash ads reuse the video handler shape so that skip, timer-over and close can each be
        // reported; timeOut is forwarded unchanged.
        PangolinSdkManager.GetMgrInstance().Call("LoadSplashAd", codeId, timeOut, new PVideoAdHandler(handler));
    }

    public static void ShowSplashAd()
    {
    }

    //Interaction
    public static void LoadInteractionAd(string codeId, int width, int height, AdHandler handler)
    {
        PangolinSdkManager.GetMgrInstance().Call("LoadExpressInteractionAd", codeId, width, height, new PAdHandler(handler));
    }

    public static void ShowInteractionAd()
    {
        PangolinSdkManager.GetMgrInstance().Call("ShowExpressInteractionAd");
    }

    /// <summary>
    /// x centres the ad across the screen and y is the screen height minus the ad height. For
    /// example, a 1080x1920 screen and a 600x150 ad give (240, 1770). Both use integer division, so
    /// an odd width loses half a pixel.
    /// </summary>
    static Vector2 GetBannerPosition(int width,int height)
    {
        var pos = new Vector2();
        pos.y = Screen.height - height;
        pos.x = Screen.width/2 - width/2;
        return pos;
    }
}


/// <summary>
/// Optional callbacks for video and splash ads. ShareAd sets only the ones it needs: reward ads use
/// load, error and completed, and splash ads use load, skip, timer-over and closed.
/// </summary>
public class VideoAdHandler
{
    public System.Action<int,string> error;
    public System.Action<bool> videoLoadCompleted;
    public System.Action videoShow;
    public System.Action videoError;
    public System.Action videoClosed;
    public System.Action<bool> videoCompleted;
    public System.Action videoClick;
    public System.Action videoSkip;
    public System.Action videoTimerOver;
}

/// <summary>
/// Callbacks for banner, feed and pop-up ads. ShareAd treats renderSize, not a successful
/// adLoadCompleted, as the point where an ad is ready.
/// </summary>
public class AdHandler
{
    public System.Action<int, string> error;
    public System.Action<bool> adLoadCompleted;
    public System.Action adClose;
    public System.Action adClick;
    public System.Action<float, float> renderSize;
}

/// <summary>
/// A static facade for game code. A scene instance of this component exists to receive focus and
/// quit messages, and it survives scene loads.
/// </summary>
public sealed class ShareAd : MonoBehaviour
{

    /// <summary>
    /// Each ad kind keeps a flag that is true once an ad is ready to show, plus the handler that
    /// its callbacks belong to.
    /// </summary>
    static bool _videoLoaded;
    static VideoAdHandler _videoAdHandler;

    static bool _bannerLoaded;
    static AdHandler _bannerHandler;

    static bool _infoStreamLoaded;
    static AdHandler _infoStreamHandler;

    public static bool InfoStreamLoaded
    {
        get
        {
            return _infoStreamLoaded;
        }
    }

    public static bool BannerLoaded
    {
        get
        {
            return _bannerLoaded;
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
    
    /// <summary>
    /// Runs automatically before the first scene loads, so the analytics and ad SDKs start before
    /// any scene script can call ShareAd. The channel comes from ShareConfig.CurrentChannel, which
    /// gives an empty Channel when none is configured.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void InitSdk()
    {
        var channel = ShareConfig.Instance?.CurrentChannel;

        Debug.Log("Unity ShareAd InitSdk");
        //行为分析采集
        Umeng.Analytics.SetLogEnabled(ShareConfig.Instance.DebugEnable);
        Umeng.Analytics.SetLogEncryptEnabled(ShareConfig.Instance.DebugEnable);
        Umeng.Analytics.StartWithAppKeyAndChannelId(ShareConfig.Instance.Umeng_AppKey, channel.ChannelName);

        //腾讯mta分析
        MtaSdkMananger.Init(ShareConfig.Instance.Mta_Appkey, channel.ChannelName, ShareConfig.Instance.DebugEnable);
        
        //穿山甲广告
        PangolinSdkManager.Init(ShareConfig.Instance.Pangolin_AppKey, ShareConfig.Instance.Pangolin_AppName, ShareConfig.Instance.DebugEnable);
        //木瓜巨炎广告
        JillionSdkManager.Init(ShareConfig.Instance.Jillion_AppKey, ShareConfig.Instance.Jillion_AppName, channel.ChannelName);
    }

    //APP运行状态改变
    void OnApplicationFocus(bool focus)
    {
        Debug.Log("OnApplicationFocus" + focus);
        // Focus changes map to Jillion session calls: gaining focus starts a session and losing it
        // ends one.
        if (focus)
        {
            JillionSdkManager.ActiveStart();
        }
        else
        {
            JillionSdkManager.ActiveEnd();
        }
    }

    //退出程序
    void OnApplicationQuit()
    {
        Debug.Log("OnApplicationQuit");
    }

    #region track

    /// <summary>
    /// Pair this with TrackEndPage using the same pageName, because MTA and Umeng both receive the
    /// begin and end calls for that name.
    /// </summary>
    public static void TrackBeginPage(string pageName)
    {
        MtaSdkMananger.TrackBeginPage(pageName);
        Umeng.Analytics.PageBegin(pageName);
    }

    public static void TrackEndPage(string pageName)
    {
        MtaSdkMananger.TrackEndPage(pageName);
        Umeng.Analytics.PageEnd(pageName);
    }

    /// <summary>
    /// Only this general event also goes to Jillion; the begin and end variants below reach MTA and
    /// Umeng only.
    /// </summary>
    public static void TrackCustomKVEvent(string event_id, Dictionary<string, string> dict)
    {
        MtaSdkMananger.TrackCustomKVEvent(event_id, dict);
        JillionSdkManager.TrackCustomKVEvent(event_id, dict);
        Umeng.Analytics.Event(event_id, dict);
    }

    public static void TrackCustomBeginKVEvent(string event_id, Dictionary<string, string> dict)
    {
        MtaSdkMananger.TrackCustomBeginKVEvent(event_id, dict);
        // Umeng gets two separate suffixed events instead of a timed pair. For example, event_id
        // "Load" becomes "Load_Beging" here and "Load_Ended" in the end variant.
        Umeng.Analytics.Event(event_id + "_Beging", dict);
    }

    public static void TrackCustomEndKVEvent(string event_id, Dictionary<string, string> dict)
    {
        MtaSdkMananger.TrackCustomEndKVEvent(event_id, dict);
        Umeng.Analytics.Event(event_id + "_Ended", dict);
    }

    //眼统关卡完成
    public static void StartLevel(string levelName)
    {
        Umeng.GA.StartLevel(levelName);
        // MTA gets a prefixed id with an empty property set. For example, level "3" becomes
        // "Start_3" here and in EndLevel, so the begin and end pair.
        MtaSdkMananger.TrackCustomBeginKVEvent("Start_" + levelName, new Dictionary<string, string>());
    }

    public static void EndLevel(string levelName)
    {
        Umeng.GA.FinishLevel(levelName);
        MtaSdkMananger.TrackCustomEndKVEvent("Start_" + levelName, new Dictionary<string, string>());
    }

    //游戏升级
    public static void SetUpdateLevel(int level)
    {
        // The level number reaches MTA as the string property Level under the event id
        // UpdataLevel.
        var dict = new Dictionary<string, string>();
        dict.Add("Level", level.ToString());
        MtaSdkMananger.TrackCustomKVEvent("UpdataLevel", dict);
        JillionSdkManager.SetUpdateLevel(level);
    }

    //消费
    public static void SetPurchase(string content_type, string content_id, int content_num, string payment_channel, int currenc_amount)
    {
        // Null string arguments are left out of the MTA properties, while both integers are always
        // added, so the set holds between two and five entries.
        var dict = new Dictionary<string, string>();
        if (content_type != null)
        {
            dict.Add("content_type", content_type);
        }
        if (content_id != null)
        {
            dict.Add("content_id", content_id);
        }
        if (payment_channel != null)
        {
            dict.Add("payment_channel", payment_channel);
        }
        dict.Add("content_num", content_num.ToString());
        dict.Add("currenc_amount", currenc_amount.ToString());
        MtaSdkMananger.TrackCustomKVEvent("Purchase", dict);

        // Jillion receives the raw arguments with nulls included, plus null in two positions and a
        // constant true.
        JillionSdkManager.SetPurchase(content_type, null, content_id, content_num, payment_channel, null, true, currenc_amount);
    }

    public static void SetRegister(string method)
    {
        // method goes to Jillion and is also recorded for MTA as the Channel property of the
        // register event.
        JillionSdkManager.SetRegister(method, true);
        var dict = new Dictionary<string, string>();
        dict.Add("Channel", method);
        MtaSdkMananger.TrackCustomKVEvent("register", dict);
    }

    public static string GetCustomProperty(string key)
    {
        return MtaSdkMananger.GetCustomProperty(key);
    }

    public static void PingTestSpeed()
    {
        MtaSdkMananger.PingTestSpeed();
    }

    #endregion

    #region Ad
    /// <summary>
    /// When a reward ad is already loaded, no new request is made. Otherwise a fresh handler is
    /// built, and the loaded flag is set only when Java reports success.
    /// </summary>
    public static void LoadRewardAd(System.Action<bool> loadCompleted,System.Action<bool> videoCompleted, int orientation = 1)
    {
        if (_videoLoaded)
        {
            // Because += is used, every caller that loads before the show is notified when the
            // video completes, and loadCompleted fires immediately with true.
            _videoAdHandler.videoCompleted += videoCompleted;
            loadCompleted?.Invoke(true);
            return;
        }

        // A second call made before the first load finishes also reaches here, because the flag is
        // still false, and it replaces _videoAdHandler; a failure of the replaced one leaves it be.
        var handler = _videoAdHandler = new VideoAdHandler();
        _videoAdHandler.videoLoadCompleted = (succeed) =>
          {
              if (succeed)
              {
                  _videoLoaded = succeed;
              }
              else if (_videoAdHandler == handler)
              {
                  _videoLoaded = false;
                  // Failure drops the handler so that the next LoadRewardAd starts over.
                  _videoAdHandler = null;
              }
              loadCompleted?.Invoke(succeed);
          };
        _videoAdHandler.videoError = () =>
        {
            if (_videoAdHandler != handler)
                return;
            _videoLoaded = false;
            _videoAdHandler = null;
        };
        // This is a plain assignment, unlike the += used when an ad is already loaded.
        _videoAdHandler.videoCompleted = videoCompleted;
        
        PangolinSdkManager.LoadRewardAd(ShareConfig.Instance.CurrentChannel.RewardAdCodeId, orientation, _videoAdHandler);
    }

    public static void ShowRewardAd()
    {
        // Showing without a loaded ad does nothing. State is reset before the Java call, so the
        // next LoadRewardAd requests a new ad.
        if (!_videoLoaded)
            return;
        _videoLoaded = false;
        _videoAdHandler = null;
        PangolinSdkManager.ShowRewardAd();
    }

    public static void LoadAutoShowRewardAd(System.Action<bool> loadCompleted, System.Action<bool> videoCompleted, int orientation = 1)
    {
        // The ad is shown as soon as the load succeeds, and ShowRewardAd runs before the caller's
        // loadCompleted.
        LoadRewardAd((completed) =>
          {
              if (completed)
                  ShowRewardAd();
              loadCompleted?.Invoke(completed);
          }, videoCompleted, orientation);
    }


    public static void LoadBannerAd(System.Action<bool> loadCompleted, int width = 0, int height = 0)
    {
        // A banner that has already rendered is reported at once, without a new request and
        // without showing it.
        if (_bannerLoaded)
        {
            loadCompleted?.Invoke(true);
            return;
        }
        _bannerHandler = new AdHandler();
        // adLoadCompleted reports only failure; success is reported from renderSize.
        _bannerHandler.adLoadCompleted += (bool succeed) =>
        {
            if (!succeed)
            {
                loadCompleted?.Invoke(false);
            }
        };
        _bannerHandler.renderSize += (float renderWidth, float renderHeight) =>
        {
            // The first rendered size marks the banner ready; the size values themselves are
            // ignored.
            _bannerLoaded = true;
            loadCompleted?.Invoke(true);
        };

        // A zero width means the full screen width, while a height of 0 is passed on unchanged.
        if (width == 0)
        {
            width = Screen.width;
        }

        PangolinSdkManager.LoadBannerAd(ShareConfig.Instance.CurrentChannel.BannerCodeId, width, height, _bannerHandler);
    }

    public static void LoadAutoShowBanner(System.Action<bool> loadCompleted, int width = 0, int height = 0)
    {
        LoadBannerAd((succeed) =>
        {
            if (succeed)
                ShowBanner();
            loadCompleted?.Invoke(succeed);
        }, width, height);
    }

    public static void ShowBanner()
    {
        // Showing needs both a rendered banner and a live handler, and ClearBanner resets both.
        if (!_bannerLoaded || _bannerHandler == null)
            return;
        PangolinSdkManager.ShowBannerAd();
    }

    public static void ClearBanner()
    {
        // Resetting the state means the next LoadBannerAd makes a fresh request.
        _bannerLoaded = false;
        _bannerHandler = null;
        PangolinSdkManager.CloseBannerAd();
    }



    /// <summary>
    /// Follows the same flow as LoadBannerAd: immediate success when already rendered, failure from
    /// adLoadCompleted, success from renderSize, and a zero width replaced by Screen.width.
    /// </summary>
    public static void LoadInfoStreamAd(System.Action<bool> loadCompleted, int width = 0, int height = 0)
    {
        if (_infoStreamLoaded)
        {
            loadCompleted?.Invoke(true);
            return;
        }
        _infoStreamHandler = new AdHandler();
        _infoStreamHandler.adLoadCompleted += (bool succeed) =>
        {
            if (!succeed)
            {
                loadCompleted?.Invoke(false);
            }
        };
        _infoStreamHandler.renderSize += (float renderWidth, float renderHeight) =>
        {
            _infoStreamLoaded = true;
            loadCompleted?.Invoke(true);
        };

        if (width == 0)
        {
            width = Screen.width;
        }
        PangolinSdkManager.LoadInfoStreamAd(ShareConfig.Instance.CurrentChannel.InfoStreamCodeId, width, height, _infoStreamHandler);
    }

    public static void ShowInfoStreamAd(int height = 0)
    {
        if (!_infoStreamLoaded || _infoStreamHandler == null)
            return;
        Debug.Log("ShowInfoStreamAd");
        PangolinSdkManager.ShowInfoStreamAd(height);
    }

    public static void ClearInfoStreamAd()
    {
        _infoStreamLoaded = false;
        _infoStreamHandler = null;
        PangolinSdkManager.CloseInfoStream();
    }

    /// <summary>
    /// height sizes the load, and bottom is what ShowInfoStreamAd receives after success. For
    /// example, (cb, 0, 300, 120) loads a full-width ad 300 high and shows it with 120.
    /// </summary>
    public static void LoadShowInfoStreamAd(System.Action<bool> loadCompleted, int width = 0, int height = 0,int bottom = 0)
    {
        LoadInfoStreamAd((succeed) =>
        {
            if (succeed)
                ShowInfoStreamAd(bottom);
            loadCompleted?.Invoke(succeed);
        }, width, height);
    }

    //spleash  开屏广告加载
    public static void ShowSplashAd(System.Action<bool> loadCompleted,System.Action videoClose,int timeOut)
    {
        // Unlike the other ad kinds, splash keeps no static state; each call builds its own
        // handler, and skip, timer-over and close all reach the same videoClose.
        VideoAdHandler handler = new VideoAdHandler();
        handler.videoLoadCompleted = loadCompleted;
        handler.videoSkip = videoClose;
        handler.videoTimerOver = videoClose;
        handler.videoClosed = videoClose;
        
        PangolinSdkManager.LoadSplashAd(ShareConfig.Instance.CurrentChannel.SplashAdCodeId, timeOut, handler);
    }
    #endregion

    private static void DebugAdError(int code, string error)
    {
        Debug.Log(string.Format("广告加载失败 Code:{0}, error:{1}", code, error));
    }
}
