/*
 * Lets script classes derive from MonoBehaviour. The nested Adaptor is the component that sits on
 * the GameObject; it forwards the lifecycle messages to the linked script instance's methods of
 * the same name, each looked up once and cached.
 */
using System;
using System.Collections.Generic;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using UnityEngine;

public class MonoBehaviourAdapter : CrossBindingAdaptor
{
    public override Type BaseCLRType
    {
        get
        {
            return typeof(MonoBehaviour);
        }
    }

    public override Type AdaptorType
    {
        get
        {
            return typeof(Adaptor);
        }
    }

    public override object CreateCLRInstance(ILRuntime.Runtime.Enviorment.AppDomain appdomain, ILTypeInstance instance)
    {
        return new Adaptor(appdomain, instance);
    }

    /// <summary>
    /// Unity creates components through AddComponent with the parameterless constructor, so the
    /// script instance and AppDomain are linked afterwards through the ILInstance and AppDomain
    /// setters.
    /// </summary>
    public class Adaptor : MonoBehaviour, CrossBindingAdaptorType
    {
        ILTypeInstance instance;
        ILRuntime.Runtime.Enviorment.AppDomain appdomain;
        /// <summary>
        /// Maps a message name to its script method; a null entry is kept too, so a message the
        /// script lacks is looked up only once.
        /// </summary>
        readonly Dictionary<string, IMethod> methods = new Dictionary<string, IMethod>();

        public Adaptor()
        {
        }

        public Adaptor(ILRuntime.Runtime.Enviorment.AppDomain appdomain, ILTypeInstance instance)
        {
            this.appdomain = appdomain;
            this.instance = instance;
        }

        public ILTypeInstance ILInstance
        {
            get { return instance; }
            // The cached methods belong to the previous instance's type, so linking another
            // instance drops them.
            set { instance = value; methods.Clear(); }
        }

        public ILRuntime.Runtime.Enviorment.AppDomain AppDomain
        {
            get { return appdomain; }
            set { appdomain = value; }
        }

        // Unity 先于脚本实例关联调用一次，此时 instance 为空，什么都不做
        void Forward(string name)
        {
            if (instance == null)
                return;
            IMethod method;
            if (!methods.TryGetValue(name, out method))
            {
                method = instance.Type.GetMethod(name, 0);
                methods[name] = method;
            }
            // A message the script type does not define is ignored.
            if (method != null)
                appdomain.Invoke(method, instance, null);
        }

        /// <summary>
        /// Awake and OnEnable are public and can be called from other code, for example after
        /// ILInstance is set; the other messages are private and reached only through Unity.
        /// </summary>
        public void Awake() { Forward("Awake"); }
        public void OnEnable() { Forward("OnEnable"); }
        void Start() { Forward("Start"); }
        /// <summary>
        /// Update and LateUpdate run every frame; for a script without them, each call costs only
        /// the dictionary lookup.
        /// </summary>
        void Update() { Forward("Update"); }
        void LateUpdate() { Forward("LateUpdate"); }
        void OnDisable() { Forward("OnDisable"); }
        void OnDestroy() { Forward("OnDestroy"); }
    }
}
