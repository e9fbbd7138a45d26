/*
 * Wraps ad calls with the GameConfig showAD switch and the WaitView spinner.
 */
using System;
using UnityEngine;

public class ShareAdExt
{
    public static void ShowSplashAd()
    {
        if (!GameConfig.Instance.showAD)
            return;

        ShareAd.ShowSplashAd((success) =>
        {

        }, () =>
        {

        }, 30);
    }

    public static void LoadAutoShowRewardAd(Action<bool> videoCompleted, int orientation = 1)
    {
        // The spinner shows at once. With ads off it hides and the callback reports true;
        // otherwise either ad callback hides it, and only the second forwards the result.
        WaitView.Show();
        if (!GameConfig.Instance.showAD)
        {
            WaitView.Hide();
            videoCompleted?.Invoke(true);
            return;
        }
        ShareAd.LoadAutoShowRewardAd((b) =>
        {
            WaitView.Hide();
            if (!b)
            {
                Tips.ShowMsg("视频拉取失败,请稍后再试");
            }
        }, (b) =>
        {
            WaitView.Hide();
            videoCompleted?.Invoke(b);
        }, orientation);
    }
}
