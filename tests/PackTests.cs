using System.IO;
using System.IO.Compression;
using DalroRen.Script.ResMgr;
using DalroRen.Script.Tools;
using UnityEngine;
using Xunit;

// M4 through the pack: ResLoader in-process on the released bundles, found through the packed AssetInfo index and manifest.
[Collection("engine")]
public class PackTests
{
    [Fact]
    public void PackedIndexServesResLoader()
    {
        FrameDriver.Init(GameProcess.NewTemp("m4"));
        string local = ResPathTool.Instance.LocalFilePath();
        ZipFile.ExtractToDirectory(Path.Combine(GameProcess.Packed, "player", "StreamingAssets", "Android.zip"), local);

        TextAsset config = null;
        GameObject view = null;
        ResLoader.Instance.Load("config/music_config.json", o => config = o as TextAsset);
        ResLoader.Instance.Load("UI/LoginView.prefab", o => view = o as GameObject);
        Assert.Contains("song_01.mp3", config.text);
        Assert.Equal("loginview", view.name);

        // The manifest lists every bundle with the MD5 of its file, as the hot update compares them.
        AssetBundleManifest manifest = ABManager.Instance.InitManifest();
        Assert.Equal(Directory.GetFiles(local).Length - 1, manifest.GetAllAssetBundles().Length);
        foreach (string name in manifest.GetAllAssetBundles())
        {
            Assert.Equal(MD5Tool.Instance.GetMD5(Path.Combine(local, name)), manifest.GetAssetBundleHash(name).ToString());
        }
    }
}
