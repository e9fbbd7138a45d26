// Stand-in for the Unity engine's scene components and device services (stubs/UnityEngine): Camera, Animator, AudioSource, Renderer, TextMesh, Physics (hits nothing), Input, Screen, SystemInfo, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        // Materialising: the main camera is made when the scene has none.
        public static Camera main => (GameObject.FindWithTag("MainCamera") ?? new GameObject("Main Camera") { tag = "MainCamera" }).GetComponent<Camera>();

        // Screen space centred on the camera's x/y (the 3D scene is not written).
        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Ray(new Vector3(p.x + c.x - Screen.width / 2f, p.y + c.y - Screen.height / 2f, c.z), transform.forward);
        }
    }

    public struct AnimatorStateInfo
    {
        internal float time;
        public float normalizedTime => time;
    }

    // Holds parameters and the current state; a state's normalised time is the seconds since it was played.
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> values = new Dictionary<int, float>();
        float stateStart;

        public static int StringToHash(string name)
        {
            int h = 0;
            foreach (char c in name) h = h * 31 + c;
            return h;
        }

        public void Play(string stateName, int layer, float normalizedTime) => stateStart = Time.time - normalizedTime;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { time = Time.time - stateStart };
        public void SetInteger(string name, int value) => values[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => values[id] = value;
        public void SetFloat(string name, float value) => values[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => values[id] = value;
    }

    public sealed class AudioSource : Behaviour
    {
        float startedAt = -1;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1;
        public bool isPlaying => startedAt >= 0 && clip != null && (loop || Time.time - startedAt < clip.length);
        public void Play() => startedAt = Time.time;
        public void Stop() => startedAt = -1;
        /// <summary>
        /// This stub plays nothing and leaves isPlaying unchanged, whereas Unity plays the clip
        /// once over whatever is already playing.
        /// </summary>
        public void PlayOneShot(AudioClip c) { }
    }

    public sealed class AudioListener : Behaviour
    {
    }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        Material mat;
        public Material material { get => mat ??= new Material(); set => mat = value; }
    }

    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public class Collider : Component
    {
    }

    public struct RaycastHit
    {
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider?.transform;
    }

    // No colliders exist here (the 3D scene is not written): rays hit nothing.
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            return false;
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => Array.Empty<RaycastHit>();
    }

    // No pointer exists on the headless player: nothing is pressed.
    public static class Input
    {
        public static Vector3 mousePosition => Vector3.zero;
        public static bool GetMouseButtonDown(int button) => false;
    }

    public enum ScreenOrientation { Portrait = 1, LandscapeLeft = 3 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// The width and height are fixed at a 1080 by 1920 portrait screen, while Unity reports
        /// the real display size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SystemInfo
    {
        // Made once per data root and kept in a file there.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string file = Path.Combine(FrameDriver.DataRoot, "device_id.txt");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(FrameDriver.DataRoot);
                    File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                }
                return File.ReadAllText(file).Trim();
            }
        }
    }

    // Persisted as JSON under persistentDataPath on every change.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> store;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string> Data => store ??= File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        internal static void Reset() => store = null;

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
        }

        public static void SetString(string key, string value)
        {
            Data[key] = value ?? "";
            // Each change is written to disk at once, unlike Unity, which writes PlayerPrefs on
            // Save or when the application quits.
            Save();
        }
        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());
        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static void DeleteKey(string key)
        {
            Data.Remove(key);
            Save();
        }
    }
}
