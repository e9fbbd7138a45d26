// Stand-in for the ILRuntime interpreter's type and method wrappers (ILRuntime.CLR.TypeSystem,
// ILRuntime.CLR.Method) (stubs/ILRuntime): thin wrappers over System.Reflection; script types
// (from the loaded hot-fix assembly) are ILType/ILMethod, the rest CLRType/CLRMethod.
using System;
using System.Linq;
using System.Reflection;
using ILRuntime.CLR.Method;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

namespace ILRuntime.CLR.TypeSystem
{
    public interface IType
    {
        string Name { get; }
        string FullName { get; }
        Type TypeForCLR { get; }
        /// <summary>paramCount -1 matches any parameter count.</summary>
        IMethod GetMethod(string name, int paramCount = -1, bool declaredOnly = false);
        IMethod GetVirtualMethod(IMethod method);
    }

    public abstract class ReflectionType : IType
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        readonly Type type;

        protected ReflectionType(Type type, AppDomain domain)
        {
            this.type = type;
            AppDomain = domain;
        }

        public string Name { get { return type.Name; } }
        public string FullName { get { return type.FullName; } }
        public Type TypeForCLR { get { return type; } }
        internal AppDomain AppDomain { get; }

        public IMethod GetMethod(string name, int paramCount = -1, bool declaredOnly = false)
        {
            for (var t = type; t != null; t = declaredOnly ? null : t.BaseType)
            {
                var mi = t.GetMethods(All | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && (paramCount < 0 || m.GetParameters().Length == paramCount));
                if (mi != null)
                    return ReflectionMethod.Wrap(mi, AppDomain);
            }
            return null;
        }

        /// <summary>The most derived method of this type overriding (or equal to) the given one.</summary>
        public IMethod GetVirtualMethod(IMethod method)
        {
            var baseMi = ((ReflectionMethod)method).MethodInfo;
            var sig = baseMi.GetParameters().Select(p => p.ParameterType).ToArray();
            var mi = type.GetMethod(baseMi.Name, All, null, sig, null);
            return mi == null ? method : ReflectionMethod.Wrap(mi, AppDomain);
        }

        public override string ToString()
        {
            return FullName;
        }
    }

    /// <summary>
    /// Unlike ILRuntime's ILType, which the interpreter builds from the hot-fix assembly's
    /// Mono.Cecil definitions, this one holds a System.Type that the CLR has already loaded, so
    /// calls to its methods run as compiled code.
    /// </summary>
    public class ILType : ReflectionType
    {
        public ILType(Type type, AppDomain domain) : base(type, domain) { }
    }

    public class CLRType : ReflectionType
    {
        public CLRType(Type type, AppDomain domain) : base(type, domain) { }
    }
}

namespace ILRuntime.CLR.Method
{
    using ILRuntime.CLR.TypeSystem;

    public interface IMethod
    {
        string Name { get; }
        int ParameterCount { get; }
    }

    public abstract class ReflectionMethod : IMethod
    {
        protected readonly AppDomain domain;

        protected ReflectionMethod(MethodInfo mi, AppDomain domain)
        {
            MethodInfo = mi;
            this.domain = domain;
        }

        internal static IMethod Wrap(MethodInfo mi, AppDomain domain)
        {
            return domain.GetType(mi.DeclaringType) is ILType ? new ILMethod(mi, domain) : (IMethod)new CLRMethod(mi, domain);
        }

        public MethodInfo MethodInfo { get; }
        public string Name { get { return MethodInfo.Name; } }
        public int ParameterCount { get { return MethodInfo.GetParameters().Length; } }

        public override string ToString()
        {
            return MethodInfo.DeclaringType + "::" + MethodInfo;
        }
    }

    public class ILMethod : ReflectionMethod
    {
        public ILMethod(MethodInfo mi, AppDomain domain) : base(mi, domain) { }
    }

    public class CLRMethod : ReflectionMethod
    {
        public CLRMethod(MethodInfo mi, AppDomain domain) : base(mi, domain) { }

        public IType[] GenericArguments
        {
            get { return MethodInfo.IsGenericMethod ? MethodInfo.GetGenericArguments().Select(domain.GetType).ToArray() : null; }
        }
    }
}
