/*
 * The function counterpart of the weak action wrappers: it holds its target weakly and returns
 * default(TResult) once the target is collected, so a collected target looks the same as a genuine
 * default result. The two- and three-reference variants share WeakTuple with the action wrappers,
 * so the tuple they weakly hold lives while any of its reference-type members does.
 */
using System;

namespace System
{
    public abstract class WeakReferenceFunc<TResult>
    {
        public abstract TResult Invoke();

        public Func<TResult> AsFunc() => () => {
            return Invoke();
        };
    }

    public class WeakReferenceFunc<TReference, TResult> : WeakReferenceFunc<TResult> where TReference : class
    {
        WeakReference<TReference> _weakObject;
        Func<TReference, TResult> _func;

        public WeakReferenceFunc(TReference reference, Func<TReference, TResult> func)
        {
            _func = func;
            _weakObject = new WeakReference<TReference>(reference);
        }

        public override TResult Invoke()
        {
            TReference obj = default(TReference);
            if (_weakObject.TryGetTarget(out obj))
            {
                return _func(obj);
            }
            // For an int result this yields 0, and for a reference type null.
            return default(TResult);
        }
    }

    /// <summary>
    /// The function is captured strongly by the lambda; only the references are reached through the
    /// weakly held tuple.
    /// </summary>
    public class WeakReferenceFunc<TR1,TR2, TResult> : WeakReferenceFunc<Tuple<TR1,TR2>,TResult>
    {
        /// <summary>
        /// The weak reference points to the new tuple, which lives as long as r1 or r2 does.
        /// </summary>
        public WeakReferenceFunc(TR1 r1,TR2 r2, Func<TR1,TR2, TResult> func):base(WeakTuple.HeldBy(Tuple.Create(r1,r2), r1, r2),refs=>{
            return func(refs.Item1,refs.Item2);
        })
        {

        }
    }

    public class WeakReferenceFunc<TR1, TR2,TR3, TResult> : WeakReferenceFunc<Tuple<TR1, TR2,TR3>, TResult>
    {
        public WeakReferenceFunc(TR1 r1, TR2 r2,TR3 r3, Func<TR1, TR2,TR3, TResult> func) : base(WeakTuple.HeldBy(Tuple.Create(r1, r2,r3), r1, r2, r3), refs => {
            return func(refs.Item1, refs.Item2,refs.Item3);
        })
        {

        }
    }
}
