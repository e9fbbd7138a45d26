/*
 * Reads the device's hardware address in two ways. The public instance method asks the Android
 * side through Unity2Android. A private static method scans the network interfaces itself.
 */
using System.Net.NetworkInformation;
using UnityEngine;

public class MACAPI : MonoSingleton<MACAPI>
{
    protected override void Awake()
    {
        base.Awake();
        // Keeps the singleton's object alive across scene loads, so callers always reach the same
        // instance.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// 获取本机 MAC 地址
    /// </summary>
    /// <returns>本机 MAC 地址</returns>
    /// 
    public string GetMACAddress()
    {
        return (string)Unity2Android.Unity2AndroidFunc<string>("getMacAddress");
    }

    static string GetMacAddress()
    {
        string physicalAddress = "";
        NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

        foreach (NetworkInterface adapter in interfaces)
        {
            Debug.Log(adapter.Description);

            // An interface whose Description is "en0" wins outright. Otherwise the first interface
            // with a non-empty address is used. The result is hex digits without separators, or ""
            // when no interface has an address.
            if (adapter.Description == "en0")
            {
                physicalAddress = adapter.GetPhysicalAddress().ToString();
                break;
            }
            else
            {
                physicalAddress = adapter.GetPhysicalAddress().ToString();

                if (physicalAddress != "")
                {
                    break;
                }
            }
        }
        return physicalAddress;
    }
}
