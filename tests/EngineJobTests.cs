/*
 * Runs the resource loader, the network manager and the Android bridge inside the test process,
 * stepping frames with FrameDriver.Step and checking the callbacks each path delivers. Run is the
 * shared wait loop: it steps frames until a predicate holds, which lets HTTP work finishing on
 * other threads reach its callbacks. Bundle writes zip files that the tests load as bundles. Owned
 * and Release keep a load owner reachable only through a table, so the test can force its
 * collection and check reference counts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using DalroRen.Script.ResMgr;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Tests in this collection run one at a time because they share static state such as FrameDriver
/// and the Instance singletons.
/// </summary>
[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection
{
}

// M4, M5, M10 in-process on the engine stand-in (M11 and the hot-fix Timer: EngineJobTests.Scripts.cs).
[Collection("engine")]
public partial class EngineJobTests
{
    // Steps frames until done() holds or the time is up (HTTP completes on other threads).
    static bool Run(Func<bool> done, double seconds = 10)
    {
        // The timeout is wall-clock time, not frame time. Each pass advances 0.02 s of frames and
        // sleeps 2 ms so other threads progress.
        var sw = Stopwatch.StartNew();
        while (!done() && sw.Elapsed.TotalSeconds < seconds)
        {
            FrameDriver.Step(0.02f);
            System.Threading.Thread.Sleep(2);
        }
        // Returns the final check of done, so callers can assert the result directly.
        return done();
    }

    static void Bundle(string dir, string name, string entry, string text)
    {
        using ZipArchive zip = ZipFile.Open(Path.Combine(dir, name), ZipArchiveMode.Create);
        // The using declarations dispose in reverse order, so the writer flushes the entry before
        // the archive closes.
        using var w = new StreamWriter(zip.CreateEntry(entry).Open());
        w.Write(text);
    }

    static AssetBundleAgant Agent(string name)
    {
        AssetBundleAgant agent = null;
        // Yields an agent only when ABManager calls back synchronously, as for a bundle already
        // loaded. Otherwise it returns null.
        ABManager.Instance.Load(name, a => agent = a);
        return agent;
    }

    // An owner kept alive by this table until Release (no stack slot of the test holds it), used by the loads in load().
    readonly Dictionary<WeakReference, Object> owners = new Dictionary<WeakReference, Object>();

    /// <summary>
    /// NoInlining keeps the owner local to this frame, so after return only the owners table
    /// references it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    WeakReference Owned(Action<Object> load)
    {
        Object owner = ScriptableObject.CreateInstance(typeof(ScriptableObject));
        load(owner);
        // The WeakReference itself is the key, so Release removes exactly the entry the caller
        // received.
        var w = new WeakReference(owner);
        owners[w] = owner;
        return w;
    }

    void Release(WeakReference owner)
    {
        owners.Remove(owner);
        // Forces a collection and waits for finalizers, then asserts the owner really died, so
        // later reference counts reflect a dead owner.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Assert.False(owner.IsAlive);
    }

    // ABManager (a plain Singleton) and AssetInfo keep their caches across FrameDriver.Init, and PackTests loads
    // another tree in this process: both are reset by reflection before and after this test.
    static void ResetBundleCaches()
    {
        // Nulling both static _instance fields makes the next access build fresh instances,
        // dropping cached bundles and the asset index.
        typeof(Singleton<ABManager>).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(AssetInfo).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    [Fact]
    public void ResLoaderLoadsThroughIndexManifestAndFallbacks()
    {
        string root = GameProcess.NewTemp("m4");
        FrameDriver.Init(root);
        ResetBundleCaches();
        try
        {
            string local = Directory.CreateDirectory(ResPathTool.Instance.LocalFilePath()).FullName;
            // The manifest bundle gives ui.u3d a dependency on common.u3d and gives cfg.u3d a
            // dependency on shared.u3d.
            Bundle(local, "Android", "AssetBundleManifest",
                "{\"ui.u3d\": {\"hash\": \"\", \"dependencies\": [\"common.u3d\"]}, \"common.u3d\": {}, \"cfg.u3d\": {\"dependencies\": [\"shared.u3d\"]}, \"scene.u3d\": {}}");
            // The asset index maps lowercase asset paths to bundles. tips/hint points at gone.u3d,
            // which is never written, to drive the Resources fallback.
            Bundle(local, "b224ce71f5bbd2eae890588ac04d5a47.u3d", "AssetInfo.asset", "{\"m_Script\": \"AssetInfo\", \"InfoList\": [" +
                "{\"Key\": \"ui/login.prefab\", \"Value\": \"ui.u3d\"}, {\"Key\": \"config/a.json\", \"Value\": \"cfg.u3d\"}," +
                "{\"Key\": \"scene/game.unity\", \"Value\": \"scene.u3d\"}, {\"Key\": \"tips/hint\", \"Value\": \"gone.u3d\"}]}");
            Bundle(local, "ui.u3d", "login.prefab", "");
            Bundle(local, "common.u3d", "atlas.png", "");
            Bundle(local, "cfg.u3d", "a.json", "{\"k\":1}");
            Bundle(local, "shared.u3d", "font.txt", "");
            Bundle(local, "scene.u3d", "game.unity", "");
            Bundle(local, "logo", "logo.txt", "L");
            Directory.CreateDirectory(Path.Combine(root, "Resources", "tips"));
            File.WriteAllText(Path.Combine(root, "Resources", "tips", "hint.txt"), "from resources");

            // Sync: the bundle and its dependency load at once, both retained by each owner, also when already loaded.
            Object view = null, byHash = null, scene = null, hint = null, hintAsync = null, cfg1 = null, cfg2 = null, logo = null;
            bool sceneCalled = false, goneCalled = false;
            // The mixed-case path resolves to the lowercase key, as the name check shows. Both
            // owners load ui.u3d, so its dependency common.u3d counts two references.
            WeakReference owner = Owned(o => ResLoader.Instance.Load("UI/Login.prefab", x => view = x, o));
            WeakReference owner2 = Owned(o =>
            {
                ResLoader.Instance.Load("ui/login.prefab", x => { }, o);
                ResLoader.Instance.Load("config/a.json", x => cfg1 = x, o, LoadMode.Async);
            });
            Assert.Equal("login", view.name);
            Assert.Equal(2, Agent("common.u3d").m_CurRefCount);
            // LoadByHash names the bundle directly and returns the object that is already loaded.
            ResLoader.Instance.LoadByHash("ui.u3d", o => byHash = o);
            Assert.Same(view, byHash);

            // A scene bundle calls back with null; a missing bundle falls back to Resources (sync) or gives nothing (by hash).
            ResLoader.Instance.Load("scene/game.unity", o => { sceneCalled = true; scene = o; });
            // A scene bundle still calls back, with null.
            Assert.True(sceneCalled && scene == null);
            ResLoader.Instance.Load("Tips/Hint", o => hint = o);
            Assert.Equal("from resources", ((TextAsset)hint).text);
            ResLoader.Instance.LoadByHash("gone.u3d", o => goneCalled = true);
            Assert.False(goneCalled);
            // A path missing from the index is asserted to throw instead of calling back.
            Assert.Throws<NullReferenceException>(() => ResLoader.Instance.Load("ui/none.prefab", o => { }));

            // Async: later frames, dependencies first; two loads of one bundle share it; the Resources fallback is async too;
            // a scene change meanwhile does not stop them.
            ResLoader.Instance.Load("config/a.json", o => cfg2 = o, null, LoadMode.Async);
            ResLoader.Instance.Load("tips/hint", o => hintAsync = o, null, LoadMode.Async);
            ABManager.Instance.Load("logo", a => a.ASyncLoadAsset(o => logo = o));
            // No async load completes within its call: all results stay null until frames are
            // stepped.
            Assert.True(cfg1 == null && hintAsync == null && logo == null);
            UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
            // cfg1 and cfg2 come from one shared load. shared.u3d counts one reference, from
            // owner2's load, since the second load passed no owner.
            Assert.True(Run(() => cfg1 != null && cfg2 != null && hintAsync != null && logo != null));
            Assert.Same(cfg1, cfg2);
            Assert.Equal(1, Agent("shared.u3d").m_CurRefCount);
            Assert.Equal("{\"k\":1}", ((TextAsset)cfg1).text);
            Assert.Same(hint, hintAsync);
            Assert.Equal("L", ((TextAsset)logo).text);

            // UnLoadUnUse drops bundles no live owner holds; the manifest bundle is static and stays.
            ABManager.Instance.UnLoadUnUse();
            Assert.False(ABManager.Instance.ABIsHas("scene.u3d") || ABManager.Instance.ABIsHas("logo"));
            Assert.True(ABManager.Instance.ABIsHas("ui.u3d") && ABManager.Instance.ABIsHas("common.u3d") && ABManager.Instance.ABIsHas("Android"));
            // Releasing the first owner drops common.u3d to one reference. After the second owner
            // goes, all owned bundles unload, and view, a destroyed engine object, compares equal
            // to null.
            Release(owner);
            Assert.Equal(1, Agent("common.u3d").m_CurRefCount);
            Release(owner2);
            ABManager.Instance.UnLoadUnUse();
            Assert.False(ABManager.Instance.ABIsHas("ui.u3d") || ABManager.Instance.ABIsHas("common.u3d") || ABManager.Instance.ABIsHas("cfg.u3d") || ABManager.Instance.ABIsHas("shared.u3d"));
            Assert.True(view == null && ABManager.Instance.ABIsHas("Android"));
        }
        finally
        {
            // Resetting in finally keeps a failed assertion from leaving cached bundles behind for
            // other tests.
            ResetBundleCaches();
        }
    }

    // A tiny HTTP server on a free loopback port (loopback is never redirected by UNITY_NET_REDIRECT).
    sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// FreePort returns a port that was free a moment earlier, and the constructor binds the
        /// listener to it.
        /// </summary>
        public readonly string Url = "http://127.0.0.1:" + FreePort() + "/";

        public Server()
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            // Serve re-arms BeginGetContext before handling each request, so one pending accept
            // always exists while the listener is open.
            listener.BeginGetContext(Serve, null);
        }

        void Serve(IAsyncResult ar)
        {
            HttpListenerContext c;
            try
            {
                // EndGetContext throws once Dispose has closed the listener. Serve then returns
                // without re-arming, which ends the chain.
                c = listener.EndGetContext(ar);
                listener.BeginGetContext(Serve, null);
            }
            catch (Exception)
            {
                return;
            }
            string body = new StreamReader(c.Request.InputStream).ReadToEnd();
            byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 3, 0, 0, 0, 5, 8 };
            // Serves text, an echo of the method, content type and body, fixed image bytes, and
            // three bytes for the mp3. Any other path gets 404 with an empty body.
            byte[] answer = c.Request.Url.AbsolutePath switch
            {
                "/text" => Encoding.UTF8.GetBytes("hello"),
                "/echo" => Encoding.UTF8.GetBytes(c.Request.HttpMethod + "|" + c.Request.ContentType + "|" + body),
                "/pic.png" => png,
                "/song.mp3" => new byte[] { 1, 2, 3 },
                _ => null,
            };
            c.Response.StatusCode = answer == null ? 404 : 200;
            c.Response.OutputStream.Write(answer ?? Array.Empty<byte>());
            c.Response.Close();
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            // Port 0 makes the system choose an unused port, which is read back before the
            // listener stops.
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose() => listener.Close();
    }

    [Fact]
    public void NetMgrGetsPostsAndDownloads()
    {
        FrameDriver.Init(GameProcess.NewTemp("m5"));
        using var server = new Server();
        string get = null, form = null, json = null;
        Texture2D tex = null;
        AudioClip clip = null;
        // The five requests start together, and Run steps frames until every callback has stored
        // its result.
        NetMgr.Instance.Get(server.Url + "text", r => get = r.downloadHandler.text);
        NetMgr.Instance.Post(server.Url + "echo", new List<IMultipartFormSection> { new MultipartFormDataSection("name", "amy") }, r => form = r.downloadHandler.text);
        NetMgr.Instance.Post(server.Url + "echo", "{\"a\":1}", r => json = r.downloadHandler.text);
        NetMgr.Instance.GetTexture(server.Url + "pic.png", t => tex = t);
        NetMgr.Instance.GetAudioClip(server.Url + "song.mp3", c => clip = c);
        Assert.True(Run(() => get != null && form != null && json != null && tex != null && clip != null));
        Assert.Equal("hello", get);
        // The echo shows a POST with a generated multipart boundary and the section's name and
        // value in the body.
        Assert.StartsWith("POST|multipart/form-data; boundary=", form);
        Assert.Contains("name=\"name\"", form);
        Assert.Contains("\r\n\r\namy\r\n", form);
        // A string body is posted as application/json, unchanged.
        Assert.Equal("POST|application/json|{\"a\":1}", json);
        // The texture takes its size from the served image bytes, and the clip is named after the
        // file without its extension.
        Assert.Equal((3, 5), (tex.width, tex.height));
        Assert.Equal("song", clip.name);
    }

    [Fact]
    public void NetMgrErrorsReachCallersAsTheCodeSays()
    {
        FrameDriver.Init(GameProcess.NewTemp("m5"));
        using var server = new Server();
        // A loopback port with no listener, so requests to it fail at the network level.
        string dead = "http://127.0.0.1:" + Server.FreePort() + "/";
        bool? network = null, http = null;
        var textures = new List<Texture2D>();
        int clips = 0;
        // On failure, clip callbacks are not expected at all, texture callbacks arrive with null,
        // and Get calls back with the error flags set.
        NetMgr.Instance.GetAudioClip(server.Url + "missing.mp3", c => clips++);
        NetMgr.Instance.GetAudioClip(dead + "song.mp3", c => clips++);
        NetMgr.Instance.GetTexture(server.Url + "missing.png", textures.Add);
        NetMgr.Instance.GetTexture(dead + "pic.png", textures.Add);
        NetMgr.Instance.Get(dead + "text", r => network = r.isNetworkError);
        NetMgr.Instance.Get(server.Url + "missing", r => http = r.isHttpError && r.responseCode == 404);
        Assert.True(Run(() => network != null && http != null && textures.Count == 2));
        // Half a second more of frames gives any late extra callback time to arrive before the
        // counts are checked.
        Run(() => false, 0.5);
        Assert.True(network == true && http == true);
        Assert.Equal(new Texture2D[] { null, null }, textures);
        Assert.Equal(0, clips);
    }

    class CodeReceiver : MonoBehaviour
    {
        public string Code;
        /// <summary>
        /// Reached by the object name WXAPI and the method name onCode. The test waits for the
        /// WXReqLogin call to set Code within frames stepped by Run.
        /// </summary>
        void onCode(string code) => Code = code;
    }

    [Fact]
    public void AndroidBridgeCallsJavaAndDispatchesItsCalls()
    {
        FrameDriver.Init(GameProcess.NewTemp("m10"));
        Unity2Android bridge = Unity2Android.Instance;
        var receiver = new GameObject("WXAPI").AddComponent<CodeReceiver>();
        Unity2Android.Unity2AndroidAction("WXReqLogin");
        Assert.True(Run(() => receiver.Code != null));
        // These are format checks only: six colon-separated uppercase hex pairs, and nineteen
        // lowercase hex digits for the registration id.
        Assert.Matches("^([0-9A-F]{2}:){5}[0-9A-F]{2}$", MACAPI.Instance.GetMACAddress());
        Assert.Matches("^[0-9a-f]{19}$", (string)Unity2Android.Unity2AndroidAction<string>("JPush.JPushBinding", "GetRegistrationId"));

        // Java calls back through the activity's static Android2Unity: every action of that name, in order.
        var got = new List<string>();
        Action<string> first = a => got.Add("1:" + a), second = a => got.Add("2:" + a);
        Unity2Android.RegisterAction("m10.share", first);
        Unity2Android.RegisterAction("m10.share", second);
        // Calling the activity's static Android2Unity sends the action back. After one step, both
        // registered actions have run in registration order.
        Unity2Android.Unity2AndroidAction("com.unity3d.player.UnityPlayerActivity", "Android2Unity", "m10.share", "ok");
        FrameDriver.Step(0.02f);
        Unity2Android.RemoveAction("m10.share", first);
        Unity2Android.RemoveAction("m10.none", first);
        // Direct calls to bridge.Android2Unity dispatch with no step in between. After first is
        // removed, only second receives "again".
        bridge.Android2Unity("m10.share", "again");
        // A call to a name before anything is registered is dropped, not queued, so "lost" never
        // appears once the action is added.
        bridge.Android2Unity("m10.late", "lost");
        Unity2Android.RegisterAction("m10.late", a => got.Add("late:" + a));
        bridge.Android2Unity("m10.late", "x");
        Assert.Equal(new[] { "1:ok", "2:ok", "2:again", "late:x" }, got);
    }
}
