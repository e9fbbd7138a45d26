// Stand-in for ILRuntime's small helpers (stubs/ILRuntime): CLR type checks, the generated
// bindings entry, the PDB reader provider and LitJson's redirection hook, each recorded only.
using System;
using LitJson;
using AppDomain = ILRuntime.Runtime.Enviorment.AppDomain;

namespace ILRuntime.CLR.Utils
{
    public static class Extensions
    {
        /// <summary>Script objects become their real instance; anything else passes unchanged.</summary>
        public static object CheckCLRTypes(this Type pt, object obj)
        {
            return obj is ILRuntime.Runtime.Intepreter.ILTypeInstance ti ? ti.Instance : obj;
        }
    }
}

namespace ILRuntime.Runtime.Generated
{
    public static class CLRBindings
    {
        /// <summary>No generated bindings are needed: script code calls the CLR directly.</summary>
        public static void Initialize(AppDomain app)
        {
            app.Registrations.Add("CLRBindings");
        }
    }
}

namespace ILRuntime.Mono.Cecil.Cil
{
    public interface ISymbolReaderProvider
    {
    }
}

namespace ILRuntime.Mono.Cecil.Pdb
{
    public class PdbReaderProvider : ILRuntime.Mono.Cecil.Cil.ISymbolReaderProvider
    {
    }
}

namespace ILRuntime.Runtime
{
    /// <summary>The hook the interpreter's copy of LitJson adds to JsonMapper (C# 14 static extension).</summary>
    public static class JsonMapperILRuntimeExtension
    {
        extension(JsonMapper)
        {
            public static void RegisterILRuntimeCLRRedirection(AppDomain appdomain)
            {
                appdomain.Registrations.Add("LitJson");
            }
        }
    }
}
