/*
 * Loads game objects by asset path or by bundle hash and passes them to a callback. Load
 * lowercases the path, maps it to a hash through AssetInfo, and asks ABManager for that bundle. It
 * then takes the asset by file name, or falls back to Resources when no bundle arrives. Scene
 * bundles give a null callback because their content is not loaded as an asset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DalroRen.Script.ResMgr;
using UnityEngine;

public class ResLoader : MonoSingleton<ResLoader>
{
    /// <summary>
    /// In the editor, Load does nothing and never calls back unless this is true.
    /// </summary>
    public bool LoadABOnEditor = false;
    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// 按Hash名字加载
    /// </summary>
    /// <param name="hashCode"></param>
    /// <param name="callback"></param>
    /// <param name="owner"></param>
    /// <param name="mode"></param>
    public void LoadByHash(string hashCode, Action<UnityEngine.Object> callback, UnityEngine.Object owner = null, LoadMode mode = LoadMode.Syn)
    {
        Singleton<ABManager>.Instance.Load(hashCode, delegate (AssetBundleAgant a)
        {
            // A null bundle ends here with no callback; only Load has a Resources fallback.
            if (a != null)
            {
                if (!a.m_AB.isStreamedSceneAssetBundle)
                {
                    // Reverse lookup: the hash gives back the stored path, and its file name is
                    // the asset name inside the bundle.
                    var tPath = AssetInfo.GetInstance().GetHashCodeAssetPath(hashCode);
                    callback(a.m_AB.LoadAsset(Path.GetFileName(tPath)));
                }
                else
                {
                    Debug.Log("场景AB " + a.m_ABName+" 加载完毕");
                    callback(null);
                }
            }
        }, owner, mode);
    }

    /// <summary>
    /// 加载预制也参数是预制体的路径或者名字
    /// </summary>
    /// <param name="pathOrName">预制体路径或者名字</param>
    /// <param name="callback"></param>
    public void Load(string pathOrName, Action<UnityEngine.Object> callback, UnityEngine.Object owner = null,LoadMode mode = LoadMode.Syn)
    {
        // Lowercasing is needed because index keys are compared exactly. For example,
        // "Prefab/UI/Login" becomes "prefab/ui/login", and the asset is then loaded as "login".
        pathOrName = pathOrName.ToLower();

        if (LoadABOnEditor || !Application.isEditor)
        {
            // A path missing from the index throws here, before any bundle is requested.
            string Key = AssetInfo.GetInstance().GetAssetPathHashCode(pathOrName);

            //AB存在，从AB中获取资源
            Singleton<ABManager>.Instance.Load(Key, delegate (AssetBundleAgant a)
            {
                //调用外部逻辑，使用加载后的结果
                if (a != null)
                {
                    if (!a.m_AB.isStreamedSceneAssetBundle)
                    {
                        callback(a.m_AB.LoadAsset(Path.GetFileName(pathOrName)));
                    }
                    else
                    {
                        Debug.Log("场景AB " + a.m_ABName + " 加载完毕");
                        callback(null);
                    }
                }
                else
                {
                    //AB不存在，加载本体
                    if (mode == LoadMode.Syn)
                    {
                        // Resources is given the whole lowercased path, not just the file name.
                        var tObj = LoadFromResourcesBySyn(pathOrName);
                        callback(tObj);
                    }
                    else if (mode == LoadMode.Async)
                    {
                        // Runs on LoadCoroutineObj's instance; the callback fires when the request
                        // completes. Modes other than Syn and Async get no callback.
                        LoadCoroutineObj.Instance.StartCoroutine(LoadFromResourcesByAsync(pathOrName,callback));
                        
                    }
                }
            }, owner, mode);
        }
      
        
    }

    private UnityEngine.Object LoadFromResourcesBySyn(string pathOrName)
    {
       return Resources.Load(pathOrName);
    }

    private IEnumerator LoadFromResourcesByAsync(string pathOrName, Action<UnityEngine.Object> callback)
    {
        var request = Resources.LoadAsync(pathOrName);
        yield return request;
        // After the yield the request has completed. A missing resource still arrives here, as a
        // null asset.
        if (request.isDone)
        {
            callback(request.asset);
        }
        else
        {
            throw new System.Exception("异步加载Res资源失败 " + pathOrName);
        }
           
    }

    
}
