/*
 * Checks helpers that callers use without a running engine: checksums, a reversible byte
 * transform, Bezier sampling, deep copy, path normalising, JSON array wrapping, version and
 * channel config, and a two-way asset index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DalroRen.Script.Tools;
using JPush;
using UnityEngine;
using Xunit;

// M11: the engine-side helpers that callers use without a running engine.
public class HelperTests
{
    [Fact]
    public void Crc32GivesTheStandardCheckValue()
    {
        // Pins the widely used CRC-32 check value for the ASCII digits one to nine.
        Assert.Equal(0xCBF43926L, CRC32.GetCRC32(Encoding.ASCII.GetBytes("123456789")));
    }

    [Fact]
    public void Md5ToolHashesAFileAsLowercaseHex()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "abc");
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Tool.Instance.GetMD5(path));
        File.Delete(path);
    }

    [Fact]
    public void EncryptionRoundTripsAndChangesTheBytes()
    {
        byte[] plain = { 1, 2, 3, 250 };
        // A clone goes in so plain keeps the original bytes even if Encryption changes its
        // argument.
        byte[] secret = EncryptionTool.Instance.Encryption((byte[])plain.Clone());
        // The exact output is pinned before the round trip is checked.
        Assert.Equal(new byte[] { 5, 252, 253, 254 }, secret);
        Assert.Equal(plain, EncryptionTool.Instance.Decryption(secret));
    }

    [Fact]
    public void BezierPathRunsFromFirstToLastPoint()
    {
        var two = new[] { Vector3.zero, Vector3.one };
        // With two points the helper hands back the very same array, not a sampled copy.
        Assert.Same(two, BezierTool.GetPath(two));

        var three = BezierTool.GetPath(new[] { new Vector3(0, 0, 0), new Vector3(1, 2, 0), new Vector3(2, 0, 0) }, 4);
        // Four segments give five points: the count is segments plus one, with the first and last
        // points included.
        Assert.Equal(5, three.Length);
        Assert.Equal(new Vector3(1, 2, 0), three[2]);
        Assert.Equal(new Vector3(2, 0, 0), three[4]);

        var four = BezierTool.GetPath(new[] { new Vector3(0, 0, 0), new Vector3(0, 2, 0), new Vector3(2, 2, 0), new Vector3(2, 0, 0) }, 2);
        Assert.Equal(new Vector3(0, 0, 0), four[0]);
        // At t = 0.5 a cubic curve weighs its points 1/8, 3/8, 3/8, 1/8, so x = 0.75 + 0.25 = 1
        // and y = 0.75 + 0.75 = 1.5.
        Assert.Equal(new Vector3(1, 1.5f, 0), four[1]);
        Assert.Equal(new Vector3(2, 0, 0), four[2]);
    }

    [Serializable]
    class Sample
    {
        public List<string> Names = new List<string>();
    }

    [Fact]
    public void DeepCopyCopiesNestedObjects()
    {
        var original = new Sample();
        original.Names.Add("a");
        var copy = (Sample)DeepCopy.Copy(original);
        // Different list instances with equal contents show the nested list was copied, not
        // shared.
        Assert.NotSame(original.Names, copy.Names);
        Assert.Equal(original.Names, copy.Names);
    }

    [Fact]
    public void FilePathToolNormalisesSeparators()
    {
        // Runs of backslashes, single backslashes and doubled slashes each collapse to one forward
        // slash.
        Assert.Equal("a/b/c/d", FilePathTool.Instance.Normalization(@"a\\b\c//d"));
    }

    [Serializable]
    public class Item
    {
        public int Id;
        public string Name;
    }

    [Fact]
    public void JsonHelperRoundTripsArraysAndLists()
    {
        var items = new List<Item> { new Item { Id = 1, Name = "x" }, new Item { Id = 2, Name = "y" } };
        string json = JsonHelper.ToJson(items);
        // The list is wrapped in an object under an Items key, and FromJson unwraps it.
        Assert.Contains("\"Items\"", json);
        Item[] back = JsonHelper.FromJson<Item>(json);
        Assert.Equal(2, back.Length);
        Assert.Equal("y", back[1].Name);
        Assert.Equal(1, JsonHelper.FromJson<Item>(JsonHelper.ToJson(back, true))[0].Id);
    }

    [Fact]
    public void VersionConfigFormatsAndClones()
    {
        var config = new VersionConfig { Code1 = 1, Code2 = 4, Code3 = 0 };
        VersionConfig copy = config.clone();
        Assert.NotSame(config, copy);
        Assert.Equal("1.4.0", copy.VersionCode);
    }

    [Fact]
    public void CurrentChannelPicksTheFirstSelected()
    {
        var config = new ShareConfig();
        // With no channels, a default channel with an empty ad id comes back.
        Assert.Equal("", config.CurrentChannel.RewardAdCodeId);
        config.channels.Add(new Channel { ChannelName = "A" });
        Assert.Equal("A", config.CurrentChannel.ChannelName);
        config.channels.Add(new Channel { ChannelName = "B", Selected = true });
        config.channels.Add(new Channel { ChannelName = "C", Selected = true });
        // With no channel selected the first is used, and of several selected channels the
        // earliest wins.
        Assert.Equal("B", config.CurrentChannel.ChannelName);
    }

    [Fact]
    public void AssetInfoAddsDeletesAndLooksUpBothWays()
    {
        var info = new AssetInfo();
        info.Add("ui/loginview.prefab", "h1");
        // Adding the same path again replaces its hash, so the count below stays two.
        info.Add("ui/loginview.prefab", "h2");
        info.Add("config/game_config.json", "h3");
        Assert.Equal(2, info.GetAssetCount());
        Assert.Equal("h2", info.GetAssetPathHashCode("ui/loginview.prefab"));
        Assert.Equal("config/game_config.json", info.GetHashCodeAssetPath("h3"));
        info.Delete("ui/loginview.prefab");
        // Looking up a deleted path throws NullReferenceException rather than returning a default.
        Assert.Throws<NullReferenceException>(() => info.GetAssetPathHashCode("ui/loginview.prefab"));
        info.Clear();
        Assert.Equal(0, info.GetAssetCount());
    }
}
