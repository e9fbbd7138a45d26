/*
 * Holds the SDK keys and per-channel ad placement ids in a ScriptableObject asset loaded from
 * Resources. Instance loads the asset at SharaConfig/AndroidConfig on first access and caches it.
 * CurrentChannel picks which channel's ids the ad calls use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShareConfig : ScriptableObject
{
    private const string configPath = "SharaConfig";
    private const string AndroidConfigName = "AndroidConfig";
    private const string IosConfigName = "IosConfig";

    public bool DebugEnable = true;

    public string Mta_Appkey = "";

    public int Jillion_AppKey = 0;
    public string Jillion_AppName = "";

    public string Pangolin_AppKey = "";
    public string Pangolin_AppName = "";

    public string Umeng_AppKey = "";

    public List<Channel> channels = new List<Channel>();


    private static ShareConfig _instance;
    public static ShareConfig Instance
    {
        get
        {
            if(_instance != null)
            {
                return _instance;
            }
            // Resources.Load returns null when the asset is missing, and null is not cached, so
            // every later access tries the load again.
            _instance = Resources.Load<ShareConfig>(configPath + "/" + AndroidConfigName);
            return _instance;
        }
    }

    /// <summary>
    /// The first channel with Selected set wins. With none selected, the first channel is used;
    /// with an empty list, a new Channel of empty strings is returned each time. For example, A
    /// off, B on, C on gives B.
    /// </summary>
    public Channel CurrentChannel
    {
        get
        {
            if(channels.Count == 0)
            {
                return new Channel();
            }
            Channel c = channels.Find((item) =>
            {
                return item.Selected;
            });
            if(c == null)
            {
                c = channels[0];
            }
            return c;
        }
    }
}

[Serializable]
public class Channel
{
    public bool Selected = false;
    public string ChannelName = "";
    public string BannerCodeId = "";
    public string InteractionAdCodeId = "";
    public string SplashAdCodeId = "";
    public string RewardAdCodeId = "";  
    public string InfoStreamCodeId = "";
}
