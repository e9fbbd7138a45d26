// Stand-in for the JPush push SDK's Unity binding (JPush.JPushBinding) (stubs/Sdk): remembers the
// callback object, gives a registration id stable per device, and lets a test or the host deliver
// a push callback to that object through UnityPlayer.UnitySendMessage.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace JPush
{
    public static class JPushBinding
    {
        /// <summary>Name of the GameObject callbacks are sent to (set by Init).</summary>
        public static string GameObjectName;

        public static void Init(string gameObject)
        {
            GameObjectName = gameObject;
            Debug.Log("JPush Init " + gameObject);
        }

        /// <summary>19 hex digits derived from the device id, the same on every start of this device.</summary>
        public static string GetRegistrationId()
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes("jpush:" + SystemInfo.deviceUniqueIdentifier));
            return Convert.ToHexString(hash).ToLowerInvariant().Substring(0, 19);
        }

        /// <summary>
        /// Delivers a push callback (e.g. "OnReceiveMessage", "OnReceiveNotification",
        /// "OnOpenNotification") with its JSON to the Init object on the main thread.
        /// </summary>
        public static void SendCallback(string method, string json)
        {
            if (GameObjectName == null)
                throw new InvalidOperationException("JPushBinding.Init has not been called");
            com.unity3d.player.UnityPlayer.UnitySendMessage(GameObjectName, method, json);
        }
    }
}
