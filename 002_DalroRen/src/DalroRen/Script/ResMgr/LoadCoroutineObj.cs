/*
 * Gives non-MonoBehaviour code a place to start coroutines. The first access creates a GameObject
 * that is kept across scene loads and attaches this component to it, and later accesses reuse it.
 */
using UnityEngine;
namespace DalroRen.Script.ResMgr
{
    public class LoadCoroutineObj : MonoBehaviour
    {
        //单例 具体看casce framework
        private static LoadCoroutineObj _instance;
        public static LoadCoroutineObj Instance
        {
            get
            {
                if ( _instance == null)
                    {
                        var go = new GameObject();
                        go.name = "别删我，我只想安安静静做个GO";
                        DontDestroyOnLoad(go);
                        _instance = go.AddComponent< LoadCoroutineObj>();
                    }
             return _instance;
            }
        }

        void Start() { }
        void Update() { }
        void OnDestory(){ _instance = null;}
    }
}
