// Stand-in for the Unity engine's Android bridge (stubs/UnityEngine): AndroidJavaObject/Class/Proxy and the JNI helpers, resolving Java class names to same-named C# classes in the Sdk stand-in assembly.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    /// <summary>
    /// Java class names become C# types looked up in the assembly named Sdk, with slashes turned
    /// into dots. Calls, fields and constructors then go through reflection on those types.
    /// JNIHandles stands in for JNI references and method ids by wrapping objects, or (type, name,
    /// argument count) tuples, in GCHandles that AndroidJNI turns back into objects. An
    /// AndroidJavaClass holds only a type, so its calls reach static members.
    /// </summary>
    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    // Members are called by name via reflection; AndroidJavaObject arguments are unwrapped and object results wrapped.
    static class JavaBridge
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic;
        static Assembly sdk;

        internal static Type Resolve(string className)
        {
            sdk ??= Assembly.Load("Sdk");
            return sdk.GetType(className.Replace('/', '.'), false) ?? throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }

        internal static object Unwrap(object a) => a is AndroidJavaObject j && !(a is AndroidJavaClass) ? j.target : a;

        internal static object Invoke(Type type, object target, string name, object[] args)
        {
            args = (args ?? Array.Empty<object>()).Select(Unwrap).ToArray();
            BindingFlags flags = Any | (target == null ? BindingFlags.Static : BindingFlags.Instance);
            MethodInfo m = null;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                // Unlike a JNI lookup by exact signature, the method is picked by name and
                // argument count, preferring the overload whose parameter types accept the most
                // arguments; a null argument counts as fitting any parameter.
                m = t.GetMethods(flags | BindingFlags.DeclaredOnly).Where(x => x.Name == name && x.GetParameters().Length == args.Length)
                    .OrderByDescending(x => x.GetParameters().Zip(args, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)).Count(ok => ok)).FirstOrDefault();
            }
            if (m == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: " + name);
            }
            ParameterInfo[] ps = m.GetParameters();
            for (int i = 0; i < args.Length; i++) args[i] = Convert(args[i], ps[i].ParameterType);
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                throw;
            }
        }

        internal static object GetMember(Type type, object target, string name)
        {
            BindingFlags flags = Any | (target == null ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.FlattenHierarchy;
            FieldInfo f = type.GetField(name, flags);
            if (f != null)
            {
                return f.GetValue(target);
            }
            PropertyInfo p = type.GetProperty(name, flags) ?? throw new AndroidJavaException("java.lang.NoSuchFieldError: " + name);
            return p.GetValue(target);
        }

        internal static void SetMember(Type type, object target, string name, object value)
        {
            BindingFlags flags = Any | (target == null ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.FlattenHierarchy;
            value = Unwrap(value);
            FieldInfo f = type.GetField(name, flags);
            if (f != null)
            {
                f.SetValue(target, Convert(value, f.FieldType));
                return;
            }
            PropertyInfo p = type.GetProperty(name, flags) ?? throw new AndroidJavaException("java.lang.NoSuchFieldError: " + name);
            p.SetValue(target, Convert(value, p.PropertyType));
        }

        internal static object Convert(object v, Type to)
        {
            if (v == null || to.IsInstanceOfType(v))
            {
                return v;
            }
            if (to == typeof(string))
            {
                return v.ToString();
            }
            return System.Convert.ChangeType(v, to);
        }

        internal static T Result<T>(object r)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)(r == null ? null : r as AndroidJavaObject ?? new AndroidJavaObject(r));
            }
            return (T)Convert(r is AndroidJavaObject j ? j.target : r, typeof(T));
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        internal readonly Type type;
        internal readonly object target;

        public AndroidJavaObject(string className, params object[] args)
        {
            type = JavaBridge.Resolve(className);
            object[] a = (args ?? Array.Empty<object>()).Select(JavaBridge.Unwrap).ToArray();
            target = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, a, null);
        }
        internal AndroidJavaObject(Type type) { this.type = type; }
        internal AndroidJavaObject(object target) { this.target = target; type = target.GetType(); }

        public void Call(string methodName, params object[] args) => JavaBridge.Invoke(type, target, methodName, args);
        public T Call<T>(string methodName, params object[] args) => JavaBridge.Result<T>(JavaBridge.Invoke(type, target, methodName, args));
        public void CallStatic(string methodName, params object[] args) => JavaBridge.Invoke(type, null, methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => JavaBridge.Result<T>(JavaBridge.Invoke(type, null, methodName, args));
        public T Get<T>(string fieldName) => JavaBridge.Result<T>(JavaBridge.GetMember(type, target, fieldName));
        public void Set<T>(string fieldName, T val) => JavaBridge.SetMember(type, target, fieldName, val);
        public T GetStatic<T>(string fieldName) => JavaBridge.Result<T>(JavaBridge.GetMember(type, null, fieldName));
        public IntPtr GetRawObject() => JNIHandles.Of(target);
        public IntPtr GetRawClass() => JNIHandles.Of(type);
        public override string ToString() => target?.ToString() ?? type.FullName;
        /// <summary>
        /// Releases nothing, unlike Unity, which frees the Java reference the object holds.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(JavaBridge.Resolve(className)) { }
    }

    // The proxy object itself is handed to the Sdk side, which calls Invoke("onXxx", args).
    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface) { javaInterfaceName = javaInterface; }
        internal readonly string javaInterfaceName;

        public virtual AndroidJavaObject Invoke(string methodName, object[] args) => JavaBridge.Result<AndroidJavaObject>(JavaBridge.Invoke(GetType(), this, methodName, args));
    }

    static class JNIHandles
    {
        internal static IntPtr Of(object o) => o == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(o));
        internal static object Target(IntPtr p) => p == IntPtr.Zero ? null : GCHandle.FromIntPtr(p).Target;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct jvalue
    {
        [FieldOffset(0)] public bool z;
        [FieldOffset(0)] public sbyte b;
        [FieldOffset(0)] public char c;
        [FieldOffset(0)] public short s;
        [FieldOffset(0)] public int i;
        [FieldOffset(0)] public long j;
        [FieldOffset(0)] public float f;
        [FieldOffset(0)] public double d;
        [FieldOffset(0)] public IntPtr l;
    }

    public static class AndroidJNIHelper
    {
        // A method id is a handle to (class, name, argument count from the signature).
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
        {
            string ps = signature.Substring(1, signature.IndexOf(')') - 1);
            int argc = 0;
            for (int i = 0; i < ps.Length; i++, argc++)
            {
                while (ps[i] == '[') i++;
                if (ps[i] == 'L')
                {
                    i = ps.IndexOf(';', i);
                }
            }
            return JNIHandles.Of(((Type)JNIHandles.Target(javaClass), methodName, argc));
        }

        public static jvalue[] CreateJNIArgArray(object[] args) => args.Select(a => a switch
        {
            bool v => new jvalue { z = v },
            int v => new jvalue { i = v },
            long v => new jvalue { j = v },
            float v => new jvalue { f = v },
            double v => new jvalue { d = v },
            short v => new jvalue { s = v },
            char v => new jvalue { c = v },
            _ => new jvalue { l = JNIHandles.Of(JavaBridge.Unwrap(a)) },
        }).ToArray();
    }

    public static class AndroidJNI
    {
        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) => JNIHandles.Of(Call(obj, methodID, args));
        static object Call(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            var (type, name, argc) = ((Type, string, int))JNIHandles.Target(methodID);
            object target = JNIHandles.Target(obj);
            // Unlike JNI, which binds an exact signature, the id keeps only the argument count, so
            // the first method found with that name and count is called whatever its parameter
            // types.
            MethodInfo m = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc) ?? throw new AndroidJavaException("java.lang.NoSuchMethodError: " + name);
            object[] a = m.GetParameters().Select((p, i) => Arg(args[i], p.ParameterType)).ToArray();
            return m.Invoke(target, a);
        }

        static object Arg(jvalue v, Type t) =>
            t == typeof(bool) ? v.z : t == typeof(int) ? v.i : t == typeof(long) ? v.j : t == typeof(float) ? v.f :
            t == typeof(double) ? v.d : t == typeof(short) ? v.s : t == typeof(char) ? v.c : JavaBridge.Convert(JNIHandles.Target(v.l), t);
    }
}
