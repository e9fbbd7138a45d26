/*
 * Holds a serializable list of key/value pairs mapping asset paths, as ResLoader passes them in
 * lowercase, to bundle hash names. It answers lookups both ways by linear search. One instance is
 * loaded from an asset bundle through ABManager in synchronous mode and cached in a static field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DalroRen.Script.ResMgr;
using UnityEngine;

public class AssetInfo:ScriptableObject
{
    [System.Serializable]
    public class Info
    {
        public string Key;
        public string Value;
    }

    public List<Info> InfoList = new List<Info>();

    public string LastChangeTime;

    /// <summary>
    /// Acts as an upsert, so Add never creates duplicate keys. It also stamps the change time.
    /// </summary>
    public void Add(string key,string value)
    {
        Info nInfo = InfoList.Find(a=>a.Key == key);
        if (nInfo == null)
        {
            nInfo = new Info();
            nInfo.Key = key;
            InfoList.Add(nInfo);
        }
        nInfo.Value = value;
        LastChangeTime = DateTime.Now.ToShortDateString()+ " "+ DateTime.Now.ToShortTimeString();
    }
    public void Delete(string key)
    {
        int index = InfoList.FindIndex(a => a.Key == key);
        if (index >= 0)
        {
            InfoList.RemoveAt(index);
        }
    }
    public string GetAssetPathHashCode(string key)
    {
        // Find returns null for an unknown key, so reading Value then throws a
        // NullReferenceException.
        return InfoList.Find(a => a.Key.Equals(key)).Value;
    }

    public string GetHashCodeAssetPath(string hashcode)
    {
       // If several keys share one hash, the first key in list order is returned. An unknown hash
       // throws as above.
       return InfoList.Find(a => a.Value.Equals(hashcode)).Key;
    }

    public int GetAssetCount() { return InfoList.Count; }

    public void Clear()
    {
        InfoList.Clear();
        LastChangeTime = "";
    }

    public void Refresh()
    {
        
    }

    private static AssetInfo _instance;
    public static AssetInfo GetInstance()
    {
        // _instance is set inside the callback. The new value is returned from this call only if
        // ABManager runs the callback before Load returns. Otherwise null comes back and the next
        // call tries again.
        if (null == _instance)
        {
            //从AB文件中加载AssetInfo文件
            Singleton<ABManager>.Instance.Load("b224ce71f5bbd2eae890588ac04d5a47.u3d", delegate (AssetBundleAgant a)
            {
                _instance = a.m_AB.LoadAsset("AssetInfo.asset") as AssetInfo;
            }, null, LoadMode.Syn);
        }
        return _instance;
    }
    

}
