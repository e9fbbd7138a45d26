/*
 * Lets interpreted script code inherit from ABManager across the interpreter boundary. The adaptor
 * reports ABManager as the CLR base type and the nested Adaptor as the adaptor type. CreateCLRInstance
 * builds one Adaptor per script object, bound to it. The nested Adaptor forwards Load calls to the
 * script type's own Load method, which it looks up once and caches.
 */
using System;
using System.Reflection;

using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using DalroRen.Script.ResMgr;

//适配器一般是作为跨域继承使用的，但某些情况下可能需要被CLR直接引用到
internal class ABManagerAdapter : CrossBindingAdaptor
{
    public override Type BaseCLRType
    {
        get
        {
            return typeof(ABManager);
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

    public class Adaptor : ABManager, CrossBindingAdaptorType
    {
        ILTypeInstance instance;
        ILRuntime.Runtime.Enviorment.AppDomain appdomain;
        IMethod mLoadMethod;
        /// <summary>
        /// Records whether the lookup has run, so that a Load method that was not found, cached as
        /// null, is not looked up again.
        /// </summary>
        bool mLoadMethodGot = false;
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
            set { instance = value; }
        }

        public ILRuntime.Runtime.Enviorment.AppDomain AppDomain
        {
            get { return appdomain; }
            set { appdomain = value; }
        }

        public void Load(string abPath, OnLoadComplate complate, object owner = null, LoadMode mode = LoadMode.Syn)
        {
            if (instance != null)
            {
                // The lookup runs only on the first call with a live instance. Later calls reuse
                // the cached IMethod, or skip the invoke when it is null.
                if (!this.mLoadMethodGot)
                {
                    mLoadMethod = instance.Type.GetMethod("Load");

                    mLoadMethodGot = true;
                }

                if (this.mLoadMethod != null)
                {
                    appdomain.Invoke(this.mLoadMethod, instance, abPath, complate, owner, mode);
                }

                // With a null instance the call does nothing, and the callback never fires.
                return;
            }
        }

        /// <summary>
        /// Uses the script object's own ToString when the script type overrides it, or when no
        /// override resolves. When the override resolves to a CLR method, it returns the script
        /// type's full name.
        /// </summary>
        public override string ToString()
        {
            IMethod m = appdomain.ObjectType.GetMethod("ToString", 0);
            m = instance.Type.GetVirtualMethod(m);
            if (m == null || m is ILMethod)
            {
                return instance.ToString();
            }
            else
                return instance.Type.FullName;
        }
    }
}
