// Stand-in for the ILRuntime interpreter's ILIntepreter, ILTypeInstance and StackObject
// (ILRuntime.Runtime.Intepreter, ILRuntime.Runtime.Stack) (stubs/ILRuntime): script objects are real
// CLR objects wrapped by ILTypeInstance. The stack members exist so CLR redirections compile; no
// interpreter stack runs here, so they are never reached at run time.
using System.Collections.Generic;
using ILRuntime.CLR.TypeSystem;
using ILRuntime.Runtime.Stack;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

namespace ILRuntime.Runtime.Intepreter
{
    public class ILTypeInstance
    {
        public ILTypeInstance(ILType type, bool initializeCLRInstance = true)
        {
            Type = type;
            Instance = System.Activator.CreateInstance(type.TypeForCLR, true);
        }

        public ILTypeInstance(ILType type, object instance)
        {
            Type = type;
            Instance = instance;
        }

        public ILType Type { get; }
        /// <summary>The real object of the script type.</summary>
        public object Instance { get; }
        /// <summary>The CLR-side adaptor object linked to this script object, if any.</summary>
        public object CLRInstance { get; set; }

        public override string ToString()
        {
            return Instance == null ? Type.FullName : Instance.ToString();
        }
    }

    public unsafe class ILIntepreter
    {
        public ILIntepreter(AppDomain domain)
        {
            AppDomain = domain;
        }

        public AppDomain AppDomain { get; }

        public static StackObject* Minus(StackObject* a, int b)
        {
            return a - b;
        }

        public void Free(StackObject* esp)
        {
            esp->ObjectType = ObjectTypes.Null;
        }

        public static StackObject* PushObject(StackObject* esp, IList<object> mStack, object obj, bool isBox = false)
        {
            esp->ObjectType = ObjectTypes.Object;
            esp->Value = mStack.Count;
            mStack.Add(obj);
            return esp + 1;
        }
    }
}

namespace ILRuntime.Runtime.Stack
{
    public enum ObjectTypes
    {
        Null,
        Object,
    }

    public struct StackObject
    {
        public ObjectTypes ObjectType;
        public int Value;

        public static unsafe object ToObject(StackObject* esp, AppDomain appdomain, IList<object> mStack)
        {
            return esp->ObjectType == ObjectTypes.Object ? mStack[esp->Value] : null;
        }
    }
}
