/*
 * Paths of the resource folders: the packed StreamingAssets as a URL for WWW, the local folder
 * under persistentDataPath that holds the released and downloaded bundles, and the per-platform
 * folder name that both the local folder and the update server use.
 */
using UnityEngine;

public class ResPathTool : Singleton<ResPathTool>
{
    public string StreamingAssetsPath
    {
        get
        {
            string path = Application.streamingAssetsPath;
            return path.Contains("://") ? path : "file://" + path;
        }
    }

    public string LocalFilePath()
    {
        return Application.persistentDataPath + GetPlatformResSubPath(Application.platform);
    }

    public string GetPlatformResFolderName(RuntimePlatform platform)
    {
        switch (platform)
        {
            case RuntimePlatform.Android:
                return "Android";
            case RuntimePlatform.IPhonePlayer:
                return "IOS";
            default:
                return platform.ToString();
        }
    }

    public string GetPlatformResSubPath(RuntimePlatform platform)
    {
        return "/" + GetPlatformResFolderName(platform);
    }

    public string ServerFilePath(string url)
    {
        return url + GetPlatformResSubPath(Application.platform);
    }
}
