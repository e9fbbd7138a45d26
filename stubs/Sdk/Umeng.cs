// Stand-in for the Umeng analytics SDK (Umeng.Analytics, Umeng.GA) (stubs/Sdk): logs each call with
// Debug.Log and keeps it in a public list a test can read.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Umeng
{
    /// <summary>
    /// Calls here are only recorded in Calls and written to the Unity log, whereas the Umeng SDK
    /// reports page views, events and levels to its own analytics servers.
    /// </summary>
    public static class Analytics
    {
        /// <summary>Every call, as "Method(arg, ...)", in order.</summary>
        public static readonly List<string> Calls = new List<string>();
        public static string AppKey;
        public static string ChannelId;
        public static bool LogEnabled;
        public static bool LogEncryptEnabled;
        public static bool Paused;

        internal static void Record(string call)
        {
            lock (Calls)
                Calls.Add(call);
            Debug.Log("Umeng " + call);
        }

        internal static string Format(Dictionary<string, string> dict)
        {
            return dict == null ? "null" : "{" + string.Join(", ", dict.Select(kv => kv.Key + "=" + kv.Value)) + "}";
        }

        public static void SetLogEnabled(bool value)
        {
            LogEnabled = value;
            Record("SetLogEnabled(" + value + ")");
        }

        public static void SetLogEncryptEnabled(bool value)
        {
            LogEncryptEnabled = value;
            Record("SetLogEncryptEnabled(" + value + ")");
        }

        public static void StartWithAppKeyAndChannelId(string appKey, string channelId)
        {
            AppKey = appKey;
            ChannelId = channelId;
            Record("StartWithAppKeyAndChannelId(" + appKey + ", " + channelId + ")");
        }

        public static void PageBegin(string pageName)
        {
            Record("PageBegin(" + pageName + ")");
        }

        public static void PageEnd(string pageName)
        {
            Record("PageEnd(" + pageName + ")");
        }

        public static void Event(string eventId, Dictionary<string, string> attributes)
        {
            Record("Event(" + eventId + ", " + Format(attributes) + ")");
        }

        public static void onPause()
        {
            Paused = true;
            Record("onPause()");
        }

        public static void onResume()
        {
            Paused = false;
            Record("onResume()");
        }

        public static void onKillProcess()
        {
            Record("onKillProcess()");
        }
    }

    public static class GA
    {
        public static void StartLevel(string level)
        {
            Analytics.Record("StartLevel(" + level + ")");
        }

        public static void FinishLevel(string level)
        {
            Analytics.Record("FinishLevel(" + level + ")");
        }
    }
}
