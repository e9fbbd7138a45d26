// Stand-in for the Android ad manager class (com.callalio.unityproject.PangolinManager) wrapping the
// Pangolin ad SDK (stubs/Sdk): starts it (logged), loads and shows reward video, banner, info stream, interaction and
// splash ads, answering through the caller's AndroidJavaProxy handler on later frames. An empty slot
// id fails with onError.
using System;
using UnityEngine;

namespace com.callalio.unityproject
{
    public class PangolinManager
    {
        public const int ErrorEmptySlot = -1;
        static PangolinManager instance;

        AndroidJavaProxy rewardAd;
        AndroidJavaProxy interactionAd;
        bool bannerLoaded;
        bool infoStreamLoaded;

        public static PangolinManager getInstance()
        {
            return instance ?? (instance = new PangolinManager());
        }

        /// <summary>Whether the banner / info stream is on screen, and the info stream's bottom offset.</summary>
        public bool BannerShowing { get; private set; }
        public bool InfoStreamShowing { get; private set; }
        public int InfoStreamBottom { get; private set; }
        public int RewardShows { get; private set; }

        /// <summary>Runs each callback step on its own frame, one after the other.</summary>
        static void Later(AndroidJavaProxy proxy, params (string method, object[] args)[] steps)
        {
            if (steps.Length == 0)
                return;
            FrameDriver.Post(() =>
            {
                proxy.Invoke(steps[0].method, steps[0].args);
                Later(proxy, steps[1..]);
            });
        }

        static (string, object[]) Step(string method, params object[] args)
        {
            return (method, args);
        }

        /// <summary>Posts onError for an empty slot id; true when the request may go on.</summary>
        static bool CheckSlot(string codeId, AndroidJavaProxy proxy)
        {
            Debug.Log("Pangolin load slot " + codeId);
            if (!string.IsNullOrEmpty(codeId))
                return true;
            Later(proxy, Step("onError", ErrorEmptySlot, "ad slot id is empty"));
            return false;
        }

        /// <summary>Starts the ad SDK (PangolinSdkManager.Init).</summary>
        public void Init(string appKey, string appName, bool debugEnable)
        {
            Debug.Log("Pangolin Init(" + appKey + ", " + appName + ", " + debugEnable + ")");
        }

        // reward video
        public void LoadRewardAd(string codeId, int orientation, AndroidJavaProxy handler)
        {
            if (!CheckSlot(codeId, handler))
                return;
            rewardAd = handler;
            Later(handler, Step("onVideoLoadCompleted"));
        }

        /// <summary>Plays the loaded video to its end: shown, completed and reward verified, closed.</summary>
        public void ShowRewardAd()
        {
            var handler = rewardAd;
            rewardAd = null;
            if (handler == null)
            {
                Debug.Log("Pangolin ShowRewardAd: no video loaded");
                return;
            }
            RewardShows++;
            Later(handler, Step("onVideoShow"), Step("onVideoComplete"), Step("onVideoRewardVerify", true), Step("onClose"));
        }

        // banner
        public void LoadExpressBannerAd(string codeId, int width, int height, AndroidJavaProxy handler)
        {
            if (!CheckSlot(codeId, handler))
                return;
            bannerLoaded = true;
            // An express banner of unspecified height renders at the 600x150 ratio.
            Later(handler, Step("onLoadCompleted"), Step("onRenderSize", (float)width, (float)(height > 0 ? height : width / 4)));
        }

        public void ShowExpressBannerAd()
        {
            BannerShowing = bannerLoaded;
        }

        public void HideExpressBannerAd()
        {
            BannerShowing = false;
        }

        public void CloseExpressBannerAd()
        {
            BannerShowing = bannerLoaded = false;
        }

        public bool HasShowExpressBannerAd()
        {
            return BannerShowing;
        }

        // info stream
        public void LoadInfoStreamAd(string codeId, int width, int height, AndroidJavaProxy handler)
        {
            if (!CheckSlot(codeId, handler))
                return;
            infoStreamLoaded = true;
            Later(handler, Step("onLoadCompleted"), Step("onRenderSize", (float)width, (float)(height > 0 ? height : width / 4)));
        }

        public void ShowInfoStreamAd(int bottom)
        {
            InfoStreamShowing = infoStreamLoaded;
            InfoStreamBottom = bottom;
        }

        public void HideInfoStreamAd()
        {
            InfoStreamShowing = false;
        }

        public void CloseInfoStreamAd()
        {
            InfoStreamShowing = infoStreamLoaded = false;
        }

        // interaction (pop-up)
        public void LoadExpressInteractionAd(string codeId, int width, int height, AndroidJavaProxy handler)
        {
            if (!CheckSlot(codeId, handler))
                return;
            interactionAd = handler;
            Later(handler, Step("onLoadCompleted"), Step("onRenderSize", (float)width, (float)height));
        }

        public void ShowExpressInteractionAd()
        {
            var handler = interactionAd;
            interactionAd = null;
            if (handler != null)
                Later(handler, Step("onAdShow"), Step("onAdClose"));
        }

        // splash: loads, shows itself and ends when its countdown runs out
        public void LoadSplashAd(string codeId, int timeOut, AndroidJavaProxy handler)
        {
            if (!CheckSlot(codeId, handler))
                return;
            Later(handler, Step("onVideoLoadCompleted"), Step("onVideoShow"), Step("onViewTimeOver"));
        }
    }
}
