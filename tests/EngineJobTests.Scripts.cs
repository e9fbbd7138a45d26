/*
 * Checks the lifecycle forwarding of BehaviourEvent and BehaviourUpdateEvent, the script adaptors
 * that ILRBoot registers, the ABManager adapter and the hot-fix Timer. Each test starts with
 * FrameDriver.Init on a fresh temp root. Frames advance only through FrameDriver.Step, so each
 * assertion follows the steps whose effects it checks. The adaptor tests build an ILRuntime
 * AppDomain whose loaded assembly is this test assembly, so the nested classes here act as
 * interpreted script types wrapped in ILTypeInstance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using DalroRen.Script.ResMgr;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;
using Object = UnityEngine.Object;

// M11 (BehaviourEvent, CoroutineInstance, the script adaptors) and the hot-fix Timer, in-process on the engine stand-in.
public partial class EngineJobTests
{
    /// <summary>
    /// Turns Release into a callback, so the test can record when BehaviourEvent releases.
    /// </summary>
    class ReleasingEvent : BehaviourEvent
    {
        public Action Released;
        /// <summary>
        /// Released is called without a check, so it must be set before the object is destroyed.
        /// </summary>
        public override void Release() => Released();
    }

    [Fact]
    public void BehaviourEventsForwardTheLifecycle()
    {
        FrameDriver.Init(GameProcess.NewTemp("m11"));
        var calls = new List<string>();
        var ev = new GameObject("ev").AddComponent<ReleasingEvent>();
        ev.StartAction = () => calls.Add("start");
        ev.OnEnableAction = () => calls.Add("enable");
        ev.OnDisableAction = () => calls.Add("disable");
        ev.OnApplicationFocusAction = () => calls.Add("focus");
        ev.OnApplicationPauseAction = () => calls.Add("pause");
        ev.OnDestoryAction = () => calls.Add("destroy");
        ev.Released = () => calls.Add("release");
        // The first step runs Start. Toggling the object off and on then adds disable and enable
        // right away, before the application messages.
        FrameDriver.Step(0.1f);
        ev.gameObject.SetActive(false);
        ev.gameObject.SetActive(true);
        FrameDriver.SendApplicationMessage("OnApplicationFocus", false);
        FrameDriver.SendApplicationMessage("OnApplicationPause", true);
        // Destroy is deferred: the next step delivers disable, then destroy, then Release, in the
        // asserted order.
        Object.Destroy(ev.gameObject);
        FrameDriver.Step(0.1f);
        Assert.Equal(new[] { "start", "disable", "enable", "focus", "pause", "disable", "destroy", "release" }, calls);

        // One shared BehaviourUpdateEvent: a second component removes itself, the first runs UpdateAction each frame.
        int updates = 0;
        BehaviourUpdateEvent shared = BehaviourUpdateEvent.Instance;
        shared.UpdateAction = () => updates++;
        // A second BehaviourUpdateEvent on the same object removes itself. Only the shared
        // instance's UpdateAction counts, so two steps give two updates.
        BehaviourUpdateEvent second = shared.gameObject.AddComponent<BehaviourUpdateEvent>();
        FrameDriver.Step(0.1f);
        FrameDriver.Step(0.1f);
        Assert.Equal(2, updates);
        // The engine's overloaded equality makes the destroyed second component compare equal to
        // null, even though the reference is still held.
        Assert.True(second == null && shared != null);
        Assert.Same(shared, BehaviourUpdateEvent.Instance);
    }

    // Script classes as the hot-fix part writes them; this test assembly plays the script assembly.
    class ScriptBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Records each lifecycle message in order. The adaptor test reads this list through the
        /// wrapped instance.
        /// </summary>
        public readonly List<string> Calls = new List<string>();
        void Awake() => Calls.Add("Awake");
        void OnEnable() => Calls.Add("OnEnable");
        void Start() => Calls.Add("Start");
        void Update() => Calls.Add("Update");
        void OnDisable() => Calls.Add("OnDisable");
        void OnDestroy() => Calls.Add("OnDestroy");
    }

    /// <summary>
    /// Never attached, so GetComponent for this type must yield null.
    /// </summary>
    class OtherScript : MonoBehaviour
    {
    }

    class ScriptLoader
    {
        public string Last;
        /// <summary>
        /// Has the shape of ABManager.Load so the adapter can forward to it. It records the path
        /// and mode and completes at once with null.
        /// </summary>
        public void Load(string abPath, OnLoadComplate complate, Object owner, LoadMode mode)
        {
            Last = abPath + "|" + mode;
            complate(null);
        }
    }

    // The boot's registrations (ILRBoot.InitializeILRuntime) on a domain whose script assembly is this one.
    static AppDomain BootDomain()
    {
        // ILRBoot exists only to run its private InitializeILRuntime on a domain holding this
        // assembly. It is then destroyed and the configured domain is kept.
        var boot = new GameObject().AddComponent<ILRBoot>();
        boot.appdomain = new AppDomain();
        boot.appdomain.LoadedAssemblies.Add(typeof(EngineJobTests).Assembly);
        typeof(ILRBoot).GetMethod("InitializeILRuntime", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(boot, null);
        AppDomain domain = boot.appdomain;
        Object.DestroyImmediate(boot.gameObject);
        return domain;
    }

    // Calls a registered GameObject redirection as the interpreter does: the GameObject in a stack slot, the result pushed there.
    static unsafe object Redirect(AppDomain domain, string name, GameObject go, Type t)
    {
        // Takes the open generic overload, because RedirectMap is keyed by the generic definition.
        MethodInfo def = Array.Find(typeof(GameObject).GetMethods(), m => m.Name == name && m.IsGenericMethodDefinition);
        var stack = new List<object> { go };
        // The single slot holds an object reference whose Value 0 indexes the managed stack list,
        // where the GameObject sits.
        StackObject* slot = stackalloc StackObject[1];
        slot->ObjectType = ObjectTypes.Object;
        slot->Value = 0;
        // The redirection is handed the slot past the argument as the stack top. It returns a new
        // top, and the result is read from the slot below it.
        StackObject* top = domain.RedirectMap[def](new ILIntepreter(domain), slot + 1, stack, new CLRMethod(def.MakeGenericMethod(t), domain), false);
        return StackObject.ToObject(top - 1, domain, stack);
    }

    [Fact]
    public void MonoBehaviourAdapterForwardsTheLifecycleToTheScript()
    {
        FrameDriver.Init(GameProcess.NewTemp("m11"));
        AppDomain domain = BootDomain();
        var go = new GameObject("hero");
        // Going through the redirection wraps the script in an ILTypeInstance, and Awake and
        // OnEnable run before any frame.
        var script = (ILTypeInstance)Redirect(domain, "AddComponent", go, typeof(ScriptBehaviour));
        List<string> calls = ((ScriptBehaviour)script.Instance).Calls;
        Assert.Equal(new[] { "Awake", "OnEnable" }, calls);
        Assert.Same(script, Redirect(domain, "GetComponent", go, typeof(ScriptBehaviour)));
        Assert.Null(Redirect(domain, "GetComponent", go, typeof(OtherScript)));
        FrameDriver.Step(0.1f);
        Object.Destroy(go);
        FrameDriver.Step(0.1f);
        // Destroy is deferred, so the second step still runs Update before OnDisable and
        // OnDestroy.
        Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "Update", "OnDisable", "OnDestroy" }, calls);
    }

    [Fact]
    public void ScriptCoroutineRunsOnCoroutineInstanceAcrossScenes()
    {
        FrameDriver.Init(GameProcess.NewTemp("m11"));
        AppDomain domain = BootDomain();
        var log = new List<string>();
        IEnumerator Routine()
        {
            log.Add("a");
            yield return new WaitForSeconds(1);
            log.Add("b");
        }
        IEnumerator script = Routine();
        // Wraps the compiled iterator in an ILTypeInstance and asks the boot's IEnumerator adaptor
        // for a CLR-side enumerator, the form a script coroutine reaches the engine in.
        var adaptor = (IEnumerator)domain.CrossBindingAdaptors[typeof(IEnumerator)].CreateCLRInstance(domain, new ILTypeInstance((ILType)domain.GetType(script.GetType()), script));
        CoroutineInstance.Instance.DoCoroutine(adaptor);
        // Loading a scene checks that the coroutine host survives the change.
        SceneManager.LoadScene("Game");
        // Three steps of 0.25 s total 0.75 s, under the one-second wait, so only "a" is logged.
        // Two more steps reach 1.25 s and "b" follows.
        for (int i = 0; i < 3; i++)
        {
            FrameDriver.Step(0.25f);
        }
        Assert.Equal(new[] { "a" }, log);
        FrameDriver.Step(0.25f);
        FrameDriver.Step(0.25f);
        Assert.Equal(new[] { "a", "b" }, log);
    }

    [Fact]
    public void ABManagerAdapterBindsEachScriptObjectAndForwardsLoad()
    {
        FrameDriver.Init(GameProcess.NewTemp("m11"));
        var domain = new AppDomain();
        domain.LoadedAssemblies.Add(typeof(EngineJobTests).Assembly);
        // The adapter is found by name in ABManager's assembly and may have a non-public
        // constructor.
        Type adapterType = typeof(ABManager).Assembly.GetType("ABManagerAdapter");
        var adapter = (CrossBindingAdaptor)Activator.CreateInstance(adapterType, true);
        var script = new ScriptLoader();
        var instance = new ILTypeInstance((ILType)domain.GetType(typeof(ScriptLoader)), script);
        // Each CreateCLRInstance yields a new bound ABManager, distinct from ABManager.Instance,
        // and that ABManager carries the given ILTypeInstance.
        var bound = (ABManager)adapter.CreateCLRInstance(domain, instance);
        Assert.NotSame(ABManager.Instance, bound);
        Assert.NotSame(bound, adapter.CreateCLRInstance(domain, instance));
        Assert.Same(instance, ((CrossBindingAdaptorType)bound).ILInstance);

        Type adaptorType = adapterType.GetNestedType("Adaptor");
        MethodInfo load = adaptorType.GetMethod("Load", BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
        int done = 0;
        // The bound adaptor forwards to ScriptLoader, which calls the completion once. The unbound
        // adaptor is invoked too, and done staying 1 shows it gives no callback.
        var args = new object[] { "ui.u3d", new OnLoadComplate(a => done++), null, LoadMode.Async };
        load.Invoke(bound, args);
        load.Invoke(Activator.CreateInstance(adaptorType), args);
        Assert.Equal("ui.u3d|Async", script.Last);
        Assert.Equal(1, done);
    }

    [Fact]
    public void HotFixTimerCountsLoopsStopsAndRestarts()
    {
        FrameDriver.Init(GameProcess.NewTemp("timer"));
        int thrice = 0, forever = 0, replaced = 0;
        // Timer.Start with a count of 3 stops after three firings. With a count of 0 it runs until
        // stopped.
        Timer three = Timer.Start(1, () => thrice++, 3);
        Timer endless = Timer.Start(0.5f, () => forever++, 0);
        // Ten half-second steps make five seconds. The one-second timer fires at 1, 2 and 3 s and
        // stops, while the half-second timer fires on all ten steps.
        for (int i = 0; i < 10; i++)
        {
            FrameDriver.Step(0.5f);
        }
        Assert.Equal(3, thrice);
        Assert.False(three.IsStart);
        Assert.Equal(10, forever);
        endless.Stop();
        FrameDriver.Step(0.5f);
        Assert.Equal(10, forever);

        // Restart after Reset; a second Start while running replaces the action without a second subscription.
        three.Reset();
        // The second Start comes before any step, so the +100 action never runs and thrice stays
        // 3.
        three.Start(() => thrice += 100);
        three.Start(() => replaced++);
        // After Reset, two half-second steps give the first firing. Eight more bring the total to
        // five seconds, enough for the remaining two firings, after which IsStart is false.
        FrameDriver.Step(0.5f);
        FrameDriver.Step(0.5f);
        Assert.Equal(1, replaced);
        for (int i = 0; i < 8; i++)
        {
            FrameDriver.Step(0.5f);
        }
        Assert.Equal(3, thrice);
        Assert.Equal(3, replaced);
        Assert.False(three.IsStart);
    }
}
