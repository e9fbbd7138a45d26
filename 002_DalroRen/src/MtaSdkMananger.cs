/*
 * Static pass-through to MtaService for page-duration tracking, key-value custom events and
 * reading properties configured on the platform. Each method hands its arguments on unchanged and
 * returns what MtaService returns, so callers can use it without holding any instance or state.
 */
using UnityEngine;
using com.tencent.mta;
using System.Collections.Generic;

public class MtaSdkMananger
{
    private const string MtaManagerInitFunc = "InitMtaSdk";

    public static void Init(string AppKey, string channel, bool debugEnable)
    {
        // One object[]: loose arguments would pick the (className, funcName, args) overload.
        Unity2Android.Unity2AndroidAction(MtaManagerInitFunc, new object[] { AppKey, channel, debugEnable });
    }

    /// <summary>
    /// 跟踪某个页面的显示时长:页面启动的时候调用，Unity推荐在UI显示完成时使用。
    /// </summary>
    public static void TrackBeginPage(string pageName)
    {
        // The duration is measured between this call and a TrackEndPage call with the same
        // pageName, so both calls must use the identical string.
        MtaService.TrackBeginPage(pageName);
    }

    /// <summary>
    /// 跟踪某个页面的显示时长: Unity推荐在UI界面关闭时使用。
    /// </summary>
    public static void TrackEndPage(string pageName)
    {
        MtaService.TrackEndPage(pageName);
    }

    /// <summary>
    /// 跟踪某个自定义键值对事件: 自定义事件使用。
    /// </summary>
    public static void TrackCustomKVEvent(string event_id, Dictionary<string, string> dict)
    {
        // The dictionary is passed as-is; its keys and values become the event's key-value pairs.
        MtaService.TrackCustomKVEvent(event_id, dict);
    }

    /// <summary>
    /// 跟踪某个自定义键值对事件开始（低消费事件如点击）:低消耗事件如点击，合并计算的起始点。
    /// </summary>
    public static void TrackCustomBeginKVEvent(string event_id, Dictionary<string, string> dict)
    {
        // Pair with TrackCustomEndKVEvent using the same event_id and matching dict so the span
        // can be merged.
        MtaService.TrackCustomBeginKVEvent(event_id, dict);
    }

    /// <summary>
    /// 跟踪某个自定义键值对事件结束: 低消耗事件如点击，合并计算的结束点。
    /// </summary>
    public static void TrackCustomEndKVEvent(string event_id, Dictionary<string, string> dict)
    {
        MtaService.TrackCustomEndKVEvent(event_id, dict);
    }

    /// <summary>
    /// 获得CustomProperty配置属性: 获得平台配置的参数。
    /// </summary>
    public static string GetCustomProperty(string key)
    {
        return MtaService.GetCustomProperty(key);
    }

    public static void PingTestSpeed() {
        Dictionary<string, int> urlsWithPort = new Dictionary<string, int>();
        urlsWithPort.Add("www.qq.com", 80);
    }
}
