/*
 * Same bridge pattern for banner ads: the Java interface calls are posted to the main thread and
 * forwarded into AdHandler delegates. onError also reports adLoadCompleted(false), so load
 * listeners always get either true or false.
 */
using UnityEngine;
using Prometheus;
public class PAdHandler:AndroidJavaProxy
{
    private AdHandler handler;

    public PAdHandler(AdHandler handler):base("com.callalio.unityproject.PAdHandler")
    {
    this.handler = handler;
    }

    //AdHandler失败回调
    public void onError(int id, string msg)
    {
        UnityDispatcher.PostTask(() =>
        {
            handler?.error?.Invoke(id, msg);
            handler?.adLoadCompleted?.Invoke(false);
        });
    }

    //当广告显示给用户时
    public void onAdShow()
    {
        UnityDispatcher.PostTask(() =>
        {
        });
    }

    //当广告关闭时
    public void onAdClose()
    {
        UnityDispatcher.PostTask(() => { handler?.adClose?.Invoke(); });
    }

    //广告载入完成
    public void onLoadCompleted()
    {
        UnityDispatcher.PostTask(() => { handler?.adLoadCompleted?.Invoke(true); });
    }

    //当广告点击时
    public void onClick()
    {
    }

    //获取广告实际尺寸
    public void onRenderSize(float width, float height)
    {
        // width and height are captured by the closure and delivered later on the main thread.
        UnityDispatcher.PostTask(() => { handler?.renderSize?.Invoke(width, height); });
    }
}
