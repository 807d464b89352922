/*
 * Builds a Binding whose getter and setter hold the object only weakly; after collection, reads
 * give default and writes do nothing.
 */
using System;

namespace CYTERIA.Rx
{
    public class ObjectBinding<TObject,TProperty>:Binding<TProperty> where TObject:class
    {

        public ObjectBinding(TObject obj,Func<TObject,TProperty> getPredicate,Action<TObject,TProperty> setPredicate):base(new WeakReferenceFunc<TObject, TProperty>(obj, getPredicate).AsFunc(), new WeakReferenceAction<TObject, TProperty>(obj, setPredicate).AsAction())
        {

        }
    }
}
