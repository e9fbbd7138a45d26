/*
 * Keeps one AssetBundleAgant per bundle name, resolves each bundle's transitive dependencies from
 * the platform manifest, and loads whatever is missing in dependency-list order with the requested
 * bundle last. The manifest has to be loaded first, because GetAllDependent returns nothing
 * without it, so Load calls InitManifest every time. Each owner object passed in is retained on
 * the bundle and on all its dependencies. UnLoadUnUse later disposes non-static bundles that have
 * no live owner left. Async loads run on LoadCoroutineObj because this class is not a
 * MonoBehaviour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


namespace DalroRen.Script.ResMgr
{
    public class ABManager : Singleton<ABManager>
    {
        /// <summary>
        /// Lookups ignore case, so main.ab and Main.AB share one entry.
        /// </summary>
        private readonly Dictionary<string, AssetBundleAgant> _abDic =
            new Dictionary<string, AssetBundleAgant>(StringComparer.OrdinalIgnoreCase);

        private AssetBundle _ManifestAB;
        private AssetBundleManifest _Manifest;
        
        /// <summary>
        /// Loads the manifest bundle once, synchronously and as static, so UnLoadUnUse never
        /// releases it. If that load fails, _Manifest stays null and the next call tries again.
        /// </summary>
        public AssetBundleManifest InitManifest()
        {
            if (null == _Manifest)
            {
                string resFolder = ResPathTool.Instance.GetPlatformResFolderName(Application.platform);
                ABLoader loader = new ABLoader(ResPathTool.Instance.LocalFilePath()+"/"+resFolder ,true);
                loader.SynLoad(new OnLoadComplate((AssetBundleAgant abAgant) => {
                    if (null != abAgant)
                    {
                        _ManifestAB = abAgant.m_AB;
                        _Manifest = _ManifestAB.LoadAsset("assetbundlemanifest") as AssetBundleManifest;
                    }
                }));
            }
            return _Manifest;
        }

        public void Load(string abPath, OnLoadComplate complate,UnityEngine.Object owner = null ,LoadMode mode = LoadMode.Syn)
        {
            abPath = FilePathTool.Instance.Normalization(abPath);
            InitManifest();

            // Only the lower-cased file name is used, both as the dictionary key and as the
            // manifest name, so assets/ui/Main.ab becomes main.ab.
            string abName = Path.GetFileName(abPath).ToLower();
            // An already loaded bundle calls back straight away, even when async mode was asked
            // for.
            if (_abDic.ContainsKey(abName))
            {
                Retain(abName, owner);
                complate(_abDic[abName]);
                return;
            }
            BeginLoad(abName, complate,owner ,mode);
        }



        //释放未被使用的资源
        public void UnLoadUnUse()
        {
            List<string> delList = new List<string>();
            // Matches are collected first and removed afterwards, because the dictionary can't
            // change while it is being enumerated. Reading m_IsInvalid also drops owners the
            // garbage collector has reclaimed.
            foreach (var keyvalue in _abDic)
            {
                if (!keyvalue.Value.m_IsStatic)
                {
                    if (keyvalue.Value.m_IsInvalid || keyvalue.Value.m_IsDispose)
                    {
                        delList.Add(keyvalue.Key);
                    }

                }
            }
            for (int i = 0; i < delList.Count; ++i)
            {
                _abDic[delList[i]].Dispose();
                _abDic.Remove(delList[i]);
            }
        }


        /// <summary>
        /// Adds refObj to the bundle and to every transitive dependency. Each dependency must
        /// already be in _abDic, since the indexer throws on a missing key. A bundle that is not
        /// loaded yet is ignored.
        /// </summary>
        public void Retain(string abName, UnityEngine.Object refObj)
        {
            AssetBundleAgant agant = null;
            _abDic.TryGetValue(abName, out agant);
            if (null != agant)
            {
                agant.Retain(refObj);
                List<string> deplist = new List<string>();
                GetAllDependent(abName, ref deplist);
                for (int i = 0; i < deplist.Count; i++)
                {
                    string depabname = deplist[i];
                    _abDic[depabname].Retain(refObj);
                }
            }
        }

        //判断一个AB有没有被进程常加载过
        public bool ABIsHas(string name)
        {
            return _abDic.ContainsKey(name);
        }

        public void AddabAgant(string name, AssetBundleAgant abAgant)
        {
            if (_abDic.ContainsKey(name))
                return;
            _abDic.Add(name, abAgant);
        }

        private void BeginLoad(string abName, OnLoadComplate complate, UnityEngine.Object owner, LoadMode mode)
        {

            var deplist = new List<string>();
            GetAllDependent(abName, ref deplist);
            deplist.Add(abName);
            // For A depending on B and B on C, the list is [B, C, A]. Entries that are already
            // loaded are retained for the owner and removed, with i stepped back so the next entry
            // isn't skipped, and the rest become full paths. The requested bundle stays last
            // because Load only gets here when it isn't loaded.
            for (int i = 0; i < deplist.Count; i++)
            {
                if (_abDic.ContainsKey(deplist[i]))
                {
                    Retain(deplist[i], owner);
                    deplist.RemoveAt(i);
                    i--;
                    continue;
                }
                string path = FilePathTool.Instance.Normalization(ResPathTool.Instance.LocalFilePath() + "/" + deplist[i]);
                deplist[i] = Path.GetFullPath(path);
            }

            if (LoadMode.Syn == mode)
            {
                ProcessSynLoad(deplist.ToArray(), complate, owner);
            }
            else if (LoadMode.Async == mode)
            {
                LoadCoroutineObj.Instance.StartCoroutine(ProcessAsyncLoad(deplist.ToArray(), complate,owner));
            }
        }

        /// <summary>
        /// Works depth first: a direct dependency is added, then its own dependencies. Names
        /// already in the list are skipped, which also ends cycles. For A depending on B and B on
        /// C, the list becomes [B, C].
        /// </summary>
        public void GetAllDependent(string abName, ref List<string> deplist)
        {
            if (null == _Manifest)
            {
                Debug.LogError("不存在 Mainfest!!!!!!!");
                return;
            }
            string[] depAbs = _Manifest.GetDirectDependencies(abName);
            for (int i = 0; i < depAbs.Length; ++i)
            {
                if (string.IsNullOrEmpty(depAbs[i]))
                    continue;
                if (deplist.Contains(depAbs[i]))
                    continue;
                deplist.Add(depAbs[i]);
                GetAllDependent(depAbs[i], ref deplist);
            }
        }

        /// <summary>
        /// Loads in list order, and each loaded bundle retains the owner. Only the last entry, the
        /// requested bundle, calls the caller's callback, and it passes null when that load fails.
        /// </summary>
        private void ProcessSynLoad(string[] paths, OnLoadComplate complate, UnityEngine.Object owner)
        {
            for (int i = 0; i < paths.Length; ++i)
            {
                ABLoader loader = new ABLoader(paths[i]);
                if (i != paths.Length - 1)
                {

                    // 依赖项
                    loader.SynLoad(new OnLoadComplate((agant) => {
                        if (null != agant)
                        {
                            agant.Retain(owner);
                        }
                    }));
                }
                else
                {
                    //主包
                    loader.SynLoad(new OnLoadComplate((agant) => {
                        if (null != agant)
                        {
                            agant.Retain(owner);
                        }
                        complate(agant);
                    }));
                }
            }
        }

        /// <summary>
        /// Uses the same order as the sync path, waiting for each load before starting the next.
        /// The exception is a bundle already being loaded by another request, which is not waited
        /// for.
        /// </summary>
        private System.Collections.IEnumerator ProcessAsyncLoad(string[] paths, OnLoadComplate complate, UnityEngine.Object owner)
        {
            for (int i = 0; i < paths.Length; ++i)
            {
                ABLoader loader = new ABLoader(paths[i]);
                if (i != paths.Length - 1)
                {
                    // 依赖项
                    yield return loader.CreateASyncLoad(new OnLoadComplate((agant) => {
                        if (null != agant)
                        {
                            agant.Retain(owner);
                        }
                    }));
                }
                else
                {
                   
                    //主包
                     yield return loader.CreateASyncLoad(new OnLoadComplate((agant) => {
                        if (null != agant)
                        {
                            agant.Retain(owner);
                        }
                        complate(agant);
                    }));
                }
            }
        }

    }
}
