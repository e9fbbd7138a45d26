/*
 * Creates one GameObject named "JPushManager" after the first scene loads, keeps it across scene
 * changes, and passes the same name to JPushBinding.Init. The On... methods are private and
 * nothing here calls them, so they are reached by that object name from outside; renaming the
 * GameObject or the methods cuts off delivery. Each one logs its raw string and raises the
 * matching public event unchanged, so listeners must subscribe on this component instance.
 */
using System;
using UnityEngine;
using JPush;

/// 极光推送
public class JPushManager : MonoBehaviour
{
    public event Action<string> receiveMessage;
    public event Action<string> receiveNotification;
    public event Action<string> openNotification;
    public event Action<string> jPushTagOperateResult;
    public event Action<string> jPushAliasOperateResult;
    public event Action<string> getRegistrationId;
    public event Action<string> mobileNumberOperatorResult;

    // 场景加载前执行 Init
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Init()
    {
        // 必须要单例，为了确保永远不被销毁
        DontDestroyOnLoad(new GameObject("JPushManager", typeof(JPushManager)));
        Debug.Log("极光推送");
        // The argument must equal the GameObject name created above, because the callbacks are
        // addressed to that object.
        JPushBinding.Init("JPushManager");
        Debug.Log(JPushBinding.GetRegistrationId());
    }

    private void OnReceiveMessage(string jsonStr)
    {
        Debug.Log("recv----message-----" + jsonStr);
        // With no subscribers the message is only logged and then dropped.
        receiveMessage?.Invoke(jsonStr);
    }

    private void OnReceiveNotification(string jsonStr)
    {
        Debug.Log("recv---notification---" + jsonStr);
        if (!ReferenceEquals(this, null))
        {
            receiveNotification?.Invoke(jsonStr);
        }
    }

    private void OnOpenNotification(string jsonStr)
    {
        Debug.Log("recv---openNotification---" + jsonStr);
        openNotification?.Invoke(jsonStr);
    }

    private void OnJPushTagOperateResult(string result)
    {
        Debug.Log("JPush tag operate result: " + result);
        jPushTagOperateResult?.Invoke(result);
    }

    private void OnJPushAliasOperateResult(string result)
    {
        Debug.Log("JPush alias operate result: " + result);
        jPushAliasOperateResult?.Invoke(result);
    }

    private void OnGetRegistrationId(string result)
    {
        Debug.Log("JPush on get registration Id: " + result);
        getRegistrationId?.Invoke(result);
    }

    private void OnMobileNumberOperatorResult(string result)
    {
        Debug.Log("JPush On Mobile Number Operator Result: " + result);
        mobileNumberOperatorResult?.Invoke(result);
    }
}
