/*
 * Implements a Java interface so the Android video ad SDK can call into C#, and posts each
 * callback through UnityDispatcher.PostTask so the VideoAdHandler delegates run on Unity's main
 * thread. Failure and skip callbacks also raise videoLoadCompleted or videoCompleted with false.
 * This lets a caller that waits only on those two delegates always get an outcome.
 */
using UnityEngine;
using Prometheus;

public class PVideoAdHandler : AndroidJavaProxy
{
    private VideoAdHandler handler;

    /// <summary>
    /// The string must match the Java interface name, and the method names below must match its
    /// methods, since AndroidJavaProxy dispatches calls by name.
    /// </summary>
    public PVideoAdHandler(VideoAdHandler handler):base("com.callalio.unityproject.PVideoAdHandler")
    {
        this.handler = handler;
    }

    //AdHandler失败回调
    public void onError(int id, string msg)
    {
        UnityDispatcher.PostTask(() =>
        {
            // Raise error first, then report the load as failed, so a caller waiting on the load
            // still finishes.
            handler?.error?.Invoke(id, msg);
            handler?.videoLoadCompleted?.Invoke(false);
        });
    }

    //AdHandler载入完成回调
    public void onVideoLoadCompleted()
    {
        UnityDispatcher.PostTask(() => { handler?.videoLoadCompleted?.Invoke(true); });
    }

    //视频开始播放
    public void onVideoShow()
    {
        UnityDispatcher.PostTask(() => { handler?.videoShow?.Invoke(); });
    }

    //视频播放结束
    public void onVideoComplete()
    {
        // True here marks a natural end; onVideoError and onSkipping send false on the same
        // delegate.
        UnityDispatcher.PostTask(() => { handler?.videoCompleted?.Invoke(true); });
    }

    //视频激励校验，如果是插屏这个回调为空。
    public void onVideoRewardVerify(bool rewardVerify)
    {
        UnityDispatcher.PostTask(() => { });
    }

    //视频播放失败
    public void onVideoError()
    {
        UnityDispatcher.PostTask(() =>
        {
            handler?.videoError?.Invoke();
            handler?.videoCompleted?.Invoke(false);
        });
    }

    //广告展示的时间计时器到时间了
    public void onViewTimeOver()
    {
        UnityDispatcher.PostTask(() => { handler?.videoTimerOver?.Invoke(); });
    }

    //广告关闭
    public void onClose()
    {
        UnityDispatcher.PostTask(() =>
        {
            handler.videoClosed?.Invoke();
        });
    }


    //跳过
    public void onSkipping()
    {
        UnityDispatcher.PostTask(() =>
        {
            handler?.videoSkip?.Invoke();
            handler?.videoCompleted?.Invoke(false);
        });
    }

    //视频被点击回调
    public void onClick()
    {
    }
}
