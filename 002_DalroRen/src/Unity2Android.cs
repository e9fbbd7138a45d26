/*
 * Bridges Unity and Android in both directions. Outgoing calls go to methods on the current
 * Android activity or to static methods of a named Java class. Incoming calls reach Android2Unity,
 * which runs every callback registered under that action name in a static dictionary shared with
 * RegisterAction and RemoveAction.
 */
using System.Collections.Generic;
using UnityEngine;
public class Unity2Android : MonoBehaviour {
    private static Unity2Android _instance = null;
    /// <summary>
    /// Static, so registrations exist independently of any component instance. One name may hold
    /// several callbacks.
    /// </summary>
    private static Dictionary<string, List<System.Action<string>>> android2UnityActions = new Dictionary<string, List<System.Action<string>>>();

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Init() {
        // Runs before the first scene loads, so the bridge object exists before any scene script
        // runs; Awake then keeps it across scene changes.
        _ = new GameObject("Unity2Android", typeof(Unity2Android));
    }

    public static Unity2Android Instance {
        get {
            // Reuses an existing component before creating a new object, so repeated access yields
            // one instance.
            if (_instance == null) {
                _instance = GameObject.FindObjectOfType<Unity2Android>();
            }
            if (_instance == null) {
                GameObject go = new GameObject("Unity2Android", typeof(Unity2Android));
                _instance = go.GetComponent<Unity2Android>(); 
            }
            return _instance;
        }
    }
    private static AndroidJavaClass _unityPlayerClass;
    public static AndroidJavaClass UnityPlayerClass {
        get {
            if (_unityPlayerClass == null) {
                _unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            }
            return _unityPlayerClass;
        }
    }
    private static AndroidJavaObject _unityPlayerActivity;
    public static AndroidJavaObject UnityPlayerActivity {
        get {
            if (_unityPlayerActivity == null) {
                // Read once from UnityPlayer's static currentActivity field and cached for all
                // later calls.
                _unityPlayerActivity = UnityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
            }
            return _unityPlayerActivity;
        }
    }

    protected void Awake() {
        DontDestroyOnLoad(this);
    }
    /// <summary>
    /// unity call java
    /// </summary>
    /// <param name="actionName"></param>
    /// <param name="args"></param>
    public static void Unity2AndroidAction(string actionName, params object[] args) {
        UnityPlayerActivity.Call(actionName, args);
    }

    public static object Unity2AndroidFunc<T>(string actionName, params object[] args) {
        // The typed Java result comes back boxed as object, so callers must cast it.
        return UnityPlayerActivity.Call<T>(actionName, args);
    }

    public static void Unity2AndroidAction(string className, string funcName, params object[] args) {
        // The using block releases the Java class reference once the static call returns.
        using (AndroidJavaClass jc = new AndroidJavaClass(className)) {
            jc.CallStatic(funcName, args);
        }
    }

    public static object Unity2AndroidAction<T>(string className, string funcName, params object[] args) {
        using (AndroidJavaClass jc = new AndroidJavaClass(className)) {
            return jc.CallStatic<T>(funcName, args);
        }
    }

    public static void RegisterAction(string name,System.Action<string> action) {
        List<System.Action<string>> actions;
        // The first registration for a name creates its list. Adding the same delegate twice makes
        // it run twice.
        if (!android2UnityActions.TryGetValue(name, out actions)) {
            actions = new List<System.Action<string>>();
            android2UnityActions[name] = actions;

        }
        actions.Add(action);
    }

    public static void RemoveAction(string name, System.Action<string> action) {
        List<System.Action<string>> actions;
        if (!android2UnityActions.TryGetValue(name, out actions)) {
            actions = new List<System.Action<string>>();
            android2UnityActions[name] = actions;
            return;

        }
        // List.Remove drops only the first matching delegate.
        actions.Remove(action);
    }
    /// <summary>
    /// java call unity
    /// </summary>
    /// <param name="actionName"></param>
    /// <param name="arg"></param>
    public void Android2Unity(string actionName, string arg) {

        List<System.Action<string>> actions;
        // An unknown action name gets an empty list stored, and no callback runs.
        if (!android2UnityActions.TryGetValue(actionName, out actions)) {
            actions = new List<System.Action<string>>();
            android2UnityActions[actionName] = actions;
            return;
        }

        // Callbacks run in registration order, and each one receives the same argument string.
        for (int i = 0; i < actions.Count; i++) {
            actions[i].Invoke(arg);
        }
    }
}
