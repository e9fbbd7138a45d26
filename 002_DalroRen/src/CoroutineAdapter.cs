/*
 * Lets script iterators be handed to StartCoroutine: the Adaptor implements the CLR enumerator
 * interfaces and forwards MoveNext, Current, Reset and Dispose to the script instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;

/// <summary>
/// Registered with the AppDomain so that a script object implementing the enumerator interfaces can
/// be handed to CLR code through an Adaptor that wraps it.
/// </summary>
public class CoroutineAdapter : CrossBindingAdaptor
{
    public override Type BaseCLRType
    {
        get
        {
            // There is no single base type here; the adaptor is keyed by each interface listed in
            // BaseCLRTypes instead.
            return null;
        }
    }

    public override Type[] BaseCLRTypes
    {
        get
        {
            // Listing all three lets the same adaptor stand in for a script iterator, whichever of
            // these interfaces the CLR side asks for.
            return new Type[] { typeof(IEnumerator<object>), typeof(IEnumerator), typeof(IDisposable) };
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
        // Each wrapped script object gets its own Adaptor, so the method handles below are cached
        // per instance.
        return new Adaptor(appdomain, instance);
    }

    internal class Adaptor : IEnumerator<object>, IEnumerator, IDisposable, CrossBindingAdaptorType
    {
        ILTypeInstance instance;
        ILRuntime.Runtime.Enviorment.AppDomain appdomain;
        /// <summary>
        /// Each handle is resolved on the first call of its member; one that is not found stays
        /// null and is searched for again on the next call.
        /// </summary>
        IMethod mCurrentMethod, mMoveNextMethod, mResetMethod, mDisposeMethod;

        public Adaptor()
        {
        }

        public Adaptor(ILRuntime.Runtime.Enviorment.AppDomain appdomain, ILTypeInstance instance)
        {
            this.appdomain = appdomain;
            this.instance = instance;
        }

        public ILTypeInstance ILInstance { get { return instance; } }

        // 编译器生成的迭代器以显式接口实现这些成员，找不到短名时按接口全名找
        IMethod Find(string name, string explicitName)
        {
            return instance.Type.GetMethod(name, 0) ?? instance.Type.GetMethod(explicitName, 0);
        }

        public object Current
        {
            get
            {
                if (mCurrentMethod == null)
                    mCurrentMethod = Find("get_Current", "System.Collections.IEnumerator.get_Current");
                // Without a Current getter the adaptor yields null, which a Unity coroutine takes
                // as waiting one frame.
                return mCurrentMethod != null ? appdomain.Invoke(mCurrentMethod, instance, null) : null;
            }
        }

        public bool MoveNext()
        {
            if (mMoveNextMethod == null)
                mMoveNextMethod = Find("MoveNext", "System.Collections.IEnumerator.MoveNext");
            // A missing MoveNext reads as false, so the coroutine ends at once; otherwise the
            // script's boxed bool is unboxed.
            return mMoveNextMethod != null && (bool)appdomain.Invoke(mMoveNextMethod, instance, null);
        }

        public void Reset()
        {
            if (mResetMethod == null)
                mResetMethod = Find("Reset", "System.Collections.IEnumerator.Reset");
            if (mResetMethod != null)
                appdomain.Invoke(mResetMethod, instance, null);
        }

        public void Dispose()
        {
            if (mDisposeMethod == null)
                mDisposeMethod = Find("Dispose", "System.IDisposable.Dispose");
            // A script type without Dispose makes this call a no-op, as a missing Reset does
            // above.
            if (mDisposeMethod != null)
                appdomain.Invoke(mDisposeMethod, instance, null);
        }
    }
}
