// Stand-in for Tencent's MTA analytics SDK (com.tencent.mta.MtaService) (stubs/Sdk): logs each call
// with Debug.Log, keeps it in a public list, and answers custom properties from a public dictionary
// (a key never set gives null).
using System.Collections.Generic;
using UnityEngine;

namespace com.tencent.mta
{
    public static class MtaService
    {
        public static readonly List<string> Calls = new List<string>();
        /// <summary>The properties "configured on the platform"; tests or the host set them.</summary>
        public static readonly Dictionary<string, string> CustomProperties = new Dictionary<string, string>();

        internal static void Record(string call)
        {
            lock (Calls)
                Calls.Add(call);
            Debug.Log("MTA " + call);
        }

        public static void TrackBeginPage(string pageName)
        {
            Record("TrackBeginPage(" + pageName + ")");
        }

        public static void TrackEndPage(string pageName)
        {
            Record("TrackEndPage(" + pageName + ")");
        }

        public static void TrackCustomKVEvent(string eventId, Dictionary<string, string> properties)
        {
            Record("TrackCustomKVEvent(" + eventId + ", " + Umeng.Analytics.Format(properties) + ")");
        }

        public static void TrackCustomBeginKVEvent(string eventId, Dictionary<string, string> properties)
        {
            Record("TrackCustomBeginKVEvent(" + eventId + ", " + Umeng.Analytics.Format(properties) + ")");
        }

        public static void TrackCustomEndKVEvent(string eventId, Dictionary<string, string> properties)
        {
            Record("TrackCustomEndKVEvent(" + eventId + ", " + Umeng.Analytics.Format(properties) + ")");
        }

        public static string GetCustomProperty(string key)
        {
            string value;
            lock (CustomProperties)
                CustomProperties.TryGetValue(key, out value);
            Record("GetCustomProperty(" + key + ") = " + (value ?? "null"));
            return value;
        }
    }
}
