// Stand-in for the Android side of the player (com.unity3d.player.UnityPlayer, its activity) and the
// Java classes the code constructs (java.lang.String, java.util.Properties) (stubs/Sdk), reached
// through the engine stand-in's AndroidJavaClass/AndroidJavaObject bridge.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using UnityEngine;

namespace com.unity3d.player
{
    public static class UnityPlayer
    {
        public static UnityPlayerActivity currentActivity = new UnityPlayerActivity();

        /// <summary>Java's way into C#: SendMessage(method, arg) on the named object, on the main thread.</summary>
        public static void UnitySendMessage(string objectName, string methodName, string arg)
        {
            FrameDriver.Post(() => GameObject.Find(objectName).SendMessage(methodName, arg));
        }
    }

    /// <summary>The game's activity: the methods Unity2Android calls by name.</summary>
    public class UnityPlayerActivity
    {
        /// <summary>Starts the MTA SDK (MtaSdkMananger.Init).</summary>
        public void InitMtaSdk(string appKey, string channel, bool debugEnable)
        {
            com.tencent.mta.MtaService.Record("InitMtaSdk(" + appKey + ", " + channel + ", " + debugEnable + ")");
        }

        /// <summary>Asks WeChat for authorisation; the user agrees and WXAPI.onCode gets a fresh code.</summary>
        public void WXReqLogin()
        {
            string code = Guid.NewGuid().ToString("N");
            Debug.Log("Android WXReqLogin -> code " + code);
            UnityPlayer.UnitySendMessage("WXAPI", "onCode", code);
        }

        /// <summary>This machine's MAC address (first active non-loopback interface), as AA:BB:CC:DD:EE:FF.</summary>
        public string getMacAddress()
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length > 0)
                .OrderBy(n => n.OperationalStatus == OperationalStatus.Up ? 0 : 1)
                .FirstOrDefault();
            return nic == null ? "" : string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// Java calling Unity2Android.Android2Unity(actionName, arg) on the "Unity2Android" object,
        /// on the main thread (for the host or tests).
        /// </summary>
        public static void Android2Unity(string actionName, string arg)
        {
            FrameDriver.Post(() =>
            {
                foreach (var mb in GameObject.Find("Unity2Android").GetComponents<MonoBehaviour>())
                {
                    var m = mb.GetType().GetMethod("Android2Unity", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    m?.Invoke(mb, new object[] { actionName, arg });
                }
            });
        }
    }
}

namespace java.lang
{
    public class String
    {
        public readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value;
        }
    }
}

namespace java.util
{
    public class Properties
    {
        public readonly Dictionary<string, string> Entries = new Dictionary<string, string>();

        public object setProperty(object key, object value)
        {
            string k = key?.ToString();
            Entries.TryGetValue(k, out var old);
            Entries[k] = value?.ToString();
            return old;
        }
    }
}
