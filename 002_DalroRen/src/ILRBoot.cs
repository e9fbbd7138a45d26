/*
 * Boots the hot-update script assembly. On Start, a coroutine creates the interpreter domain,
 * reads the DLL bytes (plus PDB symbols in the editor) and loads them. It then registers method
 * redirections, generated bindings, cross-domain adapters and delegate convertors, and only after
 * that invokes the entry point HotFix_Project.Main.ILRMain. The boot object is a singleton kept
 * across scene loads, and the streams over the assembly bytes stay open until it is destroyed. The
 * AddComponent and GetComponent redirections let script code attach and find script-defined
 * components through MonoBehaviourAdapter.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using LitJson;

using ILRuntime.CLR.TypeSystem;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.Utils;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;
using ILRuntime.Runtime.Generated;
using ILRuntime.Runtime;
using ILRuntime.Mono.Cecil.Pdb;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Networking;

using Debug = UnityEngine.Debug;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

using DalroRen.Script.ResMgr;

public sealed class ILRBoot : MonoSingleton<ILRBoot>
{
    /// <summary>
    /// Created anew each time LoadHotFixAssembly runs; every registration and the entry-point call
    /// go through it.
    /// </summary>
    public AppDomain appdomain;
    /// <summary>
    /// Stream over the DLL bytes, kept as a field and closed only in OnDestroy, not after loading.
    /// </summary>
    private System.IO.MemoryStream dllStream;
    /// <summary>
    /// Stream over the PDB symbols; it stays null when no PDB bytes are supplied, which is always
    /// the case outside the editor.
    /// </summary>
    private System.IO.MemoryStream pdbStream;
    #region static

    /// <summary>
    /// Destroying the GameObject triggers OnDestroy, which closes the assembly streams; nothing
    /// happens when no instance exists.
    /// </summary>
    public static void Release()
    {
        if (null != _instance)
        {
            GameObject.Destroy(_instance.gameObject);
            _instance = null;
            UnityEngine.Debug.Log("释放 ILR 实例");
        }
    }

    #endregion

    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();
        // Names the GameObject after the class, so it shows as ILRBoot in the hierarchy.
        this.gameObject.name = GetType().Name;

        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // Loading runs as a coroutine because the editor path waits across frames for its file
        // reads.
        StartCoroutine(LoadHotFixAssembly());
    }

    IEnumerator LoadHotFixAssembly()
    {
        appdomain = new AppDomain();
        // 加载 DLL
        Action<byte[], byte[]> initdll = (DLL, PDB) =>
        {
            // Wraps the raw bytes in streams held on fields, so they can be closed later in
            // OnDestroy.
            if (PDB != null)
                pdbStream = new MemoryStream(PDB);

            // A failed load, missing DLL bytes included, is logged and returns before any
            // registration, so the entry point never runs.
            try
            {
                dllStream = new MemoryStream(DLL);
                appdomain.LoadAssembly(dllStream, pdbStream, new PdbReaderProvider());
            }
            catch (Exception e)
            {
                Debug.LogError("加载热更DLL失败 : " + e);
                return;
            }

			// Registration happens only after a successful load and before OnHotFixLoaded, so the
			// script's first code already sees every adapter and convertor.
			InitializeILRuntime();
            OnHotFixLoaded();
        };

        // The editor reads loose files from StreamingAssets, with symbols; other builds take only
        // the DLL through ResLoader.
        if (Application.isEditor)
        {
            WWW dllwww = new WWW(ResPathTool.Instance.StreamingAssetsPath + "/HotFix_Project.dll");
            byte[] dll = null;
            byte[] pdb = null;
            while (!dllwww.isDone) yield return null;
            // A failed read is only logged and leaves dll null.
            if (!string.IsNullOrEmpty(dllwww.error))
                Debug.LogError(dllwww.error);
            else
                dll = dllwww.bytes;
            // The PDB is optional: a failed read is logged, pdb stays null and loading goes on
            // without symbols.
            WWW pdbwww = new WWW(ResPathTool.Instance.StreamingAssetsPath + "/HotFix_Project.pdb");
            while (!pdbwww.isDone) yield return null;
            if(!string.IsNullOrEmpty(pdbwww.error))
                Debug.LogError(pdbwww.error);
            else
                pdb = pdbwww.bytes;
            // initdll runs synchronously, so loading, registration and the entry point have all
            // run before the requests are disposed.
            initdll(dll, pdb);
            dllwww.Dispose();
            pdbwww.Dispose();
        }
        else
        {
            // The DLL ships as a text asset; its raw bytes are loaded with no PDB, and this
            // gameObject is passed as the owner argument.
            ResLoader.Instance.Load("hotfix_project.bytes", (UnityEngine.Object dll) =>
            {
                // The as cast yields null when the loaded object is not a TextAsset.
                TextAsset textAsset = dll as TextAsset;
                initdll(textAsset.bytes, null);
            }, gameObject); 
        }
    }

    /// <summary>
    /// Registers in a fixed order: method redirections, generated bindings, cross-domain adapters,
    /// delegate convertors, then LitJson's redirections.
    /// </summary>
    void InitializeILRuntime()
    {
        InitCLRRedirection();

        //方法转换
        CLRBindings.Initialize(appdomain);
        //这里需要注册所有热更DLL中用到的跨域继承Adapter，否则无法正确抓取引用
        InitILRuntime();
        InitDelegateAdapter();

		// Registers LitJson's own method redirections on this domain.
		JsonMapper.RegisterILRuntimeCLRRedirection(appdomain);
    }
    /// <summary>
    /// Lets script classes derive from MonoBehaviour and yield coroutines through their CLR
    /// adapters.
    /// </summary>
    private void InitILRuntime()
    {
        //注册Adapter
        appdomain.RegisterCrossBindingAdaptor(new MonoBehaviourAdapter());
        appdomain.RegisterCrossBindingAdaptor(new CoroutineAdapter());
    }
    /// <summary>
    /// Scans GameObject's public methods and redirects every overload with one type parameter named
    /// AddComponent or GetComponent. Script calls such as AddComponent&lt;T&gt;() then reach the
    /// static handlers below instead of the plain CLR method.
    /// </summary>
    unsafe void InitCLRRedirection()
    {
        #region GameObject

        foreach (var method in typeof(GameObject).GetMethods())
        {
            if (method.Name == "AddComponent" && method.GetGenericArguments().Length == 1)
            {
                appdomain.RegisterCLRMethodRedirection(method, AddComponent);
            }
        }
        foreach (var method in
            typeof(GameObject).GetMethods())
        {
            if (method.Name == "GetComponent" && method.GetGenericArguments().Length == 1)
            {
                appdomain.RegisterCLRMethodRedirection(method, GetComponent);
            }
        }
        
        #endregion
    }

    /// <summary>
    /// RegisterMethodDelegate and RegisterFunctionDelegate allow script lambdas of those signatures
    /// to exist as Action or Func. Each RegisterDelegateConvertor turns such an Action or Func into
    /// the named CLR delegate type, so it can be passed to CLR APIs.
    /// </summary>
    void InitDelegateAdapter()
    {
        appdomain.DelegateManager.RegisterMethodDelegate<string>();
        appdomain.DelegateManager.RegisterMethodDelegate<AssetBundleAgant>();

        // OnLoadComplate receives an AssetBundleAgant, which matches the Action<AssetBundleAgant>
        // signature registered just above.
        appdomain.DelegateManager.RegisterDelegateConvertor<OnLoadComplate>((act) =>
        {
            return new OnLoadComplate((abAgant) =>
            {
                ((Action<AssetBundleAgant>)act)(abAgant);
            });
        });

        appdomain.DelegateManager.RegisterDelegateConvertor<UnityAction>((act) =>
        {
            return new UnityAction(() =>
            {
                ((Action)act)();
            });
        });

        appdomain.DelegateManager.RegisterMethodDelegate<object, ILTypeInstance>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.Object>();
        appdomain.DelegateManager.RegisterFunctionDelegate<ILTypeInstance, bool>();
        // The Func<ILTypeInstance, bool> registered just above is what arrives here and gets
        // wrapped as a Predicate.
        appdomain.DelegateManager.RegisterDelegateConvertor<Predicate<ILTypeInstance>>((act) =>
        {
            return new Predicate<ILTypeInstance>((obj) =>
            {
                return ((Func<ILTypeInstance, bool>)act)(obj);
            });
        });
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.Texture2D>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.AudioClip>();

        // DOTween callbacks written in script arrive as a plain Action and are rewrapped as
        // TweenCallback.
        appdomain.DelegateManager.RegisterDelegateConvertor<TweenCallback>((act) =>
        {
            return new TweenCallback(() =>
            {
                ((System.Action)act)();
            });
        });

        appdomain.DelegateManager.RegisterMethodDelegate<ILTypeInstance>();
        appdomain.DelegateManager.RegisterMethodDelegate<Transform>();
        appdomain.DelegateManager.RegisterMethodDelegate<Animator>();
        appdomain.DelegateManager.RegisterMethodDelegate<UnityWebRequest>();
        appdomain.DelegateManager.RegisterMethodDelegate<BaseEventData>();
        // UI event handlers written as Action<BaseEventData> become UnityAction<BaseEventData> for
        // UnityEvent listeners.
        appdomain.DelegateManager.RegisterDelegateConvertor<UnityEngine.Events.UnityAction<BaseEventData>>((act) =>
        {
            return new UnityEngine.Events.UnityAction<BaseEventData>((data) =>
            {
                ((Action<BaseEventData>)act)(data);
            });
        });

        appdomain.DelegateManager.RegisterDelegateConvertor<Action<BaseEventData>>((act) =>
        {
            return new Action<BaseEventData>((data) =>
            {
                ((Action<BaseEventData>)act)(data);
            });
        });
        appdomain.DelegateManager.RegisterMethodDelegate<UnityEngine.TextMesh>();
        appdomain.DelegateManager.RegisterFunctionDelegate<string, bool>();
        appdomain.DelegateManager.RegisterDelegateConvertor<Predicate<string>>((act) =>
        {
            return new Predicate<string>((obj) =>
            {
                return ((Func<string, bool>)act)(obj);
            });
        });
        appdomain.DelegateManager.RegisterMethodDelegate<bool>();

        appdomain.DelegateManager.RegisterFunctionDelegate<ILTypeInstance, ILTypeInstance, int>();
        // A script comparison such as (a, b) => a.x - b.x arrives as Func<ILTypeInstance,
        // ILTypeInstance, int> and becomes a Comparison for sorting script objects.
        appdomain.DelegateManager.RegisterDelegateConvertor<Comparison<ILTypeInstance>>((act) =>
        {
            return new Comparison<ILTypeInstance>((x, y) =>
            {
                return ((Func<ILTypeInstance, ILTypeInstance, int>)act)(x, y);
            });
        });
    }

    void OnHotFixLoaded()
    {
        // Calls the static method ILRMain on HotFix_Project.Main, with no instance and no
        // arguments.
        appdomain.Invoke("HotFix_Project.Main", "ILRMain", null, null);
    }

    void Update()
    {
    }

    void LateUpdate()
    {
    }
    #endregion

    #region HotFixInvoke

    /// <summary>
    /// Handles a redirected GameObject.AddComponent&lt;T&gt;(). For a CLR type T it adds the
    /// component directly. For a script type T it adds a MonoBehaviourAdapter.Adaptor, links it
    /// both ways with a new script instance and returns that script instance. The result is pushed
    /// into the slot the GameObject argument held.
    /// </summary>
    static unsafe StackObject* AddComponent(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
    {
        ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
        // The only stack argument is the GameObject itself, one slot below the stack pointer.
        StackObject* ___gameobject = ILIntepreter.Minus(__esp, 1);

        GameObject __this = (GameObject)typeof(GameObject).CheckCLRTypes(StackObject.ToObject(___gameobject, __domain, __mStack));
        if (__this == null)
        {
            throw new System.NullReferenceException();
        }
        // The slot is freed after reading, so the result can be pushed into it.
        __intp.Free(___gameobject);

        IType[] genericArguments = __method.GenericArguments;
        if (genericArguments != null && genericArguments.Length == 1)
        {
            IType type = genericArguments[0];
            object res;
            if (type is CLRType)
            {
                res = __this.AddComponent(type.TypeForCLR);
            }
            else
            {
                var ilInstance = new ILTypeInstance(type as ILType, false);
                var clrInstance = __this.AddComponent<MonoBehaviourAdapter.Adaptor>();
                clrInstance.ILInstance = ilInstance;
                clrInstance.AppDomain = __domain;
                ilInstance.CLRInstance = clrInstance;
                // Script code receives the script instance, not the adapter component.
                res = clrInstance.ILInstance;

                clrInstance.Awake();//因为Unity调用这个方法时还没有ILInstance，因此补调一次
                // OnEnable also ran before the link existed, so it is called again by hand as
                // well.
                clrInstance.OnEnable();
            }

            return ILIntepreter.PushObject(___gameobject, __mStack, res);
        }

        // Without exactly one generic argument, nothing is pushed and the stack pointer comes back
        // unchanged.
        return __esp;
    }

    /// <summary>
    /// Handles a redirected GameObject.GetComponent&lt;T&gt;() in the same stack layout as
    /// AddComponent. For a script type T it scans the adaptor components and returns the first one
    /// whose linked script instance has type T; if none match, null is pushed.
    /// </summary>
    static unsafe StackObject* GetComponent(ILIntepreter __intp, StackObject* __esp, IList<object> __mStack, CLRMethod __method, bool isNewObj)
    {
        ILRuntime.Runtime.Enviorment.AppDomain __domain = __intp.AppDomain;
        StackObject* ___gameobject = ILIntepreter.Minus(__esp, 1);

        GameObject __this = (GameObject)typeof(GameObject).CheckCLRTypes(StackObject.ToObject(___gameobject, __domain, __mStack));
        if (__this == null)
        {
            throw new System.NullReferenceException();
        }
        __intp.Free(___gameobject);

        IType[] genericArguments = __method.GenericArguments;
        if (genericArguments != null && genericArguments.Length == 1)
        {
            IType type = genericArguments[0];
            object res = null;
            if (type is CLRType)
            {
                res = __this.GetComponent(type.TypeForCLR);
            }
            else
            {
                var clrInstances = __this.GetComponents<MonoBehaviourAdapter.Adaptor>();
                foreach (var clrInstance in clrInstances)
                {
                    // Skips adapters not yet linked to a script instance.
                    if (clrInstance.ILInstance!=null)
                    {
                        // The comparison is by exact type, so a component whose script type
                        // derives from T does not match.
                        if (clrInstance.ILInstance.Type == type)
                        {
                            res = clrInstance.ILInstance;
                            break;
                        }
                    }
                }
            }

            return ILIntepreter.PushObject(___gameobject, __mStack, res);
        }

        return __esp;
    }
    #endregion

    /// <summary>
    /// Both streams use null-conditional calls because either may never have been created, such as
    /// pdbStream whenever no PDB was loaded.
    /// </summary>
    void OnDestroy()
    {
        dllStream?.Close();
        pdbStream?.Close();
    }
}
