// Stand-in for the Unity engine's Android player (stubs/Player): `Player run --data <dir>` boots the game headless and takes typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using DalroRen.Script.Update;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    static class Program
    {
        static int Main(string[] args)
        {
            string Opt(string name) => Array.IndexOf(args, name) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
            if (args.Length >= 2 && args[0] == "pack")
            {
                return Pack.Build(args[1], args.Contains("--server-only"), Opt("--version"));
            }
            if (args.Length >= 1 && args[0] == "run" && Opt("--data") != null)
            {
                return Run.Boot(Opt("--data"));
            }
            Console.Error.WriteLine("usage: Player pack <out> [--server-only] [--version X.Y.Z] | Player run --data <dir>");
            return 2;
        }
    }

    // The engine's part only: start-up methods, the boot scene, application messages, frames in real time, stdin commands.
    static class Run
    {
        const float FrameTime = 1 / 30f;

        public static int Boot(string data)
        {
            // Commands typed ahead are read before the first frame.
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.Add("quit");
            }) { IsBackground = true }.Start();

            FrameDriver.Init(data);
            // Only the assembly that declares UpdateBoot is searched for
            // RuntimeInitializeOnLoadMethod methods, whereas Unity collects them from every loaded
            // script assembly.
            var inits = typeof(UpdateBoot).Assembly.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null).ToList();
            void RunInits(bool beforeScene)
            {
                // Every load type other than AfterSceneLoad runs in this one pass, in the order
                // reflection lists the methods, whereas Unity runs SubsystemRegistration,
                // AfterAssembliesLoaded, BeforeSplashScreen and BeforeSceneLoad as separate stages
                // in that order.
                foreach (var (m, a) in inits.Where(x => (x.a.loadType != RuntimeInitializeLoadType.AfterSceneLoad) == beforeScene))
                {
                    try
                    {
                        m.Invoke(null, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        UnityEngine.Debug.LogException(e.InnerException ?? e);
                    }
                }
            }
            // Scene "Game" holds the interpreter boot.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name == "Game")
                {
                    new GameObject("ILRBoot").AddComponent<ILRBoot>();
                }
            };
            RunInits(true);
            // The boot scene: the update screen under the Canvas, the ad facade and Umeng's lifecycle hook.
            var canvas = new GameObject("Canvas", typeof(Canvas));
            var boot = new GameObject("UpdateBoot");
            boot.transform.SetParent(canvas.transform, false);
            boot.AddComponent<UpdateBoot>();
            new GameObject("ShareAd", typeof(ShareAd));
            new GameObject("UmengAndroidLifeCycleCallBack", typeof(UmengAndroidLifeCycleCallBack));
            RunInits(false);
            FrameDriver.SendApplicationMessage("OnApplicationFocus", true);

            bool echo = Console.IsInputRedirected;
            var clock = Stopwatch.StartNew();
            double last = 0, resumeAt = 0;
            while (true)
            {
                double now = clock.Elapsed.TotalSeconds;
                // The frame time passed on is capped at 0.25 s, whereas Unity's default
                // Time.maximumDeltaTime is one third of a second.
                FrameDriver.Step((float)Math.Min(now - last, 0.25));
                last = now;
                // A wait lets at least one frame run (`wait 0` = the next frame).
                bool waiting = false;
                while (!waiting && clock.Elapsed.TotalSeconds >= resumeAt && lines.TryTake(out string cmd))
                {
                    if (echo)
                    {
                        Console.WriteLine("> " + cmd);
                    }
                    string[] p = cmd.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    string arg = p.Length > 1 ? p[1].Trim() : "";
                    switch (p.Length == 0 ? "" : p[0])
                    {
                        case "":
                            break;
                        case "screen":
                            Console.Write(Screen());
                            break;
                        case "tap":
                            Tap(arg);
                            break;
                        case "wait":
                            if (double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out double s))
                            {
                                resumeAt = clock.Elapsed.TotalSeconds + s;
                                waiting = true;
                            }
                            else
                            {
                                Console.WriteLine("wait: seconds expected");
                            }
                            break;
                        case "pause":
                        case "resume":
                            FrameDriver.SendApplicationMessage("OnApplicationPause", p[0] == "pause");
                            break;
                        case "quit":
                            FrameDriver.SendApplicationMessage("OnApplicationQuit");
                            return 0;
                        default:
                            Console.WriteLine("unknown command " + p[0] + " (screen, tap <path>, wait <seconds>, pause, resume, quit)");
                            break;
                    }
                }
                Thread.Sleep(Math.Max(0, (int)((last + FrameTime - clock.Elapsed.TotalSeconds) * 1000)));
            }
        }

        static IEnumerable<GameObject> Roots() => SceneManager.GetActiveScene().GetRootGameObjects()
            .Where(g => g.activeSelf).OrderBy(g => g.GetComponents<Canvas>().Length > 0 ? 0 : 1);

        // The active objects under the Canvas roots, one per line, indented, with what each shows; empty branches are left out.
        static string Screen()
        {
            var sb = new StringBuilder();
            foreach (GameObject root in Roots().Where(g => g.GetComponents<Canvas>().Length > 0))
            {
                var lines = new List<string>();
                foreach (Transform c in root.transform)
                {
                    Dump(c, "  ", lines);
                }
                sb.AppendLine(root.name).Append(string.Concat(lines.Select(l => l + "\n")));
            }
            return sb.Length == 0 ? "(no Canvas)\n" : sb.ToString();
        }

        static void Dump(Transform t, string indent, List<string> lines)
        {
            if (!t.gameObject.activeSelf)
            {
                return;
            }
            var sub = new List<string>();
            foreach (Transform c in t)
            {
                Dump(c, indent + "  ", sub);
            }
            string info = Describe(t.gameObject);
            if (info.Length > 0 || sub.Count > 0)
            {
                lines.Add(indent + t.name + info);
                lines.AddRange(sub);
            }
        }

        static string Describe(GameObject g)
        {
            var s = new StringBuilder();
            foreach (Text x in g.GetComponents<Text>())
            {
                s.Append(" \"").Append(x.text.Replace("\n", "\\n")).Append('"');
            }
            foreach (Button x in g.GetComponents<Button>())
            {
                s.Append(x.interactable && x.enabled ? " [button]" : " [button, disabled]");
            }
            foreach (Toggle x in g.GetComponents<Toggle>())
            {
                s.Append(x.isOn ? " [toggle on]" : " [toggle off]");
            }
            foreach (Slider x in g.GetComponents<Slider>())
            {
                s.Append(" [slider ").Append(x.value.ToString("0.##", CultureInfo.InvariantCulture)).Append(']');
            }
            s.Append(g.GetComponents<Image>().Length > 0 ? " [image]" : "").Append(g.GetComponents<RawImage>().Length > 0 ? " [rawimage]" : "");
            return s.ToString();
        }

        // Clicks the button at a path like "GameView(Clone)/Btns/Start": relative to a Canvas (or any root), or its tail; case-insensitive.
        static void Tap(string path)
        {
            path = path.Trim('/');
            GameObject hit = null, tail = null;
            foreach (GameObject root in Roots())
            {
                foreach (var (g, rel) in Walk(root.transform, ""))
                {
                    if (rel.Equals(path, StringComparison.OrdinalIgnoreCase) || (root.name + "/" + rel).Equals(path, StringComparison.OrdinalIgnoreCase))
                    {
                        hit ??= g;
                    }
                    else if (("/" + rel).EndsWith("/" + path, StringComparison.OrdinalIgnoreCase))
                    {
                        tail ??= g;
                    }
                }
            }
            hit ??= tail;
            Button b = hit?.GetComponents<Button>().FirstOrDefault();
            Toggle t = hit?.GetComponents<Toggle>().FirstOrDefault();
            if (hit == null)
            {
                Console.WriteLine("tap: " + path + " not found");
            }
            else if (b != null && b.isActiveAndEnabled && b.interactable)
            {
                // The click calls onClick directly, without an EventSystem raycast, so a panel
                // covering the button does not block it as it would block a real touch, and the
                // button shows no pressed or selected transition.
                b.onClick.Invoke();
            }
            else if (b == null && t != null && t.isActiveAndEnabled && t.interactable)
            {
                t.isOn = !t.isOn;
            }
            else
            {
                Console.WriteLine("tap: " + path + (b == null && t == null ? " has no button" : " is not interactable"));
            }
        }

        static IEnumerable<(GameObject, string)> Walk(Transform t, string prefix)
        {
            foreach (Transform c in t)
            {
                if (c.gameObject.activeSelf)
                {
                    string rel = prefix + c.name;
                    yield return (c.gameObject, rel);
                    foreach (var x in Walk(c, rel + "/"))
                    {
                        yield return x;
                    }
                }
            }
        }
    }
}
