// Stand-in for the Unity editor's asset bundle build (stubs/Player): `Player pack <out> [--server-only] [--version X.Y.Z]`.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using DalroRen.Script.Update;
using UnityEngine;

namespace Player
{
    // One bundle (a zip archive, see stubs/UnityEngine/Assets.cs) per asset, named by the MD5 of its lowercase path;
    // the AssetInfo index, the version bundle and the hot-fix DLL; the manifest bundle named after the platform folder.
    static class Pack
    {
        const string AssetInfoBundle = "b224ce71f5bbd2eae890588ac04d5a47.u3d";
        const string DownloadPage = "http://oss.update-host.example/ttcg_app/download/index.html";
        // Fixed entry times: an unchanged asset gives a byte-identical bundle on every pack (the hot update compares MD5s).
        static readonly DateTimeOffset Stamp = new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero);

        public static int Build(string outDir, bool serverOnly, string version)
        {
            string repo = FindRepo();
            string dll = Path.Combine(AppContext.BaseDirectory, "hotfix", "HotFix_Project.dll");
            if (repo == null || !File.Exists(dll))
            {
                Console.Error.WriteLine(repo == null ? "pack: no folder holding 002_DalroRen/Assets above the current directory" : "pack: missing " + dll + " (build the Player)");
                return 1;
            }
            string assets = Path.Combine(repo, "002_DalroRen", "Assets");
            string platform = ResPathTool.Instance.GetPlatformResFolderName(RuntimePlatform.Android);
            JsonNode vc = JsonNode.Parse(File.ReadAllText(Path.Combine(assets, "VersionConfig.asset")));
            int[] code = version?.Split('.').Select(int.Parse).ToArray() ?? new[] { (int)vc["Code1"], (int)vc["Code2"], (int)vc["Code3"] };
            version = string.Join(".", code);

            var bundles = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
            var index = new JsonArray();
            DateTime latest = DateTime.MinValue;
            void Add(string rel, byte[] data)
            {
                string name = Md5(Encoding.UTF8.GetBytes(rel)) + ".u3d";
                // Each bundle stores the asset file's raw bytes under its file name, whereas a
                // Unity bundle holds the imported, serialized asset objects.
                bundles[name] = Zip((Path.GetFileName(rel), data));
                index.Add(new JsonObject { ["Key"] = rel, ["Value"] = name });
            }
            foreach (string f in Directory.GetFiles(assets, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.Ordinal))
            {
                string rel = Path.GetRelativePath(assets, f).Replace('\\', '/').ToLowerInvariant();
                if (rel.StartsWith("music/") || rel == "versionconfig.asset" || rel.EndsWith(".meta"))
                {
                    continue;
                }
                Add(rel, File.ReadAllBytes(f));
                latest = File.GetLastWriteTime(f) > latest ? File.GetLastWriteTime(f) : latest;
            }
            Add("hotfix_project.bytes", File.ReadAllBytes(dll));
            var info = new JsonObject { ["m_Script"] = "AssetInfo", ["InfoList"] = index, ["LastChangeTime"] = latest.ToString("yyyy/M/d H:mm") };
            bundles[AssetInfoBundle] = Zip(("AssetInfo.asset", Encoding.UTF8.GetBytes(info.ToJsonString())));
            var ver = new JsonObject { ["m_Script"] = "VersionConfig", ["Code1"] = code[0], ["Code2"] = code[1], ["Code3"] = code[2] };
            bundles[UpdateSetting.Instance.VersionFileName] = Zip(("VersionConfig.asset", Encoding.UTF8.GetBytes(ver.ToJsonString())));
            var manifest = new JsonObject();
            foreach (var b in bundles)
            {
                // Each hash here is the lowercase hex MD5 of the zipped bundle bytes, and the
                // dependency list is always empty, whereas Unity's manifest records a Hash128 for
                // each bundle and the dependencies its build found.
                manifest[b.Key] = new JsonObject { ["hash"] = Md5(b.Value), ["dependencies"] = new JsonArray() };
            }
            // The platform-named manifest bundle holds this JSON text as an entry named
            // AssetBundleManifest, unlike Unity's, which holds a serialized AssetBundleManifest
            // object.
            bundles[platform] = Zip(("AssetBundleManifest", Encoding.UTF8.GetBytes(manifest.ToJsonString())));

            if (!serverOnly)
            {
                string player = Path.Combine(outDir, "player");
                File.WriteAllBytes(Path.Combine(Fresh(Path.Combine(player, "StreamingAssets")), platform + ".zip"), Zip(bundles.Select(b => (b.Key, b.Value)).ToArray()));
                CopyTree(Path.Combine(repo, "002_DalroRen", "Resources"), Fresh(Path.Combine(player, "Resources")));
            }
            string app = Path.Combine(outDir, "server", "ttcg_app");
            string update = Fresh(Path.Combine(app, "update", platform));
            foreach (var b in bundles)
            {
                File.WriteAllBytes(Path.Combine(update, b.Key), b.Value);
            }
            var vj = new JsonObject
            {
                ["version"] = version,
                // The audit root is the client's own update root (ttcg_app/update/<platform>).
                ["ExamineUrl"] = UpdateSetting.Instance.BackupResServerRoot,
                ["download"] = DownloadPage,
            };
            File.WriteAllText(Path.Combine(Fresh(Path.Combine(app, "update", "config", platform)), "version.json"), vj.ToJsonString());
            CopyTree(Path.Combine(assets, "music"), Fresh(Path.Combine(app, "music")));
            Console.WriteLine("packed " + bundles.Count + " bundles, version " + version + (serverOnly ? " (server only)" : "") + " into " + Path.GetFullPath(outDir));
            return 0;
        }

        // The folder holding 002_DalroRen/Assets, walking up from the current directory, then from the exe's folder.
        static string FindRepo()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    if (Directory.Exists(Path.Combine(d.FullName, "002_DalroRen", "Assets")))
                    {
                        return d.FullName;
                    }
                }
            }
            return null;
        }

        static string Md5(byte[] data) => Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();

        static byte[] Zip(params (string name, byte[] data)[] entries)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                foreach (var (name, data) in entries)
                {
                    ZipArchiveEntry e = zip.CreateEntry(name, CompressionLevel.Optimal);
                    e.LastWriteTime = Stamp;
                    using Stream s = e.Open();
                    s.Write(data);
                }
            }
            return ms.ToArray();
        }

        static string Fresh(string dir)
        {
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            return Directory.CreateDirectory(dir).FullName;
        }

        static void CopyTree(string from, string to)
        {
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string dest = Path.Combine(to, Path.GetRelativePath(from, f));
                Directory.CreateDirectory(Path.GetDirectoryName(dest));
                File.Copy(f, dest, true);
            }
        }
    }
}
