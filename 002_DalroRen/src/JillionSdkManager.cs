using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

public class JillionSdkManager
{
    [DllImport("__Internal")]
    private static extern void _InitBD(string appId, string appName, string channel);

    [DllImport("__Internal")]
    private static extern void _SetRegister(string method, bool is_success);

    [DllImport("__Internal")]
    private static extern void _SetPurchase(string content_type, string content_name, string content_id, int content_num, string payment_channel, string currency, bool is_success, int currenc_amount);

    [DllImport("__Internal")]
    private static extern void _TrackCustomKVEvent(string event_id, string dict);

    private static AndroidJavaClass jillionManagerClass;
    private const string JillionInitFunc = "InitJillionSdk";
    private const string JillionSetUserIdFunc = "SetCustomUserId";
    private const string JillionActiveStartFunc = "ActiveStart";
    private const string JillionActiveEndFunc = "ActiveEnd";
    private const string JillionSetRegisterFunc = "SetRegister";
    private const string JillionSetPurchaseFunc = "SetPurchase";
    private const string JillionSetUpdataLevelFunc = "SetUpdataLevel";
    private const string JillionTrackCustomKVEventFunc = "TrackCustomKVEvent";

    public static void Init(int appKey, string appName, string channel)
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        jillionManagerClass = new AndroidJavaClass("com.callalio.unityproject.JillionManager");
        jillionManagerClass.CallStatic(JillionInitFunc, Unity2Android.UnityPlayerActivity, appKey.ToString(), appName, channel);
#elif !UNITY_EDITOR && UNITY_IOS
        _InitBD(appKey.ToString(), appName, channel);
#endif
    }

    public static void ActiveStart()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        jillionManagerClass.CallStatic(JillionActiveStartFunc, Unity2Android.UnityPlayerActivity);
#endif
    }

    public static void ActiveEnd()
    {
#if UNITY_ANDROID && !UNITY_EDITOR
        jillionManagerClass.CallStatic(JillionActiveEndFunc, Unity2Android.UnityPlayerActivity);
#endif
    }



    public static void SetRegister(string method, bool is_success)
    {
#if !UNITY_EDITOR && UNITY_ANDROID
        jillionManagerClass.CallStatic(JillionSetRegisterFunc, method, is_success);
#elif !UNITY_EDITOR && UNITY_IOS
        _SetRegister(method, is_success);
#endif
    }

    /// <summary>
    /// 付费埋点
    /// </summary>
    /// <param name="content_type">付费物品大类（如招商大使，道具礼包，VIP等） 必传</param>
    /// <param name="content_name">付费物品名  必传</param>
    /// <param name="content_id">付费物品礼包iD 必传</param>
    /// <param name="content_num">所购买礼包数量  必传</param>
    /// <param name="payment_channel">支付渠道(Apple,alipay,wxpay等) 必传</param>
    /// <param name="currency">货币类型，符合ISO 4217 标准 人民币 必传</param>
    /// <param name="is_success">订单在SDK是成功传true 必传</param>
    /// <param name="currenc_amount">订单总价 必传</param>
    public static void SetPurchase(
       string content_type, string content_name, string content_id,
        int content_num, string payment_channel, string currency, bool is_success,
        int currenc_amount)
    {
#if !UNITY_EDITOR && UNITY_ANDROID
        //调用Android
        jillionManagerClass.CallStatic(JillionSetPurchaseFunc,
          content_type, content_name, content_id,content_num, payment_channel,
         currency, is_success, currenc_amount);
#elif !UNITY_EDITOR && UNITY_IOS
        _SetPurchase(content_type, content_name, content_id, content_num, payment_channel,
            currency, is_success, currenc_amount);
#endif
    }

    /// <summary>
    /// 埋点
    /// </summary>
    /// <param name="level">玩家等级</param>
    public static void SetUpdateLevel(int level)
    {
#if !UNITY_EDITOR && UNITY_ANDROID
        jillionManagerClass.CallStatic(JillionSetUpdataLevelFunc, level);
#elif !UNITY_EDITOR && UNITY_IOS
#endif
    }

    /// <summary>
    /// 上报自定义事件
    /// </summary>
    public static void TrackCustomKVEvent(string event_id, System.Collections.Generic.Dictionary<string, string> dict)
    {
#if !UNITY_EDITOR && UNITY_ANDROID
        jillionManagerClass.CallStatic(JillionTrackCustomKVEventFunc, event_id, DictToJavaProperties(dict));
#elif !UNITY_EDITOR && UNITY_IOS
        _TrackCustomKVEvent(event_id, DictionaryToJson(dict));
#endif
    }

    private static string DictionaryToJson(Dictionary<string, string> dict)
    {
        StringBuilder json = new StringBuilder("{");

        foreach (KeyValuePair<string, string> item in dict)
        {
            json.AppendFormat("\"{0}\":\"{1}\",", JsonEscape(item.Key), JsonEscape(item.Value));
        }
        if (json.Length == 1)
            json.Append('}');
        else
            json[json.Length - 1] = '}';
        return json.ToString();
    }

    private static string JsonEscape(string text)
    {
        return text?.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r");
    }

    private static AndroidJavaObject DictToJavaProperties(Dictionary<string, string> dict)
    {
        //维度参数需要以Dict<String, String>匹配所以需要写一个转换方法
        AndroidJavaObject hashTableObject = new AndroidJavaObject("java.util.Properties");
        IntPtr putProperty = AndroidJNIHelper.GetMethodID(hashTableObject.GetRawClass(), "setProperty",
            "(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/Object;");
        object[] args = new object[2];
        foreach (KeyValuePair<string, string> item in dict)
        {
            using (AndroidJavaObject k = new AndroidJavaObject("java.lang.String", item.Key))
            {
                using (AndroidJavaObject v = new AndroidJavaObject("java.lang.String", item.Value))
                {
                    args[0] = k;
                    args[1] = v;
                    AndroidJNI.CallObjectMethod(hashTableObject.GetRawObject(), putProperty, AndroidJNIHelper.CreateJNIArgArray(args));
                }
            }
        }
        return hashTableObject;
    }

}
