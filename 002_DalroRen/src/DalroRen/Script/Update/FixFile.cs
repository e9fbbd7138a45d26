/*
 * Hot update of the bundles: compares each bundle of the server's manifest with the local file's
 * MD5 and downloads those that differ into the local resource folder, then the manifest bundle and
 * the version bundle last, so an interrupted update is retried on the next start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DalroRen.Script.Tools;
using UnityEngine;
using UnityEngine.Networking;

namespace DalroRen.Script.Update
{
    /// <summary>
    /// Keeps the running DownloadFiles in Download between calls, so a caller can poll its progress
    /// or attach callbacks after Fix returns NeedFix.
    /// </summary>
    public class FixFile : Singleton<FixFile>
    {
        public enum State
        {
            NeedFix,
            NoNeedFix,
            Fixing
        }

        public DownloadFiles Download;

        public State Fix(string serverRoot, AssetBundleManifest serverManifest)
        {
            // While a previous download is still running, Fix starts nothing and reports Fixing; a
            // finished or failed one is replaced by the next call that finds differences.
            if (Download != null && !Download.IsDone)
            {
                return State.Fixing;
            }
            if (serverManifest == null)
            {
                return State.NoNeedFix;
            }
            string localPath = ResPathTool.Instance.LocalFilePath();
            string versionFile = UpdateSetting.Instance.VersionFileName;
            List<string> files = new List<string>();
            foreach (string abName in serverManifest.GetAllAssetBundles())
            {
                string path = localPath + "/" + abName;
                // A bundle that is missing locally counts as changed without hashing; otherwise
                // the local MD5 string must equal the text of the manifest hash exactly.
                if (!File.Exists(path) || MD5Tool.Instance.GetMD5(path) != serverManifest.GetAssetBundleHash(abName).ToString())
                {
                    files.Add(abName);
                }
            }
            // With nothing changed, the manifest bundle and the version file are not downloaded
            // either.
            if (files.Count == 0)
            {
                return State.NoNeedFix;
            }
            // Example on Android: changed bundles [ui, <version file>, audio] become [ui, audio,
            // Android, <version file>], with the manifest bundle, named after the platform folder,
            // just before the version file.
            files.Remove(versionFile);
            files.Add(ResPathTool.Instance.GetPlatformResFolderName(Application.platform));
            files.Add(versionFile);
            Download = new DownloadFiles(serverRoot, localPath, files);
            // Run waits one frame before its first request, so callbacks set on Download right
            // after this call still see every file.
            CoroutineInstance.Instance.DoCoroutine(Download.Run());
            return State.NeedFix;
        }
    }

    // 逐个下载文件，每个文件成功或失败都回调 (url, 本地路径或错误)
    public class DownloadFiles
    {
        public Action<string, string> m_OnSuccess;
        public Action<string, string> m_OnFailed;
        public Action<string, string> m_OnAllSuccess;
        /// <summary>
        /// CurProgress counts the files written out of Total; after a failure IsDone is true while
        /// CurProgress stays below Total, so IsDone alone does not mean success.
        /// </summary>
        public int CurProgress;
        public int Total;
        public bool IsDone;
        private readonly string _serverRoot;
        private readonly string _localPath;
        private readonly List<string> _files;

        public DownloadFiles(string serverRoot, string localPath, List<string> files)
        {
            _serverRoot = serverRoot;
            _localPath = localPath;
            _files = files;
            Total = files.Count;
        }

        public IEnumerator Run()
        {
            // 等一帧，调用方先挂上回调
            yield return null;
            Directory.CreateDirectory(_localPath);
            foreach (string file in _files)
            {
                string url = _serverRoot + "/" + file;
                UnityWebRequest request = UnityWebRequest.Get(url);
                // The first failed request ends the run: later files are skipped, files already
                // written stay on disk and m_OnAllSuccess is not called.
                yield return request.SendWebRequest();
                if (request.isNetworkError || request.isHttpError)
                {
                    IsDone = true;
                    m_OnFailed?.Invoke(url, request.error);
                    yield break;
                }
                string path = _localPath + "/" + file;
                // Replaces any existing local file of that name with the downloaded bytes.
                File.WriteAllBytes(path, request.downloadHandler.data);
                CurProgress++;
                m_OnSuccess?.Invoke(url, path);
            }
            IsDone = true;
            // Unlike the per-file callbacks, this one receives the server root and the local
            // folder.
            m_OnAllSuccess?.Invoke(_serverRoot, _localPath);
        }
    }
}
