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
            // When the target has been collected the call is silently dropped.
            if (_weakObject.TryGetTarget(out obj))
            {
                _action(obj,p1);
            }
        }
    }

    public class WeakReferenceAction<TR1,TR2, TParam> : WeakReferenceAction<Tuple<TR1,TR2>, TParam>
    {
        /// <summary>
        /// As for the function variant, only the short-lived tuple is held weakly, so the action
        /// may stop running while r1 and r2 are still alive.
        /// </summary>
        public WeakReferenceAction(TR1 r1,TR2 r2, Action<TR1,TR2,TParam> action):base(Tuple.Create(r1,r2), (refs,p1) =>
        {
            action(refs.Item1,refs.Item2, p1);
        })
        {

        }
    }

    public class WeakReferenceAction<TR1, TR2,TR3, TParam> : WeakReferenceAction<Tuple<TR1, TR2,TR3>, TParam>
    {
        public WeakReferenceAction(TR1 r1, TR2 r2,TR3 r3, Action<TR1, TR2,TR3, TParam> action) : base(Tuple.Create(r1, r2,r3), (refs, p1) =>
        {
            action(refs.Item1, refs.Item2,refs.Item3, p1);
        })
        {

        }
    }
}
