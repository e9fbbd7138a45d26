/*
 * Wraps one loaded AssetBundle with a list of weak references to the objects using it, so the
 * owner count falls as owners are garbage collected rather than through explicit release calls.
 * ABManager reads m_IsInvalid and calls Dispose to unload unused bundles. Static agents always
 * report valid and ignore Dispose.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DalroRen.Script.ResMgr
{
    public class AssetBundleAgant
    {
        private readonly AssetBundle _AB;
        private float _StartTime;
        private bool _IsDispose = false;
        private string _ABName;
        private bool _isStatic;
        private int _loadUseTime;

       
        /// <summary>
        /// The references are weak, so holding an owner here never keeps it alive.
        /// </summary>
        private readonly List<System.WeakReference> _References = new List<System.WeakReference>();

        public string m_ABName
        {
            get
            {
                return _ABName;
            }
        }

        public bool m_IsInvalid
        {
            get
            {
                // Static bundles, such as the manifest, are never invalid whatever their owner
                // count.
                if (_isStatic)
                    return false;
                return UpdateReference() == 0;
            }
        }
        public int m_CurRefCount
        {
            get
            {
                return UpdateReference();
            }
        }
        public bool m_IsDispose
        {
            get { return _IsDispose; }
        }

        public bool m_IsStatic
        {
            get { return _isStatic; }
        }

        public AssetBundle m_AB
        {
            get
            {
                return _AB;
            }
        }
        public int m_LoadUseTime
        {
            get
            {
                return _loadUseTime;
            }
        }

        public AssetBundleAgant(string abName, AssetBundle ab, int loadUseTime, bool isStatic = false)
        {
            _AB = ab;
            _ABName = abName;
            _StartTime = Time.time;
            _loadUseTime = loadUseTime;
            _isStatic = isStatic;
        }

        public void ASyncLoadAsset(OnAyncLoadOver onLoadOver)
        {
            LoadCoroutineObj.Instance.StartCoroutine(ProcessAsyncLoad(onLoadOver));
        }

        private IEnumerator ProcessAsyncLoad(OnAyncLoadOver onLoadOver)
        {
            // Requests the asset whose name equals the bundle name.
            AssetBundleRequest request = _AB.LoadAssetAsync(_ABName);
            yield return request;
            if (!request.isDone)
            {
                onLoadOver.Invoke(null);
            }else{
                onLoadOver.Invoke(request.asset);
            }
        }

        //引用只包含ResLoader ABManager 资源使用者，并且这个资源使用者对象要不为null
        public void Retain(Object owner)
        {
            // Unity's null check is also true for destroyed objects, so they are never added. The
            // same instance is stored only once.
            if (owner == null)
                return;

            for (int i = 0; i < _References.Count; ++i)
            {
                if (owner == _References[i].Target)
                {
                    return;
                }
            }
            var res = new System.WeakReference(owner);
            _References.Add(res);
        }

        //计算引用次数
        private int UpdateReference()
        {
            // A reference whose Target is null has been collected and is removed, with i stepped
            // back to stay on the shifted entry. A destroyed Unity object still counts until it is
            // collected.
            for (int i = 0; i < _References.Count; ++i)
            {
                var obj = _References[i].Target;
                if (obj == null)
                {
                    _References.RemoveAt(i);
                    i--;
                }
            }
            return _References.Count;
        }



        public void Dispose()
        {
            if (_isStatic )
            {
                return;
            }

            if (null != _AB)
            {
                // Unload(true) also destroys assets already loaded from the bundle.
                _AB.Unload(true);
            }
            _IsDispose = true;
        }

        public delegate void OnAyncLoadOver(Object asset);
    }
}
