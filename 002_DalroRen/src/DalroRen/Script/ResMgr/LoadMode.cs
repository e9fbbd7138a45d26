/*
 * How ABManager and ResLoader load a bundle: at once on the calling frame, or through a coroutine
 * on LoadCoroutineObj. OnLoadComplate receives the loaded bundle's agent, or null when it failed.
 */
namespace DalroRen.Script.ResMgr
{
    public enum LoadMode
    {
        Syn,
        Async
    }

    public delegate void OnLoadComplate(AssetBundleAgant abAgant);
}
