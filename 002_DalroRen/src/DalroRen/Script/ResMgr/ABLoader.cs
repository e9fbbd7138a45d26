/*
 * Loads one AssetBundle file from disk, either at once or as a coroutine, wraps the result in an
 * AssetBundleAgant that records the load time in milliseconds, and registers it with ABManager
 * before handing it to the callback. A missing file or a failed load gives the callback null
 * instead. Async loads of the same bundle name are merged through a shared table, and ASyncTask
 * passes the one result to every waiting callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
namespace DalroRen.Script.ResMgr {
 

    public class ABLoader {

        /// <summary>
        /// _Name is the file name part of the path, so a path ending in /ui/main.ab gives main.ab,
        /// and it is the key under which ABManager stores the agent.
        /// </summary>
        string _path;
        string _Name;
        bool _isStasic = false;
        public ABLoader(string path, bool isStatic = false) {
            _path = path;
            _Name = Path.GetFileName(_path);
            _isStasic = isStatic;
        }

        //同步方式加载
        public void SynLoad(OnLoadComplate complate) {
            if (!File.Exists(_path)) {
                Debug.LogError("不存在 AssetBundle :" + _path);
                if (null != complate) {
                    complate(null);
                }
                return;
            }
            int ticket1 = System.Environment.TickCount;
            AssetBundle ab = AssetBundle.LoadFromFile(_path);

            int ticket2 = System.Environment.TickCount;

            if (null == ab) {
                if (null != complate) {
                    complate(null);
                }
                return;
            }
            AssetBundleAgant abAgant = new AssetBundleAgant(_Name, ab, ticket2 - ticket1, _isStasic);
            // AddabAgant keeps the first agent stored under a name, so if the name is already
            // registered the new agent still reaches the callback but is not stored.
            ABManager.Instance.AddabAgant(_Name, abAgant);
            if (null != complate) {
                complate(abAgant);
            }
        }

        //异步加载 
        //AB包依赖链太长 导致异步加载既当于同步加载
        static Dictionary<string, ASyncTask> _ASyncDic = new Dictionary<string, ASyncTask>();
        /// <summary>
        /// The table is shared by all loaders and keyed by bundle file name. A second request for a
        /// name already in flight only adds its callback and ends at once, so a caller yielding on
        /// it moves on before the bundle exists. Its callback runs when the first load finishes,
        /// and the entry is removed afterwards so a later request loads again.
        /// </summary>
        public IEnumerator CreateASyncLoad(OnLoadComplate complate) {
            if (_ASyncDic.ContainsKey(_Name)) {
                _ASyncDic[_Name].AddCallBack(complate);
                yield break;
            }
            _ASyncDic.Add(_Name, new ASyncTask(_Name, complate));

            yield return AsyncLoad(_ASyncDic[_Name].Execute);
            _ASyncDic.Remove(_Name);
        }

        public IEnumerator AsyncLoad(OnLoadComplate complate) {
            if (!File.Exists(_path)) {
                Debug.LogError("不存在 AssetBundle :" + _path);
                if (null != complate) {
                    complate(null);
                }
                yield break;
            }

            int ticket1 = System.Environment.TickCount;

            AssetBundleCreateRequest abcReq = AssetBundle.LoadFromFileAsync(_path);
            yield return abcReq;

            int ticket2 = System.Environment.TickCount;

            if (!(null != abcReq.assetBundle && abcReq.isDone)) {
                if (null != complate) {
                    complate(null);
                }
                Debug.LogError("读取AB异常 :" + _path);
                yield break;
            }
            
            AssetBundleAgant abAgant = new AssetBundleAgant(_Name, abcReq.assetBundle, ticket2-ticket1, _isStasic);
            ABManager.Instance.AddabAgant(_Name, abAgant);
            if (null != complate) {
                complate(abAgant);
            }
        }
    }

    public class ASyncTask {
        public readonly string _abName;
        List<OnLoadComplate> _callBacks;

        public ASyncTask(string abName, OnLoadComplate oncomplate) {
            _abName = abName;
            _callBacks = new List<OnLoadComplate>();
            AddCallBack(oncomplate);
        }

        public void AddCallBack(OnLoadComplate oncomplate) {
            _callBacks.Add(oncomplate);
        }

        /// <summary>
        /// Each callback runs in its own try, so an exception in one is logged and the rest still
        /// receive the agent.
        /// </summary>
        public void Execute(AssetBundleAgant agant) {
            for (int i = 0; i < _callBacks.Count; ++i) {
                try {
                    _callBacks[i](agant);
                }
                catch (System.Exception e) {
                    Debug.LogError(e);
                }
            }
        }

    }
}
