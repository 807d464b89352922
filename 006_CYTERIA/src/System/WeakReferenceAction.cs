/*
 * Wraps an action so that its target is held only through a weak reference; once the target is
 * collected, invoking does nothing. The two- and three-reference variants hold a tuple weakly, and
 * WeakTuple keeps that tuple reachable from each reference-type member through a
 * ConditionalWeakTable, so it lives while any of them does. AsAction exposes the wrapper as a
 * plain delegate that calls Invoke.
 */
using System;

namespace System
{
    public abstract class WeakReferenceAction<TParam>
    {
        public abstract void Invoke(TParam p1);

        public Action<TParam> AsAction() => p1 =>
        {
            Invoke(p1);
        };

    }


    public class WeakReferenceAction<TReference,TParam> : WeakReferenceAction<TParam> where TReference:class
    {
        WeakReference<TReference> _weakObject;
        Action<TReference,TParam> _action;

        public WeakReferenceAction(TReference reference, Action<TReference,TParam> action)
        {
            _action = action;
            _weakObject = new WeakReference<TReference>(reference);
        }

        public override void Invoke(TParam p1)
        {
            TReference obj = default(TReference);
            // A failed TryGetTarget means the target was collected, and the call is silently
            // dropped.
            if (_weakObject.TryGetTarget(out obj))
            {
                _action(obj,p1);
            }
        }
    }

    /// <summary>
    /// If neither reference is a reference type, nothing holds the tuple, so the wrapper may stop
    /// acting once the tuple is collected.
    /// </summary>
    public class WeakReferenceAction<TR1,TR2, TParam> : WeakReferenceAction<Tuple<TR1,TR2>, TParam>
    {
        /// <summary>
        /// As for the function variant, the weakly held tuple lives as long as its references.
        /// </summary>
        public WeakReferenceAction(TR1 r1,TR2 r2, Action<TR1,TR2,TParam> action):base(WeakTuple.HeldBy(Tuple.Create(r1,r2), r1, r2), (refs,p1) =>
        {
            action(refs.Item1,refs.Item2, p1);
        })
        {

        }
    }

    public class WeakReferenceAction<TR1, TR2,TR3, TParam> : WeakReferenceAction<Tuple<TR1, TR2,TR3>, TParam>
    {
        public WeakReferenceAction(TR1 r1, TR2 r2,TR3 r3, Action<TR1, TR2,TR3, TParam> action) : base(WeakTuple.HeldBy(Tuple.Create(r1, r2,r3), r1, r2, r3), (refs, p1) =>
        {
            action(refs.Item1, refs.Item2,refs.Item3, p1);
        })
        {

        }
    }

    /// <summary>
    /// Keeps the tuple of a several-reference wrapper alive for as long as one of its references
    /// is, so that holding the tuple weakly holds the references weakly.
    /// </summary>
    static class WeakTuple
    {
        /// <summary>
        /// Each reference maps to a list of tuples; the table does not keep its keys alive, and a
        /// value that refers back to its key does not keep that key alive either.
        /// </summary>
        static readonly Runtime.CompilerServices.ConditionalWeakTable<object, Collections.Generic.List<object>> s_holders = new Runtime.CompilerServices.ConditionalWeakTable<object, Collections.Generic.List<object>>();

        public static T HeldBy<T>(T tuple, params object[] references)
        {
            // GetOrCreateValue followed by List.Add is not one atomic step, so both run under the
            // same lock.
            lock (s_holders)
            {
                foreach (var r in references)
                {
                    // Null is skipped because the table rejects null keys, and value types because
                    // a boxed key would be referenced by nothing else.
                    if (r != null && !(r is ValueType))
                        s_holders.GetOrCreateValue(r).Add(tuple);
                }
            }
            return tuple;
        }
    }
}
