/*
 * Decides whether the client needs no update, a resource update or a full reinstall by comparing a
 * locally stored version with the server's version. Check first runs CheckAuditVersion, which
 * reads a JSON VersionInfo and writes download and backup URLs into UpdateSetting. Only if that
 * succeeds does Check fetch the server version and compare it with GetLocalVersion. Both version
 * reads load an AssetBundle holding a VersionConfig asset and unload it after copying VersionCode.
 * Coroutines run on the MonoBehaviour given to Check, and results come back through callbacks.
 * GetServerMD5List separately fetches the server's AssetBundleManifest.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace DalroRen.Script.Update
{
    public class CheckVersion : Singleton<CheckVersion>
    {
        /// <summary>
        /// Filled by JsonUtility, so the JSON keys must match these field names exactly, including
        /// case.
        /// </summary>
        public class VersionInfo
        {
            // ios粗略审核版本。
            public string ExamineUrl;

            //ios精细审核版本。
            public string download;

            // 完整版本号
            public string version;
        }

        /// <summary>
        /// 检查状态：
        /// NoUpdate 无更新；
        /// NeedUpdate 需要更新；
        /// NeedResetup 需要重新安装；
        /// Fail 检查失败
        /// </summary>
        public enum CheckState
        {
            /// <summary>
            /// Being the first member, Fail is also the default value of a CheckState.
            /// </summary>
            Fail,
            NoUpdate,
            NeedUpdate,
            NeedResetup
        }


        /// <summary>
        /// The requests are nested so the second starts only after the first completes, and each
        /// branch reports exactly one state to callback.
        /// </summary>
        public void Check(MonoBehaviour mono, System.Action<CheckState> callback)
        {
            //获取审核状态的版本号
            mono.StartCoroutine(CheckAuditVersion((b) =>
            {
                if (!b)
                {
                    callback(CheckVersion.CheckState.Fail);
                }
                else
                {
                    mono.StartCoroutine(GetServerVerCode(UpdateSetting.Instance.VersionCodeUrl, (versionCode) =>
                    {
                        // GetServerVerCode passes null on a download error, so that case is
                        // reported here as Fail.
                        if (string.IsNullOrEmpty(versionCode))
                        {
                            Debug.Log("获取远程版本号失败");
                            callback(CheckVersion.CheckState.Fail);
                            return;
                        }

                        //比较版本
                        string localVersion = GetLocalVersion();
                        // A missing local version file gives an empty string, which is treated as
                        // needing an update rather than as a failure.
                        if (string.IsNullOrEmpty(localVersion))
                        {
                            Debug.Log("本地没有版本号文件，需要完全更新");
                            callback(CheckVersion.CheckState.NeedUpdate);
                            return;
                        }

                        Debug.Log("本地版本号：" + localVersion);
                        Debug.Log("远程版本号：" + versionCode);

                        // Any textual difference counts as a change, with no numeric ordering, so
                        // a remote "1.2.2" against a local "1.2.3" still leads to an update.
                        if (versionCode != localVersion)
                        {
                            // Only the first dot-separated segment chooses the state: local
                            // "1.4.0" against remote "2.0.0" gives NeedResetup, and against
                            // "1.5.0" gives NeedUpdate.
                            string[] newVersion = versionCode.Split('.');
                            string[] oldVersion = localVersion.Split('.');

                            //需要重新打包
                            if (oldVersion[0] != newVersion[0])
                            {
                                callback(CheckVersion.CheckState.NeedResetup);
                            }
                            else
                            {
                                callback(CheckVersion.CheckState.NeedUpdate);
                            }

                            return;
                        }

                        callback(CheckVersion.CheckState.NoUpdate);
                    }));
                }
            }));
        }

        // 获取远程服务器上的精细上架版本。
        public IEnumerator CheckAuditVersion(System.Action<bool> callback)
        {
            WWW request = new WWW(UpdateSetting.Instance.AuditVersionFileUrl);

            yield return request;

            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("获取远程版本号异常:" + request.error);
                Debug.LogError(request.url);
                request.Dispose();
                callback(false);
                yield break;
            }

            // The response text is parsed as one VersionInfo object.
            var info = JsonUtility.FromJson<VersionInfo>(request.text);

            Debug.Log("获取远程审核版本号" + info.version + ":" + request.url);
            request.Dispose();

            string localVersion = GetLocalVersion();
            Debug.Log("获取本地版本号" + localVersion);

            // The backup resource root is switched to ExamineUrl only when the installed version
            // equals the audited version; DownLoadUrl is set in either case.
            if (localVersion.Equals(info.version))
            {
                UpdateSetting.Instance.BackupResServerRoot = info.ExamineUrl;
            }

            UpdateSetting.Instance.DownLoadUrl = info.download;

            callback(true);
        }

        /// <summary>  
        /// 获取服务器端版本  
        /// </summary>  
        /// <param name="url"></param>  
        public IEnumerator GetServerVerCode(string url, System.Action<string> callBack)
        {
            WWW request = new WWW(url);
            yield return request;
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("获取版本号异常:" + request.error);
                Debug.LogError(url);
                callBack(null);
                yield break;
            }

            Debug.Log("获取版本号chengong:" + request.url);


            // The server's version file arrives as AssetBundle bytes, so the bundle is loaded from
            // memory to read its VersionConfig.
            AssetBundle ab = AssetBundle.LoadFromMemory(request.bytes);

            VersionConfig config = ab.LoadAsset<VersionConfig>("versionconfig.asset");

            string serverVersion = config.VersionCode;

            // Unload(true) also destroys the loaded VersionConfig, so it comes only after
            // VersionCode has been copied into serverVersion.
            ab.Unload(true);

            request.Dispose();
            callBack(serverVersion);
        }

        public string GetLocalVersion()
        {
            string localfilepath = ResPathTool.Instance.LocalFilePath() + "/" + UpdateSetting.Instance.VersionFileName;

            if (!File.Exists(localfilepath))
            {
                // Both callers treat the empty string as "no local version".
                return "";
            }

            using (FileStream fs = File.Open(localfilepath, FileMode.Open))
            {
                byte[] fsbyte = new byte[fs.Length];
                // Reads the whole file in one call into a buffer sized to the stream length.
                fs.Read(fsbyte, 0, fsbyte.Length);


                AssetBundle ab = AssetBundle.LoadFromMemory(fsbyte);
                VersionConfig config = ab.LoadAsset<VersionConfig>("VersionConfig");

                string version = config.VersionCode;

                ab.Unload(true);

                return version;
            }
        }



        // 获取服务器的MD5文件列表:计算依赖关系，Manifest
        public IEnumerator GetServerMD5List(string url, System.Action<AssetBundleManifest> callBack)
        {
            WWW request = new WWW(url);
            yield return request;

            //获取MD5列表异常
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("获取MD5列表异常:" + request.error);
                callBack(null);
                yield break;
            }

            AssetBundle ab = AssetBundle.LoadFromMemory(request.bytes);

            //cannot be loaded if it has been unloaded.  You can not load a file that has been unloaded.
            AssetBundleManifest serverManifest = ab.LoadAsset<AssetBundleManifest>("assetbundlemanifest");

            //参数改为false   因为如果Destroy了，AssetBundleMenifest就会变为空。其他地方都是true。
            ab.Unload(false);

            request.Dispose();
            // The callback receives null on a download error, and otherwise the manifest that
            // outlives the unloaded bundle.
            callBack(serverManifest);
        }
    }
}
