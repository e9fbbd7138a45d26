/*
 * First start: reads the packed StreamingAssets/<platform>.zip through WWW and unzips it into the
 * local resource folder. ReleaseProgress and DecompressionProgress (0-100) tell UpdateBoot how far
 * each step is; both are -1 while that step is not running.
 */
using System;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

namespace DalroRen.Script.Update
{
    public class ReleaseStreamingAssets : Singleton<ReleaseStreamingAssets>
    {
        public float ReleaseProgress = -1;
        public float DecompressionProgress = -1;

        //本地没有版本号文件就是首次安装
        public bool IsFirstSetup
        {
            get
            {
                return !File.Exists(ResPathTool.Instance.LocalFilePath() + "/" + UpdateSetting.Instance.VersionFileName);
            }
        }

        public void ReleaseAssets(MonoBehaviour mono, Action onComplete)
        {
            // The coroutine runs on the given behaviour; if that object is destroyed or
            // deactivated before the end, the release stops and onComplete is never called.
            mono.StartCoroutine(Release(onComplete));
        }

        private IEnumerator Release(Action onComplete)
        {
            string folder = ResPathTool.Instance.GetPlatformResFolderName(Application.platform);
            WWW www = new WWW(ResPathTool.Instance.StreamingAssetsPath + "/" + folder + ".zip");
            ReleaseProgress = 0;
            while (!www.isDone)
            {
                // WWW reports progress from 0 to 1, scaled here to 0 to 100; for example, 0.42
                // becomes 42.
                ReleaseProgress = www.progress * 100;
                yield return null;
            }
            ReleaseProgress = -1;
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError("释放资源失败:" + www.error);
                // onComplete is called on failure too, so the callback alone does not tell whether
                // anything was released.
                onComplete();
                yield break;
            }
            string localPath = ResPathTool.Instance.LocalFilePath();
            Directory.CreateDirectory(localPath);
            DecompressionProgress = 0;
            using (ZipFile zip = new ZipFile(new MemoryStream(www.bytes)))
            {
                long done = 0;
                foreach (ZipEntry entry in zip)
                {
                    // Directory entries write nothing but still advance the progress, since the
                    // count below covers every entry.
                    if (entry.IsFile)
                    {
                        string path = Path.Combine(localPath, entry.Name);
                        // Creates the entry's subfolders first, since File.Create does not create
                        // missing directories.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        using (Stream input = zip.GetInputStream(entry))
                        using (FileStream output = File.Create(path))
                        {
                            input.CopyTo(output);
                        }
                    }
                    // One entry is handled per frame: with 8 entries the progress goes 12.5, 25
                    // and so on up to 100; the float literal keeps the division from truncating.
                    DecompressionProgress = ++done * 100f / zip.Count;
                    yield return null;
                }
            }
            www.Dispose();
            DecompressionProgress = -1;
            onComplete();
        }
    }
}
