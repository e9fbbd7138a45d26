// Stand-in for the ILRuntime interpreter's ILRuntime.Runtime.Enviorment.AppDomain (stubs/ILRuntime):
// the hot-fix DLL is loaded with Assembly.Load and runs as real CLR code; calls go by reflection;
// registrations are only recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ILRuntime.CLR.Method;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Mono.Cecil.Cil;
using ILRuntime.Runtime.Intepreter;
using ILRuntime.Runtime.Stack;

namespace ILRuntime.Runtime.Enviorment
{
    public unsafe delegate StackObject* CLRRedirectionDelegate(ILIntepreter intp, StackObject* esp, IList<object> mStack, CLRMethod method, bool isNewObj);

    public class AppDomain
    {
        /// <summary>Assemblies loaded through LoadAssembly (the script side).</summary>
        public readonly List<Assembly> LoadedAssemblies = new List<Assembly>();
        public readonly Dictionary<MethodBase, CLRRedirectionDelegate> RedirectMap = new Dictionary<MethodBase, CLRRedirectionDelegate>();
        public readonly Dictionary<Type, CrossBindingAdaptor> CrossBindingAdaptors = new Dictionary<Type, CrossBindingAdaptor>();
        /// <summary>Other registrations by name, e.g. "CLRBindings", "LitJson".</summary>
        public readonly List<string> Registrations = new List<string>();
        public DelegateManager DelegateManager { get; }
        readonly Dictionary<Type, IType> types = new Dictionary<Type, IType>();

        public AppDomain()
        {
            DelegateManager = new DelegateManager();
        }

        public IType ObjectType
        {
            get { return GetType(typeof(object)); }
        }

        /// <summary>
        /// The symbolReader argument is ignored in this stub, and the symbol bytes go straight to
        /// Assembly.Load; ILRuntime reads them through the given provider.
        /// </summary>
        public void LoadAssembly(Stream stream, Stream symbol, ISymbolReaderProvider symbolReader)
        {
            byte[] dll = ReadAll(stream);
            byte[] pdb = symbol == null ? null : ReadAll(symbol);
            LoadedAssemblies.Add(pdb == null ? Assembly.Load(dll) : Assembly.Load(dll, pdb));
        }

        static byte[] ReadAll(Stream s)
        {
            if (s.CanSeek)
                s.Position = 0;
            var ms = new MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }

        internal bool IsScriptType(Type t)
        {
            return t != null && LoadedAssemblies.Contains(t.Assembly);
        }

        /// <summary>Script types (from the loaded assemblies) first, then any CLR type by full name.</summary>
        public IType GetType(string fullName)
        {
            foreach (var asm in LoadedAssemblies)
            {
                var t = asm.GetType(fullName);
                if (t != null)
                    return GetType(t);
            }
            var clr = Type.GetType(fullName);
            if (clr == null)
            {
                foreach (var asm in System.AppDomain.CurrentDomain.GetAssemblies())
                {
                    clr = asm.GetType(fullName);
                    if (clr != null)
                        break;
                }
            }
            return clr == null ? null : GetType(clr);
        }

        public IType GetType(Type t)
        {
            if (t == null)
                return null;
            lock (types)
            {
                if (!types.TryGetValue(t, out var it))
                {
                    it = IsScriptType(t) ? new ILType(t, this) : (IType)new CLRType(t, this);
                    types[t] = it;
                }
                return it;
            }
        }

        public object Invoke(string type, string method, object instance, params object[] p)
        {
            var t = GetType(type);
            if (t == null)
                throw new TypeLoadException("Cannot find type " + type);
            var m = t.GetMethod(method, p == null ? 0 : p.Length);
            if (m == null)
                throw new MissingMethodException(type, method);
            return Invoke(m, instance, p);
        }

        /// <summary>Calls the wrapped method; script objects (ILTypeInstance) are unwrapped to the real ones.</summary>
        public object Invoke(IMethod m, object instance, params object[] p)
        {
            var mi = ((ReflectionMethod)m).MethodInfo;
            object target = instance is ILTypeInstance ti ? ti.Instance : instance;
            object[] args = p?.Select(a => a is ILTypeInstance ai ? ai.Instance : a).ToArray();
            if (args != null && args.Length == 0 && mi.GetParameters().Length == 0)
                args = null;
            try
            {
                return mi.Invoke(mi.IsStatic ? null : target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // In this stub a script exception reaches the caller as its own type with its
                // original stack trace; ILRuntime itself reports script errors as
                // ILRuntimeException.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public void RegisterCLRMethodRedirection(MethodBase mi, CLRRedirectionDelegate func)
        {
            if (mi != null)
                RedirectMap[mi] = func;
        }

        public void RegisterCrossBindingAdaptor(CrossBindingAdaptor adaptor)
        {
            if (adaptor.BaseCLRType != null)
                CrossBindingAdaptors[adaptor.BaseCLRType] = adaptor;
            if (adaptor.BaseCLRTypes != null)
                foreach (var t in adaptor.BaseCLRTypes)
                    CrossBindingAdaptors[t] = adaptor;
        }
    }

    /// <summary>Records the delegate signatures and convertors the boot registers.</summary>
    public class DelegateManager
    {
        public readonly List<Type> MethodDelegates = new List<Type>();
        public readonly List<Type> FunctionDelegates = new List<Type>();
        public readonly Dictionary<Type, Func<Delegate, Delegate>> Convertors = new Dictionary<Type, Func<Delegate, Delegate>>();

        public void RegisterMethodDelegate<T1>() { MethodDelegates.Add(typeof(Action<T1>)); }
        public void RegisterMethodDelegate<T1, T2>() { MethodDelegates.Add(typeof(Action<T1, T2>)); }
        public void RegisterFunctionDelegate<T1, TResult>() { FunctionDelegates.Add(typeof(Func<T1, TResult>)); }
        public void RegisterFunctionDelegate<T1, T2, TResult>() { FunctionDelegates.Add(typeof(Func<T1, T2, TResult>)); }

        public void RegisterDelegateConvertor<T>(Func<Delegate, Delegate> action)
        {
            Convertors[typeof(T)] = action;
        }
    }

    /// <summary>Base of the project's cross-domain inheritance adaptors.</summary>
    public abstract class CrossBindingAdaptor
    {
        public abstract Type BaseCLRType { get; }
        public virtual Type[] BaseCLRTypes
        {
            get { return null; }
        }
        public abstract Type AdaptorType { get; }
        public abstract object CreateCLRInstance(AppDomain appdomain, ILTypeInstance instance);
    }

    public interface CrossBindingAdaptorType
    {
        ILTypeInstance ILInstance { get; }
    }
}
